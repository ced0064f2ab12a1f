/*
 * Loads a report file named by the "id" query string and shows it in the web viewer after pointing
 * it at the application's database. It first checks that the resolved path lies under the reports
 * files folder. It then applies the configured command timeout to the report's SQL sources. It
 * runs on first load and again on the run-again click; errors go to ThrowException.
 */
using GalsaRel.DatabaseManager;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;

namespace ServiceCenter_Web.reports.reportManager
{
    public partial class ViewReport : PageBase_LoggedIn
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                RunReport();
            }
        }

        private void RunReport()
        {
            try
            {
                string fileName = Server.UrlDecode(Request.QueryString["id"]);
                // The trailing separator stops a sibling folder whose name begins with "files"
                // from passing the StartsWith check.
                string filesPath = Path.GetFullPath(Server.MapPath("~/reports/reportManager/files")) + Path.DirectorySeparatorChar;

                // Both the existence check and the folder-prefix check must hold, otherwise the
                // unavailable dialog is shown instead.
                if (File.Exists(fileName) && Path.GetFullPath(fileName).StartsWith(filesPath))
                {
                    StiReport stirep = null;

                    stirep = new StiReport();
                    stirep.Load(fileName);

                    //put the databse connection info
                    if (stirep != null)
                    {
                        reportTitle.Text = stirep.ReportName;
                        // Only the first database is kept; if the list is empty or that entry is
                        // not an SQL database, the exception goes to ThrowException.
                        StiSqlDatabase connection = (StiSqlDatabase)stirep.Dictionary.Databases[0];
                        connection.ConnectionString = dbConnector.GetConnectionString();
                        // Clearing and re-adding leaves exactly one connection, carrying the
                        // application's connection string.
                        stirep.Dictionary.Databases.Clear();
                        stirep.Dictionary.Databases.Add(connection);

                        int timeout = DBFactory.CommandTimeout;
                        // A zero or negative timeout leaves each source's stored timeout
                        // unchanged.
                        if (timeout > 0)
                        {
                            //the default is 30 second time out but that is not customer firendly.  
                            foreach (StiDataSource d in stirep.Dictionary.DataSources)
                            {
                                if (d is StiSqlSource)
                                    ((StiSqlSource)d).CommandTimeout = timeout;
                            }
                        }

                        //put render the report
                        webViewer.Report = stirep;
                    }
                }
                else
                {
                    ShowDialogBox("Report Unavailable", "This report is no longer available because it has been removed from the system.");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void runAgain_Click(object sender, EventArgs e)
        {
            // Reruns the whole load using the same "id" from the query string.
            RunReport();
        }
    }
}
