<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="admin_list.aspx.cs" Inherits="velroVik.admin.page.admin.admin_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>管理员列表</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：管理员列表
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                管理员名 <input type="text" id="adminName" name="adminName" />
                角色 <asp:DropDownList ID="ddlRoleId" runat="server"></asp:DropDownList>
                <button type="button" onclick="list.search()">查询</button>
                <button type="button" onclick="list.delRange()">批量删除</button>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id" data-sort="a.id">编号</th>
                        <th data-field="adminName" data-sort="a.adminName">管理员名</th>
                        <th data-field="roleId" data-sort="a.roleId">角色编号</th>
                        <th data-field="roleName" data-sort="r.roleName">角色</th>
                    </tr>
                </thead>
                <tbody></tbody>
            </table>
            <div id="pager"></div>
        </div>
    </form>
    <script>
        list.init({
            handler: '../ashx/admin/admin.ashx',
            params: { adminName: 'adminName', roleId: 'ddlRoleId' },
            actions: [
                { act: 'edit', text: '修改', fields: ['adminName', { name: 'password', text: '新密码（留空不改）', blank: true }, 'roleId'] },
                { act: 'del', text: '删除', confirm: '确定删除？' }
            ],
            delRange: true
        });
    </script>
</body>
</html>
