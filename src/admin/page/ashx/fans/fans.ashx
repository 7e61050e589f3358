<%@ WebHandler Language="C#" CodeBehind="fans.ashx.cs" Class="velroVik.admin.page.ashx.fans.fans" %>
