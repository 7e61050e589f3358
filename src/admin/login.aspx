<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="login.aspx.cs" Inherits="velroVik.admin.login" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>后台登录</title>
    <link rel="stylesheet" href="css/admin.css" />
</head>
<body>
    <form id="form1" runat="server">
        <div class="login">
            <h2>后台登录</h2>
            <p>管理员：<asp:TextBox ID="txtAdminName" runat="server"></asp:TextBox></p>
            <p>密　码：<asp:TextBox ID="txtPassword" runat="server" TextMode="Password"></asp:TextBox></p>
            <p><asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" /></p>
            <p><asp:Label ID="lblMsg" runat="server" CssClass="err"></asp:Label></p>
        </div>
    </form>
</body>
</html>
