/*
 * Limits the metrics page to users who hold the metrics-view permission or are at SuperUser or
 * Provider level, and redirects everyone else. It also routes exceptions raised by the six
 * embedded metric controls through ShowException to the page's ThrowException.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ServiceCenter_Web.reports.metrics;

namespace ServiceCenter_Web.metrics
{
    public partial class Default : PageBase_LoggedIn
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!sessionUser.UserPermissionTable.Contains((int)GalsaRel.LobbyCentral.UserPermissionType.CanViewMetricsPage) && sessionUser.UserDS.UserLevel != GalsaRel.LobbyCentral.UserLevelType.SuperUser && sessionUser.UserDS.UserLevel!=GalsaRel.LobbyCentral.UserLevelType.Provider)
            {
                // Passing true ends the response here, so a denied user never reaches the handler
                // hookups below.
                Response.Redirect("~/NoAccess.aspx", true);
            }
            // The handlers are attached on every load, postbacks included, because the control
            // instances and their delegate subscriptions are rebuilt for each request.
            LocationStatus1.exceptionHandler += new BaseControl.DoException(ShowException);
            OpenRequests1.exceptionHandler += new BaseControl.DoException(ShowException);
            ServiceHistory1.exceptionHandler += new BaseControl.DoException(ShowException);
            UserProductivity1.exceptionHandler += new BaseControl.DoException(ShowException);
            ServiceLevels1.exceptionHandler += new BaseControl.DoException(ShowException);
            ServicesProvided1.exceptionHandler += new BaseControl.DoException(ShowException);
        }

        private void ShowException(Exception e)
        {
            ThrowException(e);
        }
    }
}
