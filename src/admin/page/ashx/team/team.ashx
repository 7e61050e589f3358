<%@ WebHandler Language="C#" CodeBehind="team.ashx.cs" Class="velroVik.admin.page.ashx.team.team" %>
