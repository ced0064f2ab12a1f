/*
 * Shows one service request read-only and lets admin-level users edit or delete it. On first load,
 * Page_Load fills the employee lists. LoadRequest and LoadCustomRequestFields then fill the
 * labels, grids and custom-field table, and an "action=edit" query value opens the edit dialog at
 * once through LoadRequestForEdit. The edit dialog is built from rows created in code in
 * tblTickets and tblServices, and each control ID ends in the ticket or request-service ID.
 * cmdSumbitEdit_Click looks those controls up by the same IDs, so the builders and the submit
 * handler must agree on every prefix. ViewState carries the request ID, the last ticket and, while
 * editing, the request record between postbacks. The presence of "requestDS" is what makes
 * Page_Load rebuild the edit rows on each postback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
    public partial class RequestDetail : PageBase_LoggedIn
    {
        /// <summary>
        /// Set per request in LoadRequest from the queue record. Queue shows only clock times, and
        /// any other type renames two captions and shows a date plus a 12-hour time. Until
        /// LoadRequest runs it keeps the Queue default.
        /// </summary>
        QueueType queueType = QueueType.Queue;
        /// <summary>
        /// Runs on every request. The first load builds the whole view. Postbacks only re-create
        /// the edit rows when an edit is in progress, because the rest of the page comes back from
        /// view state.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The lists are filled only on first load. On postbacks their items come back from
            // view state, and refilling them here would reset whatever the user selected in the
            // edit dialog.
            if (!IsPostBack)
            {
                // Insert the product of interest title
                productInterestTitle.Text = systemData.InterestSectionTitle;

                // Load the employee drop downs
                LoadEmployees(0, lstCompleteBy);
                // Both lists get every active user, with the user ID as value. The extra entries
                // added next both use value "0", which LoadRequest maps the same way: a ticket
                // user ID of 0 reads "Mobile User" and a referred-by ID of 0 reads "None". This
                // keeps the edit lists and the read-only labels in step.
                LoadEmployees(0, lstReferBy);

                // Load the mobile user into the complete by list
                lstCompleteBy.Items.Add(new ListItem("Mobile User", "0"));

                // Insert the Refer By None value as the first value
                lstReferBy.Items.Insert(0, new ListItem("None", "0"));
                // Selecting index 0 makes a request with no referrer post "0", which
                // cmdSumbitEdit_Click writes back as ReferredBy.
                lstReferBy.SelectedIndex = 0;

                // Only an empty id is caught here. A value that is present but not numeric reaches
                // Convert.ToInt32 below and throws FormatException.
                if (!GetQueryStringValue("id").Equals(""))
                {
                    // LoadRequest must run before LoadRequestForEdit, because it stores the
                    // request ID and the last ticket in ViewState and LoadRequestForEdit reads
                    // both back.
                    LoadRequest(Convert.ToInt32(GetQueryStringValue("id")));
                    LoadCustomRequestFields(Convert.ToInt32(GetQueryStringValue("id")));

                    // ClientAdmin, SuperUser and _SystemDeveloper are the only levels that get the
                    // edit and delete buttons and the direct edit path. lstCrossSell_RowDataBound
                    // checks the same three levels before enabling the remove link.
                    if (sessionUser.UserDS.UserLevel == UserLevelType.ClientAdmin ||
                        sessionUser.UserDS.UserLevel == UserLevelType.SuperUser || sessionUser.UserDS.UserLevel == UserLevelType._SystemDeveloper)
                    {
                        cmdEdit.Visible = true;
                        cmdDelete.Visible = true;

                        // With action=edit the dialog opens on arrival, using the same steps as
                        // cmdEdit_Click. Cancel and submit check this query value again and send
                        // the user to Repair.aspx instead of closing the dialog.
                        if (GetQueryStringValue("action").Equals("edit"))
                        {
                            bool hasInvalid = false;
                            // hasInvalid reports a Completed request that still holds a Working
                            // ticket. The dialog still opens so the user can correct the row, and
                            // the warning is shown on top of it.
                            bool ret = LoadRequestForEdit(out hasInvalid);

                            if (ret)
                            {
                                RunJQueryScript("openRequest");
                                if (hasInvalid)
                                    ShowDialogBox("Invalid Work Ticket", "The status of this request is 'Completed' but has a Work Ticket with a 'Working' status.  This line item should be removed or changed to 'Completed'.");
                            }
                            else
                            {
                                // LoadRequestForEdit returns false only when ViewState holds no
                                // request ID. Other failures surface as exceptions instead.
                                ShowDialogBox("Failed", "Could not load request for edit.  Refresh this page and then try again.");
                            }
                        }
                    }
                    else
                    {
                        // The user does not have the proper permissions to edit a transaction.
                        cmdEdit.Visible = false;
                        cmdDelete.Visible = false;
                    }
                }
                else
                {
                    // the request ID was not provided - go back to the search screen
                    Response.Redirect("~/Search.aspx", false);
                }
            }
            else
            {
                // If the user is editing a service request, we need to load the services again to get the values from the dynamicly created drop down lists
                if (this.ViewState["requestDS"] != null)
                {
                    // Controls created in code are not kept across postbacks. While requestDS sits
                    // in ViewState, the ticket and service rows are rebuilt here with the same IDs
                    // and loadData false. The posted text then fills the empty boxes, and the
                    // service lists get their SelectedIndexChanged handler again. Clearing
                    // requestDS, on cancel or after a successful submit, stops this rebuild.
                    ServiceRequestDS requestDS = (ServiceRequestDS)this.ViewState["requestDS"];
                    bool hasInvalid = false;
                    // The flag is ignored on postbacks. The invalid-ticket warning appears only
                    // when the dialog is first opened.
                    LoadWorkTicketsForEdit(requestDS, false, out hasInvalid);
                    LoadServicesForEdit(requestDS, false);
                }
            }
        }

        #region EMAIL ATTACHMENT RELATED
        /// <summary>
        /// Binds the attachment grid to the rows stored for this request. On failure it throws a
        /// new Exception whose message is the class and method name plus the original message text.
        /// Only that text is kept, not the original exception.
        /// </summary>
        private void LoadAttachments(int requestID)
        {
            try
            {
                FSAttachment attachment = new FSAttachment();
                attachment.PrimaryConnect = dbConnector.GetConnectionString();

                lstAttachments.DataSource = attachment.GetAttachmentsForRequest(requestID);
                lstAttachments.DataBind();
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The command argument is read as the row index into DataKeys, which yields the attachment
        /// ID. The stored path is checked on the server first. The client script "downloadFile"
        /// receives only the ID, not the path.
        /// </summary>
        protected void lstAttachments_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                int attachmentID = Convert.ToInt32(lstAttachments.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);

                FSAttachment attachment = new FSAttachment();
                attachment.PrimaryConnect = dbConnector.GetConnectionString();

                AttachmentDS attDS = attachment.GetAttachment(attachmentID);

                // File.Exists also returns false for a null or empty path. A removed file and a
                // missing path therefore both show the not-found dialog.
                if (File.Exists(attDS.Filename))
                {
                    RunJQueryScript("downloadFile", string.Format("{0}", attachmentID));
                }
                else
                {
                    ShowDialogBox("File Not Found", "The attachment has been removed or is no longer available.");
                }
            }
            catch(Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstAttachments_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // The stored filename is a full path. Only its last segment is written into
                    // the first cell, so a path ending in a folder and "scan.pdf" displays just
                    // "scan.pdf".
                    string file = GetGridDataValue(e, "filename").ToString();

                    e.Row.Cells[0].Text = Path.GetFileName(file);
                }
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion
        
        #region Request Display Related
        /// <summary>
        /// Populates the completed by list
        /// </summary>
        /// <param name="locationID">locationID to load employees for</param>
        /// <param name="dropDownList">DropDownList to load</param>
        private void LoadEmployees(int locationID, DropDownList dropDownList)
        {
            try
            {
                RUser user = new RUser();
                user.PrimaryConnect = dbConnector.GetConnectionString();

                // Clearing first makes repeated calls replace the list rather than append to it.
                dropDownList.Items.Clear();
                DataTable activeUsers = user.GetUsers(UserStatusType.Active);
                DataView dView = activeUsers.DefaultView;
                // The sort is applied to the DataView after the query, so the list shows names in
                // first-name, then last-name order.
                dView.Sort = "firstName, lastName";

                foreach (DataRowView drv in dView)
                {
                    // The text is first and last name joined by one space. The value is the userID
                    // as text, which SetDropDownListSelection matches against stored IDs when
                    // editing and cmdSumbitEdit_Click converts back to an int.
                    ListItem dli = new ListItem(drv["firstName"].ToString() + " " + drv["lastName"].ToString(), drv["userID"].ToString());
                    dropDownList.Items.Add(dli);
                }
            }
            catch(Exception ex)
            {
                throw new Exception("LoadEmployees:  " + ex.Message);
            }
        }

        protected void cmdClose_Click(object sender, EventArgs e)
        {
            // Passing false keeps Response.Redirect from ending the response with a
            // ThreadAbortException, so the page finishes its cycle before the browser follows the
            // redirect.
            Response.Redirect("Search.aspx?action=return", false);
        }

        /// <summary>
        /// Loads the request and populates the labels.  It also loads the grids.
        /// </summary>
        /// <param name="requestID"></param>
        private void LoadRequest(int requestID)
        {
            try
            {
                // Stored before any lookup so that cross-sell removal, edit, submit and delete can
                // still find the request ID if a later step fails.
                this.ViewState["requestID"] = requestID;  // store the id in the view state

                // Get the database objects
                RServiceRequest request = new RServiceRequest();
                request.PrimaryConnect = dbConnector.GetConnectionString();

                RCustomer cust = new RCustomer();
                cust.PrimaryConnect = dbConnector.GetConnectionString();

                RLMQueue queue = new RLMQueue();
                queue.PrimaryConnect = dbConnector.GetConnectionString();

                RUser user = new RUser();
                user.PrimaryConnect = dbConnector.GetConnectionString();

                RRequestTicket ticket = new RRequestTicket();
                ticket.PrimaryConnect = dbConnector.GetConnectionString();

                // Get the data views
                RequestTicketDS ticketDS = ticket.GetLastTicket(requestID);
                // GetLastTicket supplies the single ticket whose times, comments and user fill the
                // summary labels. The queue is looked up with reqDS.QueueID before the RequestID
                // check below, so that lookup runs even for a request that was not found.
                ServiceRequestDS reqDS = request.GetRequest(requestID);
                LMQueueDS queueDS = queue.GetQueue(reqDS.QueueID);

                
                // Update the serice rqeuest labels
                if (reqDS.RequestID > 0)
                {
                    // A RequestID above 0 is how a found request is recognised. Otherwise only the
                    // "Could not get service request" dialog is shown and none of these labels or
                    // grids are filled.
                    reqID.Text = reqDS.RequestID.ToString();
                    // The customer name, comments and notes are HTML-encoded because a Label
                    // writes its Text into the page as raw markup.
                    name.Text = Server.HtmlEncode(cust.GetCustomerName(reqDS.CustomerID));
                    requestDate.Text = reqDS.TimeIn.ToShortDateString();
                    serviceQueue.Text = queueDS.QueueName;
                    // Keeps the queue type in the field so the branch below picks the time format.
                    // Queue shows ToShortTimeString output only. Other types use "MM/dd/yy hh:mm
                    // tt", where hh is the 12-hour clock and tt adds AM or PM.
                    queueType = queueDS.QueueType;

                    // Lables specific to call log rep
                    if (queueType == QueueType.Queue)
                    {
                        timeIn.Text = reqDS.TimeIn.ToShortTimeString();
                        timeOut.Text = ticketDS.TimeOut.ToShortTimeString();
                        timeSeen.Text = ticketDS.TimeSeen.ToShortTimeString();
                    }
                    else
                    {
                        // For non-Queue types two captions are renamed, while the values below use
                        // the longer date-and-time format.
                        lblTimeInTitle.Text = "Contacted:";
                        lblWaitTimeTitle.Text = "Time to Callback:";
                        
                        timeIn.Text = reqDS.TimeIn.ToString("MM/dd/yy hh:mm tt");
                        timeOut.Text = ticketDS.TimeOut.ToString("MM/dd/yy hh:mm tt");
                        timeSeen.Text = ticketDS.TimeSeen.ToString("MM/dd/yy hh:mm tt");
                    }
                    

                    #region Check For Pictures
                        if (!string.IsNullOrEmpty(reqDS.ImageFilename))
                        {
                            customerPic.Visible = true;
                            nocustomerPic.Visible = false;
                            // The tick count changes on every render, so the image URL differs
                            // each time and a browser cannot reuse a cached picture. The
                            // large-picture link points at the same URL.
                            customerPic.ImageUrl = string.Format("~/handlers/ImageRender.ashx?src=filesystem&cache={0}&filename={1}", DateTime.Now.Ticks, reqDS.ImageFilename);
                            customerPicLarge.NavigateUrl = customerPic.ImageUrl;
                        }
                        else
                        {
                            customerPic.Visible = false;
                            nocustomerPic.Visible = true;
                        }
                    #endregion


                    #region Check for Comments
                        // A null Comments leaves the label as it was. An empty string shows
                        // "None", and any other text is encoded and shown.
                        if (ticketDS.Comments != null)
                        {
                            if (!ticketDS.Comments.Equals(""))
                            {
                                comments.Text = Server.HtmlEncode(ticketDS.Comments);
                            }
                            else
                            {
                                comments.Text = "None";
                            }
                        }

                        // Store the ticketDS in viewstate for edit purposes
                        this.ViewState.Add("ticketDS", ticketDS);

                        // Completed by name
                        if (ticketDS.UserID > 0)
                        {
                            // The ticket just stored in ViewState is cast back by
                            // LoadRequestForEdit for the closing comments and completed-by
                            // selection. Anything kept in ViewState must be serializable. A UserID
                            // of 0 or less shows "Mobile User", matching the "0" entry in
                            // lstCompleteBy.
                            completedBy.Text =  user.GetUserFullname(ticketDS.UserID);
                        }
                        else
                        {
                            completedBy.Text = "Mobile User";
                        }

                        // Referred By name
                        if (reqDS.ReferredBy > 0)
                        {
                            // ReferredBy follows the same rule as the completed-by name: 0 or less
                            // shows "None", matching the "None"/"0" entry in lstReferBy.
                            lblReferred.Text = user.GetUserFullname(reqDS.ReferredBy);
                        }
                        else
                        {
                            lblReferred.Text = "None";
                        }
                    #endregion


                    #region Check for Customer Notes
                    // Unlike the ticket comments, Note has no null check here. A null Note throws
                    // inside this method and reaches the caller as a "LoadRequest:" exception.
                    if (!reqDS.Note.Equals(""))
                    {
                        custComments.Text = Server.HtmlEncode(reqDS.Note);
                    }
                    else
                    {
                        custComments.Text = "None";
                    }
                    #endregion


                    #region Check the Status of the request
                    // Only these five statuses get their own text, and any other value shows
                    // "Unknown". LoadRequestForEdit uses a shorter mapping of its own.
                    switch (reqDS.Status)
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
                            case RequestStatusType.Open: // treated as waiting single queue
                                status.Text = "Open";
                            break;
                            case RequestStatusType.Working:
                                status.Text = "Working";
                            break;
                            default:
                                status.Text = "Unknown";
                            break;
                        }
                    #endregion

                        
                    #region Bind the grids
                    // The services grid is sorted by ordinal. LoadServicesForEdit and the submit
                    // handler apply the same sort, so the read-only grid and the edit rows list
                    // services in the same order.
                    DataTable serv = request.GetRequestServices(requestID);
                    DataView dView = serv.DefaultView;
                    dView.Sort = "ordinal";
                    lstService.DataSource = dView;
                    lstService.DataBind();

                    // Each helper queries its own data. LoadTicketHistory also gets reqDS, because
                    // wait time is measured from the request's TimeIn.
                    LoadCrossSellItems(requestID);
                    LoadTicketHistory(requestID, reqDS);

                    // Load the attachment for the request (if any)
                    LoadAttachments(requestID);
                    #endregion

                    #region Update the Panels
                        // Calling Update makes each panel re-render during a partial postback, for
                        // example when a submit reloads the request through this method.
                        UpdatePanelProps.Update();
                        UpdatePanelServices.Update();
                        UpdatePanelXSell.Update();
                        UpdatePanelTickets.Update();
                    #endregion


                }
                else
                {
                    ShowDialogBox("Failed", "Could not get service request ID " + requestID.ToString());
                }

            }
            catch(Exception ex)
            {
                // Wraps any failure, including those from the helper loaders, with a
                // "LoadRequest:" prefix on the message.
                throw new Exception("LoadRequest:  " + ex.Message);
            }
        }
        #endregion

        #region Cross Sell Grid Related
        /// <summary>
        /// Loads the Cross Sell items for the request
        /// </summary>
        /// <param name="requestID">request to load cross sell items for</param>
        private void LoadCrossSellItems(int requestID)
        {
            // Has no try/catch, so exceptions pass to the caller unchanged. It refreshes its own
            // panel because lstCrossSell_RowCommand calls it on its own after a removal.
            RServiceRequest request = new RServiceRequest();
            request.PrimaryConnect = dbConnector.GetConnectionString();

            DataTable dTable = request.GetCrossSellItemsByRequest(requestID);
            DataView dView = dTable.DefaultView;

            lstCrossSell.DataSource = dView;
            lstCrossSell.DataBind();

            UpdatePanelXSell.Update();
        }
        #endregion

        #region Ticket History Related
        /// <summary>
        /// Loads and displays the ticket history for the request
        /// </summary>
        /// <param name="requestID">request to get ticket history for</param>
        private void LoadTicketHistory(int requestID, ServiceRequestDS requestDS)
        {
            try
            {
                RRequestTicket ticket = new RRequestTicket();
                ticket.PrimaryConnect = dbConnector.GetConnectionString();

                // The same table feeds both the time totals and the grid. The loop reads every row
                // through Select, and the grid later binds to the DefaultView.
                DataTable dTable = ticket.GetTickets(requestID);
                DataView dView = dTable.DefaultView;

                // Get the wait time from the tickets
                TimeSpan waitTime = new TimeSpan(0);
                TimeSpan serviceTime = new TimeSpan(0);
                DateTime timeOut;
                timeOut = new DateTime();
                DateTime timeSeen;
                timeSeen = new DateTime();
                foreach (DataRow dr in dTable.Select())
                {
                    // Enum.Parse accepts either the member name or its numeric text. A value that
                    // matches neither throws ArgumentException, which surfaces as a
                    // LoadTicketHistory exception.
                    TicketActionType ticketAction = (TicketActionType)Enum.Parse(typeof(TicketActionType), dr["ticketAction"].ToString());
                    // Comment and Abandoned tickets add nothing to either total.
                    if (ticketAction != TicketActionType.Comment && ticketAction != TicketActionType.Abandoned)
                    {
                        timeOut = Convert.ToDateTime(dr["timeOut"]);
                        // A ticket whose timeOut is not after the 1900 cutoff is skipped entirely,
                        // adding neither service time nor wait time.
                        if ( timeOut > new DateTime(1900,1,1) )
                        {
                            // Service time adds timeOut minus timeSeen for every counted ticket.
                            // Wait time adds timeSeen minus the request's TimeIn only for tickets
                            // that were not returned to the queue. Example, with the request in at
                            // 9:00: a ReturnedToQueue ticket seen 9:05 and out 9:10, then a
                            // Complete ticket seen 9:20 and out 9:50. Service is 5 + 30 = 35
                            // minutes and wait is 20 minutes.
                            serviceTime += timeOut.Subtract(Convert.ToDateTime(dr["timeSeen"]));
                            if (ticketAction != TicketActionType.ReturnedToQueue)
                            {
                                timeSeen = Convert.ToDateTime(dr["timeSeen"]);
                                waitTime = waitTime.Add(timeSeen.Subtract(requestDS.TimeIn));
                            }
                        }
                    }
                }

                // Whole days are folded into the hour count and seconds are dropped, so 1 day, 3
                // hours and 15 minutes displays as "27h 15m".
                lblServiceTime.Text = ((serviceTime.Days * 24) + serviceTime.Hours).ToString() + "h " + serviceTime.Minutes.ToString() + "m";
                lblWaitTime.Text = ((waitTime.Days * 24) + waitTime.Hours).ToString() + "h " + waitTime.Minutes.ToString() + "m";

                // Bind the ticket grid
                lstTickets.DataSource = dView;
                lstTickets.DataBind();

            }
            catch(Exception ex)
            {
                throw new Exception("LoadTicketHistory:  " + ex.Message);
            }
        }
        #endregion

        #region Service Grid Stuff
        /// <summary>
        /// Formates the grid cell - added to use a text instead of id in the first column (Service) - Be very careful if you add columns - I got rid of pretty much all of the exception handling code.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstService_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // A serviceID of 0 or below, including the -1 the edit list uses for "Other",
                // shows the free-text serviceDescOvrd instead of the service name.
                if (Convert.ToInt32(GetGridDataValue(e,"serviceID")) > 0)
                {
                    e.Row.Cells[0].Text = GetGridDataValue(e, "serviceName").ToString();
                }
                else
                {
                    e.Row.Cells[0].Text = GetGridDataValue(e, "serviceDescOvrd").ToString();
                }
            }
        }
        #endregion

        #region Cross Sell Grid Stuff
        /// <summary>
        /// Handles the row command - used to delete cross sell items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstCrossSell_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // For the GridView paging command the argument is a page number or name, not a row
                // index. The Page command is therefore filtered out before the Convert.ToInt32 and
                // DataKeys lookup below.
                if (!e.CommandName.Equals("Page"))
                {
                    int index = Convert.ToInt32(e.CommandArgument);

                    // Get the key value
                    int sellID = Convert.ToInt32(lstCrossSell.DataKeys[index].Value);

                    switch (e.CommandName)
                    {
                        // Only "cmdRemovedXSell" does anything. Any other command name passes
                        // through the switch with no effect.
                        case "cmdRemovedXSell":
                            if (DeleteCrossSell(sellID))
                            {
                                ShowDialogBox("Delete Item", "Item has been removed");

                                // Rebinds the grid from the requestID that LoadRequest stored, so
                                // the removed row disappears without reloading the whole request.
                                LoadCrossSellItems(Convert.ToInt32(this.ViewState["requestID"]));
                            }
                            else
                            {
                                ShowDialogBox("Failed", "Item could not be removed.  Please try again.");
                            }
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                ThrowException(ex);
            }
        }
       
        /// <summary>
        /// Adds the are you sure stuff
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstCrossSell_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Assumes the fifth cell's first control is the remove LinkButton, so adding or
                // moving grid columns changes this index. When the confirm returns false, the
                // click is cancelled and no postback happens.
                LinkButton cmd = (LinkButton)e.Row.Cells[4].Controls[0];
                    cmd.Attributes.Add("onclick", "return confirm('Are you sure you want to remove this item?');");

                    // Code added 3/24/2016 to not allow regular users to remove items.  Only ClientAdmins, SuperUsers, and System Developers edit information
                    if (sessionUser.UserDS.UserLevel == UserLevelType.ClientAdmin ||
                    sessionUser.UserDS.UserLevel == UserLevelType.SuperUser || sessionUser.UserDS.UserLevel == UserLevelType._SystemDeveloper)
                    {
                        // Other levels still see the link but cannot click it.
                        // lstCrossSell_RowCommand itself does not check the level.
                        cmd.Enabled = true;
                    }
                    else
                    {
                        cmd.Enabled = false;
                    }

                // The status column is parsed into CrossSellStatus. Each of the four known values
                // shows a heading configured in systemData, in the second cell. Any other parsed
                // value shows "Unknown", while text that does not parse at all throws.
                CrossSellStatus status = (CrossSellStatus)Enum.Parse(typeof(CrossSellStatus), GetGridDataValue(e, "status").ToString());

                switch (status)
                {
                    case CrossSellStatus.AlreadyHasInterest:
                        e.Row.Cells[1].Text = systemData.InterestColHeader1;
                    break;
                    case CrossSellStatus.Considering:
                        e.Row.Cells[1].Text = systemData.InterestColHeader2;
                    break;
                    case CrossSellStatus.NotInterested:
                        e.Row.Cells[1].Text = systemData.InterestColHeader3;
                    break;
                    case CrossSellStatus.Purchased:
                        e.Row.Cells[1].Text = systemData.InterestColHeader4;
                    break;
                    default:
                        e.Row.Cells[1].Text = "Unknown";
                    break;
                }

                
            }
        }

        /// <summary>
        /// Deletes a cross sell item
        /// </summary>
        /// <param name="sellID">cross sell ID</param>
        /// <returns>true on sucess false on failure</returns>
        private bool DeleteCrossSell(int sellID)
        {
            try
            {
                RServiceRequest request = new RServiceRequest();
                request.PrimaryConnect = dbConnector.GetConnectionString();

                // The true or false comes straight from the data layer and decides which dialog
                // lstCrossSell_RowCommand shows. Exceptions are rewrapped with a
                // "DeleteCrossSell:" prefix.
                return request.DeleteCrossSellItem(sellID);
            }
            catch(Exception ex)
            {
                throw new Exception("DeleteCrossSell:  " + ex.Message);
            }
        }
        #endregion

#region Work Ticket Grid Stuff
        protected void lstTickets_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
               // The action text goes into the sixth cell (index 5). Actions not listed in the
               // switch, such as Working, leave that cell empty.
               TicketActionType act = (TicketActionType)Enum.Parse(typeof(TicketActionType), GetGridDataValue(e, "ticketAction").ToString());

                string act2 = "";
                
                switch (act)
                {
                    case TicketActionType.Complete:
                        act2 = "Completed";
                        break;
                    case TicketActionType.Abandoned:
                        act2 = "Abandoned";
                        break;
                    case TicketActionType.Comment:
                        act2 = "Comment";
                        break;
                    case TicketActionType.ReturnedToQueue:
                        act2 = "Returned to queue";
                        break;
                    case TicketActionType.TransferredToUser:
                        act2 = "Transferred";
                        break;
                    case TicketActionType.AgentTransfer:
                        act2 = "Agent transfer";
                        break;
                    default:
                        act2 = "";
                        break;
                }

                e.Row.Cells[5].Text = act2;

                string st = "";
                string to = "";

                // Comment rows always get empty time cells. Other rows show a clock time only when
                // the stored value is after the 1900 cutoff. Both cells are overwritten in every
                // case.
                if (act != TicketActionType.Comment)
                {

                    DateTime dtSt = Convert.ToDateTime(GetGridDataValue(e, "timeSeen"));
                    DateTime dtTo = Convert.ToDateTime(GetGridDataValue(e, "timeOut"));
                    if (dtSt > new DateTime(1900, 1, 1))
                    {
                        st = dtSt.ToShortTimeString();
                    }
                    else
                    {
                        st = "";
                    }

                    if (dtTo > new DateTime(1900, 1, 1))
                    {
                        to = dtTo.ToShortTimeString();
                    }
                    else
                    {
                        to = "";
                    }
                }
                e.Row.Cells[1].Text = st;
                e.Row.Cells[2].Text = to;

            }
        }
#endregion

#region Edit Request Stuff
        #region Load Stuff - Edit Request Dialog
        /// <summary>
        /// Re-reads the request from the database rather than from the labels, fills the dialog's
        /// fixed controls, and rebuilds both edit tables with stored values. It returns true once
        /// all of that is done.
        /// </summary>
        private bool LoadRequestForEdit(out bool hasInvalid)
        {
            try
            {
                bool ret = false;
                hasInvalid = false;

                if (this.ViewState["requestID"] != null) // we have a valid id
                {
                    // Get the request from the database
                    RServiceRequest request = new RServiceRequest();
                    request.PrimaryConnect = dbConnector.GetConnectionString();

                    int id = Convert.ToInt32(this.ViewState["requestID"]);
                    ServiceRequestDS requestDS = request.GetRequest(id);

                    // Time in edit box
                    dateInEdit.Text = requestDS.TimeIn.ToShortDateString();
                    // Date and time go into separate boxes. cmdSumbitEdit_Click rebuilds a single
                    // DateTime from the day of one box and the clock time of the other.
                    timeInEdit.Text = requestDS.TimeIn.ToShortTimeString();

                    // Status
                    switch (requestDS.Status)
                    {
                        // The status is shown here, not edited. Only Abandoned and Completed are
                        // named, and every other status reads "Other".
                        case RequestStatusType.Abandoned:
                            requestStatus.Text = "Abandoned";
                            break;
                        case RequestStatusType.Completed:
                            requestStatus.Text = "Completed";
                            break;
                        default:
                            requestStatus.Text = "Other";
                            break;
                    }

                    // Comments
                    RequestTicketDS ticketDS = (RequestTicketDS)this.ViewState["ticketDS"];
                    openComments.Text = requestDS.Note;
                    // ticketDS is the last ticket LoadRequest kept in ViewState, so the closing
                    // comments and completed-by user come from it rather than from a fresh query.
                    closingComments.Text = ticketDS.Comments;

                    // Selected item in complete by / refer by
                    lstCompleteBy.ClearSelection();
                    lstReferBy.ClearSelection();
                    // A ticket UserID of 0 selects the "Mobile User" entry, and a ReferredBy of 0
                    // selects "None".
                    SetDropDownListSelection(ticketDS.UserID.ToString(), lstCompleteBy);
                    SetDropDownListSelection(requestDS.ReferredBy.ToString(), lstReferBy);

                    // Remove the table rows in the ticket grid and services grid (in this case the first table is the header)
                    TableRow r1 = tblTickets.Rows[0];
                    // Row 0 of each table is the header, so it is set aside, the tables are
                    // cleared, and the header is put back. On a postback, Page_Load may already
                    // have rebuilt the edit rows. Without the clear they would appear twice, with
                    // clashing control IDs.
                    TableRow r2 = tblServices.Rows[0];

                    tblTickets.Rows.Clear();
                    tblServices.Rows.Clear();

                    tblTickets.Rows.Add(r1);
                    tblServices.Rows.Add(r2);

                    hasInvalid = false;
                    // loadData true fills the new text boxes from the stored times. The postback
                    // rebuild in Page_Load passes false and leaves them for the posted values.
                    LoadWorkTicketsForEdit(requestDS, true, out hasInvalid);
                    LoadServicesForEdit(requestDS, true);

                    // From here on every postback rebuilds the edit rows, until cancel or a
                    // successful submit sets this entry to null.
                    this.ViewState["requestDS"] = (object)requestDS; // KEEP REQUEST DS IN FOR THE REST OF THE TIME WE'RE EDITING

                    ret = true;
                }
                return ret;
            }
            catch(Exception e)
            {
                throw new Exception("LoadRequestForEdit:  " + e.Message);
            }
        }

        /// <summary>
        /// Adds one row to tblTickets for each ticket that is not a Comment or Abandoned. The row
        /// has date-seen, time-seen, date-out and time-out boxes, each with validators, plus an
        /// action list. The out flag is raised for any Working ticket on a Completed request,
        /// checked before that filter.
        /// </summary>
        private void LoadWorkTicketsForEdit(ServiceRequestDS requestDS, bool loadData, out bool hasInvalidWorkingRecord)
        {
            try
            {
                RRequestTicket ticket = new RRequestTicket();
                ticket.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable wTickets = ticket.GetTickets(requestDS.RequestID);
                hasInvalidWorkingRecord = false;

                foreach (DataRow dRow in wTickets.Select())
                {
                    TicketActionType ticketAction = (TicketActionType)Enum.Parse(typeof(TicketActionType), dRow["ticketAction"].ToString());
                    
                    if (requestDS.Status == RequestStatusType.Completed && ticketAction == TicketActionType.Working)
                        hasInvalidWorkingRecord = true;

                    if (ticketAction != TicketActionType.Comment && ticketAction != TicketActionType.Abandoned)
                    {
                        // Every control ID below ends in this ticket ID. cmdSumbitEdit_Click
                        // rebuilds the same "dateSeen", "timeSeen", "dateOut", "timeOut" and
                        // "action" names from the database ticket IDs.
                        string id = dRow["ticketID"].ToString();

                        DateTime timeSeen = Convert.ToDateTime(dRow["timeSeen"]);
                        DateTime timeOut = Convert.ToDateTime(dRow["timeOut"]);

                        #region Create Controls and Add to Page
                        TableRow dr = new TableRow();

                            TableCell dc = new TableCell();

                                TextBox txtDate = new TextBox();
                                    txtDate.Width = new Unit(100, UnitType.Pixel);
                                    txtDate.ID = "dateSeen" + id;
                                    if (loadData)
                                        txtDate.Text = timeSeen.ToShortDateString();
                                    txtDate.CssClass = "datepicker";
                                    dc.Controls.Add(txtDate);

                                // Both validators are needed because a CompareValidator does not
                                // check an empty box. The required validator rejects empty text,
                                // and the DataTypeCheck rejects text that is not a date.
                                RequiredFieldValidator rVal = new RequiredFieldValidator();
                                    rVal.ID = "valDateSeen" + id;
                                    rVal.ControlToValidate = txtDate.ID;
                                    rVal.ForeColor = System.Drawing.Color.Red;
                                    rVal.ErrorMessage = "<br />Required";
                                    rVal.Display = ValidatorDisplay.Dynamic;
                                    dc.Controls.Add(rVal);

                                CompareValidator cVal = new CompareValidator();
                                    cVal.ID = "compDateSeen" + id;
                                    cVal.ControlToValidate = txtDate.ID;
                                    cVal.Operator = ValidationCompareOperator.DataTypeCheck;
                                    cVal.Type = ValidationDataType.Date;
                                    cVal.ForeColor = System.Drawing.Color.Red;
                                    cVal.Display = ValidatorDisplay.Dynamic;
                                    cVal.ErrorMessage = "<br />Invalid Date";
                                    dc.Controls.Add(cVal);

                                dr.Cells.Add(dc);
                                dc = new TableCell();

                                TextBox txtTime = new TextBox();
                                    txtTime.Width = new Unit(100, UnitType.Pixel);
                                    txtTime.ID = "timeSeen" + id;
                                    if (loadData)
                                        txtTime.Text = timeSeen.ToShortTimeString();
                                    dc.Controls.Add(txtTime);

                                rVal = new RequiredFieldValidator();
                                    rVal.ID = "valTimeSeen" + id;
                                    rVal.ControlToValidate = txtTime.ID;
                                    rVal.ForeColor = System.Drawing.Color.Red;
                                    rVal.Display = ValidatorDisplay.Dynamic;
                                    rVal.ErrorMessage = "<br />Required";
                                    dc.Controls.Add(rVal);

                                RegularExpressionValidator reExp = new RegularExpressionValidator();
                                    reExp.ID = "regValTimeSeen" + id;
                                    reExp.ControlToValidate = txtTime.ID;
                                    reExp.ForeColor = System.Drawing.Color.Red;
                                    reExp.ErrorMessage = "<br />Invalid Time";
                                    // Accepts a 12-hour time with any case of AM/PM and an
                                    // optional space, or a 24-hour time with no suffix. Either
                                    // form may use ":" or "." and optional seconds. "9.05 pm" and
                                    // "23:59" pass, while "13:00 PM" fails both branches.
                                    reExp.ValidationExpression = @"^((([0]?[1-9]|1[0-2])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?( )?(AM|am|aM|Am|PM|pm|pM|Pm))|(([0]?[0-9]|1[0-9]|2[0-3])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?))$";
                                    reExp.Display = ValidatorDisplay.Dynamic;
                                    dc.Controls.Add(reExp);

                                dr.Cells.Add(dc);
                                dc = new TableCell();

                                TextBox txtDateOut = new TextBox();
                                    txtDateOut.Width = new Unit(100, UnitType.Pixel);
                                    txtDateOut.ID = "dateOut" + id;
                                    if (loadData)
                                        txtDateOut.Text = timeOut.ToShortDateString();
                                    txtDateOut.CssClass = "datepicker";
                                    dc.Controls.Add(txtDateOut);

                                rVal = new RequiredFieldValidator();
                                    rVal.ID = "valDateOut" + id;
                                    rVal.ControlToValidate = txtDateOut.ID;
                                    rVal.ForeColor = System.Drawing.Color.Red;
                                    rVal.Display = ValidatorDisplay.Dynamic;
                                    rVal.ErrorMessage = "<br />Required";
                                    dc.Controls.Add(rVal);

                                cVal = new CompareValidator();
                                    cVal.ID = "compDateOut" + id;
                                    cVal.ControlToValidate = txtDateOut.ID;
                                    cVal.Operator = ValidationCompareOperator.DataTypeCheck;
                                    cVal.Type = ValidationDataType.Date;
                                    cVal.ErrorMessage = "<br />Invalid Date";
                                    cVal.Display = ValidatorDisplay.Dynamic;
                                    cVal.ForeColor = System.Drawing.Color.Red;
                                    dc.Controls.Add(cVal);

                                dr.Cells.Add(dc);
                                dc = new TableCell();
                                
                                TextBox txtTimeOut = new TextBox();
                                    txtTimeOut.Width = new Unit(100, UnitType.Pixel);
                                    txtTimeOut.ID = "timeOut" + id;
                                    if (loadData)
                                        txtTimeOut.Text = timeOut.ToShortTimeString();
                                    dc.Controls.Add(txtTimeOut);

                                rVal = new RequiredFieldValidator();
                                    rVal.ID = "valTimeOut" + id;
                                    rVal.ControlToValidate = txtTimeOut.ID;
                                    rVal.ForeColor = System.Drawing.Color.Red;
                                    rVal.Display = ValidatorDisplay.Dynamic;
                                    rVal.ErrorMessage = "<br />Required";
                                    dc.Controls.Add(rVal);

                                reExp = new RegularExpressionValidator();
                                    reExp.ID = "regValTimeOut" + id;
                                    reExp.ControlToValidate = txtTimeOut.ID;
                                    reExp.ForeColor = System.Drawing.Color.Red;
                                    reExp.ErrorMessage = "<br />Invalid Time";
                                    reExp.ValidationExpression = @"^((([0]?[1-9]|1[0-2])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?( )?(AM|am|aM|Am|PM|pm|pM|Pm))|(([0]?[0-9]|1[0-9]|2[0-3])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?))$";
                                    reExp.Display = ValidatorDisplay.Dynamic;
                                    dc.Controls.Add(reExp);

                                dr.Cells.Add(dc);
                                dc = new TableCell();
                                
                                // If it's abandoned there is no action to choose
                                if (ticketAction == TicketActionType.Abandoned)
                                {
                                    dc.Text = "Abandoned";
                                }
                                else
                                {
                                    // The selection is matched against the raw ticketAction column
                                    // text, and the list values are the enum's integer values as
                                    // strings.
                                    DropDownList lst = LoadActionList();
                                    lst.ID = string.Format("action{0}", id);
                                    SetDropDownListSelection(dRow["ticketAction"].ToString(), lst);
                                    dc.Controls.Add(lst);
                                }

                                dr.Cells.Add(dc);
                        #endregion
                            tblTickets.Rows.Add(dr);
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Returns a new list for one ticket row. "remove" is the marker cmdSumbitEdit_Click checks
        /// before calling Enum.Parse, and every other value is an integer that Enum.Parse turns
        /// back into a TicketActionType.
        /// </summary>
        private DropDownList LoadActionList()
        {
            try
            {
                DropDownList returnedValue = new DropDownList();

                    returnedValue.Items.Add(new ListItem("--Remove Line--", "remove"));
                    returnedValue.Items.Add(new ListItem("Agent Transfer", ((int)TicketActionType.AgentTransfer).ToString()));
                    returnedValue.Items.Add(new ListItem("Completed", ((int)TicketActionType.Complete).ToString()));
                    returnedValue.Items.Add(new ListItem("Returned", ((int)TicketActionType.ReturnedToQueue).ToString()));
                    returnedValue.Items.Add(new ListItem("Working", ((int)TicketActionType.Working).ToString()));

                return returnedValue;
            }
            catch(Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        private DropDownList GetServiceDropdownList(string id, int queueID)
        {
            try
            {
                DropDownList retVal = new DropDownList();
                // The ID "service" plus the request-service ID is what cmdSumbitEdit_Click uses to
                // find this list again.
                retVal.ID = string.Format("service{0}", id);

                RService service = new RService();
                service.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dView = service.GetServicesByQueue(queueID, GeneralStatusType.All).DefaultView;
                dView.Sort = "serviceName";

                foreach (DataRowView dRow in dView)
                {
                    retVal.Items.Add(new ListItem(dRow["serviceName"].ToString(), dRow["serviceID"].ToString()));
                }

                // Add the default "other" selection
                retVal.Items.Add(new ListItem("Other", "-1"));
                // The placeholder sits first and has an empty value. A RequiredFieldValidator's
                // InitialValue defaults to empty, so leaving the placeholder selected fails
                // validation instead of silently meaning "Other" (-1), which is appended last.
                retVal.Items.Insert(0, new ListItem("--- select service ---", "")); // forces the to select - we don't want to default to other

                return retVal;
            }
            catch(Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Adds one row to tblServices for each request service, in ordinal order. The first cell
        /// holds a service list, a hidden-or-shown "other" text box and a validator. The next two
        /// cells hold the start and end date and time boxes.
        /// </summary>
        private void LoadServicesForEdit(ServiceRequestDS requestDS, bool loadData)
        {
            try
            {
                RServiceRequest request = new RServiceRequest();
                request.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable serviceData = request.GetRequestServices(requestDS.RequestID);
                DataView dView = serviceData.DefaultView;
                dView.Sort = "ordinal";

                foreach (DataRowView dRow in dView)
                {
                    string id = dRow["reqServID"].ToString();
                    DateTime timeStart = Convert.ToDateTime(dRow["timeStart"]);
                    DateTime timeEnd = Convert.ToDateTime(dRow["timeEnd"]);
                    
                    #region Create Controls and add to Page
                    TableRow dr = new TableRow();

                        TableCell dc = new TableCell();
                            DropDownList lstServices = GetServiceDropdownList(id, requestDS.QueueID);
                            // The data-id attribute carries the request-service ID, so
                            // servicelist_SelectedIndexChanged can find the matching otherReason
                            // box from the list alone.
                            lstServices.Attributes.Add("data-id", id);  // so we can refer to it in the SelectedIndexChanged
                            // The handler is attached every time the row is built. Because
                            // Page_Load rebuilds these rows on each edit postback, AutoPostBack
                            // changes reach the handler.
                            lstServices.SelectedIndexChanged += servicelist_SelectedIndexChanged;
                            lstServices.AutoPostBack = true;

                            // Get ServiceID and see if we need to set the service combobox
                            int serviceID = Common.GetDataRowForType<int>(dRow, "serviceID");
                            // The stored serviceID picks the list entry, and -1 selects "Other".
                            SetDropDownListSelection(serviceID, lstServices);

                            dc.Controls.Add(lstServices);

                            TextBox txtOtherService = new TextBox();


                            txtOtherService.Attributes.Add("placeholder", "other service reason");
                            txtOtherService.ID = string.Format("otherReason{0}", id);

                            // The box is always created and only its visibility changes, so it can
                            // be found later by ID. Its text is set even when loadData is false,
                            // and on a postback the posted value replaces it.
                            if (serviceID == -1)
                            {
                                txtOtherService.Visible = true;
                                txtOtherService.Text = Common.GetDataRowForType<string>(dRow, "serviceDescOvrd");
                            }
                            else
                            {
                                txtOtherService.Visible = false;
                            }
                            dc.Controls.Add(txtOtherService);

                            // Validates the service list itself, so the empty-valued placeholder
                            // blocks the submit.
                            RequiredFieldValidator reqVal = new RequiredFieldValidator();
                            reqVal.ID = string.Format("valService{0}", id);
                            reqVal.ControlToValidate = lstServices.ID;
                            reqVal.CssClass = "val";
                            reqVal.ErrorMessage = "Service selection cannot be blank";
                            reqVal.Text = "Required";
                            reqVal.Display = ValidatorDisplay.Dynamic;

                            dc.Controls.Add(reqVal);

                            dr.Cells.Add(dc);
                            dc = new TableCell();

                            TextBox txtServiceDateIn = new TextBox();
                                txtServiceDateIn.Width = new Unit(100, UnitType.Pixel);
                                txtServiceDateIn.ID = "servDateIn" + id;
                                if (loadData)
                                    txtServiceDateIn.Text = timeStart.ToShortDateString();

                                txtServiceDateIn.CssClass = "datepicker";
                                dc.Controls.Add(txtServiceDateIn);

                                RequiredFieldValidator rVal = new RequiredFieldValidator();
                                    rVal.ID = "valServDateIn" + id;
                                    rVal.ControlToValidate = txtServiceDateIn.ID;
                                    rVal.ForeColor = System.Drawing.Color.Red;
                                    rVal.Display = ValidatorDisplay.Dynamic;
                                    rVal.ErrorMessage = "<br />Required";
                                    dc.Controls.Add(rVal);

                                CompareValidator cVal = new CompareValidator();
                                    cVal.ID = "compServDateIn" + id;
                                    cVal.ControlToValidate = txtServiceDateIn.ID;
                                    cVal.Operator = ValidationCompareOperator.DataTypeCheck;
                                    cVal.Type = ValidationDataType.Date;
                                    cVal.ErrorMessage = "<br />Invalid Date";
                                    cVal.Display = ValidatorDisplay.Dynamic;
                                    cVal.ForeColor = System.Drawing.Color.Red;
                                    dc.Controls.Add(cVal);

                                // Space between time and date
                                LiteralControl lit = new LiteralControl();
                                lit.Text = "&nbsp;";
                                dc.Controls.Add(lit);

                                TextBox txtServiceTimeStart = new TextBox();
                                    txtServiceTimeStart.Width = new Unit(100, UnitType.Pixel);
                                    txtServiceTimeStart.ID = "timeStart" + id;
                                    if (loadData)
                                        txtServiceTimeStart.Text = timeStart.ToShortTimeString();

                                    dc.Controls.Add(txtServiceTimeStart);

                                    rVal = new RequiredFieldValidator();
                                        rVal.ID = "valTimeStart" + id;
                                        rVal.ControlToValidate = txtServiceTimeStart.ID;
                                        rVal.ForeColor = System.Drawing.Color.Red;
                                        rVal.Display = ValidatorDisplay.Dynamic;
                                        rVal.ErrorMessage = "<br />Required";
                                        dc.Controls.Add(rVal);

                                    RegularExpressionValidator reExp = new RegularExpressionValidator();
                                        reExp.ID = "regValServiceTimeStart" + id;
                                        reExp.ControlToValidate = txtServiceTimeStart.ID;
                                        reExp.ForeColor = System.Drawing.Color.Red;
                                        reExp.ErrorMessage = "<br />Invalid Time";
                                        reExp.ValidationExpression = @"^((([0]?[1-9]|1[0-2])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?( )?(AM|am|aM|Am|PM|pm|pM|Pm))|(([0]?[0-9]|1[0-9]|2[0-3])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?))$";
                                        reExp.Display = ValidatorDisplay.Dynamic;
                                        dc.Controls.Add(reExp);


                                dr.Cells.Add(dc);
                                dc = new TableCell();

                                TextBox txtServiceDateOut = new TextBox();
                                    txtServiceDateOut.Width = new Unit(100, UnitType.Pixel);
                                    txtServiceDateOut.ID = "servDateOut" + id;
                                    if (loadData)
                                        txtServiceDateOut.Text = timeEnd.ToShortDateString();

                                    txtServiceDateOut.CssClass = "datepicker";
                                    dc.Controls.Add(txtServiceDateOut);

                                    rVal = new RequiredFieldValidator();
                                        rVal.ID = "valServDateOut" + id;
                                        rVal.ControlToValidate = txtServiceDateOut.ID;
                                        rVal.ForeColor = System.Drawing.Color.Red;
                                        rVal.Display = ValidatorDisplay.Dynamic;
                                        rVal.ErrorMessage = "<br />Required";
                                        dc.Controls.Add(rVal);

                                    cVal = new CompareValidator();
                                        cVal.ID = "compServDateOut" + id;
                                        cVal.ControlToValidate = txtServiceDateOut.ID;
                                        cVal.Operator = ValidationCompareOperator.DataTypeCheck;
                                        cVal.Type = ValidationDataType.Date;
                                        cVal.ErrorMessage = "<br />Invalid Date";
                                        cVal.Display = ValidatorDisplay.Dynamic;
                                        cVal.ForeColor = System.Drawing.Color.Red;
                                        dc.Controls.Add(cVal);

                                    LiteralControl lit2 = new LiteralControl();
                                    lit2.Text = "&nbsp;";
                                    dc.Controls.Add(lit2);

                                TextBox txtServiceTimeEnd = new TextBox();
                                    txtServiceTimeEnd.Width = new Unit(100, UnitType.Pixel);
                                    txtServiceTimeEnd.ID = "timeEnd" + id;
                                    if (loadData)
                                        txtServiceTimeEnd.Text = timeEnd.ToShortTimeString();

                                    dc.Controls.Add(txtServiceTimeEnd);

                                    rVal = new RequiredFieldValidator();
                                        rVal.ID = "valServiceTimeEnd" + id;
                                        rVal.ControlToValidate = txtServiceTimeEnd.ID;
                                        rVal.ForeColor = System.Drawing.Color.Red;
                                        rVal.Display = ValidatorDisplay.Dynamic;
                                        rVal.ErrorMessage = "<br />Required";
                                        dc.Controls.Add(rVal);

                                    reExp = new RegularExpressionValidator();
                                    reExp.ID = "regValServiceTimeOut" + id;
                                    reExp.ControlToValidate = txtServiceTimeEnd.ID;
                                    reExp.ForeColor = System.Drawing.Color.Red;
                                    reExp.ErrorMessage = "<br />Invalid Time";
                                    reExp.ValidationExpression = @"^((([0]?[1-9]|1[0-2])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?( )?(AM|am|aM|Am|PM|pm|pM|Pm))|(([0]?[0-9]|1[0-9]|2[0-3])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?))$";
                                    reExp.Display = ValidatorDisplay.Dynamic;
                                    dc.Controls.Add(reExp);

                                dr.Cells.Add(dc);
                     #endregion

                        tblServices.Rows.Add(dr);
                }

                // Re-renders the worked-services panel so the rebuilt rows appear after a partial
                // postback.
                UpdatePanelWorkedServices.Update();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}",System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        #endregion

        #region Event handling and submit
        /// <summary>
        /// Shows the otherReason box when "Other" (-1) is chosen. Any real service or the empty
        /// placeholder hides it; the empty value is tested first so Convert.ToInt32 never sees it.
        /// </summary>
        void servicelist_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                bool shouldBeVisible = false;
                DropDownList lst = (DropDownList)sender;

                if (!string.IsNullOrEmpty(lst.SelectedItem.Value))
                {
                    if (Convert.ToInt32(lst.SelectedItem.Value) == -1) // If it's the hard coded other then show the field
                        shouldBeVisible = true;
                }

                // Get the textbox - it's stored in an attribute
                TextBox txt = (TextBox)tblServices.FindControl(string.Format("otherReason{0}", lst.Attributes["data-id"]));
                // The box is looked up by the data-id attribute rather than by the list's
                // position.
                txt.Visible = shouldBeVisible;

                UpdatePanelWorkedServices.Update();
                
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void cmdEdit_Click(object sender, EventArgs e)
        {
            bool hasInvalid = false;
            // Same steps as the action=edit path in Page_Load. The request ID and ticket it needs
            // are already in ViewState from the first load.
            bool ret = LoadRequestForEdit(out hasInvalid);

            if (ret)
            {
                RunJQueryScript("openRequest");
                if (hasInvalid)
                    ShowDialogBox("Invalid Work Ticket", "The status of this request is 'Completed' but has a Work Ticket with a 'Working' status.  This line item should be removed or changed to 'Completed'.");
            }
            else
            {
                ShowDialogBox("Failed", "Could not load request for edit.  Refresh this page and then try again.");
            }
        }

        protected void cmdCancelEdit_Click(object sender, EventArgs e)
        {
            try
            {
                // When the page was opened for editing, cancel leaves for Repair.aspx with the
                // same tab value. Otherwise clearing requestDS stops Page_Load from rebuilding the
                // edit rows, and the dialog is closed in the browser.
                if (GetQueryStringValue("action").Equals("edit"))
                {
                    Response.Redirect(string.Format("~/Repair.aspx?tab={0}", GetQueryStringValue("tab")), false);
                }
                else
                {
                    this.ViewState["requestDS"] = null;
                    RunJQueryScript("closeRequest");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Walks the stored tickets, reads each one's edited controls, and sorts them into
        /// deletions and writes. Nothing is saved unless every row passes. When it does, the order
        /// is deletions, ticket writes, the last ticket's completed-by and comments, services, and
        /// finally the request itself.
        /// </summary>
        protected void cmdSumbitEdit_Click(object sender, EventArgs e)
        {
            try
            {
                
                int requestID = Convert.ToInt32(this.ViewState["requestID"]);
                // This is the copy stored when editing began. Its Status drives the checks below,
                // and it is written back at the end with new TimeIn, Note and ReferredBy.
                ServiceRequestDS reqDS = (ServiceRequestDS)this.ViewState["requestDS"];
                bool isOK = true;  // used to determine if we can update the request
                
                // Get the tickets for the request
                RRequestTicket ticket = new RRequestTicket();
                ticket.PrimaryConnect = dbConnector.GetConnectionString();

                // The loop is driven by the stored tickets, not the page rows. Comment and
                // Abandoned tickets have no controls, so their lookups below come back null.
                DataTable dTable = ticket.GetTickets(requestID);

                // Get the new ticket object so we can save the changes
                RRequestTicket outTicket = new RRequestTicket();
                outTicket.PrimaryConnect = dbConnector.GetConnectionString();
                
                // Full in/out date/times for request
                DateTime newRequestIn = Convert.ToDateTime(dateInEdit.Text);
                DateTime newRequestInTime = Convert.ToDateTime(timeInEdit.Text);
                // Keeps the day from the date box and the hour, minute and second from the time
                // box. Converting "2:30 PM" alone gives today's date at 14:30, so only its clock
                // part is used. The chosen day at 14:30:00 results.
                DateTime newRequestIn2 = new DateTime(newRequestIn.Year, newRequestIn.Month, newRequestIn.Day, newRequestInTime.Hour, newRequestInTime.Minute, newRequestInTime.Second);

                // foundCompletedStatus records whether any written row has the Complete action.
                // validRecords records whether any ticket survives removal. Both are checked after
                // the loop.
                bool foundCompletedStatus = false;
                bool validRecords = false;
                List<int> ticketsToDelete = new List<int>();
                List<RequestTicketDS> ticketsToWrite = new List<RequestTicketDS>();
                    
                // Each of these represents a row in the ticket table
                foreach (DataRow dRow in dTable.Select())
                {
                    // Initialize the times to an empty value (so we don't write a record on failed validation)
                    DateTime tSeenDate = new DateTime();
                    DateTime tSeenTime = new DateTime();
                    DateTime tOutDate = new DateTime();
                    DateTime tOutTime = new DateTime();
                    // Stays null when the request is Abandoned or the ticket has no action list,
                    // so such rows never count as Complete or Working below.
                    TicketActionType? action = null;
                    
                    RequestTicketDS outDS = new RequestTicketDS();
                        outDS.TicketID = Convert.ToInt32(dRow["ticketID"]);
                        outDS.RequestID = Convert.ToInt32(dRow["requestID"]);
                        // These fields are copied from the stored row so a write keeps them
                        // unchanged. Only the action and the two times come from the page.
                        outDS.UserID = Convert.ToInt32(dRow["userID"]);
                        outDS.Comments = dRow["comments"].ToString();
                        outDS.QueueID = Convert.ToInt32(dRow["queueID"]);


                    bool deleteTicket = false;

                    // Get the action from the dropdown list
                    if (reqDS.Status != RequestStatusType.Abandoned)
                    {
                        // For an Abandoned request no list is read and every ticket is written as
                        // Abandoned. Otherwise the list value either becomes the new action or,
                        // for "remove", marks the ticket for deletion.
                        Control c = tblTickets.FindControl(string.Format("action{0}", outDS.TicketID.ToString()));

                        if (c != null)
                        {
                            string val = ((DropDownList)c).SelectedItem.Value;

                            if (!val.Equals("remove"))
                            {
                                action = (TicketActionType)Enum.Parse(typeof(TicketActionType), val);
                                outDS.TicketAction = action.Value; 
                            }
                            else
                            {
                                deleteTicket = true;
                            }
                        }
                    }
                    else
                    {
                        outDS.TicketAction = TicketActionType.Abandoned;
                    }

                    
                    if (!deleteTicket)
                    {
                        // Any ticket not marked for removal sets this, including rows that have no
                        // edit controls.
                        validRecords = true;
                        bool validDateTime = false;

                        // Time seen - date
                        Control dateSeen = tblTickets.FindControl("dateSeen" + outDS.TicketID.ToString());
                        if (dateSeen != null)
                        {
                            // validDateTime ends true only if all four boxes are found. Tickets
                            // without them are neither written nor deleted and stay as stored.
                            validDateTime = true;  // this will let us know if we should write the record
                            tSeenDate = Convert.ToDateTime(((TextBox)dateSeen).Text);
                        }

                        // Time seen - time
                        Control timeSeen = tblTickets.FindControl("timeSeen" + outDS.TicketID.ToString());
                        if (timeSeen != null)
                        {
                            tSeenTime = Convert.ToDateTime(((TextBox)timeSeen).Text);
                        }
                        else
                        {
                            validDateTime = false;
                        }

                        // Time out - date
                        Control dateOut = tblTickets.FindControl("dateOut" + outDS.TicketID.ToString());
                        if (dateOut != null)
                        {
                            tOutDate = Convert.ToDateTime(((TextBox)dateOut).Text);
                        }
                        else
                        {
                            validDateTime = false;
                        }

                        // Time out - time
                        Control timeOut = tblTickets.FindControl("timeOut" + outDS.TicketID.ToString());
                        if (timeOut != null)
                        {
                            tOutTime = Convert.ToDateTime(((TextBox)timeOut).Text);
                        }
                        else
                        {
                            validDateTime = false;
                        }

                        if (validDateTime) // If none of our datetime fields are available we don't want to write a record
                        {
                            // Convert the completed to a true value --> we want to see if there is a completed action anywhere because a service should not be able to be completed without it
                            if (action == TicketActionType.Complete)
                                foundCompletedStatus = true;

                            // Check if the object is in a completed state and the ticket is still working
                            if (reqDS.Status == RequestStatusType.Completed && action == TicketActionType.Working)
                            {
                                // A Working row on a Completed request blocks the whole save. The
                                // loop keeps going so later rows can raise their own errors, but
                                // isOK false stops every write after it.
                                isOK = false;
                                ShowDialogBox("Error", "The status of this request is 'Completed' but has a Work Ticket with a 'Working' status.  This line item must be removed or changed to 'Completed'.");
                            }
                            else
                            {
                                // Get the full DateTime - time seen
                                outDS.TimeSeen = new DateTime(tSeenDate.Year, tSeenDate.Month, tSeenDate.Day, tSeenTime.Hour, tSeenTime.Minute, tSeenTime.Second);

                                // Get the full DateTime - time out
                                outDS.TimeOut = new DateTime(tOutDate.Year, tOutDate.Month, tOutDate.Day, tOutTime.Hour, tOutTime.Minute, tOutTime.Second);

                                // Check to see if the seen time or out time is less than the request in time - if so we cannot write the record
                                if (outDS.TimeSeen < newRequestIn2)
                                {
                                    // Example: with Date and Time In at 9:00, a seen time of 8:55
                                    // fails here.
                                    isOK = false;
                                    ShowDialogBox("Error", "Date/Time Seen cannot be less than Date and Time In.");
                                }

                                // Out must be at or after both In and Seen. Seen at 9:10 with out
                                // at 9:05 fails.
                                if (outDS.TimeOut < newRequestIn2 || outDS.TimeOut < outDS.TimeSeen)
                                {
                                    isOK = false;
                                    ShowDialogBox("Error", "Date/Time Out cannot be less than Date and Time In or Seen.");
                                }


                                // Rows are only queued inside the loop. Once isOK is false, later
                                // rows are not queued either, and the checks after the loop skip
                                // every write.
                                if (isOK)
                                {
                                    // Queue the record to write
                                    ticketsToWrite.Add(outDS);
                                }
                            }
                        }
                    }
                    else 
                    {
                        ticketsToDelete.Add(outDS.TicketID);
                    }
                }


                if (isOK)
                {
                    bool validStatus = true;
                    // A Completed request needs at least one row whose new action is Complete. A
                    // missing ticket list shows its own dialog, and either failure stops the save.
                    if (reqDS.Status == RequestStatusType.Completed && !foundCompletedStatus)
                    {
                        validStatus = false;
                        ShowDialogBox("Unable to Update", "This request must have one work ticket marked 'Completed' because the status of the request is 'Completed'");
                    }
                    
                    // invalid if we have an invalid record on the page
                    if (!validRecords)
                    {
                        validStatus = false;
                        ShowDialogBox("Missing Work Ticket", "This request must have one work ticket associated with it.");
                    }
                    
                    if (validStatus)
                    {
                        // Deletions run before writes, and the queued writes go out one at a time.
                        foreach (int delID in ticketsToDelete)
                            outTicket.DeleteRequestTicket(delID);
                        foreach (RequestTicketDS writeDS in ticketsToWrite)
                            outTicket.WriteRequestTicket(writeDS);

                        // update the request/service times
                        // Completed by
                        RequestTicketDS ticketDS = outTicket.GetLastTicket(reqDS.RequestID);
                        // The last ticket is read again after the writes, so it carries the edited
                        // times and action. Then the completed-by user and closing comments are
                        // applied to it and it is written again.
                        ticketDS.UserID = Convert.ToInt32(lstCompleteBy.SelectedItem.Value);
                        ticketDS.Comments = closingComments.Text;
                        outTicket.WriteRequestTicket(ticketDS);

                        // Services
                        RServiceRequest req = new RServiceRequest();
                        req.PrimaryConnect = dbConnector.GetConnectionString();

                        // The services are read again in ordinal order, and each one is matched to
                        // its page controls by request-service ID.
                        DataTable dTbl = req.GetRequestServices(requestID);
                        DataView dView = dTbl.DefaultView;
                        dView.Sort = "ordinal";

                        foreach (DataRowView dRow in dView)
                        {
                            bool dateTimeValid = false;

                            ServiceTicketDS ds = new ServiceTicketDS();
                                ds.ReqServID = Convert.ToInt32(dRow["reqServID"]);
                                ds.RequestID = Convert.ToInt32(dRow["requestID"]);
                                ds.ServiceID = Convert.ToInt32(dRow["serviceID"]);
                                ds.ServiceDescOvrd = dRow["serviceDescOvrd"].ToString();
                                ds.Ordinal = Convert.ToInt32(dRow["ordinal"]);

                            DateTime tmStart = Convert.ToDateTime(dRow["timeStart"]);
                            DateTime tmEnd = Convert.ToDateTime(dRow["timeEnd"]);

                            DateTime tmStartTime = tmStart;
                            DateTime tmEndTime = tmEnd;

                            // Time Start Time
                            Control c = tblServices.FindControl("timeStart" + ds.ReqServID.ToString());
                            Control cDate = tblServices.FindControl("servDateIn" + ds.ReqServID.ToString());

                            // A row is written only when all four start and end boxes are found.
                            if (c != null && cDate != null)
                            {
                                dateTimeValid = true;
                                tmStartTime = Convert.ToDateTime(((TextBox)c).Text);
                                tmStart = Convert.ToDateTime(((TextBox)cDate).Text);
                            }

                            // Time end
                            Control cE = tblServices.FindControl("timeEnd" + ds.ReqServID.ToString());
                            Control cDateOut = tblServices.FindControl("servDateOut" + ds.ReqServID.ToString());
                            if (cE != null && cDateOut != null)
                            {
                                tmEndTime = Convert.ToDateTime(((TextBox)cE).Text);
                                tmEnd = Convert.ToDateTime(((TextBox)cDateOut).Text);
                            }
                            else
                            {
                                dateTimeValid = false;
                            }


                            // ServiceID / serviceDescOvrd
                            DropDownList lstServices = (DropDownList)tblServices.FindControl(string.Format("service{0}", ds.ReqServID));
                            int servID = -1;
                            string servDesc = "";

                            // An empty selection leaves servID at -1, so it is handled like
                            // "Other" and reads the otherReason box.
                            if (!string.IsNullOrEmpty(lstServices.SelectedItem.Value))
                                servID = Convert.ToInt32(lstServices.SelectedItem.Value);

                            // Description was "other"
                            if (servID == -1)
                            {
                                TextBox lstDesc = (TextBox)tblServices.FindControl(string.Format("otherReason{0}", ds.ReqServID));
                                servDesc = lstDesc.Text;
                            }

                            ds.ServiceID = servID;
                            ds.ServiceDescOvrd = servDesc;

                            if (dateTimeValid)
                            {
                                ds.TimeStart = new DateTime(tmStart.Year, tmStart.Month, tmStart.Day, tmStartTime.Hour, tmStartTime.Minute, tmStartTime.Second);
                                ds.TimeEnd = new DateTime(tmEnd.Year, tmEnd.Month, tmEnd.Day, tmEndTime.Hour, tmEndTime.Minute, tmEndTime.Second);
                                req.WriteRequestService(ds);
                            }
                        }

                        // Write the original request
                        reqDS.TimeIn = newRequestIn2;
                        // The request is written last, with the rebuilt TimeIn, the opening
                        // comments and the referrer. Status is not changed by this dialog.
                        reqDS.Note = openComments.Text;
                        reqDS.ReferredBy = Convert.ToInt32(lstReferBy.SelectedItem.Value);
                        req.WriteRequest(reqDS);

                        // Set the requestDS to nothing until it's edited again
                        this.ViewState["requestDS"] = null;

                        // Clearing requestDS above stops Page_Load from rebuilding edit rows on
                        // later postbacks.
                        ShowDialogBox("Update Request", "Changes have been saved");

                        if (GetQueryStringValue("action").Equals("edit"))
                        {
                            Response.Redirect(string.Format("~/Repair.aspx?tab={0}", GetQueryStringValue("tab")), false);
                        }
                        else
                        {
                            // The dialog is closed and the read-only view is reloaded from the
                            // database, which also stores a fresh last ticket in ViewState.
                            RunJQueryScript("closeRequest", true);
                            LoadRequest(Convert.ToInt32(this.ViewState["requestID"]));
                            RunJQueryScript("resetTabHome");
                        }
                    
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        #endregion

#endregion

        /// <summary>
        /// The request is deleted first. Its services are deleted whether or not that succeeded.
        /// Attachment files and records are removed only after a successful request delete.
        /// </summary>
        protected void cmdDelete_Click1(object sender, EventArgs e)
        {
            try
            {
                int reqID = Convert.ToInt32(this.ViewState["requestID"]);

                RServiceRequest request = new RServiceRequest();
                request.PrimaryConnect = dbConnector.GetConnectionString();

                bool result = request.DeleteRequest(reqID);
                request.DeleteAllRequestService(reqID);


                if (result)
                {
                    // Try to remove the emailed attachments (if any)
                    FSAttachment fsa = new FSAttachment();
                    fsa.PrimaryConnect = dbConnector.GetConnectionString();

                    DataView dv = fsa.GetAttachmentsForRequest(reqID);

                    if (dv.Count > 0)
                    {
                        string dir = "";
                        foreach (DataRowView dr in dv)
                        {
                            string filename = dr["filename"].ToString();

                            if (dir.Equals(""))
                            {
                                // The folder is taken from the first attachment's path, and every
                                // attachment of the request is expected to sit in that same
                                // folder.
                                dir = Path.GetDirectoryName(filename);
                            }

                            File.Delete(filename);
                        }
                        // Directory.Delete without the recursive flag removes only an empty
                        // folder, so this relies on the loop above having deleted every file in
                        // it.
                        Directory.Delete(dir);
                        // The attachment records are removed after their files, so a failed file
                        // delete leaves the records in place.
                        fsa.DeleteAllAttachments(reqID);
                    }

                    // Sends the user back to search with sub=delete once the request is gone.
                    Response.Redirect(string.Format("Search.aspx?action=return&sub=delete"), false);
                }
                else
                {
                    ShowDialogBox("Failed", "Could not delete the service request.  Please try again.");
                }

            }
            catch(Exception ex)
            {
                ThrowException(ex);
            }
        }
        /// <summary>
        /// Adds one two-cell row to tblCustomFields for each enabled custom field of the Service
        /// screen. The left cell holds the field name and the right cell holds its stored value for
        /// this request.
        /// </summary>
        private void LoadCustomRequestFields(int requestID)
        {
            try
            {
                RCustomField custField = new RCustomField();
                custField.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dView = custField.GetFields(ScreenTypeID.Service).Tables[0].DefaultView;
                dView.Sort = "fieldName";
                // The filter keeps enabled fields only, and the sort orders the rows by field
                // name.
                dView.RowFilter = "enabled = 1";

                bool hasFields = false;
                DataView dFieldValues = null;
                // All values for the request are fetched once, then narrowed per field by changing
                // RowFilter inside the loop.
                dFieldValues = custField.GetFieldValues(requestID).Tables[0].DefaultView;

                foreach (DataRowView dRow in dView)
                {
                    TableRow tr = new TableRow();

                    // Name of the field
                    TableCell tc = new TableCell();

                    tc.Width = new Unit(180, UnitType.Pixel);
                    tc.Text = "<span class=\"greyLabel\">" + dRow["fieldName"].ToString() + ":</span> ";

                    tr.Cells.Add(tc);

                    // value of the field
                    tc = new TableCell();
                    tc.Width = new Unit(280, UnitType.Pixel);

                    // We use a label here
                    Label value = new Label();
                    // Each label gets an ID of "cf" plus the field ID, so every custom field has
                    // its own control ID.
                    value.ID = "cf" + dRow["fieldID"].ToString();

                    // See if we have data to display
                    int fieldID = Convert.ToInt32(dRow["fieldID"]);
                    // RowFilter is reassigned for every field. Only the first matching value is
                    // shown, encoded, and a field with no stored value gets an empty label.
                    dFieldValues.RowFilter = "fieldID=" + fieldID.ToString();

                    if (dFieldValues.Count > 0)
                    {
                        string val = dFieldValues[0]["fieldValue"].ToString();
                        value.Text = Server.HtmlEncode(val);
                    }

                    tc.Controls.Add(value);

                    tr.Cells.Add(tc);

                    tblCustomFields.Rows.Add(tr);

                    hasFields = true;
                }

                // With no enabled fields the table is hidden rather than shown empty.
                if (hasFields)
                {
                    tblCustomFields.Visible = true;
                }
                else
                {
                    tblCustomFields.Visible = false;
                }

                UpdatePanelProps.Update();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        protected void cmdEditRequest_Click(object sender, EventArgs e)
        {

        }
    }
}
