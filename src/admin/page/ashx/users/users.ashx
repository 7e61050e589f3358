<%@ WebHandler Language="C#" CodeBehind="users.ashx.cs" Class="velroVik.admin.page.ashx.users.users" %>
