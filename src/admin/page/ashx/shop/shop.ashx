<%@ WebHandler Language="C#" CodeBehind="shop.ashx.cs" Class="velroVik.admin.page.ashx.shop.shop" %>
