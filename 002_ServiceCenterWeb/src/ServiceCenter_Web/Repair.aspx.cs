/*
 * Lists service requests for the location picked in lstLocations across six grids (waiting,
 * broken, editing, mismatched, closed without ticket, in service), lets the user delete rows one
 * at a time or a page at a time, and change a request's status in a modal form. Each loader binds
 * its grid from a fresh RServiceRequest call, writes the row count into a hidden tabNCount field
 * and refreshes UpdatePanel1, after which SetBadges runs the client-side badge script. Editing is
 * a two-postback exchange: LoadRequestDetails keeps the fetched ServiceRequestDS in
 * ViewState["requestDS"], and UpdateRequest reads it back, writes it, and for Completed or
 * Abandoned also writes a ticket and adjusts the last service record. Private helpers rethrow
 * errors prefixed with class and method name, and event handlers hand every error to
 * ThrowException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web
{
    public partial class Repair : PageBase_LoggedIn
    {
        /// <summary>
        /// Does its work only on the first GET; postbacks leave the grids as rebuilt by the event
        /// handlers. A non-empty id query value turns the request into delete-then-leave, so that
        /// path skips the grid loading entirely.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    if (!GetQueryStringValue("id").Equals(""))
                    {
                        // Locations are loaded even on the delete path because DeleteActiveRequest
                        // reloads lstEdit, and LoadEditingRequests reads
                        // lstLocations.SelectedItem, which would be null on an empty list.
                        LoadLocations();
                        DeleteActiveRequest(Convert.ToInt32(GetQueryStringValue("id")), 0);
                        // Passing false issues the redirect without aborting the thread, so the
                        // try block is not broken by a ThreadAbortException and the page lifecycle
                        // continues to the end.
                        Response.Redirect("Lobby.aspx", false);
                    }
                    else
                    {
                        // LoadLocations must run first: every loader after it, and LoadEmployees,
                        // converts lstLocations.SelectedItem.Value to the location id.
                        LoadLocations();
                        LoadRequests(0);
                        LoadBrokenRequests(0);
                        LoadEditingRequests(0);
                        LoadMismatchRequests(0);
                        LoadMissingCloseRequests(0);
                        LoadInServiceRequests(0);
                        SetBadges();
                        LoadEmployees();

                        // The order of these items is a contract: lstStatus_SelectedIndexChanged
                        // and UpdateRequest switch on SelectedIndex, not on the value, so index 1
                        // means Completed, 2 Abandoned and 3 Waiting, while index 0 is the empty
                        // placeholder.
                        lstStatus.Items.Add(new ListItem("---select---", ""));
                        lstStatus.Items.Add(new ListItem("Completed", ((int)RequestStatusType.Completed).ToString()));
                        lstStatus.Items.Add(new ListItem("Abandoned", ((int)RequestStatusType.Abandoned).ToString()));
                        lstStatus.Items.Add(new ListItem("Waiting", ((int)RequestStatusType.Waiting).ToString()));

                        // An optional tab query value is passed to the client-side setTab script
                        // so the page opens on that tab; a missing or empty value leaves the page
                        // on its default tab.
                        string tab = GetQueryStringValue("tab");
                        if (!string.IsNullOrEmpty(tab))
                            RunJQueryScript("setTab", tab);
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Fills lstLocations with active locations only (RowFilter status = 1), sorted by
        /// locationName, with locationID as each item's value, then preselects the signed-in user's
        /// location.
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                RLocation app = new RLocation();
                app.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dv = app.GetLocations().DefaultView;
                dv.Sort = "locationName";
                dv.RowFilter = "status = 1";
                foreach (DataRowView row in dv)
                {
                    lstLocations.Items.Add(new ListItem(row["locationName"].ToString(), row["locationID"].ToString()));
                }

                // If the user's location is not among the active ones, the selection is left to
                // SetDropDownListSelection; every later loader reads whatever item ends up
                // selected here.
                SetDropDownListSelection(sessionUser.LocationID, lstLocations);
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only text, formed as full type name, method name
                // and original message, for example "ServiceCenter_Web.Repair.LoadLocations:
                // <message>"; the handler that called this passes it on to ThrowException.
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Runs the client-side setBadgeCount script; callers invoke it after their loaders so it
        /// runs once the tabNCount fields have been rewritten on this response.
        /// </summary>
        private void SetBadges()
        {
            try
            {
                RunJQueryScript("setBadgeCount");

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Paging rebinds from the database with the new index instead of reusing bound data, so
        /// row counts and badges reflect any changes made since the last load.
        /// </summary>
        protected void lstResults_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadRequests(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Page commands are ignored here because paging is handled by PageIndexChanging. For the
        /// other commands, CommandArgument holds the row's index within the current page, which
        /// picks the matching DataKeys entry: key 0 is the request id and key 1 the queue id.
        /// </summary>
        protected void lstResults_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.Equals("Page"))
                {
                    int requestID = Convert.ToInt32(lstResults.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
                    int queueID = Convert.ToInt32(lstResults.DataKeys[Convert.ToInt32(e.CommandArgument)][1]);

                    // The two checks are independent ifs, but a command has one name, so at most
                    // one branch runs; any other command name does nothing.
                    if (e.CommandName.Equals("cmdDelete"))
                    {
                        DeleteActiveRequest(requestID, queueID);
                        // DeleteActiveRequest only rebinds lstEdit, so the waiting grid has to be
                        // reloaded here, on the page the user was viewing.
                        LoadRequests(lstResults.PageIndex);
                        SetBadges();
                    }
                    if (e.CommandName.Equals("cmdUpdate"))
                    {
                        LoadRequestDetails(requestID);
                        SetBadges();
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Formats each data row of the waiting grid; header, footer and pager rows are skipped.
        /// Cell positions 0 to 6 are tied to the column order in the page markup. The inner try
        /// contains a failure to one row, so that row shows placeholder text and loses its action
        /// control while the other rows still bind.
        /// </summary>
        protected void lstResults_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    try
                    {
                        // Enum.Parse accepts either a RequestStatusType name or its numeric text;
                        // any other value throws and sends the row to the fallback below. Statuses
                        // other than Waiting and InService are shown as "Unknown".
                        RequestStatusType status = (RequestStatusType)Enum.Parse(typeof(RequestStatusType), GetGridDataValue(e, "status").ToString());
                        if (status == RequestStatusType.Waiting)
                        {
                            e.Row.Cells[4].Text = "Waiting";
                        }
                        else if (status == RequestStatusType.InService)
                        {
                            e.Row.Cells[4].Text = "In Service";
                        }
                        else
                        {
                            e.Row.Cells[4].Text = "Unknown";
                        }

                        // The customer's first and last name are joined with a space and
                        // HTML-encoded, because cell Text is written out as markup.
                        string customer = String.Format("{0} {1}", GetGridDataStringValue(e, "firstName"), GetGridDataStringValue(e, "lastName"));
                        e.Row.Cells[2].Text = Server.HtmlEncode(customer);

                        int serviceID = Convert.ToInt32(GetGridDataValue(e, "serviceID"));
                        // A positive serviceID shows serviceName, and zero or a negative id falls
                        // back to the serviceDescOvrd column; for example, serviceID 0 shows the
                        // override text.
                        if (serviceID > 0)
                        {
                            e.Row.Cells[3].Text = GetGridDataValue(e, "serviceName").ToString();
                        }
                        else
                        {
                            e.Row.Cells[3].Text = GetGridDataValue(e, "serviceDescOvrd").ToString();
                        }

                        ((LinkButton)e.Row.Cells[6].Controls[0]).Attributes.Add("onclick", "return confirm('Are you sure you want to delete this request?');");
                    }
                    catch (Exception ex)
                    {
                        // Error fallback: the exception is logged, the row is marked "Not
                        // available" and "ERROR!", and the first control in cell 5 is removed, so
                        // no action can be started from a row whose data did not read correctly.
                        log.Error(ex);
                        e.Row.Cells[0].Text = "Not available";
                        e.Row.Cells[4].Text = "ERROR!";
                        e.Row.Cells[5].Controls.RemoveAt(0);
                        UpdatePanel1.Update();
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Binds the Waiting requests at the selected location. The window starts at 1900-01-01
        /// and, unlike LoadEditingRequests, ends at midnight at the start of the previous local
        /// day. For example, a local time of 15:20 on day D gives an upper bound of 00:00 on day
        /// D-1.
        /// </summary>
        private void LoadRequests(int pageIndex)
        {
            try
            {
                RServiceRequest app = new RServiceRequest();
                app.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dv = app.GetActiveRequestsByLocation(Convert.ToInt32(lstLocations.SelectedItem.Value), new DateTime(1900, 1, 1), GetLocalDateTime().Date.AddDays(-1), RequestStatusType.Waiting);
                
                // Sorting by timeIn puts the oldest requests first. PageIndex is set before
                // DataBind so the grid renders the requested page.
                dv.Sort = "timeIn";
                lstResults.DataSource = dv;
                lstResults.PageIndex = pageIndex;
                lstResults.DataBind();
                // dv.Count counts every matching row, not only the rows on the displayed page, so
                // the badge shows the full total.
                tab1Count.Value = dv.Count.ToString();
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Binds the broken pending requests; this call takes no location, so the grid is the same
        /// whichever location is selected.
        /// </summary>
        private void LoadBrokenRequests(int pageIndex)
        {
            try
            {
                RServiceRequest app = new RServiceRequest();
                app.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dv = app.ReturnBrokenPendingServiceRequests();
                lstBroken.DataSource = dv;
                lstBroken.PageIndex = pageIndex;
                lstBroken.DataBind();
                tab2Count.Value = dv.Count.ToString();
                // The delete-all button appears only when there is at least one row, so an empty
                // grid never shows a bulk action.
                if (dv.Count == 0)
                {
                    deleteAllCorrupted.Visible = false;
                }
                else
                {
                    deleteAllCorrupted.Visible = true;
                }
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Binds requests in Editing status at the selected location. The upper bound is the
        /// current local time including time of day, so requests created today are included, unlike
        /// the waiting and in-service grids.
        /// </summary>
        private void LoadEditingRequests(int pageIndex)
        {
            try
            {
                RServiceRequest app = new RServiceRequest();
                app.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dv = app.GetActiveRequestsByLocation(Convert.ToInt32(lstLocations.SelectedItem.Value), new DateTime(1900, 1, 1), GetLocalDateTime(), RequestStatusType.Editing);
                dv.Sort = "timeIn";
                lstEdit.DataSource = dv;
                lstEdit.PageIndex = pageIndex;
                lstEdit.DataBind();
                tab3Count.Value = dv.Count.ToString();
                if (dv.Count == 0)
                {
                    deleteAllInEdit.Visible = false;
                }
                else
                {
                    deleteAllInEdit.Visible = true;
                }
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Binds the mismatch list; like the broken list, it is not filtered by the selected
        /// location.
        /// </summary>
        private void LoadMismatchRequests(int page)
        {
            try
            {
                RServiceRequest app = new RServiceRequest();
                app.PrimaryConnect = dbConnector.GetConnectionString();
 
                DataView dv = app.GetMismatchRequests();
                lstMismatch.DataSource = dv;
                lstMismatch.PageIndex = page;
                lstMismatch.DataBind();
                tab4Count.Value = dv.Count.ToString();

                // The bulk-delete button is visible only while there are mismatched rows.
                if (dv.Count == 0)
                {
                    deleteAllMismatch.Visible = false;
                }
                else
                {
                    deleteAllMismatch.Visible = true;
                }
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Binds closed requests that have no ticket, again with no location filter, and shows the
        /// bulk-delete button only when rows exist.
        /// </summary>
        private void LoadMissingCloseRequests(int page)
        {
            try
            {
                RServiceRequest app = new RServiceRequest();
                app.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dv = app.GetClosedRequestsWithoutTicket();
                lstClosed.DataSource = dv;
                lstClosed.PageIndex = page;
                lstClosed.DataBind();
                tab5Count.Value = dv.Count.ToString();

                if (dv.Count == 0)
                {
                    deleteAllInvalidClose.Visible = false;
                }
                else
                {
                    deleteAllInvalidClose.Visible = true;
                }
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Deletes one request by id and then rebinds lstEdit on its current page. Callers that
        /// show another grid reload that grid themselves. Each call rebinds lstEdit, so a bulk
        /// delete of N rows rebinds it N times before the caller's final reload.
        /// </summary>
        private void DeleteActiveRequest(int requestID, int queueID)
        {
            try
            {
                RServiceRequest app = new RServiceRequest();
                app.PrimaryConnect = dbConnector.GetConnectionString();
                app.DeleteRequest(requestID);
                LoadEditingRequests(lstEdit.PageIndex);
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Fetches one request and keeps the whole ServiceRequestDS in ViewState["requestDS"],
        /// which is what UpdateRequest edits on the next postback; ViewState needs that type to be
        /// serializable. The date and the time of TimeIn go into separate text boxes, which
        /// UpdateRequest recombines for the Waiting case. The request panel is refreshed before the
        /// modal is opened.
        /// </summary>
        private void LoadRequestDetails(int requestID)
        {
            try
            {
                RServiceRequest rServiceRequest = new RServiceRequest();
                rServiceRequest.PrimaryConnect = dbConnector.GetConnectionString();

                ServiceRequestDS ds = rServiceRequest.GetRequest(requestID);
                ViewState["requestDS"] = ds;

                dateIn.Text = ds.TimeIn.ToShortDateString();
                timeIn.Text = ds.TimeIn.ToShortTimeString();
                UpdatePanelRequest.Update();
                OpenModal("request-record");

            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Everything is disabled first, then only index 1 (Completed) turns the seen time,
        /// completed time, employee list and their validators back on, so Abandoned and Waiting
        /// never require those fields.
        /// </summary>
        protected void lstStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                timeSeen.Enabled = false;
                timeCompleted.Enabled = false;
                lstUser.Enabled = false;
                valTimeSeen.Enabled = false;
                valTimeCompleted.Enabled = false;
                valCompletedBy.Enabled = false;

                if (lstStatus.SelectedIndex == 1)
                {
                    timeSeen.Enabled = true;
                    timeCompleted.Enabled = true;
                    lstUser.Enabled = true;

                    valTimeSeen.Enabled = true;
                    valTimeCompleted.Enabled = true;
                    valCompletedBy.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Saves the edited request; the badge script runs after UpdateRequest has reloaded the
        /// affected grids.
        /// </summary>
        protected void cmdUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                UpdateRequest();
                SetBadges();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Discards the edit without writing anything: ResetForm clears the stored request, then
        /// the modal closes.
        /// </summary>
        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            ResetForm();
            SetBadges();
            CloseModal("request-record");
        }
        /// <summary>
        /// Returns the modal to its initial state: the empty status item is selected, the stored
        /// request is dropped, the Completed-only fields are cleared and disabled, and their
        /// validators are turned off. lstUser.SelectedIndex = 0 relies on LoadEmployees having
        /// placed the "Select" item at index 0.
        /// </summary>
        private void ResetForm()
        {
            try
            {
                SetDropDownListSelection("", lstStatus);
                // With ViewState["requestDS"] cleared, UpdateRequest has nothing to edit until
                // LoadRequestDetails runs again.
                ViewState["requestDS"] = null;
                timeSeen.Enabled = false;
                timeCompleted.Enabled = false;
                lstUser.Enabled = false;
                timeSeen.Text = "";
                timeCompleted.Text = "";
                lstUser.SelectedIndex = 0;
                
                valTimeSeen.Enabled = false;
                valTimeCompleted.Enabled = false;
                valCompletedBy.Enabled = false;
                UpdatePanelRequest.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Rebuilds the employee list for the selected location, sorted by first name and then last
        /// name, and shows each entry as "first last" with userID as its value. The list is cleared
        /// first because a location change calls this again.
        /// </summary>
        private void LoadEmployees()
        {

            try
            {
                RUser rUser = new RUser();
                rUser.PrimaryConnect = dbConnector.GetConnectionString();
                lstUser.Items.Clear();
                DataTable userTable = rUser.GetUsers(Convert.ToInt32(lstLocations.SelectedItem.Value));

                DataView dv = userTable.DefaultView;
                dv.Sort = "firstName, lastName";
                foreach (DataRowView drv in dv)
                {
                    ListItem li = new ListItem(drv["firstName"].ToString() + " " + drv["lastName"].ToString(), drv["userID"].ToString());
                    lstUser.Items.Add(li);
                }
                // The placeholder at index 0 has an empty value; UpdateRequest converts the
                // selected value to int for Completed, so a real employee must be chosen for that
                // conversion to succeed.
                lstUser.Items.Insert(0, new ListItem("Select", ""));
                lstUser.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }

        }
        /// <summary>
        /// Applies the status chosen in the modal to the request stored in ViewState by
        /// LoadRequestDetails; that value must be present, or the first assignment to ds throws.
        /// Index 0 falls through the switch, leaving the status unchanged, and the request is still
        /// written. For Completed and Abandoned, a ticket is written and the request's last service
        /// record is given matching start and end times; Waiting only updates the request.
        /// </summary>
        private void UpdateRequest()
        {
            try
            {
                RServiceRequest app = new RServiceRequest();
                app.PrimaryConnect = dbConnector.GetConnectionString();

                ServiceRequestDS ds = (ServiceRequestDS)ViewState["requestDS"];
                int completedBy = 0;
                switch (lstStatus.SelectedIndex)
                {
                    case 1: //completed
                        ds.Status = RequestStatusType.Completed;
                        // completedBy is read only for Completed and stays 0 otherwise; it becomes
                        // the ticket's UserID further down.
                        completedBy = Convert.ToInt32(lstUser.SelectedItem.Value);
                        break;
                    case 2: //abandoned
                        ds.Status = RequestStatusType.Abandoned;
                        break;
                    case 3: //waiting
                        ds.Status = RequestStatusType.Waiting;
                        // The date comes from dateIn and the hour and minute from timeIn, with
                        // seconds zeroed. For example, date text parsed as day D and time text
                        // "2:05 PM" give D at 14:05:00. Both texts are parsed with the current
                        // culture, and DateCreated is moved to the same moment.
                        DateTime tm = Convert.ToDateTime(timeIn.Text);
                        DateTime d = Convert.ToDateTime(dateIn.Text);
                        ds.TimeIn = new DateTime(d.Year, d.Month, d.Day, tm.Hour, tm.Minute, 0);
                        ds.DateCreated = ds.TimeIn;
                        break;
                }
                // WriteRequest returns the request's id; only a positive id counts as success and
                // leads to writing a ticket.
                int requestID = app.WriteRequest(ds);
                if (requestID > 0)
                {
                    RRequestTicket appTicket = new RRequestTicket();
                    appTicket.PrimaryConnect = dbConnector.GetConnectionString();
                    RequestTicketDS rtDS = new RequestTicketDS();
                    DateTime d2 = ds.TimeIn;
                    // setDate is TimeIn truncated to the minute; for example, 09:41:37.250 becomes
                    // 09:41:00.000.
                    DateTime setDate = new DateTime(d2.Year, d2.Month, d2.Day, d2.Hour, d2.Minute, 0, 0);
                    if (ds.Status == RequestStatusType.Abandoned)
                    {
                        // An abandoned request gets a zero-length ticket, with seen and out both
                        // at setDate, and a comment stamped with the local time of the
                        // abandonment.
                        rtDS.TimeSeen = setDate;
                        rtDS.TimeOut = setDate;
                        rtDS.Comments = "Abandoned on " + GetLocalDateTime().ToString();
                    }
                    else if (ds.Status == RequestStatusType.Completed)
                    {
                        // Only the hour and minute are taken from the seen and completed text
                        // boxes; the day always comes from TimeIn. For example, TimeIn on day D
                        // with "10:15" and "10:40" gives D 10:15 and D 10:40.
                        DateTime seen = Convert.ToDateTime(timeSeen.Text);
                        DateTime completed = Convert.ToDateTime(timeCompleted.Text);
                        rtDS.TimeSeen = new DateTime(ds.TimeIn.Year, ds.TimeIn.Month, ds.TimeIn.Day, seen.Hour, seen.Minute, 0);
                        rtDS.TimeOut = new DateTime(ds.TimeIn.Year, ds.TimeIn.Month, ds.TimeIn.Day, completed.Hour, completed.Minute, 0);
                        rtDS.Comments = "";
                    }
                    else { } //waiting - no ticket
                    // Waiting skips this block, so a request put back to waiting gets no ticket
                    // and no service record change.
                    if (ds.Status == RequestStatusType.Completed || ds.Status == RequestStatusType.Abandoned)
                    {

                        rtDS.RequestID = requestID;
                        rtDS.QueueID = ds.QueueID;
                        if (ds.Status == RequestStatusType.Completed)
                        {
                            // A completed ticket is credited to the employee chosen in lstUser; an
                            // abandoned one is credited to the signed-in user.
                            rtDS.UserID = completedBy;
                        }
                        else
                        {
                            rtDS.UserID = sessionUser.UserDS.UserID;
                        }
                        if (ds.Status == RequestStatusType.Completed)
                        {
                            rtDS.TicketAction = TicketActionType.Serviced;
                        }
                        else if (ds.Status == RequestStatusType.Abandoned)
                        {
                            rtDS.TicketAction = TicketActionType.ManualAbandoned;
                        }

                        appTicket.WriteRequestTicket(rtDS);

                        // The request's most recent service record is fetched and its times
                        // rewritten: zero length at setDate for Abandoned, and the ticket's
                        // seen-to-out span for Completed.
                        ServiceTicketDS sTicket = app.GetLastRequestService(ds.RequestID);
                        if (ds.Status == RequestStatusType.Abandoned) //if abandoned, log zero length service
                        {
                            sTicket.TimeStart = setDate;
                            sTicket.TimeEnd = setDate;
                        }
                        else
                        {
                            sTicket.TimeStart = rtDS.TimeSeen;
                            sTicket.TimeEnd = rtDS.TimeOut;
                        }
                        app.WriteRequestService(sTicket);
                    }
                    // A status change can move a request between the waiting, in-service and
                    // editing grids, so all three are reloaded on their current pages after the
                    // modal is closed and reset.
                    CloseModal("request-record");
                    ResetForm();
                    LoadRequests(lstResults.PageIndex);
                    LoadInServiceRequests(lstInService.PageIndex);
                    LoadEditingRequests(lstEdit.PageIndex);
                }
                else
                {
                    // This branch runs when WriteRequest returns zero or less; the modal and the
                    // stored request are left in place, so the user can try again.
                    ShowDialogBox("Error", "Unable to abandon service request.  Returned id = 0");
                }
                if (requestID == 0)
                {
                    ShowDialogBox("Error", "Unable to abandon service request.  Please try again.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Every command other than paging is treated as a delete, whatever its name; the grid's
        /// single data key is the request id.
        /// </summary>
        protected void lstBroken_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.Equals("Page"))
                {
                    DeleteActiveRequest(Convert.ToInt32(lstBroken.DataKeys[Convert.ToInt32(e.CommandArgument)].Value), 0);
                    LoadBrokenRequests(lstBroken.PageIndex);
                    SetBadges();
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// The delete branch needs no reload of its own, because DeleteActiveRequest already
        /// rebinds lstEdit on its current page.
        /// </summary>
        protected void lstEdit_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.Equals("Page"))
                {
                    int requestID = Convert.ToInt32(lstEdit.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
                    int queueID = Convert.ToInt32(lstEdit.DataKeys[Convert.ToInt32(e.CommandArgument)][1]);

                    if (e.CommandName.Equals("cmdDelete"))
                    {
                        DeleteActiveRequest(requestID, queueID);
                        SetBadges();
                    }
                    if (e.CommandName.Equals("cmdUpdate"))
                    {
                        LoadRequestDetails(requestID);
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Deletion here calls DeleteRequest directly rather than through DeleteActiveRequest, so
        /// only the mismatch grid is reloaded. cmdUpdate sends the user to RequestDetail.aspx in
        /// edit mode with tab=3 in the query.
        /// </summary>
        protected void lstMismatch_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("Page"))
                    return;
                int requestID = Convert.ToInt32(lstMismatch.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
                switch (e.CommandName)
                {
                    case "cmdDelete":
                        RServiceRequest rSR = new RServiceRequest();
                        rSR.PrimaryConnect = dbConnector.GetConnectionString();
                        rSR.DeleteRequest(requestID);
                        LoadMismatchRequests(lstMismatch.PageIndex);
                        SetBadges();
                        break;
                    case "cmdUpdate":
                        Response.Redirect(string.Format("~/RequestDetail.aspx?id={0}&action=edit&tab=3", requestID), false);
                        break;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Highlights negative durations: a negative serviceTime colours cell 3 red and a negative
        /// waitTime colours cell 2 red. For example, serviceTime -5 with waitTime 12 reddens only
        /// cell 3, and zero is not coloured.
        /// </summary>
        protected void lstMismatch_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                int serviceTime = Convert.ToInt32(GetGridDataValue(e, "serviceTime"));
                int waitTime = Convert.ToInt32(GetGridDataValue(e, "waitTime"));
                if (serviceTime < 0)
                {
                    e.Row.Cells[3].ForeColor = System.Drawing.Color.Red;
                }
                if (waitTime < 0)
                {
                    e.Row.Cells[2].ForeColor = System.Drawing.Color.Red;
                }

            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }
        /// <summary>
        /// Rebinds the editing grid from the database at the page the pager asked for.
        /// </summary>
        protected void lstEdit_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadEditingRequests(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Rebinds the broken-request grid at the new page index.
        /// </summary>
        protected void lstBroken_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadBrokenRequests(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Rebinds the mismatch grid at the new page index.
        /// </summary>
        protected void lstMismatch_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadMismatchRequests(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Rebinds the closed-without-ticket grid at the new page index.
        /// </summary>
        protected void lstClosed_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadMissingCloseRequests(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// cmdDelete removes the request and reloads this grid on its current page; cmdFix goes to
        /// RequestDetail.aspx in edit mode with tab=4 in the query.
        /// </summary>
        protected void lstClosed_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("Page"))
                    return;
                int requestID = Convert.ToInt32(lstClosed.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
                switch (e.CommandName)
                {
                    case "cmdDelete":
                        RServiceRequest rSR = new RServiceRequest();
                        rSR.PrimaryConnect = dbConnector.GetConnectionString();
                        rSR.DeleteRequest(requestID);
                        LoadMissingCloseRequests(lstClosed.PageIndex);
                        SetBadges();
                        break;
                    case "cmdFix":
                        Response.Redirect(string.Format("~/RequestDetail.aspx?id={0}&action=edit&tab=4", requestID), false);
                        break;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// A new location resets all six grids to page 0 and rebuilds the employee list, because
        /// each of them depends on the selected location. The finally block calls UnblockUI even
        /// when loading fails, so the client's blocking overlay is released in both cases.
        /// </summary>
        protected void lstLocations_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    LoadRequests(0);
                    LoadBrokenRequests(0);
                    LoadEditingRequests(0);
                    LoadMismatchRequests(0);
                    LoadMissingCloseRequests(0);
                    LoadInServiceRequests(0);
                    SetBadges();
                    LoadEmployees();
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
        /// <summary>
        /// Binds InService requests with the same date window as LoadRequests, from 1900-01-01 to
        /// midnight at the start of the previous local day. No sort is applied, so rows keep the
        /// order the call returns. Unlike the other loaders, its error text also includes the stack
        /// trace.
        /// </summary>
        private void LoadInServiceRequests(int pageIndex)
        {
            try
            {
                RServiceRequest app = new RServiceRequest();
                app.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dv = app.GetActiveRequestsByLocation(Convert.ToInt32(lstLocations.SelectedItem.Value), new DateTime(1900, 1, 1), GetLocalDateTime().Date.AddDays(-1),RequestStatusType.InService);
                lstInService.DataSource = dv;
                lstInService.PageIndex = pageIndex;
                lstInService.DataBind();
                tab6Count.Value = dv.Count.ToString();
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Formats in-service rows like the waiting grid but without a status column. The delete
        /// link is the first control in cell 5, so the error fallback's removal of that control
        /// also removes the link.
        /// </summary>
        protected void lstInService_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    try
                    {
                        // The name is HTML-encoded for the same reason as in the waiting grid:
                        // cell Text is rendered as markup.
                        string customer = String.Format("{0} {1}", GetGridDataStringValue(e, "firstName"), GetGridDataStringValue(e, "lastName"));
                        e.Row.Cells[2].Text = Server.HtmlEncode(customer);

                        int serviceID = Convert.ToInt32(GetGridDataValue(e, "serviceID"));
                        if (serviceID > 0)
                        {
                            e.Row.Cells[3].Text = GetGridDataValue(e, "serviceName").ToString();
                        }
                        else
                        {
                            e.Row.Cells[3].Text = GetGridDataValue(e, "serviceDescOvrd").ToString();
                        }

                        ((LinkButton)e.Row.Cells[5].Controls[0]).Attributes.Add("onclick", "return confirm('Are you sure you want to delete this request?');");
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        e.Row.Cells[0].Text = "Not available";
                        e.Row.Cells[4].Text = "ERROR!";
                        e.Row.Cells[5].Controls.RemoveAt(0);
                        UpdatePanel1.Update();
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Uses the same key layout as the waiting grid: key 0 is the request id and key 1 the
        /// queue id. After a delete, this grid is reloaded here because DeleteActiveRequest only
        /// rebinds lstEdit.
        /// </summary>
        protected void lstInService_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.Equals("Page"))
                {
                    int requestID = Convert.ToInt32(lstInService.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
                    int queueID = Convert.ToInt32(lstInService.DataKeys[Convert.ToInt32(e.CommandArgument)][1]);

                    if (e.CommandName.Equals("cmdDelete"))
                    {
                        DeleteActiveRequest(requestID, queueID);
                        LoadInServiceRequests(lstInService.PageIndex);
                    }
                    if (e.CommandName.Equals("cmdUpdate"))
                    {
                        LoadRequestDetails(requestID);
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        protected void lstInService_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadInServiceRequests(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// GridView.Rows holds only the rows of the page on screen when paging is on, so each bulk
        /// delete removes at most the visible page; the grid is then reloaded from page 0.
        /// </summary>
        protected void deleteAllCorrupted_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (GridViewRow row in lstBroken.Rows)
                {
                    if (row.RowType == DataControlRowType.DataRow)
                    {
                        int requestID = Convert.ToInt32(lstBroken.DataKeys[row.RowIndex].Value);
                        DeleteActiveRequest(requestID, 0);
                    }
                }
                LoadBrokenRequests(0);
                SetBadges();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        protected void deleteAllWaiting_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (GridViewRow row in lstResults.Rows)
                {
                    if (row.RowType == DataControlRowType.DataRow)
                    {
                        // The key's text is split on commas and the first part is used; a plain
                        // numeric key such as "57" splits into one element and yields 57.
                        string[] keys = lstResults.DataKeys[row.RowIndex].Value.ToString().Split(',');
                        int requestID = Convert.ToInt32(keys[0]);
                        DeleteActiveRequest(requestID, 0);
                    }
                }
                LoadRequests(0);
                SetBadges();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        protected void deleteAllInService_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (GridViewRow row in lstInService.Rows)
                {
                    if (row.RowType == DataControlRowType.DataRow)
                    {
                        // Same first-part parsing of the data key as the waiting bulk delete.
                        string[] keys = lstInService.DataKeys[row.RowIndex].Value.ToString().Split(',');
                        int requestID = Convert.ToInt32(keys[0]);
                        DeleteActiveRequest(requestID, 0);
                    }
                }
                LoadInServiceRequests(0);
                SetBadges();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// The ids are collected before any delete because each DeleteActiveRequest call rebinds
        /// lstEdit, which replaces its Rows and DataKeys; reading keys while the loop deleted would
        /// read a changed grid.
        /// </summary>
        protected void deleteAllInEdit_Click(object sender, EventArgs e)
        {
            try
            {
                List<int> requestIDs = new List<int>();
                foreach (GridViewRow row in lstEdit.Rows)
                {
                    if (row.RowType == DataControlRowType.DataRow)
                    {
                        string[] keys = lstEdit.DataKeys[row.RowIndex].Value.ToString().Split(',');
                        int requestID = Convert.ToInt32(keys[0]);
                        requestIDs.Add(requestID);
                    }
                }
                foreach (int requestID in requestIDs)
                {
                    DeleteActiveRequest(requestID, 0);
                }
                LoadEditingRequests(0);
                SetBadges();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Walks the visible mismatch rows and deletes each one by its single data key, then
        /// reloads the grid from page 0.
        /// </summary>
        protected void deleteAllMismatch_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (GridViewRow row in lstMismatch.Rows)
                {
                    if (row.RowType == DataControlRowType.DataRow)
                    {
                        int requestID = Convert.ToInt32(lstMismatch.DataKeys[row.RowIndex].Value);
                        DeleteActiveRequest(requestID, 0);
                    }
                }
                LoadMismatchRequests(0);
                SetBadges();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Walks the visible closed-without-ticket rows and deletes each one by its data key, then
        /// reloads the grid from page 0.
        /// </summary>
        protected void deleteAllInvalidClose_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (GridViewRow row in lstClosed.Rows)
                {
                    if (row.RowType == DataControlRowType.DataRow)
                    {
                        int requestID = Convert.ToInt32(lstClosed.DataKeys[row.RowIndex].Value);
                        DeleteActiveRequest(requestID, 0);
                    }
                }
                LoadMissingCloseRequests(0);
                SetBadges();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
    }
}
