<%@ WebHandler Language="C#" CodeBehind="userInOut.ashx.cs" Class="velroVik.admin.page.ashx.userInOut.userInOut" %>
