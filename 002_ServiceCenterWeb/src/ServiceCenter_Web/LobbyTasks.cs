/*
 * Loads waiting service requests into the lobby's pending lists, resets and drives the new-request
 * modal, searches for or creates customers, and takes a selected request into service.
 * LoadServiceRequests applies two successive row filters to the same DataView: the first counts
 * requests from earlier days, and the second shows today's requests. GetSelectedRequest writes
 * tickets and request status, then stores an ActiveRequest in ViewState["activeRequest"].
 * cmdCancel_Click reads that ActiveRequest back and may write the request back to Waiting.
 * ViewState keys such as "requestMode", "sessionQueueArray" and "queueName" carry form and queue
 * state between postbacks. Private methods wrap failures in a new Exception carrying class and
 * method name, and event handlers pass them to ThrowException.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Reflection;
using System.Text;

using System.Web.SessionState;  //Session state


using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;


namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn
    {
        #region Methods
        /// <summary>
        /// Returns true only when requests from earlier days exist and the user is a
        /// GlobalAdministrator, Administrator or LocationManager. A queueID of -1 means all waiting
        /// requests at the session location, limited to the queues keyed in
        /// ViewState["sessionQueueArray"]; any other value loads a single queue. The pageIndex may
        /// be lowered to 0 before binding.
        /// </summary>
        private bool LoadServiceRequests(int queueID, int pageIndex)
        {
            try
            {
                RLMQueue r = new RLMQueue();
                r.PrimaryConnect = dbConnector.GetConnectionString();

                // These fields are reset on every load, and loadRequestsErrorCount is checked
                // again after DataBind below.
                loadRequestsErrorCount = 0;
                expiredRequests = false;
                expiredCount = 0;

                // ViewState["queueName"] must already be set, or ToString throws and the catch
                // below wraps the error.
                lblQueueTitle.Text = ViewState["queueName"].ToString();
                UpdateQueueName.Update();

                RServiceRequest rs = new RServiceRequest();
                rs.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dvRequests = null;
                string rowFilter = "";
                if (queueID == -1)
                {
                    // The same local date/time is passed as both range arguments.
                    dvRequests = rs.GetActiveRequestsByLocation(sessionUser.LocationID, GetLocalDateTime(), GetLocalDateTime(), RequestStatusType.Waiting);
                    
                    
                    // Builds an OR list from the hashtable keys. For example, keys "3" and "7"
                    // give "(queueID=3 OR queueID=7) AND ", which is then prefixed to both date
                    // filters below.
                    if (ViewState["sessionQueueArray"] != null)
                    {
                        Hashtable h = (Hashtable)ViewState["sessionQueueArray"];

                        bool moreThanOne = false;
                        StringBuilder queueSearch = new StringBuilder();
                        foreach (string q in h.Keys)
                        {
                            if (moreThanOne)
                            {
                                queueSearch.Append(" OR ");
                            }
                            // Each key is placed into the filter expression as-is, so keys must be
                            // numeric queue IDs for the filter to parse.
                            queueSearch.AppendFormat("queueID={0}", q);
                            moreThanOne = true;
                        }
                        // The trailing "AND " lets this prefix join the date conditions. When no
                        // hashtable is present, rowFilter stays empty and only the date conditions
                        // apply.
                        rowFilter = string.Format("({0}) AND ", queueSearch);
                    }
                }
                else
                {
                    dvRequests = rs.GetActiveRequestsByQueue(queueID, GetLocalDateTime(), GetLocalDateTime(), RequestStatusType.Waiting);
                }

                // First filter pass: it keeps rows whose dateIn is before the local date,
                // formatted as MM-dd-yyyy, and whose timeIn is set. Only the count of these rows
                // is used.
                dvRequests.RowFilter = string.Format("{0} dateIn < '{1}' AND timeIn IS NOT NULL", rowFilter, GetLocalDateTime().ToString("MM-dd-yyyy"));
                
                // expiredCount keeps this earlier-day count even after the filter is replaced
                // below.
                expiredCount = dvRequests.Count;
                // Users below these three levels never see the panel, and the method returns false
                // for them even when expiredCount is above zero.
                if (expiredCount > 0 && (sessionUser.UserDS.UserLevel == UserLevelType.GlobalAdministrator || 
                    sessionUser.UserDS.UserLevel == UserLevelType.Administrator ||
                    sessionUser.UserDS.UserLevel == UserLevelType.LocationManager))
                {
                    lblexpirecount.Text = expiredCount.ToString();
                    expiredRequests = true;
                    expiredRequestsPanel.Visible = true;
                }
                else
                {
                    expiredRequests = false;
                    expiredRequestsPanel.Visible = false;
                }
                UpdatePanelIssues.Update();

                // Second pass replaces the first filter, so only today's or later rows with a
                // timeIn are bound to the list.
                dvRequests.RowFilter = string.Format("{0} dateIn >= '{1}' AND timeIn IS NOT NULL", rowFilter, GetLocalDateTime().ToString("MM-dd-yyyy"));

                dvRequests.Sort = string.Format("timeIn");
                // With 8 or fewer rows, a nonzero requested page is forced back to the first page.
                // The bound list then does not request a page beyond the short result.
                if (dvRequests.Count <= 8 && pageIndex > 0)
                {
                    pageIndex = 0;
                }

                // The final sort order comes from the system setting: dateIn when
                // SortByOriginalTimeIn is set, otherwise timeIn.
                if (systemData.SortByOriginalTimeIn)
                {
                    dvRequests.Sort = string.Format("dateIn");
                }
                else
                {
                    dvRequests.Sort = string.Format("timeIn");
                }

                // Active users are loaded once into the xrefUsers field and reused on later loads
                // while the field stays set.
                if (xrefUsers == null)
                {
                    RUser rus = new RUser();
                    rus.PrimaryConnect = dbConnector.GetConnectionString();

                    xrefUsers = rus.GetUsers(UserStatusType.Active).DefaultView;
                }

                // The alert is hidden before binding. restrictedList is fetched, and
                // ViewState["ral"] cleared, only when there are rows to bind.
                flaggedCustomerAlert.Visible = false;
                if (dvRequests.Count > 0)
                {
                    FSRestrictedAccess fs = new FSRestrictedAccess();
                    fs.PrimaryConnect = dbConnector.GetConnectionString();

                    restrictedList = fs.GetRestrictedList();
                    ViewState["ral"] = null;
                }
                lstPending.DataSource = dvRequests;
                lstPending.PageIndex = pageIndex;
                // The empty-list text uses the lower-cased person descriptor, for example "Waiting
                // for customers" when the descriptor is "Customer".
                lstPending.EmptyDataText = string.Format("Waiting for {0}s", systemData.PersonDescriptor.ToLower());
                lstPending.DataBind();
                UpdatePanelRequests.Update();
                UpdatePanelAlert.Update();
                RunJQueryScript("updateWaitTime");

                // The count was reset to 0 at the start of this call, so a nonzero value here
                // arose during this load.
                if (loadRequestsErrorCount > 0)
                {
                    ShowDialogBox("Request Load Error", "One or more requests were found to be incomplete and need to be removed.  Please go to <b>Tools, Fix Requests</b> to delete the Broken records.");
                }

                return expiredRequests;
            }
            catch (Exception ex)
            {
                // Only the original message is carried into the new exception, prefixed with the
                // Tools, Fix Requests instruction.
                throw new Exception(string.Format("An error has occured.  Please go to Tools, Fix Requests.  Error message:  {0}", ex.Message));
            }
        }

        /// <summary>
        /// Work-screen variant: it binds all waiting requests at the location to
        /// lstPendingQueueWork. It does no earlier-day counting, no date filter and no page reset.
        /// The only filter is the session queue list.
        /// </summary>
        private void LoadServiceRequestsForWorkScreen(int pageIndex)
        {
            try
            {
                RServiceRequest rs = new RServiceRequest();
                rs.PrimaryConnect = dbConnector.GetConnectionString();

                // Sorted by timeIn regardless of the SortByOriginalTimeIn setting.
                DataView dvRequests = rs.GetActiveRequestsByLocation(sessionUser.LocationID, GetLocalDateTime(), GetLocalDateTime(), RequestStatusType.Waiting);
                dvRequests.Sort = string.Format("timeIn");

                if (ViewState["sessionQueueArray"] != null)
                {
                    Hashtable h = (Hashtable)ViewState["sessionQueueArray"];

                    bool moreThanOne = false;
                    StringBuilder queueSearch = new StringBuilder();
                    foreach (string q in h.Keys)
                    {
                        if (moreThanOne)
                        {
                            queueSearch.Append(" OR ");
                        }
                        queueSearch.AppendFormat("queueID={0}", q);
                        moreThanOne = true;
                    }
                    // Here the OR list is the whole filter, for example "queueID=3 OR queueID=7",
                    // with no date conditions appended.
                    dvRequests.RowFilter = queueSearch.ToString();
                }
                if (xrefUsers == null)
                {
                    RUser rus = new RUser();
                    rus.PrimaryConnect = dbConnector.GetConnectionString();

                    xrefUsers = rus.GetUsers(UserStatusType.Active).DefaultView;
                }

                lstPendingQueueWork.DataSource = dvRequests;
                lstPendingQueueWork.PageIndex = pageIndex;
                lstPendingQueueWork.DataBind();
                UpdatePanelPendingQueueWork.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("An error has occured.  Please go to Tools, Fix Requests.  Error message:  {0}", ex.Message));
            }
        }


        /// <summary>
        /// Default reset, which also clears the hidden card-swipe fields and requestFormStatus.
        /// </summary>
        private void ResetRequestForm()
        {
            try
            {
                ResetRequestForm(true);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
        /// <summary>
        /// Returns the new-request modal to its initial search state. Passing false keeps
        /// requestFormStatus and the card-swipe values, so a swipe can survive the reset.
        /// Request-related ViewState keys are cleared at the end.
        /// </summary>
        private void ResetRequestForm(bool clearSwipeFields)
        {
            try
            {
                if (clearSwipeFields)
                {
                    requestFormStatus.Value = "";
                    cardFName.Value = "";
                    cardLName.Value = "";
                    cardPAN.Value = "";
                }

                cancelEdit.Visible = false;
                cmdCancel.Visible = true;

                lblAssignCustomer.Visible = false;
                cmdCancelSearch.Visible = true;

                firstName.Text = "";
                lastName.Text = "";
                middleName.Text = "";
                accountNumber.Text = "";
                searchString.Text = "";
                // Clearing "isEdit" takes the form out of edit mode.
                ViewState["isEdit"] = null;
                lstQueue.Items.Clear();
                lstService.Items.Clear();
                notes.Text = "";
                otherService.Text = "";
                requestedUser.ClearSelection();
                // The referral list is reset to its first item only when noReferred is false.
                if (!noReferred)
                {
                    referredBy.ClearSelection();
                    referredBy.SelectedIndex = 0;
                }

                lstSpecialNeeds.ClearSelection();
                assignToMe.Checked = false;
                assignToMe.Enabled = true;
                assignToMe.Visible = true;
                lblRequestedUser.Visible = true;
                requestedUser.Visible = true;
                lstCustomers.SelectedIndex = -1;
                CustSearchPanel.Visible = true;
                customerPanel.Visible = false;
                lblCustomer.Visible = false;
                PanelCustomerList.Visible = false;
                newCustomerPanel.Visible = false;
                OtherServicePanel.Visible = false;
                // This check runs after lstQueue.Items.Clear above, so it sees the count as it
                // stands after clearing.
                if (lstQueue.Items.Count > 1)
                {
                    lstQueue.Visible = true;
                    requireQueue.Visible = true;
                }
                lstService.Visible = true;
                requireService.Visible = true;
                serviceInfo.Visible = true;
                lblQueueNA.Visible = false;
                lblServiceNA.Visible = false;

                InServiceStatus.ClearSelection();
                InServiceUser.ClearSelection();
                InServiceDateSeen.Text = string.Empty;
                InServiceTimeSeen.Text = string.Empty;
                InServiceDateOut.Text = string.Empty;
                InServiceTimeOut.Text = string.Empty;
                lnkDeleteTicket.Visible = false;
                ChangeCustomer.Visible = false;
                InServicePanel.Visible = false;
                lblEditStatus.Visible = false;
                editStatus.Visible = false;
                // Edit status defaults back to "Waiting", and its controls are hidden until an
                // edit shows them again.
                SetDropDownListSelection("Waiting", editStatus);
                AbandonReasonPanel.Visible = false;
                abandonReason.Text = string.Empty;
                internalCustomerIDNew.Text = string.Empty;
                mobileNumber.Text = string.Empty;
                // Provider selection is reset to the empty value, and its validator is disabled so
                // a blank mobile entry passes.
                SetDropDownListSelection("", mobileProvider);
                valMobileProvider.Enabled = false;
                sendSMS.Checked = false;
                // The SMS controls are only made visible here when notifications are allowed; this
                // step never hides them.
                if (systemData.AllowCustomerNotification)
                {
                    smsPanel.Visible = true;
                    lblSMS.Visible = true;
                }

                PrioritizeCheckInPanel.Visible = false;
                prioritizeCheckIn.Checked = false;
                PanelNewRec.Update();

                // These keys are cleared last, so later handlers such as cmdCancel_Click find no
                // requestMode, transfer or assign-customer flags.
                ViewState["requestMode"] = null;
                ViewState["transferRequest"] = null;
                ViewState["assignCustomer"] = null;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }









        /// <summary>
        /// Cancels the new-request modal. If a request was fetched into ViewState in a mode other
        /// than "walk-in-add-in", it is removed from ViewState. In "walk-in" mode it is also
        /// written back and an alert is sent. The form is then reset and closed.
        /// </summary>
        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            try
            {

                // The write-back uses QueueType.Primary. The request's own IsGlobalQueue flag is
                // what goes to SendAlert.
                QueueType isGlobal = QueueType.Primary;
                if (ViewState["activeRequest"] != null && !"walk-in-add-in".Equals((string)ViewState["requestMode"]))
                {
                    activeRequest = (ActiveRequest)ViewState["activeRequest"];
                    ViewState["activeRequest"] = null;
                    if (((string)ViewState["requestMode"]).Equals("walk-in"))
                    {
                        // A request already being served keeps its Serving status; any other
                        // status returns to Waiting.
                        if (activeRequest.RequestDS.Status != RequestStatusType.Serving)
                        {
                            activeRequest.RequestDS.Status = RequestStatusType.Waiting;
                        }

                        RServiceRequest rs = new RServiceRequest();
                        rs.PrimaryConnect = dbConnector.GetConnectionString();

                        rs.WriteRequest(activeRequest.RequestDS, isGlobal);
                        SendAlert(activeRequest.RequestDS.QueueID, activeRequest.IsGlobalQueue, false, "");
                        RefreshQueues();
                    }
                }

                ResetRequestForm();
                CloseModal("newRecord");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Queue item values have the form "queueID|type". For example, "12|…" yields queueID 12,
        /// and the second part is converted by Common.GetEnumeratedTypeValue into a QueueType.
        /// </summary>
        protected void lstQueue_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // An empty value, such as a placeholder item, just clears the service list.
                if (!lstQueue.SelectedItem.Value.Equals(""))
                {
                    string[] queueInfo = lstQueue.SelectedItem.Value.Split('|');
                    int queueID = Convert.ToInt32(queueInfo[0]);
                    QueueType queueType = Common.GetEnumeratedTypeValue<QueueType>(queueInfo[1]);

                    // Global queues hide the requested-user picker; other queue types show it.
                    if (queueType == QueueType.Global)
                    {
                        lblRequestedUser.Visible = false;
                        requestedUser.Visible = false;
                    }
                    else
                    {
                        lblRequestedUser.Visible = true;
                        requestedUser.Visible = true;
                    }
                    LoadServices(queueID, lstService);

                    LoadAssignToList(sessionUser.LocationID, queueID, systemData.ShowAllUsersAtLocation, requestedUser, queueType, false);
                    // In "inservice" mode the in-service user list is also reloaded for the chosen
                    // queue.
                    if (((string)ViewState["requestMode"]).Equals("inservice"))
                    {
                        LoadAssignToList(sessionUser.LocationID, queueID, systemData.ShowAllUsersAtLocation, InServiceUser, queueType, false);
                    }
                }
                else
                {
                    lstService.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Writes a new customer with the given names, mobile data and internal ID. Every other
        /// field is blank, and DateOfBirth is 1900-01-01. An account is written and linked only
        /// when the write returns a positive customer ID and accountNumber is non-empty. Otherwise
        /// the accountID out value stays 0.
        /// </summary>
        private CustomerDS CreateCustomer(string firstName, string lastName, string middle, string accountNumber, string internalCustomerID, out int accountID, int mobileProviderID, string mobileNumber)
        {
            try
            {
                accountID = 0;
                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = dbConnector.GetConnectionString();

                CustomerDS c = new CustomerDS();
                c.CustomerID = 0;  //write customer
                // First and last names are trimmed, but the middle name is stored as passed.
                c.FirstName = firstName.Trim();
                c.LastName = lastName.Trim();
                c.DateOfBirth = new DateTime(1900, 1, 1);
                c.SocialSecurityNumber = "";
                c.MiddleName = middle;
                c.Email = "";
                c.Address = "";
                c.City = "";
                c.State = "";
                c.Postal = "";
                c.Phone = "";
                c.Country = "";
                c.ScanID = "";
                // Dashes are stripped from the mobile number, so "555-123-4567" becomes
                // "5551234567".
                c.Mobile = mobileNumber.Replace("-","");
                c.MobileProviderID = mobileProviderID;
                c.InternalCustomerID = internalCustomerID;

                int customerID = rc.WriteCustomer(c);
                // The ID returned by WriteCustomer replaces the 0 set above, and the caller
                // receives the saved customer.
                c.CustomerID = customerID;
                if (c.CustomerID > 0 && !accountNumber.Equals(""))
                {
                    RAccount ra = new RAccount();
                    ra.PrimaryConnect = dbConnector.GetConnectionString();

                    AccountDS a = new AccountDS();
                    a.AccountNumber = accountNumber;
                    a.AccountType = 0;
                    accountID = ra.WriteAccount(a);

                    // The link row is only written when the account write returns a positive ID.
                    if (accountID > 0)
                    {
                        ra.WriteCustomerAccount(customerID, accountID);
                    }
                }
                return c;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        protected void lstService_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                ServiceSelected();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// A service value of "-1" opens the free-text "other service" panel and hides the service
        /// info. Any other value clears that text. The info is re-shown only when ShowHelpOnOpen is
        /// set.
        /// </summary>
        private void ServiceSelected()
        {
            try
            {
                if (lstService.SelectedItem.Value.Equals("-1"))
                {
                    OtherServicePanel.Visible = true;
                    serviceInfo.Visible = false;
                    SetAjaxFocus(otherService);
                }
                else
                {
                    otherService.Text = string.Empty;
                    OtherServicePanel.Visible = false;
                    if (systemData.ShowHelpOnOpen)
                    {
                        serviceInfo.Visible = true;
                    }
                }
                PanelNewRec.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Plain text search, without card data.
        /// </summary>
        private void SearchCustomers(int pageIndex)
        {
            try
            {
                SearchCustomers(pageIndex, false);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        private void SearchCustomers(int pageIndex, bool fromCardSwipe)
        {
            SearchCustomers(pageIndex, fromCardSwipe, 0);
        }

        /// <summary>
        /// Fills lstCustomers either from the hidden card-swipe fields or from the search box.
        /// dontShowID, when positive, excludes that customer ID from the results. UnblockUI runs in
        /// the finally block, whether the search succeeds or fails.
        /// </summary>
        private void SearchCustomers(int pageIndex, bool fromCardSwipe, int dontShowID)
        {
            try
            {
                PanelCustomerList.Visible = true;
                lblCustomer.Visible = true;

                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = dbConnector.GetConnectionString();

                if (fromCardSwipe)
                {
                    DataView dv = rc.FindCustomersByCardSwipe(this.cardPAN.Value, this.cardFName.Value, this.cardLName.Value);
                    lstCustomers.DataSource = dv;
                    lstCustomers.PageIndex = pageIndex;
                    lstCustomers.DataBind();

                    // The header row is only touched when rows were bound, because an empty bound
                    // grid has no header row to rename.
                    if (dv.Count > 0)
                    {
                        lstCustomers.HeaderRow.Cells[1].Text = string.Format("{0} Number", systemData.PersonDescriptor);
                    }
                }
                else
                {
                    // A blank search box binds nothing, though the list panel and label are still
                    // made visible above.
                    if (!searchString.Text.Trim().Equals(""))
                    {
                        DataSet ds = rc.FindCustomers(searchString.Text, CustomerStatus.Active);
                        DataView dv = ds.Tables[0].DefaultView;
                        // Only rows with companyID 0 are kept. With dontShowID 45, the filter
                        // becomes "companyID = 0 AND customerID <> 45".
                        dv.RowFilter = "companyID = 0";
                        if (dontShowID > 0)
                        {
                            dv.RowFilter = string.Format("{0} AND customerID <> {1}", dv.RowFilter, dontShowID);
                        }
                        dv.Sort = "firstName, middleName, lastName";
                        lstCustomers.DataSource = dv;
                        lstCustomers.PageIndex = pageIndex;
                        lstCustomers.DataBind();

                        if (dv.Count > 0)
                        {
                            lstCustomers.HeaderRow.Cells[1].Text = string.Format("{0} Number", systemData.PersonDescriptor);
                        }
                    }
                }

                PanelNewRec.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
            finally
            {
                UnblockUI();
            }
        }

        /// <summary>
        /// Clears the new-customer and card fields first, so an earlier swipe or entry does not
        /// carry over. An empty search box switches the form to new-customer entry; otherwise page
        /// 0 of the matches is shown.
        /// </summary>
        protected void cmdSearch_Click(object sender, EventArgs e)
        {
            try
            {
                newCustomerPanel.Visible = false;
                firstName.Text = "";
                middleName.Text = "";
                lastName.Text = "";
                accountNumber.Text = "";
                internalCustomerNumberWork.Text = "";
                cardPAN.Value = "";
                cardFName.Value = "";
                cardLName.Value = "";
                if (searchString.Text.Equals(""))
                {
                    customerPanel.Visible = true;
                    PanelCustomerList.Visible = false;
                    lblCustomer.Visible = true;
                    lblCustomer.Text = string.Format("New {0}", systemData.PersonDescriptor);
                    ChangeCustomer.Visible = false;
                    newCustomerPanel.Visible = true;
                    SetAjaxFocus(firstName);
                    CustSearchPanel.Visible = false;
                    PanelNewRec.Update();
                }
                else
                {
                    SearchCustomers(0);
                    // The label is set after SearchCustomers, which itself sets lblCustomer
                    // visible.
                    lblCustomer.Text = string.Format("Select {0}:", systemData.PersonDescriptor);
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
        /// Search-stage cancel: it resets the whole form, including swipe fields, and closes the
        /// modal without any request write-back.
        /// </summary>
        protected void cmdCancelSearch_Click(object sender, EventArgs e)
        {
            try
            {
                ResetRequestForm();
                CloseModal("newRecord");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Convenience overload that discards the missing-ticket flags.
        /// </summary>
        private bool GetSelectedRequest(int requestID, bool isOrphaned, bool ignoreStatus, bool isEditing)
        {
            try
            {
                bool dummy = false;
                bool dummy2 = false; ;
                return GetSelectedRequest(requestID, isOrphaned, ignoreStatus, isEditing, out dummy, out dummy2);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Takes a request for the current user, storing the result in the activeRequest field and
        /// in ViewState. Returns whether an ActiveRequest was built. When not editing, a Waiting
        /// request, or any request if ignoreStatus is set, gets a ticket and moves to Serving. When
        /// editing, the request is marked Fetched, unless it is already Serving, and the existing
        /// tickets are read. The out flags report a missing request ticket or service ticket.
        /// </summary>
        private bool GetSelectedRequest(int requestID, bool isOrphaned, bool ignoreStatus, bool isEditing, out bool requestTicketIsMissing, out bool serviceTicketIsMissing)
        {
            try
            {
                bool exists = false;
                requestTicketIsMissing = false;
                serviceTicketIsMissing = false;

                RServiceRequest r = new RServiceRequest();
                r.PrimaryConnect = dbConnector.GetConnectionString();

                ServiceRequestDS s = r.GetRequest(requestID);

                //get queue info
                RLMQueue rl = new RLMQueue();
                rl.PrimaryConnect = dbConnector.GetConnectionString();

                // Queue data is used for IsGlobalQueue, the queue name and the alerts below.
                LMQueueDS lm = rl.GetQueue(s.QueueID);

                if (!isEditing)
                {
                    // && binds tighter than ||, so this reads as ignoreStatus || (Waiting &&
                    // RequestID > 0).
                    if (ignoreStatus || s.Status == RequestStatusType.Waiting && s.RequestID > 0)
                    {
                        RequestTicketDS tDS = new RequestTicketDS();
                        if (!isOrphaned)
                        {

                            tDS.TicketID = 0; //write ticket
                            tDS.QueueID = s.QueueID;
                            tDS.RequestID = s.RequestID;
                            tDS.UserID = sessionUser.UserDS.UserID;

                            DateTime x = GetLocalDateTime();
                            // Seconds are dropped from TimeSeen, so 10:42:37 becomes 10:42:00.
                            DateTime z = new DateTime(x.Year, x.Month, x.Day, x.Hour, x.Minute, 0);

                            tDS.TimeSeen = z;
                            // A new ticket starts with TimeOut set to 1900-01-01.
                            tDS.TimeOut = new DateTime(1900, 1, 1);
                            tDS.Comments = "";
                            tDS.TicketAction = TicketActionType.Standard;

                            RRequestTicket rt = new RRequestTicket();
                            rt.PrimaryConnect = dbConnector.GetConnectionString();

                            int t = rt.WriteRequestTicket(tDS);
                            tDS.TicketID = t;
                        }
                        else //orphaned request
                        {
                            RRequestTicket rt = new RRequestTicket();
                            rt.PrimaryConnect = dbConnector.GetConnectionString();

                            // Orphaned requests reuse their last ticket instead of writing a new
                            // one. If no ticket is found, TicketID is 0 and nothing below runs, so
                            // the method returns false.
                            tDS = rt.GetLastTicket(requestID);
                        }
                        if (tDS.TicketID > 0)
                        {
                            //get customer info
                            RCustomer rc = new RCustomer();
                            rc.PrimaryConnect = dbConnector.GetConnectionString();

                            CustomerDS cDS = rc.GetCustomer(s.CustomerID);

                            //Writeback Request
                            ServiceTicketDS rvDS = r.GetLastRequestService(requestID);
                            // The request moves to Serving at the user's counter only when a
                            // service ticket exists. Otherwise serviceTicketIsMissing is set, but
                            // the ActiveRequest below still holds the ReqServID-0 ticket rather
                            // than null.
                            if (rvDS.ReqServID > 0)
                            {
                                s.Status = RequestStatusType.Serving;
                                s.CounterID = sessionUser.CounterID;
                                s.CounterName = sessionUser.CounterName;
                                r.WriteRequest(s);

                                if (!isOrphaned)
                                {
                                    // For a fresh take, the service start time is aligned with the
                                    // new ticket's TimeSeen. Orphaned requests keep their existing
                                    // start time.
                                    rvDS.TimeStart = tDS.TimeSeen;
                                    r.WriteRequestService(rvDS);
                                }

                                // Send SMS notice to customer
                                if (s.NotifyBySMS && !isEditing && !isOrphaned)
                                {
                                    SendCustomerSMSAlert(cDS.Mobile, cDS.MobileProviderID, string.Format("{0} {1}", sessionUser.UserDS.FirstName, sessionUser.UserDS.LastName), s.RequestID);
                                }


                                // The user's login status becomes In_Service only when
                                // multi-customer ticket handling is off.
                                if (!systemData.UseMultiCustomerTicketHandling)
                                {
                                    ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.In_Service);
                                }
                            }
                            else
                            {
                                serviceTicketIsMissing = true;
                            }

                            activeRequest = new ActiveRequest();
                            activeRequest.RequestTicketDS = tDS;
                            activeRequest.RequestDS = s;
                            activeRequest.CustomerDS = cDS;
                            activeRequest.ServiceTicketDS = rvDS;
                            activeRequest.IsGlobalQueue = ((lm.QueueType == QueueType.Global) ? true : false);
                            activeRequest.QueueName = lm.QueueName;
                            ViewState["activeRequest"] = activeRequest;

                            bool isGlobalQueue = false;
                            string createdUser = "";
                            // For orphaned requests isGlobalQueue stays false, so the announcement
                            // below is sent as non-global.
                            if (!isOrphaned)
                            {
                                string queueName = lm.QueueName;
                                if (lm.QueueType == QueueType.Global)
                                {
                                    isGlobalQueue = true;
                                }

                                RUser ru = new RUser();
                                ru.PrimaryConnect = dbConnector.GetConnectionString();

                                createdUser = ru.GetUserFullname(activeRequest.RequestTicketDS.UserID);
                            }

                            exists = true;
                            SendQMonitorAnnouncement(s.QueueID, cDS.FirstName, cDS.LastName, requestID, isGlobalQueue, s.TicketNumber.ToString());
                            RefreshQueues();
                        }
                    }
                    else
                    {
                        // A request that is not Waiting, with ignoreStatus false, returns false
                        // without writing anything.
                        exists = false;
                    }
                }
                else //editing
                {
                    bool isAppointment = false;
                    // An Early status marks the request as an appointment, which changes both the
                    // write and the alert below.
                    if (s.Status == RequestStatusType.Early)
                    {
                        isAppointment = true;
                    }

                    // A request already being served is left unchanged; otherwise it is written as
                    // Fetched with the appointment flag.
                    if (s.Status != RequestStatusType.Serving)
                    {
                        s.Status = RequestStatusType.Fetched;
                        r.WriteRequest(s, QueueType.Primary, isAppointment);

                        bool isGlobalQueue = false;
                        if (lm.QueueType == QueueType.Global)
                        {
                            isGlobalQueue = true;
                        }
                        if (isAppointment)
                        {
                            // Appointments use the location-based SendAlert overload with the
                            // ticket number; other requests alert their own queue.
                            SendAlert(-800, sessionUser.LocationID, "", "", "", 0, false, isGlobalQueue, s.TicketNumber.ToString(), false, "take");
                        }
                        else
                        {
                            SendAlert(s.QueueID, isGlobalQueue, false, "take");
                        }
                    }

                    activeRequest = new ActiveRequest();
                    activeRequest.IsAppointment = isAppointment;
                    activeRequest.IsGlobalQueue = ((lm.QueueType == QueueType.Global) ? true : false);
                    activeRequest.QueueName = lm.QueueName;

                    // A request ticket is looked up only for Serving requests. A TicketID of 0
                    // sets requestTicketIsMissing and leaves RequestTicketDS null.
                    if (s.Status == RequestStatusType.Serving)
                    {

                        //Get last ticket
                        RRequestTicket rt = new RRequestTicket();
                        rt.PrimaryConnect = dbConnector.GetConnectionString();

                        activeRequest.RequestTicketDS = rt.GetLastTicket(requestID);
                        if (activeRequest.RequestTicketDS.TicketID == 0)
                        {
                            requestTicketIsMissing = true;
                            activeRequest.RequestTicketDS = null;
                        }
                    }
                    else
                    {
                        activeRequest.RequestTicketDS = null; //no tickets for a fetched or early status
                    }
                    activeRequest.RequestDS = s;
                    activeRequest.ServiceTicketDS = r.GetLastRequestService(requestID);
                    // A ReqServID of 0 sets serviceTicketIsMissing and stores null here, unlike
                    // the non-editing path.
                    if (activeRequest.ServiceTicketDS.ReqServID == 0)
                    {
                        serviceTicketIsMissing = true;
                        activeRequest.ServiceTicketDS = null;
                    }

                    RCustomer rc = new RCustomer();
                    rc.PrimaryConnect = dbConnector.GetConnectionString();

                    activeRequest.CustomerDS = rc.GetCustomer(s.CustomerID);

                    ViewState["activeRequest"] = activeRequest;
                    exists = true;
                }

                return exists;
            }
            catch (Exception e)
            {
                // Unlike the other wrappers, this one appends the inner stack trace to the
                // message.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        #endregion


    }
}
