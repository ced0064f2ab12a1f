<%@ WebHandler Language="C#" Class="ServiceCenter_Web.reports.reportManager.ReportBot" %>
