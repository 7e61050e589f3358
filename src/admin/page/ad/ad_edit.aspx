<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ad_edit.aspx.cs" Inherits="velroVik.admin.page.ad.ad_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>广告编辑</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="typeForm" runat="server">
        <div class="top">
            后台管理：广告编辑
            <a href="../welcome.aspx">首页</a>
            <a href="ad_list.aspx">广告列表</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main form">
            <p><label>标题</label><asp:TextBox ID="txtAdTitle" runat="server"></asp:TextBox></p>
            <p><label>广告类型</label><asp:DropDownList ID="ddlAdTypeId" runat="server"></asp:DropDownList></p>
            <p>
                <label>图片</label><asp:HiddenField ID="hfdpics" runat="server" />
                <span id="hfdpicsShow"><%= HttpUtility.HtmlEncode(hfdpics.Value) %></span>
                <input type="file" accept="image/*" onchange="window.list.upload(this, '../ashx/common/upload.ashx', 'upload', 'ad', 'hfdpics', true)" />
                <button type="button" onclick="document.getElementById('hfdpics').value = ''; document.getElementById('hfdpicsShow').textContent = '';">清空</button>
            </p>
            <p>
                <label>视频</label><asp:HiddenField ID="hfVideo" runat="server" />
                <span id="hfVideoShow"><%= HttpUtility.HtmlEncode(video) %></span>
                <input type="file" accept="video/*" onchange="window.list.upload(this, '../ashx/common/upload.ashx', 'uploadVideo', 'video', 'hfVideo', false)" />
            </p>
            <p><label>详情</label><asp:TextBox ID="txtDetail2" runat="server" TextMode="MultiLine" Rows="6" Columns="60"></asp:TextBox></p>
            <p><label>状态</label><asp:DropDownList ID="ddlState" runat="server"></asp:DropDownList></p>
            <p><label>创建时间</label><asp:TextBox ID="txtInsDateTime" runat="server"></asp:TextBox></p>
            <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" /></p>
        </div>
    </form>
</body>
</html>
