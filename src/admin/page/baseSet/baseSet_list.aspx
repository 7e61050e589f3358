<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="baseSet_list.aspx.cs" Inherits="velroVik.admin.page.baseSet.baseSet_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>基础设置</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="baseSetForm" runat="server">
        <div class="top">
            后台管理：基础设置
            <a href="../welcome.aspx">首页</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main form">
            <p><label>最大红包数</label><asp:TextBox ID="txtMaxPacketCount" runat="server"></asp:TextBox></p>
            <p><label>看图比例</label><asp:TextBox ID="txtSeePercent" runat="server"></asp:TextBox></p>
            <p><label>分享比例</label><asp:TextBox ID="txtSharePercent" runat="server"></asp:TextBox></p>
            <p><label>推荐比例</label><asp:TextBox ID="txtRecommendPercent" runat="server"></asp:TextBox></p>
            <p><label>最低提现金额</label><asp:TextBox ID="txtMinWithAmount" runat="server"></asp:TextBox></p>
            <p><label>提现手续费比例</label><asp:TextBox ID="txtWithFeePrecrnt" runat="server"></asp:TextBox></p>
            <p><label>推荐冻结天数</label><asp:TextBox ID="txtRecommendFrozenDays" runat="server"></asp:TextBox></p>
            <p>
                <label>默认门店图标</label><asp:HiddenField ID="hfddefaultShopLogo" runat="server" />
                <span id="hfddefaultShopLogoShow"><%= HttpUtility.HtmlEncode(hfddefaultShopLogo.Value) %></span>
                <input type="file" accept="image/*" onchange="window.list.upload(this, '../ashx/common/upload.ashx', 'upload', 'shop', 'hfddefaultShopLogo', false)" />
            </p>
            <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" /></p>
        </div>
    </form>
</body>
</html>
