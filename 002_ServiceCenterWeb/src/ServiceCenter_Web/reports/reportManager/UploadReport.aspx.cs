/*
 * Saves an uploaded .mrt template into the reports, graphs or custom subfolder of the report files
 * folder, chosen through the directory radio list, where the report manager list page finds it on
 * its next scan. Cancel returns to that list.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

namespace ServiceCenter_Web.reportManager
{
    public partial class UploadReport : PageBase_LoggedIn
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!sessionUser.UserPermissionTable.Contains((int)GalsaRel.LobbyCentral.UserPermissionType.CanAccessReports_Location))
            {
                Response.Redirect("~/NoAccess.aspx", true);
            }
        }

        protected void cmdUpload_Click(object sender, EventArgs e)
        {
            if (FileUpload1.HasFile)
            {
               try
                {
                    // GetFileName keeps only the last segment of the client-supplied name, so any
                    // client folder path is dropped.
                    string filename = Path.GetFileName(FileUpload1.FileName);
                    string fullPath = Server.MapPath("~/reports/reportManager/files/");

                    // Indexes 0, 1 and 2 pick the subfolder; any other index, such as -1 with
                    // nothing selected, leaves the file in the files folder itself, which the list
                    // page does not scan.
                    switch (directory.SelectedIndex)
                    {
                        case 0:
                            fullPath += "reports/";
                            break;
                        case 1:
                            fullPath += "graphs/";
                            break;
                        case 2:
                            fullPath += "custom/";
                            break;
                    }
                    // The extension test is case-insensitive, so Sales.mrt and Sales.MRT are both
                    // accepted.
                    if (Path.GetExtension(fullPath + filename).ToUpper().Equals(".MRT"))
                    {
                        // An existing file with the same name is deleted first, so an upload
                        // replaces it.
                        bool overwrite = File.Exists(fullPath + filename);
                        if (overwrite)
                        {
                            File.Delete(fullPath + filename);
                        }
                        FileUpload1.SaveAs(fullPath + filename);
                        ShowDialogBox("Report Uploaded", "Your report has been uploaded to the server", "Default.aspx");
                    }
                    else
                        ShowDialogBox("Invalid Report File", "You can only upload reports created by the CalbeTor ReportWriter program.");
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
            }
        }

        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect("Default.aspx");
        }
    }
}
