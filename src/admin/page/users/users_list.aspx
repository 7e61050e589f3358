<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="users_list.aspx.cs" Inherits="velroVik.admin.page.users.users_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>用户列表</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：用户列表
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                昵称 <asp:TextBox ID="txtNickName" runat="server"></asp:TextBox>
                摊财号 <asp:TextBox ID="txtTcNO" runat="server"></asp:TextBox>
                性别 <asp:DropDownList ID="ddlSex" runat="server"><asp:ListItem Value="0">--请选择--</asp:ListItem><asp:ListItem Value="1">男</asp:ListItem><asp:ListItem Value="2">女</asp:ListItem></asp:DropDownList>
                开始日期 <input type="date" id="start" name="start" />
                结束日期 <input type="date" id="end" name="end" />
                <button type="button" onclick="list.search()">查询</button>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id" data-sort="u.id">编号</th>
                        <th data-field="nickName" data-sort="u.nickName">昵称</th>
                        <th data-field="tcNO" data-sort="u.tcNO">摊财号</th>
                        <th data-field="sex" data-sort="u.sex">性别</th>
                        <th data-field="phone" data-sort="u.phone">手机</th>
                        <th data-field="allInAmount">全部进账</th>
                        <th data-field="seeAmount">看图币</th>
                        <th data-field="shareAmount">分享币</th>
                        <th data-field="recommendAmount">推荐币</th>
                        <th data-field="withAmount">提现币</th>
                        <th data-field="withingAmount">提现中币</th>
                        <th data-field="insDateTime" data-sort="u.insDateTime">注册时间</th>
                    </tr>
                </thead>
                <tbody></tbody>
            </table>
            <div id="pager"></div>
        </div>
    </form>
    <script>
        list.init({
            handler: '../ashx/users/users.ashx',
            params: { nickName: 'txtNickName', tcNO: 'txtTcNO', sex: 'ddlSex', start: 'start', end: 'end' }
        });
    </script>
</body>
</html>
