<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="role_list.aspx.cs" Inherits="velroVik.admin.page.role.role_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>角色列表</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：角色列表
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                角色名称 <asp:TextBox ID="txtRoleName" runat="server"></asp:TextBox>
                <button type="button" onclick="list.search()">查询</button>
                <a href="role_edit.aspx?paramsP=">新增角色</a>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id" data-sort="r.id">编号</th>
                        <th data-field="roleName" data-sort="r.roleName">角色名称</th>
                        <th data-field="description" data-sort="r.description">描述</th>
                    </tr>
                </thead>
                <tbody></tbody>
            </table>
            <div id="pager"></div>
        </div>
    </form>
    <script>
        list.init({
            handler: '../ashx/role/role.ashx',
            params: { roleName: 'txtRoleName' },
            links: [
                { text: '编辑', href: 'role_edit.aspx?paramsP=editId%3D{id}' }
            ]
        });
    </script>
</body>
</html>
