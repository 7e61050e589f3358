<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="userInOut_list.aspx.cs" Inherits="velroVik.admin.page.userInOut.userInOut_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>用户交易明细</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：用户交易明细
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                昵称 <input type="text" id="nickName" name="nickName" />
                交易类型 <asp:DropDownList ID="ddlTranType" runat="server"></asp:DropDownList>
                开始日期 <input type="date" id="start" name="start" />
                结束日期 <input type="date" id="end" name="end" />
                <button type="button" onclick="list.search()">查询</button>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id" data-sort="i.id">编号</th>
                        <th data-field="nickName" data-sort="u.nickName">昵称</th>
                        <th data-field="amount" data-sort="i.amount">金额</th>
                        <th data-field="tranTypeName" data-sort="i.tranType">交易类型</th>
                        <th data-field="insDateTime" data-sort="i.insDateTime">时间</th>
                    </tr>
                </thead>
                <tbody></tbody>
            </table>
            <div id="pager"></div>
        </div>
    </form>
    <script>
        list.init({
            handler: '../ashx/userInOut/userInOut.ashx',
            params: { userId: 'userId', nickName: 'nickName', tranType: 'ddlTranType', start: 'start', end: 'end' }
        });
    </script>
</body>
</html>
