<%@ Application Language="C#" Inherits="ServiceCenter_Web.Global" %>
