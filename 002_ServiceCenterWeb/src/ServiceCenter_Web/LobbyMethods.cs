/*
 * Code-behind for the lobby page: it deletes the active check-in, lists and checks in
 * appointments, fills the view-request modal, and wires up the in-service, pending and call-queue
 * grids. Data comes from R* data-access objects, each given the connection string from dbConnector
 * before its first call. Results are filtered and sorted as DataViews, bound to GridViews, and the
 * UpdatePanel is refreshed. State across postbacks lives in ViewState keys such as
 * "activeRequest", "abandonID", "requestMode", "currentWorkQueueID" and "workQueueName". The
 * xrefUsers DataView is loaded lazily and must exist before the row-bound handlers turn
 * requestedUserID values into names. Failures are either rethrown with the type and method name
 * prefixed or passed to ThrowException.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Data.OleDb;
using System.Reflection;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Utils;
using System.Threading;

namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn
    {


        /// <summary>
        /// Deletes the request held in ViewState, raises a "delete" alert, emails the queue's
        /// active members when the system is set to, and then clears the stored request. If nothing
        /// is stored, reading RequestDS throws, and the error is rethrown wrapped.
        /// </summary>
        private void DeleteActiveRequest()
        {
            try
            {
                // The page field is restored from ViewState because page instance fields start
                // empty on every postback.
                activeRequest = (ActiveRequest)ViewState["activeRequest"];

                //delete service request
                RServiceRequest service = new RServiceRequest();
                service.PrimaryConnect = dbConnector.GetConnectionString();
                // The database row is removed before any alert or email is sent, so the
                // notifications describe a deletion that has already happened.
                service.DeleteRequest(activeRequest.RequestDS.RequestID);


                // Appointments raise the location-level alert overload, which gets the session
                // location and the global-queue flag. Walk-ins raise the alert for the request's
                // own queue. Both are tagged "delete".
                if (activeRequest.IsAppointment == true)
                {
                    //notify user
                    SendAlert(-800, sessionUser.LocationID, "", "", "", 0, false, activeRequest.IsGlobalQueue, "", false, "delete");
                }
                else
                {
                    SendAlert(activeRequest.RequestDS.QueueID, activeRequest.IsGlobalQueue, false, "delete");
                }

                // Email goes out only when the system-wide NotifyOnDelete setting is on. Otherwise
                // the method skips straight to clearing ViewState.
                if (systemData.NotifyOnDelete)
                {
                    //email members
                    RLMQueue queue = new RLMQueue();
                    queue.PrimaryConnect = dbConnector.GetConnectionString();
                    DataView queueMembers = queue.GetQueueMembers(activeRequest.RequestDS.QueueID).DefaultView;

                    ArrayList emailAddressList = new ArrayList();
                    // The filter keeps members whose status equals the numeric value of
                    // UserStatusType.Active and whose email column is not an empty string. Only
                    // those rows feed the recipient list.
                    queueMembers.RowFilter = "status = " + ((int)UserStatusType.Active).ToString() + " AND email <> ''";
                    foreach (DataRowView member in queueMembers)
                    {
                        emailAddressList.Add(queue.GetDataRowViewForType<string>(member, "email"));
                    }


                    // The mail manager is filled with recipients, subject, an HTML body naming the
                    // deleting user, request number and queue, and the DB connector. Its SendMail
                    // runs on a new thread, so the page does not wait for delivery.
                    AsyncMailManager manager = new AsyncMailManager();
                    manager.Recipients = emailAddressList;
                    manager.Subject = String.Format("LobbyCentral deleted check-in notification");
                    manager.Body = String.Format("User {0} deleted check-in request #{1} from queue {2}.  This request has been permanently removed from the system.", sessionUser.UserDS.UserName, activeRequest.RequestDS.RequestID, activeRequest.QueueName);
                    manager.FriendlyName = "LobbyCentral";
                    manager.SendAsHTML = true;

                    manager.DBConnector = dbConnector;

                    Thread messageThread = new Thread(new ThreadStart(manager.SendMail));
                    // The manager is handed a reference to its own thread before Start is called.
                    manager.ProcessingThread = messageThread;
                    messageThread.Start(); 


                }

                // Clearing the key stops later postbacks from acting on a request that no longer
                // exists.
                ViewState["activeRequest"] = null;


            }
            catch (System.Exception ex)
            {
                // The new exception carries only the text "Namespace.Type.Method: original
                // message". The original exception object is not attached as an inner exception.
                throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Switches the request form from showing the chosen customer back to searching. It empties
        /// the search box, hides the customer label and this button, shows the search panel and
        /// moves focus to the search box through SetAjaxFocus.
        /// </summary>
        protected void ChangeCustomer_Click(object sender, EventArgs e)
        {
            try
            {
                searchString.Text = "";
                lblCustomer.Visible = false;
                ChangeCustomer.Visible = false;
                CustSearchPanel.Visible = true;
                SetAjaxFocus(searchString);
                
            }
            catch (Exception ex) { ThrowException(ex); }
        }

        /// <summary>
        /// Loads one of two appointment lists, both sorted by scheduledDate then timeIn. With
        /// allAppointments set, it loads today's appointments for the session user's location into
        /// lstAppointments and ignores the date argument. Otherwise it loads appointments on the
        /// given date where the session user is the requested user, into lstAppt.
        /// </summary>
        private void LoadAppointments(int pageIndex, DateTime date, bool allAppointments)
        {
            try
            {
                RServiceRequest service = new RServiceRequest();
                service.PrimaryConnect = dbConnector.GetConnectionString();

                // Appointments
                if (allAppointments)
                {
                    // Start and end are both the location's current local time, so the service
                    // call is asked for a single day's appointments.
                    DataTable appointmentRequests = service.GetRequests(0, RequestStatusType.Appointment, GetLocalDateTime(), GetLocalDateTime());
                    DataView appView = appointmentRequests.DefaultView;
                    appView.RowFilter = "locationID=" + sessionUser.LocationID.ToString();
                    appView.Sort = "scheduledDate, timeIn";

                    // xrefUsers must be filled before DataBind on the next lines, because
                    // lstAppointments_RowDataBound filters it for every row to show the requested
                    // user's name.
                    if (this.xrefUsers == null)
                    {
                        RUser user = new RUser();
                        user.PrimaryConnect = dbConnector.GetConnectionString();
                        this.xrefUsers = user.GetUsers(UserStatusType.Active).DefaultView;
                    }
                    this.lstAppointments.DataSource = appView;
                    this.lstAppointments.PageIndex = pageIndex;
                    this.lstAppointments.DataBind();
                    UpdatePanelAppts.Update();

                    // The badge gets the filtered view's Count, which counts every matching
                    // appointment at the location, not only the rows on the current page.
                    RunJQueryScript("setAppointmentBadgeCount", appView.Count.ToString());
                }
                else
                {
                    DataTable myAppointmentRequests = service.GetRequests(0, RequestStatusType.Appointment, date, date);
                    DataView userAppView = myAppointmentRequests.DefaultView;
                    userAppView.RowFilter = "requestedUserID=" + sessionUser.UserDS.UserID.ToString();
                    userAppView.Sort = "scheduledDate, timeIn";

                    lstAppt.DataSource = userAppView;
                    lstAppt.PageIndex = pageIndex;
                    lstAppt.DataBind();
                    UpdatePanelMyAppt.Update();
                }
            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
        }

        /// <summary>
        /// Any command except paging opens the appointment in Appointments.aspx for editing, with
        /// ret=true in the query string. Passing false to Redirect lets the current request finish
        /// instead of ending the response at once.
        /// </summary>
        protected void lstAppt_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.Equals("Page"))
                {
                    int requestID = GetDataKeyValue(lstAppt, e);
                    Response.Redirect(String.Format("~/Appointments.aspx?action=edit&id={0}&ret=true", requestID), false);
                }

            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
        }

        /// <summary>
        /// Runs ShouldDeleteRequest first, then clears the request form and closes the "newRecord"
        /// modal, so the modal closes only if the first two steps did not throw.
        /// </summary>
        protected void lnkDeleteTicket_Click(object sender, EventArgs e)
        {
            try
            {
                ShouldDeleteRequest();
                ResetRequestForm();
                CloseModal("newRecord");
            }
            catch (Exception ex) { ThrowException(ex); }
        }

        /// <summary>
        /// Fills display cells for each data row. Cell 0 gets the HTML-encoded full name, cell 1
        /// the service text, and cell 4 the requested user. The check-in link in cell 6 gets its
        /// class and title attributes.
        /// </summary>
        protected void lstAppointments_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string firstName = GetGridDataValue(e, "firstName").ToString();
                    string midName = GetGridDataValue(e, "middleName").ToString();
                    string lastName = GetGridDataValue(e, "lastName").ToString();
                    string fullName = "";

                    // A middle name is used only when it is non-empty: "Ann", "", "Lee" gives "Ann
                    // Lee", while "Ann", "B", "Lee" gives "Ann B Lee".
                    if (String.IsNullOrEmpty(midName))
                    {
                        fullName = String.Format("{0} {1}", firstName, lastName);
                    }
                    else
                    {
                        fullName = String.Format("{0} {1} {2}", firstName, midName, lastName);
                    }

                    // The name is encoded here, and lstAppointments_RowCommand decodes this same
                    // cell text to recover the customer name for check-in alerts.
                    e.Row.Cells[0].Text = Server.HtmlEncode(fullName);


                    // Assumes the first control in cell 6 is a LinkButton. Any other control type
                    // makes the cast throw and the row binding fail.
                    LinkButton lb = (LinkButton)e.Row.Cells[6].Controls[0];
                    lb.Attributes.Add("class", "appt-checkin");
                    lb.Attributes.Add("title", "Check-in this appointment?");

                    int serviceID = Convert.ToInt32(GetGridDataValue(e, "serviceID"));
                    // A positive serviceID means a catalog service, so its name is shown. Zero or
                    // a negative value falls back to the free-text serviceDescOvrd column.
                    if (serviceID > 0)
                    {
                        e.Row.Cells[1].Text = GetGridDataValue(e, "serviceName").ToString();
                    }
                    else
                    {
                        e.Row.Cells[1].Text = GetGridDataValue(e, "serviceDescOvrd").ToString();
                    }


                    int requestedUserId = Convert.ToInt32(GetGridDataValue(e, "requestedUserID"));

                    // A requestedUserID of 0 means no specific user was requested, and the cell
                    // shows "First available".
                    if (requestedUserId == 0)
                    {
                        e.Row.Cells[4].Text = "First available";
                    }
                    else
                    {

                        // Setting RowFilter changes the shared xrefUsers view for every later
                        // reader. If the user is not among the active users, cell 4 keeps whatever
                        // text it was bound with.
                        xrefUsers.RowFilter = String.Format("userID = {0}", requestedUserId);
                        if (xrefUsers.Count > 0)
                        {
                            e.Row.Cells[4].Text = String.Format("{0} {1}", xrefUsers[0]["firstName"], xrefUsers[0]["lastname"]);

                        }
                    }
                }
            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
        }

        /// <summary>
        /// Handles the row commands of the location appointment grid. It can open the edit page,
        /// check the appointment in, or show it in the view modal.
        /// </summary>
        protected void lstAppointments_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!IsPaging(e))
                {
                    int requestID = GetDataKeyValue(lstAppointments, e);
                    // CommandArgument is read as the row index. lstAppointments_RowCreated sets it
                    // to the row index for the image buttons in cells 2 and 3.
                    int rowIndex = Convert.ToInt32(e.CommandArgument);

                    switch (e.CommandName)
                    {
                        case "cmdEditRequest":
                            Response.Redirect(String.Format("~/Appointments.aspx?action=edit&id={0}&ret=true", requestID), false);
                            break;
                        // "cmdCheckIn" and "cmdSelectCustomer" share one path: the appointment
                        // becomes a pending walk-in stamped with the current local time.
                        case "cmdCheckIn":
                        case "cmdSelectCustomer":

                            // save name for updated alert
                            string customerName = Server.HtmlDecode(lstAppointments.Rows[rowIndex].Cells[0].Text);

                            RServiceRequest service = new RServiceRequest();
                            service.PrimaryConnect = dbConnector.GetConnectionString();
                            ServiceRequestDS request = service.GetRequest(requestID);
                            request.Status = RequestStatusType.Pending;
                            request.TimeIn = GetLocalDateTime();
                            // The status is set to Pending and TimeIn to the location's local now
                            // before the request is written with QueueType.Pending, so the request
                            // moves into the pending queue.
                            service.WriteRequest(request, QueueType.Pending, false, true, request.TimeIn);

                            //notify user
                            SendAlert(request.QueueID, false, false, "checkin");

                            // Both lists are rebound after the write, so the checked-in request
                            // drops out of the appointment grids. This is why customerName was
                            // read from the row before this point: after rebinding, rowIndex may
                            // refer to a different appointment.
                            RefreshQueues();
                            RefreshAppointmentList();

                            // A second, location-level alert is sent with the request's ticket
                            // number and the "checkin" tag.
                            SendAlert(-800, sessionUser.LocationID, "", "", "", 0, false, false, request.TicketNumber.ToString(), false, "checkin");

                            // The user-specific check-in alert goes only to a user explicitly
                            // requested on the appointment. "First available" appointments (id 0)
                            // skip it.
                            if (request.RequestedUserID > 0)
                            {
                                SendAppointmentCheckInAlert(requestID, sessionUser.LocationID, customerName, (NotifyType)2, request.RequestedUserID);
                            }
                            break;

                        case "cmdViewAppt":
                            // check for valid data before opening modal
                            if (LoadRequestForView(requestID, true) == true)
                            {
                                RunJQueryScript("OpenRequestForView");
                            }
                            break;
                    }
                }

            }
            catch (System.Exception ex) { ThrowException(ex); }
        }




        /// <summary>
        /// Fills the view-request modal for requestID and returns whether the request exists,
        /// judged by a returned RequestID greater than 0. It fills the customer, time-in, picture,
        /// accounts, service, requested user, comments and custom fields, and stores the id in
        /// ViewState["abandonID"]. The finally block unblocks the UI on every path, including
        /// failures.
        /// </summary>
        private bool LoadRequestForView(int requestID, bool isAppt)
        {
            try
            {
                RServiceRequest request = new RServiceRequest();//managed info
                request.PrimaryConnect = dbConnector.GetConnectionString();
                ServiceRequestDS reqDS = request.GetRequest(requestID);//return info

                if (reqDS.RequestID > 0)
                {
                    mod_view_requestID.Text = reqDS.RequestID.ToString();
                    mod_view_name.Text = Server.HtmlEncode(reqDS.CustomerName);
                    // "hh" is the 12-hour clock and no AM/PM designator is written, so a time-in
                    // of 14:05:09 shows its time as 02:05:09.
                    mod_view_timeIn.Text = reqDS.TimeIn.ToString("MM/dd/yyyy hh:mm:ss");

                    if (!String.IsNullOrEmpty(reqDS.ImageFilename))
                    {
                        mod_view_picture.Visible = true;
                        // The cache parameter is the current tick count, so every load gives a
                        // different image URL. The browser therefore fetches the image again
                        // instead of reusing a cached copy for the same filename. The
                        // large-picture link points to the same URL.
                        mod_view_picture.ImageUrl = String.Format("~/handlers/ImageRender.ashx?src=filesystem&cache={0}&filename={1}", System.DateTime.Now.Ticks, reqDS.ImageFilename);
                        customerPicLarge.NavigateUrl = mod_view_picture.ImageUrl;
                    }
                    else
                    {
                        mod_view_picture.Visible = false;
                    }



                    RAccount account = new RAccount();
                    account.PrimaryConnect = dbConnector.GetConnectionString();
                    DataView arView = account.GetCustomerAccounts(reqDS.CustomerID).Tables[0].DefaultView;
                    arView.Sort = "accountNumber";

                    // Account numbers are sorted and each one is followed by a <br/>, so the label
                    // shows one per line. A customer with no accounts shows "None".
                    if (arView.Count > 0)
                    {
                        StringBuilder accountString = new StringBuilder();

                        foreach (DataRowView row in arView)
                        {
                            accountString.Append(Common.GetDataRowString(row, "accountNumber"));
                            accountString.Append("<br/>");
                        }

                        mod_view_accountID.Text = accountString.ToString();
                    }
                    else
                    {
                        mod_view_accountID.Text = "None";
                    }


                    //only display service description, if user has the permission, is an admin 
                    //or we're the requested user 
                    if ((sessionUser.UserPermissionTable.Contains((int)UserPermissionType.ViewServices) ||
                        (reqDS.RequestedUserID == sessionUser.UserDS.UserID) ||
                        sessionUser.UserDS.UserLevel == UserLevelType.Admin ||
                        sessionUser.UserDS.UserLevel == UserLevelType.RegionalManager) ||
                        sessionUser.UserDS.UserLevel == UserLevelType.Regional)
                    {
                        // The description is shown when any one of these holds: the user has the
                        // ViewServices permission, the user is the requested user, or the user is
                        // at the Admin, RegionalManager or Regional level.
                        mod_view_service.Text = reqDS.ServiceDescription;
                    }
                    else
                    {
                        mod_view_service.Text = "Hidden by Adminstrator";
                    }

                    mod_view_requested.Text = reqDS.RequestedUserID > 0 ? reqDS.RequestedUserName : "First Available";
                    mod_view_comments.Text = (string.IsNullOrEmpty(reqDS.Note)) ? "none" : Server.HtmlEncode(reqDS.Note);


                    //custom fields
                    RCustomField CField = new RCustomField();
                    CField.PrimaryConnect = dbConnector.GetConnectionString();
                    DataView cfView = CField.GetFields().Tables[0].DefaultView;
                    cfView.Sort = "fieldName"; //alphabetical order
                    // Only enabled fields assigned to the view-request screen, the detail view, or
                    // all screens are listed, in field-name order.
                    cfView.RowFilter = String.Format("enabled = 1 AND (screenID={0} OR screenID={1} OR screenID={2})",
                                       (int)ScreenIdentifier.modViewRequest,
                                       (int)ScreenIdentifier.all,
                                       (int)ScreenIdentifier.detailView);


                    DataView cfValueView = CField.GetFieldValues(requestID).Tables[0].DefaultView;
                    
                    // Each field becomes a two-cell row: a grey "Name:" label, then a Label with
                    // ID "cfLabel{fieldID}" holding the value.
                    foreach (DataRowView field in cfView)
                    {
                        TableRow row = new TableRow();


                        TableCell cell = new TableCell();
                        cell.Text = String.Format("<span class=\"greyLabel pad-right\">{0}:</span>",Common.GetDataRowString(field, "fieldName"));
                        row.Cells.Add(cell);


                        cell = new TableCell();
                        int fieldID = Common.GetDataRowForType<int>(field, "fieldID");
                        Label lbl = new Label();
                        lbl.ID = String.Format("cfLabel{0}", fieldID);

                        // The value view is filtered again for each field. A field with no stored
                        // value, or an empty one, shows "Not Provided". Stored values are
                        // HTML-encoded.
                        cfValueView.RowFilter = String.Format("fieldID={0}", fieldID);

                        if (cfValueView.Count > 0)
                        {
                            string cfValue = Common.GetDataRowString(cfValueView[0], "fieldValue");

                            if (String.IsNullOrEmpty(cfValue))
                            {
                                cfValue = "Not Provided";
                            }
                            lbl.Text = Server.HtmlEncode(cfValue);
                        }
                        else
                        {
                            lbl.Text = "Not Provided";
                        }
                        cell.Controls.Add(lbl);
                        row.Cells.Add(cell);

                        mod_view_custom_fields.Rows.Add(row);
                    }

                    // The request id is kept in ViewState so a later postback can tell which
                    // request the modal showed.
                    ViewState["abandonID"] = reqDS.RequestID;

                    // The abandon control is hidden for appointments and shown for queued
                    // requests.
                    if (isAppt)
                    {
                        abdRequest.Visible = false;
                    }
                    else
                    {
                        abdRequest.Visible = true;
                    }

                    UpdatePanelViewRequest.Update();
                    UnblockUI();
                    return true;
                }
                else
                {
                    ShowDialogBox("Not Available", "This request is no longer available for viewing.");
                    return false;
                }
            }
            catch (System.Exception ex) 
            { 
                // Unlike the other handlers, this wrapper adds the original stack trace to the new
                // exception's message.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace)); 
            }
            finally
            {
                UnblockUI();
            }
        }

        /// <summary>
        /// RowCreated runs both when the grid is bound and when it is rebuilt from ViewState on
        /// postback. Setting CommandArgument here means the edit and delete image buttons in cells
        /// 2 and 3 carry their row index when lstAppointments_RowCommand reads it. It assumes each
        /// button is the second control in its cell.
        /// </summary>
        protected void lstAppointments_RowCreated(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton imgEdit = (ImageButton)e.Row.Cells[2].Controls[1];
                    imgEdit.CommandArgument = e.Row.RowIndex.ToString();

                    ImageButton imgDelete = (ImageButton)e.Row.Cells[3].Controls[1];
                    imgDelete.CommandArgument = e.Row.RowIndex.ToString();

                    
                }
            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
        }


		/// <summary>
		/// Gives the no-show button in cell 8 its row index. When multi-customer ticket handling is
		/// on, it also makes cells 0 to 6 clickable. Errors are only logged, so a failing row does
		/// not stop the page.
		/// </summary>
		protected void lstInService_RowCreated(object sender, GridViewRowEventArgs e)
		{
			try
			{
				if (e.Row.RowType == DataControlRowType.DataRow)
				{
					ImageButton imgNoShow = (ImageButton)e.Row.Cells[8].Controls[1];
					imgNoShow.CommandArgument = e.Row.RowIndex.ToString();
					int cellsLength = 7;

					// systemData is taken from Session when the field is still empty, since this
					// event can fire before the field is set on the request.
					if (systemData == null)
						systemData = (SystemDataModel)Session["systemData"];
					
					if (systemData.UseMultiCustomerTicketHandling)
					{
						// In the format string, {1} is the grid's UniqueID and {0} the row index,
						// so row 3 gets onclick
						// "shouldPerformClickAction('<gridId>','openInservice$3')".
						for (int i = 0; i < cellsLength; i++)
							e.Row.Cells[i].Attributes["onclick"] = String.Format("shouldPerformClickAction('{1}','openInservice${0}')", e.Row.RowIndex, lstInService.UniqueID);
					}
				}
			}
			catch (System.Exception ex) { log.Error(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
		}

        /// <summary>
        /// Status index 0 hides the completion date and time inputs, their validators and their
        /// label. Any other status shows them and pre-fills the completion date with the date seen.
        /// </summary>
        protected void InServiceStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (InServiceStatus.SelectedIndex == 0)
                {
                    RequireTimeCompleted.Visible = false;
                    RequireDateCompleted.Visible = false;
                    lblInServiceTimeOut.Visible = false;
                    reqInServiceTimeOut.Visible = false;
                    InServiceDateOut.Visible = false;
                    InServiceTimeOut.Visible = false;

                }
                else
                {
                    RequireTimeCompleted.Visible = true;
                    RequireDateCompleted.Visible = true;
                    lblInServiceTimeOut.Visible = true;
                    reqInServiceTimeOut.Visible = true;
                    InServiceDateOut.Visible = true;
                    InServiceTimeOut.Visible = true;
                    InServiceDateOut.Text = InServiceDateSeen.Text;
                }
            }
            catch (Exception ex) { ThrowException(ex); }
        }




        /// <summary>
        /// Rebinds the session user's own appointment list, then the location list, both at page 0
        /// for the location's current local date.
        /// </summary>
        private void RefreshAppointmentList()
        {
            try
            {
                LoadAppointments(0, GetLocalDateTime(), false);
                LoadAppointments(0, GetLocalDateTime(), true);
            }
            catch (Exception ex) { ThrowException(ex); }
        }
        protected void RefreshAppointments_Click(object sender, EventArgs e)
        {
            try
            {
                RefreshAppointmentList();
            }
            catch (Exception ex) { ThrowException(ex); }
        }

        /// <summary>
        /// Returns the location's current offset from UTC in minutes. When the zone is in daylight
        /// saving time now, one hour is added to the base offset. Example: a base offset of -05:00
        /// in DST gives (-5+1)*60+0 = -240, and +05:30 outside DST gives 5*60+30 = 330. An unknown
        /// TimezoneID makes FindSystemTimeZoneById throw, and the error is rethrown wrapped.
        /// </summary>
        protected int GetUTCOffset()
        {
            try
            {
                int hours = 0;
                TimeZoneInfo locationTimeZone = TimeZoneInfo.FindSystemTimeZoneById(sessionUser.LocationDS.TimezoneID);
                if (locationTimeZone.IsDaylightSavingTime(DateTime.UtcNow)) //if we are currently in daylight savings time
                {
                    hours = locationTimeZone.BaseUtcOffset.Hours + 1;
                }
                else
                {
                    hours = locationTimeZone.BaseUtcOffset.Hours;
                }
                return ((hours * 60) + locationTimeZone.BaseUtcOffset.Minutes);

            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace)); }
        }

        /// <summary>
        /// Decides whether taking the pending row at selectedIndex counts as out of turn. The check
        /// runs only when UseCPGuard is on. Values[1] of each row's DataKeys is the requested user
        /// id.
        /// </summary>
        private bool IsOutOfTurn(int selectedIndex)
        {
            try
            {
                bool ret = false;

                if (systemData.UseCPGuard)
                {
                    //check to see if the request is out of turn
                    int requestedUser = Convert.ToInt32(lstPending.DataKeys[selectedIndex].Values[1]);

                    // A row requested for the session user is never out of turn. For any other row
                    // the result starts as true and is then tested against the rows above it.
                    if (requestedUser != sessionUser.UserDS.UserID)
                    {
                        ret = true;
                        bool allUnassigned = true;

                        // Only rows above the selected one are checked. If any of them has
                        // requested user 0, the result stays true. Example: selected index 2 with
                        // rows above requested for users 7 and 0 returns true, while 7 and 8
                        // returns false. Index 0 has no rows above and returns false.
                        for (int i = 0; i < selectedIndex; i++)
                        {
                            GridViewRow row = lstPending.Rows[i];

                            if (row != null) //check to see that the row is within visible bounds
                            {
                                int id = Convert.ToInt32(lstPending.DataKeys[i].Values[1]);

                                if (id == 0)
                                {
                                    allUnassigned = false;
                                    continue;
                                }
                            }
                        }

                        if (allUnassigned)
                        {
                            ret = false;
                        }
                    }
                }
                else
                {
                    ret = false;
                }
                return ret;


            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }

        }

        /// <summary>
        /// Shows help notes for the service chosen in lstService. Nothing happens while the
        /// selected item's value is empty.
        /// </summary>
        protected void serviceInfo_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(lstService.SelectedItem.Value))
                {
                    int serviceID = Convert.ToInt32(lstService.SelectedItem.Value);
                    ShowServiceHelp(serviceID);
                }

            }
            catch (Exception ex) { ThrowException(ex); }
        }


        /// <summary>
        /// A serviceID of 0 or less, or a service whose Notes is an empty string, shows "Notes are
        /// not available". Otherwise the stored notes go to ShowHelpBox.
        /// </summary>
        private void ShowServiceHelp(int serviceID)
        {
            try
            {
                string strNotes = "Notes are not available";
                if (serviceID > 0)
                {
                    RService serv = new RService();
                    serv.PrimaryConnect = dbConnector.GetConnectionString();
                    ServiceDS servDS = serv.GetService(serviceID);

                    strNotes = (!servDS.Notes.Equals("")) ? servDS.Notes : "Notes are not available";
                }
                ShowHelpBox(strNotes);
            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
        }


        protected void lnkOpen_Click(object sender, EventArgs e)
        {
            try
            {
                // The request mode is stored before the client script runs, so the postback that
                // submits the form can read that it started as a walk-in. The title is passed with
                // its single quotes because it is written straight into the script call.
                ViewState["requestMode"] = "walk-in";
                RunJQueryScript("openRequest", "'New Request'", false);
            }
            catch (Exception ex) { ThrowException(ex); }
        }

        /// <summary>
        /// Prepares the request form for adding a service. It resets the form, loads the location's
        /// queues, loads the services and the assign-to list for the selected queue, disables
        /// "assign to me", calls NewCheckIn, and marks the request mode as "walk-in-add-in".
        /// </summary>
        protected void cmdAddNewService_Click(object sender, EventArgs e)
        {
			try
			{
				ResetRequestForm();

				LoadQueues(sessionUser.LocationID, 0, lstQueue, 0);

				int queueID = 0;
				if (!lstQueue.SelectedItem.Value.Equals(""))
				{
					// Queue list values are pipe-separated, and the first part is the queue id: a
					// value "12|..." loads services for queue 12. An empty value leaves queueID at
					// 0.
					string[] queueData = lstQueue.SelectedItem.Value.Split('|');
					LoadServices(Convert.ToInt32(queueData[0]), lstService);
					queueID = Convert.ToInt32(queueData[0]);
				}

				LoadAssignToList(sessionUser.LocationDS.LocationID, queueID, systemData.ShowAllUsersAtLocation, requestedUser, QueueType.Pending, false);
				assignToMe.Enabled = false;


				NewCheckIn(false, true);
				ViewState["requestMode"] = "walk-in-add-in";
			}
			catch (Exception ex) { ThrowException(ex); }
        }


        // fix button
        protected void cmdFix_Click(object sender, EventArgs e)
        {
            // The redirect has no try/catch, unlike the other handlers. Passing false lets the
            // current response finish normally.
            Response.Redirect("Repair.aspx", false);
        }



        // CALLQUEUE
        protected void lstCallQueues_RowCreated(object sender, GridViewRowEventArgs e)
        {
            // Makes the first two cells of each call-queue row post "mnuSelectQueue$rowIndex" to
            // this grid through shouldPerformClickAction, so clicking the queue name selects the
            // queue.
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    e.Row.Cells[0].Attributes["onclick"] = string.Format("shouldPerformClickAction('{1}','mnuSelectQueue${0}')", e.Row.RowIndex, lstCallQueues.UniqueID);
                    e.Row.Cells[1].Attributes["onclick"] = string.Format("shouldPerformClickAction('{1}','mnuSelectQueue${0}')", e.Row.RowIndex, lstCallQueues.UniqueID);
                }
            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
        }

        protected void lstCallQueues_RowCommand(object sender, GridViewCommandEventArgs e)
        {
			try
			{
				// The inner catch sends errors to ThrowException, and the outer finally unblocks
				// the UI on every path, including after a failure.
				try
				{
					if (!IsPaging(e))
					{
						int rowIndex = Convert.ToInt32(e.CommandArgument);
						int currentQueueID = GetDataKeyValue(lstCallQueues, e);
						// The queue name is read from the rendered cell 0 text of the row at the
						// CommandArgument index.
						string currentQueueName = lstCallQueues.Rows[rowIndex].Cells[0].Text;

						switch (e.CommandName)
						{
							case "mnuSelectQueue":
								// The id and name go into ViewState before loading, because
								// LoadCallQueueRequests reads the name from there and paging reads
								// the id from there.
								ViewState["currentWorkQueueID"] = currentQueueID;
								ViewState["workQueueName"] = currentQueueName;
								LoadCallQueueRequests(currentQueueID, 0);
								break;

							case "leaveQueue":
								LeaveQueue(currentQueueID, currentQueueName);
								break;
						}
					}
				}
				catch (System.Exception ex) { ThrowException(ex); }
			}
			finally
			{
				UnblockUI();
			}
        }



        /// <summary>
        /// Binds lstCallRequests to the requests in queueID whose status is Open or Working, oldest
        /// first by dateCreated, and shows the queue name from ViewState. A missing
        /// ViewState["workQueueName"] makes the ToString call throw, and the error is rethrown
        /// wrapped.
        /// </summary>
        private void LoadCallQueueRequests(int queueID, int pageIndex)
        {
            try
            {
                workQueueName.Text = ViewState["workQueueName"].ToString();
                UpdateQueueName.Update();

                RServiceRequest service = new RServiceRequest();
                service.PrimaryConnect = dbConnector.GetConnectionString();
                // The range runs from a fixed early date up to the server's DateTime.Now, not the
                // location's local time, so effectively all requests up to now are fetched before
                // the status filter.
                DataView callRequests = service.GetContactQueueRequests(queueID, new DateTime(1900, 1, 1), DateTime.Now);
                callRequests.RowFilter = string.Format("status={0} OR status={1}",(int)RequestStatusType.Open,(int)RequestStatusType.Working);
                callRequests.Sort = "dateCreated";

                // xrefUsers is needed by lstCallRequests_RowDataBound, so it is loaded before
                // DataBind if no earlier handler in this request loaded it.
                if (this.xrefUsers == null)
                {
                    RUser user = new RUser();
                    user.PrimaryConnect = dbConnector.GetConnectionString();
                    this.xrefUsers = user.GetUsers(UserStatusType.Active).DefaultView;
                }

                this.lstCallRequests.DataSource = callRequests;
                this.lstCallRequests.PageIndex = pageIndex;

                lstCallRequests.DataBind();
                UpdatePanelCallRequest.Update();
            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
        }
        /// <summary>
        /// Fills cell 3 with the assigned user, cell 2 with a Label holding the service text, and
        /// cell 4 with the status word.
        /// </summary>
        protected void lstCallRequests_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // set assigned to
                    string assignText = "Not Assigned";
                    int assignToID = Convert.ToInt32(DataBinder.Eval(e.Row.DataItem, "requestedUserID"));

                    // Zero or a negative id keeps "Not Assigned". A positive id not found among
                    // the active users also keeps it.
                    if (assignToID > 0) //an id that is not there throws an error so we need to check that it is > 0
                    {
                        this.xrefUsers.RowFilter = string.Format("userID = {0}", assignToID);
                        if (this.xrefUsers.Count > 0)
                        {
                            assignText = string.Format("{0} {1}", this.xrefUsers[0]["firstName"], this.xrefUsers[0]["lastname"]);
                        }
                    }
                    e.Row.Cells[3].Text = assignText;

                    // set service name
                    string serviceData = "";
                    int serviceID = Convert.ToInt32(GetGridDataValue(e, "serviceID"));

                    // In this grid only a serviceID of exactly -1 uses the override description.
                    // Every other id, including 0, shows serviceName, unlike the appointment grid,
                    // which tests for greater than 0.
                    if (serviceID == -1)
                    {
                        serviceData = GetGridDataValue(e, "serviceDescOvrd").ToString();
                    }
                    else
                    {
                        serviceData = GetGridDataValue(e, "serviceName").ToString();
                    }

                    Label serviceLabel = new Label();
                    serviceLabel.Text = serviceData;
                    e.Row.Cells[2].Controls.Add(serviceLabel);

                    RequestStatusType statusType = Common.GetEnumeratedTypeValue<RequestStatusType>(GetGridDataValue(e, "status").ToString());
                    string status = "";

                    // Only Open and Working have a label. Any other status leaves the cell empty,
                    // though LoadCallQueueRequests filters out other statuses anyway.
                    switch (statusType)
                    {
                        case RequestStatusType.Open:
                            status = "Open";
                            break;

                        case RequestStatusType.Working:
                            status = "Working";
                            break;
                    }

                    e.Row.Cells[4].Text = status;
                }
            }
            catch (System.Exception ex) { ThrowException(ex); }
        }

        /// <summary>
        /// Routes "cmdSelectCustomer", which the cell clicks set up in lstCallRequests_RowCreated
        /// post, to OpenCallRequest, and "cmdEditRequest" to EditCallRequest. The UI is unblocked
        /// on every path.
        /// </summary>
        protected void lstCallRequests_RowCommand(object sender, GridViewCommandEventArgs e)
        {
			try
			{
				try
				{
					if (!IsPaging(e))
					{
						int requestID = GetDataKeyValue(lstCallRequests, e);

						switch (e.CommandName)
						{
							case "cmdSelectCustomer":
								OpenCallRequest(requestID);
								break;

							case "cmdEditRequest":
								EditCallRequest(requestID);
								break;
						}
					}
				}
				catch (System.Exception ex) { ThrowException(ex); }
			}
			finally
			{
				UnblockUI();
			}
        }



        protected void lstCallRequests_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // Convert.ToInt32 returns 0 when the ViewState key is missing, so paging before
                // any queue was selected loads queue 0.
                int queueId = Convert.ToInt32(ViewState["currentWorkQueueID"]);
                LoadCallQueueRequests(queueId, e.NewPageIndex);
            }
            catch (Exception ex) { ThrowException(ex); }
        }

        /// <summary>
        /// Gives the leave image button in cell 5 its row index and makes cells 0 to 4 post
        /// "cmdSelectCustomer$rowIndex". Row 2, for example, gets
        /// "shouldPerformClickAction('&lt;gridId&gt;','cmdSelectCustomer$2')".
        /// </summary>
        protected void lstCallRequests_RowCreated(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton imgLeave = (ImageButton)e.Row.Cells[5].Controls[1];
                    imgLeave.CommandArgument = e.Row.RowIndex.ToString();

            
                    for (int i = 0; i < 5; i++)
                    {
                        e.Row.Cells[i].Attributes["onclick"] = string.Format("shouldPerformClickAction('{1}','cmdSelectCustomer${0}')", e.Row.RowIndex, lstCallRequests.UniqueID);
                        
                    }
                }
            }
            catch (System.Exception ex) { throw new Exception(String.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)); }
        }

        //END CALLQUEUE
    }
}
