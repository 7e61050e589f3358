<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ad_list.aspx.cs" Inherits="velroVik.admin.page.ad.ad_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>广告列表</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：广告列表
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                门店名称 <input type="text" id="shopName" name="shopName" />
                门店编号 <input type="text" id="shopNO" name="shopNO" />
                广告类型 <asp:DropDownList ID="ddlAdTypeId" runat="server"></asp:DropDownList>
                状态 <asp:DropDownList ID="ddlState" runat="server"></asp:DropDownList>
                开始日期 <input type="date" id="start" name="start" />
                结束日期 <input type="date" id="end" name="end" />
                <button type="button" onclick="list.search()">查询</button>
                <a href="ad_edit.aspx?paramsPPP=">新增广告</a>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id">编号</th>
                        <th data-field="adTitle">标题</th>
                        <th data-field="typeName" data-nosort>广告类型</th>
                        <th data-field="nickName" data-nosort>申请人</th>
                        <th data-field="shopName" data-nosort>门店名称</th>
                        <th data-field="shopNO" data-nosort>门店编号</th>
                        <th data-field="stateName" data-sort="state">状态</th>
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
            handler: '../ashx/ad/ad.ashx',
            params: { shopId: 'shopId', shopName: 'shopName', shopNO: 'shopNO', adTypeId: 'ddlAdTypeId', state: 'ddlState', start: 'start', end: 'end' },
            actions: [
                { act: 'pass', text: '通过', confirm: '确定审核通过？' },
                { act: 'reject', text: '不通过', confirm: '确定审核不通过？' }
            ],
            links: [
                { text: '编辑', href: 'ad_edit.aspx?paramsPPP=editId%3D{id}' }
            ]
        });
    </script>
</body>
</html>
