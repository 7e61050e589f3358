<%@ WebHandler Language="C#" CodeBehind="upload.ashx.cs" Class="velroVik.admin.page.ashx.common.upload" %>
