<%@ WebHandler Language="C#" CodeBehind="with.ashx.cs" Class="velroVik.admin.page.ashx.with.with" %>
