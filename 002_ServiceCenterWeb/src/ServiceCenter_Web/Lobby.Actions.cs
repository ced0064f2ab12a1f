/*
 * The Lobby page's request and event handling: CreateRequest builds a new request, or reuses the
 * active one, and saves it, its service line and an optional alert. Other handlers manage grid
 * rendering, paging, the numbered action menu and the restricted-access views. State lives in
 * ViewState across postbacks: a pending transfer under "transferRequest", the active request under
 * "activeRequest", and flagged-request records under "ral". The restricted-access flow starts in
 * ViewFlagRecord. It opens either the list of matching records (LoadRARecords) or a single record
 * (LoadRIRecord), each in its own modal that a close button dismisses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;

using GalsaRel;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
    /// <summary>
    /// Serializable so it can sit in ViewState under "transferRequest"; CreateRequest copies
    /// OriginalRequestID from it onto the request it writes.
    /// </summary>
    [Serializable]
    public class TransferRequest
    {
        public int CustomerID { get; set; }
        public string InboundComments { get; set; }
        public int OriginalRequestID { get; set; }
        public DateTime OriginalTimeIn { get; set; }
    }

	public partial class Lobby : PageBase_LoggedIn
    {
        System.Collections.ArrayList customFieldsLoaded = new System.Collections.ArrayList();
        bool usingKioskCallout = false;
        DataView xrefUsers = null;
        List<RestrictedAccessDS> restrictedList = null;

        #region Private procedures
        /// <summary>
        /// Builds a new request when activeRequest is null, otherwise updates the active one in
        /// place, then saves request and service line and may raise an alert. Returns the ID from
        /// the first WriteRequest call and hands back the written request through requestDS.
        /// </summary>
        private int CreateRequest(int queueID, int serviceID, string serviceDesc, string note, int assignedUserID, CustomerDS customerDS, DateTime scheduledDateTime, int accountID, bool sendAlert, ActiveRequest activeRequest, RequestStatusType requestStatus, int locationID, int referredBy, QueueType queueType, out ServiceRequestDS requestDS, DateTime useOriginalTimeIn, int originalRequestID)
        {
            int requestID = 0;
            try
            {
                RServiceRequest reqProcess = new RServiceRequest();
                reqProcess.PrimaryConnect = dbConnector.GetConnectionString();

                requestDS = null;
                if(activeRequest == null)
                {
                    requestDS = new ServiceRequestDS();
                    DateTime localDateTime = GetLocalDateTime();
                    // TimeIn is cut to whole minutes: 14:37:52.481 becomes 14:37:00.000.
                    // DateCreated takes its full time from a second GetLocalDateTime call.
                    DateTime roundedTime = new DateTime(localDateTime.Year, localDateTime.Month, localDateTime.Day, localDateTime.Hour, localDateTime.Minute, 0, 0);
                    requestDS.CustomerID = customerDS.CustomerID;
                    requestDS.DateCreated = GetLocalDateTime();
                    requestDS.CreatedBy = sessionUser.UserDS.UserID;
                    requestDS.TimeIn = roundedTime;
                    requestDS.OriginatingRequestID = 0;
                    requestDS.CounterID = 0;
                    requestDS.TicketNumber = 0;
                    requestDS.AccountID = accountID;
                    // A locationID of 0 falls back to the signed-in user's location.
                    requestDS.LocationID = (locationID == 0) ? sessionUser.LocationDS.LocationID : locationID;
                }
                else requestDS = activeRequest.RequestDS;
                
                // These fields are set on new and active requests alike, so an update overwrites
                // the active request's status, queue, note, schedule and assigned user.
                requestDS.Status = requestStatus;
                requestDS.QueueID = queueID;
                requestDS.Note = note;
                requestDS.ScheduledDate = scheduledDateTime;
                requestDS.RequestedUserID = assignedUserID;
                requestDS.NotifyBySMS = false;

                requestDS.ReferredBy = referredBy;

                // With a transfer pending, the request is linked to the request it came from.
                // Otherwise OriginatingRequestID stays 0 for a new request and unchanged for an
                // active one.
                if(ViewState["transferRequest"] != null)
                {
                    TransferRequest transferRequest = ViewState["transferRequest"] as TransferRequest;
                    requestDS.OriginatingRequestID = transferRequest.OriginalRequestID;
                }


                // Collects the values of the checked special-needs items; when none are checked,
                // SpecialNeeds becomes an empty array.
                ArrayList arr = new ArrayList();
                //loop through checkboxlist
                foreach(ListItem li in lstSpecialNeeds.Items)
                {
                    if(li.Selected)
                        arr.Add(li.Value);
                }

                bool canSendSMS = false;
                // SMS is flagged only when the box is ticked and the customer has a non-empty
                // mobile number.
                if (sendSMS.Checked && !string.IsNullOrEmpty(customerDS.Mobile))
                    canSendSMS = true;

                requestDS.NotifyBySMS = canSendSMS;

                DateTime useTime;
                // Only a date after 1900-01-01 counts as an original time-in. That date itself, or
                // DateTime.MinValue, falls back to the request's own TimeIn.
                if (useOriginalTimeIn > new DateTime(1900, 1, 1))
                    useTime = useOriginalTimeIn;
                else
                    useTime = requestDS.TimeIn;

                requestDS.SpecialNeeds = (string[])arr.ToArray(typeof(string));
                requestID = reqProcess.WriteRequest(requestDS, queueType, false, false, useTime);
                
                // A new request has RequestID 0 until this first write, so it takes the returned
                // ID; an active request keeps the ID it already has.
                if(requestDS.RequestID == 0)
                    requestDS.RequestID = requestID;
                
                // If no positive ID was obtained, no ticket number, service line or alert is
                // written.
                if(requestDS.RequestID > 0)
                {
                    // Ticket numbers run from 1 to 100, taken from the returned ID: 4357 gives 57
                    // + 1 = 58, and 200 gives 0 + 1 = 1.
                    requestDS.TicketNumber = (requestID % 100) + 1;
                    // A second write stores the ticket number, which could only be worked out once
                    // the first write had returned the ID.
                    reqProcess.WriteRequest(requestDS, queueType, false, false, useTime);

                    ServiceTicketDS reqServices;
                    // A fresh service line gets ID 0, ordinal 0 and 1900-01-01 start and end
                    // times. If the active request already has a line, that line is reused and its
                    // service fields are overwritten.
                    if(activeRequest == null || activeRequest.ServiceTicketDS == null)
                    {
                        reqServices = new ServiceTicketDS();
                        reqServices.ReqServID = 0;
                        reqServices.RequestID = requestDS.RequestID;
                        reqServices.Ordinal = 0;
                        reqServices.TimeStart = new DateTime(1900,1,1,0,0,0);
                        reqServices.TimeEnd = new DateTime(1900,1,1,0,0,0);
                    }
                    else
                        reqServices = activeRequest.ServiceTicketDS;

                    reqServices.ServiceID = serviceID;
                    reqServices.ServiceDescOvrd = serviceDesc;
                    reqProcess.WriteRequestService(reqServices);

                    // Individual queues mark the alert pending and global queues mark it checked
                    // in; any other queue type sends both as false.
                    if(sendAlert)
                    {
                        bool isPending = false;
                        if(queueType == QueueType.INDIVIDUAL)
                            isPending = true;

                        bool isCheckedIn = false;
                        if(queueType == QueueType.GLOBAL)
                            isCheckedIn = true;

                        // A positive locationID sends a NEW-type alert for that location;
                        // otherwise the alert is routed by the request's queue.
                        if(locationID > 0)
                        {
                            SendAlert(AlertType.NEW.GetHashCode(), locationID, "", "", "", 0, false, isPending, "", isCheckedIn, "checkin");
                        } else
                            SendAlert(requestDS.QueueID, isPending, isCheckedIn, "checkin");
                    }
                }
            }
            catch(Exception e)
            {
                // Rethrows with the type and method name prefixed to the message. Only the message
                // is kept, not the original exception.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
            return requestID;
        }

        /// <summary>
        /// Makes the first three cells of each data row clickable. The click calls
        /// shouldPerformClickAction with the grid's UniqueID and "selectCustomer$" plus the row
        /// index, e.g. "selectCustomer$2" for the third row. The grid needs at least three columns,
        /// or the cell index throws.
        /// </summary>
        protected void lstCustomers_RowCreated(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if(e.Row.RowType == DataControlRowType.DataRow)
                {
                    for(int i=0; i < 3; i++)
                    {
                        e.Row.Cells[i].ToolTip = "select record";
                        e.Row.Cells[i].Attributes["onclick"] = string.Format("shouldPerformClickAction('{1}','selectCustomer${0}')", e.Row.RowIndex, lstCustomers.UniqueID);
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Puts the header row in a thead section; skipped when the grid rendered no header row.
        /// The four PreRender handlers below do the same for their grids.
        /// </summary>
        protected void lstPending_PreRender(object sender, EventArgs e)
        {
            if(lstPending.HeaderRow != null) lstPending.HeaderRow.TableSection = TableRowSection.TableHeader;
        }

        protected void lstCallRequests_PreRender(object sender, EventArgs e)
        {
            if (lstCallRequests.HeaderRow != null) lstCallRequests.HeaderRow.TableSection = TableRowSection.TableHeader;
        }

        protected void lstInService_PreRender(object sender, EventArgs e)
        {
            if (lstInService.HeaderRow != null) lstInService.HeaderRow.TableSection = TableRowSection.TableHeader;
        }

        protected void lstAppointments_PreRender(object sender, EventArgs e)
        {
            if (lstAppointments.HeaderRow != null) lstAppointments.HeaderRow.TableSection = TableRowSection.TableHeader;
        }

        protected void lstCustomers_PreRender(object sender, EventArgs e)
        {
            if(lstCustomers.HeaderRow != null) lstCustomers.HeaderRow.TableSection = TableRowSection.TableHeader;
        }

        /// <summary>
        /// Stores QueueType.Work as an int under "currentQueueType" before NewCheckIn starts, with
        /// both of its flags false.
        /// </summary>
        protected void newCallQueue_Click(object sender, EventArgs e)
        {
            try
            {
                ViewState["currentQueueType"] = (int)QueueType.Work;
                NewCheckIn(false, false);
            }
            catch(Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Reloads the closing comments at the page the pager asked for.
        /// </summary>
        protected void lstClosingNotes_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadClosingComments(e.NewPageIndex);
            }
            catch(Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstDupCustomers_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadDuplicateCustomers(e.NewPageIndex);
            }
            catch(Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// When a row's extData holds JSON, the third cell shows its tickler message HTML-encoded.
        /// Otherwise the cell keeps its bound text.
        /// </summary>
        protected void lstDupCustomers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if(e.Row.RowType == DataControlRowType.DataRow)
                {
                    string extData = GetGridDataStringValue(e, "extData");
                    if(RBase.IsJSON(extData))
                    {
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        ExtendedCustData customerExtData = js.Deserialize<ExtendedCustData>(extData);
                        e.Row.Cells[2].Text = HttpUtility.HtmlEncode(customerExtData.TicklerMessage);
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs the numbered action: 1 opens the abandon modal, 2 completes, 3 reassigns, 4 returns
        /// the customer to the queue, 5 starts a transfer, 6 deletes. Any other number only resets
        /// the moreActions selection and refreshes the work-record panel, which happen after every
        /// case.
        /// </summary>
        private void ShouldProcessAction(int index)
        {
            try
            {
                switch (index)
                {
                    case 1:
                        OpenModal("abandon-request");
                        break;
                    case 2:
                        CompleteRequest(true);
                        break;
                    case 3:
                        ReassignRequest();
                        break;
                    case 4:
                        ShouldReturnCustomerToQueue();
                        break;
                    case 5:
                        ShouldStartTransferToNewUser();
                        break;
                    case 6:
                        // Queue ID and global flag are read from the active request before
                        // ShouldDeleteRequest runs, then passed to QuitWorkRecord. Afterwards the
                        // user's status is set back to LoggedIn.
                        activeRequest = ViewState["activeRequest"] as ActiveRequest;
                        int currentQueueID = activeRequest.RequestDS.QueueID;
                        bool isGlobalQueue = activeRequest.IsGlobalQueue;
                        ShouldDeleteRequest();
                        QuitWorkRecord(currentQueueID, false, isGlobalQueue, false);
                        ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.LoggedIn);
                        break;
                }
                SetDropDownListSelection("", moreActions);
                UpdatePanelWorkRecord.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// actionID comes from the client. An empty value does nothing, and a non-numeric one makes
        /// Convert.ToInt32 throw into ThrowException.
        /// </summary>
        protected void actionHandler_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(actionID.Value))
                    ShouldProcessAction(Convert.ToInt32(actionID.Value));
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Finds the request in the "ral" ViewState list. More than one hit opens the list of
        /// matching restricted records. One hit (or zero) with a positive UID opens that single
        /// record. A missing list, a missing request or a UID of 0 or less shows a refresh error.
        /// </summary>
        private void ViewFlagRecord(int requestID)
        {
            try
            {
                List<RARecord> ral = (List<RARecord>)ViewState["ral"];
                if (ral != null)
                {
                    RARecord rec = ral.FirstOrDefault(o => o.RequestID == requestID);
                    if (rec != null)
                    {
                        if (rec.Hits > 1)
                            LoadRARecords(rec.RequestID);
                        else
                        {
                            if (rec.UID > 0)
                                LoadRIRecord(rec.UID);
                            else
                                ShowDialogBox("Error", "Could not load restricted access records.  Press F5 to refresh the page and then try again.");
                        }
                    }
                    else
                        ShowDialogBox("Error", "Could not load restricted access records.  Press F5 to refresh the page and then try again.");
                }
                else
                    ShowDialogBox("Error", "Could not load restricted access records.  Press F5 to refresh the page and then try again.");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Fetches one restricted individual by UID and fills the view modal. If nothing is found,
        /// the labels and image keep their earlier values, but the panel still refreshes and the
        /// modal still opens.
        /// </summary>
        private void LoadRIRecord(int uid)
        {
            try
            {
                FSRestrictedAccess rFSRestrictedAccess = new FSRestrictedAccess();
                rFSRestrictedAccess.PrimaryConnect = dbConnector.GetConnectionString();

                RestrictedAccessDS rec = rFSRestrictedAccess.GetRestrictedIndividual(uid);
                if (rec != null)
                {
                    ralName.Text = HttpUtility.HtmlEncode(string.Format("{0} {1}", rec.FirstName, rec.LastName));
                    ralInstructions.Text = rec.Instructions;
                    ralComments.Text = rec.Comments;
                    if (!string.IsNullOrEmpty(rec.ImageFilename))
                    {
                        // The tick count in the cache parameter gives each load a distinct URL.
                        // The large-image link reuses the same URL.
                        ralImage.ImageUrl = string.Format("~/handlers/ImageRender.ashx?src=filesystem&cache={0}&filename={1}", DateTime.Now.Ticks, rec.ImageFilename);
                        ralImageLarge.NavigateUrl = ralImage.ImageUrl;
                    }
                    else
                        ralImage.ImageUrl = "~/images/visitor.gif";
                }
                UpdatePanelRAL.Update();

                OpenModal("ral-view");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Lists every restricted record whose first and last names match the flagged record's,
        /// ignoring case through ToUpper, so "ann" matches "ANN". The filter runs lazily when
        /// DataBind enumerates it. It needs the "ral" list and a record with this RequestID, as
        /// ViewFlagRecord checks before calling.
        /// </summary>
        private void LoadRARecords(int requestID)
        {
            try
            {
                List<RARecord> ral = (List<RARecord>)ViewState["ral"];
                RARecord rec = ral.Find(o => o.RequestID == requestID);
                FSRestrictedAccess rFSRestrictedAccess = new FSRestrictedAccess();
                rFSRestrictedAccess.PrimaryConnect = dbConnector.GetConnectionString();
                List<RestrictedAccessDS> dsList = rFSRestrictedAccess.GetRestrictedList();
                var query = dsList.Where(o => o.FirstName.ToUpper().Equals(rec.FirstName.ToUpper()) && o.LastName.ToUpper().Equals(rec.LastName.ToUpper()));
                lstRARecords.DataSource = query;
                lstRARecords.DataBind();
                UpdatePanelRAList.Update();
                OpenModal("ral-list-view");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void ralClose_Click(object sender, EventArgs e)
        {
            CloseModal("ral-view");
        }

        /// <summary>
        /// Paging commands are ignored; any other command opens the record named by the row's data
        /// key.
        /// </summary>
        protected void lstRARecords_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!IsPaging(e))
                {
                    int uid = GetDataKeyValue(lstRARecords, e);
                    LoadRIRecord(uid);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// The first cell shows first and last name joined by a space, HTML-encoded.
        /// </summary>
        protected void lstRARecords_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (IsGridDataRow(e))
                {
                    string firstName = GetGridDataStringValue(e, "FirstName");
                    string lastName = GetGridDataStringValue(e, "LastName");

                    e.Row.Cells[0].Text = HttpUtility.HtmlEncode(string.Format("{0} {1}", firstName, lastName));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }


        protected void closeList_Click(object sender, EventArgs e)
        {
            CloseModal("ral-list-view");
        }
        #endregion

    }
}
