<%@ WebHandler Language="C#" Class="ServiceCenter_Web.tasks.TaskProcessor" %>
