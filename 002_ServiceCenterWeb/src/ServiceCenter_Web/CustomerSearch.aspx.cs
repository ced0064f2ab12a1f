/*
 * Backs a customer profile search page. A search box fills a paged results grid, and choosing a
 * row loads that customer's profile, service-request history, linked accounts, comment history and
 * admin-defined custom fields into modal panels. The open customer is kept in ViewState under
 * "customerDS" and the account being edited under "accountDS". The history, accounts and comments
 * paging handlers, the account and profile saves, and the delete all read the customer ID from
 * that entry, so they depend on a row having been opened first. Because custom-field inputs are
 * created in code, Page_Load rebuilds them on every postback while a customer is open, so that
 * cmdSave_Click can find them by their "cf" plus field ID names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Web.Script.Serialization;

namespace ServiceCenter_Web
{
    public partial class CustomerSearch : PageBase_LoggedIn
    {
        /// <summary>
        /// On the first request this sets up the form from organization settings and lookup lists.
        /// On postbacks it only rebuilds the custom-field controls for the customer held in
        /// ViewState.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    //decide which controls to show based on organization settings

                    GetVisibleFields();

                    // The internal number validator and its required marker follow the same system
                    // setting, so the field is enforced only when the marker is shown.
                    requireInternalCustID.Enabled = systemData.InternalCustomerNumberRequired;
                    lblReqInternalCust.Visible = systemData.InternalCustomerNumberRequired;

                    // The values "1" and "0" are parsed back to CustomerStatus by Enum.Parse in
                    // cmdSave_Click. LoadCustomer matches them against the numeric status cast to
                    // string, so they must stay the enum's numeric values.
                    status.Items.Add(new ListItem("Active", (1).ToString()));
                    status.Items.Add(new ListItem("Inactive", (0).ToString()));

                    // Both lists are filled once on the first request; their items are then kept
                    // across postbacks by the page's own state handling.
                    LoadAccountTypes();

                    LoadMobileCarriers();

                    // Users at the ParkAdmin or MSKAdmin level cannot delete a customer record;
                    // every other level keeps the delete button enabled.
                    if (sessionUser.UserDS.UserLevel == UserLevelType.ParkAdmin || sessionUser.UserDS.UserLevel == UserLevelType.MSKAdmin)
                    {
                        cmdDelete.Enabled = false;
                    }

                    // The warning about associated service requests is attached as the button's
                    // title, so it shows as a tooltip rather than as a prompt.
                    cmdDelete.Attributes.Add("title", "Deleting this customer record will also remove service requests associated with this record.  Do you want to continue?");

                    // PersonDescriptor is the organization's word for a customer and is reused in
                    // this label, the page heading, the results grid header and the save and
                    // delete messages.
                    lblInternalCustomerID.Text = string.Format("{0} Number:", systemData.PersonDescriptor);

                    searchTitle.Text = string.Format("{0} Profile Search",Common.ToTitleCase(systemData.PersonDescriptor));

                }
                else
                {
                    // Controls added in code are not kept across postbacks. The custom-field rows
                    // must therefore be rebuilt here, before the click handlers run, so their
                    // posted values are restored and cmdSave_Click can find them. ResetForm clears
                    // this entry, which stops the rebuild once the profile is closed.
                    if (this.ViewState["customerDS"] != null)
                    {
                        // Only the customer ID is taken from the stored record; the field
                        // definitions and values are fetched again from the database.
                        int customerID = ((CustomerDS)this.ViewState["customerDS"]).CustomerID;
                        LoadCustomRequestFields(customerID);
                    }
                }
            }
            catch (Exception err)
            {
                // An error in any setup step ends up here, and the remaining steps of the branch
                // are skipped.
                ThrowException(err);
            }
        }

        /// <summary>
        /// Reads the customer field settings stored as JSON in the ExtDesc of the CustomerFields
        /// lookup item, then hides each field marked HideField along with its label and any tip or
        /// validator tied to it. An empty ExtDesc leaves all fields visible. Entries without
        /// HideField set, or whose field type is not listed in the switch, change nothing.
        /// </summary>
        private void GetVisibleFields()
        {
            try
            {
                List<FieldRequirement> frs = null;

                LookupTable lutReq = new LookupTable();
                lutReq.PrimaryConnect = dbConnector.GetConnectionString();
                LookupTableModel lut = lutReq.GetItem(LUTTableID.CustomerFields);

                if (!string.IsNullOrEmpty(lut.ExtDesc))
                {
                    JavaScriptSerializer j = new JavaScriptSerializer();
                    // The JSON must be a list of FieldRequirement objects. For example, an entry
                    // with Field SSN and HideField true hides the SSN label, box, validator and
                    // tip.
                    frs = j.Deserialize<List<FieldRequirement>>(lut.ExtDesc);

                    foreach (FieldRequirement fr in frs)
                    {
                        //set the visible html controls
                        Label laControl = null;
                        TextBox textControl = null;
                        DropDownList listControl = null;

                        if (fr.HideField)
                        {
                            switch (fr.Field)
                            {
                                case FieldRequirementType.InternalCustomerNumber:
                                    laControl = lblInternalCustomerID;
                                    textControl = internalCustomerID;
                                    break;
                                case FieldRequirementType.MiddleName:
                                    laControl = lblMiddle;
                                    textControl = middle;
                                    break;
                                case FieldRequirementType.DOB:
                                    laControl = lblDOB;
                                    textControl = dob;
                                    // For the DOB, SSN, mobile, home phone and email fields, the
                                    // tips and validators next to the input are hidden too, so
                                    // they are not rendered beside an input that is not shown.
                                    dobTip.Visible = false;
                                    break;
                                case FieldRequirementType.SSN:
                                    laControl = lblSSN;
                                    textControl = ssn;
                                    valSSN.Visible = false;
                                    ssnTip.Visible = false;
                                    break;
                                case FieldRequirementType.Address1:
                                    laControl = lblAddress;
                                    textControl = address;
                                    break;
                                case FieldRequirementType.City:
                                    laControl = lblCity;
                                    textControl = city;
                                    break;
                                case FieldRequirementType.State:
                                    laControl = lblState;
                                    textControl = state;
                                    break;
                                case FieldRequirementType.Zip:
                                    laControl = lblZip;
                                    textControl = zip;
                                    break;
                                case FieldRequirementType.MobilePhone:
                                    laControl = lblMobile;
                                    textControl = mobilePhone;
                                    valMobile.Visible = false;
                                    mobileTip.Visible = false;
                                    break;
                                case FieldRequirementType.HomePhone:
                                    laControl = lblPhone;
                                    textControl = phone;
                                    phoneTip.Visible = false;
                                    valPhone.Visible = false;
                                    break;
                                case FieldRequirementType.Email:
                                    laControl = lblEmail;
                                    textControl = email;
                                    valEmail.Visible = false;
                                    break;
                                case FieldRequirementType.ScanID:
                                    laControl = lblScanID;
                                    textControl = scanID;
                                    break;
                            }

                            // Only the controls picked in the switch are hidden; the null checks
                            // let a case set just some of them.
                            if (laControl != null) laControl.Visible = false;
                            if (textControl != null) textControl.Visible = false;
                            if (listControl != null) listControl.Visible = false;
                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The rethrown exception carries the full type name, the method name and the
                // original message, for example
                // "ServiceCenter_Web.CustomerSearch.GetVisibleFields: " followed by the message.
                // Most private helpers in this page wrap errors the same way.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Fills the mobile provider list with a placeholder whose value is empty, followed by one
        /// item per carrier that uses the provider ID as its value. LoadCustomer selects that
        /// empty-valued placeholder when a customer has no provider.
        /// </summary>
        private void LoadMobileCarriers()
        {
            try
            {
                lstMobileProvider.Items.Add(new ListItem("--- select provider ---", ""));

                List<MobileProviderDS> lProviders = Common.GetMobileCarriers();

                foreach (MobileProviderDS provider in lProviders)
                {
                    // The provider ID is stored as text and converted back to an integer by
                    // Convert.ToInt32 in cmdSave_Click.
                    lstMobileProvider.Items.Add(new ListItem(provider.ProviderName, provider.ProviderID.ToString()));
                }
            }
            catch(Exception e)
            {
                // Unlike the other helpers, this wrapper also appends the inner stack trace to the
                // message.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        protected void cmdSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // A new search always starts on the first page of results.
                LoadCustomers(0); 
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Runs the search on the current text in searchString and binds the results, sorted by
        /// first, middle and last name, to the paged grid at the given page. Only the page index is
        /// passed in, so the search is run again for every page change. UnblockUI runs in the
        /// finally block, so the page is unblocked whether the search succeeds or fails.
        /// </summary>
        private void LoadCustomers(int pageIndex)
        {
            try
            {
                RCustomer rCustomer = new RCustomer();
                rCustomer.PrimaryConnect = dbConnector.GetConnectionString();
                DataSet lds = rCustomer.FindCustomers(searchString.Text);
                DataView ldv = lds.Tables[0].DefaultView;
                // The sort string names the columns firstName, middleName and lastName, so the
                // first table of the result set must contain all three.
                ldv.Sort = "firstName, middleName, lastName";
                searchResults.Visible = true;
                lstResults.DataSource = ldv;
                lstResults.PageIndex = pageIndex;
                lstResults.DataBind();
                // The results grid sits in an UpdatePanel that is refreshed here explicitly, so a
                // partial postback shows the new rows.
                UpdatePanel1.Update();
            }
            catch(Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
            finally
            {
                UnblockUI();
            }
        }

        protected void lnkCancel_Click(object sender, EventArgs e)
        {
            // Passing false to Redirect skips ending the response, so the rest of the request
            // still runs after the redirect is set.
            Response.Redirect("Lobby.aspx", false);
        }

        protected void lstResults_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // The grid's own page change is replaced by a fresh search bound at the new index.
                LoadCustomers(e.NewPageIndex);
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Opens a customer record into a modal window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstResults_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            string name;
            try
            {
                // Pager clicks also raise RowCommand. They are handled by
                // lstResults_PageIndexChanging, so this returns before CommandArgument, which is
                // not a row index in that case, gets parsed.
                if (e.CommandName.Equals("Page")) { return; }
                // Cell 2 holds the name that lstResults_RowDataBound built and HTML-encoded. It is
                // decoded here and later escaped for JavaScript, so the modal title shows the
                // plain name and a quote in it cannot end the script string.
                name = HttpUtility.HtmlDecode(lstResults.Rows[Convert.ToInt32(e.CommandArgument)].Cells[2].Text);
                // The row index from CommandArgument picks the customer ID out of the grid's
                // DataKeys, so the grid's data keys must hold the customer ID.
                int whCustomerID = Convert.ToInt32(lstResults.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);

                // The profile, its three history grids and the custom fields are all loaded before
                // the modal opens. LoadCustomer also stores the customer in ViewState, and the
                // paging handlers and saves read it from there afterwards.
                LoadCustomer(whCustomerID);
                LoadHistory(whCustomerID, 0);
                LoadAccounts(whCustomerID, 0);
                LoadCustomerComments(whCustomerID, 0);
                // Page_Load may already have built custom-field rows for a previously opened
                // customer during this postback. The table is cleared first to avoid duplicate
                // rows and duplicate "cf" control IDs.
                tblCustomFields.Rows.Clear();
                LoadCustomRequestFields(whCustomerID);

                //Open the modal popup
                name = HttpUtility.JavaScriptStringEncode(name);
                // The escaped name is wrapped in single quotes and passed as the argument to the
                // client function openCustomer.
                RunJQueryScript("openCustomer", string.Format("'{0}'", name), false);
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Builds the display name and tickler text for each result row, and relabels the number
        /// column in the header row.
        /// </summary>
        protected void lstResults_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string fName = GetGridDataValue(e,"firstName").ToString();
                    string mName = GetGridDataValue(e, "middleName").ToString();
                    string lName = GetGridDataValue(e, "lastName").ToString();

                    // The middle name and its space are added only when present. For example,
                    // "Ann", "", "Lee" gives "Ann Lee", and "Ann", "B", "Lee" gives "Ann B Lee".
                    string name = fName + " ";
                    if (!mName.Equals(""))
                        name = name + mName + " ";
                    name = name + lName;
                    
                    e.Row.Cells[2].Text = HttpUtility.HtmlEncode(name);

                    // extData holds either JSON for ExtendedCustData or a plain note. From the
                    // JSON form only TicklerMessage is shown; plain text is shown as it is.
                    string notes = GetGridDataStringValue(e, "extData");
                    string ticklerMessage = "";

                    if (RBase.IsJSON(notes))
                    {
                        JavaScriptSerializer j = new JavaScriptSerializer();
                        ExtendedCustData ext = j.Deserialize<ExtendedCustData>(notes);
                        ticklerMessage = ext.TicklerMessage;
                    }
                    else
                    {
                        ticklerMessage = notes;
                    }

                    // Both text cells are HTML-encoded because a cell's Text is rendered as
                    // markup.
                    e.Row.Cells[3].Text = HttpUtility.HtmlEncode(ticklerMessage);
                    
                    //assign onclick events to fire a clientside BlockPage() to prevent the page form firing several events at once
                    ((LinkButton)e.Row.Cells[4].Controls[0]).Attributes.Add("onclick", "BlockPage()");
                }

                if (e.Row.RowType == DataControlRowType.Header)
                {
                    // Header cell 1 takes the organization's term; for example, a descriptor of
                    // "Member" gives "Member Number".
                    e.Row.Cells[1].Text = string.Format("{0} Number",systemData.PersonDescriptor);
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, err.Message));
            }
        }

        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            // Closing the profile clears the stored customer through ResetForm, which also stops
            // Page_Load from rebuilding custom fields on later postbacks.
            ResetForm();
            RunJQueryScript("closeModal", "Customer");
        }

        /// <summary>
        /// Copies the form back onto the CustomerDS that LoadCustomer kept in ViewState, writes it,
        /// and then writes one value per enabled custom field for the returned customer ID. A
        /// customer must have been opened first, so that the ViewState entry is present.
        /// </summary>
        protected void cmdSave_Click(object sender, EventArgs e)
        {
            try
            {
                RCustomer rCustomer = new RCustomer();
                rCustomer.PrimaryConnect = dbConnector.GetConnectionString();

                CustomerDS cust = (CustomerDS)this.ViewState["customerDS"];
                cust.FirstName = firstName.Text;
                cust.LastName = lastName.Text;
                // A blank date of birth is stored as 1 January 1900. LoadCustomer shows only dates
                // after that day, so this marker comes back as an empty box. A non-blank value is
                // parsed by Convert.ToDateTime using the server's current culture.
                cust.DateOfBirth = !dob.Text.Equals("") ? Convert.ToDateTime(dob.Text) : new DateTime(1900, 1, 1);
                cust.SocialSecurityNumber = ssn.Text;
                cust.MiddleName = middle.Text;
                cust.Email = email.Text;
                cust.Phone = phone.Text;
                cust.Mobile = mobilePhone.Text;
                cust.Address = address.Text;
                cust.City = city.Text;
                cust.State = state.Text;
                cust.Postal = zip.Text;
                // The selected value, "1" or "0" from the list built in Page_Load, is parsed as a
                // numeric CustomerStatus.
                cust.Status = (CustomerStatus)Enum.Parse(typeof(CustomerStatus), status.SelectedItem.Value);
                cust.ScanID = scanID.Text;
                cust.InternalCustomerID = internalCustomerID.Text;

                // The provider is read only when a mobile number is given; an empty mobile number
                // saves provider 0 whatever the list shows. When a number is given, the selected
                // value must parse as an integer, so the empty-valued placeholder would fail here.
                if (!string.IsNullOrEmpty(cust.Mobile))
                {
                    cust.MobileProviderID = Convert.ToInt32(lstMobileProvider.SelectedItem.Value);
                }
                else
                {
                    cust.MobileProviderID = 0;
                }

                // The comment box edits the tickler message, which the results grid shows in its
                // fourth column.
                cust.ExtendedData.TicklerMessage = comment.Text;
                

                // The return value is treated as the saved customer's ID. Any value above zero
                // counts as success and becomes the key for the custom field values.
                int customerID = rCustomer.WriteCustomer(cust);
                
                if (customerID > 0)
                {
                    //write out the custom field values
                    RCustomField rCustomField = new RCustomField();
                    rCustomField.PrimaryConnect = dbConnector.GetConnectionString();
                    // Fields are read with the same enabled filter and name sort as in
                    // LoadCustomRequestFields, so each enabled field built on the form has a
                    // matching write here.
                    DataView dvCustomFields = rCustomField.GetFields(ScreenTypeID.CustomerProfile).Tables[0].DefaultView;
                    dvCustomFields.Sort = "fieldName";
                    dvCustomFields.RowFilter = "enabled=1";

                    foreach (DataRowView drv in dvCustomFields)
                    {
                        CustomFieldType fieldType = (CustomFieldType)Enum.Parse(typeof(CustomFieldType), drv["fieldType"].ToString());
                        string customFieldValue = "";

                        switch (fieldType)
                        {
                            case CustomFieldType.TextEntry:
                            case CustomFieldType.Email:
                            case CustomFieldType.Url:
                            case CustomFieldType.PhoneNumber:
                                //find our control
                                TextBox tb = (TextBox)tblCustomFields.FindControl(string.Format("cf{0}", drv["fieldID"]));
                                // Controls are found by the "cf" plus field ID names given in
                                // LoadCustomRequestFields; they exist only because Page_Load
                                // rebuilt them on this postback. A control that cannot be found
                                // leaves the value empty.
                                if (tb != null) customFieldValue = tb.Text;
                                break;
                            case CustomFieldType.Dropdown:
                                DropDownList ddl = (DropDownList)tblCustomFields.FindControl(string.Format("cf{0}", drv["fieldID"]));
                                // Dropdown values equal their trimmed text, and the leading blank
                                // item gives an empty value.
                                if (ddl != null) customFieldValue = ddl.SelectedItem.Value;
                                break;
                            // Other field types have no input here and write an empty string.
                            default:
                                break;
                        }

                        // A value is written for every enabled field, including empty ones, so a
                        // cleared box is passed on as an empty value.
                        rCustomField.WriteCustomFieldValue(Convert.ToInt32(drv["fieldID"]), customerID, customFieldValue);
                    }

                    RunJQueryScript("closeModal", "Customer");
                    // The modal is closed and the message shown only after the customer and all
                    // custom field values have been written.
                    ShowDialogBox("Profile Updated", string.Format("{0} information has been updated.",systemData.PersonDescriptor));
                    
                    // Clearing the stored customer after a successful save means later postbacks
                    // no longer rebuild this customer's custom fields.
                    ResetForm();
                }
                else
                {
                    // A non-positive ID skips the custom field writes and leaves the modal and the
                    // stored customer in place, so the user can retry.
                    ShowDialogBox("Save Failed", "Could not save information.  Please try again.");
                }
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Drops the open customer from ViewState and calls the client script resetTabHome. The
        /// form inputs themselves are refilled by the next LoadCustomer.
        /// </summary>
        private void ResetForm()
        {
            this.ViewState["customerDS"] = null;
            RunJQueryScript("resetTabHome");
        }

        /// <summary>
        /// Fetches one customer, copies each field into the profile form, selects the status and
        /// mobile provider, and stores the CustomerDS in ViewState for later saves and paging. Any
        /// object stored in ViewState must be of a serializable type.
        /// </summary>
        private void LoadCustomer(int custID)
        {
            try
            {
                RCustomer rCustomer = new RCustomer();
                rCustomer.PrimaryConnect = dbConnector.GetConnectionString();
                CustomerDS cust = rCustomer.GetCustomer(custID);
                customerID.Text = cust.CustomerID.ToString();
                firstName.Text = cust.FirstName;
                lastName.Text = cust.LastName;
                // Dates on or before 1 January 1900 show as an empty box. For example, the stored
                // marker 1900-01-01 gives "", while 1985-03-07 gives "03/07/1985".
                dob.Text = cust.DateOfBirth > new DateTime(1900, 1, 1) ? cust.DateOfBirth.ToString("MM/dd/yyyy") : "";
                ssn.Text = cust.SocialSecurityNumber;
                middle.Text = cust.MiddleName;
                email.Text = cust.Email;
                phone.Text = cust.Phone;
                mobilePhone.Text = cust.Mobile;
                address.Text = cust.Address;
                city.Text = cust.City;
                state.Text = cust.State;
                zip.Text = cust.Postal;
                scanID.Text = cust.ScanID;
                comment.Text = cust.ExtendedData.TicklerMessage;
                // Status is matched by its numeric value as text, which lines up with the "1" and
                // "0" values added in Page_Load.
                SetDropDownListSelection(((int)cust.Status).ToString(),status);

                internalCustomerID.Text = cust.InternalCustomerID; 

                // A provider ID of zero or less selects the placeholder, whose value is empty.
                if (cust.MobileProviderID > 0)
                {
                    SetDropDownListSelection(cust.MobileProviderID, lstMobileProvider);
                }
                else
                {
                    SetDropDownListSelection("", lstMobileProvider);
                }

                // The provider validator is on only when the customer has a mobile number.
                // mobilePhone_TextChanged applies the same rule when the box is edited.
                if (!string.IsNullOrEmpty(cust.Mobile))
                {
                    valProvider.Enabled = true;
                }
                else
                {
                    valProvider.Enabled = false;
                }

                // The record is stored only after every field has loaded, so an exception above
                // leaves the previous entry unchanged.
                this.ViewState["customerDS"] = cust;

                // Focus goes to the internal number box, and the profile panel is refreshed for
                // the partial postback.
                SetAjaxFocus(internalCustomerID);
                UpdatePanelProps.Update();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Binds the customer's service requests to the history grid at the given page and
        /// refreshes its panel; paging calls this again with the new index.
        /// </summary>
        private void LoadHistory(int custID, int pageIndex)
        {
            try
            {
                RServiceRequest rServiceRequest = new RServiceRequest();
                rServiceRequest.PrimaryConnect = dbConnector.GetConnectionString();
                DataTable dtHist = rServiceRequest.GetCustomerRequests(custID);
                
                lstHistory.DataSource = dtHist;
                lstHistory.PageIndex = pageIndex;
                lstHistory.DataBind();
                UpdatePanelHistory.Update();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        protected void lstHistory_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // Pager clicks are skipped here, as in lstResults_RowCommand.
                if (e.CommandName.Equals("Page")) { return; }
                // The request ID comes from the history grid's DataKeys at the clicked row.
                int whRequestID = Convert.ToInt32(lstHistory.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
                LoadRequest(whRequestID);
                // The record panel is filled before the modal is shown, so it opens already
                // showing the selected request.
                RunJQueryScript("showModal", "requestRecord");
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        protected void lstHistory_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // A service ID above zero means a catalogued service, and its name is shown.
                    // Zero or less means an override, and serviceDescOvrd is shown instead.
                    // LoadRequest applies the same rule.
                    if (Convert.ToInt32(GetGridDataValue(e, "serviceID")) > 0)
                    {
                        e.Row.Cells[3].Text = HttpUtility.HtmlEncode(GetGridDataValue(e, "serviceName").ToString());
                    }
                    else
                    {
                        e.Row.Cells[3].Text = HttpUtility.HtmlEncode(GetGridDataValue(e, "serviceDescOvrd").ToString());
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, err.Message));
            }
        }

        protected void lstHistory_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // Paging reloads the history for the customer stored by LoadCustomer.
                int custID = ((CustomerDS)this.ViewState["customerDS"]).CustomerID;
                LoadHistory(custID, e.NewPageIndex);
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Fills the request record panel from the request, its last ticket, the customer and queue
        /// names, the completing user and the list of services. The ticket is fetched before the
        /// request is checked. Ticket details are shown only when the request ID is above zero;
        /// otherwise a failure dialog appears and the panel keeps its earlier contents.
        /// </summary>
        private void LoadRequest(int requestID)
        {
            try
            {
                RServiceRequest rServiceRequest = new RServiceRequest();
                rServiceRequest.PrimaryConnect = dbConnector.GetConnectionString();

                RCustomer rCustomer = new RCustomer();
                rCustomer.PrimaryConnect = dbConnector.GetConnectionString();

                RLMQueue rQueue = new RLMQueue();
                rQueue.PrimaryConnect = dbConnector.GetConnectionString();

                RUser rUser=new RUser();
                rUser.PrimaryConnect=dbConnector.GetConnectionString();

                RRequestTicket rTicket = new RRequestTicket();
                rTicket.PrimaryConnect = dbConnector.GetConnectionString();
                RequestTicketDS rt = rTicket.GetLastTicket(requestID);

                ServiceRequestDS sr = rServiceRequest.GetRequest(requestID);

                if (sr.RequestID > 0)
                {
                    reqID.Text = sr.RequestID.ToString();
                    // The customer name is HTML-encoded before it is displayed.
                    name.Text = HttpUtility.HtmlEncode(rCustomer.GetCustomerName(sr.CustomerID));
                    requestDate.Text = sr.TimeIn.ToShortDateString();
                    timeIn.Text = sr.TimeIn.ToShortTimeString();
                    serviceQueue.Text = rQueue.GetQueueName(sr.QueueID);
                    // Seen time, out time, comments and completing user come from the last ticket
                    // of the request, not from the request itself.
                    timeSeen.Text = rt.TimeSeen.ToShortTimeString(); 
                    timeOut.Text = rt.TimeOut.ToShortTimeString(); 
                    comments.Text = rt.Comments;
                    completedBy.Text = rUser.GetUserFullname(rt.UserID);

                    // Only abandoned, completed and void requests get a named status; any other
                    // status shows as "Unknown".
                    switch (sr.Status)
                    {
                        case RequestStatusType.Abandoned:
                            requestStatus.Text = "Abandonded";
                            break;
                        case RequestStatusType.Completed:
                            requestStatus.Text = "Completed";
                            break;
                        case RequestStatusType.Void:
                            requestStatus.Text = "Void";
                            break;
                        default:
                            requestStatus.Text = "Unknown";
                            break;
                    }

                    DataTable dtServices = rServiceRequest.GetRequestServices(requestID);

                    StringBuilder servsWithQty = new StringBuilder();
                    string strServiceDesc = "";

                    // Each service appears on its own line, and an override row shows its edited
                    // description instead of the catalogue name. Every entry, including the last,
                    // is followed by a break, so "Intake" and an override "Follow-up" render as
                    // "Intake<br />Follow-up<br />".
                    foreach (DataRow drRow in dtServices.Select())
                    {
                        if (Convert.ToInt32(drRow["serviceID"]) > 0)
                        {
                            strServiceDesc = drRow["serviceName"].ToString();
                        }
                        else
                        {
                            //we had an override, show the modified description.
                            strServiceDesc = drRow["serviceDescOvrd"].ToString();
                        }
                        
                        // Descriptions are encoded one at a time, so the <br /> separators stay
                        // markup while the service text cannot add any.
                        servsWithQty.Append(HttpUtility.HtmlEncode(strServiceDesc));
                        servsWithQty.Append("<br />");
                    }

                    services.Text = servsWithQty.ToString();
                }
                else
                {
                    ShowDialogBox("Failed", "Could not get service request ID " + requestID.ToString());
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        protected void cmdClose_Click(object sender, EventArgs e)
        {
            RunJQueryScript("closeModal", "requestRecord");
        }

        protected void lstAccounts_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                int custID = ((CustomerDS)this.ViewState["customerDS"]).CustomerID;
                LoadAccounts(custID, e.NewPageIndex);
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        protected void lstAccounts_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // The pager test ignores case, while the command switch below matches
                // modifyAccount and deleteAccount exactly; any other command does nothing.
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    // The account ID comes from the accounts grid's DataKeys at the row index
                    // passed as the command argument.
                    int whAccountID = Convert.ToInt32(lstAccounts.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);

                    switch (e.CommandName)
                    {
                        case "modifyAccount":
                            // LoadAccount fills and stores the record before the modal opens, so
                            // cmdSaveAccount_Click updates this account instead of creating a new
                            // one.
                            LoadAccount(whAccountID);
                            OpenModal("accountRecord");
                            break;
                        case "deleteAccount":
                            // The row's confirm prompt has already run in the browser before this
                            // postback.
                            DeleteAccount(whAccountID);
                            break;
                        default:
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
        /// Loads one account into the account form and keeps it in ViewState under "accountDS".
        /// That entry is what makes cmdSaveAccount_Click update this account rather than create
        /// one.
        /// </summary>
        private void LoadAccount(int accountID)
        {
            try
            {
                RAccount accts = new RAccount();
                accts.PrimaryConnect = dbConnector.GetConnectionString();

                AccountDS acct = accts.GetAccount(accountID);
                this.ViewState["accountDS"] = acct;

                accountNumber.Text = acct.AccountNumber;

                // The account type is selected by its numeric ID as text, which matches the lutID
                // values bound in LoadAccountTypes.
                SetDropDownListSelection(acct.AccountType.ToString(), accountType);

                UpdatePanelAccountRec.Update();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Attaches a browser confirm to each row's delete link. Returning false from onclick
        /// cancels the postback, so DeleteAccount runs only after the user agrees.
        /// </summary>
        protected void lstAccounts_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ((LinkButton)e.Row.Cells[2].Controls[0]).Attributes.Add("onclick", @"return confirm('Are you sure you want to remove this ID?  Only the ID relationship will be removed.');");
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, err.Message));
            }
        }

        /// <summary>
        /// Binds the customer's accounts to the accounts grid at the given page and refreshes its
        /// panel.
        /// </summary>
        private void LoadAccounts(int custID, int pageIndex)
        {
            try
            {
                RAccount accts = new RAccount();
                accts.PrimaryConnect = dbConnector.GetConnectionString();
                lstAccounts.DataSource = accts.GetCustomerAccounts(custID);
                lstAccounts.PageIndex = pageIndex;
                lstAccounts.DataBind();
                UpdatePanelAccount.Update();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Removes the link between the open customer and the account, then rebinds the grid at its
        /// current page so the user stays where they were.
        /// </summary>
        private void DeleteAccount(int accountID)
        {
            try
            {
                int custID = ((CustomerDS)this.ViewState["customerDS"]).CustomerID;
                RAccount accts = new RAccount();
                accts.PrimaryConnect = dbConnector.GetConnectionString();
                accts.DeleteCustomerAccount(custID, accountID);
                LoadAccounts(custID, lstAccounts.PageIndex);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Cancelling clears the stored account, so the next New Account click starts a fresh
        /// record.
        /// </summary>
        protected void cmdCancelAcct_Click(object sender, EventArgs e)
        {
            CloseModal("accountRecord");
            ResetAccountForm();
        }

        protected void cmdNewAccount_Click(object sender, EventArgs e)
        {
            // Opens the account modal without loading anything. Because the last save or cancel
            // cleared accountDS, a save started from here creates a new account.
            OpenModal("accountRecord");
        }

        /// <summary>
        /// Binds the items of lookup group 3 to the account type list, using itemName as the text
        /// and lutID as the value.
        /// </summary>
        private void LoadAccountTypes()
        {
            try
            {
                LookupTable luts = new LookupTable();
                luts.PrimaryConnect = dbConnector.GetConnectionString();
                accountType.DataSource = luts.GetItems(3);
                accountType.DataTextField = "itemName";
                accountType.DataValueField = "lutID";
                accountType.DataBind();
                // The placeholder with value "0" is inserted after DataBind, which replaces the
                // list's items, so it ends up first. Saving with it selected stores account type
                // 0.
                accountType.Items.Insert(0, new ListItem("------", "0"));
                UpdatePanelAccountRec.Update();
            
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Saves the account form onto either the stored AccountDS or a new one, links a new
        /// account to the open customer, reloads the accounts grid at its first page, and closes
        /// the modal.
        /// </summary>
        protected void cmdSaveAccount_Click(object sender, EventArgs e)
        {
            try
            {
                AccountDS acctDS = null;
                int custID = ((CustomerDS)this.ViewState["customerDS"]).CustomerID;

                if (this.ViewState["accountDS"] != null)
                {
                    acctDS = (AccountDS)this.ViewState["accountDS"];
                }
                else
                {
                    acctDS = new AccountDS();
                }

                acctDS.AccountNumber = accountNumber.Text;
                // The selected value is a lutID from LoadAccountTypes, or 0 for the placeholder.
                acctDS.AccountType = Convert.ToInt32(accountType.SelectedItem.Value);
                RAccount accts=new RAccount();
                accts.PrimaryConnect=dbConnector.GetConnectionString();

                int accountID = accts.WriteAccount(acctDS);

                //if this is a new account, connect it to the customer record
                if (acctDS.AccountID == 0)
                {
                    // A zero AccountID on the record marks an account that had no stored ID before
                    // this save, and the ID returned by WriteAccount is then linked to the
                    // customer. An edited account is already linked and is only rewritten.
                    accts.WriteCustomerAccount(custID, accountID);
                }

                LoadAccounts(custID, 0);
                UpdatePanelAccount.Update();
                
                CloseModal("accountRecord");
                // Clearing the stored account after the save keeps the next New Account click from
                // editing this one.
                ResetAccountForm();
                
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Empties the account form, passes an empty value to SetDropDownListSelection for the type
        /// list, and refreshes the account panel.
        /// </summary>
        private void ResetAccountForm()
        {
            this.ViewState["accountDS"] = null;
            accountNumber.Text = "";
            SetDropDownListSelection("", accountType);
            UpdatePanelAccountRec.Update();
        }

        /// <summary>
        /// Deletes the open customer, closes the profile, clears the stored customer, and runs the
        /// current search again from the first page so the removed row disappears.
        /// </summary>
        protected void cmdDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The as cast gives null when no customer is stored. Reading CustomerID then
                // throws, and the exception reaches ThrowException before anything is deleted.
                CustomerDS ds = this.ViewState["customerDS"] as CustomerDS;
                DeleteCustomer(ds.CustomerID);
                CloseModal("Customer");
                ResetForm();
                ShowActionMessage(string.Format("{0} record was removed",systemData.PersonDescriptor));

                // The search uses whatever text is still in searchString, which is the same search
                // that listed the deleted row unless the box was edited.
                LoadCustomers(0);
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
            finally
            {
                // UnblockUI runs here and also inside LoadCustomers, so the page is unblocked even
                // when the delete fails before the reload.
                UnblockUI();
            }
        }

        private void DeleteCustomer(int customerID)
        {
            try
            {
                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = dbConnector.GetConnectionString();
                rc.DeleteCustomer(customerID);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }



        /// <summary>
        /// Binds the customer's comment history to the comments grid at the given page, sorted by
        /// timeIn ascending so the oldest entry comes first.
        /// </summary>
        private void LoadCustomerComments(int custID, int pageIndex)
        {
            try
            {
                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dv = rc.GetCommentHistory(custID);
                dv.Sort = "timeIn";
                lstCommentHist.DataSource = dv;
                lstCommentHist.PageIndex = pageIndex;
                lstCommentHist.DataBind();
                UpdatePanelComments.Update();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        protected void lstComments_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // Paging reloads the comments for the customer stored by LoadCustomer.
                int custID = ((CustomerDS)this.ViewState["customerDS"]).CustomerID;
                LoadCustomerComments(custID, e.NewPageIndex);
            }
            catch (Exception err)
            {
                ThrowException(err);
            }
        }

        /// <summary>
        /// Cell 2 shows the note, a blank line, then the closing comments, each encoded separately.
        /// For example, note "Called" with closing "Done" gives "Called&lt;br/&gt;&lt;br/&gt;Done",
        /// and an empty note gives just "Done".
        /// </summary>
        protected void lstComments_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string note = GetGridDataStringValue(e, "note");
                    string commNote = GetGridDataStringValue(e, "closingComments");

                    StringBuilder comment = new StringBuilder();
                    if (!string.IsNullOrEmpty(note))
                        comment.AppendFormat("{0}<br/><br/>", HttpUtility.HtmlEncode(note));
                    comment.Append(HttpUtility.HtmlEncode(commNote));

                    e.Row.Cells[2].Text = comment.ToString();
                }
            }
            catch (Exception err)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, err.Message));
            }
        }

        /// <summary>
        /// Builds one table row per enabled customer-profile custom field, in field name order.
        /// Each row has a fixed-width label cell, with a red asterisk for required fields, and an
        /// input cell holding a text box or dropdown plus any required and format validators. Each
        /// input gets the ID "cf" plus the field ID, which cmdSave_Click uses to read it back. Rows
        /// are appended, so callers clear tblCustomFields first when it may already hold rows.
        /// </summary>
        private void LoadCustomRequestFields(int customerID)
        {
            try
            {
                bool isCustomFields = false;
                RCustomField rField = new RCustomField();
                rField.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dvCustomFields = rField.GetFields(ScreenTypeID.CustomerProfile).Tables[0].DefaultView;
                dvCustomFields.RowFilter = "enabled = 1";
                dvCustomFields.Sort = "fieldName";
                
                DataView dvValues = null;

                // Values for all of this customer's fields are fetched once here and filtered per
                // field inside the loop.
                dvValues = rField.GetFieldValues(customerID).Tables[0].DefaultView;

                foreach (DataRowView drvCustomField in dvCustomFields)
                {
                    TableRow tr = new TableRow();
                    TableCell td = new TableCell();
                    td.Width = new Unit(180, UnitType.Pixel);
                    
                    td.CssClass = "greyLabel";
                    // The field name is encoded before the asterisk markup is appended, so only
                    // the asterisk renders as HTML.
                    td.Text = string.Format("{0}:", HttpUtility.HtmlEncode(drvCustomField["fieldName"].ToString()));
                    if (Convert.ToBoolean(drvCustomField["isRequired"]))
                    {
                        td.Text += @"<span class=""val"">*</span>";
                    }
                    tr.Cells.Add(td);

                    td = new TableCell();

                    Control c = null;
                    RegularExpressionValidator valControl = null;
                    RequiredFieldValidator reqControl = null;

                    CustomFieldType fieldType = (CustomFieldType)Enum.Parse(typeof(CustomFieldType), drvCustomField["fieldType"].ToString());
                    string fieldValues = drvCustomField["fieldValues"].ToString();
                    CustomFieldValue fv = null;

                    //check for JSON
                    JavaScriptSerializer j = new JavaScriptSerializer();
                    // fieldValues holds either JSON for a CustomFieldValue or a plain string. The
                    // plain form is wrapped so the dropdown code can read FieldValues either way.
                    if (RBase.IsJSON(fieldValues))
                    {
                        fv = j.Deserialize<CustomFieldValue>(fieldValues);
                    }
                    else
                    {
                        fv = new CustomFieldValue();
                        fv.FieldValues = fieldValues;
                    }
                    
                    switch (fieldType)
                    {
                        case CustomFieldType.TextEntry:
                        case CustomFieldType.Email:
                        case CustomFieldType.Url:
                        case CustomFieldType.PhoneNumber:
                            TextBox controlText = new TextBox();
                            controlText.ID = "cf" + drvCustomField["fieldID"].ToString();
                            controlText.Width = new Unit(200, UnitType.Pixel);
                            controlText.TextMode = TextBoxMode.SingleLine;
                            
                            // Email and URL boxes also get the matching HTML5 input type. Each
                            // format validator uses the ValidationGroup "valRequest", as does each
                            // required validator, so only a control that triggers that group
                            // checks them.
                            switch (fieldType)
                            { 
                                case CustomFieldType.Email:
                                    controlText.Attributes.Add("type", "email");
                                    valControl = new RegularExpressionValidator();
                                    valControl.CssClass = "val";
                                    valControl.ValidationExpression = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
                                    valControl.ErrorMessage = "Invalid";
                                    valControl.ValidationGroup = "valRequest";
                                    valControl.ControlToValidate = controlText.ID;
                                    valControl.Display = ValidatorDisplay.Dynamic;
                                    break;
                                case CustomFieldType.Url:
                                    controlText.Attributes.Add("type", "url"); 
                                    valControl = new RegularExpressionValidator();
                                    valControl.CssClass = "val";
                                    valControl.ValidationExpression = @"(http(s)?://)?([\w-]+\.)+[\w-]+(/[\w- ;,./?%&=]*)?";
                                    valControl.ControlToValidate = controlText.ID;
                                    valControl.ErrorMessage = "Invalid";
                                    valControl.ValidationGroup = "valRequest";
                                    valControl.Display = ValidatorDisplay.Dynamic;
                                    break;
                                case CustomFieldType.PhoneNumber:
                                    valControl = new RegularExpressionValidator();
                                    valControl.CssClass = "val";
                                    // Accepts "(555) 123-4567", "555-123-4567" or "123-4567". Like
                                    // any RegularExpressionValidator it skips empty input, so an
                                    // optional field may be left blank.
                                    valControl.ValidationExpression = @"((\(\d{3}\) ?)|(\d{3}-))?\d{3}-\d{4}";
                                    valControl.ControlToValidate = controlText.ID;
                                    valControl.ErrorMessage = "Invalid";
                                    valControl.ValidationGroup = "valRequest";
                                    valControl.Display = ValidatorDisplay.Dynamic;
                                    break;
                                default:
                                    break;
                            }
                            c = controlText;
                            break;
                        case CustomFieldType.Dropdown:
                            DropDownList listDrop = new DropDownList();
                            listDrop.ID = "cf" + drvCustomField["fieldID"].ToString();
                            
                            // Options are split on '|' and trimmed, and a blank first item is
                            // added, so "Red | Blue" gives the options "", "Red" and "Blue". A
                            // ListItem built from text alone uses that text as its value;
                            // cmdSave_Click stores that value, and FindByValue matches it below.
                            string [] values = fv.FieldValues.Split('|');

                            listDrop.Items.Add(new ListItem("", ""));
                            foreach (string value in values)
                            {
                                listDrop.Items.Add(new ListItem(value.Trim()));
                            }
                            listDrop.SelectedIndex = 0;
                            
                            c = listDrop; 
                            break;
                        default:
                            break;
                    }

                    if (Convert.ToBoolean(drvCustomField["isRequired"]))
                    {
                        reqControl = new RequiredFieldValidator();
                        reqControl.ID = "require" + drvCustomField["fieldID"].ToString();
                        // The required validator checks the input built above by its "cf" ID. With
                        // the blank first dropdown item selected, the empty value fails this
                        // check.
                        reqControl.ControlToValidate = c.ID;
                        reqControl.Display = ValidatorDisplay.Dynamic;
                        reqControl.ErrorMessage = "&nbsp;Required";
                        reqControl.ForeColor = Color.Red;
                        reqControl.ValidationGroup = "valRequest";
                    }

                    int intFieldID = Convert.ToInt32(drvCustomField["fieldID"]);
                    // Filtering the shared values view by field ID picks this field's stored
                    // value. Only the first matching row is used, and a field with no row keeps
                    // its empty default.
                    dvValues.RowFilter = "fieldID=" + intFieldID.ToString();
                    if (dvValues.Count > 0)
                    {
                        string fieldValue = dvValues[0]["fieldValue"].ToString();
                        switch (fieldType)
                        {
                            case CustomFieldType.TextEntry:
                            case CustomFieldType.Email:
                            case CustomFieldType.Url:
                            case CustomFieldType.PhoneNumber:
                                ((TextBox)c).Text = fieldValue;
                                break;
                            case CustomFieldType.Dropdown:
                                DropDownList ddl = (DropDownList)c;
                                ddl.ClearSelection();

                                // A stored value that is no longer among the options leaves
                                // nothing selected, so the list shows its first, blank item.
                                ListItem li = ddl.Items.FindByValue(fieldValue);
                                
                                if (li != null)
                                        li.Selected = true;

                                break;
                            default:
                                break;
                            
                        }

                    }

                    td.Controls.Add(c);
                    if (reqControl != null)
                        td.Controls.Add(reqControl);

                    if (valControl != null)
                        td.Controls.Add(valControl);

                    tr.Cells.Add(td);
                    tblCustomFields.Rows.Add(tr);

                    isCustomFields = true;
                }

                // The noCF message appears only when no enabled field produced a row.
                if (isCustomFields)
                {
                    tblCustomFields.Visible = true;
                    noCF.Visible = false;
                }
                else
                {
                    tblCustomFields.Visible = false;
                    noCF.Visible = true;
                }

                // The custom fields panel is refreshed explicitly so the rebuilt table reaches the
                // client on a partial postback.
                UpdatePanelCF.Update();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// When the mobile text change is posted back, this turns the provider validator on if the
        /// box has text and off if it is empty, then refreshes the profile panel so the change
        /// reaches the client.
        /// </summary>
        protected void mobilePhone_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(mobilePhone.Text))
            {
                valProvider.Enabled = true;
            }
            else
            {
                valProvider.Enabled = false;
            }

            UpdatePanelProps.Update();
        }
        
    }
}
