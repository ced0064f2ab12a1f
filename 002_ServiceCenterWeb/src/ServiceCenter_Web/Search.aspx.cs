using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;
using GalsaRel.DatabaseManager;
using System.Reflection;
using GalsaRel.LobbyCentral;
using System.Text;
using System.Collections.Generic;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
namespace ServiceCenter_Web
{
    public partial class Search : PageBase_LoggedIn
    {
        /// <summary>
        /// This is the status value that lstAppointments_RowDataBound labels "Confirmed".
        /// </summary>
        private const int ConfirmedAppointmentStatus = 5;

        #region Page Events
        /// <summary>
        /// Page load event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    SetAjaxFocus(requestID);
                    LoadLocations();
                    LoadUsers();
                    // The user list is enabled again on each first load because appointment mode
                    // disables it.
                    lstUsers.Enabled = true;
                    // See if the search for requests is being called from another page
                    switch (GetQueryStringValue("action"))
                    {
                        case "return":
                            // It's possible that the request was deleted, so we want
                            //  to show a message on return
                            if ("delete".Equals(GetQueryStringValue("sub")))
                            {
                                ShowDialogBox("Delete Request", "Request has been deleted.");
                            }
                            // With no saved search, a return only sets the title and shows no
                            // results.
                            if (Session["searchParam"] != null)
                            {
                                // We have to rehydrate the search parameters
                                SearchParam param = (SearchParam)Session["searchParam"];
                                // First, see if we're searching by request ID only
                                requestID.Text = param.SearchBucket3;
                                // A non-empty request ID restored from the session means the last
                                // search was by ID. The date, name and list fields are then left
                                // as loaded.
                                if (requestID.Text.Equals(""))
                                {
                                    // 1900-01-01 is the floor DoSearch stores for a blank date.
                                    // Only dates after it are shown again, so a blank box comes
                                    // back blank.
                                    startDate.Text = (param.StartDate > new DateTime(1900, 1, 1)) ? param.StartDate.ToShortDateString() : "";
                                    endDate.Text = (param.EndDate > new DateTime(1900, 1, 1)) ? param.EndDate.ToShortDateString() : "";
                                    firstName.Text = param.SearchBucket1;
                                    lastName.Text = param.SearchBucket2;
                                    lstLocations.ClearSelection();
                                    lstUsers.ClearSelection();
                                    // FindByValue returns null when the saved value is no longer
                                    // in the list, for example a location that has since been
                                    // filtered out as inactive. The Selected assignment then
                                    // throws, and the exception ends up in this method's catch.
                                    // ClearSelection runs first so that only the restored item is
                                    // selected.
                                    lstLocations.Items.FindByValue(param.LocationID.ToString()).Selected = true;
                                    lstUsers.Items.FindByValue(param.UserID.ToString()).Selected = true;
                                }
                                // SearchBucket4 holds the page index that DoSearch saved as a
                                // string.
                                int pageIndex = Convert.ToInt32(param.SearchBucket4);
                                // DoSearch decides between request and appointment mode from this
                                // ViewState value, so it must be set before the call.
                                this.ViewState["requestMode"] = "request";
                                this.DoSearch(pageIndex);
                            }
                            searchTitle.Text = "Requests";
                            break;
                        case "appointment":
                            searchTitle.Text = "Appointments";
                            startDate.Text = this.GetLocalDateTime().ToShortDateString();
                            endDate.Text = this.GetLocalDateTime().ToShortDateString();
                            lstResults.Visible = false;
                            lstAppointments.Visible = true;
                            this.ViewState["requestMode"] = "appointment";
                            // Appointment searches do not filter by user, so the user list is
                            // disabled in this mode.
                            lstUsers.Enabled = false;
                            break;
                        default:                                            
                            // A plain visit drops any saved search, so a later return does not
                            // restore stale parameters.
                            Session["searchParam"] = null;
                            startDate.Text = this.GetLocalDateTime().ToShortDateString();
                            endDate.Text = this.GetLocalDateTime().ToShortDateString();
                            searchTitle.Text = "Search Requests";
                            this.ViewState["requestMode"] = "request";
                            break;
                    }                   
                    UpdatePanel1.Update();
                }
            }
            catch (Exception x)
            {
                ThrowException(x);
            }
        }

        private void LoadLocations()
        {
            try
            {
                RLocation objLocation = new RLocation();
                objLocation.PrimaryConnect = dbConnector.GetConnectionString();
                DataTable dt = new DataTable();
                dt = objLocation.GetLocations();
                // Filter out inactive locations
                DataView dv = dt.DefaultView;
                dv.RowFilter = "status = 1";
                dv.Sort = "locationName";
                lstLocations.DataSource = dv;
                lstLocations.DataTextField = "locationName";
                lstLocations.DataValueField = "locationID";
                lstLocations.DataBind();
                // "All" is inserted after DataBind so that binding does not replace it. DoSearch
                // treats a user ID of 0 as no user filter.
                lstLocations.Items.Insert(0, new ListItem("All", "0"));
                lstLocations.SelectedIndex = 0;
            }
            catch (Exception x)
            {
                // This wraps the message and stack trace into a new exception, so callers such as
                // Page_Load receive a single combined message.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace));
            }
        }

        private void LoadUsers()
        {
            try
            {
                RUser r = new RUser();
                r.PrimaryConnect = dbConnector.GetConnectionString();
                DataTable dt = r.GetUsers((UserStatusType)(-1));
                DataView dv = dt.DefaultView;
                dv.Sort = "firstName, lastName";
                foreach (DataRowView d in dv)
                {
                    ListItem li = new ListItem(d["firstName"].ToString() + " " + d["lastName"].ToString(),
                                               d["userID"].ToString());
                    this.lstUsers.Items.Add(li);                    
                }
                // The "0" value for "All" is what makes DoSearch skip the currentUserID filter.
                lstUsers.Items.Insert(0, new ListItem("All", "0"));
                lstUsers.SelectedIndex = 0;
            }
            catch (Exception x)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace));
            }
        }

        #endregion

        #region Button Events

        protected void cmdSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // A new search always starts on the first page.
                this.DoSearch(0);
            }
            catch (Exception x)
            {
                ThrowException(x);
            }
        }               

        #endregion

        #region Private and Internal Methods

        private void DoSearch(int pageIndex)
        {
            try
            {
                searchResults.Visible = true;
                RServiceRequest r = new RServiceRequest();
                r.PrimaryConnect = dbConnector.GetConnectionString();
                bool isRequest = false;
                if (this.ViewState["requestMode"] != null)
                {
                    if (this.ViewState["requestMode"].Equals("request")) isRequest = true;
                }                
                if (isRequest)
                {
                    // Need to see if this is an ID search, or whether we're using
                    //  the dates - we can ignore the dates if this is an ID search
                    SearchParam p = new SearchParam();
                    if (requestID.Text.Equals(""))
                    {
                        if (!startDate.Text.Equals(""))
                        {
                            p.StartDate = Convert.ToDateTime(startDate.Text);
                        }
                        else
                        {
                            p.StartDate = new DateTime(1900, 1, 1);
                        }
                        if (!endDate.Text.Equals(""))
                        {
                            p.EndDate = Convert.ToDateTime(endDate.Text);
                        }
                        else
                        {
                            // With no end date, the range ends one day after the current local
                            // time, so requests from today are still included.
                            p.EndDate = this.GetLocalDateTime().AddDays(1);
                        }
                        p.SearchBucket1 = firstName.Text;
                        p.SearchBucket2 = lastName.Text;
                        p.SearchBucket3 = "";
                        p.LocationID = Convert.ToInt32(lstLocations.SelectedItem.Value);
                        p.UserID = Convert.ToInt32(lstUsers.SelectedItem.Value);
                    }
                    else
                    {
                        p.SearchBucket1 = "";
                        p.SearchBucket2 = "";
                        // An ID search ignores the date boxes and sends the widest range: from the
                        // 1900-01-01 floor to one day after now.
                        p.StartDate = new DateTime(1900, 1, 1);
                        p.EndDate = this.GetLocalDateTime().AddDays(1);
                        p.SearchBucket3 = requestID.Text;
                    }
                    p.SearchBucket4 = pageIndex.ToString();
                    // The parameters are stored before the search runs, so that returning with
                    // action=return can rebuild the same search. This includes the page index,
                    // even if SearchRequests then fails.
                    Session["searchParam"] = p;
                    DataTable dt = r.SearchRequests(p);
                    string rowFilter = "";
                    // The status filter is applied in memory to the DataView after SearchRequests
                    // returns, so rows with status 1, 5 or 0 are always dropped here. This holds
                    // whatever parameters were sent.
                    rowFilter = " status <> 1";
                    rowFilter = rowFilter + " AND status <> 5";
                    rowFilter = rowFilter + " AND status <> 0";
                    if (p.UserID > 0)
                    {
                        // UserID is an int, so it can be concatenated into the filter expression
                        // without quoting or escaping.
                        rowFilter = rowFilter + " AND currentUserID = " + p.UserID.ToString();
                    }                    
                    // Index 0 of queueType adds no queue condition. Indexes 1 and 2 restrict the
                    // results to Lobby and Workstation.
                    switch (queueType.SelectedIndex)
                    {
                        case 1:
                            rowFilter += string.Format(" AND queueType = {0}", (int)QueueType.Lobby);
                            break;
                        case 2:
                            rowFilter += string.Format(" AND queueType = {0}", (int)QueueType.Workstation);
                            break;
                        default:
                            break;
                    }

                    DataView dv = dt.DefaultView;
                    dv.RowFilter = rowFilter;
                    dv.Sort = "timeIn,requestID";
                    lstResults.DataSource = dv;
                    // PageIndex is set before DataBind so the grid renders the requested page of
                    // the filtered, sorted view.
                    lstResults.PageIndex = pageIndex;
                    lstResults.DataBind();
                }
                else
                {
                    DateTime start = (!string.IsNullOrEmpty(startDate.Text)) ? Convert.ToDateTime(startDate.Text) : new DateTime(1900, 1, 1);
                    // A blank end date searches up to five years ahead. This branch uses
                    // DateTime.Now, while the request branch uses GetLocalDateTime.
                    DateTime end = (string.IsNullOrEmpty(endDate.Text)) ? DateTime.Now.AddYears(5) : Convert.ToDateTime(endDate.Text);
                    DataView dv = r.GetAppointments(start,
                                                    end,
                                                    Convert.ToInt32(lstLocations.SelectedItem.Value));
                    string rowFilter = "";
                    bool filter = false;
                    if (!firstName.Text.Equals(""))
                    {
                        // Single quotes are doubled so the name stays one string literal inside
                        // the DataView filter expression. The match is exact equality, not a
                        // prefix match.
                        rowFilter = rowFilter + "firstName = '" + firstName.Text.Replace("'", "''") + "'";
                        filter = true;
                    }
                    if (!lastName.Text.Equals(""))
                    {
                        if (filter)
                        {
                            rowFilter = rowFilter + " AND ";
                        }
                        rowFilter = rowFilter + string.Format("lastName = '{0}'", lastName.Text.Replace("'", "''"));
                        filter = true;
                    }
                    // When neither name box is filled, rowFilter stays empty and no appointment
                    // rows are filtered out.
                    dv.RowFilter = rowFilter;
                    dv.Sort = "timeIn";
                    lstAppointments.DataSource = dv;
                    lstAppointments.PageIndex = pageIndex;
                    lstAppointments.DataBind();
                }
                UpdatePanel1.Update();
            }
            catch (Exception x)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace));
            }
            finally
            {
                // UnblockUI sits in finally, so the UI is released whether the search succeeds or
                // throws.
                this.UnblockUI();
            }
        }

        #endregion

        #region Event Handlers

        #region List Results Events

        /// <summary>
        /// Event handler for row data binding in list results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstResults_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {                    
                    // If the row has been rendered, get the data
                    string name = this.GetGridDataValue(e, "firstName").ToString() + " " +
                                   this.GetGridDataValue(e, "lastName").ToString();
                    // We use "indexes" here because we didn't create a template field
                    //   which would have individual cells marked for each field
                    e.Row.Cells[2].Text = HttpUtility.HtmlEncode(name);
                    // Now see if the service id was "-1", i.e. maybe this was an "update" from mobile app.
                    int serviceID = Convert.ToInt32(this.GetGridDataValue(e, "serviceID"));
                    // A serviceID of -1 means the row has no catalogue service. The free-text
                    // override is shown instead of the service name.
                    if (serviceID == -1)
                    {
                        e.Row.Cells[4].Text = HttpUtility.HtmlEncode(this.GetGridDataValue(e, "serviceDescOvrd").ToString());
                    }
                    else
                    {
                        e.Row.Cells[4].Text = HttpUtility.HtmlEncode(this.GetGridDataValue(e, "serviceName").ToString());
                    }                    
                    // Enum.Parse accepts either a member name or a numeric string. A numeric
                    // string is accepted even if it matches no defined member, and that value then
                    // falls into the "Work" branch.
                    QueueType qType = (QueueType)(Enum.Parse(typeof(QueueType), this.GetGridDataStringValue(e, "queueType")));
                    // Both Lobby and Generic queues are labelled "Lobby". Every other queue type
                    // is labelled "Work".
                    if (qType == QueueType.Lobby || qType == QueueType.Generic)
                    {
                        e.Row.Cells[5].Text = "Lobby";
                    }
                    else
                    {
                        e.Row.Cells[5].Text = "Work";
                    }
                }
            }
            catch (Exception x)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace));
            }
        }        

        /// <summary>
        /// Event handler for the list results event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstResults_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.Equals("Page"))
                {
                    // A button within the list was clicked
                    // First, get the current record ID
                    int curRow = Convert.ToInt32(e.CommandArgument);
                    // CommandArgument holds the row's index on the current page. DataKeys is
                    // indexed the same way, so this gives the record ID of the clicked row.
                    int dataID = Convert.ToInt32(lstResults.DataKeys[curRow].Value);
                    switch (e.CommandName)
                    {
                        case "cmdViewRecord":
                            this.LoadRequest(dataID);
                            OpenModal("requestRecord");
                            // lnkMore_Click reads this value, so it must be stored whenever the
                            // record modal is opened.
                            this.ViewState["requestID"] = dataID;
                            break;
                        case "cmdViewDetail":
                            // Passing false does not end the response. Execution continues through
                            // the rest of the handler after the redirect is queued.
                            Response.Redirect("RequestDetail.aspx?id=" + dataID.ToString(), false);
                            break;
                    }
                }
            }
            catch (Exception x)
            {
                this.ThrowException(x);
            }
        }

        protected void lstResults_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                this.DoSearch(e.NewPageIndex);
            }
            catch (Exception x)
            {
                ThrowException(x);
            }
        }

        #endregion

        #region Request Record Modal Handlers

        protected void cmdClose_Click(object sender, EventArgs e)
        {
            this.CloseModal("requestRecord");
        }

        private void LoadRequest(int requestID)
        {
            try
            {
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = dbConnector.GetConnectionString();
                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = dbConnector.GetConnectionString();
                RLMQueue rlm = new RLMQueue();
                rlm.PrimaryConnect = dbConnector.GetConnectionString();
                RUser userRemote = new RUser();
                userRemote.PrimaryConnect = dbConnector.GetConnectionString();
                RRequestTicket rt = new RRequestTicket();
                rt.PrimaryConnect = dbConnector.GetConnectionString();
                // First, get the time the user was seen
                RequestTicketDS rtds = rt.GetLastTicket(requestID);
                ServiceRequestDS rds = rsr.GetRequest(requestID);
                // A RequestID of 0 or below means no request was found, so the dialog is shown and
                // no fields are filled.
                if (rds.RequestID > 0)
                {
                    reqID.Text = rds.RequestID.ToString();
                    name.Text = HttpUtility.HtmlEncode(rc.GetCustomerName(rds.CustomerID));
                    requestDate.Text = rds.TimeIn.ToShortDateString();
                    timeIn.Text = rds.TimeIn.ToString("MM/dd/yy hh:mm tt");
                    serviceQueue.Text = HttpUtility.HtmlEncode(rlm.GetQueueName(rds.QueueID));
                    timeSeen.Text = rtds.TimeSeen.ToString("MM/dd/yy hh:mm tt");
                    timeOut.Text = rtds.TimeOut.ToString("MM/dd/yy hh:mm tt");
                    comments.Text = HttpUtility.HtmlEncode(rtds.Comments);
                    // A ticket user ID of 0 or below is shown as "Mobile User" and no name lookup
                    // is made.
                    completedBy.Text = HttpUtility.HtmlEncode((rtds.UserID > 0) ? userRemote.GetUserFullname(rtds.UserID) : "Mobile User");
                    // A ReferredBy of 0 or below is shown as "None".
                    lblReferredBy.Text = HttpUtility.HtmlEncode((rds.ReferredBy > 0) ? userRemote.GetUserFullname(rds.ReferredBy) : "None");
                    switch (rds.Status)
                    {
                        case RequestStatusType.Abandoned:
                            status.Text = "Abandoned";
                            break;
                        case RequestStatusType.Completed:
                            status.Text = "Completed";
                            break;
                        case RequestStatusType.Void:
                            status.Text = "Void";
                            break;
                        case RequestStatusType.Open:
                            status.Text = "Open";
                            break;
                        case RequestStatusType.Working:
                            status.Text = "Working";
                            break;
                        default:
                            status.Text = "Unknown";
                            break;
                    }
                    DataTable dt = rsr.GetRequestServices(requestID);
                    StringBuilder content = new StringBuilder();
                    string txt = "";
                    foreach (DataRow d in dt.Select())
                    {
                        // This check differs from the grid's: any serviceID of 0 or below falls
                        // back to the override text, not only -1.
                        if (Convert.ToInt32(d["serviceID"]) > 0)
                        {
                            txt = d["serviceName"].ToString();
                        }
                        else
                        {
                            txt = d["serviceDescOvrd"].ToString();
                        }
                        content.Append(HttpUtility.HtmlEncode(txt));
                        // Each name is encoded before the raw line break is appended, so only the
                        // break tags reach the output as markup.
                        content.Append("<br />");
                    }
                    services.Text = content.ToString();                                     
                }
                else
                {
                    this.ShowDialogBox("Failed", "Could not get service request ID " + requestID.ToString());
                }
            }
            catch (Exception x)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace));
            }
        }

        protected void lnkMore_Click(object sender, EventArgs e)
        {
            // This depends on ViewState["requestID"] having been set by cmdViewRecord. Without it,
            // ToString is called on null.
            Response.Redirect("RequestDetail.aspx?id=" + this.ViewState["requestID"].ToString(), false);
        }

        #endregion

        #region Appointment Events

        protected void lstAppointments_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    RequestStatusType rsType = (RequestStatusType)(Enum.Parse(typeof(RequestStatusType), this.GetGridDataValue(e, "status").ToString()));
                    // The parsed status is compared as an integer. Any value other than 5 is shown
                    // as "Pending Approval".
                    if ((int)rsType == ConfirmedAppointmentStatus)
                    {
                        e.Row.Cells[6].Text = "Confirmed";
                    }
                    else
                    {
                        e.Row.Cells[6].Text = "Pending Approval";
                    }
                }
            }
            catch (Exception x)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace));
            }
        }


        protected void lstAppointments_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.Equals("Page"))
                {
                    // A button within the list was clicked
                    // First, get the current record ID
                    int curRow = Convert.ToInt32(e.CommandArgument);
                    int dataID = Convert.ToInt32(lstAppointments.DataKeys[curRow].Value);
                    switch (e.CommandName)
                    {
                        case "cmdModifyAppt":
                            Response.Redirect("Appointments.aspx?action=edit&id=" + dataID.ToString());
                            break;
                    }
                }
            }
            catch (Exception x)
            {
                this.ThrowException(x);
            }
        }

        protected void lstAppointments_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                this.DoSearch(e.NewPageIndex);
            }
            catch (Exception x)
            {
                ThrowException(x);
            }
        }

        #endregion
        #endregion
    }
}
