<%@ WebHandler Language="C#" Class="ServiceCenter_Web.admin.ws.FileUploader" %>
