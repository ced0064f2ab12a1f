/*
 * Handles the Lobby page's postback events and page methods for picking a counter, joining and
 * leaving queues, opening and editing call requests, transferring a request to another agent,
 * reading card swipes and filling user drop-down lists. Most handlers create a remoting app-server
 * object, set its PrimaryConnect from dbConnector, call it, and then refresh update panels, open
 * or close modals, or show dialog boxes. State carries between requests through
 * Session["sessionUser"] and ViewState keys such as activeRequest, requestMode, isEdit and
 * currentWorkQueueID. Event handlers pass errors to ThrowException. Private helpers and the
 * row-bound handlers instead rethrow a new Exception whose message is prefixed with the type and
 * method name, so the calling handler's catch receives it. The two static web methods read the
 * session directly and return fallback strings when that fails.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Reflection;

using PortalAppServer = GalsaRel.LobbyCentral.AppServer.Remoting;
using LCStruct = GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;
using System.Reflection.Emit;
using Twilio;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Web.Services;
using System.Web.Script.Services;
using System.Web.Script.Serialization;
using System.Media;
using System.Web.UI.WebControls.Expressions;

namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn
    {
        #region User Events
        /// <summary>
        /// Applies the counter chosen in the counter-selection modal to the logged-in user, writes
        /// the user back to the session and refreshes the shown counter name.
        /// </summary>
        protected void submitCounter_Click(object sender, EventArgs e)
        {
            try
            {
                int counterID = 0;
                string counterName = "";

                // The first list entry asks the server for the counter already tied to this user
                // at the session location. Any other entry uses the list item's value as the ID
                // and its text as the name.
                if (lstCounters.SelectedIndex == 0)
                {
                    PortalAppServer.RCounter counter = new PortalAppServer.RCounter();
                    counter.PrimaryConnect = dbConnector.GetConnectionString();
                    PortalAppServer.CounterDS counterDS = counter.GetCounter(sessionUser.LocationID, sessionUser.UserDS.UserID);
                    // When no counter record comes back, the user is stored with ID 0 and an empty
                    // name. SendQMonitorAnnouncement treats 0 as having no counter.
                    if (counterDS != null)
                    {
                        counterID = counterDS.CounterID;
                        counterName = counterDS.CounterName;
                    }
                    else
                    {
                        counterID = 0;
                        counterName = "";
                    }
                }
                else
                {
                    counterID = Convert.ToInt32(lstCounters.SelectedItem.Value);
                    counterName = lstCounters.SelectedItem.Text;
                }

                sessionUser.CounterID = counterID;
                sessionUser.CounterName = counterName;
                // Storing the object again in Session makes later requests and the static web
                // methods see the new counter. The sessionUser field only lives for this request.
                Session["sessionUser"] = sessionUser;
                UpdateCounterName();

                CloseModal("counter-selection");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Page method called from client script. It is static, so it has no page instance and must
        /// read the user from HttpContext's session, which EnableSession makes available.
        /// </summary>
        [WebMethod(EnableSession=true)]
        public static string GetNotificationMethod()
        {
            try
            {
                SessionUser sessionUser = (SessionUser)HttpContext.Current.Session["sessionUser"];
                // If the session has expired or holds no user, the cast or member access throws,
                // and the catch logs the error and returns "0".
                int notificationMethod = sessionUser.UserDS.NotificationMethod;
                return notificationMethod.ToString();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return "0";
            }
        }

        /// <summary>
        /// Returns the user's polling interval in milliseconds as a string. Any failure, such as a
        /// missing session user, is logged and the client gets "30000", that is 30 seconds.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string GetPullInterval()
        {
            try
            {
                SessionUser sessionUser = (SessionUser)HttpContext.Current.Session["sessionUser"];
                int pullIntervalInMS = sessionUser.UserDS.PullIntervalInMS;
                return pullIntervalInMS.ToString();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return "30000";
            }
        }

        #region Join Queue
        /// <summary>
        /// Fills the join-queue list with every active queue the user could join and opens the
        /// join-queue modal.
        /// </summary>
        protected void lnkJoinQueue_Click(object sender, EventArgs e)
        {
            try
            {
                GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue queues = new GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue();
                queues.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dataView = queues.GetQueues().DefaultView;
                // The arguments fill the placeholders as {0}=1, {1}=location, {2}=1, {3}=2, {4}=0.
                // For location 7 this yields "queueStatus = 1 AND ((locationID = 7 AND queueType =
                // 0) OR queueType = 1 OR queueType = 2)". Type 0 queues must belong to this
                // location, while types 1 and 2 are offered from any location.
                dataView.RowFilter = string.Format("queueStatus = {0} AND ((locationID = {1} AND queueType = {4}) OR queueType = {2} OR queueType = {3}) ", 1, sessionUser.LocationID, 1, 2, 0);
                // Sorting by type first groups the entries as Customer, then Work, then Global,
                // matching the labels in the switch below.
                dataView.Sort = "queueType, queueName";

                joinQueueList.ClearSelection();
                joinQueueList.Items.Clear();

                foreach (DataRowView dr in dataView)
                {
                    string queueType = "";
                    // Queue type numbers map to display prefixes here. Any other value leaves the
                    // prefix empty, so the item text starts with ": ".
                    switch (Common.GetDataRowForType<int>(dr, "queueType"))
                    {
                        case 0:
                            queueType = "Customer";
                            break;
                        case 1:
                            queueType = "Work";
                            break;
                        case 2:
                            queueType = "Global";
                            break;
                    }

                    // Item text is "Type: Name" with the queue ID as value. joinQueue_Click later
                    // splits this text on ':' to get the queue name back.
                    joinQueueList.Items.Add(new ListItem(string.Format("{0}: {1}", queueType,
                        Common.GetDataRowString(dr, "queueName")),
                        Common.GetDataRowString(dr, "queueID")));
                }

                // Placeholder at index 0 with an empty value, inserted after the loop so it stays
                // first.
                joinQueueList.Items.Insert(0, new ListItem("---", ""));

                UpdatePanelJoinQueue.Update();
                OpenModal("join-queue");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Adds the selected queue to the user's queues unless the user already belongs to it, then
        /// shows a dialog that reloads Lobby.aspx so the page picks up the new membership.
        /// </summary>
        protected void joinQueue_Click(object sender, EventArgs e)
        {
            try
            {
                GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue queues = new GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue();
                queues.PrimaryConnect = dbConnector.GetConnectionString();
                // Loads every queue the user already belongs to, so a duplicate join can be caught
                // before writing.
                DataView dataView = queues.GetAllUserQueues(sessionUser.UserDS.UserID).DefaultView;

                bool HasAccess = false;
                int queueID = Convert.ToInt32(joinQueueList.SelectedItem.Value);

                // Scans the whole view without stopping early. Finding one matching queueID is
                // enough to mark the queue as already joined.
                foreach (DataRowView dr in dataView)
                {
                    if (Common.GetDataRowForType<int>(dr, "queueID") == queueID){
                        HasAccess = true;
                    }
                }

                // Text has the form "Type: Name", so element 1 is the queue name with a leading
                // space. A queue name that itself contains ':' would be cut at that point.
                string[] queueInfo = joinQueueList.SelectedItem.Text.Split(':');

                if (!HasAccess)
                {
                    // Only reached when no existing membership matched, so each user and queue
                    // pair is written once through this path.
                    queues.WriteUserQueue(sessionUser.UserDS.UserID, queueID);
                    ShowDialogBox("Join Successful", string.Format("You are now joined to the {0} queue.  This page will reload.", queueInfo[1]), "Lobby.aspx");
                }
                else
                {
                    ShowDialogBox("Error", string.Format("You already have access to {0}.", queueInfo[1]));
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void cancelJoin_Click(object sender, EventArgs e)
        {
            CloseModal("join-queue");
        }
        #endregion

        #region Queue Details / Leave Queue
        /// <summary>
        /// Removes the user's membership in one queue and shows a dialog that reloads Lobby.aspx.
        /// Errors are rethrown with the type and method name prefixed, for the calling handler to
        /// report.
        /// </summary>
        private void LeaveQueue(int queueID, string queueName)
        {
            try
            {
                GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue queues = new GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue();
                queues.PrimaryConnect = dbConnector.GetConnectionString();
                queues.DeleteUserQueues(sessionUser.UserDS.UserID, queueID);
                // systemData.PersonDescriptor is lowercased and given an "s" to form the plural in
                // the message.
                ShowDialogBox("Leave Queue",
                                string.Format("You have left the {0} queue.  You will no longer receive notifications or see pending {1}s for this queue.  This page will reload.",
                                    queueName, systemData.PersonDescriptor.ToLower()), "Lobby.aspx");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// For each data row, when users may join queues themselves, attaches a browser confirm
        /// prompt to the leave link in the third cell. Returning false from the prompt cancels the
        /// postback.
        /// </summary>
        protected void lstQueues_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    if (systemData.UsersJoinQueue)
                    {
                        ((LinkButton)e.Row.Cells[2].Controls[0]).Attributes.Add("onclick", string.Format("return confirm('Are you sure you want to leave this queue?  You will no longer receive notifications or see pending {0}.');", systemData.PersonDescriptor.ToLower()));
                        // The queue named "All" cannot be left, so its leave cell is hidden. The
                        // confirm script is still added before the check, but a hidden cell is not
                        // rendered.
                        if (GetGridDataValue(e, "queueName").Equals("All"))
                        {
                            e.Row.Cells[2].Visible = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Both paging handlers reload appointments for the new page at the current local time.
        /// They differ only in the boolean passed to LoadAppointments, true here and false in
        /// lstAppt_PageIndexChanging.
        /// </summary>
        protected void lstAppointments_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadAppointments(e.NewPageIndex, GetLocalDateTime(), true);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstAppt_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadAppointments(e.NewPageIndex, GetLocalDateTime(), false);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Same row handling as lstQueues_RowDataBound, applied to the call queue grid: a confirm
        /// prompt on the third cell's link and a hidden leave cell for the "All" queue.
        /// </summary>
        protected void lstCallQueues_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    if (systemData.UsersJoinQueue)
                    {
						((LinkButton)e.Row.Cells[2].Controls[0]).Attributes.Add("onclick", string.Format("return confirm('Are you sure you want to leave this queue?  You will no longer receive notifications or see pending {0}.');", systemData.PersonDescriptor.ToLower()));
                        if (GetGridDataValue(e, "queueName").Equals("All"))
                        {
                            e.Row.Cells[2].Visible = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion

        #region Shared Functions

        #region Work Request Functions
        /// <summary>
        /// Reads the field requirement list stored as JSON in the ExtDesc of the QueuePartySummary
        /// lookup item. Returns null, not an empty list, when ExtDesc is null or empty, so callers
        /// must check for null.
        /// </summary>
        private List<FieldRequirement> GetRequiredFormFields()
        {
            try
            {
                List<FieldRequirement> fromFields = null;

                GalsaRel.LobbyCentral.AppServer.Remoting.LookupTable lutAppServer = new GalsaRel.LobbyCentral.AppServer.Remoting.LookupTable();
                lutAppServer.PrimaryConnect = dbConnector.GetConnectionString();
                LCStruct.LookupTableModel lut = lutAppServer.GetItem(LUTTableID.QueuePartySummary, "");

                if (!string.IsNullOrEmpty(lut.ExtDesc))
                {
                    var serializer = new JavaScriptSerializer();
                    // JavaScriptSerializer maps the JSON array onto FieldRequirement objects by
                    // property name. Malformed JSON throws and is rewrapped by the catch below.
                    fromFields = serializer.Deserialize<List<FieldRequirement>>(lut.ExtDesc);
                }

                return fromFields;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// Puts the request form into edit mode for a call request and fills it from activeRequest,
        /// which GetSelectedCallRequest is expected to load.
        /// </summary>
        private void EditCallRequest(int requestID)
        {
            try
            {
                // The hidden field tells the client-side form it is in edit mode, and ViewState
                // keeps the "call" mode across postbacks. Both are set before the lookup, so they
                // remain set even when the lookup fails.
                requestFormStatus.Value = "edit";

                this.ViewState["requestMode"] = "call";

                // A false result means the request is gone or held by someone else. The call queue
                // list and the current queue's requests are then reloaded so the user does not
                // pick the stale entry again.
                if (!GetSelectedCallRequest(requestID, false, true))
                {
                    ShowDialogBox("Error", "Could not take the edit this request because it was either removed or taken by another user.");

                    //reload menus
                    LoadCallQueues();
                    // currentWorkQueueID comes from ViewState. Convert.ToInt32 turns a missing
                    // value into 0.
                    LoadCallQueueRequests(Convert.ToInt32(ViewState["currentWorkQueueID"]), lstCallRequests.PageIndex);
                }
                else
                {
                    // In edit mode the cancelEdit button replaces the normal cancel button.
                    cancelEdit.Visible = true;
                    cmdCancel.Visible = false;

                    //allow deleting of tickets for admin, checkin staff, and super user
                    if (sessionUser.UserDS.UserLevel == UserLevelType.Admin ||
                        sessionUser.UserDS.UserLevel == UserLevelType.CheckInStaff ||
                        sessionUser.UserDS.UserLevel == UserLevelType.SuperUser || 
                        Convert.ToInt32(activeRequest.RequestDS.CreatedBy) == sessionUser.UserDS.UserID) 
                    {
                        // Deleting is allowed for Admin, CheckInStaff and SuperUser levels, and
                        // for the user whose ID matches the request's CreatedBy.
                        lnkDeleteTicket.Visible = true;
                    }
                    else
                    {
                        lnkDeleteTicket.Visible = false;
                    }


                    // Shows the customer panel with the name fields filled and hides the customer
                    // search, since editing keeps the existing customer.
                    customerPanel.Visible = true;
                    CustSearchPanel.Visible = false;
                    firstName.Text = activeRequest.CustomerDS.FirstName;
                    middleName.Text = activeRequest.CustomerDS.MiddleName;
                    lastName.Text = activeRequest.CustomerDS.LastName;
                    lblCustomer.Visible = true;

                    // The order matters: the queue list is filled with the request's queue
                    // selected, then that queue's services are loaded, and only then can the saved
                    // service be selected and ServiceSelected run on it.
                    LoadQueues(sessionUser.LocationID, 1, lstQueue, activeRequest.RequestDS.QueueID);
                    LoadServices(activeRequest.RequestDS.QueueID, lstService);
                    SetDropDownListSelection(activeRequest.RequestDS.ServiceID.ToString(), lstService);
                    otherService.Text = activeRequest.RequestDS.ServiceDescOvrd;
                    ServiceSelected();

                    // Passing QueueType.Work sends LoadAssignToList down its location-users
                    // branch. Because the list is requestedUser, its first entry becomes "First
                    // Available" with value 0.
                    LoadAssignToList(activeRequest.RequestDS.LocationID, activeRequest.RequestDS.QueueID, true, requestedUser, QueueType.Work, true);

                    // The referred-by selection is only restored when noReferred is false.
                    if (!noReferred)
                    {
                        SetDropDownListSelection(activeRequest.RequestDS.ReferredBy.ToString(), referredBy);
                    }

                    SetDropDownListSelection(activeRequest.RequestDS.RequestedUserID.ToString(), requestedUser);
                    // Loads the custom fields for this request ID into tblCustomFields so their
                    // saved values appear in the form.
                    LoadCustomRequestFields(true, false, tblCustomFields, activeRequest.RequestDS.RequestID, true);

                    requestedUser.Visible = true;
                    lblRequestedUser.Visible = true;

                    lblSpecialNeeds.Visible = false;
                    lstSpecialNeeds.Visible = false;

                    assignToMe.Visible = false;
                    assignToMe.Visible = false;

                    notes.Text = activeRequest.RequestDS.Note;

                    // PanelNewRec must be updated for the filled fields to reach the browser on a
                    // partial postback. isEdit in ViewState marks the form as editing for later
                    // postbacks.
                    PanelNewRec.Update();
                    this.ViewState["isEdit"] = true;
                    RunJQueryScript("openRequest", "'Edit Request'", false);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        #region Call Center Requests
        /// <summary>
        /// Takes a call request for work. On success it records "call" mode, loads the request
        /// details and runs the client script that shows the work request view. On failure it
        /// behaves as EditCallRequest does, reloading the call queues.
        /// </summary>
        private void OpenCallRequest(int requestID)
        {
            try
            {
                // The last argument is false here and true in EditCallRequest. That is the only
                // difference in how the two methods fetch the request.
                if (!GetSelectedCallRequest(requestID, false, false))
                {
                    ShowDialogBox("Error", "Could not take the selected request because it was either removed or taken by another user.");

                    //reload menus
                    LoadCallQueues();
                    LoadCallQueueRequests(Convert.ToInt32(ViewState["currentWorkQueueID"]), lstCallRequests.PageIndex);
                }
                else
                {
                    this.ViewState["requestMode"] = "call";
                    LoadActiveRequestDetails();
                    RunJQueryScript("showWorkRequest");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion
        #endregion

        #region General Events
        // general events
        protected void naMiddlename_CheckedChanged(object sender, EventArgs e)
        {
            // Each of these handlers turns the matching required-field validator off when its "not
            // applicable" box is checked and back on when it is cleared. It then updates
            // UpdatePanelProps so the change reaches the browser.
            if (naMiddlename.Checked == true)
            {
                requireMiddleName.Enabled = false;
            }
            else
            {
                requireMiddleName.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the internal customer ID validator.
        /// </summary>
        protected void naInternalCustomer_CheckedChanged(object sender, EventArgs e)
        {
            if (naInternalCustomer.Checked == true)
            {
                requireInternalCustIDNew.Enabled = false;
            }
            else
            {
                requireInternalCustIDNew.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the date of birth validator.
        /// </summary>
        protected void naDOB_CheckedChanged(object sender, EventArgs e)
        {
            if (naDOB.Checked == true)
            {
                requireDOB.Enabled = false;
            }
            else
            {
                requireDOB.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the SSN validator.
        /// </summary>
        protected void naSSN_CheckedChanged(object sender, EventArgs e)
        {
            if (naSSN.Checked == true)
            {
                requireSSN.Enabled = false;
            }
            else
            {
                requireSSN.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the address validator.
        /// </summary>
        protected void naAddress_CheckedChanged(object sender, EventArgs e)
        {
            if (naAddress.Checked == true)
            {
                requireAddress.Enabled = false;
            }
            else
            {
                requireAddress.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the city validator.
        /// </summary>
        protected void naCity_CheckedChanged(object sender, EventArgs e)
        {
            if (naCity.Checked == true)
            {
                requireCity.Enabled = false;
            }
            else
            {
                requireCity.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the state validator.
        /// </summary>
        protected void naState_CheckedChanged(object sender, EventArgs e)
        {
            if (naState.Checked == true)
            {
                requireState.Enabled = false;
            }
            else
            {
                requireState.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the zip validator.
        /// </summary>
        protected void naZip_CheckedChanged(object sender, EventArgs e)
        {
            if (naZip.Checked == true)
            {
                requireZip.Enabled = false;
            }
            else
            {
                requireZip.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the phone validator.
        /// </summary>
        protected void naPhone_CheckedChanged(object sender, EventArgs e)
        {
            if (naPhone.Checked == true)
            {
                requirePhone.Enabled = false;
            }
            else
            {
                requirePhone.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the mobile validator.
        /// </summary>
        protected void naMobile_CheckedChanged(object sender, EventArgs e)
        {
            if (naMobile.Checked == true)
            {
                requireMobile.Enabled = false;
            }
            else
            {
                requireMobile.Enabled = true;
            }
            UpdatePanelProps.Update();
        }

        /// <summary>
        /// Same pattern as above, for the email validator.
        /// </summary>
        protected void naEmail_CheckedChanged(object sender, EventArgs e)
        {
            if (naEmail.Checked == true)
            {
                requireEmail.Enabled = false;
            }
            else
            {
                requireEmail.Enabled = true;
            }
            UpdatePanelProps.Update();
        }
        #endregion

        #region Admin Functions
        /// <summary>
        /// Starts a check-in with the same arguments doWedgeCapture_Click uses after it parses a
        /// swipe. NewCheckIn reads the card values already held in the cardPAN, cardFName and
        /// cardLName fields.
        /// </summary>
        protected void CardSwipe_Click(object sender, EventArgs e)
        {
            try
            {
                NewCheckIn(true, false);

            }
            catch(Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Sends a QMonitor announcement for the request in ViewState. With no active request
        /// stored, the click does nothing and shows no message.
        /// </summary>
        protected void Announcment_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ViewState["activeRequest"] != null)
                {
                    // Restores activeRequest from ViewState, because fields set on an earlier
                    // request are not kept between postbacks.
                    activeRequest = (ActiveRequest)this.ViewState["activeRequest"];
                    SendQMonitorAnnouncement(activeRequest.RequestDS.QueueID, activeRequest.CustomerDS.FirstName, activeRequest.CustomerDS.LastName, activeRequest.RequestDS.RequestID, false, activeRequest.RequestDS.TicketNumber.ToString());
                    ShowDialogBox("Success", "Notification sent to QMonitor");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Sends a "take" alert naming the customer and the current staff member. The counter name
        /// is included only when the session user has a counter ID above 0. A user with counter 0
        /// sends an empty counter name instead.
        /// </summary>
        private void SendQMonitorAnnouncement(int queueID, string firstName, string lastName, int requestID, bool isGlobal, string ticketNumber)
        {
            try
            {
                if (sessionUser.CounterID > 0)
                {
                    SendAlert(queueID, sessionUser.LocationID, string.Format("{0} {1}", firstName, lastName), string.Format("{0} {1}", sessionUser.UserDS.FirstName, sessionUser.UserDS.LastName), sessionUser.CounterName, requestID, false, isGlobal, ticketNumber, false, "take");
                }
                else
                {
                    SendAlert(queueID, sessionUser.LocationID, string.Format("{0} {1}", firstName, lastName), string.Format("{0} {1}", sessionUser.UserDS.FirstName, sessionUser.UserDS.LastName), "", requestID, false, isGlobal, ticketNumber.ToString(), false, "take");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }


        #endregion

        /// <summary>
        /// Builds the list of agents a request can be transferred to and opens the agent-transfer
        /// modal. The request comes from ViewState, so one must have been stored earlier.
        /// </summary>
        protected void ShouldStartTransferToNewUser()
        {
            try
            {
                activeRequest = (ActiveRequest)this.ViewState["activeRequest"];

                PortalAppServer.RUser userServer = new PortalAppServer.RUser();
                userServer.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dataView = null;
                // By default only users tied to the request's queue at the session location are
                // listed. With ShowAllUsersAtLocation set, users come from the location on the
                // user's own record, which may differ from sessionUser.LocationID.
                if (!systemData.ShowAllUsersAtLocation)
                {
                    dataView = userServer.GetUserStatusByQueue(activeRequest.RequestDS.QueueID, sessionUser.LocationID).DefaultView;
                }
                else
                {
                    dataView = userServer.GetUserStatuses(sessionUser.UserDS.LocationID).DefaultView;
                }

                lstTransferAgent.Items.Clear();
                lstTransferAgent.Items.Add(new ListItem("--- select agent ---", ""));

                dataView.Sort = "firstName, lastName";
                foreach (DataRowView dr in dataView)
                {
                    // The statusID text is converted to LoginStatus, and only Available users are
                    // added. An agent who goes on break between loading and submitting still
                    // appears until the list is rebuilt.
                    LoginStatus userStatus = Common.GetEnumeratedTypeValue<LoginStatus>(Common.GetDataRowString(dr, "statusID"));
                    if (userStatus == LoginStatus.Available)
                    {
                        lstTransferAgent.Items.Add(new ListItem(String.Format("{0} {1}",
                            Common.GetDataRowString(dr, "firstName"),
                            Common.GetDataRowString(dr, "lastName")),
                            Common.GetDataRowString(dr, "userID")));
                    }
                }

                UpdatePanelAgent.Update();
                OpenModal("agent-transfer");
            }
            catch (Exception ex)
            {
                // Unlike the other helpers, this rethrow also adds the stack trace to the message.
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Transfers the active request to the chosen agent. It closes the current ticket, resets
        /// the service record, writes a called-back ticket for the new agent, alerts the queue,
        /// then frees the current user and refreshes the queues. UnblockUI runs in finally, whether
        /// the steps succeed or fail.
        /// </summary>
        protected void transferToAgent_Click(object sender, EventArgs e)
        {
            try
            {
                activeRequest = (ActiveRequest)this.ViewState["activeRequest"];


                PortalAppServer.RServiceRequest serviceObj = new PortalAppServer.RServiceRequest();
                serviceObj.PrimaryConnect = dbConnector.GetConnectionString();

                PortalAppServer.RRequestTicket requestTicket = new PortalAppServer.RRequestTicket();
                requestTicket.PrimaryConnect = dbConnector.GetConnectionString();

                DateTime dtNow = GetLocalDateTime();
                // Cuts the time to whole minutes, for example 14:37:52.481 becomes 14:37:00.000.
                // The same value is used for the closed ticket's TimeOut and the new ticket's
                // TimeSeen, so the two match.
                DateTime dtDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, 0, 0);
                // The selected value is the agent's userID. The "--- select agent ---" entry has
                // an empty value, which Convert.ToInt32 cannot parse.
                int newUserID = Convert.ToInt32(lstTransferAgent.SelectedItem.Value);

                //close call ticket
                activeRequest.RequestTicketDS.TimeOut = dtDate;
                // The transfer note is added after the user's comment text, naming the target
                // agent and the current user.
                activeRequest.RequestTicketDS.Comments = string.Format("{0} -- Transferred to {1} by {2} {3}", comments.Text, lstTransferAgent.SelectedItem.Text, sessionUser.UserDS.FirstName, sessionUser.UserDS.LastName);
                activeRequest.RequestTicketDS.TicketAction = TicketActionType.Transfer;
                // Saves the current user's ticket as a Transfer with its TimeOut set. This ticket
                // must be written before the new agent's ticket.
                requestTicket.WriteRequestTicket(activeRequest.RequestTicketDS);

                //requeue to yourself (but not showing up in the work queue)
                activeRequest.ServiceTicketDS.TimeStart = new DateTime(1900, 1, 1, 0, 0, 0);
                // Setting TimeStart to the fixed early date and saving the service record is what
                // the code comment above calls requeuing to yourself without showing in the work
                // queue.
                serviceObj.WriteRequestService(activeRequest.ServiceTicketDS);

                //write ticket for the new user
                LCStruct.RequestTicketDS requestTicketDS = new LCStruct.RequestTicketDS();
                requestTicketDS.QueueID = activeRequest.RequestDS.QueueID;
                requestTicketDS.RequestID = activeRequest.RequestDS.RequestID;
                requestTicketDS.TicketAction = TicketActionType.CalledBack;
                requestTicketDS.TimeSeen = dtDate;
                requestTicketDS.TimeOut = new DateTime(1900, 1, 1);
                requestTicketDS.UserID = newUserID;
                requestTicketDS.Comments = "";
                requestTicket.WriteRequestTicket(requestTicketDS);


                bool isWorkQueue = false;
                GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue queuesAppServer = new GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue();
                queuesAppServer.PrimaryConnect = dbConnector.GetConnectionString();
                LCStruct.LMQueueDS queue = queuesAppServer.GetQueue(activeRequest.RequestDS.QueueID);
                // Only a Work queue sets isWorkQueue. Customer and Global queues both pass false
                // to SendAlert.
                if (queue.QueueType == QueueType.Work)
                {
                    isWorkQueue = true;
                }

                //send alert to users in queue
                SendAlert(activeRequest.RequestDS.QueueID, activeRequest.IsGlobalQueue, isWorkQueue, "transfer");

                CloseModal("agent-transfer");
                // Closes the modal and quits the work record before setting the user back to
                // Available. The refresh then shows the queues without this request.
                QuitWorkRecord(activeRequest.RequestDS.QueueID, true, activeRequest.IsGlobalQueue, false);

                ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.Available);
                RefreshQueues();
                // The message uses the selected agent's display text, which is still set after the
                // modal closes because the list is not cleared.
                ShowActionMessage(string.Format("Request ID {0} has been transferred to {1}", activeRequest.RequestDS.RequestID, lstTransferAgent.SelectedItem.Text));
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

        protected void cancelAgentTransfer_Click(object sender, EventArgs e)
        {
            try
            {
                CloseModal("agent-transfer");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }


        #region Wedge Capture Functions
        /// <summary>
        /// Parses the text a keyboard-wedge card reader typed into wedgeInput, stores the card
        /// number and name in hidden fields, and runs the normal card check-in.
        /// </summary>
        protected void doWedgeCapture_Click(object sender, EventArgs e)
        {
            try
            {
                string userInput = wedgeInput.Text.Trim();

                if (!String.IsNullOrEmpty(userInput))
                {
                    bool hasCarrot = false;
                    bool hasEqual = false;

                    // A '^' means the swipe includes name data. Otherwise a '=' means only the
                    // card number can be taken. A caret takes priority when both are present.
                    hasCarrot = userInput.Contains("^");
                    hasEqual = userInput.Contains("=");

                    string cardpan = "";
                    string cardlname = "";
                    string cardfname = "";

                    //we can get the name
                    if (hasCarrot)
                    {
                        // this splits the 1st section at the carrot for the pan
                        // and splits 2nd section for the name
                        string[] components = userInput.Split('^');
                        // The part after the first '^' holds the name as LAST/FIRST. For
                        // "%B1234^LAST/FIRST^99", components[0] is "%B1234" and name is ["LAST",
                        // "FIRST"]. A second part without '/' makes name[1] throw, which reaches
                        // ThrowException.
                        string[] name = components[1].Split('/');

                        //second component has the name; name needs cleaning up
                        cardfname = name[1].Trim();
                        cardlname = name[0].Trim();

                        // Keeps only digits, so "%B1234" becomes "1234".
                        cardpan = Regex.Replace(components[0], "[^0-9]", string.Empty);
                    }
                    //we only get the PAN
                    else if (hasEqual)
                    {
                        //this splits the first section at the equal sign for the PAN
                        string[] components = userInput.Split('=');
                        // For input ";1234=99", components[0] is ";1234" and the digits-only
                        // result is "1234". Name fields stay empty.
                        cardpan = Regex.Replace(components[0], "[^0-9]", string.Empty);    //wipe out non numeric characters
                        cardfname = "";
                        cardlname = "";
                    }

                    // When the text has neither '^' nor '=', all three values stay empty, yet
                    // NewCheckIn still runs with them.
                    cardPAN.Value = cardpan;
                    cardFName.Value = cardfname.Trim();
                    cardLName.Value = cardlname.Trim();

                    //now do a regular card check
                    NewCheckIn(true, false);

                    // Clears the input after the check-in so the next swipe does not add to the
                    // old text.
                    wedgeInput.Text = "";
                    UpdatePanelWedge.Update();
                }
                else
                {
                    ShowDialogBox("Card Not Read", "No data was available.  Be sure the cursor is in the text box and then swipe your card again.");
                }

            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Clears the hidden card fields and the wedge input before closing the modal, so no card
        /// data from a cancelled swipe is used by a later check-in.
        /// </summary>
        protected void cancelWedge_Click(object sender, EventArgs e)
        {
            try
            {
                cardPAN.Value = "";
                cardFName.Value = "";
                cardLName.Value = "";
                wedgeInput.Text = "";
                UpdatePanelWedge.Update();

                CloseModal("wedge-capture");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        #endregion

        /// <summary>
        /// Fills the given drop-down with active users (status=1) at the location, sorted by first
        /// then last name. "None" with value "0" is inserted at index 0 and selected.
        /// </summary>
        private void LoadEmployees(int locationID, DropDownList dropDownList)
        {
            try
            {
                GalsaRel.LobbyCentral.AppServer.Remoting.RUser usersAppServer = new GalsaRel.LobbyCentral.AppServer.Remoting.RUser();
                usersAppServer.PrimaryConnect = dbConnector.GetConnectionString();

                dropDownList.Items.Clear();

                DataView dataSource = null;

                dataSource = usersAppServer.GetUsers(locationID).DefaultView;
                dataSource.RowFilter = "status=1";
                
                dataSource.Sort = "firstName, lastName";

                foreach (DataRowView dr in dataSource)
                {
                    ListItem listItem = new ListItem(string.Format("{0} {1}",
                                        Common.GetDataRowString(dr, "firstName"),
                                        Common.GetDataRowString(dr, "lastName")),
                                        Common.GetDataRowString(dr, "userID"));
                    dropDownList.Items.Add(listItem);
                }

                dropDownList.Items.Insert(0, new ListItem("None", "0"));
                dropDownList.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Fills an assign-to drop-down with users who fit the queue's type and adds a placeholder
        /// chosen by the list's ID. When queueID is 0 or less, no users are loaded and the list
        /// holds only the placeholder.
        /// </summary>
        private void LoadAssignToList(int locationID, int queueID, bool showAllUsers, DropDownList list, QueueType queueType, bool hideStatus)
        {
            try
            {
                list.ClearSelection();
                list.Items.Clear();

                if (queueID > 0)
                {
                    GalsaRel.LobbyCentral.AppServer.Remoting.RUser userObj = new GalsaRel.LobbyCentral.AppServer.Remoting.RUser();
                    userObj.PrimaryConnect = dbConnector.GetConnectionString();

                    DataView users = null;

                    // Customer queues list users with their login status, either the queue's own
                    // users or, with showAllUsers, all users at the location. Users with
                    // loginStatus 8 or 5 are always filtered out.
                    if (queueType == QueueType.Customer)
                    {
						string rowFilter = "loginStatus <> 8 AND loginStatus <> 5";
                        //get all users for this location
                        if (!showAllUsers)
                        {
                            users = userObj.GetQueueUserWithLoginStatus(queueID).DefaultView;
                        }
                        else
                        {
                            // This call returns a DataView directly, while the other branches take
                            // DefaultView from a table.
                            users = userObj.GetLocationUsersWithLoginStatus(locationID);
                        }

                        if (systemData.HideLoggedOutUsers)
                        {
                            // With HideLoggedOutUsers set, status 0 is excluded too, giving
                            // "loginStatus <> 8 AND loginStatus <> 5 AND loginStatus <> 0".
                            rowFilter += " AND loginStatus <> 0";
                        }
                        users.RowFilter = rowFilter;														   

                    }
                    else if (queueType == QueueType.Global)
                    {
                        // Global queues list all active users from every location, with no
                        // location or row filter.
                        users = userObj.GetUsers(UserStatusType.Active).DefaultView;

                    }
                    else
                    {
                        // Any other queue type, including Work, lists users at the location whose
                        // status column is 1.
                        users = userObj.GetUsers(locationID).DefaultView;
                        users.RowFilter = "status=1";
                    }

                    users.Sort = "firstName, lastName";

                    foreach (DataRowView dr in users)
                    {
                        string loginStatus = "";
                        string userName = "";

                        // A status suffix is added only for Customer queues when hideStatus is
                        // false. Away, Break, Lunch and Meeting show "(Not Available)", LoggedOut
                        // shows "(Logged Out)", and any other status leaves the suffix empty, so
                        // the name ends in a trailing space.
                        if (!hideStatus && queueType == QueueType.Customer)
                        {
                            LoginStatus ls = Common.GetEnumeratedTypeValue<LoginStatus>(Common.GetDataRowString(dr, "loginStatus"));
                            switch (ls)
                            {
                                case GalsaRel.LobbyCentral.LoginStatus.Away:
                                case GalsaRel.LobbyCentral.LoginStatus.Break:
                                case GalsaRel.LobbyCentral.LoginStatus.Lunch:
                                case GalsaRel.LobbyCentral.LoginStatus.Meeting:
                                    loginStatus = "(Not Available)";
                                    break;
                                case GalsaRel.LobbyCentral.LoginStatus.LoggedOut:
                                    loginStatus = "(Logged Out)";
                                    break;
                            }

                            userName = string.Format("{0} {1} {2}",
                                                Common.GetDataRowString(dr, "firstName"),
                                                Common.GetDataRowString(dr, "lastName"),
                                                loginStatus);
                        }
                        else
                        {
                            userName = string.Format("{0} {1}", Common.GetDataRowString(dr, "firstName"),
                                                                Common.GetDataRowString(dr, "lastName"));
                        }

                        ListItem listItem = new ListItem(userName, Common.GetDataRowString(dr, "userID"));

                        list.Items.Add(listItem);
                    }
                }

                // The placeholder depends on the control's ID: requestedUser gets "First
                // Available" with value "0", InServiceUser gets "---" with an empty value, and any
                // other list gets "None" with value "0".
                if (list.ID.Equals("requestedUser"))
                {
                    list.Items.Insert(0, new ListItem("First Available", "0"));
                }
                else if (list.ID.Equals("InServiceUser"))
                {
                    list.Items.Insert(0, new ListItem("---", ""));
                }
                else
                {
                    list.Items.Insert(0, new ListItem("None", "0"));
                }

                // Resetting to index 0 selects the placeholder. Callers such as EditCallRequest
                // restore a saved user afterwards with SetDropDownListSelection.
                list.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
