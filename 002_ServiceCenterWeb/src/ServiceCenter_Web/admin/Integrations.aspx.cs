/*
 * Manages the Exchange connection settings kept in the shared systemData object: a server URL plus
 * an impersonation user and password stored encrypted with Common.exchangeKey. Loading fills the
 * form, decrypting only the user, and turns off the password validator when a password is already
 * stored. Saving tests the connection first and on success emails the current user, then encrypts
 * and stores the credentials; an empty server URL clears all three settings instead. Unless an
 * exception occurs, each save then puts systemData in session and writes it to the database,
 * unchanged after a failed test. A modal runs auto-discovery from an email and password to fill in
 * the server URL.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using ServiceCenter_Web.appCode;


using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.Common;
using GalsaRel.LobbyCentral;


namespace ServiceCenter_Web.admin
{
    public partial class Integrations : PageBase_Admin
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    bool isAuthorized = true;
                    if (isAuthorized)
                    {
                        exchangeServer.Text = systemData.ExchangeServerURL;
                        // The stored password is never decrypted into the form; a blank password
                        // box on save means "keep the stored one".
                        exchangeUser.Text = Common.DecryptKey(systemData.ImpersonateUser, Common.exchangeKey);
                        if (!string.IsNullOrEmpty(systemData.ImpersonatePassword))
                        {
                            valExPass.Enabled = false;
                        }

                        // Reseller branding, when GetReseller returns one, replaces the support
                        // link and product name shown on the page.
                        ResellerModel reseller = GetReseller();
                        if (reseller != null)
                        {
                            supportURL.NavigateUrl = reseller.SupportURL;
                            productName.Text = reseller.ProductName;
                            outlookUnavail.Text = "Contact sales to activate this feature";
                        } 
                    }
                    else
                    {
                        OutlookPanel.Visible = false;
                        outlookUnavail.Visible = true;
                    }

                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// May return null; callers check for it. Errors are rethrown with class name, method name,
        /// message and stack trace in the text.
        /// </summary>
        ResellerModel GetReseller()
        {
            try
            {
                FSBranding fSBranding = new FSBranding();
                return fSBranding.GetResellerModel();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void saveOutlook_Click(object sender, EventArgs e)
        {
            try
            {

                //Test connection to server
                if (!string.IsNullOrEmpty(exchangeServer.Text))
                {
                    // With the box empty and a password stored, the stored one is decrypted and
                    // used both for the test and for re-encryption at save, so the saved password
                    // stays as it was (apart from trimming).
                    string password = exchangePassword.Text;
                    if (string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(systemData.ImpersonatePassword))
                    {
                        password = Common.DecryptKey(systemData.ImpersonatePassword, Common.exchangeKey);
                    }
                    FSIExchangeConnector.EWSConnect connect = new FSIExchangeConnector.EWSConnect(exchangeUser.Text, password, exchangeUser.Text);
                    connect.ExchangeServerURL = exchangeServer.Text;
                    string versions = "";
                    FSIExchangeConnector.EWSResult result = connect.ConnectToServer(out versions);

                    // Only Success counts; any other result shows a failure dialog and leaves
                    // systemData untouched.
                    if (result == FSIExchangeConnector.EWSResult.Success)
                    {
                        //send email to confirm connection
                        if (!string.IsNullOrEmpty(sessionUser.UserDS.Email))
                        {
                            ResellerModel reseller = GetReseller();
                            // Fallback branding used when no reseller model exists.
                            string productName = "LobbyCentral";
                            string supportURL = "http://support.product.example";
                            if (reseller != null)
                            {
                                productName = reseller.ProductName;
                                supportURL = reseller.SupportURL;
                            }

                            // The email goes out over the connection just tested, so it proves the
                            // account can send but, as its text says, not that it has
                            // impersonation rights.
                            connect.SendMessage(sessionUser.UserDS.Email, string.Format("{0}<->Exchange Integration Confirmation", productName)
                                , string.Format("This email confirms that LobbyCentral successfully connected to Exchange.<br/><br/>Please note that this does not confirm that the account has Impersonation rights.  Impersonation is required to create and update appointments on end-user calendars.  Please review the <a href=\"{0}\" target=\"_blank\">Integration Guide</a> for more information.", supportURL));

                            ShowDialogBox("Success", string.Format("A confirmation email was sent to <strong>{0}</strong>.  If you do not receive this email, check your settings and try again.   All users must log out and log back in for the changes to take effect.", sessionUser.UserDS.Email));
                        }
                        else {
                            ShowDialogBox("Success", "Exchange server settings have been saved.  A confirmation email was <strong>not sent</strong> because your account does not have an email address.");
                        }

                        // Settings are stored only after a successful test. URL, user and password
                        // are trimmed before storing, while the test used the text as typed; for
                        // example, " admin " connects as " admin " but is saved as "admin".
                        systemData.ExchangeServerURL = exchangeServer.Text.Trim();
                        string encUserStrExchange = Common.EncryptKey(exchangeUser.Text.Trim(), Common.exchangeKey);
                        string encPasswordStrExchange = Common.EncryptKey(password.Trim(),Common.exchangeKey);
                        systemData.ImpersonateUser = encUserStrExchange;
                        systemData.ImpersonatePassword = encPasswordStrExchange;
                    }
                    else
                    {
                        ShowDialogBox("Connection Failed", "Could not make a connection with your Exchange server or the connection timed out.  Please check the username/password and Exchange server URL.");
                    }
                }
                else
                {
                    // An empty server URL turns the integration off: no connection is attempted
                    // and the stored URL and credentials plus the form fields are cleared.
                    systemData.ExchangeServerURL = "";
                    systemData.ImpersonatePassword = "";
                    systemData.ImpersonateUser = "";
                    exchangeUser.Text = "";
                    exchangePassword.Text = "";
                }

                // The session copy is replaced so later requests in this session see the new
                // values, then the same object is written to the database.
                Session["systemData"] = systemData;
                RSystemData remoting = new RSystemData();
                remoting.PrimaryConnect = dbConnector.GetConnectionString();
                remoting.WriteSystemData(systemData);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            finally
            {
                // Runs on success, failure and exception alike, so the UI block shown for this
                // postback is always released.
                UnblockUI();
            }
        }

        protected void submitAutoDiscover_Click(object sender, EventArgs e)
        {
            try
            {
                // No ExchangeServerURL is assigned here, and the out value of ConnectToServer is
                // taken as the discovered server URL.
                FSIExchangeConnector.EWSConnect connect = new FSIExchangeConnector.EWSConnect(autodiscovermeail.Text, autodiscoverPassword.Text, autodiscovermeail.Text);
                string url = "";
                FSIExchangeConnector.EWSResult result = connect.ConnectToServer(out url);

                if (result == FSIExchangeConnector.EWSResult.Success)
                {
                    //put the Autodiscovery url into the url text box
                    if (!string.IsNullOrEmpty(url))
                    {
                        // This only fills the text box; nothing is stored until the save button is
                        // clicked.
                        exchangeServer.Text = url;
                    }
                    else {
                        ShowDialogBox("Connection Failed", "Auto-discover failed.  Please manually set the Exchange Server URL.");
                    }
                }
                else
                {
                    ShowDialogBox("Autodisover Failed",
                        "Could not contact your Exchange server.  Please check the username and password and try again.");
                }

                // Reached only without an exception; on an exception the catch shows a dialog and
                // the modal stays open.
                CloseModal("autodiscover");
            }
            catch (Exception ex)
            {
                // Errors here are logged and shown with their message in a dialog instead of going
                // through ThrowException.
                log.Error(ex);
                ShowDialogBox("Connection Failed", string.Format("Auto-discover failed.  Please manually set the Exchange Server URL.  message:  {0}", ex.Message));
            }
            finally
            {
                UnblockUI();
            }
        }

        protected void autoDiscover_Click(object sender, EventArgs e)
        {
            // Clears the email from any earlier attempt and refreshes the modal's update panel
            // before opening it.
            autodiscovermeail.Text = "";
            UpdatePanelAutoDiscover.Update();
            OpenModal("autodiscover");
        }

        protected void cancelautodiscover_Click(object sender, EventArgs e)
        {
            // Cancelling clears both the email and the password so neither carries into the next
            // attempt.
            autodiscovermeail.Text = "";
            autodiscoverPassword.Text = "";
            UpdatePanelAutoDiscover.Update();
            CloseModal("autodiscover");
        }

        protected void exchangeServer_TextChanged(object sender, EventArgs e)
        {
            //rules for this screen - 
            //if the exchange server is not empty the username is required, and the password unless one is already stored
            //if the exchange server is empty the username and password are not Required
            if (!string.IsNullOrEmpty(exchangeServer.Text))
            {
                valExUser.Enabled = true;
                // Mirrors the load rule: with a server entered the user is required, and the
                // password only when none is stored. For example, if a password is stored, the
                // user validator is on and the password validator is off.
                valExPass.Enabled = string.IsNullOrEmpty(systemData.ImpersonatePassword);
            }
            else
            {
                valExUser.Enabled = false;
                valExPass.Enabled = false;
            }
            // Refreshes UpdatePanel1 so the changed validator state is sent back with this
            // postback.
            UpdatePanel1.Update(); 
        }
    }
}
