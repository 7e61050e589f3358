<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="rechargePlan_list.aspx.cs" Inherits="velroVik.admin.page.rechargePlan.rechargePlan_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>充值方案列表</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：充值方案列表
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                方案名称 <input type="text" id="rpName" name="rpName" />
                是否显示 <asp:DropDownList ID="ddlIsView" runat="server"><asp:ListItem Value="0">--请选择--</asp:ListItem><asp:ListItem Value="1">是</asp:ListItem><asp:ListItem Value="2">否</asp:ListItem></asp:DropDownList>
                <button type="button" onclick="list.search()">查询</button>
                <button type="button" onclick="list.delRange()">批量删除</button>
                <a href="rechargePlan_edit.aspx?paramsP=">新增方案</a>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id">编号</th>
                        <th data-field="rpName">方案名称</th>
                        <th data-field="amount">金额</th>
                        <th data-field="seconds">秒数</th>
                        <th data-field="num">数量</th>
                        <th data-field="sort">排序</th>
                        <th data-field="isView">是否显示</th>
                        <th data-field="insDateTime">创建时间</th>
                    </tr>
                </thead>
                <tbody></tbody>
            </table>
            <div id="pager"></div>
        </div>
    </form>
    <script>
        list.init({
            handler: '../ashx/rechargePlan/rechargePlan.ashx',
            params: { rpName: 'rpName', isView: 'ddlIsView' },
            actions: [
                { act: 'edit', text: '修改', fields: ['rpName', 'amount', 'seconds', 'num', 'sort', 'isView'] },
                { act: 'del', text: '删除', confirm: '确定删除？' }
            ],
            links: [
                { text: '编辑', href: 'rechargePlan_edit.aspx?paramsP=editId%3D{id}' }
            ],
            delRange: true
        });
    </script>
</body>
</html>
