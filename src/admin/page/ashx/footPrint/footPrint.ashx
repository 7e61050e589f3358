<%@ WebHandler Language="C#" CodeBehind="footPrint.ashx.cs" Class="velroVik.admin.page.ashx.footPrint.footPrint" %>
