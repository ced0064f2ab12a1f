/*
 * Runs the service-center sign-in page. On first load it checks that a license is recorded (per
 * session for resellers, per application otherwise), warns about older Internet Explorer versions,
 * handles logout and timeout requests, and fills the location list. A login comes from the button
 * or from an already authenticated Windows user held in session. It builds a SessionUser with
 * permissions, location, counter and queue access, stores it in Session["sessionUser"], sets the
 * user's status, and redirects to the lobby or to a forced password change. Users with several
 * assigned locations first get a location dialog, and its select button finishes the same steps;
 * the page also accepts new license keys and runs a username, security question and new password
 * reset sequence, keeping the chosen user id in view state between postbacks.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Utils.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ServiceCenter_Web {
    /// <summary>
    /// Code-behind whose protected controls are bound by name to the page markup. Members used here
    /// but not declared in this class, such as log, sm, systemData, dbConnector, isHosted and the
    /// dialog and modal helpers, come from the base class chain.
    /// </summary>
    public class Login : PageBase {
        protected HtmlAnchor mnuReporting;
        protected HyperLink HyperLink2;
        protected HyperLink HyperLink4;
        protected HyperLink HyperLink3;
        protected HyperLink HyperLink5;
        protected UpdatePanel UpdatePanel1;
        protected Panel loginPanel;
        protected Panel messagePanel;
        protected Label lblMsg;
        /// <summary>
        /// Made visible only when Internet Explorer 7 or later reports itself through compatibility
        /// view.
        /// </summary>
        protected Label cmIsOn;
        /// <summary>
        /// Holds the browser warning text; shown only for Internet Explorer below version 7 or
        /// without a recognized Trident token.
        /// </summary>
        protected Label notOptimumBrowser;
        protected TextBox login_username;
        protected TextBox login_password;
        /// <summary>
        /// Its first item is the blank-valued Default entry added by LoadLocations, and doLogin
        /// reads index 0 as "use the user's own location".
        /// </summary>
        protected DropDownList lstLocations;
        protected Button cmdSubmit;
        protected HyperLink lnkOneClick;
        protected Panel ResetPasswordPanel;
        protected Panel evalPanel;
        protected Label lblEval;
        protected UpdatePanel UpdatPanelRenewal;
        protected Label lblExpireMessage;
        protected Label lblExpireDate;
        /// <summary>
        /// License serial typed into the renewal dialog and read by cmdSubmitLicense_Click.
        /// </summary>
        protected TextBox serialNumber;
        protected Button cmdSubmitLicense;
        protected UpdatePanel UpdatePanelLocation;
        /// <summary>
        /// Filled by doLogin only when a Windows-authenticated user has more than one assigned
        /// location; cmdSelect_Click reads the chosen value.
        /// </summary>
        protected DropDownList lstLocationDialog;
        protected Button cmdSelect;
        protected Panel ResetPanel;
        protected UpdatePanel UpdateResetPassword;
        /// <summary>
        /// Username typed in the first step of the password reset; cmdContinue_Click looks it up.
        /// </summary>
        protected TextBox resetUsername;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Label lblInvalidEmail;
        protected Button cmdContinue;
        protected Button cmdCancel;
        protected Panel PanelSecurityChallenge;
        protected UpdatePanel UpdatePanelSecurity;
        /// <summary>
        /// Shows the stored question for the user found in the reset step; the answer is checked in
        /// cmdAnswerQuestion_Click.
        /// </summary>
        protected Label securityQuestion;
        protected TextBox securityAnswer;
        protected Label lblInvalidAnswer;
        protected RequiredFieldValidator RequiredFieldValidator3;
        /// <summary>
        /// New password that cmdAnswerQuestion_Click encrypts and saves once the answer matches.
        /// </summary>
        protected TextBox newPassword;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected RegularExpressionValidator RegularExpressionValidator2;
        protected TextBox confirmNewPassword;
        protected CompareValidator CompareValidator1;
        protected Button cmdAnswerQuestion;
        protected Button cmdCancelPass;

        /// <summary>
        /// Win32 credential check used by LoginWindows. On success phToken receives a handle, which
        /// the caller closes with CloseHandle.
        /// </summary>
        [DllImport("ADVAPI32.DLL")]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out int phToken);

        /// <summary>
        /// Releases the token handle that LogonUser returns, so each Windows credential check
        /// doesn't leak a handle.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// This is the initial server-side event handler for the Login page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e) {
            try {
                // Starts true and turns false once a redirect away from this page is issued, so
                // the rest of the first-load work is skipped for that request.
                bool checkLicense = true;
                bool isReseller = false;

                // A reseller session carries its own license flag in session state. Other requests
                // rely on the application-wide flag, which cmdSubmitLicense_Click sets after
                // saving a key.
                if (Session["reseller"] != null) {
                    isReseller = true;
                    if (Session["hasLicense"] == null || !Convert.ToBoolean(Session["hasLicense"])) {
                        checkLicense = false;
                        // Passing false lets the request finish instead of aborting the thread.
                        // That is why checkLicense, not the redirect, has to stop the remaining
                        // steps.
                        Response.Redirect("~/Default.aspx", false);
                    }
                }
                else {
                    // Missing or false Application["hasLicense"] sends the user to the license
                    // page before any login controls are prepared.
                    log.Debug("Checking Application level for license");
                    if (Application["hasLicense"] == null || !Convert.ToBoolean(Application["hasLicense"])) {
                        checkLicense = false;
                        Response.Redirect("~/License.aspx", false);
                    }
                }

                if (checkLicense) {
                    // if the request is an initial page load then perform the following
                    if (!IsPostBack) {
                        // The browser check runs only on the first GET. Its label settings persist
                        // across postbacks through the page's normal state handling.
                        log.Debug("Checking browser settings");
                        HttpBrowserCapabilities iBrowser;
                        iBrowser = Request.Browser;
                        if (iBrowser.Browser.Equals("IE")) {
                            log.Debug("Internet Explorer Found");
                            // The Version string reported by ASP.NET browser capabilities is
                            // turned into a number, e.g. "8.0" gives 8, so it can be compared with
                            // the version 7 threshold below.
                            double verDouble = Convert.ToDouble(iBrowser.Version);
                            bool isCompat = false;
                            bool ieNotOptimum = false;
                            // For version 7 and up the Trident token tells real versions apart,
                            // because IE 8, 9 and 10 in compatibility view all report MSIE 7.0.
                            // For example, a user agent with TRIDENT/5.0 and MSIE 7.0 sets
                            // isCompat, while TRIDENT/5.0 with MSIE 9.0 does not.
                            if (verDouble >= 7) {
                                string ua = Request.UserAgent.ToUpper();
                                if (ua.IndexOf("TRIDENT/6.0") > -1) {
                                    // IE 10 in compatibility mode appears as IE 7
                                    if (ua.IndexOf("MSIE 7.0") > -1) {
                                        isCompat = true;
                                    }
                                    else {
                                        isCompat = false;
                                    }
                                }
                                else if (ua.IndexOf("TRIDENT/5.0") > -1) {
                                    // IE 9 in compatibility mode appears as IE 7
                                    if (ua.IndexOf("MSIE 7.0") > -1) {
                                        isCompat = true;
                                    }
                                    else {
                                        isCompat = false;
                                    }
                                }
                                else if (ua.IndexOf("TRIDENT/4.0") > -1) {
                                    // IE 8 in compatibility mode appears as IE 7
                                    if (ua.IndexOf("MSIE 7.0") > -1) {
                                        isCompat = true;
                                    }
                                    else {
                                        isCompat = false;
                                    }
                                }
                                else {
                                    // No recognized Trident token with version 7 or higher means
                                    // IE 7 itself or an engine not listed above. It gets the
                                    // out-of-date warning and no compatibility notice.
                                    isCompat = false;
                                    ieNotOptimum = true;
                                    notOptimumBrowser.Text = "Your browser's version is out of date " +
                                                             "and may have display issues with this program.  IE 8 or higher is recommended.";
                                }
                                if (isCompat) {
                                    cmIsOn.Visible = true;
                                }
                                else {
                                    cmIsOn.Visible = false;
                                }
                            }
                            else {
                                // Internet Explorer below version 7 gets the stronger "not
                                // supported" warning, and the compatibility label is left as the
                                // markup sets it.
                                ieNotOptimum = true;
                                notOptimumBrowser.Text = "Your browser is not supported and may not function properly.  " +
                                                         "Please use Internet Explorer 8 or higher, Chrome, or FireFox 10";
                            }
                            if (ieNotOptimum) {
                                notOptimumBrowser.Visible = true;
                            }
                            else {
                                notOptimumBrowser.Visible = false;
                            }
                        }
                        else {
                            // Other browsers get no warning, and both labels keep their markup
                            // defaults.
                            log.Debug("Non-IE Browser found");
                        }

                        log.Debug("Loading system data");
                        // Ensures Session["systemData"] is filled, so the cast on the next line
                        // finds a value.
                        LoadSystemData();
                        systemData = (SystemDataModel)Session["systemData"];
                        // With single sign-on enabled, the one-click link is shown and the
                        // password reset panel is hidden.
                        if (systemData.UseSingleSignon) {
                            lnkOneClick.Visible = true;
                            ResetPasswordPanel.Visible = false;
                        }

                        // logout and expired both end the session through LogOut and differ only
                        // in the message shown. Either one skips the license check and the
                        // automatic Windows login below.
                        string action = GetQueryStringValue("action");
                        bool isLoggedOut = false;
                        switch (action) {
                            case "logout":
                                // log out
                                LogOut(false);
                                isLoggedOut = true;
                                break;

                            case "expired":
                                // log out
                                LogOut(true);
                                isLoggedOut = true;
                                break;
                        }


                        // The license notice and the automatic login run only for non-reseller
                        // requests that weren't just logged out. CheckLicense returns false only
                        // when reading the key throws, and then the automatic login is skipped.
                        if (!isLoggedOut && !isReseller) {
                            // check license
                            if (CheckLicense()) {
                                // CHECK FOR AUTHENTICATED WINDOWS LOGIN - LOG IN
                                log.Debug("Checking for authenticated windows login");
                                // Session["tempUserDS"] holds a UserModel for a Windows user that
                                // was already authenticated. doLogin(true, true) turns it into a
                                // full session and may redirect to the lobby.
                                if (Session["tempUserDS"] != null) {
                                    log.Debug("authenticated windows login found");
                                    doLogin(true, true);
                                }
                                else {
                                    log.Debug("authenticated windows login NOT found");
                                }
                            }
                        }

                        // load locations for login
                        LoadLocations();

                        // set focus to username login 
                        sm.SetFocus(login_username);
                    }
                }
            }
            catch (Exception ex) {
                // Errors from any step are passed to the base page's ThrowException rather than
                // shown here.
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Shows trial or subscription expiry notices from the application's LicenseKey. If the
        /// key's expiry date has passed, it locks the login controls and redirects to the license
        /// page. Every path that completes returns true; only an exception, including one from a
        /// missing key, gives false, after disabling the controls and showing the error.
        /// </summary>
        private bool CheckLicense() {
            bool result = false;
            try {
                LicenseKey key = Application["key"] as LicenseKey;
                // Hidden first, so the notice panel appears only when one of the branches below
                // turns it on.
                evalPanel.Visible = false;
                log.DebugFormat("Checking stored license key:   istrial={0}, isSubscription={1}", key.IsTrial, key.IsSubscription);

                // Only trial and subscription keys have an expiry; any other key skips to the else
                // branch and is accepted as is.
                if (key.IsTrial || key.IsSubscription) {
                    if (key.IsTrial) {
                        lblEval.Text = "Your trial period will expire on " +
                                       key.ExpireDate.ToShortDateString() +
                                       ".</br><a href=\"License.aspx\">Click here if you have a valid license.</a>";

                        lblExpireDate.Text = key.ExpireDate.ToShortDateString();
                        lblExpireMessage.Text = "Your trial period expires on";
                        evalPanel.Visible = true;
                        result = true;
                    }
                    if (key.IsSubscription) {
                        // Subscription license renewal notification - show warning 30 days in advance
                        if (key.ExpireDate.Subtract(DateTime.Now).TotalDays <= 30) {
                            lblEval.Text = "Your license will expire on " +
                                           key.ExpireDate.ToShortDateString() +
                                           ".</br><a href=\"License.aspx\">Click here if you have a new license.</a>";
                            lblExpireDate.Text = key.ExpireDate.ToShortDateString();
                            lblExpireMessage.Text = "Your subscription expires on";
                            evalPanel.Visible = true;
                            result = true;
                        }
                        else {
                            result = true;
                        }
                    }
                    // This applies to both trial and subscription keys. Because the redirect
                    // passes false, the method still returns result, which is true on this path.
                    if (key.ExpireDate <= DateTime.Now) {
                        cmdSubmit.Enabled = false;
                        lnkOneClick.Enabled = false;
                        login_username.Enabled = false;
                        login_password.Enabled = false;

                        Response.Redirect("License.aspx?action=expired", false);
                    }
                }
                else {
                    // Keys that are neither trial nor subscription are accepted without any expiry
                    // notice.
                    result = true;
                }
            }
            catch (Exception ex) {
                log.Error(ex);
                // The error is logged and shown, and the login controls are disabled on the next
                // lines, so the page stays up without letting anyone sign in.
                ShowDialogBox("License Validation", "An error has occured:  " + ex.Message);
                cmdSubmit.Enabled = false;
                lnkOneClick.Enabled = false;
                login_username.Enabled = false;
                login_password.Enabled = false;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// This method ends the user's session and changes the panel
        /// views on the page to show the user that they have logged out properly.
        /// </summary>
        /// <param name="isTimeout">boolean value used to decide whether the session timed out or the user logged out</param>
        private void LogOut(bool isTimeout) {
            try {
                // delete session
                if (Session["sessionUser"] != null) {
                    SessionUser sessionUser = (SessionUser)Session["sessionUser"];
                    // Users on a break or already off keep their recorded status; any other status
                    // is set to OFF before the session is removed.
                    if (sessionUser.LoginStatus != LoginStatus.ON_A_BREAK) {
                        if (sessionUser.LoginStatus != LoginStatus.OFF) {
                            PageBase_LoggedIn pageBase = new PageBase_LoggedIn();
                            pageBase.ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.OFF);
                        }
                    }
                    string user = string.Format("{0}|{1}", sessionUser.LocationDS.LocationName, sessionUser.UserDS.UserName);

                    SystemDataModel systemData = (SystemDataModel)Session["systemData"];
                    // Removes the stored login session record keyed by the current ASP.NET session
                    // id, using the connection string from the session's DBConnector.
                    FSLoginSession fsi = new FSLoginSession();
                    DBConnector dbConnector = (DBConnector)Session["dbConnector"];
                    fsi.PrimaryConnect = dbConnector.GetConnectionString();
                    fsi.DeleteSession(Session.SessionID);
                    // The chat list gets a logout notice only when instant messaging is enabled in
                    // the session's system data. This reads a local copy from session, not the
                    // inherited field.
                    if (systemData.AllowIM) {
                        UpdateChatList("logout", sessionUser.UserDS.UserID);
                    }
                }

                // isTimeout picks the message: true for the "expired" action, false for "logout".
                if (isTimeout) {
                    lblMsg.Text = "Your session has timed out";
                }
                else {
                    lblMsg.Text = "You have logged out";
                }
                messagePanel.Visible = true;
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
            finally {
                // In finally, so the session is discarded even when an earlier step throws. The
                // message set above is still rendered, because Abandon clears the session only
                // after the request completes.
                Session.Abandon();
            }
        }

        /// <summary>
        /// This is the main submit action which executes upon clicking the login button
        /// </summary>
        protected void cmdSubmit_Click(object sender, EventArgs e) {
            try {
                // A button login uses the typed credentials and the location dropdown, not a temp
                // Windows user, so both flags are false.
                doLogin(false, false);
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// This method loads the valid locations in the location drop down list
        /// </summary>
        private void LoadLocations() {
            try {
                //add the choices for location to the dropdown list
                dbConnector = (DBConnector)Session["dbConnector"];
                RLocation location = new RLocation();
                location.PrimaryConnect = dbConnector.GetConnectionString();
                // Only active locations (status 1) are listed, sorted by location name.
                DataView dv = location.GetLocations().DefaultView;
                dv.RowFilter = "status = 1";
                dv.Sort = "locationName";
                lstLocations.DataSource = dv;
                lstLocations.DataTextField = "locationName";
                lstLocations.DataValueField = "locationID";
                lstLocations.DataBind();
                // The blank-valued Default entry is inserted after binding so it sits at index 0.
                // doLogin maps that index to the user's own assigned location.
                lstLocations.Items.Insert(0, new ListItem("Default", ""));
            }
            catch (Exception ex) {
                // throw a new exception
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// This method performs the login steps.
        /// </summary>
        /// <param name="hasSingleSignon">a booleam value that determines if the user clicked the single signon button</param>
        /// <param name="hasTemp">a boolean value that determines a temp session user</param>
        private void doLogin(bool hasSingleSignon, bool hasTemp) {
            try {
                // Cleared at the start, so only the temp Windows path below marks this login as
                // Windows in view state. cmdSelect_Click later reads the flag to skip the
                // password-age check.
                ViewState["windowsLogin"] = null;
                log.Debug("Starting login process");
                bool continueLocation = false;
                dbConnector = (DBConnector)Session["dbConnector"];
                continueLocation = true;
                //at this point the user exists in the system and we need to verify that they have been assigned
                //a valid location and specified a valid password
                RUser user = new RUser();
                user.PrimaryConnect = dbConnector.GetConnectionString();
                UserModel userData = new UserModel();
                SessionUser sessionUser = new SessionUser();
                if (continueLocation) {
                    // Button logins try the password first and then the Windows account. The temp
                    // path takes the user already authenticated by Windows from session.
                    if (!hasSingleSignon) {
                        //if the user didn't request single sign on then they must have entered a password, so check it
                        if (!login_password.Text.Equals("")) {
                            // Looks up the user by trimmed name and password. A blank password
                            // skips this lookup, so only the Windows checks below can find the
                            // user.
                            userData = user.GetUser(login_username.Text.Trim(), login_password.Text.Trim());
                            sessionUser.SignOnMethod = SessionUser.SignOnMethodType.LobbyCentral;
                        }
                        // here we check for local windows user and sign-on
                        if (userData.UserID == 0 && !isHosted) {
                            string winAuth = System.Web.HttpContext.Current.User.Identity.Name;
                            if (winAuth.ToUpper().Equals(login_username.Text.Trim().ToUpper())) {
                                userData = user.GetUserByWindowsLogin(winAuth);
                                sessionUser.SignOnMethod = SessionUser.SignOnMethodType.Windows;
                                // Setting hasSingleSignon here also exempts this login from the
                                // password-age redirect near the end.
                                hasSingleSignon = true;
                            }
                            else {
                                if (LoginWindows()) {
                                    userData = user.GetUserByWindowsLogin(login_username.Text.Trim());
                                    sessionUser.SignOnMethod = SessionUser.SignOnMethodType.Windows;
                                    hasSingleSignon = true;
                                }
                            }
                        }
                    }
                    else {
                        // here we check for local windows user and sign-on
                        log.Debug("Converting authenticated windows to lobbycentral user session");
                        sessionUser.SignOnMethod = SessionUser.SignOnMethodType.Windows;
                        userData = (UserModel)Session["tempUserDS"];
                        // Cleared so a later first load doesn't repeat the automatic login for the
                        // same temp user.
                        Session["tempUserDS"] = null;
                        ViewState["windowsLogin"] = true;
                        // Puts the Windows login into the username box, so any text built from
                        // that box later shows the Windows name.
                        login_username.Text = userData.WindowsLogin;
                    }
                }
                // A positive UserID means a matching user was found by one of the paths above.
                // Anything else falls to the failure audit at the end.
                if (userData.UserID > 0) {
                    if (userData.Status == UserStatusType.ACTIVE) {
                        // Only active accounts go on; an inactive one just gets the "inactive"
                        // message and no session.
                        sessionUser.UserDS = userData;
                        //Load the users permissions
                        System.Data.DataTable dt = user.GetUserPermissions(userData.UserID);
                        sessionUser.UserPermissionTable = new ArrayList();
                        foreach (DataRow dr in dt.Select()) {
                            sessionUser.UserPermissionTable.Add(Convert.ToInt32(dr["permissionID"]));
                        }
                        // Stored before the location step, because when the location dialog is
                        // shown cmdSelect_Click picks up this same SessionUser from session.
                        Session["sessionUser"] = sessionUser;
                        bool isLaunchingLobby = true;
                        // A button login takes its location from the dropdown, where index 0 means
                        // the user's own LocationID. The automatic Windows path instead checks the
                        // assigned locations and may pause for the location dialog.
                        if (!hasTemp) {
                            if (lstLocations.SelectedIndex == 0) {
                                sessionUser.LocationID = userData.LocationID;
                            }
                            else {
                                sessionUser.LocationID = Convert.ToInt32(lstLocations.SelectedItem.Value);
                            }
                            RLocation location = new RLocation();
                            location.PrimaryConnect = dbConnector.GetConnectionString();
                            sessionUser.LocationDS = location.GetLocation(sessionUser.LocationID);
                        }
                        else {
                            log.Debug("Checking for more than one assigned location");
                            DataTable assignedLocationsDT = user.GetAssignedLocations(userData.UserID);
                            // More than one assigned location opens the dialog. The dialog lists
                            // every active location, not only the assigned ones.
                            if (assignedLocationsDT.Rows.Count > 1) {
                                RLocation locationRemote = new RLocation();
                                locationRemote.PrimaryConnect = dbConnector.GetConnectionString();
                                DataTable locationsDT = locationRemote.GetLocations();
                                DataView dvLocations = locationsDT.DefaultView;
                                dvLocations.Sort = "locationName";
                                dvLocations.RowFilter = "status = 1";

                                // Maps locationID text to locationName. Hashtable.Add throws on a
                                // duplicate key, which would end up in the catch below.
                                Hashtable table = new Hashtable();
                                foreach (DataRowView drv in dvLocations) {
                                    table.Add(drv["locationID"].ToString(), drv["locationName"].ToString());
                                }

                                foreach (DataRowView drv in dvLocations) {
                                    // Every row in the view already passes the status = 1 filter,
                                    // so each active location becomes one dialog item, named
                                    // through the table built above.
                                    if (Convert.ToInt32(drv["status"]) == 1) {
                                        lstLocationDialog.Items.Add(new ListItem(table[drv["locationID"].ToString()].ToString(), drv["locationID"].ToString()));
                                    }
                                }

                                // Preselects the user's home location in the dialog.
                                SetDropDownListSelection(userData.LocationID.ToString(), lstLocationDialog);
                                log.Debug("more than one location found.  presenting user with options");
                                UpdatePanelLocation.Update();
                                OpenModal("location");
                                // Stops this request short of the lobby; the dialog's select
                                // button continues the login in cmdSelect_Click.
                                isLaunchingLobby = false;
                            }
                            else {
                                //only one location
                                RLocation location = new RLocation();
                                location.PrimaryConnect = dbConnector.GetConnectionString();
                                sessionUser.LocationDS = location.GetLocation(userData.LocationID);
                                sessionUser.LocationID = userData.LocationID;
                            }
                        }

                        if (isLaunchingLobby) {
                            log.Debug("continuing login process");
                            // The counter assigned to this user at this location is copied onto
                            // the session. No counter gives CounterID 0 and an empty name.
                            RCounter counter = new RCounter();
                            counter.PrimaryConnect = dbConnector.GetConnectionString();
                            CounterDS counterData = counter.GetCounter(sessionUser.LocationID, sessionUser.UserDS.UserID);
                            if (counterData != null) {
                                sessionUser.CounterID = counterData.CounterID;
                                sessionUser.CounterName = counterData.CounterName;
                            }
                            else {
                                sessionUser.CounterID = 0;
                                sessionUser.CounterName = "";
                            }
                            Session["sessionUser"] = sessionUser;

                            // A disabled location (status other than 1) lets only administrators
                            // and super administrators through, so they can re-enable it.
                            if ((sessionUser.LocationDS.Status == 1) ||
                                (sessionUser.UserDS.UserLevel == UserLevelType.SUPER_ADMINISTRATOR) ||
                                (sessionUser.UserDS.UserLevel == UserLevelType.ADMINISTRATOR)) {
                                LoginStatus loginStatus = LoginStatus.AVAILABLE;
                                //check the queue access for this user
                                sessionUser = HasQueueAccess(sessionUser.UserDS.UserID, sessionUser.LocationID, sessionUser);
                                if (!sessionUser.HasQueueAccess) {
                                    loginStatus = LoginStatus.NO_TICKETS_AVAILABLE;
                                }

                                //before we bring them to the lobby make sure the sysdata is in the session.
                                systemData = (SystemDataModel)Session["systemData"];
                                // The system data is reloaded if the session lost it, because the
                                // chat and password-age checks below read the systemData field.
                                if (systemData == null) {
                                    LoadSystemData();
                                }

                                //before we open the lobby set the users status to logged in
                                PageBase_LoggedIn pageBase = new PageBase_LoggedIn();
                                // The user's status is recorded for this location before the lobby
                                // opens, and the updated SessionUser is stored again afterwards.
                                pageBase.ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, loginStatus, false, null, false);
                                Session["sessionUser"] = sessionUser;

                                //start IM client
                                if (systemData.AllowIM) {
                                    log.Debug("Setting chat status");
                                    SetChat(sessionUser);
                                }

                                // The password-age check applies only to password logins. Any
                                // Windows path set hasSingleSignon and goes straight to the lobby.
                                if (!hasSingleSignon && PasswordChangeRequired(sessionUser.UserDS.PwdChangeDate)) {
                                    Session["passwordReset"] = true;
                                    // The flag is set before the preferences page opens with
                                    // action=expired; the redirect passes false, so the finally
                                    // still runs.
                                    Response.Redirect("~/UserPref.aspx?action=expired", false);
                                }
                                else {
                                    Response.Redirect("Lobby.aspx", false);
                                }
                            }
                            else {
                                log.Debug("Location is disabled - aborting login process");
                                // The session is abandoned before the dialog opens, so a blocked
                                // user keeps no session from this attempt.
                                UnblockUI();
                                Session.Abandon();
                                ShowDialogBox("Disabled Location", "Your service location, " + sessionUser.LocationDS.LocationName +
                                              ", has been disabled.  Only an administrator can log in to change this status.");
                            }
                        }
                    } //end if UserStatus is ACTIVE
                    else {
                        // Inactive accounts get a message only; the SessionUser stored earlier is
                        // not written in this branch.
                        lblMsg.Text = "Your account is inactive.";
                        messagePanel.Visible = true;
                    }
                }
                else {
                    // Every failed lookup writes an audit record with UserID 0 and the typed
                    // username before the generic message is shown.
                    RSystemTransaction systemTransaction = new RSystemTransaction();
                    systemTransaction.PrimaryConnect = dbConnector.GetConnectionString();
                    AuditTransactionModel atd = new AuditTransactionModel();
                    atd.LogType = SystemTransactionAuditType.SERVICE_CENTER;
                    atd.TranDateTime = DateTime.Now;
                    atd.UserID = 0;
                    atd.Activity = string.Format("LOGIN FAILURE:  Username {0}", login_username.Text);
                    systemTransaction.WriteTransaction(atd);
                    lblMsg.Text = "Invalid username/password";
                    messagePanel.Visible = true;
                }
            }
            catch (Exception ex) {
                // Rewraps the error with the type name, method name, message and stack trace in
                // its text; callers pass it on to ThrowException.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
            finally {
                // Runs on success, failure and error, so the page UI is always unblocked after a
                // login attempt.
                UnblockUI();
            }
        }

        /// <summary>
        /// Best effort: errors are only logged, so a chat failure doesn't stop the login that
        /// called it.
        /// </summary>
        private void SetChat(SessionUser sessionUser) {
            try {
                systemData = (SystemDataModel)Session["systemData"];
                if (systemData.AllowIM) {
                    UpdateChatList("login", sessionUser.UserDS.UserID);
                }
            }
            catch (Exception ex) {
                log.Error(new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                      MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        private bool LoginWindows() {
            try {
                log.Debug("Checking Windows Login");
                bool loginResult = false;
                string login = login_username.Text.Trim();
                string userName = "";
                string domain = "";
                int index = login.IndexOf("\\");
                if (index > 0) {
                    userName = login.Substring(index + 1, login.Length - index - 1);
                    domain = login.Substring(0, index);
                }
                else {
                    userName = login;
                }

                int token1 = 0;

                log.Debug("Windows Username:  " + login);

                log.Debug("Attempting authentication");
                // Logon type 2 is an interactive logon and provider 0 the default provider. Unlike
                // the user name, the password is passed without trimming.
                loginResult = LogonUser(userName, domain, login_password.Text, 2, 0, out token1);
                log.Debug("Result = " + loginResult.ToString());
                log.Debug("PHToken = " + token1.ToString());
                // A nonzero token is a real handle and is closed here, since only the true or
                // false result is used.
                if (token1 != 0)
                {
                    CloseHandle(new IntPtr(token1));
                }
                return loginResult;
            }
            catch (Exception ex) {
                throw new Exception("LoginWindows:  " + ex.Message);
            }
        }

        /// <summary>
        /// Caches the system data in session on first use. Either way the inherited systemData
        /// field is set for later callers such as PasswordChangeRequired.
        /// </summary>
        private void LoadSystemData() {
            try {
                DBConnector dbConnector = (DBConnector)Session["dbConnector"];
                if (Session["systemData"] == null) {
                    RSystemData rSysData = new RSystemData();
                    rSysData.PrimaryConnect = dbConnector.GetConnectionString();
                    systemData = rSysData.GetSystemData();
                    Session["systemData"] = systemData;
                }
                else {
                    systemData = (SystemDataModel)Session["systemData"];
                }
            }
            catch (Exception ex) {
                throw new Exception("LoadSystemData:  " + ex.Message);
            }
        }

        /// <summary>
        /// Finishes the login that doLogin paused for the location dialog, using the SessionUser it
        /// stored in session. It repeats doLogin's enabled-location, queue, status, chat, counter
        /// and password-age steps for the chosen location.
        /// </summary>
        protected void cmdSelect_Click(object sender, EventArgs e) {
            try {
                SessionUser sessionUser = (SessionUser)Session["sessionUser"];
                // The dialog value is a locationID string from the active-location list filled in
                // doLogin.
                sessionUser.LocationID = Convert.ToInt32(lstLocationDialog.SelectedItem.Value);
                DBConnector dbConnector = (DBConnector)Session["dbConnector"];
                RLocation location = new RLocation();
                location.PrimaryConnect = dbConnector.GetConnectionString();
                sessionUser.LocationDS = location.GetLocation(sessionUser.LocationID);
                Session["sessionUser"] = sessionUser;
                // The same rule as in doLogin: a disabled location admits only administrators and
                // super administrators.
                if ((sessionUser.LocationDS.Status == 1) ||
                    (sessionUser.UserDS.UserLevel == UserLevelType.SUPER_ADMINISTRATOR) ||
                    (sessionUser.UserDS.UserLevel == UserLevelType.ADMINISTRATOR)) {
                    LoginStatus loginStatus = LoginStatus.AVAILABLE;
                    //check the queue access for this user
                    sessionUser = HasQueueAccess(sessionUser.UserDS.UserID, sessionUser.LocationID, sessionUser);
                    if (!sessionUser.HasQueueAccess) {
                        loginStatus = LoginStatus.NO_TICKETS_AVAILABLE;
                    }
                    Session["sessionUser"] = sessionUser;
                    PageBase_LoggedIn pageBase = new PageBase_LoggedIn();
                    pageBase.ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, loginStatus, false, null, false);
                    // SetChat checks the instant-messaging setting itself, so it is called here
                    // without a check of its own.
                    SetChat(sessionUser);

                    // check for possible counter access
                    RCounter counter = new RCounter();
                    counter.PrimaryConnect = dbConnector.GetConnectionString();
                    CounterDS counterData = counter.GetCounter(sessionUser.LocationID, sessionUser.UserDS.UserID);
                    if (counterData != null) {
                        sessionUser.CounterID = counterData.CounterID;
                        sessionUser.CounterName = counterData.CounterName;
                    }
                    else {
                        sessionUser.CounterID = 0;
                        sessionUser.CounterName = "";
                    }

                    // The windowsLogin view state, set only by the temp Windows path in doLogin,
                    // exempts the user from the password-age redirect.
                    if (ViewState["windowsLogin"] == null && PasswordChangeRequired(sessionUser.UserDS.PwdChangeDate)) {
                        Session["passwordReset"] = true;
                        Response.Redirect("~/UserPref.aspx?action=expired", false);
                    }
                    else {
                        Response.Redirect("Lobby.aspx", false);
                    }
                }
                else {
                    //the location has been disabled - warn user
                    RunJQueryScript("showLocationDialog");
                    // The location dialog is shown again next to the warning, so the user can pick
                    // another location.
                    ShowDialogBox("Disabled Location", "This service location, " + sessionUser.LocationDS.LocationName +
                                  ", has been disabled.  Only an administrator can log into this location and change its status.");
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
            finally {
                // Unblocks the UI on every outcome, including the disabled-location warning and
                // errors.
                UnblockUI();
            }
        }

        protected void lnkLostPassword_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Reads the user's queues with queueStatus 1 and rebuilds QueueAccessList from queues at
        /// the given location plus call queues at any location. Call queues set HasCallQueueAccess
        /// and any other queue sets HasQueueAccess, whatever its location; neither flag is cleared
        /// here. For example, logging in at location 5, a call queue at location 3 is listed and
        /// sets HasCallQueueAccess, while a non-call queue at 3 is not listed but still sets
        /// HasQueueAccess.
        /// </summary>
        private SessionUser HasQueueAccess(int userID, int locationID, SessionUser sessionUser) {
            try {
                DBConnector dbConnector = (DBConnector)Session["dbConnector"];
                RLMQueue queue = new RLMQueue();
                queue.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dv = queue.GetUserQueues(userID);
                dv.RowFilter = "queueStatus = 1";
                sessionUser.QueueAccessList = new List<QueueAccess>();
                foreach (DataRowView drv in dv) {
                    QueueAccess qa = new QueueAccess();
                    qa.ID = ConvertDataRow.ToInt(drv, "queueID");
                    qa.Type = ConvertDataRow.ToType<QueueType>(drv, "queueType");
                    int locID = ConvertDataRow.ToInt(drv, "locationID");
                    //add it if the location is this location and this user is an editor
                    //of the queue or if the queue is a call queue and this user is
                    //assigned the queue - for both cases.
                    if ((locID == locationID || qa.Type == QueueType.CALL)) {
                        sessionUser.QueueAccessList.Add(qa);
                    }

                    //if this queue is a call queue then
                    // 1) make this user a call center user
                    if (qa.Type == QueueType.CALL) {
                        sessionUser.HasCallQueueAccess = true;
                    }
                    else {
                        sessionUser.HasQueueAccess = true;
                    }
                }
                // The same SessionUser that was passed in is returned, so callers assign it back
                // to their variable.
                return sessionUser;
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void cmdSubmitLicense_Click(object sender, EventArgs e) {
            try {
                int retReg = 0;
                int daysRemain = 0;
                DBConnector dbConnector = (DBConnector)Session["dbConnector"];
                RSystemData remoteSystemData = new RSystemData();
                remoteSystemData.PrimaryConnect = dbConnector.GetConnectionString();
                SysFeatureDS sys;
                bool isReportWriter;
                // Checks the typed serial against the license service with the shared Common
                // settings. The out values report registration days, the report-writer flag, days
                // remaining and the feature set.
                bool result = remoteSystemData.ValidateLicense(serialNumber.Text.Trim(), Common.url, Common.key1,
                    Common.key2, Common.key3, out retReg, out isReportWriter, out daysRemain, out sys);
                if (result) {
                    // Keys with none of the core, enterprise or subscription features are rejected
                    // unless they are report-writer keys.
                    if (!(sys.Core || sys.Enterprise || sys.Subscription) && !isReportWriter) {
                        ShowDialogBox("Invalid License", "Please enter a valid LobbyCentral system license.  Do not use a Kiosk or Reportwriter license.");
                    }
                    else {
                        System.Data.DataTable dt = remoteSystemData.GetKeys();
                        System.Data.DataView dv = dt.DefaultView;
                        // Single quotes are doubled, so the serial forms a valid string literal in
                        // the RowFilter expression.
                        dv.RowFilter = "serialNumber = '" + serialNumber.Text.Trim().Replace("'", "''") + "'";
                        // Only a serial not already stored is saved; a stored one gets the
                        // "already in the system" message.
                        if (dv.Count == 0) {
                            if (remoteSystemData.WriteKey(serialNumber.Text.Trim(), "", GetLocalDateTime())) {
                                // The filter is cleared so the loop revalidates every stored key,
                                // including the one just written.
                                dv.RowFilter = "";
                                ArrayList listRemove = new ArrayList();
                                foreach (DataRowView drv in dv) {
                                    remoteSystemData.ValidateLicense(drv["serialNumber"].ToString(), Common.url,
                                        Common.key1, Common.key2, Common.key3, out retReg, out isReportWriter, out daysRemain, out sys);
                                    // Report-writer keys and subscription keys with retReg at or
                                    // below zero are collected and deleted after the loop, not
                                    // while the view is being read.
                                    if (isReportWriter) {
                                        listRemove.Add(drv["serialNumber"].ToString());
                                    }

                                    if (sys.Subscription) {
                                        if (retReg <= 0) {
                                            // Remove expired subscription keys
                                            listRemove.Add(drv["serialNumber"].ToString());
                                        }
                                    }
                                }
                                foreach (string serial in listRemove) {
                                    remoteSystemData.DeleteKey(serial);
                                }

                                bool isInit = false;
                                ArrayList al;
                                // Re-runs the application license check after the key table
                                // changes, then sets the application flag that Page_Load checks.
                                SystemInit.CheckForLicense(out isInit, out al);
                                Application["hasLicense"] = true;
                                ShowDialogBox("License", "License has been saved.", "Login.aspx");
                                // Reloads this page so Page_Load runs its license and login setup
                                // again with the new key.
                                Response.Redirect("~/Login.aspx", false);
                            }
                            else {
                                ShowDialogBox("Failed", "Could not save license.  Please try again.");
                            }
                        }
                        else {
                            ShowDialogBox("License Exists", "The license number you entered is already in the system.  Please try again.");
                        }
                    }
                }
                else {
                    ShowDialogBox("Invalid Key", "The product key entered is invalid.  Please try again.");
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void cmdContinue_Click(object sender, EventArgs e) {
            try {
                DBConnector dbConnector = (DBConnector)Session["dbConnector"];
                RUser remUser = new RUser();
                remUser.PrimaryConnect = dbConnector.GetConnectionString();
                UserModel userDS = remUser.GetUser(resetUsername.Text);
                if (userDS.UserID > 0) {
                    // A user with an empty security question can't reset here. The dialog closes
                    // and the user is told to contact the administrator.
                    if (!userDS.SecurityQuestion.Equals("")) {
                        // The user id is kept in view state for cmdAnswerQuestion_Click; the
                        // question is shown and the first dialog is swapped for the second.
                        ViewState["userID"] = userDS.UserID;
                        securityQuestion.Text = userDS.SecurityQuestion;
                        UpdatePanelSecurity.Update();
                        resetUsername.Text = "";
                        UpdateResetPassword.Update();
                        CloseModal("reset-account");
                        OpenModal("security-question");
                    }
                    else {
                        CloseModal("reset-account");
                        ShowDialogBox("Security", "A security question was not established for your account.   " +
                                                  "Please contact your site administrator to reset your password.");
                    }
                }
                else {
                    // An unknown username only shows the invalid label inside the still-open reset
                    // dialog.
                    lblInvalidEmail.Visible = true;
                    UpdateResetPassword.Update();
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void cmdCancel_Click(object sender, EventArgs e) {
            // Clears the typed username and refreshes its update panel before closing the dialog.
            resetUsername.Text = "";
            UpdateResetPassword.Update();
            CloseModal("reset-account");
        }

        protected void cmdCancelPass_Click(object sender, EventArgs e) {
            // Clears the typed answer and refreshes its update panel before closing the dialog.
            securityAnswer.Text = "";
            UpdatePanelSecurity.Update();
            CloseModal("security-question");
        }

        protected void cmdAnswerQuestion_Click(object sender, EventArgs e) {
            try {
                DBConnector dbConnector = (DBConnector)Session["dbConnector"];
                // With no user id in view state, the user gets the timeout dialog and the login
                // page again.
                if (ViewState["userID"] != null) {
                    RUser remUser = new RUser();
                    remUser.PrimaryConnect = dbConnector.GetConnectionString();
                    UserModel userData = remUser.GetUser(Convert.ToInt32(ViewState["userID"]));
                    if (userData != null) {
                        // The answer is compared ignoring case via ToUpper and otherwise exactly,
                        // with no trimming of either side.
                        if (userData.SecurityAnswer.ToUpper().Equals(securityAnswer.Text.ToUpper())) {
                            // The new password is stored encrypted, and PwdChangeDate is reset to
                            // the local time, so PasswordChangeRequired starts counting again from
                            // now.
                            userData.Password = Crypto.EncryptPassword(newPassword.Text);
                            userData.PwdChangeDate = GetLocalDateTime();
                            remUser.WriteUser(userData);
                            // Every successful reset writes an audit record tied to the user's id.
                            RSystemTransaction systemTransaction = new RSystemTransaction();
                            systemTransaction.PrimaryConnect = dbConnector.GetConnectionString();
                            AuditTransactionModel atd = new AuditTransactionModel();
                            atd.LogType = SystemTransactionAuditType.SERVICE_CENTER;
                            atd.TranDateTime = DateTime.Now;
                            atd.UserID = userData.UserID;
                            atd.Activity = "Password changed by user using security challenge";
                            systemTransaction.WriteTransaction(atd);
                            CloseModal("security-question");
                            ShowDialogBox("Password Updated", "Your password has been updated.");
                        }
                        else {
                            // A wrong answer only shows the invalid label inside the still-open
                            // dialog.
                            lblInvalidAnswer.Visible = true;
                            UpdatePanelSecurity.Update();
                        }
                    }
                    else {
                        ShowDialogBox("Error", "An error has occured.  Please try again.", "Login.aspx");
                    }
                }
                else {
                    ShowDialogBox("Timeout", "For security purposes, your session has timed-out.", "", 0, "Login.aspx");
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// This function determines whether a password reset is required if a specified number of days has passed since reset date
        /// </summary>
        /// <param name="pwdChangeDate"></param>
        /// <returns></returns>
        private bool PasswordChangeRequired(DateTime pwdChangeDate) {
            try {
                // Reads PasswordExpireDays from the inherited systemData field, so system data
                // must be loaded before this is called. For example, with 90 days and a change
                // 90.5 days ago, TotalDays 90.5 >= 90 returns true; a setting of 0 makes any past
                // change date return true.
                int valDays = systemData.PasswordExpireDays;
                TimeSpan ts = DateTime.Now.Subtract(pwdChangeDate);
                if (ts.TotalDays >= valDays) {
                    return true;
                }
                return false;
            }
            catch (Exception ex) {
                // Rewraps the error with the type and method name and the message only; callers
                // handle it like their other errors.
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
