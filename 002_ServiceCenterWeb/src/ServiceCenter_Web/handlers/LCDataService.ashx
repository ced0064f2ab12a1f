<%@ WebHandler Language="C#" Class="ServiceCenter_Web.handlers.LCDataService" %>
