/*
 * Drives a lobby service request through its states for the signed-in user: taking it into service
 * or loading it for editing, returning it to its queue, completing it (optionally opening a
 * transfer into a new request), abandoning it, and setting the user's availability. The working
 * request sits in the activeRequest field and is carried across postbacks in
 * ViewState["activeRequest"]. GetSelectedCallRequest fills it, the return and complete paths read
 * it back, and QuitWorkRecord clears it once they have written. Writes go through the remoting
 * data objects to the request, its request ticket and its service ticket, after which the user's
 * login status is reset and the queues are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using log4net;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting;

namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn 
    {
        /// <summary>
        /// Loads request requestID into activeRequest and ViewState and returns true when it did
        /// so. With isEditing false it takes the request into service: it reuses or creates the
        /// last request ticket and writes it. Only when that write returns a positive ticket ID
        /// does it mark the request InService for this user, start the service timer, set the user
        /// InService and build activeRequest. Otherwise nothing further is written and false is
        /// returned. With isEditing true it makes no Write calls and only gathers the request,
        /// ticket, service ticket and customer for viewing.
        /// </summary>
        private bool GetSelectedCallRequest(int requestID, bool ignoreStatus, bool isEditing)
        {
            try 
            {
                bool hasRequest = false;

                //get service request
                RServiceRequest rsr = new RServiceRequest();
                // Every remoting data object in this file gets PrimaryConnect from dbConnector
                // right after construction and before any Get or Write call on it.
                rsr.PrimaryConnect = dbConnector.GetConnectionString();
                ServiceRequestDS serviceRequestDS = rsr.GetRequest(requestID);

                if(!isEditing)
                {
                    RequestTicketDS requestTicketDS = new RequestTicketDS();
                    RRequestTicket rrt = new RRequestTicket();
                    rrt.PrimaryConnect = dbConnector.GetConnectionString();
                    // The newly constructed RequestTicketDS is replaced by whatever GetLastTicket
                    // returns, and a TicketID of 0 is treated below as meaning the request has no
                    // ticket yet.
                    requestTicketDS = rrt.GetLastTicket(requestID);

                    // No earlier ticket, so a new one is bound to the request's queue, the request
                    // itself and the current user, and starts in the Waiting action.
                    if(requestTicketDS.TicketID == 0)
                    {
                        requestTicketDS.QueueID = serviceRequestDS.QueueID;
                        requestTicketDS.RequestID = serviceRequestDS.RequestID;
                        requestTicketDS.UserID = sessionUser.UserDS.UserID;

                        DateTime dt = GetLocalDateTime();

                        // Seconds and milliseconds are dropped so ticket times are stored to the
                        // minute, e.g. 14:37:52.481 becomes 14:37:00.000. The return, complete and
                        // abandon paths truncate the same way.
                        DateTime dtOver = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, 0);
                                                
                        requestTicketDS.TimeSeen = dtOver;
                        // The ticket stays open with TimeOut at 1 January 1900 until
                        // ShouldReturnCustomerToQueue or CompleteRequest overwrites it with the
                        // real out time.
                        requestTicketDS.TimeOut = new DateTime(1900, 1, 1);
                        requestTicketDS.Comments = "";
                        requestTicketDS.TicketAction = TicketActionType.Waiting;    
                    }
                    else
                    {
                        // An existing ticket is kept as it is except that it is reassigned to the
                        // current user, so its original TimeSeen carries over into the service
                        // timer below.
                        requestTicketDS.UserID = sessionUser.UserDS.UserID;
                    }

                    // WriteRequestTicket's return value becomes the ticket ID. The rest of the
                    // take-into-service steps depend on it being positive.
                    requestTicketDS.TicketID = rrt.WriteRequestTicket(requestTicketDS);

                    if (requestTicketDS.TicketID > 0)
                    {
                        // Status and RequestedUserID are written back on the request so it records
                        // that this user is now serving it.
                        serviceRequestDS.Status = RequestStatusType.InService;
                        serviceRequestDS.RequestedUserID = sessionUser.UserDS.UserID;
                        rsr.WriteRequest(serviceRequestDS);

                        SendAlert(serviceRequestDS.QueueID, false, true, "");

                        ShouldRefreshWorkQueues();

                        //Get service ticket
                        ServiceTicketDS serviceTicketDS = rsr.GetLastRequestService(requestID);
                        // The service timer starts at the ticket's TimeSeen, so a reused ticket
                        // makes the service appear to start when the ticket was first seen rather
                        // than now.
                        serviceTicketDS.TimeStart = requestTicketDS.TimeSeen;
                        rsr.WriteRequestService(serviceTicketDS);

                        // The user's own login status moves to InService alongside the request.
                        // ShouldReturnCustomerToQueue and CompleteRequest move it back to
                        // LoggedIn.
                        ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.InService);
                        activeRequest = new ActiveRequest();

                        activeRequest.RequestTicketDS = requestTicketDS;
                        activeRequest.RequestDS = serviceRequestDS;
                        
                        RCustomer rcust = new RCustomer();
                        rcust.PrimaryConnect = dbConnector.GetConnectionString();
                        activeRequest.CustomerDS = rcust.GetCustomer(serviceRequestDS.CustomerID);

                        activeRequest.ServiceTicketDS = serviceTicketDS;

                        // Stored in ViewState so the next postback (return, complete) can read the
                        // same request, ticket, service ticket and customer back without reloading
                        // them.
                        this.ViewState["activeRequest"] = activeRequest;
                        hasRequest = true;
                    }
                }
                else
                {
                    activeRequest = new ActiveRequest();
                    activeRequest.IsAppointment = false;

                    // The last ticket is loaded only for a request in Called status. For any other
                    // status RequestTicketDS stays null, and CompleteRequest and
                    // ShouldReturnCustomerToQueue dereference it, so they need a request that was
                    // loaded with a ticket.
                    if (serviceRequestDS.Status == RequestStatusType.Called)
                    {
                        RRequestTicket rrt = new RRequestTicket();
                        rrt.PrimaryConnect = dbConnector.GetConnectionString();
                        activeRequest.RequestTicketDS = rrt.GetLastTicket(requestID);
                    }
                    else
                    {
                        activeRequest.RequestTicketDS = null;
                    }

                    activeRequest.RequestDS = serviceRequestDS;
                    activeRequest.ServiceTicketDS = rsr.GetLastRequestService(requestID);
                    RCustomer rcust = new RCustomer();
                    rcust.PrimaryConnect = dbConnector.GetConnectionString();
                    activeRequest.CustomerDS = rcust.GetCustomer(serviceRequestDS.CustomerID);

                    this.ViewState["activeRequest"] = activeRequest;
                    hasRequest = true;
                }

                return hasRequest;
            }
            catch (Exception ex)
            {
                // Rewraps any failure as a new Exception whose message reads
                // "Namespace.Class.Method: original message". The original exception object and
                // its stack trace are not carried along.
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Puts the in-service customer back into a queue. It reads activeRequest from ViewState,
        /// sets the request's status from requestMode and writes it. When that write succeeds it
        /// closes the request ticket as ReturnToQueue, resets the service start time, clears the
        /// work record and returns the user to LoggedIn. UnblockUI runs in the finally block on
        /// every exit, including failures.
        /// </summary>
        protected void ShouldReturnCustomerToQueue()
        {
            try
            {
                try
                {
                    activeRequest = (ActiveRequest)this.ViewState["activeRequest"];
                    // Default queue type for the rewrite. Only a request in "call" mode switches
                    // to PhoneCallQueue.
                    QueueType qType = QueueType.MasterNumberedQueue;

                    //return customer to queue
                    if (this.ViewState["requestMode"] != null)
                    {
                        // requestMode is compared as a string: "call" returns the customer as
                        // CallReturn on the phone-call queue, and any other value (CompleteRequest
                        // stores "walk-in" here) returns them as Waiting.
                        string mode = this.ViewState["requestMode"].ToString(); ;

                        if (mode.Equals("call"))
                        {
                            //call
                            activeRequest.RequestDS.Status = RequestStatusType.CallReturn;
                            qType = QueueType.PhoneCallQueue;
                        }
                        else
                        {
                            //walk-in
                            activeRequest.RequestDS.Status = RequestStatusType.Waiting;
                        }
                    }
                    else
                    {
                        // No stored mode is handled the same as a walk-in: Waiting status on the
                        // master numbered queue.
                        activeRequest.RequestDS.Status = RequestStatusType.Waiting;
                    }

                    //Write service request
                    RServiceRequest rsr = new RServiceRequest();
                    rsr.PrimaryConnect = dbConnector.GetConnectionString();
                    int requestID = rsr.WriteRequest(activeRequest.RequestDS, qType); //qType overrides default queue

                    // Any non-negative result counts as success here, including 0, whereas
                    // CompleteRequest and AbandonRequest go on only for a result above 0.
                    if (requestID >= 0)
                    {
                        RRequestTicket rrt = new RRequestTicket();
                        rrt.PrimaryConnect = dbConnector.GetConnectionString();
                        DateTime dt = GetLocalDateTime();

                        DateTime dtOver = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, 0);
                        
                        // Closes the request ticket at the current minute with the typed comments.
                        // This needs activeRequest.RequestTicketDS to be non-null, which
                        // GetSelectedCallRequest guarantees only for requests it took into service
                        // or loaded in Called status.
                        activeRequest.RequestTicketDS.TimeOut = dtOver;
                        activeRequest.RequestTicketDS.Comments = comments.Text;
                        activeRequest.RequestTicketDS.TicketAction = TicketActionType.ReturnToQueue;
                        rrt.WriteRequestTicket(activeRequest.RequestTicketDS);

                        //Write service ticket
                        //Clear service timer to 1/1/1900
                        activeRequest.ServiceTicketDS.TimeStart = new DateTime(1900, 1, 1, 0, 0, 0);
                        rsr.WriteRequestService(activeRequest.ServiceTicketDS);

                        //Reset time - force queue refresh
                        QuitWorkRecord(activeRequest.RequestDS.QueueID, true, activeRequest.IsGlobalQueue, false);

                        // The user goes back to plain LoggedIn before the queues are refreshed, so
                        // the refreshed view reflects the user as free again.
                        ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.LoggedIn);
                        RefreshQueues();
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the other wrappers in this file, this message also appends the inner
                    // exception's stack trace text.
                    throw new Exception(string.Format("{0}.{1}: {2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
                }
            }
            finally
            {
                // Runs whether the return succeeded, was skipped by a negative write result or
                // threw, so the page is not left blocked.
                UnblockUI();
            }
        }

        /// <summary>
        /// Completion button handler: completes without a transfer and passes any exception to
        /// ThrowException.
        /// </summary>
        protected void cmdComplete_Click(object sender, EventArgs e)
        {
            try
            {
                CompleteRequest(false);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Closes the active request. It first checks every visible required customer field. If any
        /// is missing, it opens the customer editor instead of completing. Otherwise it closes the
        /// ticket as Completed, marks the request Completed, stamps service times and records
        /// cross-sell answers. With transfer true it also pre-fills a new request form for the same
        /// customer. It ends by clearing the work record and returning the user to LoggedIn.
        /// </summary>
        private void CompleteRequest(bool transfer)
        {
            try
            {
                try
                {
                    // The action controls are disabled while the request is processed. The finally
                    // block re-enables all three on every exit path, including the missing-fields
                    // and error paths.
                    moreActions.Enabled = false;
                    activeRequest = (ActiveRequest)this.ViewState["activeRequest"];

                    if (activeRequest != null)
                    {
                        bool meetsReq = true;

                        cmdComplete.Enabled = false;
                        lnkAddService.Enabled = false;
                        // Pushes the disabled buttons to the browser within this partial postback.
                        UpdatePanelWorkRecord.Update();
                        //check req
                        List<FieldRequirement> reqsFR = this.GetRequiredFormFields();

                        /*** Changed on 8/30/2019
                         * Prevoiously, the required fields were not honoring
                         * the field's visiblity setting.  This made it so
                         * the user had to move the mouse in order to see
                         * the missing fields which:
                         *  A - required a mouse
                         *  B - is confusing
                         * Now it honors hidden fields
                        */
                        if (reqsFR != null)
                        {
                            foreach (FieldRequirement fr in reqsFR)
                            {
                                if (!fr.HideField)
                                {
                                    // A requirement fails only when all three hold: the customer's
                                    // value is empty, the requirement's Condition is Entering, and
                                    // the customer's matching N/A flag is not set. A failing field
                                    // shows its marker label, enables its validator, offers the
                                    // N/A choice when AllowNA is set, and clears meetsReq.
                                    // Requirements with any other Condition never block completion
                                    // here.
                                    switch (fr.Field)
                                    {
                                        case FieldRequirementType.InternalCustomerID:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.InternalCustomerID) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NAInternalCustomerID)
                                            {
                                                lblReqInternalCustNew.Visible = true;
                                                requireInternalCustIDNew.Enabled = true;
                                                if (fr.AllowNA) { naInternalCustomer.Visible = true; }
                                                meetsReq = false;
                                            }
                                            break;
                                        case FieldRequirementType.MiddleName:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.MiddleName) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NAMiddleName)
                                            {
                                                meetsReq = false;
                                                lblRequireMiddle.Visible = true;
                                                requireMiddleName.Enabled = true;
                                                if (fr.AllowNA) { naMiddlename.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.Address:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.Address) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NAAddress)
                                            {
                                                meetsReq = false;
                                                lblRequireAddress.Visible = true;
                                                requireAddress.Enabled = true;
                                                if (fr.AllowNA) { naAddress.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.City:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.City) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NACity)
                                            {
                                                meetsReq = false;
                                                lblRequireCity.Visible = true;
                                                requireCity.Enabled = true;
                                                if (fr.AllowNA) { naCity.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.State:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.State) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NAState)
                                            {
                                                meetsReq = false;
                                                lblRequireState.Visible = true;
                                                requireState.Enabled = true;
                                                if (fr.AllowNA) { naState.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.Postal:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.Postal) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NAZip)
                                            {
                                                meetsReq = false;
                                                lblRequireZip.Visible = true;
                                                requireZip.Enabled = true;
                                                if (fr.AllowNA) { naZip.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.DateOfBirth:
                                            // Date of birth has no empty form, so a date part of 1
                                            // January 1900 counts as missing. For example,
                                            // 1900-01-01 00:00 and 1900-01-01 15:30 both fail,
                                            // while 1985-06-02 passes.
                                            if (activeRequest.CustomerDS.DateOfBirth.Date == new DateTime(1900, 1, 1).Date
                                                && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NADOB)
                                            {
                                                meetsReq = false;
                                                lblRequireDOB.Visible = true;
                                                requireDOB.Enabled = true;
                                                if (fr.AllowNA) { naDOB.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.SSN:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.SocialSecurityNumber) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NASSN)
                                            {
                                                meetsReq = false;
                                                lblRequireSSN.Visible = true;
                                                requireSSN.Enabled = true;
                                                if (fr.AllowNA) { naSSN.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.Email:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.Email) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NAEmail)
                                            {
                                                meetsReq = false;
                                                lblRequireEmail.Visible = true;
                                                requireEmail.Enabled = true;
                                                if (fr.AllowNA) { naEmail.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.Phone:
                                            if (string.IsNullOrEmpty(activeRequest.CustomerDS.Phone) && fr.Condition == FieldRequirementCondition.Entering
                                                && !activeRequest.CustomerDS.NAPhone)
                                            {
                                                meetsReq = false;
                                                lblRequirePhone.Visible = true;
                                                requirePhone.Enabled = true;
                                                if (fr.AllowNA) { naPhone.Visible = true; }
                                            }
                                            break;
                                        case FieldRequirementType.Mobile:
                                            // Mobile is enforced only when
                                            // AllowCustomerNotification is false. With
                                            // notifications allowed, a missing mobile number never
                                            // blocks completion.
                                            if (!systemData.AllowCustomerNotification)
                                            {
                                                if (string.IsNullOrEmpty(activeRequest.CustomerDS.Mobile) && fr.Condition == FieldRequirementCondition.Entering
                                                    && !activeRequest.CustomerDS.NAMobile)
                                                {
                                                    meetsReq = false;
                                                    lblRequireMobile.Visible = true;
                                                    requireMobile.Enabled = true;
                                                    if (fr.AllowNA) { naMobile.Visible = true; }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }

                        // Refreshes the properties panel so the marker labels and validators
                        // switched on above appear in the browser.
                        UpdatePanelProps.Update();

                        if (meetsReq)
                        {
                            if (activeRequest != null)
                            {
                                DateTime dt = GetLocalDateTime();

                                DateTime dtOver = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, 0);
                                
                                // Closes the request ticket at the current minute with the typed
                                // comments. This throws if RequestTicketDS is null.
                                activeRequest.RequestTicketDS.TimeOut = dtOver;
                                activeRequest.RequestTicketDS.Comments = comments.Text;
                                activeRequest.RequestTicketDS.TicketAction = TicketActionType.Completed;
                                // The ticket is attributed to whoever completes it, which may
                                // differ from the user who first took it into service.
                                activeRequest.RequestTicketDS.UserID = sessionUser.UserDS.UserID;

                                RRequestTicket rrt = new RRequestTicket();
                                rrt.PrimaryConnect = dbConnector.GetConnectionString();

                                rrt.WriteRequestTicket(activeRequest.RequestTicketDS);

                                RServiceRequest rsr = new RServiceRequest();
                                rsr.PrimaryConnect = dbConnector.GetConnectionString();

                                activeRequest.RequestDS.Status = RequestStatusType.Completed;
                                // The returned ID gates the cross-sell and transfer steps below
                                // and is stored on each cross-sell record and on the transfer.
                                int requestID = rsr.WriteRequest(activeRequest.RequestDS);

                                if (systemData.BreakDownServices)
                                {
                                    //If services are broken down in advanced mode, write out last service with time
                                    //as-is with time in and out as the new time in and out
                                    activeRequest.ServiceTicketDS.TimeEnd = dtOver;
                                    // Only the last service ticket held in activeRequest gets an
                                    // end time. Its start time stays as written when the request
                                    // was taken into service.
                                    rsr.WriteRequestService(activeRequest.ServiceTicketDS);
                                }
                                else
                                {
                                    //otherwise, update all services with the new time in and out
                                    DataTable dt1 = rsr.GetRequestServices(activeRequest.RequestDS.RequestID);
                                    // Every service row of the request is rewritten with the same
                                    // start and end taken from the request ticket. For example,
                                    // seen 14:05 and out 14:37 gives each service 14:05 to 14:37.
                                    DataView dv = dt1.DefaultView;
                                    foreach (DataRowView drv in dv)
                                    {
                                        ServiceTicketDS sds = new ServiceTicketDS();
                                        // Values are read from the row by column name and copied
                                        // into a new ServiceTicketDS, so its other fields are left
                                        // at their defaults when it is written.
                                        sds.ReqServID = Common.GetDataRowForType<int>(drv, "reqServID");
                                        sds.RequestID = Common.GetDataRowForType<int>(drv, "requestID");
                                        sds.ServiceID = Common.GetDataRowForType<int>(drv, "serviceID");
                                        sds.ServiceDescOvrd = Common.GetDataRowString(drv, "serviceDescOvrd");
                                        sds.Ordinal = Common.GetDataRowForType<int>(drv, "ordinal");
                                        sds.TimeStart = activeRequest.RequestTicketDS.TimeSeen;
                                        sds.TimeEnd = activeRequest.RequestTicketDS.TimeOut;

                                        rsr.WriteRequestService(sds);
                                    }
                                }
                                
                                // Cross-sell results and transfer setup run only when the request
                                // write returned a positive ID, since that ID is stored on each
                                // cross-sell record and as the transfer's original request.
                                if (requestID > 0)
                                {
                                    //Cross-sell items
                                    foreach (GridViewRow row in crossSellItems.Rows)
                                    {
                                        // Controls are located by position: cells 1 to 4 hold the
                                        // Answered, Declined, Sale and Completed radio buttons and
                                        // cell 5 the reason list, each at Controls[1]. A null
                                        // button is replaced with an unchecked one so its check
                                        // below reads false.
                                        RadioButton rbAnswered = (RadioButton)row.Cells[1].Controls[1];
                                        RadioButton rbDecline = (RadioButton)row.Cells[2].Controls[1];
                                        RadioButton rbSale = (RadioButton)row.Cells[3].Controls[1];
                                        RadioButton rbCompleted = (RadioButton)row.Cells[4].Controls[1];

                                        if (rbAnswered == null) { rbAnswered = new RadioButton(); }
                                        if (rbDecline == null) { rbDecline = new RadioButton(); }
                                        if (rbSale == null) { rbSale = new RadioButton(); }
                                        if (rbCompleted == null) { rbCompleted = new RadioButton(); }

                                        DropDownList ddlReason = (DropDownList)row.Cells[5].Controls[1];

                                        // The cross-sell item ID comes from the grid's DataKeys at
                                        // this row's index, not from any cell.
                                        int itemID = Convert.ToInt32(crossSellItems.DataKeys[row.RowIndex].Value);

                                        bool xSellAdded = false;
                                        CrossSellDS xsDS = new CrossSellDS();
                                        xsDS.RequestID = requestID;
                                        xsDS.SellDate = GetLocalDateTime();
                                        xsDS.UserID = sessionUser.UserDS.UserID;
                                        xsDS.ItemID = itemID;

                                        // The four checks run in order and each overwrites Status,
                                        // so if more than one is checked the last one wins. For
                                        // example, Sale and Completed both checked stores
                                        // Completed.
                                        if (rbAnswered.Checked)
                                        {
                                            xsDS.Status = CrossSellStatus.Answered;
                                            xSellAdded = true;
                                        }

                                        if (rbDecline.Checked)
                                        {
                                            xsDS.Status = CrossSellStatus.Declined;
                                            xSellAdded = true;
                                        }

                                        if (rbSale.Checked)
                                        {
                                            xsDS.Status = CrossSellStatus.Sale;
                                            xSellAdded = true;
                                        }

                                        if (rbCompleted.Checked)
                                        {
                                            xsDS.Status = CrossSellStatus.Completed;
                                            xSellAdded = true;
                                        }

                                        // Index 0 of the reason list is treated as no reason
                                        // chosen and stores an empty comment.
                                        if (ddlReason.SelectedIndex > 0)
                                        {
                                            xsDS.Comments = ddlReason.SelectedItem.Value;
                                        }
                                        else
                                        {
                                            xsDS.Comments = "";
                                        }

                                        // A row with none of the four buttons checked writes no
                                        // cross-sell record, even if a reason was picked.
                                        if (xSellAdded)
                                        {
                                            rsr.WriteCrossSell(xsDS);
                                        }
                                    }

                                    // Transfer: reset the new-request form and pre-fill it for the
                                    // same customer so a follow-up request can be opened right
                                    // after this one is completed.
                                    if (transfer)
                                    {
                                        //reset
                                        ResetRequestForm();
                                        LoadQueues(sessionUser.LocationID, 0, lstQueue, 0);

                                        int serviceQueueID = 0;

                                        // Queue list values are split on '|' with the queue ID
                                        // first. For example, a value starting "12|" loads
                                        // services for queue 12 and passes 12 to LoadAssignToList.
                                        // An empty value leaves serviceQueueID at 0 and loads no
                                        // services.
                                        if (!lstQueue.SelectedItem.Value.Equals(""))
                                        {
                                            String[] queueInfo = lstQueue.SelectedItem.Value.Split('|');
                                            LoadServices(Convert.ToInt32(queueInfo[0]), lstService);
                                            serviceQueueID = Convert.ToInt32(queueInfo[0]);
                                        }

                                        LoadAssignToList(sessionUser.LocationDS.LocationID, serviceQueueID, systemData.ShowAllUsersAtLocation, requestedUser, QueueType.MasterNumberedQueue, false);
                                        lblCustomer.Visible = true;
                                        // The customer's name is HTML-encoded before it goes into
                                        // the label text.
                                        lblCustomer.Text = HttpUtility.HtmlEncode(activeRequest.CustomerDS.FirstName + " " + activeRequest.CustomerDS.LastName);
                                        ChangeCustomer.Visible = false;
                                        newCustomerPanel.Visible = false;
                                        SetAjaxFocus(lstQueue);
                                        customerPanel.Visible = true;
                                        CustSearchPanel.Visible = false;

                                        // The new request's comment box starts with the completed
                                        // request's note.
                                        comments.Text = activeRequest.RequestDS.Note;

                                        if (systemData.SortByOriginalTimeIn)
                                        {
                                            PrioritizeCheckInPanel.Visible = true;
                                        }

                                        PanelNewRec.Update();

                                        // The transfer record carries the customer, the inbound
                                        // note, the completed request's ID and its original time
                                        // in, and is kept in ViewState["transferRequest"] for the
                                        // new-request form.
                                        TransferRequest tr = new TransferRequest();
                                        tr.CustomerID = activeRequest.RequestDS.CustomerID;
                                        tr.InboundComments = activeRequest.RequestDS.Note;
                                        tr.OriginalRequestID = requestID;
                                        tr.OriginalTimeIn = activeRequest.RequestDS.TimeIn;

                                        this.ViewState["transferRequest"] = tr;

                                        // The new request is handled in walk-in mode, so returning
                                        // it to the queue later sets it to Waiting rather than
                                        // CallReturn.
                                        this.ViewState["requestMode"] = "walk-in";
                                        RunJQueryScript("openRequest", "'New Request'", false);
                                    }
                                    else
                                    {
                                        // A plain completion clears requestMode so a later request
                                        // does not inherit this one's call or walk-in mode.
                                        this.ViewState["requestMode"] = null;
                                    }
                                }

                                

                                //Reset time - force queue refresh
                                //get out queue type
                                RLMQueue rqueue = new RLMQueue();
                                rqueue.PrimaryConnect = dbConnector.GetConnectionString();
                                LMQueueDS queueDS = rqueue.GetQueue(activeRequest.RequestDS.QueueID);
                                bool isWorkQueue = false;

                                // Only a PhoneCallQueue counts as a work queue here. That flag is
                                // passed to QuitWorkRecord and also picks which refresh runs
                                // below.
                                if (queueDS.QueueType == QueueType.PhoneCallQueue)
                                {
                                    isWorkQueue = true;
                                }

                                // QuitWorkRecord clears ViewState["activeRequest"], so a further
                                // postback on this request sees no active request. The
                                // activeRequest field itself is not reset there.
                                QuitWorkRecord(activeRequest.RequestDS.QueueID, false, activeRequest.IsGlobalQueue, isWorkQueue);

                                ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.LoggedIn);

                                if (!isWorkQueue)
                                {
                                    RefreshQueues();
                                }
                                else
                                {
                                    ShouldRefreshWorkQueues();
                                }
                            }
                            else
                            {
                                ShowDialogBox("Error", "Active Request could not be loaded.  Please press F5 and re-select your request.");
                            }
                        }
                        else
                        {
                            // Missing fields: the buttons are re-enabled, the customer is loaded
                            // for editing with isEditingCustomer set, and the Customer modal opens
                            // with a message. The request stays in service and nothing is written.
                            cmdComplete.Enabled = true;
                            lnkAddService.Enabled = true;
                            UpdatePanelWorkRecord.Update();
                            ViewState["isEditingCustomer"] = true;
                            LoadCustomer(activeRequest.RequestDS.CustomerID, true);
                            this.OpenModal("Customer");
                            ShowDialogBox("Required Fields", "Before this request can be closed, you must complete the missing customer information.");
                        }
                    }
                    else
                    {
                        // No active request in ViewState, for example after QuitWorkRecord has
                        // already cleared it. The dialog sends the user back to Lobby.aspx.
                        ShowDialogBox("Error", "Current request is missing.  This page will reload.", "", 0, "Lobby.aspx");
                    }
                }
                catch (Exception ex)
                {
                   ThrowException(ex);
                }
            }
            finally
            {
                // Runs on every exit, so the page is unblocked and the three action controls are
                // re-enabled even after an error or a missing-fields stop.
                UnblockUI();
                moreActions.Enabled = true;
                cmdComplete.Enabled = true;
                lnkAddService.Enabled = true;
                UpdatePanelWorkRecord.Update();
            }
        }
        
        /// <summary>
        /// Ends the current work record on the page side. It sends a queue alert with the given
        /// flags, marks the user not in service in ViewState, drops the active request from
        /// ViewState, clears the comment box and closes the work-request panel and activity
        /// indicator in the browser. Exceptions are rewrapped with the method name and the original
        /// message only.
        /// </summary>
        private void QuitWorkRecord(int queueID, bool isReturning, bool isGlobal, bool isWorkQueue)
        {
            try
            {
                // Five-argument SendAlert, carrying both the returning and work-queue flags.
                // GetSelectedCallRequest uses a four-argument call instead.
                SendAlert(queueID, isReturning, isGlobal, isWorkQueue, "");
                this.ViewState["isInService"] = false;
                this.ViewState["activeRequest"] = null;
                comments.Text = "";
                // These client scripts close the work-request panel and the activity indicator
                // that the page shows while a request is being handled.
                RunJQueryScript("closeWorkRequest");
                RunJQueryScript("closeActivityIndicator");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Status button handler: applies the selected status and message, then confirms with a
        /// dialog. Exceptions go to ThrowException.
        /// </summary>
        protected void cmdSubmitStatus_Click(object sender, EventArgs e)
        {
            try
            {
                UpdateUserStatus();
                ShowDialogBox("Status Changed", "Your user status has been updated.");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Maps the status dropdown to a LoginStatus and saves it together with the status message
        /// text.
        /// </summary>
        private void UpdateUserStatus()
        {
            try
            {
                LoginStatus ls = LoginStatus.Empty;

                // Index 0 is available, 1 lunch and 2 break. Any other index leaves
                // LoginStatus.Empty, which is still passed on to ChangeUserStatus.
                switch (status.SelectedIndex)
                {
                    case 0:
                        //avail
                        if (sessionUser.HasQueueAccess)
                        {
                            ls = LoginStatus.LoggedIn;
                        }
                        else
                        {
                            ls = LoginStatus.Available;
                        }

                        break;
                    case 1:
                        //lunch
                        ls = LoginStatus.Lunch;
                        break;
                    case 2:
                        //break
                        ls = LoginStatus.Break;
                        break;
                }

                ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, ls, statusMsg.Text);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        
        /// <summary>
        /// Marks a request Abandoned and writes a zero-length Abandoned ticket and service time.
        /// With isOld false it prefers the request, ticket and service ticket held in
        /// activeRequest. With isOld true it loads the request by ID, stamps the abandonment at the
        /// request's TimeIn, and leaves the user's status and the queue view unchanged.
        /// </summary>
        private void AbandonRequest(int requestID, string reason, bool isOld)
        {
            try
            {
                //Get service request
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = dbConnector.GetConnectionString();
                ServiceRequestDS requestDS;

                // For the current request, the in-memory RequestDS is used when present;
                // otherwise, and for old requests, the request is fetched by ID.
                if (!isOld)
                {
                    if (activeRequest != null)
                    {
                        if (activeRequest.RequestDS == null)
                        {
                            requestDS = rsr.GetRequest(requestID);
                        }
                        else
                        {
                            requestDS = activeRequest.RequestDS;
                        }

                    }
                    else
                    {
                        requestDS = rsr.GetRequest(requestID);
                    }
                }
                else
                {
                    requestDS = rsr.GetRequest(requestID);
                }

                // Status is set to Abandoned whichever source supplied the request.
                requestDS.Status = RequestStatusType.Abandoned;
                int requestIDResp = rsr.WriteRequest(requestDS);

                // A write result of zero or less skips the ticket and service writes and shows an
                // error dialog.
                if (requestIDResp > 0)
                {
                    RRequestTicket rrt = new RRequestTicket();
                    rrt.PrimaryConnect = dbConnector.GetConnectionString();

                    RequestTicketDS ticketDS;

                    // The current request reuses its ticket from activeRequest when there is one.
                    // Old requests, or a missing ticket, get a new RequestTicketDS filled in
                    // below.
                    if (!isOld)
                    {
                        if (activeRequest != null)
                        {
                            if (activeRequest.RequestTicketDS == null)
                            {
                                ticketDS = new RequestTicketDS();
                            }
                            else
                            {
                                ticketDS = activeRequest.RequestTicketDS;
                            }
                        }
                        else
                        {
                            ticketDS = new RequestTicketDS();
                        }
                    }
                    else
                    {
                        ticketDS = new RequestTicketDS();
                    }

                    DateTime dtNow;

                    // Old requests are stamped at their arrival time, current ones at now. Either
                    // way seconds are dropped, e.g. a TimeIn of 09:12:40 gives 09:12:00.
                    if (isOld)
                    {
                        dtNow = requestDS.TimeIn;
                    }
                    else
                    {
                        dtNow = GetLocalDateTime();
                    }

                    DateTime dt = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, 0, 0);

                    // TimeSeen and TimeOut are the same minute, so the abandoned ticket records no
                    // time spent.
                    ticketDS.TimeSeen = dt;
                    ticketDS.TimeOut = dt;
                    ticketDS.Comments = reason;
                    // The ticket is tied to the ID returned by the request write.
                    ticketDS.RequestID = requestIDResp;
                    ticketDS.QueueID = requestDS.QueueID;
                    ticketDS.UserID = sessionUser.UserDS.UserID;
                    ticketDS.TicketAction = TicketActionType.Abandoned;
                    rrt.WriteRequestTicket(ticketDS);

                    //Get service ticket
                    ServiceTicketDS serviceTicketDS;

                    if (!isOld)
                    {
                        if (activeRequest != null)
                        {
                            if (activeRequest.ServiceTicketDS == null)
                            {
                                serviceTicketDS = rsr.GetLastRequestService(requestID);
                            }
                            else
                            {
                                serviceTicketDS = activeRequest.ServiceTicketDS;
                            }
                        }
                        else
                        {
                            serviceTicketDS = rsr.GetLastRequestService(requestID);
                        }
                    }
                    else
                    {
                        serviceTicketDS = rsr.GetLastRequestService(requestID);
                    }

                    serviceTicketDS = rsr.GetLastRequestService(requestID);
                    // Start and end are set to the same minute, giving the service a zero
                    // duration.
                    serviceTicketDS.TimeEnd = dt;
                    serviceTicketDS.TimeStart = dt;
                    serviceTicketDS.ServiceDescOvrd = Common.ConvertNullString(serviceTicketDS.ServiceDescOvrd);
                    rsr.WriteRequestService(serviceTicketDS);
                }
                else
                {
                    this.ShowDialogBox("Error", "Unable to abandon service request.  Returned id = 0");
                }

                // Queue alerts and refresh happen only after a successful request write.
                if (requestIDResp > 0)
                {
                    //Reset time - force queue refresh
                    //get out queue type
                    RLMQueue rqueue = new RLMQueue();
                    rqueue.PrimaryConnect = dbConnector.GetConnectionString();
                    LMQueueDS queueDS = rqueue.GetQueue(requestDS.QueueID);
                    // True only for a PrivateAccessQueue. The value goes into QuitWorkRecord's
                    // third parameter (isGlobal), with isWorkQueue passed as false.
                    bool isWorkQueue = queueDS.QueueType == QueueType.PrivateAccessQueue ? true : false;

                    QuitWorkRecord(requestDS.QueueID, false, isWorkQueue, false);

                    // Only abandoning the current request returns the user to LoggedIn and
                    // refreshes the queues. Clearing an old request leaves the user's status as it
                    // is.
                    if (!isOld)
                    {
                        ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.LoggedIn);
                        RefreshQueues();    
                    }
                }
                else
                {
                    this.ShowDialogBox("Error", "Unable to abandon service request.  Please try again.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Clears the status message and resubmits through UpdateUserStatus with the dropdown's
        /// current selection, so the status level is re-applied unchanged while the message becomes
        /// empty.
        /// </summary>
        protected void cmdClearStatus_Click(object sender, EventArgs e)
        {
            try
            {
                statusMsg.Text = "";
                // The status panel is updated before saving so the browser shows the emptied
                // message box.
                UpdatePanelStatus.Update();
                UpdateUserStatus();
                ShowDialogBox("Status Changed", "Your status message has been cleared.");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
    }
}
