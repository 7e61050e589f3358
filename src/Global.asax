<%@ Application Codebehind="WebApiApplication.cs" Inherits="velroVik.WebApiApplication" Language="C#" %>
