<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="rechargePlan_edit.aspx.cs" Inherits="velroVik.admin.page.rechargePlan.rechargePlan_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>充值方案编辑</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="typeForm" runat="server">
        <div class="top">
            后台管理：充值方案编辑
            <a href="../welcome.aspx">首页</a>
            <a href="rechargePlan_list.aspx">充值方案列表</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main form">
            <p><label>方案名称</label><asp:TextBox ID="txtRpName" runat="server"></asp:TextBox></p>
            <p><label>金额</label><asp:TextBox ID="txtAmount" runat="server"></asp:TextBox></p>
            <p><label>秒数</label><asp:TextBox ID="txtSeconds" runat="server"></asp:TextBox></p>
            <p><label>数量</label><asp:TextBox ID="txtNum" runat="server"></asp:TextBox></p>
            <p><label>排序</label><asp:TextBox ID="txtSort" runat="server"></asp:TextBox></p>
            <p>
                <label>是否显示</label>
                <asp:DropDownList ID="ddlIsView" runat="server">
                    <asp:ListItem Value="1">是</asp:ListItem>
                    <asp:ListItem Value="2">否</asp:ListItem>
                </asp:DropDownList>
            </p>
            <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" /></p>
        </div>
    </form>
</body>
</html>
