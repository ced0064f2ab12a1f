/*
 * Lets the logged-in user view and edit their own profile: login name and password, contact
 * details and mobile carrier, notification method and polling interval, alert sounds, a security
 * question and answer, and two list-display options. On the first request, Page_Load fills the
 * interval, carrier and audio lists and then selects the values stored in the session's UserDS.
 * The selection-changed handlers switch dependent controls on and off during postbacks.
 * cmdSave_Click checks the password and mobile carrier, copies the control values onto the user
 * model, saves it through RUser, puts it back into Session and writes audit entries. Any list must
 * be filled before a value can be selected in it.
 */
using System;

using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;
using GalsaRel.Utils.Security;
using GalsaRel.Utils;

using System.Collections.Generic;
using System.IO;
using System.Web.UI.WebControls;
namespace ServiceCenter_Web
{
    public partial class UserPref : PageBase_LoggedIn
    {
        /// <summary>
        /// Setup runs only on the first request. LoadPullIntervals and LoadMobileCarriers add items
        /// without clearing the list, so running them again on a postback would duplicate the
        /// entries that view state already holds.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // The lists are filled first so that the SetDropDownListSelection calls below
                    // have items to match.
                    LoadPullIntervals();
                    LoadMobileCarriers();
                    SetAjaxFocus(password);
                    // load the previously-selected stuff

                    userID.Text = sessionUser.UserDS.UserID.ToString();
                    SetDropDownListSelection(sessionUser.UserDS.NotificationMethod.ToString(), notificationMethod);
                    SetDropDownListSelection(sessionUser.UserDS.PullIntervalInMS.ToString(), pullInterval);

                    // For hideShowWQ, index 1 means expanded. cmdSave_Click reads it back with the
                    // same mapping.
                    if (sessionUser.UserDS.ExpandWaitingList)
                        hideShowWQ.SelectedIndex = 1;
                    else
                        hideShowWQ.SelectedIndex = 0;

                    // inServiceList is the other way round: index 0 means show all requests.
                    // cmdSave_Click must keep this inverted mapping.
                    if (sessionUser.UserDS.ShowAllInServiceRequests)
                        inServiceList.SelectedIndex = 0;
                    else
                        inServiceList.SelectedIndex = 1;

                    // Only notificationMethod index 1 enables the interval list here.
                    // notificationMethod_SelectedIndexChanged enables it for any index except 0.
                    if (notificationMethod.SelectedIndex == 1)
                        pullInterval.Enabled = true;

                    // With action=expired in the query string, the notice is shown and the
                    // requirePasswordChange validator is switched on, so a new password must be
                    // entered. cmdSave_Click checks the same value to send the user to the lobby
                    // after saving.
                    if (GetQueryStringValue("action").Equals("expired"))
                    {
                        expired.Visible = true;
                        requirePasswordChange.Enabled = true;
                    }

                    // add security question stuff
                    if (!sessionUser.UserDS.SecurityQuestion.Equals(""))
                    {
                        SetDropDownListSelection(sessionUser.UserDS.SecurityQuestion, securityQuestion);

                        // An empty value on the selected item is treated as a custom question.
                        // "custom" is then selected and the stored text is moved into the
                        // free-text box with its validator.
                        if (securityQuestion.SelectedItem.Value.Equals(""))    // it's a custom security question
                        {
                            SetDropDownListSelection("custom", securityQuestion);
                            customSecurityQuestion.Visible = true;
                            valCustomQuestion.Visible = true;
                            customSecurityQuestion.Text = sessionUser.UserDS.SecurityQuestion;
                        }
                    }

                    // When an answer is already stored, the answer box and its validator are
                    // hidden and a label takes their place. cmdSave_Click only overwrites
                    // SecurityAnswer when the box holds text, so the stored answer survives a
                    // save.
                    if (!String.IsNullOrEmpty(sessionUser.UserDS.SecurityAnswer)) // there's an answer already
                    {
                        valSecurityAnswer.Visible = false;      // so they don't have to supply a new one...
                        hiddenAnswer.Visible = true;
                        securityAnswer.Visible = false;
                    }
                    else
                    {
                        valSecurityAnswer.Visible = true;      // they need one for the first time
                        hiddenAnswer.Visible = false;
                        securityAnswer.Visible = true;
                    }

