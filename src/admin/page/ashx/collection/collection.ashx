<%@ WebHandler Language="C#" CodeBehind="collection.ashx.cs" Class="velroVik.admin.page.ashx.collection.collection" %>
