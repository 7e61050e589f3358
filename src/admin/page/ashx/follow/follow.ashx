<%@ WebHandler Language="C#" CodeBehind="follow.ashx.cs" Class="velroVik.admin.page.ashx.follow.follow" %>
