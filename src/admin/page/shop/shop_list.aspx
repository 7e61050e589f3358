<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="shop_list.aspx.cs" Inherits="velroVik.admin.page.shop.shop_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>门店列表</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：门店列表
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                门店名称 <input type="text" id="shopName" name="shopName" />
                门店编号 <input type="text" id="shopNO" name="shopNO" />
                开始日期 <input type="date" id="start" name="start" />
                结束日期 <input type="date" id="end" name="end" />
                <button type="button" onclick="list.search()">查询</button>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id">编号</th>
                        <th data-field="shopNO">门店编号</th>
                        <th data-field="shopName">门店名称</th>
                        <th data-field="nickName" data-nosort>店主</th>
                        <th data-field="balance">余额</th>
                        <th data-field="allRecharge">充值</th>
                        <th data-field="adRecharge">后台充值</th>
                        <th data-field="adOut">广告支出</th>
                        <th data-field="adBack">广告退回</th>
                        <th data-field="fRecharge">反向充值</th>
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
            handler: '../ashx/shop/shop.ashx',
            params: { userId: 'userId', shopName: 'shopName', shopNO: 'shopNO', start: 'start', end: 'end' },
            actions: [
                { act: 'edit', text: '修改', fields: ['shopNO', 'shopName'] },
                { act: 'fx', text: '反向充值', idName: 'shopId', fields: [{ name: 'amt', text: '反向充值金额', blank: true }] }
            ]
        });
    </script>
</body>
</html>
