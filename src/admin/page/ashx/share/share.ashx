<%@ WebHandler Language="C#" CodeBehind="share.ashx.cs" Class="velroVik.admin.page.ashx.share.share" %>
