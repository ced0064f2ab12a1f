/*
 * Drives the landing page. On a first load with a reseller in session, it shows that reseller's
 * branding and any license problem named by the "reason" query value. With no reseller, it looks
 * up system data and, if single sign-on is on, the Windows user, then sends the browser to
 * Login.aspx. Submitting a company ID loads the customer instance through FSBranding and checks
 * its license against the reseller's private key. The result is kept in session under "instance"
 * and "hasLicense", and the user is either redirected to login or shown the license notice. The
 * methods share state only through session keys such as "reseller", "dbConnector", "systemData"
 * and "tempUserDS".
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net.Mail;
using Utils;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Data.Sql;
using System.IO.MemoryMappedFiles;
using System.Xml.Serialization;

namespace ServiceCenter_Web
{
    public partial class Default : PageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Setup runs only on the first request, so a postback from the submit button does
                // not redo branding or the login redirect.
                if (!IsPostBack)
                {
                    ScriptManager sm = ScriptManager.GetCurrent(this.Page);
                    // Lets client script call the page's static page methods through the
                    // ScriptManager.
                    sm.EnablePageMethods = true;

                    if (Session["reseller"] != null)
                    {
                        ResellerLogin.Visible = true;

                        ResellerModel reseller = (ResellerModel)Session["reseller"];

                        supportEmail.NavigateUrl = string.Format("mailto:{0}", reseller.SupportEmail);
                        supportEmail.Text = reseller.SupportEmail;

                        productName.Text = reseller.ProductName;
                        supportPhone.Text = reseller.SupportPhone;

                        // A missing or empty reason leaves the panels as they are in the markup.
                        string reason = GetQueryStringValue("reason");
                        
                        DisplayLicenseIssue(reason, reseller);
                        

                    }
                    else
                    {
                        Login();
                    }
                    
                }
            }
            catch (Exception x)
            {
                ThrowException(x);
            }
        }


        /// <summary>
        /// Does nothing for a null or empty reason. Otherwise it swaps the company ID panel for the
        /// license panel and picks a message by reason. An unknown reason still shows the panel,
        /// with an empty notice.
        /// </summary>
        private void DisplayLicenseIssue(string reason, ResellerModel reseller)
        {
            try
            {
                if (!string.IsNullOrEmpty(reason))
                {
                    string message = "";

                    LicenseIssuePanel.Visible = true;
                    CompanyIDPanel.Visible = false;

                    switch (reason)
                    {
                        case "expired":
                            // The "&nbsp;" is written as markup because a Label renders its Text
                            // as raw HTML.
                            message = string.Format("The license has expired.&nbsp; Please contact Support at {0} to renew your license.", reseller.SupportPhone);
                            break;

                        case "duplicate":
                            message = string.Format("The license is in use by another system.&nbsp; Please contact Support at {0} to resolve this issue.", reseller.SupportPhone);
                            break;

                        case "invalid":
                            message = string.Format("The license is missing or is invalid.&nbsp; Please contact Support at {0} to resolve this issue.", reseller.SupportPhone);
                            break;
                    }

                    licenseNotice.Text = message;
                }
            }
            catch (Exception x)
            {
                // Any failure is rethrown as a plain Exception whose text holds the declaring
                // type, method name, original message and stack trace.
                System.Reflection.MethodBase method = System.Reflection.MethodBase.GetCurrentMethod();
                throw new Exception(string.Format("{0}.{1}:{2} {3}", method.DeclaringType.FullName, method.Name, x.Message, x.StackTrace));
            }
        }

        /// <summary>
        /// Needs a DBConnector in session to reach the database; without one the session is dropped
        /// and the page reloads itself.
        /// </summary>
        private void Login()
        {
            try
            {
                string action = Request.QueryString["action"];
                if (string.IsNullOrEmpty(action))
                {
                    // Set to empty so the later action.Equals call cannot hit a null.
                    action = "";
                }

                if (Session["dbConnector"] != null)
                {
                    DBConnector conn = (DBConnector)Session["dbConnector"];

                    RSystemData rsysData = new RSystemData();
                    rsysData.PrimaryConnect = conn.GetConnectionString();

                    log.Debug("Retrieving System Data");

                    SystemDataModel sysData = rsysData.GetSystemData();

                    log.Debug("System data retrieved.  Storing in session");

                    // Kept in session so later requests can read the system settings without
                    // querying again.
                    Session["systemData"] = sysData;

                    if (sysData.UseSingleSignon)
                    {
                        log.Debug("Single-sign on is ENABLED.  Checking windows identity");

                        // Empty when the request carries no authenticated Windows identity, and
                        // then no user lookup is made.
                        string windowsLogin = HttpContext.Current.User.Identity.Name;

                        log.DebugFormat("Windows User Account found is {0}", windowsLogin);

                        if (!windowsLogin.Equals(""))
                        {
                            log.Debug("Fetching LobbyCentral user account");
                            RUser ruser = new RUser();
                            ruser.PrimaryConnect = conn.GetConnectionString();


                            UserModel userDS = ruser.GetUserByWindowsLogin(windowsLogin);

                            // Only a positive UserID counts as a found account; anything else is
                            // just logged.
                            if (userDS.UserID > 0)
                            {
                                log.DebugFormat("User located in database with ID {0}", userDS.UserID);
                                log.Debug("Storing user session");
                                Session["tempUserDS"] = userDS;
                            }
                            else
                            {
                                log.DebugFormat("Could not locate a LobbyCentral user account for {0}", windowsLogin);
                            }
                        }

                    }
                    else
                    {
                        log.Debug("Single-sign on is DISABLED");
                    }

                    log.Debug("Redirecting to Login.aspx");
                    // Only action=expired is passed on to Login.aspx; any other action value is
                    // dropped.
                    if (action.Equals("expired"))
                    {
                        // With endResponse false the request is not aborted inside this try block,
                        // and execution continues after the redirect.
                        Response.Redirect("~/Login.aspx?action=expired", false);
                    }
                    else
                    {
                        Response.Redirect("~/Login.aspx", false);
                    }




                }
                else
                {
                    // Abandoning first means the reload of Default.aspx starts with an empty
                    // session.
                    Session.Abandon();
                    Response.Redirect("~/Default.aspx", true);

                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Errors are logged and printed to the response, not rethrown, so the page shows
                // the message text.
                Response.Write("System Error!  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the same flow as a first load without a reseller.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            
            Login();
        }

        protected void submit_Click(object sender, EventArgs e)
        {

            try
            {
                ResellerModel reseller = (ResellerModel)Session["reseller"];
                string errorMessage = "";
                InstanceModel instance = null;

                // The company ID is trimmed before the lookup. A false result comes back with
                // errorMessage filled and no usable instance.
                bool hasLoaded = appCode.FSBranding.InitiateCustomer(reseller, companyID.Text.Trim(), out errorMessage, out instance);
                    
                if (hasLoaded)
                {
                    //set to session
                    Session["instance"] = instance;
                    //start license check
                    DateTime expire = DateTime.MinValue;
                    int users = 0;
                    SysFeatureDS features = new SysFeatureDS();
                    // The expiry, user count and features outputs are filled by the check but not
                    // used further here.
                    RedQueen.LicenseStatus licenseStatus = appCode.FSBranding.HasActiveLicense(reseller.PrivateKey, instance.License, out expire, out users, out features);

                    bool goLive = false;

                    // Good lets the user in; Expired maps to "expired" and InUse to "duplicate";
                    // any other status maps to "invalid".
                    switch (licenseStatus)
                    {
                        case RedQueen.LicenseStatus.Good:
                            goLive = true;
                            break;

                        case RedQueen.LicenseStatus.Expired:
                            goLive = false;
                            DisplayLicenseIssue("expired", reseller);
                            break;

                        case RedQueen.LicenseStatus.InUse:
                            goLive = false;
                            DisplayLicenseIssue("duplicate", reseller);
                            break;

                        default:
                            goLive = false;
                            DisplayLicenseIssue("invalid", reseller);
                            break;
                    }

                    //This forces the update panel to update the panel
                    UpdatePanel1.Update();

                    // Stored as a bool in every branch, so a failed check records false.
                    Session["hasLicense"] = goLive;

                    if (goLive == true)
                    {
                        // Only a good license leaves the page; otherwise the refreshed panel shows
                        // the notice.
                        Response.Redirect("~/Login.aspx", false);
                    }
                }

                else
                {
                    log.Error(errorMessage);
                    // The detailed error goes only to the log; the user sees a generic dialog.
                    ShowDialogBox("Error", "Could not load database.  Please check the Company ID or contact support for assistance.");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
    }


}
