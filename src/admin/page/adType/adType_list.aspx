<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="adType_list.aspx.cs" Inherits="velroVik.admin.page.adType.adType_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>广告类型列表</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：广告类型列表
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                分类名称 <input type="text" id="typeName" name="typeName" />
                是否显示 <select id="isView" name="isView"><option value="0">--请选择--</option><option value="1">是</option><option value="2">否</option></select>
                <button type="button" onclick="list.search()">查询</button>
                <button type="button" onclick="list.delRange()">批量删除</button>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id">编号</th>
                        <th data-field="typeName">分类名称</th>
                        <th data-field="isView">是否显示</th>
                    </tr>
                </thead>
                <tbody></tbody>
            </table>
            <div id="pager"></div>
        </div>
    </form>
    <script>
        list.init({
            handler: '../ashx/adType/adType.ashx',
            params: { typeName: 'typeName', isView: 'isView' },
            actions: [
                { act: 'edit', text: '修改', fields: ['typeName', 'isView'] },
                { act: 'del', text: '删除', confirm: '确定删除？' }
            ],
            delRange: true
        });
    </script>
</body>
</html>
