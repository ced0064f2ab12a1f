/*
 * Handles the lobby page's postbacks for the services worked on an open request, the in-service
 * list, the cross-sell tab, toast notifications and timer-driven queue refreshes. An open request
 * is kept in view state as an ActiveRequest under "activeRequest". OpenInService builds it, and
 * the add-service, change-service and delete handlers read it back and may write it again after
 * changes. The add-service modal runs in one of two modes, chosen by the "changeService" view
 * state entry. The grid's changeService command sets that entry, and the cancel and add handlers
 * clear it. Row-bound handlers format each grid row and HTML-encode the names and descriptions
 * they write into cells. The refresh handlers reload the queue and request lists, then run client
 * scripts that reset the page's refresh flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Web.Configuration;
using System.Threading;

using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

using System.Collections;
using System.Text;

namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn
    {
        #region In Service/Complete Request Points

        /// <summary>
        /// Formats one row of the worked-services grid. The link button in the first cell carries
        /// the row's serviceID as its command argument; the showHelp branch of
        /// lstWorkedServices_RowCommand parses its argument as a service ID. The button text
        /// depends on serviceID: -1 shows the free-text serviceDescOvrd entered through the "other"
        /// choice, -2 shows a fixed "Reason not selected", and any other value shows serviceName.
        /// Header, footer and pager rows are skipped.
        /// </summary>
        protected void lstWorkedServices_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    LinkButton removeService = (LinkButton)e.Row.Cells[0].Controls[0];
                    removeService.CommandArgument = GetGridDataValue(e, "serviceID").ToString();

                    int serviceID = Convert.ToInt32(GetGridDataValue(e, "serviceID"));
                    if (serviceID == -1)
                    {
                        removeService.Text = HttpUtility.HtmlEncode(GetGridDataValue(e, "serviceDescOvrd").ToString());
                    }
                    else if (serviceID == -2)
                    {
                        removeService.Text = "Reason not selected";
                    }
                    else
                    {
                        removeService.Text = HttpUtility.HtmlEncode(GetGridDataValue(e, "serviceName").ToString());
                    }
                    e.Row.Cells[0].Controls.Add(removeService);

                    // The end time stays blank unless timeEnd is later than the year-1900 value
                    // that cmdAddService_Click stores for a service still open. Otherwise it shows
                    // as hour:minute with AM/PM, such as 2:05 PM.
                    string timeEnd = "";
                    if (Convert.ToDateTime(GetGridDataValue(e, "timeEnd")) > new DateTime(1900, 1, 1))
                    {
                        timeEnd = Convert.ToDateTime(GetGridDataValue(e, "timeEnd")).ToString("h:mm tt");
                    }
                    e.Row.Cells[2].Text = timeEnd;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the declaring type and method name in front of the original
                // message, so a failure while binding a row names this handler. The private
                // helpers below wrap their errors the same way, while the event handlers pass
                // theirs to ThrowException.
                throw new Exception(String.Format("{0}.{1}: {2}",
                          MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Opens the add-service modal for the request held in view state and fills
        /// lstAddServiceList with the services of that request's queue. It leaves "changeService"
        /// as it is, and cmdAddService_Click adds a new service only when that entry is null.
        /// </summary>
        protected void lnkAddService_Click(object sender, EventArgs e)
        {
            try
            {
                // activeRequest is reassigned from the value stored in view state, where
                // OpenInService put it, before it is used.
                activeRequest = (ActiveRequest)this.ViewState["activeRequest"];

                LoadServices(activeRequest.RequestDS.QueueID, lstAddServiceList);
                OpenModal("AddService");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Closes the modal without saving. It clears and hides the "other" text box and refreshes
        /// its update panel. It also drops "changeService", so the next time the modal opens it
        /// starts in add mode.
        /// </summary>
        protected void cmdCancelAddService_Click(object sender, EventArgs e)
        {
            try
            {
                addServiceOther.Text = "";
                AddServiceOtherPanel.Visible = false;
                UpdatePanelAddService.Update();

                this.ViewState["changeService"] = null;

                RunJQueryScript("closeAddService");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Saves the modal's choice. With no "changeService" entry, it closes the current service
        /// ticket and starts a new one. With an entry, it rewrites the service on the existing
        /// request-service row whose ID was stored. In both modes a positive selected value is a
        /// catalogued service and clears the override text. A value of zero or less (the "other"
        /// item has value -1) stores the typed text as ServiceDescOvrd.
        /// </summary>
        protected void cmdAddService_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ViewState["changeService"] == null)
                {
                    activeRequest = (ActiveRequest)this.ViewState["activeRequest"];
                    int servID = Convert.ToInt32(lstAddServiceList.SelectedItem.Value);

                    // Add mode, step one: stamp the current ticket's end time and write it, so the
                    // previous service closes at the same instant the next one starts.
                    DateTime currTime = GetLocalDateTime();
                    activeRequest.ServiceTicketDS.TimeEnd = currTime;

                    RServiceRequest primerecserv = new RServiceRequest();
                    primerecserv.PrimaryConnect = dbConnector.GetConnectionString();

                    primerecserv.WriteRequestService(activeRequest.ServiceTicketDS);

                    // The next ticket takes the closed ticket's fields with these changes: the
                    // ordinal goes up by one (2 becomes 3), the start is the shared currTime, and
                    // the end is the year-1900 value that marks an open service. ReqServID is
                    // reset to 0 before the write.
                    ServiceTicketDS newTicketDS = activeRequest.ServiceTicketDS;
                    newTicketDS.Ordinal = activeRequest.ServiceTicketDS.Ordinal + 1;
                    newTicketDS.TimeStart = currTime;
                    newTicketDS.TimeEnd = new DateTime(1900, 1, 1);

                    newTicketDS.ServiceID = servID;

                    if (servID > 0)
                    {
                        newTicketDS.ServiceDescOvrd = "";
                    }
                    else
                    {
                        newTicketDS.ServiceDescOvrd = addServiceOther.Text;
                    }

                    newTicketDS.ReqServID = 0;

                    // A positive return is taken as the new row's ID. It becomes the ReqServID of
                    // the ticket stored back into view state. Zero or less leaves view state
                    // untouched and shows an error dialog without running closeAddService.
                    int newReqServID = primerecserv.WriteRequestService(newTicketDS);

                    if (newReqServID > 0)
                    {
                        newTicketDS.ReqServID = newReqServID;

                        activeRequest.ServiceTicketDS = newTicketDS;
                        this.ViewState["activeRequest"] = activeRequest;

                        // Refreshes the worked-services grid and the help card for the service now
                        // being worked.
                        LoadWorkedServices();
                        LoadHelpCard(activeRequest.ServiceTicketDS.ServiceID);

                        addServiceOther.Text = "";
                        AddServiceOtherPanel.Visible = false;
                        UpdatePanelAddService.Update();

                        this.ViewState["changeService"] = null;

                        RunJQueryScript("closeAddService");
                    }
                    else
                    {
                        ShowDialogBox("Error", "Could not add new service to the request.  Please try again.");
                    }
                }
                else
                {
                    // Change mode: the stored ID names the request-service row picked in the grid,
                    // which may or may not be the ticket currently being worked.
                    int reqServID = Convert.ToInt32(this.ViewState["changeService"]);

                    activeRequest = (ActiveRequest)this.ViewState["activeRequest"];

                    RServiceRequest primerecserv = new RServiceRequest();
                    primerecserv.PrimaryConnect = dbConnector.GetConnectionString();

                    // The row is read fresh, and this code changes only its ServiceID and
                    // ServiceDescOvrd before writing it back.
                    ServiceTicketDS updateTicketDS = primerecserv.GetRequestService(reqServID);

                    int servID = Convert.ToInt32(lstAddServiceList.SelectedItem.Value);
                    
                    updateTicketDS.ServiceID = servID;

                    if (servID > 0)
                    {
                        updateTicketDS.ServiceDescOvrd = "";
                    }
                    else
                    {
                        updateTicketDS.ServiceDescOvrd = addServiceOther.Text;
                    }

                    primerecserv.WriteRequestService(updateTicketDS);

                    // The in-memory active ticket is replaced only when the changed row is the
                    // current one. Editing an earlier row leaves it as it was, and the help card
                    // below still follows the current service.
                    if (activeRequest.ServiceTicketDS.ReqServID == reqServID)
                    {
                        activeRequest.ServiceTicketDS = updateTicketDS;
                        this.ViewState["activeRequest"] = activeRequest;
                    }

                    LoadWorkedServices();
                    LoadHelpCard(activeRequest.ServiceTicketDS.ServiceID);

                    addServiceOther.Text = "";
                    AddServiceOtherPanel.Visible = false;
                    UpdatePanelAddService.Update();

                    RunJQueryScript("closeAddService");
                }

                // Cleared after either mode so the next modal opens in add mode. An exception
                // skips this line and leaves the entry set.
                this.ViewState["changeService"] = null;
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Handles row buttons in the worked-services grid. showHelp parses its command argument as
        /// a service ID and shows that service's notes. changeService stores the row's data key, a
        /// request-service ID, under "changeService". It then loads the service list with -1 in
        /// place of the request's queue ID and opens the same modal that lnkAddService_Click opens.
        /// cmdAddService_Click then treats the save as a change. Other command names do nothing.
        /// </summary>
        protected void lstWorkedServices_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                switch (e.CommandName)
                {
                    case "showHelp":
                        int serviceID = Convert.ToInt32(e.CommandArgument);

                        LoadHelpCard(serviceID);

                        ShowServiceHelp(serviceID);
                        break;
                    case "changeService":
                        int reqServID = GetDataKeyValue(lstWorkedServices, e);

                        this.ViewState["changeService"] = reqServID;

                        LoadServices(-1, lstAddServiceList);

                        OpenModal("AddService");
                        break;
                }

            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Fills the help panel's notes for a service. IDs of zero or less (the -1 "other" and -2
        /// "not selected" rows) skip the lookup and show the fallback text. A service with no notes
        /// text shows the same fallback.
        /// </summary>
        private void LoadHelpCard(int serviceID)
        {
            try
            {
                if (serviceID > 0)
                {
                    RService primeserv = new RService();
                    primeserv.PrimaryConnect = dbConnector.GetConnectionString();

                    ServiceDS serviceDS = primeserv.GetService(serviceID);

                    if (!serviceDS.Notes.Equals(""))
                    {
                        serviceNotes.Text = serviceDS.Notes;
                    }
                    else
                    {
                        serviceNotes.Text = "Notes not available";
                    }
                }
                else
                {
                    serviceNotes.Text = "Notes not available";
                }

                UpdatePanelHelp.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                         MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Shows the "other" text box only when the selected item's value is "-1", and moves focus
        /// into it. Picking any other item clears and hides the box, so text typed earlier does not
        /// linger into a later save.
        /// </summary>
        protected void lstAddServiceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (lstAddServiceList.SelectedItem.Value.Equals("-1"))
                {
                    AddServiceOtherPanel.Visible = true;
                    SetAjaxFocus(addServiceOther);
                }
                else
                {
                    addServiceOther.Text = "";
                    AddServiceOtherPanel.Visible = false;
                }

                UpdatePanelAddService.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }

        /// <summary>
        /// Formats one in-service row. Cell 0 gets the customer's name in the order set by
        /// systemData.UseLastNameFirst: first "First", middle "M" and last "Last" give "First M
        /// Last" or "Last, First M". Without a middle name they give "First Last" or "Last, First".
        /// Cell 4 gets the service label plus any custom field values, cell 5 the assigned user and
        /// cell 7 the time seen. The name turns red when dateIn falls before today's local date.
        /// </summary>
        protected void lstInService_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    int customerID = GetGridDataIntValue(e, "customerID");

                    string customerName = "";
                    string firstName = GetGridDataValue(e, "firstName").ToString();
                    string middleName = GetGridDataValue(e, "middleName").ToString();
                    string lastName = GetGridDataValue(e, "lastName").ToString();

                    if (!systemData.UseLastNameFirst)
                    {
                        if (String.IsNullOrEmpty(middleName))
                        {
                            customerName = String.Format("{0} {1}", firstName, lastName);
                        }
                        else
                        {
                            customerName = String.Format("{0} {1} {2}", firstName, middleName, lastName);
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(middleName))
                        {
                            customerName = String.Format("{0}, {1}", lastName, firstName);
                        }
                        else
                        {
                            customerName = String.Format("{0}, {1} {2}", lastName, firstName, middleName);
                        }
                    }

                    e.Row.Cells[0].Text = HttpUtility.HtmlEncode(customerName);

                    string serviceName = "";
                    int serviceID = GetGridDataIntValue(e, "serviceID");
                    if (serviceID == -1)
                    {
                        serviceName = GetGridDataValue(e, "serviceDescOvrd").ToString();
                    }
                    else if (serviceID == -2)
                    {
                        serviceName = "Reason not selected";
                    }
                    else
                    {
                        serviceName = GetGridDataValue(e, "serviceName").ToString();
                    }

                    // Custom fields come from the inserviceCustomFields hidden value as a JSON
                    // list of CustomFieldView. They are shown only when that value is non-empty,
                    // inserviceCustomFieldsCount parses to a number above zero, and the JSON
                    // validates. The count field must hold an integer whenever the JSON value is
                    // set, or binding the row fails. Each field's value is looked up by customer
                    // ID when its screen is the customer screen, and by request ID otherwise.
                    StringBuilder customFieldValues = new StringBuilder();
                    bool hasCustomerFieldValues = false;
                    if (!String.IsNullOrEmpty(inserviceCustomFields.Value))
                    {
                        if (Convert.ToInt32(inserviceCustomFieldsCount.Value) > 0)
                        {
                            if (RBase.IsJsonValid<List<CustomFieldView>>(inserviceCustomFields.Value))
                            {
                                hasCustomerFieldValues = true;
                                System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                                List<CustomFieldView> customFields = jsonSerializer.Deserialize<List<CustomFieldView>>(inserviceCustomFields.Value);

                                RCustomField primecust = new RCustomField();
                                primecust.PrimaryConnect = dbConnector.GetConnectionString();

                                foreach (CustomFieldView customField in customFields)
                                {
                                    string fieldLabel = "";
                                    string fieldValue = "";
                                    if (customField.ScreenID == ScreenTypeID.Customer)
                                    {
                                        fieldValue = primecust.GetFieldValue(Convert.ToInt32(GetGridDataValue(e, "customerID")), Convert.ToInt32(customField.FieldID), out fieldLabel);
                                    }
                                    else
                                    {
                                        fieldValue = primecust.GetFieldValue(Convert.ToInt32(GetGridDataValue(e, "requestID")), Convert.ToInt32(customField.FieldID), out fieldLabel);
                                    }

                                    // An empty value prints as "Not Provided", but a field whose
                                    // label comes back empty is left out entirely. Label and value
                                    // are HTML-encoded because the result is inserted as markup.
                                    if (String.IsNullOrEmpty(fieldValue))
                                    {
                                        fieldValue = "Not Provided";
                                    }

                                    if (!String.IsNullOrEmpty(fieldLabel))
                                    {
                                        customFieldValues.AppendFormat("{0}: {1}<br/>",
                                            HttpUtility.HtmlEncode(fieldLabel), HttpUtility.HtmlEncode(fieldValue));
                                    }

                                }
                            }
                        }
                    }

                    // The label's text holds raw markup, so each piece taken from data is encoded
                    // before it goes in. With fields present, the service name is bold, followed
                    // by a blank line and one "label: value" line per field.
                    Label customText = new Label();

                    if (hasCustomerFieldValues)
                    {
                        customText.Text = String.Format("<strong>{0}</strong><br/><br/>{1}",
                           HttpUtility.HtmlEncode(serviceName), customFieldValues.ToString());
                    }
                    else
                    {
                        customText.Text = HttpUtility.HtmlEncode(serviceName);
                    }

                    e.Row.Cells[4].Controls.Add(customText);

                    // A userID of -100 shows as "Mobile User". Any other ID is looked up by
                    // setting a row filter on xrefUsers, and an ID with no match leaves the cell
                    // empty. The filter stays set on xrefUsers after this row, so later reads of
                    // that view see it filtered to the last bound user.
                    int linkedUserID = GetGridDataIntValue(e, "userID");

                    string assignedName = "";
                    switch (linkedUserID)
                    {
                        case -100:
                            assignedName = "Mobile User";
                            break;
                        default:
                            xrefUsers.RowFilter = String.Format("userID = {0}", linkedUserID);
                            if (xrefUsers.Count > 0)
                            {
                                assignedName = String.Format("{0} {1}", xrefUsers[0]["firstName"], xrefUsers[0]["lastName"]);
                            }
                            break;
                    }

                    e.Row.Cells[5].Text = HttpUtility.HtmlEncode(assignedName);

                    DateTime dateIn = Convert.ToDateTime(GetGridDataValue(e, "dateIn"));
                    if (dateIn.Date < GetLocalDateTime().Date)
                    {
                        e.Row.Cells[0].ForeColor = System.Drawing.Color.Red;
                    }

                    // Time seen is built field by field on a 24-hour clock with no zero padding.
                    // After the month/day/year part, hour 14, minute 5, second 9 shows as
                    // "14:5:9".
                    DateTime dateSeen = Convert.ToDateTime(GetGridDataValue(e, "timeSeen"));
                    e.Row.Cells[7].Text = String.Format("{0}/{1}/{2} {3}:{4}:{5}", dateSeen.Month, dateSeen.Day, dateSeen.Year, dateSeen.Hour, dateSeen.Minute, dateSeen.Second);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                         MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Handles row buttons in the in-service grid. IsPaging filters out pager clicks before the
        /// row's data key, a request ID, is read. cmdEditRequest opens the edit form and
        /// openInservice opens the request for work. The finally block calls UnblockUI whether the
        /// command succeeds, fails or is a page click.
        /// </summary>
        protected void lstInService_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!IsPaging(e))
                {
                    int requestID = GetDataKeyValue(lstInService, e);

                    switch (e.CommandName)
                    {
                        case "cmdEditRequest":
                            EditInService(requestID);
                            break;
                        case "openInservice":
                            OpenInService(requestID);
                            break;
                    }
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
        /// The new page index goes into lstInServicePageIndex before the reload, so the hidden
        /// field holds the page that LoadInServiceRequests is asked to show.
        /// </summary>
        protected void lstInService_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                lstInServicePageIndex.Value = e.NewPageIndex.ToString();

                LoadInServiceRequests(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Opens a request for work. The user is first set to OnCall at their location. An
        /// ActiveRequest is then assembled from the request, its last ticket, its customer and its
        /// last request-service row, plus the queue's name and a flag for a Global queue type. It
        /// goes into view state before the details load and the client showWorkRequest script runs,
        /// and CheckForServiceAssignment runs last. A requestID of zero or less only shows an error
        /// dialog.
        /// </summary>
        private void OpenInService(int requestID)
        {
            try
            {
                if (requestID > 0)
                {
                    ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.OnCall);

                    RServiceRequest primeRequest = new RServiceRequest();
                    primeRequest.PrimaryConnect = dbConnector.GetConnectionString();

                    ServiceRequestDS requestDS = primeRequest.GetRequest(requestID);

                    RRequestTicket primeTicket = new RRequestTicket();
                    primeTicket.PrimaryConnect = dbConnector.GetConnectionString();

                    RCustomer primecust = new RCustomer();
                    primecust.PrimaryConnect = dbConnector.GetConnectionString();

                    activeRequest = new ActiveRequest();
                    activeRequest.RequestTicketDS = primeTicket.GetLastTicket(requestID);
                    activeRequest.RequestDS = requestDS;
                    activeRequest.CustomerDS = primecust.GetCustomer(requestDS.CustomerID);
                    activeRequest.ServiceTicketDS = primeRequest.GetLastRequestService(requestID);

                    RLMQueue primequeue = new RLMQueue();
                    primequeue.PrimaryConnect = dbConnector.GetConnectionString();

                    LMQueueDS lmDS = primequeue.GetQueue(requestDS.QueueID);

                    activeRequest.QueueName = lmDS.QueueName;
                    activeRequest.IsGlobalQueue = (lmDS.QueueType == QueueType.Global ? true : false);
                    this.ViewState["activeRequest"] = activeRequest;

                    LoadActiveRequestDetails();

                    RunJQueryScript("showWorkRequest");

                    CheckForServiceAssignment();
                }
                else
                {
                    ShowDialogBox("Error", string.Format("Could not open request ID {0}.  Try again or refresh this page if you continue to see this message.", requestID));
                }
            }
            catch (Exception ex)
            {
                // This wrapper also appends the stack trace to the message, so the inner failure's
                // location survives the rethrow.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Opens the request form in edit mode for an in-service request. GetSelectedRequest is
        /// called with the flags shown and reports success or failure. On failure the user sees a
        /// dialog, and the queue list and pending list reload. On success the form's controls are
        /// filled from activeRequest as it stands after that call. The form is marked with
        /// requestMode "inservice" and isEdit true in view state. The client openRequest script
        /// then shows it titled "Edit In-Service Request".
        /// </summary>
        private void EditInService(int requestID)
        {
            try
            {
                bool isGlobalToMeQueue = false;
                bool isToMeQueue = false;

                if (!GetSelectedRequest(requestID, false, false, true, out isGlobalToMeQueue, out isToMeQueue))
                {
                    ShowDialogBox("Error", "Could not take the edit this request because it was either removed or taken by another user.");

                    LoadUserQueues(currentQueueID);
                    LoadServiceRequests(currentQueueID, lstPending.PageIndex);


                }
                else
                {
                    requestFormStatus.Value = "edit";
                    cancelEdit.Visible = true;
                    cmdCancel.Visible = false;

                    // The delete link shows for project managers, administrators and site
                    // preference admins, and for the user whose ID matches the request's
                    // CreatedBy. It is hidden for everyone else.
                    if ((sessionUser.UserDS.UserLevel == UserLevelType.ProjectManager) || (sessionUser.UserDS.UserLevel == UserLevelType.Administrator)
                        || (sessionUser.UserDS.UserLevel == UserLevelType.SitePreferenceAdmin) || (Convert.ToInt32(activeRequest.RequestDS.CreatedBy) == sessionUser.UserDS.UserID))
                    {
                        lnkDeleteTicket.Visible = true;
                    }
                    else
                    {
                        lnkDeleteTicket.Visible = false;
                    }

                    customerPanel.Visible = true;
                    CustSearchPanel.Visible = false;

                    mobileNumber.Text = activeRequest.CustomerDS.Mobile;
                    SetDropDownListSelection(activeRequest.CustomerDS.MobileProviderID.ToString(), mobileProvider);

                    sendSMS.Checked = activeRequest.RequestDS.NotifyBySMS;

                    lblCustomer.Text = String.Format("Changing request for <strong>{0} {1} {2}</strong>",
                        HttpUtility.HtmlEncode(activeRequest.CustomerDS.FirstName), HttpUtility.HtmlEncode(activeRequest.CustomerDS.MiddleName), HttpUtility.HtmlEncode(activeRequest.CustomerDS.LastName));

                    assignToMe.Visible = false;

                    LoadQueues(activeRequest.RequestDS.LocationID, 0, lstQueue, activeRequest.RequestDS.QueueID);

                    RLMQueue primeQueue = new RLMQueue();
                    primeQueue.PrimaryConnect = dbConnector.GetConnectionString();

                    LMQueueDS queueDS = primeQueue.GetQueue(activeRequest.RequestDS.QueueID);

                    // The requested-user picker is hidden for Global queues and shown for any
                    // other queue type.
                    if (queueDS.QueueType == QueueType.Global)
                    {
                        lblRequestedUser.Visible = false;
                        requestedUser.Visible = false;
                    }
                    else
                    {
                        lblRequestedUser.Visible = true;
                        requestedUser.Visible = true;
                    }

                    LoadCustomRequestFields(true, false, tblCustomFields, activeRequest.RequestDS.RequestID, true);
                    LoadServices(activeRequest.RequestDS.QueueID, lstService);

                    // Both assign-to lists load with the same location, queue and queue type. They
                    // differ only in the last argument: false for requestedUser and true for
                    // InServiceUser.
                    LoadAssignToList(activeRequest.RequestDS.LocationID, activeRequest.RequestDS.QueueID, systemData.ShowAllUsersAtLocation, requestedUser, queueDS.QueueType, false);
                    LoadAssignToList(activeRequest.RequestDS.LocationID, activeRequest.RequestDS.QueueID, systemData.ShowAllUsersAtLocation, InServiceUser, queueDS.QueueType, true);

                    SetDropDownListSelection(activeRequest.RequestDS.ServiceID.ToString(), lstService);

                    SetDropDownListSelection(activeRequest.RequestDS.RequestedUserID.ToString(), requestedUser);

                    if (!noReferred)
                    {
                        SetDropDownListSelection(activeRequest.RequestDS.ReferredBy.ToString(), referredBy);
                    }

                    notes.Text = activeRequest.RequestDS.Note;

                    InServicePanel.Visible = true;
                    // The status drop-down is set from the request's Status as an integer. If the
                    // first item ends up selected, the completion controls are hidden:
                    // RequireTimeCompleted, the time-out label, reqInServiceTimeOut and the date
                    // and time boxes. Otherwise they are shown, and the date-out box starts from
                    // the ticket's TimeSeen date.
                    SetDropDownListSelection(((int)activeRequest.RequestDS.Status).ToString(), InServiceStatus);
                    if (InServiceStatus.SelectedIndex == 0)
                    {
                        RequireTimeCompleted.Visible = false;
                        lblInServiceTimeOut.Visible = false;
                        reqInServiceTimeOut.Visible = false;
                        InServiceDateOut.Visible = false;
                        InServiceTimeOut.Visible = false;
                    }
                    else
                    {
                        RequireTimeCompleted.Visible = true;
                        lblInServiceTimeOut.Visible = true;
                        reqInServiceTimeOut.Visible = true;
                        InServiceTimeOut.Visible = true;
                        InServiceDateOut.Visible = true;
                        InServiceDateOut.Text = activeRequest.RequestTicketDS.TimeSeen.ToShortDateString();                        
                    }

                    // Seen date, seen time and the in-service user are filled from the last ticket
                    // only when one exists.
                    if (activeRequest.RequestTicketDS != null)
                    {
                        InServiceDateSeen.Text = activeRequest.RequestTicketDS.TimeSeen.ToShortDateString();
                        InServiceTimeSeen.Text = activeRequest.RequestTicketDS.TimeSeen.ToShortTimeString();
                        SetDropDownListSelection(activeRequest.RequestTicketDS.UserID.ToString(), InServiceUser);
                    }

                    PanelNewRec.Update();


                    this.ViewState["requestMode"] = "inservice";
                    this.ViewState["isEdit"] = true;


                    RunJQueryScript("openRequest", "'Edit In-Service Request'", false);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        #endregion

        #region Cross Sell tab

        /// <summary>
        /// Binds the cross-sell grid unless noCrossell is set. Items come from the lookup table of
        /// the MobileCrossSell type, sorted by itemName and filtered to itemStatus 1. The requested
        /// page index is applied before binding.
        /// </summary>
        private void LoadCrossSellItems(int pageIndex)
        {
            try
            {
                if (noCrossell == false)
                {
                    LookupTable primelook = new LookupTable();
                    primelook.PrimaryConnect = dbConnector.GetConnectionString();

                    DataSet ds = primelook.GetItems((int)LookupTable.LookupType.MobileCrossSell);

                    DataView dv = ds.Tables[0].DefaultView;

                    dv.Sort = "itemName";
                    dv.RowFilter = "itemStatus = 1";

                    crossSellItems.DataSource = dv;
                    crossSellItems.PageIndex = pageIndex;
                    crossSellItems.DataBind();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                         MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Paging rebinds the whole list with the new page index.
        /// </summary>
        protected void crossSellItems_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadCrossSellItems(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        #endregion

        #region Animations

        /// <summary>
        /// Shows a toast when the count is above zero; a count of zero or less does nothing.
        /// Standard uses launchTOAST and Overdue uses launchTOASTOverdue. A count of 1 gets
        /// singular wording, while 4, for example, gives "There are 4 overdue service requests!".
        /// Each message carries its own single quotes, as does the title passed to openRequest in
        /// EditInService.
        /// </summary>
        private void ShowNotification(int count, ToasterType toasterType)
        {
            try
            {
                if (count > 0)
                {
                    string message;

                    if (toasterType == ToasterType.Standard)
                    {
                        if (count == 1)
                        {
                            message = "'There is 1 pending service request'";
                        }
                        else
                        {
                            message = String.Format("'There are {0} pending service requests'", count);
                        }

                        RunJQueryScript("launchTOAST", message, false);
                    }

                    if (toasterType == ToasterType.Overdue)
                    {
                        if (count == 1)
                        {
                            message = "'There is 1 overdue service request'";
                        }
                        else
                        {
                            message = String.Format("'There are {0} overdue service requests!'", count);
                        }

                        RunJQueryScript("launchTOASTOverdue", message, false);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                          MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        #endregion

        #region Queue/User List Reload by Timer

        /// <summary>
        /// Returns true when any queue this page tracks has changed since the page last checked.
        /// Application["queueHash"] maps queue keys to change times. The view state entry
        /// "sessionQueueArray" maps the same keys to the time this page last looked, and it must be
        /// set whenever the application table exists. A key whose page time is earlier than its
        /// application time triggers a reload: page time 10:00 against application time 10:02 sets
        /// the flag.
        /// </summary>
        private bool CheckForReload()
        {
            try
            {
                bool doReload = false;

                if (Application["queueHash"] != null)
                {
                    Hashtable queueArrayHash = (Hashtable)Application["queueHash"];
                    Hashtable sessionQueueArray = (Hashtable)this.ViewState["sessionQueueArray"];

                    // The tracking table is rebuilt with each still-present key stamped with the
                    // current server time, so a change already seen does not set the flag again.
                    // Keys missing from the application table are dropped and are not checked
                    // again.
                    Hashtable newQueueArray = new Hashtable();

                    foreach (string arrayKey in sessionQueueArray.Keys)
                    {
                        if (queueArrayHash.Contains(arrayKey))
                        {
                            DateTime tableDate = Convert.ToDateTime(queueArrayHash[arrayKey]);
                            DateTime sessionDate = Convert.ToDateTime(sessionQueueArray[arrayKey]);

                            if (sessionDate < tableDate)
                            {
                                doReload = true;
                            }

                            newQueueArray.Add(arrayKey, DateTime.Now);
                        }
                    }

                    this.ViewState["sessionQueueArray"] = newQueueArray;
                }

                return doReload;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                         MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Timer postback for the lobby queues. The finally block runs ResetRefreshFlag on the
        /// client even when the refresh throws.
        /// </summary>
        protected void RefreshIt_Click(object sender, EventArgs e)
        {
            try
            {
                RefreshQueues();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            finally
            {
                RunJQueryScript("ResetRefreshFlag");
            }
        }

        /// <summary>
        /// Same pattern for the call queues, with ResetWQRefreshFlag run in the finally block.
        /// </summary>
        protected void RefreshWorkQueues_Click(object sender, EventArgs e)
        {
            try
            {
                ShouldRefreshWorkQueues();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            finally
            {
                RunJQueryScript("ResetWQRefreshFlag");
            }
        }

        /// <summary>
        /// Reloads the queue lists for users with queue access; users without it get no reload. The
        /// user's queue list and the in-service list always reload, and the work-screen list
        /// reloads from page 0. The pending list reloads only when view state's currentQueueID is
        /// above zero or exactly -1; a missing entry counts as 0 and skips it. The loads pass the
        /// currentQueueID field, while the check reads the view state entry.
        /// </summary>
        private void RefreshQueues()
        {
            try
            {
                if (sessionUser.HasQueueAccess)
                {
                    int viewStateQueueID = 0;

                    if (this.ViewState["currentQueueID"] != null)
                    {
                        viewStateQueueID = Convert.ToInt32(this.ViewState["currentQueueID"]);
                    }

                    LoadUserQueues(currentQueueID);

                    if (viewStateQueueID > 0 || viewStateQueueID == -1)
                    {
                        LoadServiceRequests(currentQueueID, lstPending.PageIndex);
                    }

                    LoadInServiceRequests(lstInService.PageIndex);

                    LoadServiceRequestsForWorkScreen(0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                         MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// For users with call-queue access, reloads the call queue list. When view state holds a
        /// currentWorkQueueID above zero, it also reloads that queue's requests at the current
        /// page. Without that entry only the queue list reloads.
        /// </summary>
        private void ShouldRefreshWorkQueues()
        {
            try
            {
                if (sessionUser.HasCallQueueAccess)
                {
                    int currentWQID = 0;

                    if (this.ViewState["currentWorkQueueID"] != null)
                    {
                        currentWQID = Convert.ToInt32(this.ViewState["currentWorkQueueID"]);
                    }

                    LoadCallQueues();

                    if (currentWQID > 0)
                    {
                        LoadCallQueueRequests(currentWQID, lstCallRequests.PageIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
         MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Deletes the request held in view state and refreshes what it touched. The queue type and
        /// scheduled date are read before DeleteActiveRequest, so the follow-up is chosen from the
        /// request as it was. A work-queue request refreshes the call queues and sends a "delete"
        /// alert for its queue; any other request refreshes the lobby queues. A scheduled date
        /// later than the year-1900 value also refreshes the appointment list. With nothing in view
        /// state, a dialog says so and points to Lobby.aspx.
        /// </summary>
        protected void ShouldDeleteRequest()
        {
            try
            {
                if (this.ViewState["activeRequest"] != null)
                {
                    activeRequest = (this.ViewState["activeRequest"] as ActiveRequest);

                    RLMQueue primequeue = new RLMQueue();
                    primequeue.PrimaryConnect = dbConnector.GetConnectionString();

                    LMQueueDS lmDS = primequeue.GetQueue(activeRequest.RequestDS.QueueID);

                    bool workQueueRequest = false;
                    bool scheduleRequest = false;

                    int queueID = activeRequest.RequestDS.QueueID;

                    if (lmDS.QueueType == QueueType.WorkQueue)
                    {
                        workQueueRequest = true;
                    }

                    if (activeRequest.RequestDS.ScheduledDate > new DateTime(1900, 1, 1))
                    {
                        scheduleRequest = true;
                    }

                    DeleteActiveRequest();

                    if (!workQueueRequest)
                    {
                        RefreshQueues();
                    }
                    else
                    {
                        ShouldRefreshWorkQueues();
                        SendAlert(queueID, false, true, "delete");
                    }

                    if (scheduleRequest)
                    {
                        RefreshAppointmentList();
                    }
                }
                else
                {
                    ShowDialogBox("Request Not Found", "This request has already been deleted or is not available.  This page will reload", "Lobby.aspx");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2} {3}",
                         MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

            // UnblockUI sits after the try/catch rather than in a finally block, so it runs only
            // when the method completes without throwing.
            UnblockUI();
        }

        #endregion
    }
}
