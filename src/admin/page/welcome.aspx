<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="welcome.aspx.cs" Inherits="velroVik.admin.page.welcome" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>欢迎</title>
    <link rel="stylesheet" href="../css/admin.css" />
    <script src="../js/list.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="top">
            后台管理
            <a href="javascript:void(0)" onclick="list.logout('ashx/admin/admin.ashx', '../login.aspx')">退出</a>
        </div>
        <div class="main">
            <h3>欢迎使用后台管理</h3>
            <ul>
                <li><a href="users/users_list.aspx">用户列表</a></li>
                <li><a href="team/team_list.aspx">团队列表</a></li>
                <li><a href="shop/shop_list.aspx">门店列表</a></li>
                <li><a href="adType/adType_list.aspx">广告类型列表</a></li>
                <li><a href="ad/ad_list.aspx">广告列表</a></li>
                <li><a href="rechargePlan/rechargePlan_list.aspx">充值方案列表</a></li>
                <li><a href="with/with_list.aspx">提现列表</a></li>
                <li><a href="fans/fans_list.aspx">粉丝列表</a></li>
                <li><a href="follow/follow_list.aspx">关注列表</a></li>
                <li><a href="collection/collection_list.aspx">收藏列表</a></li>
                <li><a href="footPrint/footPrint_list.aspx">足迹列表</a></li>
                <li><a href="share/share_list.aspx">分享列表</a></li>
                <li><a href="userInOut/userInOut_list.aspx">用户交易明细</a></li>
                <li><a href="shopInOut/shopInOut_list.aspx">门店交易明细</a></li>
                <li><a href="role/role_list.aspx">角色列表</a></li>
                <li><a href="baseSet/baseSet_list.aspx">基础设置</a></li>
                <li><a href="admin/admin_list.aspx">管理员列表</a></li>
            </ul>
        </div>
    </form>
</body>
</html>