                    // do the username if it's windows authentication AND the system is set to use it
                    //  then disable the password fields.
                    if (!String.IsNullOrEmpty(sessionUser.UserDS.WindowsLogin) && systemData.UseSingleSignon) // Windows Login for this user
                    {
                        // no need for username/password for windows login user
                        password.Enabled = false;
                        confirmPassword.Enabled = false;
                        pwdExpireDate.Text = "n/a";
                        pwdChangeDate.Text = "n/a";
                        // The Windows login is shown as the username. cmdSave_Click writes the
                        // textbox back to WindowsLogin under this same condition, so the two
                        // branches must stay in step.
                        username.Text = sessionUser.UserDS.WindowsLogin;
                    }
                    else
                    {
                        username.Text = sessionUser.UserDS.UserName;
                        // 1900-01-01 counts as "never changed". Otherwise the expiry shown is the
                        // change date plus PasswordExpireDays; with a setting of 90, it is 90 days
                        // after the last change.
                        if (sessionUser.UserDS.PwdChangeDate > new DateTime(1900, 1, 1)) // Last change date is not the first initializaion date
                        {
                            pwdExpireDate.Text = sessionUser.UserDS.PwdChangeDate.AddDays(systemData.PasswordExpireDays).ToShortDateString();
                            pwdChangeDate.Text = sessionUser.UserDS.PwdChangeDate.ToShortDateString();
                        }
                        else
                        {
                            // A password that was never changed is shown as expiring today.
                            pwdExpireDate.Text = DateTime.Now.ToShortDateString(); // Set today's date
                            pwdChangeDate.Text = "Never";
                        }
                    }

                    firstName.Text = sessionUser.UserDS.FirstName;
                    lastName.Text = sessionUser.UserDS.LastName;
                    email.Text = sessionUser.UserDS.Email;
                    mobilePhone.Text = sessionUser.UserDS.MobileNumber;
                    SetDropDownListSelection(sessionUser.UserDS.MobileCarrier.ToString(), mobileCarrier);
                    SetDropDownListSelection(sessionUser.UserDS.NotificationPlugIn.ToString(), notificationPlugin);

                    // load audio file list
                    LoadAudioFiles();

                    // The audio lists were rebuilt just above, after notificationPlugin was
                    // selected, so they hold only the files for that plugin. Stored sound names
                    // have no extension, matching the list values.
                    SetDropDownListSelection(sessionUser.UserDS.CheckInSoundFile, checkInAlert);
                    SetDropDownListSelection(sessionUser.UserDS.OverdueSoundFile, overdueAlert);

