/*
 * Admin settings page: on the first request it copies the shared systemData object and chosen
 * config-file values into form controls, and on submit it copies them back, saves them to the
 * database and updates the configuration file. Page_Load admits only admin users, then
 * LoadMaxTimeSlotOptions and LoadSystemSettings fill the lists and apply the stored selections.
 * The order in which list items are added fixes the indexes that cmdSubmit_Click reads back, so
 * the load and save code must change together. On submit, cmdSubmit_Click writes the system data
 * and an audit entry, tests new database credentials, and stages changed config keys through one
 * ConfigFileFactory that commits once. The other handlers run standalone actions such as test
 * email and SMS, config encryption, chat reset, reindexing and showing dependent panels, while
 * reseller sessions never see the database settings or the single sign-on option.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;
using System.Collections.Generic;
using System.Configuration;
using log4net;
using GalsaRel.DatabaseManager;
using System.Reflection;
using GalsaRel.Utils.Mail;
using ServiceCenter_Web.appCode;
using Twilio;

namespace ServiceCenter_Web.admin
{
    /// <summary>
    /// Summary description for SystemOptions.
    /// </summary>
    public partial class SystemOptions : PageBase_Admin
    {
        #region Variables
        /// <summary>
        /// Set in Page_Load on every request. The page object is built fresh per request and
        /// Page_Load runs before control events, so the click handlers can rely on this value. It
        /// decides whether the single sign-on item exists in the options list.
        /// </summary>
        bool isReseller = false;
        #endregion

        #region Init

        /// <summary>
        /// Lists are filled only on the first request. On postbacks they are not rebuilt, so the
        /// event handlers read the items and indexes that the first request created.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Any non-null reseller entry counts; its value is never inspected.
                if (Session["reseller"] != null)
                    isReseller = true;

                // Only admin users reach the loading code; every other level is sent to the
                // no-access page.
                if (sessionUser.UserDS.UserLevel == UserLevelType.Admin)
                {
                    if (!IsPostBack)
                    {
                        //load maxappt per slot
                        LoadMaxTimeSlotOptions();

                        LoadSystemSettings();
                        
                        // The client-side confirm returns false when the user cancels, which stops
                        // the postback, so resetChat_Click runs only after the user agrees.
                        resetChat.Attributes.Add("onclick", "return confirm('This will delete all open and closed sessions, but not messages.  Users must re-login after running this function.  Do you wish to proceed?');");
                    }
                }
                else
                {
                    // Passing false lets the current request finish instead of aborting the
                    // thread, so the catch below does not receive a thread-abort exception from
                    // the redirect.
                    Response.Redirect("~/NoAccess.aspx", false);
                }
            }
            catch (Exception ex)
            {
                // Anything raised while loading goes to ThrowException, including the rewrapped
                // exceptions that the helper methods throw.
                ThrowException(ex);
            }
        }
        #endregion

        #region Form

        /// <summary>
        /// Values 1 through 100 give 100 numbered items, and the Unlimited entry is added last with
        /// value 0, so a saved MaxAppointmentPerSlot of 0 means no limit. This runs before
        /// LoadSystemSettings, which selects the stored value in this list.
        /// </summary>
        private void LoadMaxTimeSlotOptions()
        {
            try
            {
                for (int i = 1; i <= 100; i++)
                {
                    maxApptPerSlot.Items.Add(new ListItem(i.ToString(), i.ToString()));
                }
                maxApptPerSlot.Items.Add(new ListItem("Unlimited (not recommended)", "0"));
            }
            catch (Exception ex)
            {
                // Rewraps the error as text with the declaring type, method name, message and
                // stack trace. The original exception object is not attached, so callers see only
                // this string.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Fills one alert color list with three choices whose values are hex color codes. The
        /// code, not the label, is what CreateAlertColor saves and what the load step matches
        /// against.
        /// </summary>
        private void LoadColorPallet(DropDownList ddlist)
        {
            try
            {
                ddlist.Items.Add(new ListItem("Green", "#00FF00"));
                ddlist.Items.Add(new ListItem("Yellow", "#FFFF00"));
                ddlist.Items.Add(new ListItem("Red", "#FF0000"));
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// The Off item has an empty value, which CreateAlertColor stores as 0 minutes. The rest
        /// run from 1 to 200, giving 201 items in all; "1 minute" is added on its own only to get
        /// the singular label.
        /// </summary>
        private void LoadColorMinutes(DropDownList ddlist)
        {
            try
            {
                ddlist.Items.Add(new ListItem("Off", ""));
                ddlist.Items.Add(new ListItem("1 minute", "1"));
                for (int i = 2; i <= 200; i++)
                {
                    ddlist.Items.Add(new ListItem(String.Format("{0} minutes", i), i.ToString()));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Builds every list on the page and copies stored values into the controls, then refreshes
        /// each update panel. It is called on the first request and again after the config file is
        /// encrypted or decrypted.
        /// </summary>
        private void LoadSystemSettings()
        {
            try
            {
                // The status label and the button text change together, so the button always
                // offers the opposite of the current state, matching the toggle in
                // encryptDecryptConfig_Click.
                if (ConfigFileFactory.IsCustomerSettingsEncrypted())
                {
                    encryptStatus.Text = "Encrypted";
                    encryptDecryptConfig.Text = "Unprotect Configuration";
                }
                else
                {
                    encryptStatus.Text = "NOT Encrypted";
                    encryptDecryptConfig.Text = "Protect Configuration";
                }

                // Item values are the enum's integers as text, which cmdSubmit_Click parses back
                // with Enum.Parse.
                operationMode.Items.Add(new ListItem("Capture Time In, Time Seen, and Time Out (recommended)", ((int)OperationMode.Active).ToString()));
                operationMode.Items.Add(new ListItem("Capture Time In and Time Out", ((int)OperationMode.Passive).ToString()));
                // Selection is by index, so it relies on Active being added first and Passive
                // second.
                switch (systemData.OperationMode)
                {
                    case OperationMode.Active:
                        operationMode.SelectedIndex = 0;
                        break;
                    case OperationMode.Passive:
                        operationMode.SelectedIndex = 1;
                        // Only Passive shows the visitor options. Both radio lists are cleared
                        // before their index is set.
                        visitorOption.Visible = true;

                        closeAfterOpen.ClearSelection();
                        showAllVisitors.ClearSelection();

                        // Index 0 means CloseAfterCheckIn is false and index 1 means true;
                        // cmdSubmit_Click maps them back the same way.
                        if (!systemData.CloseAfterCheckIn)
                        {
                            closeAfterOpen.SelectedIndex = 0;
                        }
                        else
                        {
                            closeAfterOpen.SelectedIndex = 1;
                        }
                        // Here index 1 stands for ShowVisitorByQueue being true.
                        if (systemData.ShowVisitorByQueue)
                        {
                            showAllVisitors.SelectedIndex = 1;
                        }
                        else
                        {
                            showAllVisitors.SelectedIndex = 0;
                        }
                        break;
                    // Off has no list item by default. It is added as the third item, at index 2,
                    // only when it is already the stored mode, so an admin can keep Off but cannot
                    // choose it otherwise.
                    case OperationMode.Off:
                        operationMode.Items.Add(new ListItem("Off", ((int)OperationMode.Off).ToString()));
                        operationMode.SelectedIndex = 2;
                        break;
                }

                // All three color and minute lists are filled before the stored selections are
                // applied below.
                LoadColorPallet(colorAlert1);
                LoadColorPallet(colorAlert2);
                LoadColorPallet(colorAlert3);
                LoadColorMinutes(colorAlertMin1);
                LoadColorMinutes(colorAlertMin2);
                LoadColorMinutes(colorAlertMin3);

                if (systemData.ListAlertColors != null)
                {
                    // An Id of 1 to 3 picks the matching pair of lists, and any other Id is
                    // ignored. Minutes are matched as text, so a stored 15 selects the item whose
                    // value is "15".
                    foreach (ListAlertColorModel colorModel in systemData.ListAlertColors)
                    {
                        switch (colorModel.Id)
                        {
                            case 1:
                                SetDropDownListSelection(colorModel.ColorCode, colorAlert1);
                                SetDropDownListSelection(colorModel.Minutes.ToString(), colorAlertMin1);
                                break;
                            case 2:
                                SetDropDownListSelection(colorModel.ColorCode, colorAlert2);
                                SetDropDownListSelection(colorModel.Minutes.ToString(), colorAlertMin2);
                                break;
                            case 3:
                                SetDropDownListSelection(colorModel.ColorCode, colorAlert3);
                                SetDropDownListSelection(colorModel.Minutes.ToString(), colorAlertMin3);
                                break;
                        }
                    }
                }
                SetDropDownListSelection(systemData.RepeatODAlert, repeatingOD);

                //---------max slot booking
                SetDropDownListSelection(systemData.MaxAppointmentPerSlot, maxApptPerSlot);
                //----------------------
                
                options.Items.Add(new ListItem("Enable \"first one in, first one out\" rule", "0"));
                // Item order, not the value strings, fixes the indexes used by the load and save
                // code. Index 0 is the first-in rule and index 1 the messenger; values 3 to 15 sit
                // at indexes 2 to 14; single sign-on (value 2) comes last at index 15 when
                // present. Inserting an item shifts every later index in both places.
                options.Items.Add(new ListItem("Enable Messenger", "1"));
                options.Items.Add(new ListItem("Track time for add-on services", "3"));
                options.Items.Add(new ListItem("Show long service description when creating a request", "4"));
                options.Items.Add(new ListItem("Disable single customer mode", "5"));
                // The label puts the configured person descriptor into both {0} placeholders.
                options.Items.Add(new ListItem(String.Format("Make {0} Number a required field when checking in a new {0}", systemData.PersonDescriptor), "6"));
                options.Items.Add(new ListItem("Allow users to join and leave service queues", "7"));
                options.Items.Add(new ListItem("Show all users in the Assign To list when creating a request", "8"));
                options.Items.Add(new ListItem("Hide logged out users in the Assign To list", "9"));
                options.Items.Add(new ListItem("Disable custom field validation during edit", "10"));
                options.Items.Add(new ListItem("Allow check-in prioritization by first(original) check-in time for transfers", "11"));
                options.Items.Add(new ListItem("Require customer record from kiosk check-in to be assigned by user (duplicate checking)", "12"));
                options.Items.Add(new ListItem("Disable Help Card in Check-Out window", "13"));
                options.Items.Add(new ListItem("Enable 'last, first middle' format for customer name in lists", "14"));
                options.Items.Add(new ListItem("Combine multiple queues on check-in management page", "15"));
                // Resellers get only 15 items, so index 15 is read only when this item was added.
                if (!isReseller)
                    options.Items.Add(new ListItem("Use Single-Sign On", "2"));

                // Indexes 0 to 6 map one to one onto the notification flags. The item values are
                // not read in this class; every access is by index.
                notifyOptions.Items.Add(new ListItem("Email check-in notification message to users", "0"));
                notifyOptions.Items.Add(new ListItem("Email new work ticket notification to users", "1"));
                notifyOptions.Items.Add(new ListItem("Mask customer name in notification emails and texts", "2"));
                notifyOptions.Items.Add(new ListItem("Send text check-in notification to users", "3"));
                notifyOptions.Items.Add(new ListItem("Include custom field responses in email notification", "4"));
                notifyOptions.Items.Add(new ListItem("Enable customer text paging", "5"));
                notifyOptions.Items.Add(new ListItem("Email queue users when a pending or in-service check-in is deleted", "deleteNotify"));

                // Neither item has an explicit value. Index 0 is appointments and index 1 the
                // visitor center, and each is checked when its matching Disable flag is false.
                apps.Items.Add(new ListItem("Appointments"));
                apps.Items.Add(new ListItem("Visitor Security Center"));

                // A count of zero or less shows as an empty box, and cmdSubmit_Click turns an
                // empty box back into 0, so blank and zero round-trip the same way.
                if (systemData.NotificationCountSupervisor > 0)
                {
                    notifySupervisor.Text = systemData.NotificationCountSupervisor.ToString();
                }
                else
                {
                    notifySupervisor.Text = "";
                }

                if (systemData.NotificationCountUser > 0)
                {
                    notifyUsers.Text = systemData.NotificationCountUser.ToString();
                }
                else
                {
                    notifyUsers.Text = "";
                }
                
                // The Hide flags are stored inverted: a checked box means the field is shown.
                if (!systemData.HideOtherService)
                {
                    otherService.Checked = true;
                }

                if (!systemData.HideReferrer)
                {
                    referredBy.Checked = true;
                }

                if (!systemData.HideAccountNumberField)
                {
                    accountNumber.Checked = true;
                }

                if (!systemData.HideInternalCustomerNumberField)
                {
                    internalCustNum.Checked = true;
                }

                personDescriptor.Text = systemData.PersonDescriptor;
                company.Text = systemData.CompanyName;
                // The server address comes from the config file, not from systemData, and
                // cmdSubmit_Click writes it back there.
                lobbycentralServer.Text = Common.GetConfigValue("lobbyCentralServer");
                callQueueReminder.Text = systemData.CallQueueReminder.ToString();                
                smtpServer.Text = systemData.SmtpServer;
                smtpUser.Text = systemData.SmtpUser;
                // The password is set through the value attribute rather than Text, because a
                // password-mode text box does not render its Text; this keeps the stored password
                // in the field across the round trip.
                smtpPass.Attributes["value"] = systemData.SmtpPass;
                defaultSender.Text = systemData.SMTPSender;
                // A port of 0 means none is set and shows as blank; the save step maps blank back
                // to 0.
                if (systemData.SMTPPort > 0)
                {
                    smtpPort.Text = systemData.SMTPPort.ToString();
                }
                else
                {
                    smtpPort.Text = "";
                }
                useTLS.Checked = systemData.EnableTLS;

                // These indexes must match the order of the Add calls above. For example, index 2
                // is the add-on services item, whose value is "3".
                if (systemData.UseCPGuard)
                {
                    options.Items[0].Selected = true;
                }
                if (systemData.AllowIM)
                {
                    options.Items[1].Selected = true;
                }

                options.Items[2].Selected = systemData.BreakDownServices;
                options.Items[3].Selected = systemData.ShowHelpOnOpen;
                options.Items[4].Selected = systemData.UseMultiCustomerTicketHandling;
                options.Items[5].Selected = systemData.InternalCustomerNumberRequired;
                options.Items[6].Selected = systemData.UsersJoinQueue;
                options.Items[7].Selected = systemData.ShowAllUsersAtLocation;
                options.Items[8].Selected = systemData.HideLoggedOutUsers;
                options.Items[9].Selected = systemData.DisableCFValidationEdit;
                options.Items[10].Selected = systemData.SortByOriginalTimeIn;
                options.Items[11].Selected = systemData.AssignKioskCustomer;
                options.Items[12].Selected = systemData.DisableHelpCard;
                options.Items[13].Selected = systemData.UseLastNameFirst;
                options.Items[14].Selected = systemData.CombineQueues;
                // The guard is needed because index 15 exists only when the single sign-on item
                // was added.
                if (!isReseller) 
                    options.Items[15].Selected = systemData.UseSingleSignon;
                
                notifyOptions.Items[0].Selected = systemData.SendQueueUpdateEmail;
                notifyOptions.Items[1].Selected = systemData.SendWorkTicketNotification;
                notifyOptions.Items[2].Selected = systemData.MaskCustNameEmails;
                notifyOptions.Items[3].Selected = systemData.SendSMSToUsers;
                notifyOptions.Items[4].Selected = systemData.IncludeCustomFieldsInEmail;
                notifyOptions.Items[5].Selected = systemData.AllowCustomerNotification;
                notifyOptions.Items[6].Selected = systemData.NotifyOnDelete;

                // The enum's integer value picks the radio item; cmdSubmit_Click reads it back by
                // parsing the selected item's value as a CardreaderType.
                SetRadioListOption((int)systemData.CardReaderOption, cardreaderOption);

                if (!systemData.DisableAppointmentCheckIn)
                {
                    apps.Items[0].Selected = true;
                }
                if (!systemData.DisableVisitorCenter)
                {
                    apps.Items[1].Selected = true;
                }

                // The push method and service URL live in the config file. An empty value leaves
                // the control at its default.
                string notificationPushMethodValue = Common.GetConfigValue("notificationPushMethod");
                if (!string.IsNullOrEmpty(notificationPushMethodValue))
                {
                    SetDropDownListSelection(notificationPushMethodValue, notificationPushMethod);
                }

                string notificationServiceURL = Common.GetConfigValue("notificationServiceURL");
                if (!string.IsNullOrEmpty(notificationServiceURL))
                {
                    pushServer.Text = notificationServiceURL;
                }

                //load database settings from file
                if (Session["reseller"] == null)
                {
                    // Database settings are loaded only for non-reseller sessions. The password
                    // again goes through the value attribute so that a password box shows it.
                    servername.Text = Common.GetConfigValue("dbServer");
                    database.Text = Common.GetConfigValue("dbName");
                    username.Text = Common.GetConfigValue("dbUsername");
                    password.Attributes["value"] = Common.GetConfigValue("dbPassword");
                    SetDropDownListSelection(Common.GetConfigValue("trustedConnection"), authentication);

                    // Empty timeout and extra-parameter values leave the boxes at their default
                    // text. cmdSubmit_Click later compares the trimmed box text against these same
                    // config values to detect changes.
                    string connectTimeout = Common.GetConfigValue("dbConnectTimeout");
                    if (!string.IsNullOrEmpty(connectTimeout))
                    {
                        connectionTimeout.Text = connectTimeout;
                    }

                    string commandTimeout = Common.GetConfigValue("dbCommandTimeout");
                    if (!string.IsNullOrEmpty(commandTimeout))
                    {
                        this.commandTimeout.Text = commandTimeout;
                    }

                    string adtlConnInfo = Common.GetConfigValue("adtlConnParam");
                    if (!string.IsNullOrEmpty(adtlConnInfo))
                    {
                        addConnString.Text = adtlConnInfo;
                    }
                }
                else
                {
                    // For resellers the panel is hidden on the server, and a client script hides
                    // its tab; the tab id is passed as a quoted string argument.
                    DatabasePanel.Visible = false;
                    RunJQueryScript("HideTab", "'props-database'");
                }

                // Written as plain text, including 0; the save path converts it back without an
                // empty check.
                passwordExpireDays.Text = systemData.PasswordExpireDays.ToString();

                // Inverted like the other Hide flags: a checked box means cross-sell is shown.
                if (!systemData.HideCrossSell)
                {
                    useProductTracking.Checked = true;
                }
                interestSectionTitle.Text = systemData.InterestSectionTitle;
                interestColumnHeader1.Text = systemData.InterestColHeader1;
                interestColumnHeader2.Text = systemData.InterestColHeader2;
                interestColumnHeader3.Text = systemData.InterestColHeader3;
                interestColumnHeader4.Text = systemData.InterestColHeader4;

                // testSMS_Click reads these same boxes, so a test uses whatever is typed in them,
                // even before saving.
                twilioPhone.Text = systemData.TwilioPhoneNumber;
                twilioAccount.Text = systemData.TwilioAccountSID;
                twilioToken.Text = systemData.TwilioToken;

                olsSubscriberID.Text = systemData.OLSSubscriberID;
                olsToken.Text = systemData.OLSToken;

                userActivityRetention.Text = systemData.UserActivityToRetain.ToString();

                // This must run after the notifyOptions selections above are set, because it reads
                // them to decide whether to show the warning panel.
                CheckForEmailSettings();

                qmonitorAdFolder.Text = systemData.QMonitorAdFolder;
                imageCap.Text = systemData.ImageCaptureFolder;
                                
                // Each Update call refreshes that partial-page region during an asynchronous
                // postback, so the newly set values reach the browser.
                UpdatePanelSettings.Update();
                UpdatePanelNetwork.Update();
                UpdatePanelDB.Update();
                UpdatePanelPS.Update();
                UpdatePanelScheduling.Update();
                UpdatePanelFolder.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Writes one row of the SystemOptions lookup table by option name. A LutItemID of 0 is
        /// treated as a new row, and only then are the table id, name and itemStatus filled in, so
        /// itemStatus has no effect on existing rows. The value and extended description are
        /// overwritten in both cases before WriteLUTItem saves the model.
        /// </summary>
        private void SetSystemOption(string optionName, int itemStatus, string itemValue, string extDesc)
        {
            try
            {
                LookupTable lookupTableExtDescriptions = new LookupTable();
                lookupTableExtDescriptions.PrimaryConnect = dbConnector.GetConnectionString();
                LookupTableModel lookupTableModelExtDescriptions = lookupTableExtDescriptions.GetItem((int)LookupTableList.SystemOptions, optionName);

                if (lookupTableModelExtDescriptions.LutItemID == 0)
                {
                    lookupTableModelExtDescriptions.LutTableID = (int)LookupTableList.SystemOptions;
                    lookupTableModelExtDescriptions.ItemName = optionName;
                    lookupTableModelExtDescriptions.ItemStatus = itemStatus;
                }

                lookupTableModelExtDescriptions.ItemValue = itemValue;
                lookupTableModelExtDescriptions.ExtDesc = extDesc;

                lookupTableExtDescriptions.WriteLUTItem(lookupTableModelExtDescriptions, 0);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion

        #region Events

        #region Button Events
        /// <summary>
        /// Validates the input, copies every control into systemData, writes it to the database,
        /// then handles the config-file keys. UnblockUI in the finally block runs on every path,
        /// including a validation failure that saves nothing.
        /// </summary>
        protected void cmdSubmit_Click(object sender, System.EventArgs e)
        {
            try
            {
                bool save = true;
                // An SMTP server without a default sender blocks the whole save, not just the
                // email fields.
                if (!string.IsNullOrEmpty(smtpServer.Text) && string.IsNullOrEmpty(defaultSender.Text))
                {
                    save = false;
                    ShowDialogBox("Error", "You must specify the Default SMTP Sender under the Network/Email tab when SMTP Server is specified.");
                }
                if (save)
                {
                    systemData.PersonDescriptor = personDescriptor.Text;
                    systemData.CompanyName = company.Text;
                    systemData.SmtpServer = smtpServer.Text;
                    systemData.SMTPSender = defaultSender.Text;
                    // Empty text becomes 0. Non-numeric text makes Convert.ToInt32 throw a
                    // FormatException, which the outer catch hands to ThrowException before
                    // anything is written.
                    systemData.CallQueueReminder = !callQueueReminder.Text.Equals("") ? Convert.ToInt32(callQueueReminder.Text) : 0;
                    // A non-empty user name turns on SMTP authentication and keeps the password.
                    // An empty one clears both the user and the password, so a password entered
                    // without a user is dropped.
                    if (!smtpUser.Text.Equals(""))
                    {
                        systemData.SmtpAuth = true;
                        systemData.SmtpUser = smtpUser.Text;
                        systemData.SmtpPass = smtpPass.Text;
                    }
                    else
                    {
                        systemData.SmtpAuth = false;
                        systemData.SmtpUser = "";
                        systemData.SmtpPass = "";
                    }
                    if (smtpPort.Text.Equals(""))
                    {
                        systemData.SMTPPort = 0;
                    }
                    else
                    {
                        systemData.SMTPPort = Convert.ToInt32(smtpPort.Text);
                    }
                    systemData.EnableTLS = useTLS.Checked;
                    // These three values, and NotificationMethod below, are set to fixed values on
                    // every save; no control on this page feeds them.
                    systemData.QueueRefreshInterval = 30000;
                    systemData.ShowAdminWorkTimer = false;
                    systemData.RequireCrossSellSelection = false;

                    // This uses the same index order as LoadSystemSettings. A shift in the Add
                    // order would save the flags into the wrong properties.
                    systemData.UseCPGuard = options.Items[0].Selected;
                    systemData.AllowIM = options.Items[1].Selected;
                    systemData.BreakDownServices = options.Items[2].Selected;
                    systemData.ShowHelpOnOpen = options.Items[3].Selected;
                    systemData.UseMultiCustomerTicketHandling = options.Items[4].Selected;
                    systemData.InternalCustomerNumberRequired = options.Items[5].Selected;
                    systemData.UsersJoinQueue = options.Items[6].Selected;
                    systemData.ShowAllUsersAtLocation = options.Items[7].Selected;
                    systemData.HideLoggedOutUsers = options.Items[8].Selected;
                    systemData.DisableCFValidationEdit = options.Items[9].Selected;
                    systemData.SortByOriginalTimeIn = options.Items[10].Selected;
                    systemData.AssignKioskCustomer = options.Items[11].Selected;
                    systemData.DisableHelpCard = options.Items[12].Selected;
                    systemData.UseLastNameFirst = options.Items[13].Selected;
                    systemData.CombineQueues = options.Items[14].Selected;
                    // Resellers always save single sign-on as off, since their list has no index
                    // 15.
                    if (!isReseller)
                    {
                        systemData.UseSingleSignon = options.Items[15].Selected;
                    }
                    else
                    {
                        systemData.UseSingleSignon = false;
                    }

                    // Blank becomes 0, matching how LoadSystemSettings shows 0 as blank.
                    // Non-numeric text throws into the outer catch.
                    systemData.NotificationCountSupervisor = !string.IsNullOrEmpty(notifySupervisor.Text) ? Convert.ToInt32(notifySupervisor.Text) : 0;
                    systemData.NotificationCountUser = !string.IsNullOrEmpty(notifyUsers.Text) ? Convert.ToInt32(notifyUsers.Text) : 0;

                    systemData.SendQueueUpdateEmail = notifyOptions.Items[0].Selected;
                    systemData.SendWorkTicketNotification = notifyOptions.Items[1].Selected;
                    systemData.MaskCustNameEmails = notifyOptions.Items[2].Selected;
                    systemData.SendSMSToUsers = notifyOptions.Items[3].Selected;
                    systemData.IncludeCustomFieldsInEmail = notifyOptions.Items[4].Selected;
                    systemData.AllowCustomerNotification = notifyOptions.Items[5].Selected;
                    systemData.NotifyOnDelete = notifyOptions.Items[6].Selected;

                    // The selected value must be a CardreaderType name or number; otherwise
                    // Enum.Parse throws.
                    systemData.CardReaderOption = (CardreaderType)Enum.Parse(typeof(CardreaderType), cardreaderOption.SelectedItem.Value);

                    // This is the inverse of the load step: an unchecked box means the field is
                    // hidden.
                    systemData.HideOtherService = otherService.Checked ? false : true;
                    systemData.HideReferrer = referredBy.Checked ? false : true;
                    systemData.HideAccountNumberField = accountNumber.Checked ? false : true;
                    systemData.HideInternalCustomerNumberField = internalCustNum.Checked ? false : true;

                    systemData.TwilioPhoneNumber = twilioPhone.Text;
                    systemData.TwilioAccountSID = twilioAccount.Text;
                    systemData.TwilioToken = twilioToken.Text;

                    // An empty retention box is saved as 0.
                    systemData.UserActivityToRetain = !string.IsNullOrEmpty(userActivityRetention.Text) ? Convert.ToInt32(userActivityRetention.Text) : 0;

                    // Each checked app clears its Disable flag. The visitor center result can
                    // still be overridden by the operation-mode rule below.
                    if (apps.Items[0].Selected)
                    {
                        systemData.DisableAppointmentCheckIn = false;
                    }
                    else
                    {
                        systemData.DisableAppointmentCheckIn = true;
                    }

                    if (apps.Items[1].Selected)
                    {
                        systemData.DisableVisitorCenter = false;
                    }
                    else
                    {
                        systemData.DisableVisitorCenter = true;
                    }

                    if (useProductTracking.Checked)
                    {
                        systemData.HideCrossSell = false;
                    }
                    else
                    {
                        systemData.HideCrossSell = true;
                    }

                    #region Operation Mode
                    // Parses the integer text written by LoadSystemSettings, so Off comes back
                    // only when it was already the stored mode and its item was added.
                    systemData.OperationMode = (OperationMode)Enum.Parse(typeof(OperationMode), operationMode.SelectedItem.Value.ToString());
                    // Both radio lists are read even while they are hidden outside Passive mode,
                    // so their current selections are saved either way.
                    systemData.CloseAfterCheckIn = closeAfterOpen.SelectedIndex == 0 ? false : true;
                    systemData.ShowVisitorByQueue = showAllVisitors.SelectedIndex == 0 ? false : true;

                    //can't have passive mode and VC at the same time
                    if (systemData.OperationMode == OperationMode.Passive)
                    {
                        // This runs after the apps list was read, so Passive overrides a checked
                        // visitor center box.
                        systemData.DisableVisitorCenter = true;
                    }
                    #endregion

                    systemData.InterestSectionTitle = interestSectionTitle.Text;
                    systemData.InterestColHeader1 = interestColumnHeader1.Text;
                    systemData.InterestColHeader2 = interestColumnHeader2.Text;
                    systemData.InterestColHeader3 = interestColumnHeader3.Text;
                    systemData.InterestColHeader4 = interestColumnHeader4.Text;

                    //---------------------maxapptperslot
                    systemData.MaxAppointmentPerSlot = Convert.ToInt32(maxApptPerSlot.SelectedItem.Value);
                    //-----------------------

                    systemData.NotificationMethod = 0; //hard-coded no notification

                    // No empty check here, unlike the counts above. An empty or non-numeric box
                    // makes Convert.ToInt32 throw, and the save stops in the outer catch before
                    // the database write.
                    systemData.PasswordExpireDays = Convert.ToInt32(passwordExpireDays.Text);

                    systemData.OLSSubscriberID = olsSubscriberID.Text;
                    systemData.OLSToken = olsToken.Text;

                    // Folder paths are trimmed before they are stored.
                    systemData.QMonitorAdFolder = qmonitorAdFolder.Text.Trim();
                    systemData.ImageCaptureFolder = imageCap.Text.Trim();

                    // Always three entries with Ids 1 to 3, replacing the whole stored list. An
                    // Off minutes choice is stored as 0.
                    List<ListAlertColorModel> alertColors = new List<ListAlertColorModel>();
                    alertColors.Add(CreateAlertColor(colorAlert1, colorAlertMin1, 1));
                    alertColors.Add(CreateAlertColor(colorAlert2, colorAlertMin2, 2));
                    alertColors.Add(CreateAlertColor(colorAlert3, colorAlertMin3, 3));

                    systemData.ListAlertColors = alertColors;

                    // Converted to an int; non-numeric text throws into the outer catch.
                    systemData.RepeatODAlert = Convert.ToInt32(repeatingOD.Text);

                    // System data is written through the current connection before the new
                    // database credentials are tested. A failed test below therefore still leaves
                    // these options saved while the config file stays unchanged.
                    RSystemData rsd = new RSystemData();
                    rsd.PrimaryConnect = dbConnector.GetConnectionString();
                    if (rsd.WriteSystemData(systemData))
                    {
                        //audit log
                        try
                        {
                            // Audit failures are swallowed by the empty catch, so a logging
                            // problem does not turn a successful save into an error.
                            RSystemTransaction rs = new RSystemTransaction();
                            rs.PrimaryConnect = dbConnector.GetConnectionString();
                            AuditTransactionModel mod = new AuditTransactionModel();
                            mod.LogType = SystemTransactionAuditType.SystemUpdate;
                            mod.TranDateTime = DateTime.Now;
                            mod.UserID = sessionUser.UserDS.UserID;
                            mod.Activity = String.Format("System options modified by Username {0}", sessionUser.UserDS.UserName);
                            rs.WriteTransaction(mod);
                        }
                        catch (Exception)
                        { }

                        // saveChanges gates CommitChanges. initSystem chooses the restart path
                        // over the stay-logged-in path, and dbChangeMade also forces
                        // InitPremiseDatabase. isConnected starts true, so resellers, who skip the
                        // test, go straight to the config step.
                        bool isConnected = true;
                        bool initSystem = false;
                        string msg = "";
                        bool saveChanges = false;
                        bool dbChangeMade = false;
                        string connError = "";
                        ConfigFileFactory cff = new ConfigFileFactory();

                        //check db connection
                        if (Session["reseller"] == null)
                        {
                            // The connection is built from the form values, not the stored config,
                            // so new credentials are checked before they are written.
                            // TestConnection returns error text, which is empty on success.
                            DBConnector dbConn = new DBConnector();
                            dbConn.DBServer = servername.Text;
                            dbConn.DBName = database.Text;
                            dbConn.DBUsername = username.Text;
                            dbConn.DBPassword = password.Text;
                            dbConn.TrustedConnection = authentication.SelectedItem.Value.ToString();
                            log.Debug(String.Format("Testing database connection to {0}/{1}", dbConn.DBServer, dbConn.DBName));
                            connError = SystemInit.TestConnection(dbConn.GetConnectionString());
                            if (!string.IsNullOrEmpty(connError))
                            {
                                isConnected = false;
                            }
                        }

                        if (isConnected)
                        {
                            //update config file
                            string npm = Common.GetConfigValue("notificationPushMethod");
                            string nsu = Common.GetConfigValue("notificationServiceURL");
                            if (Session["reseller"] == null)
                            {
                                // Current config values are read first so that only keys whose
                                // form value differs are staged. Every difference in this block
                                // counts as a database change and needs a restart.
                                string dbs = Common.GetConfigValue("dbServer");
                                string dbn = Common.GetConfigValue("dbName");
                                string dbu = Common.GetConfigValue("dbUsername");
                                string dbp = Common.GetConfigValue("dbPassword");
                                string dbt = Common.GetConfigValue("trustedConnection");
                                string dct = Common.GetConfigValue("dbConnectTimeout");
                                string dcot = Common.GetConfigValue("dbCommandTimeout");
                                string dci = Common.GetConfigValue("adtlConnParam");

                                bool dbtScript = false;
                                // An empty trustedConnection setting is treated as false;
                                // otherwise the setting must be text that Convert.ToBoolean
                                // accepts, such as True or False.
                                if (!dbt.Equals(""))
                                {
                                    dbtScript = Convert.ToBoolean(dbt);
                                }

                                // Each changed key is staged with UpdateParameterValue, and
                                // nothing reaches the file until CommitChanges below.
                                if (!dbs.Equals(servername.Text))
                                {
                                    dbChangeMade = true;
                                    saveChanges = true;
                                    initSystem = true;
                                    cff.UpdateParameterValue("dbServer", servername.Text.Trim());
                                }
                                if (!dbn.Equals(database.Text))
                                {
                                    dbChangeMade = true;
                                    saveChanges = true;
                                    initSystem = true;
                                    cff.UpdateParameterValue("dbName", database.Text.Trim());
                                }
                                if (!dbu.Equals(username.Text))
                                {
                                    dbChangeMade = true;
                                    saveChanges = true;
                                    initSystem = true;
                                    cff.UpdateParameterValue("dbUsername", username.Text.Trim());
                                }
                                // The selected authentication value is parsed as a boolean and
                                // compared as one, so "true" and "True" count as equal. The staged
                                // value is the bool's own text, "True" or "False".
                                bool trustedConn = Convert.ToBoolean(authentication.SelectedItem.Value);
                                if (trustedConn != dbtScript)
                                {
                                    dbChangeMade = true;
                                    cff.UpdateParameterValue("trustedConnection", trustedConn.ToString());
                                    saveChanges = true;
                                    initSystem = true;
                                }
                                if (!dbp.Equals(password.Text))
                                {
                                    dbChangeMade = true;
                                    saveChanges = true;
                                    initSystem = true;
                                    cff.UpdateParameterValue("dbPassword", password.Text.Trim());
                                }
                                if (!dct.Equals(connectionTimeout.Text.Trim()))
                                {
                                    dbChangeMade = true;
                                    saveChanges = true;
                                    initSystem = true;
                                    cff.UpdateParameterValue("dbConnectTimeout", connectionTimeout.Text.Trim());
                                }
                                if (!dcot.Equals(commandTimeout.Text.Trim()))
                                {
                                    dbChangeMade = true;
                                    saveChanges = true;
                                    initSystem = true;
                                    cff.UpdateParameterValue("dbCommandTimeout", commandTimeout.Text.Trim());
                                }
                                if (!dci.Equals(addConnString.Text.Trim()))
                                {
                                    dbChangeMade = true;
                                    saveChanges = true;
                                    initSystem = true;
                                    cff.UpdateParameterValue("adtlConnParam", addConnString.Text.Trim());
                                }
                            }

                            // Push settings are checked for resellers too. A change here needs a
                            // restart but is not a database change, so InitPremiseDatabase is
                            // skipped for it.
                            if (!npm.Equals(notificationPushMethod.SelectedItem.Value))
                            {
                                saveChanges = true;
                                initSystem = true;
                                cff.UpdateParameterValue("notificationPushMethod", notificationPushMethod.SelectedItem.Value);
                            }

                            if (!nsu.Equals(pushServer.Text))
                            {
                                saveChanges = true;
                                initSystem = true;
                                cff.UpdateParameterValue("notificationServiceURL", pushServer.Text.Trim());
                            }

                            // A new server address clears the application-wide initialized flag,
                            // so the application has to initialize again, and the save takes the
                            // restart path.
                            string lcServer = Common.GetConfigValue("lobbyCentralServer");
                            if (!lobbycentralServer.Text.Equals(lcServer))
                            {
                                cff.UpdateParameterValue("lobbyCentralServer", lobbycentralServer.Text);

                                saveChanges = true;

                                Application["initialized"] = null;
                                initSystem = true;
                            }

                            // All staged keys are written in one commit, and only when at least
                            // one of them differed.
                            if (saveChanges)
                            {
                                cff.CommitChanges();
                            }

                            if (initSystem)
                            {
                                // Only database-related keys rerun InitPremiseDatabase. If it
                                // fails, the message from msg is shown and the restart dialog is
                                // suppressed, although the config file has already been committed.
                                if (dbChangeMade)
                                {
                                    isConnected = SystemInit.InitPremiseDatabase(out msg);
                                    if (!isConnected)
                                    {
                                        ShowDialogBox("Database Connection Error", "Could not connect to the  database.  Please check your settings and try again.  msg:" + msg);
                                        isConnected = false;
                                    }
                                }
                                if (isConnected)
                                {
                                    // Unlike the other dialogs here, this one passes
                                    // ../Default.aspx along with the message.
                                    ShowDialogBox("Setting Saved", "Settings have been saved.  Application will now restart.", "../Default.aspx");
                                }
                                
                            }
                            else
                            {
                                // With no restart needed, the session copy is replaced so later
                                // pages in this session see the saved values, and the resetTabHome
                                // script runs.
                                Session["systemData"] = systemData;
                                ShowDialogBox("Save Settings", "Settings have been saved.  Users may log back in.");
                                RunJQueryScript("resetTabHome");
                            }
                        }
                        else
                        {
                            // Reached only by non-resellers whose connection test failed. The
                            // system data is already saved, but no config key was touched.
                            ShowDialogBox("Database Error", String.Format("Could not connect to the database server using the supplied credentials.  {0}", connError));
                        }
                    }
                    else
                    {
                        // WriteSystemData returned false, so nothing after it ran: no audit entry,
                        // no connection test and no config change.
                        ShowDialogBox("Failed", "Settings could not be saved.  Please try again.");
                    }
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
        /// <summary>
        /// Builds one alert entry from a color list and a minutes list. An empty minutes value, the
        /// Off item, becomes 0; for example, choosing "15 minutes" gives Minutes 15. A drop-down
        /// list has no SelectedItem when it has no items, so both lists must be filled before this
        /// is called.
        /// </summary>
        private ListAlertColorModel CreateAlertColor(DropDownList colorList, DropDownList colorMin, int id)
        {
            try
            {
                ListAlertColorModel color = new ListAlertColorModel();
                color.Id = id;
                color.ColorCode = colorList.SelectedItem.Value;
                color.Minutes = !string.IsNullOrEmpty(colorMin.SelectedItem.Value) ? Convert.ToInt32(colorMin.SelectedItem.Value) : 0;

                return color;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// Compares the new choice with the config file rather than systemData, and shows the
        /// restart notice only while they differ; choosing the saved value again hides it.
        /// </summary>
        protected void notificationPushMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (Common.GetConfigValue("notificationPushMethod").Equals(notificationPushMethod.SelectedItem.Value))
                {
                    restartNotify.Visible = false;
                }
                else
                {
                    restartNotify.Visible = true;
                }
                UpdatePanelSettings.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Reads the current state fresh from ConfigFileFactory and asks for the opposite, then
        /// reloads the settings so the status label and button text show the new state.
        /// </summary>
        protected void encryptDecryptConfig_Click(object sender, EventArgs e)
        {
            try
            {
                if (ConfigFileFactory.IsCustomerSettingsEncrypted())
                {
                    ConfigFileFactory.EncryptDecryptConfig(false);
                }
                else
                {
                    ConfigFileFactory.EncryptDecryptConfig(true);
                }
                LoadSystemSettings();
                ShowDialogBox("Config File", "Configuration file updated.   Please have users log back in.");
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
        /// <summary>
        /// The chat connection string comes from the application config key. When it is empty
        /// nothing is deleted, and the dialog below is shown in both cases.
        /// </summary>
        protected void resetChat_Click(object sender, EventArgs e)
        {
            try
            {
                appCode.FSChat fsChat = new FSChat();
                fsChat.PrimaryConnect = Common.GetConfigValue(Common.ConfigFileType.Application, "ASPNETChatControl.DAL.SqlServer.DSN");
                if (!string.IsNullOrEmpty(fsChat.PrimaryConnect))
                {
                    fsChat.DeleteChatSessionData();
                }
                ShowDialogBox("Sessions Cleared", "All chat sessions have been deleted.  Please have users log out and log in.");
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

        /// <summary>
        /// Uses the unsaved form values for the Twilio number, account and token, so the settings
        /// can be tried before saving. The message includes the current server time. On failure the
        /// exception goes to ThrowException and the number box keeps its text.
        /// </summary>
        protected void testSMS_Click(object sender, EventArgs e)
        {
            try
            {
                SendTwilioSMS(String.Format("Test message sent at {0} from Twilio", DateTime.Now), testMobileNumber.Text, twilioPhone.Text, twilioAccount.Text, twilioToken.Text);
                testMobileNumber.Text = "";
                UpdatePanelNetwork.Update();
                ShowDialogBox("Message Sent", "Check your mobile phone for a test SMS message");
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

        protected void options_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (options.SelectedValue.Equals("cardreader") && options.Items[17].Selected)
            {
                ShowDialogBox("Card Reader", "Card reader function is currently available for Internet Explorer only and requires permission to run ActiveX controls");
            }
        }

        /// <summary>
        /// Tests the form's current SMTP values, not the saved ones. smtpUserDefault is true
        /// whenever a user name is entered, and a blank port is passed as 0. The subject and body
        /// use the branding product name, or a fixed default name when GetResellerModel returns
        /// null.
        /// </summary>
        protected void testEmail_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(smtpServer.Text))
                {
                    bool smtpUserDefault = false;
                    int port = 0;
                    if (!string.IsNullOrEmpty(smtpUser.Text))
                    {
                        smtpUserDefault = true;
                    }
                    if (!string.IsNullOrEmpty(smtpPort.Text))
                    {
                        // A non-numeric port makes Convert.ToInt32 throw, which the catch hands to
                        // ThrowException before any mail is sent.
                        port = Convert.ToInt32(smtpPort.Text);
                    }
                    MailManager mailMgr = new MailManager(smtpUser.Text, smtpPass.Text, smtpServer.Text, defaultSender.Text, smtpUserDefault, port, useTLS.Checked);
                    FSBranding branding = new FSBranding();
                    ResellerModel rm = branding.GetResellerModel();
                    string resellerName = "LobbyCentral";
                    if (rm != null)
                    {
                        resellerName = rm.ProductName;
                    }
                    mailMgr.SendMessage(testEmailAddr.Text, String.Format("{0} Test Email", resellerName), String.Format("This is an email sent by {1} while testing the settings of your configuration.   Sent at {0}", DateTime.Now, resellerName));
                    ShowDialogBox("SMTP Test", String.Format("A test email has been sent to {0}", testEmailAddr.Text));
                    // The address box is cleared only after SendMessage returns without an
                    // exception.
                    testEmailAddr.Text = "";
                    UpdatePanelNetwork.Update();
                }
                else
                {
                    ShowDialogBox("SMTP Test Failed", "SMTP Server name or address is not configured.  Please enter the SMTP server name above and try again.");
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

        /// <summary>
        /// Shows the warning panel when notifyOptions item 0, 1, 3 or 5 is selected while
        /// systemData has no SMTP server. It checks the saved server, not the text box, so typing a
        /// server without saving keeps the warning visible.
        /// </summary>
        private void CheckForEmailSettings()
        {
            try
            {
                if ((notifyOptions.Items[0].Selected
                    || notifyOptions.Items[1].Selected
                    || notifyOptions.Items[3].Selected
                    || notifyOptions.Items[5].Selected) && String.IsNullOrEmpty(systemData.SmtpServer))
                {
                    PanelWarnings.Visible = true;
                }
                else
                {
                    PanelWarnings.Visible = false;
                }
                UpdatePanelRules.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Re-checks the warning each time a notification box changes.
        /// </summary>
        protected void notifyOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                CheckForEmailSettings();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Runs against the currently configured connection, not the form's database fields.
        /// UnblockUI runs whether the reindex succeeds or fails.
        /// </summary>
        protected void reindex_Click(object sender, EventArgs e)
        {
            try
            {
                RSystemData rs = new RSystemData();
                rs.PrimaryConnect = dbConnector.GetConnectionString();
                rs.ReindexDatabase();
                ShowDialogBox("Process Complete", "Reindex operation has completed");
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

        /// <summary>
        /// Index 1 is Passive, per the list order in LoadSystemSettings; only that mode shows the
        /// visitor options.
        /// </summary>
        protected void operationMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (operationMode.SelectedIndex == 1)
                {
                    visitorOption.Visible = true;
                }
                else
                {
                    visitorOption.Visible = false;
                    UpdatePanelSettings.Update();
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        #endregion
    }
}
