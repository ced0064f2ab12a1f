/*
 * Lists the Stimulsoft .mrt report templates found under the server's reports/reportManager/files
 * folder and lets the user run, download or delete them from a grid. Page_Load checks access,
 * hides the fourth grid column from users without report administration rights and shows the
 * upload panel only to users allowed to upload. LoadReports builds one ReportObject per template,
 * sorts the list by name and keeps it in ViewState. lstReports_RowCommand later finds the clicked
 * entry in that list by its Index, without rescanning the disk.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Stimulsoft.Report;

namespace ServiceCenter_Web.reportManager
{
    /// <summary>
    /// Marked serializable because LoadReports stores a List of these in ViewState, and ViewState
    /// must serialize what it holds.
    /// </summary>
    [Serializable()]
    public class ReportObject
    {
        /// <summary>
        /// This is the position in the disk scan, assigned before sorting, so it identifies a
        /// report regardless of the name order shown in the grid.
        /// </summary>
        public int Index { get; set; }
        public string Filename { get; set; }
        public string Description { get; set; }
        public string FullPath { get; set; }
        public string Name { get; set; }
        public string ReportType { get; set; }
    }

    public partial class user_reportManager_Default : PageBase_LoggedIn
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (sessionUser.UserPermissionTable.Contains((int)GalsaRel.LobbyCentral.UserPermissionType.CanAccessReports_Location)
                || sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.SuperUser
                || sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.Provider)
            {
                // Grid setup and scanning happen only on the first request; postbacks use the list
                // already saved in ViewState.
                if (!IsPostBack)
                {
                    if (!(sessionUser.UserPermissionTable.Contains((int)GalsaRel.LobbyCentral.UserPermissionType.CanAdministerReports) || sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.SuperUser
                    || sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.Provider))
                        this.lstReports.Columns.RemoveAt(3);

                    this.LoadReports();

                    if (sessionUser.UserPermissionTable.Contains((int)GalsaRel.LobbyCentral.UserPermissionType.CanUploadReports)
                    || sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.SuperUser
                    || sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.Provider)
                        UploadReportPanel.Visible = true;
                    else
                        UploadReportPanel.Visible = false;
                }
            }
            else
                Response.Redirect("~/NoAccess.aspx", true);
        }

        private void LoadReports()
        {
            try
            {
                string fullPath = Server.MapPath("~/reports/reportManager/files");
                List<ReportObject> reportList = new List<ReportObject>();
                int reportIndex = 0;
                // Only the immediate subfolders are scanned, and only their top level, so an .mrt
                // placed directly in files or in a deeper folder is not listed.
                string[] subDirs = Directory.GetDirectories(fullPath);
                
                foreach (string subDir in subDirs)
                {
                    string[] dirFiles = Directory.GetFiles(subDir, "*.mrt");
                    foreach (string fullpath in dirFiles)
                    {
                        StiReport report = new StiReport();
                        // Each template is fully loaded just to read its name and description; if
                        // a load throws, the whole scan goes to the catch block and no list is
                        // bound.
                        report.Load(fullpath);
                        ReportObject r = new ReportObject();
                        r.Filename = Path.GetFileName(fullpath);
                        r.Name = report.ReportName;
                        r.FullPath = fullpath;
                        r.Description = report.ReportDescription;
                        r.Index = reportIndex;
                        r.ReportType = "Other";
                        // The folder name is matched case-insensitively and the checks run in this
                        // order, so a folder named customReports becomes Report, not Custom, and a
                        // folder that matches none stays Other. The upload page's graphs, reports
                        // and custom folders map to Chart, Report and Custom.
                        if (Path.GetFileName(subDir).ToUpper().Contains("GRAPHS"))
                        {
                            r.ReportType = "Chart";
                        }
                        else if (Path.GetFileName(subDir).ToUpper().Contains("REPORTS"))
                        {
                            r.ReportType = "Report";
                        }
                        else if (Path.GetFileName(subDir).ToUpper().Contains("CUSTOM"))
                        {
                            r.ReportType = "Custom";
                        }
                        reportList.Add(r);
                        reportIndex++;

                    }
                   
                }
                // string.Compare treats null as less than any string, so templates without a
                // ReportName sort first.
                reportList.Sort(((ReportObject a, ReportObject b) => string.Compare(a.Name, b.Name)));

                ViewState["reports"] = reportList;
                lstReports.DataSource = reportList;
                lstReports.DataBind();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            finally
            {
                // UnblockUI is called whether the scan succeeded or threw.
                UnblockUI();
            }
        }

        private void DownloadReport(string filename)
        {
            if (File.Exists(filename))
            {
                // Passing false lets the response continue so the request finishes normally; the
                // full server path travels URL-encoded in the query string.
                Response.Redirect("~/handlers/Download.ashx?filename=" + Server.UrlEncode(filename), false);
            }
            else
            {
                ShowDialogBox("Report Unavailable", "This report is no longer available because it has been removed from the system.");
                // Reloading rescans the folders so the missing report drops out of both the grid
                // and ViewState.
                LoadReports();
            }
        }

        private void DeleteReport(string filename)
        {
            try
            {
                // If the file is already gone, nothing happens and no message is shown.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                    ShowDialogBox("Delete Report", "Report has been removed from the system.");
                    LoadReports();
                    ViewState["filename"] = null;
                }

            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            finally
            {
                UnblockUI();
            }
        }

        #region control events
        protected void cmdUpload_Click(object sender, EventArgs e)
        {
            Response.Redirect("UploadReport.aspx", false);
        }

        protected void lstReports_RowCommand(Object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // The value returned here is compared with ReportObject.Index, not with the row
                // position, because rows are displayed in name order.
                int index = GetDataKeyValue(lstReports, e);

                List<ReportObject> reports = (List<ReportObject>)ViewState["reports"];
                // If no saved entry has this index, r is null and the dereference below throws
                // into the catch.
                ReportObject r = reports.Find(x => x.Index == index);

                switch (e.CommandName)
                {
                    case "cmdDelete":
                        // Users without report administration rights or SuperUser or Provider
                        // level get no action for cmdDelete.
                        if (sessionUser.UserPermissionTable.Contains((int)GalsaRel.LobbyCentral.UserPermissionType.CanAdministerReports)
                        || sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.SuperUser
                        || sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.Provider)
                            DeleteReport(r.FullPath);
                        break;
                    case "cmdRun":
                        Response.Redirect(string.Format("ViewReport.aspx?id={0}", Server.UrlEncode(r.FullPath)), false);
                        break;
                    case "cmdDownload":
                        DownloadReport(r.FullPath);
                        break;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstReports_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    ex.Message));
            }
        }
        #endregion
    }
}
