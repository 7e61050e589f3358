<%@ WebHandler Language="C#" CodeBehind="shopInOut.ashx.cs" Class="velroVik.admin.page.ashx.shopInOut.shopInOut" %>
