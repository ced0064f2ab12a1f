/*
 * Members of the Lobby page: first-load screen set-up, queue and service lists, the serving flow
 * and two grids' event handlers. Data comes from the R* remoting classes, and each is given the
 * session's connection string from dbConnector before use. State that must survive postbacks is
 * kept in ViewState; the fields currentQueueID and activeRequest are read from it or written back
 * to it. The private helpers wrap errors with the type and method name. The RowCommand handlers
 * pass errors to ThrowException and call UnblockUI in a finally block.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;

using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
    /// <summary>
    /// The Lobby members that its handlers call and that no other part of the page holds.
    /// </summary>
    public partial class Lobby : PageBase_LoggedIn
    {
        #region Screen set-up
        /// <summary>
        /// First-load set-up. Fills the header labels and lookup lists, sets the status dropdown,
        /// then loads queues and requests as the user's access allows, and finally loads
        /// appointments.
        /// </summary>
        private void InitScreen()
        {
            try
            {
                // Label.Text is rendered without encoding, so names from the database are
                // HTML-encoded first.
                locationName.Text = HttpUtility.HtmlEncode(sessionUser.LocationDS.LocationName);
                // Shows local time in a 12-hour format, for example 2:05 PM.
                clock.Text = GetLocalDateTime().ToString("h:mm tt");
                // The person descriptor is shown lower-case in one label and unchanged in the
                // other labels.
                dupPersonDesc1.Text = systemData.PersonDescriptor.ToLower();
                dupPersonDesc2.Text = systemData.PersonDescriptor;
                customerDataTab.Text = systemData.PersonDescriptor;
                JoinQueuePanel.Visible = systemData.UsersJoinQueue;

                LoadCustomRequestFieldViews();
                LoadMobileCarriers();
                LoadEmployees(sessionUser.LocationID, referredBy);
                // When noReferred is set, all five referral controls are hidden together.
                if (noReferred)
                {
                    lblReferral.Visible = false;
                    referredBy.Visible = false;
                    referredByMe.Visible = false;
                    lblReferredByTitle.Visible = false;
                    lblReferredBy.Visible = false;
                }

                //show the user's current status
                string customStatus = "";
                // Maps the stored status onto the dropdown by position: Lunch is index 1, Break is
                // index 2 and any other status is index 0. The dropdown items must stay in that
                // order.
                LoginStatus loginStatus = GetUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, out customStatus);
                switch (loginStatus)
                {
                    case LoginStatus.Lunch:
                        status.SelectedIndex = 1;
                        break;
                    case LoginStatus.Break:
                        status.SelectedIndex = 2;
                        break;
                    default:
                        status.SelectedIndex = 0;
                        break;
                }
                statusMsg.Text = customStatus;

                // Starts on the "All" pseudo-queue (-1). It is saved in ViewState together with
                // its display name so later postbacks know the selected queue.
                if (sessionUser.HasQueueAccess)
                {
                    //start with the requests of all of the user's queues
                    currentQueueID = -1;
                    ViewState["currentQueueID"] = currentQueueID;
                    ViewState["queueName"] = "All";

                    // Queue list first, then page 0 of each request list.
                    LoadUserQueues(currentQueueID);
                    LoadServiceRequests(currentQueueID, 0);
                    LoadInServiceRequests(0);
                    LoadServiceRequestsForWorkScreen(0);
                }

                if (sessionUser.HasCallQueueAccess)
                {
                    LoadCallQueues();
                }

                // Appointments load whatever the user's queue access.
                RefreshAppointmentList();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        private void UpdateCounterName()
        {
            try
            {
                if (!string.IsNullOrEmpty(sessionUser.CounterName))
                {
                    // The counter name is HTML-encoded. An empty or null name shows "Default
                    // Assignment".
                    counterName.Text = HttpUtility.HtmlEncode(sessionUser.CounterName);
                }
                else
                {
                    counterName.Text = "Default Assignment";
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Re-opens the request this user was serving when the page was left without closing it.
        /// </summary>
        private void FindOrphanRecord()
        {
            try
            {
                // Looks back seven days for requests at this location that are still marked
                // Serving, keeps only this user's, and sorts them newest timeSeen first. Only the
                // newest is reopened, and older ones are left as they are.
                RServiceRequest rs = new RServiceRequest();
                rs.PrimaryConnect = dbConnector.GetConnectionString();

                // The window runs from seven days before local now up to local now. For example,
                // with now at Friday 10:00, it starts at the previous Friday 10:00.
                DataView dv = rs.GetActiveRequestsByLocation(sessionUser.LocationID, GetLocalDateTime().Subtract(new TimeSpan(7, 0, 0, 0)), GetLocalDateTime(), RequestStatusType.Serving);
                dv.RowFilter = string.Format("userID = {0}", sessionUser.UserDS.UserID);
                dv.Sort = "timeSeen DESC";

                if (dv.Count > 0)
                {
                    int requestID = Common.GetDataRowForType<int>(dv[0], "requestID");
                    // Details are loaded and the work view shown only when GetSelectedRequest
                    // succeeds. Otherwise nothing visible changes.
                    if (GetSelectedRequest(requestID, true, true, false))
                    {
                        LoadActiveRequestDetails();
                        RunJQueryScript("showWorkRequest");
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
        #endregion

        #region Queues and services
        /// <summary>
        /// Loads the user's lobby queues (customer queues at this location and global queues) with their waiting counts.
        /// </summary>
        /// <param name="queueID">The queue whose requests are shown (-1 = all).</param>
        private void LoadUserQueues(int queueID)
        {
            try
            {
                // The queue grid is built from this user's active queues: customer queues of the
                // current location plus global queues from any location.
                RLMQueue rlm = new RLMQueue();
                rlm.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dv = rlm.GetAllUserQueues(sessionUser.UserDS.UserID).DefaultView;
                // With LocationID 12, the filter keeps active rows where (locationID = 12 and type
                // Customer) or type Global.
                dv.RowFilter = string.Format("queueStatus = 1 AND ((locationID = {0} AND queueType = {1}) OR queueType = {2})", sessionUser.LocationID, (int)QueueType.Customer, (int)QueueType.Global);
                dv.Sort = "queueName";

                RServiceRequest rs = new RServiceRequest();
                rs.PrimaryConnect = dbConnector.GetConnectionString();

                // A separate table is built so each row can carry a live waiting count and the
                // grid can get a synthetic "All" row.
                DataTable queues = new DataTable();
                queues.Columns.Add("queueID", typeof(int));
                queues.Columns.Add("queueName", typeof(string));
                queues.Columns.Add("queueType", typeof(int));
                queues.Columns.Add("waiting", typeof(int));

                Hashtable sessionQueueArray = new Hashtable();
                int totalWaiting = 0;
                foreach (DataRowView drv in dv)
                {
                    int id = Common.GetDataRowForType<int>(drv, "queueID");
                    // One count query per queue. The counts add up to the All row's total; for
                    // example, queues with 3 and 5 waiting give All 8.
                    int waiting = rs.GetActiveQueueCount(id, GetLocalDateTime(), RequestStatusType.Waiting);
                    totalWaiting += waiting;
                    queues.Rows.Add(id, Common.GetDataRowString(drv, "queueName"), Common.GetDataRowForType<int>(drv, "queueType"), waiting);
                    // Keyed by queue ID as a string, with the server time of this load as the
                    // value. It is stored in ViewState only when at least one queue was found.
                    sessionQueueArray[id.ToString()] = DateTime.Now;
                }

                // The "All" row (ID -1, type Customer) is inserted at the top only when the user
                // has queues. With no queues, the grid binds an empty table.
                if (queues.Rows.Count > 0)
                {
                    DataRow all = queues.NewRow();
                    all["queueID"] = -1;
                    all["queueName"] = "All";
                    all["queueType"] = (int)QueueType.Customer;
                    all["waiting"] = totalWaiting;
                    queues.Rows.InsertAt(all, 0);

                    ViewState["sessionQueueArray"] = sessionQueueArray;
                }

                // The third column is shown only when users may join queues.
                lstQueues.Columns[2].Visible = systemData.UsersJoinQueue;
                lstQueues.DataSource = queues;
                lstQueues.DataBind();

                // The selection is cleared, then the row whose ID matches is selected. -1 selects
                // the All row when it exists, and an unmatched ID leaves no row selected.
                lstQueues.SelectedIndex = -1;
                for (int i = 0; i < queues.Rows.Count; i++)
                {
                    if (Convert.ToInt32(queues.Rows[i]["queueID"]) == queueID)
                    {
                        lstQueues.SelectedIndex = i;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Loads the user's work (call) queues with their open ticket counts.
        /// </summary>
        private void LoadCallQueues()
        {
            try
            {
                // Lists this user's active Work queues from every location, each with its count of
                // tickets that are Open or Working.
                RLMQueue rlm = new RLMQueue();
                rlm.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dv = rlm.GetAllUserQueues(sessionUser.UserDS.UserID).DefaultView;
                dv.RowFilter = string.Format("queueStatus = 1 AND queueType = {0}", (int)QueueType.Work);
                dv.Sort = "queueName";

                RServiceRequest rs = new RServiceRequest();
                rs.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable queues = new DataTable();
                queues.Columns.Add("queueID", typeof(int));
                queues.Columns.Add("queueName", typeof(string));
                queues.Columns.Add("waiting", typeof(int));

                foreach (DataRowView drv in dv)
                {
                    int id = Common.GetDataRowForType<int>(drv, "queueID");
                    // The range from 1900-01-01 to the server's current time covers all requests
                    // in the queue. The RowFilter then keeps only Open or Working ones, so
                    // open.Count is the shown count.
                    DataView open = rs.GetContactQueueRequests(id, new DateTime(1900, 1, 1), DateTime.Now);
                    open.RowFilter = string.Format("status={0} OR status={1}", (int)RequestStatusType.Open, (int)RequestStatusType.Working);
                    queues.Rows.Add(id, Common.GetDataRowString(drv, "queueName"), open.Count);
                }

                // The same join-queue setting controls the third column here.
                lstCallQueues.Columns[2].Visible = systemData.UsersJoinQueue;
                lstCallQueues.DataSource = queues;
                lstCallQueues.DataBind();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Loads the active queues into a list; item values are "queueID|queueType".
        /// </summary>
        /// <param name="locationID">The location whose customer queues are listed.</param>
        /// <param name="queueTypeFilter">0 = customer (and global) queues, otherwise that queue type.</param>
        /// <param name="queueList">The list to fill.</param>
        /// <param name="selectedQueueID">The queue to select, if listed.</param>
        private void LoadQueues(int locationID, int queueTypeFilter, DropDownList queueList, int selectedQueueID)
        {
            try
            {
                // The list is cleared first so repeated calls do not duplicate items.
                queueList.Items.Clear();
                RLMQueue rlmq = new RLMQueue();
                rlmq.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dv = rlmq.GetQueues().DefaultView;
                // A filter equal to QueueType.Customer gives this location's customer queues plus
                // global queues. Any other value lists active queues of that type at every
                // location.
                if (queueTypeFilter == (int)QueueType.Customer)
                {
                    dv.RowFilter = string.Format("queueStatus = 1 AND ((locationID = {0} AND queueType = {1}) OR queueType = {2})", locationID, (int)QueueType.Customer, (int)QueueType.Global);
                }
                else
                {
                    dv.RowFilter = string.Format("queueStatus = 1 AND queueType = {0}", queueTypeFilter);
                }
                dv.Sort = "queueName";

                foreach (DataRowView drv in dv)
                {
                    ListItem item = new ListItem();
                    item.Text = drv["queueName"].ToString();
                    // The value carries ID and type; for example, queue 7 of type 2 gives "7|2".
                    // Code reading the value must split on the pipe.
                    item.Value = drv["queueID"].ToString() + "|" + drv["queueType"].ToString();
                    queueList.Items.Add(item);
                }

                // With two or more queues, a "--- select ---" item with an empty value is put
                // first and selected. With exactly one queue, that queue is the only item and is
                // shown selected. With none, a message item with an empty value is added.
                if (dv.Count > 1)
                {
                    queueList.Items.Insert(0, new ListItem("--- select ---", ""));
                    queueList.SelectedIndex = 0;
                }
                else if (dv.Count == 0)
                {
                    queueList.Items.Add(new ListItem("No queues have been created", ""));
                }

                // Matching on the prefix "ID|" stops queue 1 from matching "12|…", because the
                // pipe ends the ID. A match replaces the placeholder selection, and an ID with no
                // match keeps the default.
                foreach (ListItem item in queueList.Items)
                {
                    if (item.Value.StartsWith(string.Format("{0}|", selectedQueueID)))
                    {
                        queueList.ClearSelection();
                        item.Selected = true;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Loads the active services of a queue into a list, with "Other" (-1).
        /// </summary>
        /// <param name="queueID">The queue (-1 = all services).</param>
        /// <param name="serviceList">The list to fill.</param>
        private void LoadServices(int queueID, DropDownList serviceList)
        {
            try
            {
                // Rebuilds the service list for a queue: a "--- select ---" item with an empty
                // value first, then the active services sorted by name, then "Other" (-1) unless
                // hidden by settings.
                serviceList.Items.Clear();
                RService rs = new RService();
                rs.PrimaryConnect = dbConnector.GetConnectionString();
                DataTable dt = rs.GetServicesByQueue(queueID, GeneralStatusType.Active);
                DataView dv = dt.DefaultView;
                dv.Sort = "serviceName";
                serviceList.DataSource = dv;
                serviceList.DataTextField = "serviceName";
                serviceList.DataValueField = "serviceID";
                serviceList.DataBind();
                serviceList.Items.Insert(0, new ListItem("--- select ---", ""));
                if (!systemData.HideOtherService)
                {
                    serviceList.Items.Add(new ListItem("Other", "-1"));
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
        #endregion

        #region Serving
        /// <summary>
        /// A request taken without a service (e.g. from a kiosk) gets its queue and service chosen before it is served.
        /// </summary>
        private void CheckForServiceAssignment()
        {
            try
            {
                // Reads the request back from ViewState, since fields do not survive postbacks.
                // Only a service ticket whose ServiceID is -2 opens the assignment dialog.
                activeRequest = (ActiveRequest)ViewState["activeRequest"];
                if (activeRequest != null && activeRequest.ServiceTicketDS != null && activeRequest.ServiceTicketDS.ServiceID == -2)
                {
                    // The assigning flag goes into ViewState so later postbacks of the transfer
                    // dialog can tell this mode apart. The queue list is filled and set to the
                    // request's own queue before TransferQueueServiceChange runs.
                    ViewState["assigningService"] = true;
                    LoadQueues(sessionUser.LocationID, 0, lstTransferQueue, activeRequest.RequestDS.QueueID);
                    TransferQueueServiceChange();
                    assignServicePanel.Visible = true;
                    // The cancel button is hidden in this mode.
                    cmdCancelTransfer.Visible = false;
                    // Update() sends the transfer panel's changes to the browser in a partial
                    // postback.
                    UpdatePanelTransfer.Update();
                    OpenModalWithTitle("Assign Service", "transfer-request");
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Gives the request being served the customer chosen (or none, 0) and goes on serving it.
        /// </summary>
        private void ContinueServicingProcess(int customerID)
        {
            try
            {
                // A customerID of 0 or less leaves the request unchanged. A positive ID loads that
                // customer, writes it into the stored request, and saves the request back to
                // ViewState.
                activeRequest = (ActiveRequest)ViewState["activeRequest"];
                if (customerID > 0)
                {
                    RCustomer rc = new RCustomer();
                    rc.PrimaryConnect = dbConnector.GetConnectionString();
                    activeRequest.CustomerDS = rc.GetCustomer(customerID);

                    RServiceRequest rs = new RServiceRequest();
                    rs.PrimaryConnect = dbConnector.GetConnectionString();
                    activeRequest.RequestDS.CustomerID = customerID;
                    rs.WriteRequest(activeRequest.RequestDS);
                    ViewState["activeRequest"] = activeRequest;
                }

                // The assign-customer flag and label are cleared in every case before the request
                // details are shown.
                ViewState["assignCustomer"] = null;
                lblAssignCustomer.Visible = false;

                LoadActiveRequestDetails();
                RunJQueryScript("showWorkRequest");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
        #endregion

        /// <summary>
        /// Opens a modal with the title given.
        /// </summary>
        private void OpenModalWithTitle(string title, string divName)
        {
            try
            {
                // The title goes into a single-quoted JavaScript argument, so quotes are escaped.
                // For example, Assign Service gives the arguments '#transfer-request','Assign
                // Service'.
                RunJQueryScript("setModalTitle", string.Format("'#{0}','{1}'", divName, title.Replace("'", "\\'")));
                OpenModal(divName);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        #region Grid events
        /// <summary>
        /// Handles the pending-requests grid. Paging commands are ignored, and the row's data key
        /// is used as the request ID.
        /// </summary>
        protected void lstPending_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                try
                {
                    if (!IsPaging(e))
                    {
                        int requestID = GetDataKeyValue(lstPending, e);

                        switch (e.CommandName)
                        {
                            case "cmdSelectCustomer":
                                // Another user may have taken the request already. In that case an
                                // error dialog is shown and the queues are refreshed. On success,
                                // the details load first, then CheckForServiceAssignment may open
                                // the assignment dialog.
                                if (GetSelectedRequest(requestID, false, false, false))
                                {
                                    LoadActiveRequestDetails();
                                    RunJQueryScript("showWorkRequest");
                                    CheckForServiceAssignment();
                                }
                                else
                                {
                                    ShowDialogBox("Error", "Could not take the selected request because it was either removed or taken by another user.");
                                    RefreshQueues();
                                }
                                break;
                            case "cmdEditRequest":
                                EditPendingRequest(requestID);
                                break;
                            case "viewFlag":
                                ViewFlagRecord(requestID);
                                break;
                            case "cmdRemoveRequest":
                                // The request ID is kept in ViewState so it is still known on a
                                // later postback. This handler only opens the modal.
                                ViewState["abandonID"] = requestID;
                                OpenModal("abandon-request");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The outer finally still unblocks the UI if ThrowException rethrows.
                    ThrowException(ex);
                }
            }
            finally
            {
                UnblockUI();
            }
        }

        protected void lstPending_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // The new page index is kept in a hidden field. The current queue's pending
                // requests are then reloaded at that page.
                lstPendingPageIndex.Value = e.NewPageIndex.ToString();
                LoadServiceRequests(currentQueueID, e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstQueues_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                try
                {
                    if (!IsPaging(e))
                    {
                        // CommandArgument holds the row index, which is used to read queueName
                        // from DataKeys. The grid's DataKeyNames must therefore include queueName.
                        int rowIndex = Convert.ToInt32(e.CommandArgument);
                        int queueID = GetDataKeyValue(lstQueues, e);
                        string queueName = lstQueues.DataKeys[rowIndex].Values["queueName"].ToString();

                        switch (e.CommandName)
                        {
                            // Selecting a queue saves it in the field and in ViewState. Then the
                            // queue grid is rebound with the new selection, and its pending
                            // requests are loaded from page 0.
                            case "mnuSelectQueue":
                                currentQueueID = queueID;
                                ViewState["currentQueueID"] = queueID;
                                ViewState["queueName"] = queueName;
                                LoadUserQueues(queueID);
                                LoadServiceRequests(queueID, 0);
                                break;
                            case "leaveQueue":
                                LeaveQueue(queueID, queueName);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
            }
            finally
            {
                UnblockUI();
            }
        }
        #endregion
    }
}