                    // A mobile number with no carrier shows the provider warning at once, the same
                    // rule that cmdSave_Click enforces.
                    if (!string.IsNullOrEmpty(sessionUser.UserDS.MobileNumber) && string.IsNullOrEmpty(sessionUser.UserDS.MobileCarrier))
                        valProvider.Visible = true;
                }
            }
            catch (Exception ex)
            { ThrowException(ex); }
        }
        /// <summary>
        /// Rebuilds both alert lists from the files in ~/includes/audio. Plugin index 1 lists .wav
        /// files and any other index lists .mp3. Names are stripped of their folder and extension
        /// and then sorted. Any earlier selection is lost, so callers must select values again
        /// afterwards.
        /// </summary>
        private void LoadAudioFiles()
        {
            try
            {
                checkInAlert.ClearSelection();
                checkInAlert.Items.Clear();
                overdueAlert.ClearSelection();
                overdueAlert.Items.Clear();
                string folder = Server.MapPath("~/includes/audio");
                string extension = "*.mp3";    // default to mp3 for now...

                if (notificationPlugin.SelectedIndex == 1) // google plugin - must use wav files
                    extension = "*.wav";

                // If the folder has no matching files, both lists end up holding only "No sound".
                string[] fileNames = Directory.GetFiles(folder, extension);
                List<string> cleanNames = new List<string>();
                foreach (var name in fileNames)
                {
                    // For example, a full path ending in chime.mp3 becomes the item "chime", used
                    // as both its text and its value.
                    cleanNames.Add(Path.GetFileNameWithoutExtension(name));
                }
                cleanNames.Sort();
                checkInAlert.DataSource = cleanNames;
                checkInAlert.DataBind();
                overdueAlert.DataSource = cleanNames;
                overdueAlert.DataBind();

                // The "No sound" item is inserted after DataBind because binding replaces the
                // existing items. Its empty value is what gets saved when no sound is chosen.
                checkInAlert.Items.Insert(0, new ListItem("No sound", ""));
                overdueAlert.Items.Insert(0, new ListItem("No sound", ""));
            }
            catch (Exception ex)
            {
                // The error is rethrown with the class name, method name, message and stack trace
                // packed into the text. The original exception is not attached as an inner
                // exception.
                throw new Exception(string.Format("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            // Passing false lets the request finish normally instead of aborting the thread
            // mid-response.
            Response.Redirect("~/Lobby.aspx",false);        // Go to the user's starting page
        }
        /// <summary>
        /// The save runs in this order: check the password, check the mobile carrier, then either
        /// write everything or show an error dialog. UnblockUI in the finally block runs whether
        /// the save succeeds, fails or throws.
        /// </summary>
        protected void cmdSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Create the transaction so we can log any changed pieces.
                RSystemTransaction tran = new RSystemTransaction();
                // The one AuditTransactionModel instance is reused for both possible audit
                // entries, with its time, user and activity set again before each write.
                tran.PrimaryConnect = dbConnector.GetConnectionString();
                AuditTransactionModel trans = new AuditTransactionModel();
                trans.LogType = SystemTransactionAuditType.UserTran;

                UserModel user = sessionUser.UserDS;

                // See if we need to wnrite the password out
                bool okayToWrite = true; // assume we are okay until proven otherwise

                valProvider.Visible = false;
                string newPassword = null;
                // this is done here to ensure any new password entry is processed BEFORE we clear the text input fields
                if (!password.Text.Equals(""))  // check passowrd
                {
                    string compare = Crypto.EncryptPassword(password.Text); // get encrypted password

                    if (!compare.Equals(sessionUser.UserDS.Password))  // Now compare them
                    {
                        newPassword = compare;
                        lblInvalidPass.Visible = false;
                    }
                    else    // error on same pwd
                    {
                        okayToWrite = false;
                        lblInvalidPass.Visible = true;
                    }
                }

                // A carrier is required only when a mobile number is entered and no Twilio account
                // SID is configured.
                if (!string.IsNullOrEmpty(mobilePhone.Text) && string.IsNullOrEmpty(mobileCarrier.SelectedItem.Value) && string.IsNullOrEmpty(systemData.TwilioAccountSID))
                {
                    okayToWrite = false;
                    valProvider.Visible = true;
                }

                // If either check failed, nothing is written and only the error dialog is shown.
                if (okayToWrite)
                {
                    if (newPassword != null)
                    {
                        // After a successful change, the "passwordReset" session flag is cleared
                        // and the change date is stamped. The password audit entry is written
                        // before the profile itself is saved.
                        Session["passwordReset"] = null;
                        user.Password = newPassword;
                        user.PwdChangeDate = GetLocalDateTime();

                        trans.TranDateTime = DateTime.Now;
                        trans.UserID = sessionUser.UserDS.UserID;
                        trans.Activity = "User changed password";
                        tran.WriteTransaction(trans);
                    }

                    // fill in the data
                    user.NotificationMethod = Convert.ToInt32(notificationMethod.SelectedItem.Value);
                    // The list values are milliseconds, for example "120000" for 2 minutes, as
                    // built by LoadPullIntervals.
                    user.PullIntervalInMS = Convert.ToInt32(pullInterval.SelectedItem.Value);

                    user.FirstName = firstName.Text.Trim();
                    user.LastName = lastName.Text.Trim();

                    // Handle username and windows login 
                    if ( !String.IsNullOrEmpty(sessionUser.UserDS.WindowsLogin) && systemData.UseSingleSignon) // windows user with password
                        user.WindowsLogin = username.Text;
                    else
                        user.UserName = username.Text;

                    user.Email = email.Text;
                    user.MobileNumber = mobilePhone.Text;

                    // The placeholder carrier has an empty value, which is stored as "0".
                    string mc = mobileCarrier.SelectedItem.Value;
                    if (string.IsNullOrEmpty(mc))
                        user.MobileCarrier = "0";
                    else
                        user.MobileCarrier = mc;

                    // deal with security questions/answers here
                    if (securityQuestion.SelectedItem.Value.Equals("custom"))
                    {
                        // A custom question is saved as its free text. A predefined question is
                        // saved as the item's display text, not its value.
                        user.SecurityQuestion = customSecurityQuestion.Text;
                    }
                    else
                    {
                        user.SecurityQuestion = securityQuestion.SelectedItem.Text;
                    }
                    // An empty answer box leaves the existing answer unchanged.
                    if (!string.IsNullOrEmpty(securityAnswer.Text))
                    {
                        user.SecurityAnswer = securityAnswer.Text;
                    }
                    // done with security questions/answers...

                    if (hideShowWQ.SelectedIndex == 0)
                        user.ExpandWaitingList = false;
                    else
                        user.ExpandWaitingList = true;

                    // Index 0 means "show all", the inverted mapping also used in Page_Load.
                    if (inServiceList.SelectedIndex == 0)
                        user.ShowAllInServiceRequests = true;
                    else
                        user.ShowAllInServiceRequests = false;

                    // audio alert settings
                    user.CheckInSoundFile = checkInAlert.SelectedItem.Value;
                    user.OverdueSoundFile = overdueAlert.SelectedItem.Value;
                    // The plugin value is parsed as an integer. Page_Load selects it again through
                    // its ToString form.
                    user.NotificationPlugIn = Convert.ToInt32(notificationPlugin.SelectedItem.Value);

                    // write out changes
                    RUser ruser = new RUser();
                    ruser.PrimaryConnect = dbConnector.GetConnectionString();
                    // The record is saved first and then stored back into Session, so later pages
                    // read the updated values from sessionUser.
                    ruser.WriteUser(user);
                    sessionUser.UserDS = user;
                    Session["sessionUser"] = sessionUser;

                    trans.TranDateTime = DateTime.Now;
                    trans.UserID = sessionUser.UserDS.UserID;
                    trans.Activity = "User updated profile";
                    tran.WriteTransaction(trans);

                    // A user who came here because the password expired is redirected to the
                    // lobby. Everyone else stays on the page and sees a confirmation.
                    if (GetQueryStringValue("action").Equals("expired"))
                        Response.Redirect("Lobby.aspx",false);
                    else
                        ShowActionMessage("Changes have been saved");
                }
                else
                    ShowDialogBox("Error", "Please correct the errors shown.");

                // The panel is refreshed on both outcomes so that lblInvalidPass and valProvider
                // show their current state.
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            { ThrowException(ex); }
            finally
            { UnblockUI(); }
        }
        protected void notificationMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
               // Index 0 disables the interval list and any other method enables it.
               if (notificationMethod.SelectedIndex == 0)
                    pullInterval.Enabled = false;
                else
                    pullInterval.Enabled = true;
            }
            catch (Exception ex)
            { ThrowException(ex); }
        }
        /// <summary>
        /// Adds 60 items for 1 to 60 seconds (values 1000 to 60000), then 14 items for 2 to 15
        /// minutes (values 120000 to 900000), 74 in all. The minutes start at 2 because 60 seconds
        /// already covers one minute.
        /// </summary>
        private void LoadPullIntervals()
        {
            try
            {
                for (int i = 1; i <= 60; i++)
                {
                    int value = i * 1000;
                    ListItem li = new ListItem(string.Format("{0} seconds",i), value.ToString());
                    pullInterval.Items.Add(li);
                }

                for (int i = 2; i <= 15; i++)
                {
                    var value = i * 60000;
                    ListItem li = new ListItem(string.Format("{0} minutes", i), value.ToString());
                    pullInterval.Items.Add(li);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Changing the question always requires a new answer. The answer box and its validator are
        /// shown and the placeholder label is hidden, whichever question is picked.
        /// </summary>
        protected void securityQuestion_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Only the "custom" item shows the free-text question box and its validator.
                if (securityQuestion.SelectedItem.Value.Equals("custom"))
                {
                    customSecurityQuestion.Visible = true;
                    valCustomQuestion.Visible = true;
                }
                else // hide the question text
                {
                    customSecurityQuestion.Visible = false;
                    valCustomQuestion.Visible = false;
                }
                valSecurityAnswer.Visible = true;
                hiddenAnswer.Visible = false;
                securityAnswer.Visible = true;
            }
            catch (Exception ex)
            { ThrowException(ex); }
        }
        private void LoadMobileCarriers()
        {
            try
            {
                // The placeholder has an empty value. Page_Load, cmdSave_Click and
                // mobileCarrier_SelectedIndexChanged all treat an empty value as "no carrier".
                mobileCarrier.Items.Add(new ListItem("--- select provider ---", ""));

                List<MobileProviderDS> carrierList = Common.GetMobileCarriers();
                foreach (MobileProviderDS mobile in carrierList)
                {
                    // Each item's value is the provider ID as a string, matching what is saved in
                    // MobileCarrier.
                    mobileCarrier.Items.Add(new ListItem(mobile.ProviderName, mobile.ProviderID.ToString()));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        protected void notificationPlugin_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Need to filter the audio lists for Google
                LoadAudioFiles();
            }
            catch (Exception ex)
            { ThrowException(ex); }
        }
        protected void mobileCarrier_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The warning is cleared first and shown again only if a number is entered while
                // the placeholder is selected.
                valProvider.Visible = false;
                if (!string.IsNullOrEmpty(mobilePhone.Text))
                {
                    if(string.IsNullOrEmpty(mobileCarrier.SelectedItem.Value))
                        valProvider.Visible = true;
                }
                // The panel is refreshed so the change to the warning appears without a full page
                // reload.
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
    }
}
