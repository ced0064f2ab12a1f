/*
 * Handles the request-detail side of the lobby page. It opens a pending request for editing, fills
 * the work record of the active request (customer, accounts, history tables, creator and action
 * list), builds each row of the pending grid, starts a new check-in and binds the in-service grid.
 * The methods share page fields such as activeRequest, sessionUser, systemData and the xrefUsers
 * view, plus ViewState keys such as requestMode, isEdit, currentQueueType, currentQueueID,
 * sessionQueueArray, ral and activeRequest. EditPendingRequest sets requestMode to walk-in and
 * isEdit to true, NewCheckIn clears isEdit, and LoadActiveRequestDetails reads requestMode to
 * choose its button layout. Most methods catch any failure and rethrow it as a new Exception whose
 * message starts with the declaring type and method name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Reflection;

using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using ServiceCenter_Web;

using FM.Server;
using FM.WebSync;
using FM.WebSync.Server;

using FMServer = FM.Server.Server;
using FMEvent = FM.Server.Event;

namespace ServiceCenter_Web
{
public partial class Lobby : PageBase_LoggedIn
{

    /// <summary>
    /// Loads the request with the given ID into the request form in edit mode, or reports that it
    /// is gone and reloads the user's queues and the pending list at its current page. Controls are
    /// filled from activeRequest, so every step after the GetSelectedRequest check depends on that
    /// call having succeeded and set the active request.
    /// </summary>
    private void EditPendingRequest(int requestID)
    {
        try
        {
            // A false result means the request could not be taken for editing, so the form is
            // never opened and the grids are refreshed to show the current state.
            if (!GetSelectedRequest(requestID, false, false, true))
            {
                ShowDialogBox("Error", "Could not take the edit this request because it was either removed or taken by another user.");
                LoadUserQueues(currentQueueID);
                LoadServiceRequests(currentQueueID, lstPending.PageIndex);
            }                
            else
            {                
                // This hidden value is what the client script and later postbacks use to tell an
                // edit apart from a new request, which NewCheckIn marks as "new".
                requestFormStatus.Value = "edit";

                // The delete link appears for secretaries, supervisors and group admins, and for
                // the user who created the request; CreatedBy is converted to an int before the
                // comparison with the session user's ID.
                if (sessionUser.UserDS.UserLevel == UserLevelType.Secretary ||
                    sessionUser.UserDS.UserLevel == UserLevelType.Supervisor ||
                    sessionUser.UserDS.UserLevel == UserLevelType.GroupAdmin ||
                    Convert.ToInt32(activeRequest.RequestDS.CreatedBy) == sessionUser.UserDS.UserID)
                {
                    lnkDeleteTicket.Visible = true;
                }
                else
                {
                    lnkDeleteTicket.Visible = false;
                }

                // In edit mode the customer is already fixed, so the customer details panel is
                // shown and the customer search panel is hidden.
                customerPanel.Visible = true;
                CustSearchPanel.Visible = false;

                lblEditStatus.Visible = true;
                editStatus.Visible = true;

                firstName.Text = activeRequest.CustomerDS.FirstName;
                middleName.Text = activeRequest.CustomerDS.MiddleName;
                lastName.Text = activeRequest.CustomerDS.LastName;
                mobileNumber.Text = activeRequest.CustomerDS.Mobile;
                // The provider drop-down is matched by the string form of the stored provider ID,
                // so an ID with no matching item leaves the selection to
                // SetDropDownListSelection's handling.
                SetDropDownListSelection(activeRequest.CustomerDS.MobileProviderID.ToString(), mobileProvider);
                sendSMS.Checked = activeRequest.RequestDS.NotifyBySMS;

                // The middle name is included only when present, so first F, middle M and last L
                // display as "F M L", and without a middle name as "F L"; the result is
                // HTML-encoded because it goes into a label.
                if (!string.IsNullOrEmpty(activeRequest.CustomerDS.MiddleName))
                {
                    lblCustomer.Text = HttpUtility.HtmlEncode(string.Format("{0} {1} {2}", activeRequest.CustomerDS.FirstName, activeRequest.CustomerDS.MiddleName, activeRequest.CustomerDS.LastName));
                }
                else
                {
                    lblCustomer.Text = HttpUtility.HtmlEncode(string.Format("{0} {1}", activeRequest.CustomerDS.FirstName, activeRequest.CustomerDS.LastName));
                }
                lblCustomer.Visible = true;

                //editing, so we need to determine if the person can change the Queue type depending on
                //permissions assigned to the person.
                LoadQueues(activeRequest.RequestDS.LocationID, 0, lstQueue, activeRequest.RequestDS.QueueID);
                //If edit, need to hide/show the 'requested by user' based on Queue type (internal/external)
                foreach (ListItem l in lstQueue.Items)
                {
                    // Each queue item value is "queueID|queueType", so "12|1" splits into queue 12
                    // and type 1; only the item whose first part equals the request's queue ID
                    // sets the requested-user visibility.
                    string[] queueParts = l.Value.Split('|');
                    if (queueParts[0].Equals(activeRequest.RequestDS.QueueID.ToString()))
                    {
                        int queueType = Convert.ToInt32(queueParts[1]);

                        // External queues hide the requested-user label and list; every other
                        // queue type shows them.
                        if (queueType == (int)QueueType.External)
                        {
                            lblRequestedUser.Visible = false;
                            requestedUser.Visible = false;
                        }
                        else
                        {
                            lblRequestedUser.Visible = true;
                            requestedUser.Visible = true;
                        }
                    }
                }

                //copy special needs
                if (!activeRequest.RequestDS.SpecialNeeds.Equals(""))
                {
                    // Existing selections are cleared first so that only the request's stored
                    // special needs end up selected; stored values with no matching list item are
                    // skipped.
                    lstSpecialNeeds.ClearSelection();

                    foreach (string specialNeed in activeRequest.RequestDS.SpecialNeeds)
                    {
                        ListItem l = lstSpecialNeeds.Items.FindByValue(specialNeed);

                        if (l != null)
                        {
                            l.Selected = true;
                        }
                    }
                    
                }

                //Load additional fields
                LoadCustomRequestFields(true, false, tblCustomFields, requestID, true);

                // Services are loaded for the request's queue before the stored service is
                // selected, because the selection can only match items already in the list;
                // ServiceSelected then updates the controls that depend on the chosen service.
                LoadServices(activeRequest.RequestDS.QueueID, lstService);
                SetDropDownListSelection(activeRequest.RequestDS.ServiceID.ToString(), lstService);
                otherService.Text = activeRequest.RequestDS.ServiceDescOvrd;
                ServiceSelected();

                // Passing default(QueueType) gives the enum's zero value as the queue type for the
                // assign-to list; the requested user and referral are selected after the list is
                // built so their stored IDs can match.
                LoadAssignToList(activeRequest.RequestDS.LocationID, activeRequest.RequestDS.QueueID, systemData.ShowAllUsersAtLocation, requestedUser, default(QueueType), false);
                SetDropDownListSelection(activeRequest.RequestDS.RequestedUserID.ToString(), requestedUser);
                SetDropDownListSelection(activeRequest.RequestDS.ReferredBy.ToString(), referredBy);
                
                // The referral controls are shown only when the noReferred flag is off.
                if (!noReferred)
                {
                    referredBy.Visible = true;
                    lblReferral.Visible = true;
                    referredByMe.Visible = true;
                }                

                notes.Text = activeRequest.RequestDS.Note;
                
                // Queue and service can be changed only with the edit-all permission or as
                // secretary, group admin or supervisor; anyone else keeps the current values and
                // sees the not-applicable labels in their place.
                bool isEditable = false;

                // Does the user have edit access to the requests?
                if (sessionUser.UserPermissionTable.Contains((int) UserPermissionsType.Can_Edit_All_Requests) ||
                    sessionUser.UserDS.UserLevel == UserLevelType.Secretary ||
                    sessionUser.UserDS.UserLevel == UserLevelType.GroupAdmin ||
                    sessionUser.UserDS.UserLevel == UserLevelType.Supervisor)
                {
                    isEditable = true;
                }

                if (!isEditable)
                {
                    //hide the following since they can't be changed
                    lstQueue.Visible = false;
                    requireQueue.Visible = false;
                    lstService.Visible = false;
                    requireService.Visible = false;
                    OtherServicePanel.Visible = false;
                    serviceInfo.Visible = false;
                    
                    lblQueueNA.Visible = true;
                    lblServiceNA.Visible = true;
                }        

                // While editing, the cancel-edit button replaces the normal cancel button.
                cancelEdit.Visible = true;
                cmdCancel.Visible = false;                

                // requestMode is read back by LoadActiveRequestDetails, and isEdit is cleared
                // again by NewCheckIn.
                this.ViewState["requestMode"] = "walk-in";
                this.ViewState["isEdit"] = true;

                // Opens the request dialog on the client with the title passed as a quoted script
                // argument.
                RunJQueryScript("openRequest", "'Edit Request'", false);
                
                // Reload queues since a "lock" was placed on this record.
                RefreshQueues();
            }
        }
        catch (Exception exc)
        {
            // The rethrown message carries the type name, method name, original message and stack
            // trace; the original exception object is not kept as an inner exception.
            throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, exc.StackTrace));
        }
        finally
        {
            // Runs on success, on the not-found branch and on failure, so the page block set by
            // the row's edit button is always lifted.
            UnblockUI();
        }
        
    }
    
    /// <summary>
    /// Binds the services already worked on the active request to the worked-services list and
    /// refreshes its update panel; activeRequest must be set before the call.
    /// </summary>
    private void LoadWorkedServices()
    {
        try
        {
            RServiceRequest aRemoteRequestObject = new RServiceRequest();
            aRemoteRequestObject.PrimaryConnect = dbConnector.GetConnectionString();

            DataTable requestServices = aRemoteRequestObject.GetRequestServices(activeRequest.RequestDS.RequestID);

            lstWorkedServices.DataSource = requestServices;
            lstWorkedServices.DataBind();

            UpdateServicesWorked.Update();

        }
        catch (Exception exc)
        {
            throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message));
        }
    }

    /// <summary>
    /// Fills the work-record view for activeRequest: name, internal customer ID, account numbers,
    /// the history and helper tables, notes, referral, creator and the more-actions list, then
    /// picks the button layout from requestMode. Every value shown to the user is HTML-encoded
    /// except the fixed fallback texts.
    /// </summary>
    private void LoadActiveRequestDetails()
    {
        try
        {
            // Resets the more-actions drop-down to the item whose value is empty, so a previous
            // choice is not carried over to the next request.
            SetDropDownListSelection("", moreActions);

            // With kiosk callout in use, the ticket number is shown as the callout number.
            if (usingKioskCallout)
            {
                calloutnumber.Text = activeRequest.RequestDS.TicketNumber.ToString();
            }

            string custNameStr = activeRequest.CustomerDS.FirstName;

            if (!activeRequest.CustomerDS.MiddleName.Equals(""))
            {
                custNameStr = custNameStr + " " + activeRequest.CustomerDS.MiddleName;
            }

            custNameStr = custNameStr + " " + activeRequest.CustomerDS.LastName;

            custName.Text = HttpUtility.HtmlEncode(custNameStr);

            // When the configuration supplies a URL template and the customer has an internal ID,
            // the ID is rendered as a link that opens in a new window; otherwise it is plain text,
            // or "None" when there is no ID.
            string internalCustomerIdURL = Common.GetConfigValue("internalCustomerIDURL");

            if (string.IsNullOrEmpty(internalCustomerIdURL) || string.IsNullOrEmpty(activeRequest.CustomerDS.InternalCustomerID))
            {
                internalCustomerNumberWork.Text = (!string.IsNullOrEmpty(activeRequest.CustomerDS.InternalCustomerID) ? HttpUtility.HtmlEncode(activeRequest.CustomerDS.InternalCustomerID) : "None");
                internalCustomerNumberWork.CssClass = "";
            }
            else
            {
                // Every {internalCustomerID} token in the template is replaced with the raw ID, so
                // ID A17 puts A17 where the token was; the whole URL is then attribute-encoded and
                // the link text HTML-encoded.
                internalCustomerIdURL = internalCustomerIdURL.Replace("{internalCustomerID}", activeRequest.CustomerDS.InternalCustomerID);
                internalCustomerNumberWork.Text = string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", HttpUtility.HtmlAttributeEncode(internalCustomerIdURL), HttpUtility.HtmlEncode(activeRequest.CustomerDS.InternalCustomerID));
                internalCustomerNumberWork.CssClass = "linkhighlight";
            }

            

            UpdatePanelName.Update();

            //get and display customer account numbers
            RAccount aRemoteAccount = new RAccount();
            aRemoteAccount.PrimaryConnect = dbConnector.GetConnectionString();

            //sort by account number
            DataView accounts = aRemoteAccount.GetCustomerAccounts(activeRequest.RequestDS.CustomerID).Tables[0].DefaultView;
            // Accounts are sorted by account number before display, and each number is
            // HTML-encoded and followed by a line break, so two accounts show on two lines; a
            // customer with no accounts shows "None".
            accounts.Sort = "accountNumber";

            if (accounts.Count > 0)
            {
                StringBuilder acctNums = new StringBuilder();

                foreach (DataRowView r in accounts)
                {
                    acctNums.Append(HttpUtility.HtmlEncode(Common.GetDataRowString(r, "accountNumber")));
                    acctNums.Append("<br/>");
                }

                acctNumber.Text = acctNums.ToString();
            }
            else
            {
                acctNumber.Text = "None";
            }

            // Populates Services Worked Historical Table
            LoadWorkedServices();

            // Populates Closing Notes History Table
            LoadClosingComments(0);

            // Populates Possible Duplicates Table
            LoadDuplicateCustomers(0);

            // Populates Kiosk Helpcard
            LoadHelpCard(activeRequest.ServiceTicketDS.ServiceID);

            // Populates Cross-Sell Helpcard
            LoadCrossSellItems(0);
            
            // Populates Customer History Table
            LoadCustomerHistory(0);

            // This is required for the custom request fields
            LoadCustomer(activeRequest.CustomerDS.CustomerID, false);
            //populate comments
            comments.Text = "";
            // The request note is HTML-encoded for display, and an empty note shows "None".
            addtlInfo.Text = !activeRequest.RequestDS.Note.Equals("") ? Server.HtmlEncode(activeRequest.RequestDS.Note) : "None";

            //Referred By name
            RUser aRemoteUserObject = new RUser();
            aRemoteUserObject.PrimaryConnect = dbConnector.GetConnectionString();

            if (!noReferred)
            {
                // A ReferredBy of zero or less means no referral and shows "None"; a positive ID
                // is looked up as a user's full name.
                lblReferredBy.Text = (activeRequest.RequestDS.ReferredBy > 0) ? HttpUtility.HtmlEncode(aRemoteUserObject.GetUserFullname(activeRequest.RequestDS.ReferredBy)) : "None";
            }
            //populate more actions drop-down

            //Check to see if the more actions has already been populated
            if (moreActions.Items.Count == 7)
            {
                moreActions.Items.RemoveAt(6);
            }

            // The Delete Check-In action is offered to the request's creator and to secretaries,
            // group admins and supervisors.
            if (activeRequest.RequestDS.CreatedBy == sessionUser.UserDS.UserID ||
                sessionUser.UserDS.UserLevel == UserLevelType.Secretary ||
                sessionUser.UserDS.UserLevel == UserLevelType.GroupAdmin ||
                sessionUser.UserDS.UserLevel == UserLevelType.Supervisor)
            {
                ListItem m = new ListItem("Delete Check-In");
                moreActions.Items.Add(m);
            }

            // Positive CreatedBy values are user IDs looked up by name; -101 and -100 show the two
            // kiosk labels, and any other value of zero or below shows "Not Available".
            if (activeRequest.RequestDS.CreatedBy > 0)
            {
                lblCreatedBy.Text = HttpUtility.HtmlEncode(aRemoteUserObject.GetUserFullname(activeRequest.RequestDS.CreatedBy));
            }
            else
            {
                if (activeRequest.RequestDS.CreatedBy == -101)
                {
                    lblCreatedBy.Text = "Web/Mobile Kiosk";
                }
                else if (activeRequest.RequestDS.CreatedBy == -100)
                {
                    lblCreatedBy.Text = "Mobile Device or Kiosk";
                }
                else
                {
                    lblCreatedBy.Text = "Not Available";
                }
            }
            
            LoadCustomRequestFields(true, true, tblCustomFieldsWR, activeRequest.RequestDS.RequestID, false);

            // A requestMode of "call" selects the consultant layout: work actions are hidden, the
            // complete button reads "Complete Request", and cancel-view is shown. Any other mode,
            // including none, gives the check-out layout, where cancel-view depends on the
            // multi-customer ticket setting.
            bool isConsultantChange = false;

            if (this.ViewState["requestMode"] != null)
            {
                if (this.ViewState["requestMode"].Equals("call"))
                {
                    isConsultantChange = true;
                }
            }

            if (isConsultantChange)
            {
                WorkActions.Visible = false;
                cmdComplete.Text = "Complete Request";
                cmdComplete.Attributes.Add("title", "Change the status of this work request to 'completed'?");
                cancelView.Visible = true;
            }
            else
            {
                WorkActions.Visible = true;
                cmdComplete.Text = "Check-Out";
                // The tooltip uses the configured person descriptor, so a descriptor such as
                // "client" gives "Check-out client and close this request?".
                cmdComplete.Attributes.Add("title", String.Format("Check-out {0} and close this request?", systemData.PersonDescriptor));

                if (systemData.UseMultiCustomerTicketHandling)
                {
                    cancelView.Visible = true;
                }
                else
                {
                    cancelView.Visible = false;
                }
            }

            UpdatePanelWorkRecord.Update();            
        }
        catch (Exception exc)
        {
            throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message));
        }        
    }

    /// <summary>
    /// Binds the customer's closing-comment history to the closing-notes grid at the given page and
    /// refreshes its panel.
    /// </summary>
    private void LoadClosingComments(int pageIndex)
    {
        try
        {
            // When the field is null, as on a paging postback, the active request is restored from
            // ViewState; the rest of the method needs it to be set.
            if (activeRequest == null)
            {
                activeRequest = (ActiveRequest)this.ViewState["activeRequest"];
            }

            // Since there is only one closing note, we will not use a join with the requestNotes table.
            RCustomer aRemoteCustomerObject = new RCustomer();
            aRemoteCustomerObject.PrimaryConnect = dbConnector.GetConnectionString();

            DataView closingComments = aRemoteCustomerObject.GetCommentHistory(activeRequest.RequestDS.CustomerID);
            // Sorting on timeOut descending puts the most recent closing note first.
            closingComments.Sort = "timeOut DESC";

            lstClosingNotes.DataSource = closingComments;
            lstClosingNotes.PageIndex = pageIndex;
            lstClosingNotes.DataBind();

            UpdatePanelClosingNotes.Update();
        }
        catch (Exception exc)
        {
            throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, exc.StackTrace));
        }
    }

    /// <summary>
    /// Load the users that have the same firstname and lastname as the customer.
    /// </summary>
    /// <param name="pageIndex"></param>
    private void LoadDuplicateCustomers(int pageIndex)
    {
        try
        {
            // When the field is null, the active request is restored from ViewState, as in
            // LoadClosingComments.
            if (activeRequest == null)
            {
                activeRequest = (ActiveRequest)this.ViewState["activeRequest"];
            }

            RCustomer aRemoteCustomerObject = new RCustomer();
            aRemoteCustomerObject.PrimaryConnect = dbConnector.GetConnectionString();

            // The customer's first name, last name and ID are passed to the duplicate search, and
            // the result view is bound at the requested page.
            DataView custDuplicateRecords = aRemoteCustomerObject.GetDuplicateRecords(activeRequest.CustomerDS.FirstName, activeRequest.CustomerDS.LastName, activeRequest.CustomerDS.CustomerID);

            lstDupCustomers.DataSource = custDuplicateRecords;
            lstDupCustomers.PageIndex = pageIndex;
            lstDupCustomers.DataBind();

            // Display the duplicates table if any records are found
            if (custDuplicateRecords.Count > 0)
            {
                DupesFoundPanel.Visible = true;
            }
            else
            {
                DupesFoundPanel.Visible = false;
            }

            UpdatePanelDupCust.Update();
        }
        catch (Exception exc)
        {
            throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, exc.StackTrace));
        }
    }

    /// <summary>
    /// Wires the action buttons and click handlers of each pending-grid data row as the row is
    /// created. Controls at indexes 1, 3 and 5 of the sixth cell are the edit, call and remove
    /// buttons; indexes 0, 2 and 4 are skipped.
    /// </summary>
    protected void lstPending_RowCreated(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (sessionUser != null)
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {


                    //sets up call button
                    ImageButton b = (ImageButton)e.Row.Cells[5].Controls[3];
                    // The row index is stored as the command argument so the command handler can
                    // tell which row was clicked; the onclick handler blocks the page while the
                    // postback runs, and validation is turned off so form validators cannot stop
                    // the command.
                    b.CommandArgument = e.Row.RowIndex.ToString();
                    b.Attributes.Add("onclick", "BlockPage()");
                    b.CausesValidation = false;

                    //sets up edit button
                    b = (ImageButton)e.Row.Cells[5].Controls[1];
                    b.CommandArgument = e.Row.RowIndex.ToString();
                    b.Attributes.Add("onclick", "$.blockUI()");
                    b.CausesValidation = false;

                    //check to see if user has permissions to remove people from the queue.
                    // Permission is stored at the Session level and is loaded upon login
                    if (sessionUser == null)
                    {
                        sessionUser = (SessionUser)Session["sessionUser"];
                    }

                    // Users with the remove-from-queue permission, and secretaries, group admins
                    // and supervisors, get the remove button wired up; for everyone else it is
                    // taken out of the cell, so it is never rendered for them.
                    if (sessionUser.UserPermissionTable.Contains((int)UserPermissionsType.Can_Remove_People_From_Queue) ||
                        sessionUser.UserDS.UserLevel == UserLevelType.Secretary || 
                        sessionUser.UserDS.UserLevel == UserLevelType.GroupAdmin ||
                        sessionUser.UserDS.UserLevel == UserLevelType.Supervisor)
                    {
                        b = (ImageButton)e.Row.Cells[5].Controls[5];
                        b.CommandArgument = e.Row.RowIndex.ToString();
                        b.Attributes.Add("onclick", "BlockPage()");
                        b.CausesValidation = false;
                    }
                    else
                    {
                        e.Row.Cells[5].Controls.RemoveAt(5);
                    }



                    //sets the row click actions
                    for (int i = 0; i <= 4; i++)
                    {
                        // The first five cells each run the client check with the grid's UniqueID
                        // and a target named after the row, so row 2 passes 'cmdSelectCustomer$2'.
                        e.Row.Cells[i].Attributes["onclick"] = string.Format("shouldPerformClickAction('{1}','cmdSelectCustomer${0}')", e.Row.RowIndex, lstPending.UniqueID);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message));
        }
    }

    /// <summary>
    /// Fills each pending-grid data row: formatted name, requested user, service text with custom
    /// fields, special-need icons, an expired marker, the time-in text and a restricted-name check.
    /// It also updates page-level state (expiredRequests, expiredCount, flaggedCustomerAlert,
    /// loadRequestsErrorCount and the "ral" ViewState list) that covers all rows bound in the pass.
    /// </summary>
    protected void lstPending_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {

                // Build customer's name

                int customerID = GetGridDataIntValue(e, "customerID");

                string customerFullname = "";
                string firstname = GetGridDataValue(e, "firstName").ToString();
                string middlename = GetGridDataValue(e, "middleName").ToString();
                string lastname = GetGridDataValue(e, "lastName").ToString();

                // The name order follows the last-name-first setting: first F, middle M and last L
                // give "F M L" normally, or "L, F M" with the setting on; without a middle name
                // they give "F L" or "L, F".
                if (!systemData.UseLastNameFirst)
                {

                    if (string.IsNullOrEmpty(middlename))
                    {
                        customerFullname = string.Format("{0} {1}", firstname, lastname);
                    }
                    else
                    {
                        customerFullname = string.Format("{0} {1} {2}", firstname, middlename, lastname);

                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(middlename))
                    {
                        customerFullname = string.Format("{0}, {1}", lastname, firstname);
                    }
                    else
                    {
                        customerFullname = string.Format("{0}, {1} {2}", lastname, firstname, middlename);

                    }
                }

                DateTime dateIn = Convert.ToDateTime(GetGridDataValue(e, "dateIn"));
                DateTime timeIn = Convert.ToDateTime(GetGridDataValue(e, "timeIn"));

                string customerFullnameText = customerFullname;

                if (dateIn != timeIn && systemData.SortByOriginalTimeIn)
                {
                    customerFullname = string.Format("<strong>(P)</strong>&nbsp;{0}", customerFullname);
                }

                Label n = (Label)e.Row.Cells[0].Controls[1];
                // When dateIn and timeIn differ and the SortByOriginalTimeIn setting is on, the
                // encoded name is prefixed with a bold "(P)" marker.
                n.Text = (dateIn != timeIn && systemData.SortByOriginalTimeIn)
                    ? string.Format("<strong>(P)</strong>&nbsp;{0}", HttpUtility.HtmlEncode(customerFullnameText))
                    : HttpUtility.HtmlEncode(customerFullnameText);

                //Now populate the "who is accepting" column by looking at the xrefusers that was created when the page started loading.
                //Get the requestedUserID so that it can be used to do a lookup.
                string requestedUserName = "";

                int userID = GetGridDataIntValue(e, "requestedUserID");

                if (userID > 0)
                {
                    // Each row overwrites the shared xrefUsers filter with its own user, for
                    // example "userID = 42", and takes the first match's first and last name; no
                    // match or an ID of zero or below leaves the cell empty.
                    xrefUsers.RowFilter = string.Format("userID = {0}", userID);

                    if (xrefUsers.Count > 0)
                    {
                        requestedUserName = string.Format("{0} {1}", xrefUsers[0]["firstName"].ToString(), xrefUsers[0]["lastname"].ToString());
                    }
                }

                e.Row.Cells[3].Text = HttpUtility.HtmlEncode(requestedUserName);


                string serviceNameDesc = "";
                int serviceNameId = GetGridDataIntValue(e, "serviceID");

                // Service ID -1 shows the typed override text and -2 shows "Reason not selected";
                // any other ID of zero or below shows an error marker. Users without the
                // view-service-name permission see "Hidden by administrator" for every valid ID.
                if (serviceNameId <= 0 && serviceNameId != -1 && serviceNameId != -2)
                {
                    serviceNameDesc = "!! Error !!";
                }
                else
                {
                    //left just for consistency
                    if (sessionUser.UserPermissionTable.Contains((int)UserPermissionsType.Can_View_Service_Name))
                    {
                        if (serviceNameId == -1)
                        {
                            // If other, the service descrip is the string the user entered when they selected other.
                            serviceNameDesc = GetGridDataValue(e, "serviceDescOvrd").ToString();
                        }
                        else if (serviceNameId == -2)
                        {
                            serviceNameDesc = "Reason not selected";
                        }
                        else
                        {
                            serviceNameDesc = GetGridDataValue(e, "serviceName").ToString();
                        }
                    }
                    else
                    {
                        serviceNameDesc = "Hidden by administrator";
                    }
                }

                StringBuilder fieldText = new StringBuilder();

                bool usingCustomFields = false;

                //Attach queue's additional fields
                if (Convert.ToInt32(pendingCustomFieldsCount.Value) > 0)
                {
                    if (RAccount.IsJsonValid<List<CustomFieldView>>(pendingCustomFields.Value))
                    {
                        usingCustomFields = true;

                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        List<CustomFieldView> currCustomFields = serializer.Deserialize<List<CustomFieldView>>(pendingCustomFields.Value);

                        RCustomField aRemoteCustomFieldObject = new RCustomField();
                        aRemoteCustomFieldObject.PrimaryConnect = dbConnector.GetConnectionString();

                        foreach (CustomFieldView customField in currCustomFields)
                        {

                            string fieldName = "";
                            string fieldValue = "";

                            if (customField.ScreenID == ScreenTypeID.CustomerRecord)
                            {
                                fieldValue = aRemoteCustomFieldObject.GetFieldValue(Convert.ToInt32(GetGridDataValue(e, "customerID")), Convert.ToInt32(customField.FieldID), out fieldName);
                            }
                            else
                            {
                                fieldValue = aRemoteCustomFieldObject.GetFieldValue(Convert.ToInt32(GetGridDataValue(e, "requestID")), Convert.ToInt32(customField.FieldID), out fieldName);
                            }

                            if (string.IsNullOrEmpty(fieldValue))
                            {
                                fieldValue = "Not Provided";
                            }

                            // Fields whose name comes back empty are left out; the others are
                            // added as encoded "name: value" lines.
                            if (!string.IsNullOrEmpty(fieldName))
                            {
                                fieldText.AppendFormat("{0}: {1}<br/>", HttpUtility.HtmlEncode(fieldName), HttpUtility.HtmlEncode(fieldValue));
                            }
                        }
                    }
                }


                //service names come from the service ticket
                Label s = new Label();

                // With custom fields, the service text is bold and followed by a blank line and
                // the field lines; otherwise only the encoded service text is added to the third
                // cell.
                if (usingCustomFields)
                {
                    s.Text = string.Format("<strong>{0}</strong><br/><br/>{1}", HttpUtility.HtmlEncode(serviceNameDesc), fieldText.ToString());
                }
                else
                {
                    s.Text = HttpUtility.HtmlEncode(serviceNameDesc);
                }

                e.Row.Cells[2].Controls.Add(s);


                ////going to have pics here
                string specialNeeds = GetGridDataStringValue(e, "specialReq");

                if (!string.IsNullOrEmpty(specialNeeds))
                {
                    // The special-needs column holds comma-separated lookup IDs, so "3,7," yields
                    // 3, 7 and an empty piece that is skipped. Each ID's lookup item supplies the
                    // icon's tooltip and its file name under ~/images/icons/.
                    string[] splitSpecialNeeds = specialNeeds.Split(',');

                    if (splitSpecialNeeds.Length > 0)
                    {
                        LookupTable aRemoteLookupObject = new LookupTable();
                        aRemoteLookupObject.PrimaryConnect = dbConnector.GetConnectionString();

                        foreach (string s2 in splitSpecialNeeds)
                        {
                            if (!s2.Equals(""))
                            {
                                int lObjectId = Convert.ToInt32(s2);
                                LookupTableModel aRemoteItem = aRemoteLookupObject.GetItem(lObjectId);

                                System.Web.UI.WebControls.Image pic = new System.Web.UI.WebControls.Image();
                                pic.ToolTip = aRemoteItem.ItemName;
                                pic.ImageUrl = "~/images/icons/" + aRemoteItem.ItemValue;
                                pic.ImageAlign = ImageAlign.AbsMiddle;
                                pic.CssClass = "specialNeedIcon";
                                e.Row.Cells[2].Controls.Add(pic);
                            }
                        }
                    }
                }

                // display amount of time waiting
                DateTime nonCallTime = Convert.ToDateTime(GetGridDataValue(e, "timeIn"));

                //Check to see if the request expired.  If so, then it should not be callable.
                if (nonCallTime.Date < GetLocalDateTime().Date)
                {
                    e.Row.Cells[4].Text = "Expired!";
                    e.Row.BackColor = Color.LightGoldenrodYellow;

                    expiredRequests = true;
                    expiredCount++;

                }

                // Display proper date/time format
                e.Row.Cells[6].Text = string.Format("{0}/{1}/{2} {3}:{4}:{5}", nonCallTime.Month, nonCallTime.Day, nonCallTime.Year, nonCallTime.Hour, nonCallTime.Minute, nonCallTime.Second);

                //Check to see if it's a flagged customer and update that column.
                bool searchResults = false;

                FSRestrictedAccess searchForName = new FSRestrictedAccess();
                // Pass in a list of users, instead of getting all records!
                // For performance reasons

                var aRemoteRestrictedObject = searchForName.SearchForName(firstname, lastname, restrictedList);

                if (aRemoteRestrictedObject.Count > 0)
                {
                    searchResults = true;

                    // Each hit appends a record to the "ral" list kept in ViewState across rows,
                    // storing the request ID, name and hit count; the UID is filled only when
                    // exactly one record matched.
                    var raList = (List<RARecord>)this.ViewState["ral"];

                    if (raList == null)
                    {
                        raList = new List<RARecord>();
                    }

                    RARecord aRemoteRecord = new RARecord();
                    aRemoteRecord.RequestID = GetGridDataIntValue(e, "requestID");
                    aRemoteRecord.FirstName = firstname;
                    aRemoteRecord.LastName = lastname;
                    aRemoteRecord.Hits = aRemoteRestrictedObject.Count;

                    if (aRemoteRestrictedObject.Count == 1)
                    {
                        aRemoteRecord.UID = aRemoteRestrictedObject[0].UID;
                    }

                    raList.Add(aRemoteRecord);
                    this.ViewState["ral"] = raList;
                }

                if (!searchResults)
                {
                    // Hide warning button if there are no restricted records
                    ImageButton w = (ImageButton)e.Row.Cells[5].Controls[1];
                    w.Visible = false;
                }
                else
                {
                    // The page-level alert is only ever turned on here, so a single flagged row
                    // makes it visible for the whole grid.
                    flaggedCustomerAlert.Visible = true;
                }
            }
        }
        /* 
         * Note!
         * Only primitive exception types can be caught here because a request may fail due to 
         * the database being down. I have noted some instances where specific exceptions ARE 
         * caught because these functions ARE supposed to fail butin general, if the DB is down, 
         * we want to display the error.
         */
        catch (Exception exc)
        {
            // A failing row is logged and counted, then marked "Not available" and "ERROR!", has
            // the control at index 1 of its sixth cell removed, and gets a link to the repair page
            // carrying its request ID in place of the service text.
            log.Error(exc);
            loadRequestsErrorCount++;            

            //trigger if there's a repair needed to an empty row.
            e.Row.Cells[0].Text = "Not available";            
            e.Row.Cells[4].Text = "ERROR!";
            e.Row.Cells[5].Controls.RemoveAt(1);

            e.Row.Cells[2].Text = string.Format("<a href=\"Repair.aspx?id={0}\">Click to delete this broken request</a>", GetGridDataValue(e, "requestID").ToString());            
        }
    }

    /// <summary>
    /// Resets the request form and opens it for a new check-in, using the queue type and queue ID
    /// kept in ViewState (0 when absent). A card swipe also starts a customer search, and noRebind
    /// is passed through to the client script.
    /// </summary>
    private void NewCheckIn(bool fromCardSwipe, bool noRebind)
    {
        try
        {
            // The form is cleared first so nothing from a previous request or edit remains; isEdit
            // is cleared as well, so later steps do not treat this as an edit.
            ResetRequestForm(false);

            requestFormStatus.Value = "new";

            this.ViewState["isEdit"] = null;

            //setting the queue type controls the additional fields that appear.  In this case, this is always a walk-in
            int currentQueueTypeId = 0;
            int currentQueueId = 0;

            if (this.ViewState["currentQueueType"] != null)
            {
                currentQueueTypeId = Convert.ToInt32(this.ViewState["currentQueueType"]);
            }

            if (this.ViewState["currentQueueID"] != null)
            {
                currentQueueId = Convert.ToInt32(this.ViewState["currentQueueID"]);
            }

            int locationID = 0;

            // Queues come from the session user's location, with the stored queue preselected.
            LoadQueues(sessionUser.LocationID, currentQueueTypeId, lstQueue, currentQueueId);

            // The first part of the selected "id|type" value is used to load the service list and
            // is also stored in locationID, which goes to LoadAssignToList as its second argument;
            // an empty selection leaves it at 0.
            if (!lstQueue.SelectedItem.Value.Equals(""))
            {
                string[] queueInfo = lstQueue.SelectedItem.Value.Split('|');

                LoadServices(Convert.ToInt32(queueInfo[0]), lstService);
                locationID = Convert.ToInt32(queueInfo[0]);
            }

            LoadAssignToList(sessionUser.LocationID, locationID, systemData.ShowAllUsersAtLocation,
                             requestedUser, Common.GetEnumeratedTypeValue<QueueType>(currentQueueTypeId.ToString()), false);

            //Default is still walk-in.
            if (currentQueueTypeId == 0)
            {
                assignToMe.Visible = true;
                lblSpecialNeeds.Visible = true;
                requestedUser.Visible = true;
                lblRequestedUser.Visible = true;
                lstSpecialNeeds.Visible = true;

                if (systemData.AllowCustomerNotification)
                {
                    lblSMS.Visible = true;
                    smsPanel.Visible = true;
                }
            }
            else
            {
                requestedUser.Visible = true;
                lblRequestedUser.Visible = true;
                lblSpecialNeeds.Visible = false;
                lstSpecialNeeds.Visible = false;
                assignToMe.Visible = false;
                SetDropDownListSelection(sessionUser.UserDS.UserID.ToString(), requestedUser);

                lblSMS.Visible = false;
                smsPanel.Visible = false;

                sendSMS.Checked = false;

            }

            this.ViewState["requestMode"] = "walk-in";

            // After a card swipe the customer search runs at once and the label prompts the user
            // to pick one of the matches.
            if (fromCardSwipe)
            {
                SearchCustomers(0, true);
                lblCustomer.Text = string.Format("Select {0}:", systemData.PersonDescriptor);
            }

            // The bool is written in its string form, so the script receives 'New Request','True'
            // or 'New Request','False'.
            RunJQueryScript("openRequest", string.Format("'New Request','{0}'", noRebind), false);


        }
        catch (Exception exc)
        {
            throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message));
        }

    }

    protected void cmdCreate_Click(object sender, EventArgs e)
    {

        try
        {
            // The queue type is forced to 0 so NewCheckIn takes the walk-in layout regardless of
            // the queue type shown before.
            this.ViewState["currentQueueType"] = 0;
            NewCheckIn(false, false);
        }
        catch (Exception exc)
        {
            ThrowException(exc);
        }
    }

    /// <summary>
    /// Binds in-service requests at the user's location to the in-service grid at the given page.
    /// Users without queue access get no binding at all.
    /// </summary>
    private void LoadInServiceRequests(int pageIndex)
    {
        try
        {
            //We only show this if the user has committed to taking the checkin assigned to them.
            //Only supervisors/secretaries, groupadmins or individuals with management permissions should be able to RE-assign a request to a different party.
            if (sessionUser.HasQueueAccess)
            {

                RServiceRequest aRemoteRequestObject = new RServiceRequest();
                aRemoteRequestObject.PrimaryConnect = dbConnector.GetConnectionString();

                // Gets ALL assigned requests for all consultants at the location
                DataView activeRequests = aRemoteRequestObject.GetActiveRequestsByLocation(sessionUser.LocationID, GetLocalDateTime().Subtract(new TimeSpan(7, 0, 0, 0)), GetLocalDateTime(), RequestStatusType.InService);
                activeRequests.Sort = "timeIn";

                // Hides service requests from queues the user did not select

                // Check to see which queues this user actually logged into
                if (this.ViewState["sessionQueueArray"] != null)
                {
                    // The keys of the stored queue table form an OR filter, so queues 3 and 5 give
                    // "queueID=3 OR queueID=5". If the key is absent no filter is set, and an
                    // empty table gives an empty filter.
                    Hashtable selectedQueues = (Hashtable)this.ViewState["sessionQueueArray"];

                    bool orFlag = false;
                    StringBuilder queueFilter = new StringBuilder();

                    foreach (string queueID in selectedQueues.Keys)
                    {
                        if (orFlag)
                        {
                            queueFilter.Append(" OR ");
                        }

                        queueFilter.AppendFormat("queueID={0}", queueID);
                        orFlag = true;
                    }

                    activeRequests.RowFilter = queueFilter.ToString();
                }

                // The user view is loaded only when it is still null, so later calls in the same
                // request reuse it; it is also the view that pending-row binding filters to show
                // requested-user names.
                if (xrefUsers == null)
                {
                    // Load names that will be displayed in the service queue

                    RUser aRemoteUserObject = new RUser();
                    aRemoteUserObject.PrimaryConnect = dbConnector.GetConnectionString();

                    xrefUsers = aRemoteUserObject.GetUsers(UserStatusType.Current).DefaultView;
                }

                lstInService.DataSource = activeRequests;
                lstInService.PageIndex = pageIndex;
                lstInService.DataBind();

                UpdatePanelInService.Update();
            }
        }
        catch (Exception exc)
        {
            throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message));
        }
    }
}
}
