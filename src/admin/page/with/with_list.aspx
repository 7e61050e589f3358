<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="with_list.aspx.cs" Inherits="velroVik.admin.page.with.with_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>提现列表</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="list.search(); return false;">
        <div class="top">
            后台管理：提现列表
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main">
            <div class="filters">
                昵称 <input type="text" id="nickName" name="nickName" />
                状态 <asp:DropDownList ID="ddlState" runat="server"></asp:DropDownList>
                开始日期 <input type="date" id="start" name="start" />
                结束日期 <input type="date" id="end" name="end" />
                <button type="button" onclick="list.search()">查询</button>
            </div>
            <table id="list" class="grid">
                <thead>
                    <tr>
                        <th data-field="id" data-sort="w.id">编号</th>
                        <th data-field="nickName" data-sort="u.nickName">昵称</th>
                        <th data-field="amount" data-sort="w.amount">金额</th>
                        <th data-field="stateName" data-sort="w.state">状态</th>
                        <th data-field="insDateTime" data-sort="w.insDateTime">申请时间</th>
                        <th data-field="passDateTime" data-sort="w.passDateTime">通过时间</th>
                    </tr>
                </thead>
                <tbody></tbody>
            </table>
            <div id="pager"></div>
        </div>
    </form>
    <script>
        list.init({
            handler: '../ashx/with/with.ashx',
            params: { userId: 'userId', nickName: 'nickName', state: 'ddlState', start: 'start', end: 'end' },
            actions: [
                { act: 'pass', text: '通过', confirm: '确定通过该提现？' },
                { act: 'reject', text: '拒绝', confirm: '确定拒绝该提现？' }
            ]
        });
    </script>
</body>
</html>
