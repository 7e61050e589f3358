<%@ WebHandler Language="C#" CodeBehind="adType.ashx.cs" Class="velroVik.admin.page.ashx.adType.adType" %>
