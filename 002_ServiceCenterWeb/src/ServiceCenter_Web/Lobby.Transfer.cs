/*
 * Drives the lobby page's customer panel and its request transfer, abandon, history and counter
 * dialogs as part of the Lobby page class. Customer data and its enabled custom fields are read
 * through the remoting data classes and rendered either as HTML-encoded read-only labels or as
 * generated editor controls with validators. The transfer flow runs in three steps:
 * ReassignRequest fills the queue list and opens the dialog, the queue and service list events
 * refill dependent lists, and cmdTransferRequest_Click writes the request, ticket and service
 * records. State between postbacks lives in ViewState entries such as activeRequest,
 * assigningService, requestMode and abandonID, which handlers read back before acting. Private
 * helpers and several grid handlers rethrow a new exception prefixed with the class and method
 * name, while button and list handlers hand errors to ThrowException.
 */
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn
    {
        #region Supporting Methods
        /// <summary>
        /// Loads the custom fields custom field.
        /// </summary>
        /// <param name="custID">The customer ID.</param>
        /// <param name="forEdit">if set to <c>true</c> [for edit].</param>
        private void LoadCustomerCustomFields(int custID, bool forEdit)
        {
            try
            {
                // The same RCustomField instance serves both the field definitions and the
                // customer's stored values, so its connection string is set once before either
                // call.
                RCustomField dlCustomField = new RCustomField();
                dlCustomField.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dvCustFields = dlCustomField.GetFields(
                     ScreenTypeID.Customer).Tables[0].DefaultView;
                // Only enabled definitions are rendered, sorted by name, so both the edit and view
                // tables list fields alphabetically; a disabled field never gets a row even if the
                // customer has a stored value for it.
                dvCustFields.RowFilter = "enabled = 1";
                dvCustFields.Sort = "fieldName";

                //Load in custom field datasets
                DataView dvCusField = dlCustomField.GetFieldValues(custID).Tables[0].DefaultView;

                // loadRows becomes true once any row is added and decides at the end whether the
                // target table is shown; with no enabled fields, or in edit mode with only
                // unsupported field types, the table stays hidden.
                bool loadRows = false;
                if (forEdit)
                {
                    //for Edit mode, the screen uses text boxes, or a select list
                    foreach (DataRowView drv in dvCustFields)
                    {
                        // fieldID becomes part of each generated control ID, e.g. field 12 yields
                        // an editor with ID cf12 and a required validator require12, which is how
                        // validators are tied to their editor.
                        int fieldID = Common.GetDataRowForType<int>(drv, "fieldID");
                        TableRow tr = new TableRow();
                        TableCell tc = new TableCell();

                        tc.Width = new Unit(160, UnitType.Pixel);
                        tc.CssClass = "greyLabel";
                        // The field name is HTML-encoded because Text renders as raw markup; the
                        // asterisk span appended below stays unencoded so it renders as markup.
                        tc.Text = string.Format("{0}:", HttpUtility.HtmlEncode(Common.GetDataRowString(drv, "fieldName")));

                        if (Common.GetDataRowForType<bool>(drv, "isRequired"))
                        {
                            tc.Text += "<span class=\"val\">*</span>";

                        }

                        tr.Cells.Add(tc);

                        tc = new TableCell();

                        Control targetControl = null;
                        RegularExpressionValidator reValidator = null;
                        RequiredFieldValidator rfValidator = null;

                        CustomFieldType cfType = Common.GetEnumeratedTypeValue<CustomFieldType>(
                            Common.GetDataRowString(drv, "fieldType"));

                        //setup editor type based on field type
                        string xmlValue = Common.GetDataRowString(drv, "fieldValues");

                        // fieldValues holds either JSON, which is deserialized into
                        // CustomFieldValue, or a plain string, which is wrapped in a new
                        // CustomFieldValue as its FieldValues, so the select-list branch can read
                        // its options from FieldValues either way.
                        CustomFieldValue cfValues = null;
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        if (RBase.IsJSON(xmlValue))
                        {
                            cfValues = js.Deserialize<CustomFieldValue>(xmlValue);
                        }
                        else
                        {
                            cfValues = new CustomFieldValue();
                            cfValues.FieldValues = xmlValue;
                        }

                        // Only the four text types and SelectList get an editor; any other type
                        // hits default, whose continue drops the half-built row, so that field is
                        // neither shown nor counted in loadRows.
                        switch (cfType)
                        {
                            //0 = Text Input, 5 = email, 6 = URL, 8 = Phone Number
                            case CustomFieldType.TextInput:
                            case CustomFieldType.Email:
                            case CustomFieldType.URL:
                            case CustomFieldType.Phone:
                                // All four text types share one single-line box; the inner switch
                                // only adds an HTML input type and a format validator, and
                                // TextInput passes through it with neither.
                                TextBox txtCFValue = new TextBox();
                                txtCFValue.ID = string.Format("cf{0}", fieldID);
                                txtCFValue.Width = new Unit(200, UnitType.Pixel);
                                txtCFValue.TextMode = TextBoxMode.SingleLine;

                                //Based on field Type, setup validators, etc.
                                switch (cfType)
                                {
                                    case CustomFieldType.Email:
                                        //Set Attributes
                                        txtCFValue.Attributes.Add("type", "email");

                                        //Setup RegularExpressionValidator
                                        reValidator = new RegularExpressionValidator();
                                        reValidator.CssClass = "val";
                                        reValidator.ValidationExpression = "\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*";
                                        reValidator.ErrorMessage = "Invalid";
                                        reValidator.ValidationGroup = "valRequest";
                                        reValidator.ControlToValidate = txtCFValue.ID;
                                        reValidator.Display = ValidatorDisplay.Dynamic;

                                        break;
                                    // As with email, the HTML input type is set in addition to the
                                    // server-side pattern, and the validator joins the valRequest
                                    // group so it fires with the others.
                                    case CustomFieldType.URL:
                                        //Set Attributes
                                        txtCFValue.Attributes.Add("type", "url");

                                        reValidator = new RegularExpressionValidator();
                                        reValidator.CssClass = "val";
                                        //This RegEx allows things like: www.google.com - http://www.google.com - http://google.com/localpath
                                        reValidator.ValidationExpression = "(http(s)?://)?([\\w-]+\\.)+[\\w-]+(/[\\w- ;,./?%&=]*)?";
                                        reValidator.ControlToValidate = txtCFValue.ID;
                                        reValidator.ErrorMessage = "Invalid";
                                        reValidator.ValidationGroup = "valRequest";
                                        reValidator.Display = ValidatorDisplay.Dynamic;

                                        break;
                                    // Phone gets no input type, only the pattern: an optional area
                                    // code written as (555) with an optional space or as 555-,
                                    // then 123-4567, so (555) 123-4567, 555-123-4567 and 123-4567
                                    // pass while 5551234567 fails.
                                    case CustomFieldType.Phone:
                                        reValidator = new RegularExpressionValidator();
                                        reValidator.CssClass = "val";
                                        reValidator.ValidationExpression = "((\\(\\d{3}\\) ?)|(\\d{3}-))?\\d{3}-\\d{4}";
                                        reValidator.ControlToValidate = txtCFValue.ID;
                                        reValidator.ErrorMessage = "Invalid";
                                        reValidator.ValidationGroup = "valRequest";
                                        reValidator.Display = ValidatorDisplay.Dynamic;
                                        break;
                                }

                                // targetControl carries the editor out of the switch so the value
                                // fill, validator wiring and cell placement below treat text boxes
                                // and lists alike.
                                targetControl = txtCFValue;
                                break;
                            case CustomFieldType.SelectList:
                                DropDownList lstCFValue = new DropDownList();
                                lstCFValue.ID = string.Format("cf{0}", fieldID);

                                // Options are pipe-separated and trimmed, e.g. "Red | Green|Blue"
                                // gives items "", "Red", "Green", "Blue"; the blank first item,
                                // selected by default, has an empty value that matches a
                                // RequiredFieldValidator's default initial value, so an untouched
                                // required list fails validation.
                                string[] vals = cfValues.FieldValues.Split('|');
                                lstCFValue.Items.Add(new ListItem("", ""));
                                foreach (string val in vals)
                                {
                                    // ListItem built from text alone uses the text as its value
                                    // too, which is why the stored value can be found later with
                                    // FindByValue.
                                    lstCFValue.Items.Add(new ListItem(val.Trim()));
                                }
                                lstCFValue.SelectedIndex = 0;

                                targetControl = lstCFValue;
                                break;
                            default:
                                continue;
                        }

                        // The required validator points at targetControl.ID, so it can only be
                        // created after the switch has produced an editor; it shares the
                        // valRequest group with the format validators so all of them fire on the
                        // same submit.
                        if (Common.GetDataRowForType<bool>(drv, "isRequired"))
                        {
                            rfValidator = new RequiredFieldValidator();
                            rfValidator.ID = string.Format("require{0}", fieldID);
                            rfValidator.ControlToValidate = targetControl.ID;
                            rfValidator.Display = ValidatorDisplay.Dynamic;
                            rfValidator.ErrorMessage = "&nbsp;Required";
                            rfValidator.ForeColor = Color.Red;
                            rfValidator.ValidationGroup = "valRequest";
                        }

                        // dvCusField is one view reused for every field; resetting RowFilter to
                        // this fieldID narrows it to the customer's stored value, and only the
                        // first match is used. With no stored value the editor keeps its empty
                        // default.
                        dvCusField.RowFilter = string.Format("fieldID={0}", fieldID);
                        if (dvCusField.Count > 0)
                        {
                            string fieldValue = Common.GetDataRowString(dvCusField[0], "fieldValue");

                            switch (cfType)
                            {
                                case CustomFieldType.TextInput:
                                case CustomFieldType.Email:
                                case CustomFieldType.URL:
                                case CustomFieldType.Phone:
                                    ((TextBox)targetControl).Text = fieldValue;
                                    break;
                                case CustomFieldType.SelectList:
                                    DropDownList ddlTarget = (DropDownList)targetControl;
                                    // ClearSelection drops the blank item's default selection
                                    // first; if the stored value is no longer among the options,
                                    // nothing is marked selected and the list falls back to
                                    // showing its first, blank item.
                                    ddlTarget.ClearSelection();
                                    ListItem itemDDL = ddlTarget.Items.FindByValue(fieldValue);
                                    if (itemDDL != null)
                                    {
                                        itemDDL.Selected = true;
                                    }
                                    break;
                            }
                        }

                        //Add data
                        tc.Controls.Add(targetControl);

                        // Validators are added after the editor in the same cell, required first
                        // and then format, and with Dynamic display they take space only while
                        // showing an error.
                        if (rfValidator != null)
                        {
                            tc.Controls.Add(rfValidator);
                        }

                        if (reValidator != null)
                        {
                            tc.Controls.Add(reValidator);
                        }

                        tr.Cells.Add(tc);

                        // Rows and their controls are built in code on each call, so they are
                        // present only on requests in which this method has run.
                        customerDataCFEdit.Rows.Add(tr);
                        loadRows = true;
                    }

                    if (loadRows)
                    {
                        customerDataCFEdit.Visible = true;
                    }
                    else
                    {
                        customerDataCFEdit.Visible = false;
                    }
                }
                else
                {
                    //Not forEdit, for view mode, the screen just shows data
                    foreach (DataRowView drv in dvCustFields)
                    {
                        // View mode builds a label and value row for every enabled field
                        // regardless of its type, so types skipped in edit mode still appear here.
                        int fieldID = Common.GetDataRowForType<int>(drv, "fieldID");
                        TableRow tr = new TableRow();
                        TableCell tc = new TableCell();

                        tc.Width = new Unit(160, UnitType.Pixel);
                        tc.CssClass = "greyLabel";
                        tc.Text = string.Format("{0}:", HttpUtility.HtmlEncode(Common.GetDataRowString(drv, "fieldName")));

                        tr.Cells.Add(tc);

                        tc = new TableCell();

                        dvCusField.RowFilter = string.Format("fieldID={0}", fieldID);
                        tc = new TableCell();

                        // The stored value is HTML-encoded for display and a field without a
                        // stored row shows "Not provided", so every enabled field yields a row and
                        // the table is visible whenever any field is enabled.
                        if (dvCusField.Count > 0)
                        {
                            string fieldValue = Common.GetDataRowString(dvCusField[0], "fieldValue");
                            tc.Text = HttpUtility.HtmlEncode(fieldValue);
                        }
                        else
                        {
                            tc.Text = "Not provided";
                        }

                        tr.Cells.Add(tc);

                        customerDataCF.Rows.Add(tr);
                        loadRows = true;
                    }

                    if (loadRows)
                    {
                        customerDataCF.Visible = true;
                    }
                    else
                    {
                        customerDataCF.Visible = false;
                    }
                }

            }
            catch (Exception err)
            {
                // Rethrows with the declaring type and method prefixed, e.g.
                // "ServiceCenter_Web.Lobby.LoadCustomerCustomFields: <message>"; only the message
                // text is carried into the new exception.
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }

        /// <summary>
        /// Loads the customer.
        /// </summary>
        /// <param name="custID">The customer ID.</param>
        /// <param name="forEdit">if set to <c>true</c> [for edit].</param>
        private void LoadCustomer(int custID, bool forEdit)
        {
            try
            {
                // The customer record is fetched once and then copied either into edit text boxes
                // or into read-only labels, depending on forEdit.
                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = dbConnector.GetConnectionString();

                GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.CustomerDS customerDS =
                    rc.GetCustomer(custID);

                if (forEdit)
                {
                    // Edit mode copies raw values into text boxes without encoding, since a
                    // TextBox encodes its own value when it renders.
                    customerID.Text = customerDS.CustomerID.ToString();
                    update_firstname.Text = customerDS.FirstName;
                    update_lastname.Text = customerDS.LastName;
                    // Dates not later than the 1900 floor are treated as unset and show as blank;
                    // a later date is formatted as month/day/four-digit year.
                    update_dob.Text = customerDS.DateOfBirth > new DateTime(1900, 1, 1) ? customerDS.DateOfBirth.ToString("MM/dd/yyyy") : "";
                    update_middle.Text = customerDS.MiddleName;
                    update_email.Text = customerDS.Email;
                    update_phone.Text = customerDS.Phone;
                    update_mobile.Text = customerDS.Mobile;
                    update_address.Text = customerDS.Address;
                    update_city.Text = customerDS.City;
                    update_state.Text = customerDS.State;
                    update_zip.Text = customerDS.Postal;
                    internalCustomerNumber.Text = customerDS.InternalCustomerID;
                    update_ssn.Text = customerDS.SocialSecurityNumber;
                    customerComment.Text = customerDS.ExtendedData.TicklerMessage;

                    // The custom-field editors are built with forEdit true so they land in
                    // customerDataCFEdit rather than the view table.
                    LoadCustomerCustomFields(customerDS.CustomerID, true);
                    // Focus is set on firstName and UpdatePanelProps is refreshed so the partial
                    // postback carries the filled editors to the browser.
                    SetAjaxFocus(firstName);

                    UpdatePanelProps.Update();
                }
                else
                {
                    cdID.Text = customerDS.CustomerID.ToString();
                    // Name parts are joined with single spaces and encoded as a whole, so an empty
                    // middle name leaves two spaces, e.g. first "A", middle "", last "B" gives "A
                    // B".
                    cdName.Text = HttpUtility.HtmlEncode(string.Format("{0} {1} {2}", customerDS.FirstName,
                        customerDS.MiddleName, customerDS.LastName));
                    // The same 1900 floor applies here, but an unset date shows "Not provided"
                    // instead of a blank.
                    cdDOB.Text = customerDS.DateOfBirth > new DateTime(1900, 1, 1) ?
                        customerDS.DateOfBirth.ToString("MM/dd/yyyy") : "Not provided";

                    // The address block puts the street on its own line with <br/> and joins city,
                    // state and postal with trailing spaces, each part encoded and skipped when
                    // empty; e.g. street and city only give "street<br/>city ". If every part is
                    // empty the builder stays empty and "Not provided" is shown.
                    StringBuilder sb = new StringBuilder();

                    if (!String.IsNullOrEmpty(customerDS.Address))
                    {
                        sb.AppendFormat("{0}<br/>", HttpUtility.HtmlEncode(customerDS.Address));
                    }
                    if (!String.IsNullOrEmpty(customerDS.City))
                    {
                        sb.AppendFormat("{0} ", HttpUtility.HtmlEncode(customerDS.City));
                    }
                    if (!String.IsNullOrEmpty(customerDS.State))
                    {
                        sb.AppendFormat("{0} ", HttpUtility.HtmlEncode(customerDS.State));
                    }
                    if (!String.IsNullOrEmpty(customerDS.Postal))
                    {
                        sb.AppendFormat("{0} ", HttpUtility.HtmlEncode(customerDS.Postal));
                    }

                    if (!String.IsNullOrEmpty(sb.ToString()))
                    {
                        cdAddress.Text = sb.ToString();
                    }
                    else
                    {
                        cdAddress.Text = "Not provided";
                    }

                    // Each contact field is either encoded or replaced by "Not provided"; the
                    // comments label uses "None" instead.
                    cdPhone.Text = (!String.IsNullOrEmpty(customerDS.Phone)) ?
                        HttpUtility.HtmlEncode(customerDS.Phone) : "Not provided";
                    cdMobile.Text = (!String.IsNullOrEmpty(customerDS.Mobile)) ?
                        HttpUtility.HtmlEncode(customerDS.Mobile) : "Not provided";
                    cdEmail.Text = (!String.IsNullOrEmpty(customerDS.Email)) ?
                        HttpUtility.HtmlEncode(customerDS.Email) : "Not provided";
                    cdComments.Text = (!String.IsNullOrEmpty(customerDS.ExtendedData.TicklerMessage)) ?
                        HttpUtility.HtmlEncode(customerDS.ExtendedData.TicklerMessage) : "None";

                    // View-mode custom fields go to customerDataCF, and UpdatePanelCustomerData is
                    // refreshed so the partial postback carries the new labels.
                    LoadCustomerCustomFields(customerDS.CustomerID, false);

                    UpdatePanelCustomerData.Update();
                }

                // Both modes store the fetched record in ViewState, which requires CustomerDS to
                // be serializable and makes it available to later postbacks of this page.
                ViewState["customerDS"] = customerDS;
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }

        /// <summary>
        /// Reassigns the request.
        /// </summary>
        private void ReassignRequest()
        {
            try
            {
                // Fills lstTransferQueue with the queues of the signed-in user's location.
                LoadQueues(sessionUser.LocationID, 0, lstTransferQueue, 0);

                // When the list holds a single entry, TransferQueueServiceChange runs at once so
                // the service list is filled without the user changing the queue selection.
                if (lstTransferQueue.Items.Count == 1)
                {
                    //Automattically setup service lists too...
                    TransferQueueServiceChange();
                    UpdatePanelTransfer.Update();
                }

                // assignServicePanel is hidden before the dialog opens, so the reassign dialog
                // starts without that panel.
                assignServicePanel.Visible = false;
                UpdatePanelTransfer.Update();

                // Opens the transfer-request dialog; the same id is closed by CloseModal after a
                // transfer or a cancel.
                OpenModalWithTitle("Reassign Request", "transfer-request");
            }
            catch (Exception err)
            {
                // Unlike most helpers here, this wrapper also appends the stack trace of the
                // caught exception to the message.
                throw new Exception(string.Format("{0}.{1}: {2} {3}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message, err.StackTrace));
            }
        }

        /// <summary>
        /// Transfers a queue.
        /// </summary>
        private void TransferQueueServiceChange()
        {
            try
            {
                // Queue values have the form "queueID|queueType", e.g. a value starting "7|" loads
                // the services of queue 7 into lstTransferService, while an empty value clears the
                // service list. A value without a pipe makes arrVal[1] throw, and that error is
                // rethrown wrapped.
                if (!lstTransferQueue.SelectedItem.Value.Equals(""))
                {
                    string[] arrVal = lstTransferQueue.SelectedItem.Value.Split('|');
                    int queueID = Convert.ToInt32(arrVal[0]);
                    QueueType queueType = Common.GetEnumeratedTypeValue<QueueType>(arrVal[1]);

                    LoadServices(queueID, lstTransferService);
                }
                else
                {
                    lstTransferService.Items.Clear();
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }
        #endregion Supporting Methods
        #region Event Handling
        /// <summary>
        /// Handles the Click event of the cmdTransferRequest control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void cmdTransferRequest_Click(object sender, System.EventArgs e)
        {
            try
            {
                // assigningService follows the mere presence of the ViewState flag, whatever its
                // value, and switches the handler between a full transfer and an in-place service
                // assignment.
                bool assigningService = false;
                bool needToSendToQueue = false;

                if (ViewState["assigningService"] != null)
                {
                    assigningService = true;
                }

                // The active request is restored from ViewState on each click because page fields
                // do not survive postbacks.
                activeRequest =
                    (ActiveRequest)ViewState["activeRequest"];

                string strSelQueueID = lstTransferQueue.SelectedItem.Value;
                if (!String.IsNullOrEmpty(strSelQueueID))
                {
                    string[] arrVal = strSelQueueID.Split('|');
                    // The queue value must split into exactly two parts; anything else is logged
                    // and reported to the user without touching the request.
                    if (arrVal.Length == 2)
                    {
                        int queueID = Convert.ToInt32(arrVal[0]);
                        // The service value is parsed as an integer, so -1, the choice that opens
                        // the free-text service box, flows through as serviceID -1 together with
                        // the typed override.
                        int serviceID = Convert.ToInt32(lstTransferService.SelectedItem.Value);
                        string serviceDescOvrd = otherTransferService.Text;

                        // changedService records whether queue, service or override text differ
                        // from the current tickets, and needToSendToQueue is set only by a queue
                        // change. E.g. keeping the queue but changing service 10 to 12 sets only
                        // changedService, while moving from queue 4 to 7 sets both.
                        bool changedService = false;

                        //check if we've actually changed something!
                        if (activeRequest.RequestTicketDS.QueueID != queueID)
                        {
                            changedService = true;
                            needToSendToQueue = true;
                        }

                        if (activeRequest.ServiceTicketDS.ServiceID != serviceID)
                        {
                            changedService = true;
                        }

                        if (!activeRequest.ServiceTicketDS.ServiceDescOvrd.Equals(serviceDescOvrd))
                        {
                            changedService = true;
                        }

                        if (changedService)
                        {
                            QueueType queuePrioType = 0;

                            // Outside service assignment the status is reset: requestMode "call"
                            // marks the request CalledForService and writes it with PriorityQueue,
                            // while any other mode or none returns it InQueue. queuePrioType
                            // otherwise stays 0.
                            if (!assigningService)
                            {
                                if (ViewState["requestMode"] != null)
                                {
                                    if (ViewState["requestMode"].Equals("call"))
                                    {
                                        activeRequest.RequestDS.Status = RequestStatusType.CalledForService;
                                        queuePrioType = QueueType.PriorityQueue;
                                    }
                                    else
                                    {
                                        activeRequest.RequestDS.Status = RequestStatusType.InQueue;
                                    }
                                }
                                else
                                {
                                    activeRequest.RequestDS.Status = RequestStatusType.InQueue;

                                }
                            }

                            RServiceRequest srr = new RServiceRequest();
                            srr.PrimaryConnect = dbConnector.GetConnectionString();

                            // RequestDS takes the new queue and service with an empty override;
                            // the typed override is kept only on the service ticket further down.
                            activeRequest.RequestDS.QueueID = queueID;
                            activeRequest.RequestDS.ServiceID = serviceID;
                            activeRequest.RequestDS.ServiceDescOvrd = "";

                            // An assignment that also changes queue is set InQueue here, since the
                            // status block above is skipped for assignments.
                            if ((assigningService) && (needToSendToQueue))
                            {
                                activeRequest.RequestDS.Status = RequestStatusType.InQueue;
                            }

                            // WriteRequest's result gates all further writes: a negative value
                            // skips the ticket, service and screen updates, while the flag reset
                            // after this block still runs.
                            int requestID = srr.WriteRequest(activeRequest.RequestDS, queuePrioType);

                            if (requestID >= 0)
                            {
                                // The full transfer path runs for any normal transfer and for an
                                // assignment that moved queues; an assignment within the same
                                // queue only updates the service ticket.
                                if ((!assigningService) || ((assigningService) && (needToSendToQueue)))
                                {
                                    RRequestTicket rrt = new RRequestTicket();
                                    rrt.PrimaryConnect = dbConnector.GetConnectionString();

                                    DateTime modTime = GetLocalDateTime();

                                    // Ensure that there is no decimal point...
                                    DateTime localNextCall = new DateTime(modTime.Year, modTime.Month, modTime.Day, modTime.Hour, modTime.Minute, 0, 0);

                                    activeRequest.RequestTicketDS.TimeOut = localNextCall;
                                    // The ticket comment is the comments box text prefixed with
                                    // "TRANSFER - ", and the action is set to Transfer before the
                                    // ticket is written.
                                    activeRequest.RequestTicketDS.Comments = string.Format("TRANSFER - {0}", comments.Text);
                                    activeRequest.RequestTicketDS.TicketAction = TicketActionType.Transfer;
                                    rrt.WriteRequestTicket(activeRequest.RequestTicketDS);

                                    // The service ticket's TimeStart is reset to the same 1900
                                    // floor this file treats as an unset date, and the ticket gets
                                    // the new service and the typed override.
                                    activeRequest.ServiceTicketDS.TimeStart = new DateTime(1900, 01, 01, 0, 0, 0);
                                    activeRequest.ServiceTicketDS.ServiceID = serviceID;
                                    activeRequest.ServiceTicketDS.ServiceDescOvrd = serviceDescOvrd;
                                    srr.WriteRequestService(activeRequest.ServiceTicketDS);
                                }
                                else if (assigningService)
                                {
                                    activeRequest.ServiceTicketDS.ServiceID = serviceID;
                                    activeRequest.ServiceTicketDS.ServiceDescOvrd = serviceDescOvrd;
                                    srr.WriteRequestService(activeRequest.ServiceTicketDS);
                                }

                                // QuitWorkRecord receives RequestDS.QueueID, which already holds
                                // the newly selected queue, and the user is then set Ready; a
                                // same-queue assignment instead reloads the worked services and
                                // the help card for the new service.
                                if ((!assigningService) || ((assigningService) && (needToSendToQueue)))
                                {
                                    // Clear Lobby Agents Working On The Ticket.
                                    QuitWorkRecord(activeRequest.RequestDS.QueueID, false, activeRequest.IsGlobalQueue, false);

                                    // Update the Lobby Agents status back to ready so they can pick another ticket...
                                    ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.Ready);
                                }
                                else
                                {
                                    LoadWorkedServices();
                                    LoadHelpCard(activeRequest.ServiceTicketDS.ServiceID);
                                }

                                // Queues are refreshed, the dialog selections cleared and the
                                // modal closed only after a successful write.
                                RefreshQueues();
                                CancelTransfer();
                                CloseModal("transfer-request");
                            }
                        }
                        else
                        {
                            // Nothing is written when queue, service and override text all match
                            // the current values.
                            ShowDialogBox("Error", "The queue and/or service must be different than the original to transfer this request.");
                        }

                        // The assigning flag is cleared and the cancel button shown again whether
                        // or not the transfer succeeded, so the next opening of the dialog behaves
                        // as a normal transfer unless the flag is set again.
                        ViewState["assigningService"] = null;
                        cmdCancelTransfer.Visible = true;
                        UpdatePanelTransfer.Update();
                    }
                    else
                    {
                        log.ErrorFormat("Value of lstTransferQueue is {0}", lstTransferQueue.SelectedItem.Value);
                        ShowDialogBox("Error", "A valid queue was not selected.  Please click Cancel and retry the request");
                    }
                }
                else
                {
                    ShowDialogBox("Error", "A valid queue was not selected.  Please click Cancel and retry the request");
                }
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Cancels the transfer.
        /// </summary>
        private void CancelTransfer()
        {
            try
            {
                // Only the selections and the override panel are reset; the service list items and
                // the override text stay as they were.
                lstTransferQueue.ClearSelection();
                lstTransferService.ClearSelection();
                otherTransferServicePanel.Visible = false;

                UpdatePanelTransfer.Update();
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }

        /// <summary>
        /// Handles the Click event of the cmdCancelTransfer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void cmdCancelTransfer_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Closes the same transfer-request dialog that ReassignRequest opened, after
                // clearing its selections.
                CancelTransfer();
                CloseModal("transfer-request");
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the lstTransferQueue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void lstTransferQueue_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Refills services for the newly chosen queue, or clears them when the blank queue
                // is chosen.
                TransferQueueServiceChange();

            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the lstTransferService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void lstTransferService_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // The -1 service value opens the free-text panel and focuses otherService; any
                // other choice clears otherTransferService, which matters because
                // cmdTransferRequest_Click compares that text with the stored override to decide
                // whether anything changed.
                if (lstTransferService.SelectedItem.Value.Equals("-1"))
                {
                    otherTransferServicePanel.Visible = true;
                    SetAjaxFocus(otherService);
                }
                else
                {
                    otherTransferService.Text = "";
                    otherTransferServicePanel.Visible = false;
                }

                UpdatePanelTransfer.Update();
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Handles the RowDataBound event of the crossSellItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewRowEventArgs"/> instance containing the event data.</param>
        protected void crossSellItems_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // The reason lookup is queried on the first data row and kept in
                    // crossSellReasons, so later rows reuse it while it stays non-null; only rows
                    // with itemStatus 1 are offered.
                    if (crossSellReasons == null)
                    {
                        LookupTable lt = new LookupTable();
                        lt.PrimaryConnect = dbConnector.GetConnectionString();
                        crossSellReasons = lt.GetItems(11).Tables[0].DefaultView;

                        crossSellReasons.RowFilter = "itemStatus = 1";
                    }

                    // The drop-down is expected as the second control of the sixth cell; a
                    // different template makes the index or cast throw, which is rethrown wrapped.
                    // Only DataTextField is set, so each item's value equals its name, and the
                    // blank item inserted after DataBind is selected so no reason is preset.
                    DropDownList ddl =
                        ((DropDownList)(e.Row.Cells[5].Controls[1]));
                    ddl.DataSource = crossSellReasons;
                    ddl.DataTextField = "itemName";
                    ddl.DataBind();
                    ddl.Items.Insert(0, new ListItem("", ""));
                    ddl.SelectedIndex = 0;
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }

        }

        /// <summary>
        /// Handles the Click event of the referredByMe control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void referredByMe_Click(object sender, EventArgs e)
        {
            try
            {
                // Selects the signed-in user's ID in the referredBy list and refreshes PanelNewRec
                // so the change reaches the browser.
                SetDropDownListSelection(sessionUser.UserDS.UserID.ToString(), referredBy);
                PanelNewRec.Update();
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Handles the PageIndexChanging event of the lstCustomerHistory control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewPageEventArgs"/> instance containing the event data.</param>
        protected void lstCustomerHistory_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
        {
            try
            {
                // The grid is bound to a fresh query, so paging reloads the data at the new index
                // through LoadCustomerHistory.
                LoadCustomerHistory(e.NewPageIndex);
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }

        /// <summary>
        /// Handles the RowCommand event of the lstCustomerHistory control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewCommandEventArgs"/> instance containing the event data.</param>
        protected void lstCustomerHistory_RowCommand(object sender, System.Web.UI.WebControls.GridViewCommandEventArgs e)
        {
            try
            {
                // Paging commands are skipped because PageIndexChanging handles them; for other
                // commands only the row's data key is read.
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    int reqID = GetDataKeyValue(lstCustomerHistory, e);
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }

        /// <summary>
        /// Loads the customer history.
        /// </summary>
        /// <param name="pageIndex">Index of the page.</param>
        private void LoadCustomerHistory(int pageIndex)
        {
            try
            {
                // activeRequest is restored from ViewState when the page field is empty, since the
                // customer ID for the query comes from it.
                if (activeRequest == null)
                {
                    activeRequest =
                        (ActiveRequest)ViewState["activeRequest"];
                }

                RServiceRequest rca = new RServiceRequest();
                rca.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable dt = rca.GetCustomerRequests(activeRequest.CustomerDS.CustomerID);

                DataView dv = dt.DefaultView;
                // Only requests with status 2 or 3 are listed, newest timeIn first; PageIndex is
                // set before DataBind so the grid renders the requested page.
                dv.RowFilter = "status = 2 or status =3";
                dv.Sort = "timeIn DESC";

                lstCustomerHistory.DataSource = dv;
                lstCustomerHistory.PageIndex = pageIndex;
                lstCustomerHistory.DataBind();

                UpdatePanelHistory.Update();
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }

        /// <summary>
        /// Handles the RowDataBound event of the lstCustomerHistory control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewRowEventArgs"/> instance containing the event data.</param>
        protected void lstCustomerHistory_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Column 1 shows the service name for a positive serviceID and the free-text
                    // override otherwise, e.g. serviceID -1 shows serviceDescOvrd; both are
                    // HTML-encoded.
                    if (Convert.ToInt32(GetGridDataValue(e, "serviceID")) > 0)
                    {
                        e.Row.Cells[1].Text = HttpUtility.HtmlEncode(GetGridDataValue(e, "serviceName").ToString());
                    }
                    else
                    {
                        e.Row.Cells[1].Text = HttpUtility.HtmlEncode(GetGridDataValue(e, "serviceDescOvrd").ToString());
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }

        /// <summary>
        /// Handles the RowCommand event of the lstPendingQueueWork control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewCommandEventArgs"/> instance containing the event data.</param>
        protected void lstPendingQueueWork_RowCommand(object sender, System.Web.UI.WebControls.GridViewCommandEventArgs e)
        {
            try
            {
                // Paging commands are left to PageIndexChanging; the only command acted on is
                // viewRequest, which opens the mod_view dialog only when LoadRequestForView
                // returns true.
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    int requestID = GetDataKeyValue(lstPendingQueueWork, e);
                    switch (e.CommandName)
                    {
                        case "viewRequest":
                            if (LoadRequestForView(requestID, false))
                            {
                                OpenModal("mod_view");
                            }

                            break;
                    }
                }
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Handles the PageIndexChanging event of the lstPendingQueueWork control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewPageEventArgs"/> instance containing the event data.</param>
        protected void lstPendingQueueWork_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
        {
            try
            {
                // Rebinds the pending work grid at the new page through
                // LoadServiceRequestsForWorkScreen.
                LoadServiceRequestsForWorkScreen(e.NewPageIndex);
            }
            catch (Exception err)
            {
                ThrowException(err);
            }


        }

        /// <summary>
        /// Handles the RowDataBound event of the lstPendingQueueWork control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewRowEventArgs"/> instance containing the event data.</param>
        protected void lstPendingQueueWork_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {

                    // Each data row makes its own customer-name lookup; rows with a customerID of
                    // 0 or less keep what column 0 was bound with.
                    int customerID = GetGridDataIntValue(e, "customerID");

                    RCustomer rc =
                        new RCustomer();
                    rc.PrimaryConnect = dbConnector.GetConnectionString();

                    if (customerID > 0)
                    {
                        e.Row.Cells[0].Text = HttpUtility.HtmlEncode(rc.GetCustomerName(customerID));

                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message));
            }
        }


        /// <summary>
        /// Handles the SelectedIndexChanged event of the editStatus control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void editStatus_SelectedIndexChanged(object sender, System.EventArgs e)
        {

            try
            {
                // The first status entry hides the abandon reason panel and any other entry shows
                // it.
                if (editStatus.SelectedIndex == 0)
                {
                    AbandonReasonPanel.Visible = false;
                }
                else
                {
                    AbandonReasonPanel.Visible = true;
                }

                PanelNewRec.Update();
            }
            catch (Exception err)
            {
                ThrowException(err);
            }



        }

        /// <summary>
        /// Handles the Click event of the submitAbandon control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void submitAbandon_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The inner try routes errors to ThrowException, while the outer finally calls
                // UnblockUI in every case, including when ThrowException itself throws.
                try
                {
                    int requestID = 0;

                    // A pending abandonID in ViewState takes precedence over the active request;
                    // with neither, or with an ID of 0 or less, the user is asked to reopen and
                    // retry.
                    if (ViewState["abandonID"] != null)
                    {
                        requestID = Convert.ToInt32(ViewState["abandonID"]);

                    }
                    else
                    {
                        activeRequest =
                            (ActiveRequest)ViewState["activeRequest"];

                        if (activeRequest != null)
                        {
                            requestID = activeRequest.RequestDS.RequestID;
                        }
                    }

                    if (requestID > 0)
                    {
                        // After abandoning, the comment box is cleared and abandonID removed so
                        // the next abandon falls back to the active request.
                        AbandonRequest(requestID, abandonReasonComment.Text, false);

                        abandonReasonComment.Text = "";
                        UpdatePanelAbandon.Update();

                        ViewState["abandonID"] = null;

                        CloseModal("abandon-request");
                    }
                    else
                    {
                        ShowDialogBox("Error", "Could not abandon this request.  Please reopen the request and try again.");
                    }
                }
                catch (Exception err)
                {
                    ThrowException(err);
                }
            }
            finally
            {
                UnblockUI();
            }
        }

        #region Work Screen Control Events
        /// <summary>
        /// Handles the Click event of the cmdCancelAbandon control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void cmdCancelAbandon_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Cancel clears the typed reason and closes the abandon dialog without calling
                // AbandonRequest.
                abandonReasonComment.Text = "";
                UpdatePanelAbandon.Update();

                CloseModal("abandon-request");
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Handles the Click event of the cancelView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void cancelView_Click(object sender, EventArgs e)
        {
            try
            {
                // Leaving a viewed request sets the user Ready and drops activeRequest and
                // requestMode from ViewState before the client-side closeWorkRequest script runs.
                ChangeUserStatus(sessionUser.UserDS.UserID, sessionUser.LocationID, LoginStatus.Ready);

                ViewState["activeRequest"] = null;
                ViewState["requestMode"] = null;

                RunJQueryScript("closeWorkRequest");
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Handles the Click event of the counterName control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void counterName_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Loads the counter windows.
        /// </summary>
        /// <param name="locationID">The location ID.</param>
        /// <returns>returns true/false</returns>
        private bool LoadCounterWindows(int locationID)
        {
            try
            {
                // Reloads the page's dbConnector from Session before it is used for the counter
                // query.
                dbConnector = (DBConnector)Session["dbConnector"];

                RCounter rct = new RCounter();
                rct.PrimaryConnect = dbConnector.GetConnectionString();

                DataView dvCounters = rct.GetCounters(locationID);
                dvCounters.Sort = "counterName";
                // Only counters with status 1 are bound, sorted by name.
                dvCounters.RowFilter = "status = 1";

                lstCounters.DataSource = dvCounters;
                lstCounters.DataTextField = "counterName";
                lstCounters.DataValueField = "counterID";
                lstCounters.DataBind();
                // The empty-valued Default Assignment entry is inserted after DataBind, since
                // binding replaces the list's items; it is the entry cancelCounter_Click selects
                // by passing "".
                lstCounters.Items.Insert(0, new ListItem("Default Assignment", ""));

                // Returns true only when at least one active counter exists, after preselecting
                // the user's CounterID; false leaves just the default entry in the list.
                if (dvCounters.Count > 0)
                {
                    SetDropDownListSelection(sessionUser.CounterID.ToString(), lstCounters);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}",
                    MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    MethodInfo.GetCurrentMethod().Name,
                    err.Message, err.StackTrace));
            }
        }

        /// <summary>
        /// Handles the Click event of the cancelCounter control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void cancelCounter_Click(object sender, EventArgs e)
        {
            try
            {
                // The modal is closed first and the selection is then reset to the empty-valued
                // Default Assignment entry.
                CloseModal("counter-selection");

                //then clear counter selection!
                SetDropDownListSelection("", lstCounters);
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }
        #endregion Work Screen Control Events
        #endregion Event Handling
    }
}
