<%@ WebHandler Language="C#" CodeBehind="rechargePlan.ashx.cs" Class="velroVik.admin.page.ashx.rechargePlan.rechargePlan" %>
