<%@ WebService Language="C#" Class="ServiceCenter_Web.admin.ws.User" %>
