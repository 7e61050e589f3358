<%@ WebHandler Language="C#" CodeBehind="ad.ashx.cs" Class="velroVik.admin.page.ashx.ad.ad" %>
