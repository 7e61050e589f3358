<%@ WebHandler Language="C#" CodeBehind="admin.ashx.cs" Class="velroVik.admin.page.ashx.admin.admin" %>
