<%@ WebHandler Language="C#" CodeBehind="role.ashx.cs" Class="velroVik.admin.page.ashx.role.role" %>
