/*
 * Builds the staff lobby page on each request, and sends the browser elsewhere unless the system
 * runs in Router mode and the session holds a user with a location. For such a user it first
 * restores the selected queue from ViewState and applies the system-wide display switches. Both
 * steps run on every request because page fields start fresh each time. A first load then sets up
 * the password warning, visibility rules, tooltips and grid headers from system settings and the
 * user's rights, and it may open a pending request for editing when the query string asks for it.
 * Postbacks instead recover state kept in controls and ViewState, and both paths end by rebuilding
 * the custom request fields while the request form is in use.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Utils;
using log4net;
using logging = GalsaRel.LobbyCentral.AppServer.Remoting;

namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn
    {
        #region "Local Variables"
        /// <summary>
        /// Type of the queue being viewed; rebuilt from ViewState on every request and set to
        /// Scheduled when nothing was stored.
        /// </summary>
        private QueueType currentQueueType;
        /// <summary>
        /// ID of the queue being viewed, read back from ViewState on each request; zero when
        /// nothing was stored.
        /// </summary>
        private int currentQueueID;
        private bool expiredRequests = false;
        private int expiredCount =0;
        /// <summary>
        /// Set when the settings hide the cross-sell section; it is recomputed on every request
        /// because page instance fields do not survive between requests.
        /// </summary>
        private bool noCrossell = false;
        /// <summary>
        /// Set on each request from the HideReferrer setting, for the same reason as noCrossell.
        /// </summary>
        private bool noReferred = false;
        private DataView crossSellReasons;
        private int loadRequestsErrorCount = 0;
        /// <summary>
        /// Request being worked on; Page_Load fills it from ViewState only on postbacks where a
        /// customer is being edited, and otherwise leaves it null.
        /// </summary>
        private ActiveRequest activeRequest = null;

        #endregion

        #region "Page Controls"
        /// <summary>
        /// Each field below matches a server control in the page markup by ID, and ASP.NET assigns
        /// it before Page_Load runs, so renaming a field needs the same rename in the markup.
        /// </summary>
        protected PlaceHolder cssPlaceholder;
        protected UpdatePanel UpdatePanelHiddenFields;
        protected HiddenField requestFormStatus;
        protected HiddenField cardPAN;
        protected HiddenField cardFName;
        protected HiddenField cardLName;
        protected HiddenField pendingCustomFields;
        protected HiddenField inserviceCustomFields;
        protected HiddenField pendingCustomFieldsCount;
        protected HiddenField inserviceCustomFieldsCount;
        protected HiddenField actionID;
        protected LinkButton viewLink;
        protected UpdatePanel UpdatePanelCounterName;
        protected LinkButton counterName;
        protected UpdatePanel UpdatePanelIssues;
        protected Panel expiringPassword;
        protected Label expireDays;
        protected Panel expiredRequestsPanel;
        protected Label lblexpirecount;
        protected Button cmdFix;
        protected UpdatePanel UpdatePanelQueues;
        protected GridView lstQueues;
        protected Label lblNoAccess;
        protected Panel JoinQueuePanel;
        protected LinkButton lnkJoinQueue;
        protected UpdatePanel UpdatePanelStatus;
        protected RadioButtonList status;
        protected TextBox statusMsg;
        protected LinkButton cmdClearStatus;
        protected Button cmdSubmitStatus;
        protected UpdatePanel UpdatePanelMyAppt;
        protected GridView lstAppt;
        protected UpdatePanel UpdateQueueName;
        protected Label lblQueueTitle;
        protected Label locationName;
        protected Label clock;
        protected UpdatePanel UpdatePanelAlert;
        protected Panel flaggedCustomerAlert;
        protected UpdatePanel UpdatePanelRequests;
        protected HiddenField lstPendingPageIndex;
        protected GridView lstPending;
        protected UpdatePanel UpdatePanelCreate;
        protected Label lblDisabledLocation0;
        protected Button cmdCreate;
        protected HyperLink lnkNewAppt;
        protected UpdatePanel UpdatePanelInService;
        protected HiddenField lstInServicePageIndex;
        protected GridView lstInService;
        protected Label appointmentHeader;
        protected UpdatePanel UpdatePanelAppts;
        protected GridView lstAppointments;
        protected HyperLink HyperLink1;
        protected HyperLink HyperLink2;
        protected UpdatePanel UpdatePanelCallCenter;
        protected GridView lstCallQueues;
        protected Label Label11;
        protected UpdatePanel UpdatePanelWorkQueueName;
        protected Label workQueueName;
        protected UpdatePanel UpdatePanelCallRequest;
        protected GridView lstCallRequests;
        protected Button newCallQueue;
        protected UpdatePanel PanelNewRec;
        protected Button CardSwipe;
        protected Label lblAssignCustomer;
        protected Panel CustSearchPanel;
        protected Label lblSearchHeader;
        protected TextBox searchString;
        protected Button cmdSearch;
        protected LinkButton cmdCancelSearch;
        protected Label lblCustomer;
        protected LinkButton ChangeCustomer;
        protected Panel PanelCustomerList;
        protected GridView lstCustomers;
        protected Button cmdNewcustomer;
        protected Panel customerPanel;
        protected Panel newCustomerPanel;
        protected Label Label2;
        protected TextBox firstName;
        protected RequiredFieldValidator RequiredFieldValidator7;
        protected Label lblNewMiddleName;
        protected TextBox middleName;
        protected Label Label3;
        protected TextBox lastName;
        protected RequiredFieldValidator RequiredFieldValidator8;
        protected Label lblAcctNumNew;
        protected TextBox accountNumber;
        protected Label lblInternalCustIDNew;
        protected Label lblReqInternalCust;
        protected TextBox internalCustomerIDNew;
        protected RequiredFieldValidator requireInternalCustID;
        protected Label queueTitle;
        protected Label Label4;
        protected DropDownList lstQueue;
        protected RequiredFieldValidator requireQueue;
        protected Label lblQueueNA;
        protected Label Label5;
        protected DropDownList lstService;
        protected RequiredFieldValidator requireService;
        protected LinkButton serviceInfo;
        protected Label lblServiceNA;
        protected Panel OtherServicePanel;
        protected TextBox otherService;
        protected RequiredFieldValidator RequiredFieldValidator5;
        protected TextBox notes;
        protected UpdatePanel UpdatePanelCustomFields;
        protected Table tblCustomFields;
        protected Label lblRequestedUser;
        protected DropDownList requestedUser;
        protected Label lblReferral;
        protected DropDownList referredBy;
        protected LinkButton referredByMe;
        protected Label lblSpecialNeeds;
        protected CheckBoxList lstSpecialNeeds;
        protected CheckBox assignToMe;
        protected Panel PrioritizeCheckInPanel;
        protected CheckBox prioritizeCheckIn;
        protected Label lblSMS;
        protected Panel smsPanel;
        protected CheckBox sendSMS;
        protected TextBox mobileNumber;
        protected DropDownList mobileProvider;
        protected RequiredFieldValidator valMobileProvider;
        protected Label lblEditStatus;
        protected DropDownList editStatus;
        protected Panel AbandonReasonPanel;
        protected TextBox abandonReason;
        protected Panel InServicePanel;
        protected DropDownList InServiceStatus;
        protected DropDownList InServiceUser;
        protected RequiredFieldValidator RequiredFieldValidator18;
        protected Label Label9;
        protected TextBox InServiceDateSeen;
        protected TextBox InServiceTimeSeen;
        protected RequiredFieldValidator RequiredFieldValidator17;
        protected RequiredFieldValidator RequiredFieldValidator12;
        protected Label lblInServiceTimeOut;
        protected Label reqInServiceTimeOut;
        protected TextBox InServiceDateOut;
        protected TextBox InServiceTimeOut;
        protected RequiredFieldValidator RequireDateCompleted;
        protected RequiredFieldValidator RequireTimeCompleted;
        protected Label Label1;
        protected Button cmdSubmit;
        protected LinkButton lnkDeleteTicket;
        protected LinkButton cmdCancel;
        protected LinkButton cancelEdit;
        protected UpdatePanel UpdatePanelWorkRecord;
        protected Panel DupesFoundPanel;
        protected Label dupPersonDesc1;
        protected Label dupPersonDesc2;
        protected UpdatePanel UpdatePanelName;
        protected Label custName;
        protected Label lblInternalCustomerWork;
        protected Label internalCustomerNumberWork;
        protected LinkButton lnkUpdateRecord0;
        protected Label lblAcctNumberWork;
        protected Label acctNumber;
        protected Label addtlInfo;
        protected Label lblCallout;
        protected Label calloutnumber;
        protected Table tblCustomFieldsWR;
        protected Label lblReferredByTitle;
        protected Label lblReferredBy;
        protected Label lblCreatedBy;
        protected UpdatePanel UpdateServicesWorked;
        protected GridView lstWorkedServices;
        protected LinkButton lnkAddService;
        protected TextBox comments;
        protected RequiredFieldValidator reqClosingComments;
        protected Label customerDataTab;
        protected UpdatePanel UpdatePanelCustomerData;
        protected Label cdID;
        protected Label cdName;
        protected Label cdDOB;
        protected Label cdAddress;
        protected Label cdPhone;
        protected Label cdMobile;
        protected Label cdEmail;
        protected Label cdComments;
        protected Table customerDataCF;
        protected UpdatePanel UpdatePanelDupCust;
        protected GridView lstDupCustomers;
        protected LinkButton lnkUpdateCustomerData;
        protected UpdatePanel UpdatePanelHelp;
        protected Label serviceNotes;
        protected UpdatePanel UpdatePanelHistory;
        protected GridView lstCustomerHistory;
        protected Label productTrackingTitle;
        protected GridView crossSellItems;
        protected UpdatePanel UpdatePanelClosingNotes;
        protected GridView lstClosingNotes;
        protected Button cmdComplete;
        protected Button cancelView;
        protected Panel WorkActions;
        protected Button repeatAlert;
        protected DropDownList moreActions;
        protected Button actionHandler;
        protected UpdatePanel UpdatePanelPendingQueueWork;
        protected GridView lstPendingQueueWork;
        protected Button cmdAddNewService;
        protected UpdatePanel UpdatePanelAddService;
        protected DropDownList lstAddServiceList;
        protected RequiredFieldValidator RequiredFieldValidator9;
        protected Panel AddServiceOtherPanel;
        protected TextBox addServiceOther;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected Button cmdAddService;
        protected LinkButton cmdCancelAddService;
        protected UpdatePanel UpdatePanelProps;
        protected Label customerID;
        protected Label lblInternalCustomer;
        protected Label lblReqInternalCustNew;
        protected TextBox internalCustomerNumber;
        protected RequiredFieldValidator requireInternalCustIDNew;
        protected CheckBox naInternalCustomer;
        protected Label Label14;
        protected TextBox update_firstname;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Label lblMiddle;
        protected Label lblRequireMiddle;
        protected TextBox update_middle;
        protected RequiredFieldValidator requireMiddleName;
        protected CheckBox naMiddlename;
        protected Label Label15;
        protected TextBox update_lastname;
        protected RequiredFieldValidator RequiredFieldValidator6;
        protected Label lblDOB;
        protected Label lblRequireDOB;
        protected TextBox update_dob;
        protected RequiredFieldValidator requireDOB;
        protected Label dobTip;
        protected CheckBox naDOB;
        protected Label lblSSN;
        protected Label lblRequireSSN;
        protected TextBox update_ssn;
        protected RegularExpressionValidator valSSN;
        protected RequiredFieldValidator requireSSN;
        protected Label ssnTip;
        protected CheckBox naSSN;
        protected Label lblAddress;
        protected Label lblRequireAddress;
        protected TextBox update_address;
        protected RequiredFieldValidator requireAddress;
        protected CheckBox naAddress;
        protected Label lblCity;
        protected Label lblRequireCity;
        protected TextBox update_city;
        protected RequiredFieldValidator requireCity;
        protected CheckBox naCity;
        protected Label lblState;
        protected Label lblRequireState;
        protected TextBox update_state;
        protected RequiredFieldValidator requireState;
        protected CheckBox naState;
        protected Label lblZip;
        protected Label lblRequireZip;
        protected TextBox update_zip;
        protected RequiredFieldValidator requireZip;
        protected CheckBox naZip;
        protected Label lblPhone;
        protected Label lblRequirePhone;
        protected TextBox update_phone;
        protected RegularExpressionValidator valPhone;
        protected RequiredFieldValidator requirePhone;
        protected Label phoneTip;
        protected CheckBox naPhone;
        protected Label lblMobile;
        protected Label lblRequireMobile;
        protected TextBox update_mobile;
        protected RegularExpressionValidator valMobile;
        protected RequiredFieldValidator requireMobile;
        protected Label mobileTip;
        protected CheckBox naMobile;
        protected Label lblEmail;
        protected Label lblRequireEmail;
        protected TextBox update_email;
        protected RegularExpressionValidator valUpdateemail;
        protected RequiredFieldValidator requireEmail;
        protected CheckBox naEmail;
        protected TextBox customerComment;
        protected Table customerDataCFEdit;
        protected Button cmdSaveCustomer;
        protected LinkButton cmdCancelEdit;
        protected UpdatePanel UpdatePanelTransfer;
        protected Panel assignServicePanel;
        protected Label Label12;
        protected DropDownList lstTransferQueue;
        protected RequiredFieldValidator requireTransferQueue;
        protected Label Label13;
        protected DropDownList lstTransferService;
        protected RequiredFieldValidator RequiredFieldValidator14;
        protected Panel otherTransferServicePanel;
        protected TextBox otherTransferService;
        protected RequiredFieldValidator RequiredFieldValidator15;
        protected Button cmdTransferRequest;
        protected LinkButton cmdCancelTransfer;
        protected UpdatePanel UpdatePanelViewRequest;
        protected Label mod_view_requestID;
        protected Label mod_view_name;
        protected HyperLink customerPicLarge;
        protected Image mod_view_picture;
        protected Label mod_view_accountID_label;
        protected Label mod_view_accountID;
        protected Label mod_view_timeIn;
        protected Label mod_view_service;
        protected Label mod_view_requested;
        protected Label mod_view_comments;
        protected Table mod_view_custom_fields;
        protected Button close_mod_view;
        protected Panel abdRequest;
        protected UpdatePanel UpdatePanelAbandon;
        protected TextBox abandonReasonComment;
        protected Button submitAbandon;
        protected LinkButton cmdCancelAbandon;
        protected UpdatePanel UpdatePanelCounter;
        protected DropDownList lstCounters;
        protected Button submitCounter;
        protected Button cancelCounter;
        protected UpdatePanel UpdatePanelCalloutDisplay;
        protected Label calloutdisplaynumber;
        protected UpdatePanel UpdatePanelJoinQueue;
        protected DropDownList joinQueueList;
        protected RequiredFieldValidator RequiredFieldValidator16;
        protected Button joinQueue;
        protected Button cancelJoin;
        protected UpdatePanel UpdatePanelAgent;
        protected DropDownList lstTransferAgent;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected Button transferToAgent;
        protected Button cancelAgentTransfer;
        protected UpdatePanel UpdatePanelWedge;
        protected TextBox wedgeCap;
        protected Button cancelWedge;
        protected TextBox wedgeInput;
        protected UpdatePanel UpdatePanelDoCapture;
        protected Button doWedgeCapture;
        protected UpdatePanel UpdatePanelRAList;
        protected GridView lstRARecords;
        protected Button closeList;
        protected UpdatePanel UpdatePanelRAL;
        protected Label ralName;
        protected HyperLink ralImageLarge;
        protected Image ralImage;
        protected Label ralInstructions;
        protected Label ralComments;
        protected Button ralClose;
        protected Button RefreshIt;
        protected Button RefreshWorkQueues;
        protected Button RefreshAppointments;
        protected Panel CardReader;

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // With caching and browser history turned off for the response, the Back button asks
            // the server again instead of showing a stored copy of the lobby.
            Response.Cache.SetAllowResponseInBrowserHistory(false);
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            try
            {
                #region page load
                // Only Router mode serves the lobby; any other operation mode sends the browser to
                // VisitorCenter.aspx.
                if (systemData.OperationMode == OperationMode.Router)
                {
                    #region logged in
                    bool mobilePage = false;
                    // Without a session user the page has nothing to show, so the else branch logs
                    // the session ID and returns to the login page.
                    if (sessionUser != null)
                    {
                        // A user without location data is logged and sent to the login page marked
                        // as expired, since queues, counters and titles below all depend on the
                        // location.
                        if (sessionUser.LocationDS != null)
                        {
                            MenuControl(true);
                            // ViewState hands values back as objects, so each one is converted
                            // back to its type on every request, and a missing key falls back to a
                            // default.
                            if (ViewState["currentQueueID"] != null)
                            {
                                currentQueueID = Convert.ToInt32(ViewState["currentQueueID"]);
                            }
                            else
                            {
                                currentQueueID = 0;
                            }
                            if (ViewState["currentQueueType"] != null)
                            {
                                // The stored value is turned into text and parsed back into the
                                // QueueType enum; a value that does not parse would throw and
                                // reach the outer catch.
                                currentQueueType = Common.GetEnumeratedTypeValue<QueueType>(ViewState["currentQueueType"].ToString());
                            }
                            else
                            {
                                currentQueueType = QueueType.Scheduled;
                            }
                            // These switches are read on every request, postbacks included, so the
                            // hide scripts are requested each time and the flags are set before
                            // any later handler reads them.
                            if (systemData.HideCrossSell)
                            {
                                RunJQueryScript("hideCrossSell");
                                noCrossell = true;
                            }
                            if (systemData.DisableHelpCard)
                            {
                                RunJQueryScript("hideHelpCard");
                            }
                            if (systemData.HideReferrer)
                            {
                                noReferred = true;
                            }

                            // First-load setup; on postbacks the control settings made here are
                            // carried back by ViewState instead of being rebuilt.
                            if (!IsPostBack)
                            {
                                // The header shows the full weekday name, the full month name and
                                // the day number with no leading zero, taken from
                                // GetLocalDateTime.
                                appointmentHeader.Text = GetLocalDateTime().ToString("dddd, MMMM d");
                                #region Expiring Password

                                // Accounts with a Windows login skip the password warning; only
                                // the others get the expiry check.
                                if (string.IsNullOrEmpty(sessionUser.UserDS.WindowsLogin))
                                {
                                    
                                    int pswdDays = systemData.PasswordExpireDays;
                                    TimeSpan span = DateTime.Now.Subtract(sessionUser.UserDS.PwdChangeDate);
                                    DateTime pswdExpires = sessionUser.UserDS.PwdChangeDate.AddDays(systemData.PasswordExpireDays);
                                    // Days left are counted from the start of today to the exact
                                    // expiry moment. Example: a password changed 80 days ago at
                                    // 14:00 with a 90-day limit expires 10 days from now at 14:00,
                                    // so span2 is 10 days 14 hours, TotalDays is about 10.58, and
                                    // Convert.ToInt32 rounds it to 11. Midpoints round to even, so
                                    // 10.5 gives 10.
                                    TimeSpan span2 = pswdExpires.Subtract(DateTime.Now.Date);
                                    // The panel shows within 30 rounded days of expiry; a password
                                    // already past expiry yields zero or a negative count, which
                                    // also passes this test and is displayed as it is.
                                    if (Convert.ToInt32(span2.TotalDays) <= 30)
                                    {
                                        expiringPassword.Visible = true;
                                        expireDays.Text = Convert.ToInt32(span2.TotalDays).ToString();
                                    }
                                }

                                #endregion
                                #region using kiosk display number

                                // The connection string must be set before GetItem runs its
                                // lookup.
                                LookupTable lut = new LookupTable();
                                lut.PrimaryConnect = dbConnector.GetConnectionString();

                                // This lookup item decides whether callout numbers are shown. An
                                // empty value leaves both callout controls as the markup sets them
                                // and leaves usingKioskCallout unchanged.
                                LookupTableModel lutm = lut.GetItem(10, "generateCallout");
                                if (!string.IsNullOrEmpty(lutm.ItemValue))
                                {
                                    // Convert.ToBoolean accepts only "true" or "false" text, in
                                    // any letter case and with surrounding whitespace; any other
                                    // text throws FormatException, which reaches the outer catch.
                                    usingKioskCallout = Convert.ToBoolean(lutm.ItemValue);
                                    // The label's visibility doubles as the stored flag. On
                                    // postbacks usingKioskCallout is read back from
                                    // lblCallout.Visible instead of querying the lookup table
                                    // again.
                                    lblCallout.Visible = usingKioskCallout;
                                    calloutnumber.Visible = usingKioskCallout;
                                }

                                #endregion

                                productTrackingTitle.Text = systemData.InterestSectionTitle;

                                if (sessionUser.LocationDS.Status == 0) 
                                {
                                    //disable from using this option as this location is disabled
                                    cmdCreate.Visible = false;
                                    lnkNewAppt.Visible = false;
                                    lblDisabledLocation0.Visible = true;
                                }
                                //if user does not have access to queues disable those panels and enable access error panel
                                if (!sessionUser.HasQueueAccess)
                                {
                                    lstPending.Visible = false;
                                    lblNoAccess.Visible = true;
                                    lblQueueTitle.Text = sessionUser.LocationDS.LocationName;
                                }
                                 // Call queue access is checked apart from queue access, so a user
                                 // can keep one section while the other is hidden or blocked.
                                 if (!sessionUser.HasCallQueueAccess)
                                {
                                    RunJQueryScript("hideWorkQueue");
                                }

                                
                                InitScreen();

                                // FindOrphanRecord runs only when multi-customer ticket handling
                                // is off, and in that mode cancelView is hidden. With the setting
                                // on, the cancel-view button is shown and no orphan search is
                                // made.
                                if (!systemData.UseMultiCustomerTicketHandling)
                                {
                                    FindOrphanRecord();
                                }
                                if (systemData.UseMultiCustomerTicketHandling)
                                {
                                    cancelView.Visible = true;
                                }
                                else
                                {
                                    cancelView.Visible = false;
                                }
                                // LoadCounterWindows returns a bool that decides whether the
                                // counter name link is shown and refreshed through
                                // UpdateCounterName, or hidden.
                                if (LoadCounterWindows(sessionUser.LocationID))
                                {
                                    counterName.Visible = true;
                                    UpdateCounterName();
                                }
                                else
                                {
                                    counterName.Visible = false;
                                }
                                // Columns 1 to 4 of crossSellItems take their headers from
                                // settings while column 0 keeps its markup header; the grid needs
                                // at least five columns or this throws
                                // ArgumentOutOfRangeException.
                                crossSellItems.Columns[1].HeaderText = systemData.InterestColHeader1;
                                crossSellItems.Columns[2].HeaderText = systemData.InterestColHeader2;
                                crossSellItems.Columns[3].HeaderText = systemData.InterestColHeader3;
                                crossSellItems.Columns[4].HeaderText = systemData.InterestColHeader4;

                                // bool.ToString gives "True" or "False", so the value is
                                // lowercased to match the JavaScript true and false literals
                                // before it goes to the script.
                                RunJQueryScript("setUsingMultiTicketMode", string.Format("{0}", systemData.UseMultiCustomerTicketHandling.ToString().ToLower()));

                                //set up service lines
                                if (!systemData.BreakDownServices)
                                {
                                    // Without service breakdown, columns 1 and 2 of the
                                    // worked-services grid are hidden, and the add-service tooltip
                                    // below is only added when breakdown is on.
                                    lstWorkedServices.Columns[1].Visible = false;
                                    lstWorkedServices.Columns[2].Visible = false;
                                }

                                // These title attributes render as browser tooltips on their
                                // controls.
                                cmdFix.Attributes.Add("title", "This will abandon outstanding tickets prior to today's date.");
                                cmdComplete.Attributes.Add("title", string.Format("Check-out {0} and close this request?",systemData.PersonDescriptor));
                                cancelEdit.Attributes.Add("title", "Cancel making changes?");
                                transferToAgent.Attributes.Add("title", "Transfer this request to the selected agent?");
                                if (systemData.BreakDownServices)
                                {
                                    cmdAddService.Attributes.Add("title", "Close the current service and add a new one to this request?");
                                }
                                lnkDeleteTicket.Attributes.Add("title", "Delete this request?  This action is not reversible.");

                                // An "edit" action opens a pending request straight into the edit
                                // form, but only for site, super or system administrators, or for
                                // users holding the supervisor permission. Anyone else gets the
                                // normal lobby with no message.
                                string action = GetQueryStringValue("action");
                                if (action.Equals("edit"))
                                {
                                    if ((sessionUser.UserDS.UserLevel == UserLevelType.SITE_ADMIN || sessionUser.UserDS.UserLevel == UserLevelType.SUPER_ADMIN || sessionUser.UserDS.UserLevel == UserLevelType.SYSTEM_ADMIN || sessionUser.UserPermissionTable.Contains((int)UserPermissionTableType.SUPERVISOR_USER_PERMISSION)))
                                    {
                                        string id = GetQueryStringValue("id");
                                        // An empty id shows the error dialog. A non-numeric id
                                        // makes Convert.ToInt32 throw FormatException, which goes
                                        // to the outer catch rather than to the dialog.
                                        if (!string.IsNullOrEmpty(id))
                                        {
                                            EditPendingRequest(Convert.ToInt32(id));
                                        }
                                        else
                                        {
                                            ShowDialogBox("Error", "Could not edit request.  ID was not provided or is invalid");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Restores the callout flag from the label visibility kept in
                                // ViewState, so it matches what the first load read from the
                                // lookup table.
                                usingKioskCallout = lblCallout.Visible;
                                // While a customer is being edited, the active request is taken
                                // back from ViewState and its customer's custom fields are loaded
                                // again. Controls added to a page at runtime are not kept between
                                // requests, so anything this call builds must be rebuilt on each
                                // postback. ActiveRequest must be serializable to be stored in
                                // ViewState.
                                if (ViewState["isEditingCustomer"] != null)
                                {
                                    activeRequest = (ActiveRequest)ViewState["activeRequest"];
                                    LoadCustomerCustomFields(activeRequest.CustomerDS.CustomerID, true);
                                }
                            }

                            // Runs on first load and on postbacks alike whenever a request mode is
                            // stored, rebuilding the custom request fields in tblCustomFields;
                            // isEdit stays false when no edit flag was stored.
                            if (ViewState["requestMode"] != null)
                            {
                                if (!mobilePage)
                                {
                                    bool isEdit = false;
                                    if(ViewState["isEdit"]!= null)
                                    {
                                        isEdit = Convert.ToBoolean(ViewState["isEdit"]);
                                    }
                                    LoadCustomRequestFields(false, false, tblCustomFields, 0, isEdit);
                                }
                            }
                        }
                        else
                        {
                            // Logging is wrapped so that a failure while building the message,
                            // such as a null UserDS, cannot prevent the redirect.
                            try
                            {
                                log.Error("Session.LocationDS was found to be null for user " + sessionUser.UserDS.UserName);
                            }
                            catch (Exception) { }
                            // Passing false to Redirect lets the request finish instead of
                            // aborting the thread, so no ThreadAbortException reaches the catch
                            // below; the page lifecycle still continues after this call.
                            Response.Redirect("~/Login.aspx?action=expired", false);
                        }
                    }
                    else
                    {
                        log.Error("Session.SessionUser was null for session ID " + Session.SessionID);
                        // Same non-aborting redirect, here to the plain login page with no action
                        // value.
                        Response.Redirect("~/Login.aspx", false);
                    }
                    #endregion
                }
                else
                {
                    // Visitors reaching the lobby in a non-Router mode are sent to the visitor
                    // page, again without ending the response early.
                    Response.Redirect("VisitorCenter.aspx", false);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including conversion failures on ViewState
                // or query string values, is handed to ThrowException.
                ThrowException(ex);
            }
        }
    }
}
