/*
 * Builds and handles the customer and custom-field parts of the lobby page, a partial class of
 * Lobby. Custom field definitions come from RCustomField and are turned either into JSON lists for
 * the pending and in-service grids, or into rows of inputs, validators and labels inside a Table.
 * Customer search results drive two modes, chosen by ViewState["assignCustomer"]: filling the
 * new-request form, or passing the chosen customer ID on to the servicing flow. Editing uses
 * ViewState["customerDS"], ViewState["isEditingCustomer"] and ViewState["activeRequest"] across
 * postbacks. Saving writes the customer, then one value per enabled customer custom field, then
 * refreshes the page's panels and clears the editing keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Utils;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn
    {
        /// <summary>
        /// Gives each data row's image button its own row index as CommandArgument, so a later
        /// command event can tell which row was clicked.
        /// </summary>
        protected void lstWorkedServices_RowCreated(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Expects the fourth cell's second child control to be an ImageButton; if the
                    // column layout changes, the cast or index fails and the catch below rethrows.
                    ImageButton imgButton = (ImageButton)e.Row.Cells[3].Controls[1];
                    imgButton.CommandArgument = (e.Row.RowIndex).ToString();
                }
            }
            catch (Exception ex)
            {
                // Rethrows with only the message kept, prefixed by the declaring type's full name
                // and the method name, for example
                // "ServiceCenter_Web.Lobby.lstWorkedServices_RowCreated: ..."; the same pattern
                // recurs throughout this class.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Called when updating request information.
        /// </summary>
        /// <returns></returns>
        public string GetCurrentServerDateTime()
        {
            try
            {
                // Uses UTC, so the value does not depend on the server's time zone, but the string
                // carries no zone marker.
                DateTime dt = DateTime.UtcNow;
                // ToString() with no format follows the current thread culture, so callers that
                // parse this string must use the same culture.
                return dt.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Loads the custom fields for pending and inservice request views.
        /// </summary>
        private void LoadCustomRequestFieldViews()
        {
            try
            {
                // Reads every custom field definition and keeps only the enabled ones; the filter
                // compares against the string 'true'.
                RCustomField rCustomField = new RCustomField();
                rCustomField.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dv = rCustomField.GetFields().Tables[0].DefaultView;
                dv.RowFilter = "enabled='true'";

                // One serializer is used both to read each field's settings JSON and to write the
                // two output lists.
                JavaScriptSerializer serializer = new JavaScriptSerializer();

                //Need two lists to store fields that are applicable to the pending and inservice grids...
                List<CustomFieldView> pendingCFViews = new List<CustomFieldView>();
                // A field flagged for both views goes into both lists as the same CustomFieldView
                // object.
                List<CustomFieldView> inServiceCFViews = new List<CustomFieldView>();

                //For each field...
                foreach (System.Data.DataRowView drowview in dv)
                {
                    // Rows whose fieldValues text is not JSON carry no display flags, so they are
                    // skipped and appear in neither list.
                    if (RBase.IsJSON(Common.GetDataRowString(drowview, "fieldValues")))
                    {
                        CustomFieldValue cfv = serializer.Deserialize<CustomFieldValue>(Common.GetDataRowString(drowview, "fieldValues"));
                        // Only fields shown in at least one grid get a view entry; for example, a
                        // field with ShowInPendingList true and ShowInService false is added to
                        // the pending list only.
                        if (cfv.ShowInPendingList || cfv.ShowInService)
                        {
                            int fieldID = Common.GetDataRowForType<int>(drowview, "fieldID");
                            CustomFieldView newcfv = new CustomFieldView();
                            newcfv.FieldID = fieldID;
                            // ScreenID is parsed from the row's screenID text into the
                            // ScreenTypeID enum, so client code can tell which screen the field
                            // belongs to.
                            newcfv.ScreenID = Common.GetEnumeratedTypeValue<ScreenTypeID>(Common.GetDataRowString(drowview, "screenID"));
                            if (cfv.ShowInPendingList)
                            {
                                pendingCFViews.Add(newcfv);
                            }
                            if (cfv.ShowInService)
                            {
                                inServiceCFViews.Add(newcfv);
                            }
                        }
                    }
                }

                //Save in javascript format to be used by the javascript pending view page method.
                pendingCustomFields.Value = serializer.Serialize(pendingCFViews);
                // These serialized lists and counts are written into page controls so client
                // script can read them; an empty list serializes to [] and its count to 0.
                inserviceCustomFields.Value = serializer.Serialize(inServiceCFViews);
                pendingCustomFieldsCount.Value = pendingCFViews.Count.ToString();
                inserviceCustomFieldsCount.Value = inServiceCFViews.Count.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Loads the custom request inputs as available.
        /// </summary>
        /// <param name="loadData">Specifies whether to load field data (for display).</param>
        /// <param name="isReadOnly">Specifies whether to display read only.</param>
        /// <param name="table">Table to put the inputs into.</param>
        /// <param name="requestID">The id of the request to load.</param>
        /// <param name="isEdit">Specifies whether the form is being used for service edit rather than request.</param>
        private void LoadCustomRequestFields(bool loadData, bool isReadOnly, Table table, int requestID, bool isEdit)
        {
            // Builds one row per matching custom field, with a label cell on the left and an input
            // (or a read-only label) on the right, appended to the given table.
            try
            {
                //If this table has not yet been loaded...
                if (!customFieldsLoaded.Contains(table.ID))
                {
                    // The work below runs at most once per table ID: the ID is recorded at the
                    // end, so a second call for the same table adds no duplicate rows.
                    RCustomField rCustomField = new RCustomField();
                    rCustomField.PrimaryConnect = dbConnector.GetConnectionString();
                    DataView dv = rCustomField.GetFields().Tables[0].DefaultView;
                    // Sorting by fieldName fixes the on-screen order of the rows.
                    dv.Sort = "fieldName";

                    //If loading into the edit or readonly version, show all fields that are enabled.
                    //Otherwise, if loading for a service request, show only fields for service requests that are enabled.
                    if (isEdit | isReadOnly)
                    {
                        // Edit and read-only forms also include fields for the LobbyEditOnly
                        // screen; the plain request form gets only NewRequest and Lobby fields.
                        dv.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1} OR screenID={2})", (Int32)CustomFieldScreen.NewRequest, (Int32)CustomFieldScreen.Lobby, (Int32)CustomFieldScreen.LobbyEditOnly);
                    }
                    else
                    {
                        dv.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1})", (Int32)CustomFieldScreen.NewRequest, (Int32)CustomFieldScreen.Lobby);
                    }

                    // Tracks whether any row was added, so the table can be hidden when none
                    // match.
                    bool fieldsFound = false;
                    DataView valuesDV = null;

                    //If loading data, initialize the fields dataview with the correct values.
                    if (loadData)
                    {
                        // Stored values for the request are fetched once; the loop below
                        // re-filters this same view per field instead of querying again.
                        valuesDV = rCustomField.GetFieldValues(requestID).Tables[0].DefaultView;
                    }

                    //For each desired field
                    foreach (DataRowView fdrowview in dv)
                    {
                        // The field ID forms the control IDs ("cf{id}", "require{id}",
                        // "cfLabel{id}"), which other handlers use to find the inputs again.
                        int currFieldID = Common.GetDataRowForType<int>(fdrowview, "fieldID");

                        TableRow tr = new TableRow();
                        TableCell tdLeft = new TableCell();

                        if (isReadOnly)
                        {
                            // The label column is 180 pixels wide in both modes.
                            tdLeft.Width = new Unit(180, UnitType.Pixel);
                        }
                        else
                        {
                            tdLeft.Width = new Unit(180, UnitType.Pixel);
                        }


                        // The field name is HTML-encoded because it is written as raw markup into
                        // the cell's Text.
                        tdLeft.Text = string.Format("<span class=\"greyLabel\">{0}:</span> ", HttpUtility.HtmlEncode(Common.GetDataRowString(fdrowview, "fieldName")));

                        //Insert a red asterisk if the field is required...
                        if (Common.GetDataRowForType<bool>(fdrowview, "isRequired") && !isReadOnly)
                        {
                            // The red asterisk follows the same rule as the RequiredFieldValidator
                            // below: it is shown unless this is an edit and the system setting
                            // DisableCFValidationEdit is on.
                            if (!isEdit || !systemData.DisableCFValidationEdit)
                            {
                                tdLeft.Text += "<span style=\"color:red;\">*</span>";
                            }
                        }

                        tr.Cells.Add(tdLeft);

                        TableCell tdRight = new TableCell();

                        Control ctrToLoad = null;
                        RegularExpressionValidator regValidator = null;
                        Label lblLabel = null;
                        RequiredFieldValidator validator = null;

                        // The field type decides which input is built; fieldValues holds either
                        // JSON settings or, if not JSON, a plain option string kept in
                        // FieldValues.
                        CustomFieldType currFieldType = Common.GetEnumeratedTypeValue<CustomFieldType>(Common.GetDataRowString(fdrowview, "fieldType"));
                        string fieldSettings = Common.GetDataRowString(fdrowview, "fieldValues");
                        CustomFieldValue cfv = null;
                        JavaScriptSerializer serializer2 = new JavaScriptSerializer();
                        if (RBase.IsJSON(fieldSettings))
                        {
                            cfv = serializer2.Deserialize<CustomFieldValue>(fieldSettings);
                        }
                        else
                        {
                            // Non-JSON settings are wrapped in a default CustomFieldValue so that
                            // the drop-down code can still split FieldValues.
                            cfv = new CustomFieldValue();
                            cfv.FieldValues = fieldSettings;
                        }

                        //Depending on whether this is to be displayed as editable or in view mode, create the input fields.
                        if (!isReadOnly)
                        {
                            switch (currFieldType)
                            {
                                case CustomFieldType.PlainText:
                                case CustomFieldType.Email:
                                case CustomFieldType.URL:
                                case CustomFieldType.Phone:
                                    // The four text-like types share one single-line, 200-pixel
                                    // TextBox; the inner switch then adds an HTML input type and a
                                    // format validator per type.
                                    TextBox tb = new TextBox();
                                    tb.ID = string.Format("cf{0}", currFieldID);
                                    tb.Width = new Unit(200, UnitType.Pixel);
                                    tb.TextMode = TextBoxMode.SingleLine;
                                    switch (currFieldType)
                                    {
                                        case CustomFieldType.Email:
                                            // The "email" input type lets browsers apply their own
                                            // checks; the regex validator still checks the value
                                            // on the ASP.NET side.
                                            tb.Attributes.Add("type", "email");
                                            regValidator = new RegularExpressionValidator();
                                            regValidator.CssClass = "val";
                                            regValidator.ValidationExpression = "\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*";
                                            regValidator.ErrorMessage = "Invalid";
                                            // Every validator built here uses the "valRequest"
                                            // group, so they fire together with the request form's
                                            // submit.
                                            regValidator.ValidationGroup = "valRequest";
                                            regValidator.ControlToValidate = tb.ID;
                                            regValidator.Display = ValidatorDisplay.Dynamic;
                                            break;
                                        case CustomFieldType.URL:
                                            tb.Attributes.Add("type", "url");
                                            regValidator = new RegularExpressionValidator();
                                            regValidator.CssClass = "val";
                                            regValidator.ValidationExpression = "(http(s)?://)?([\\w-]+\\.)+[\\w-]+(/[\\w- ;,./?%&=]*)?";
                                            regValidator.ControlToValidate = tb.ID;
                                            regValidator.ErrorMessage = "Invalid";
                                            regValidator.ValidationGroup = "valRequest";
                                            regValidator.Display = ValidatorDisplay.Dynamic;
                                            break;
                                        case CustomFieldType.Phone:
                                            regValidator = new RegularExpressionValidator();
                                            regValidator.CssClass = "val";
                                            // Accepts forms such as "(555) 123-4567",
                                            // "555-123-4567" or "123-4567"; as with ASP.NET regex
                                            // validators generally, an empty box is not checked
                                            // here.
                                            regValidator.ValidationExpression = "((\\(\\d{3}\\) ?)|(\\d{3}-))?\\d{3}-\\d{4}";
                                            regValidator.ControlToValidate = tb.ID;
                                            regValidator.ErrorMessage = "Invalid";
                                            regValidator.ValidationGroup = "valRequest";
                                            regValidator.Display = ValidatorDisplay.Dynamic;
                                            break;
                                    }
                                    ctrToLoad = tb;
                                    break;
                                case CustomFieldType.DropDown:
                                    // Options come from FieldValues split on '|'; for example,
                                    // "Red|Blue" gives the items "", "Red" and "Blue", and each
                                    // item's value equals its text.
                                    DropDownList ddl = new DropDownList();
                                    ddl.ID = string.Format("cf{0}", currFieldID);
                                    string[] options = cfv.FieldValues.Split('|');
                                    // The leading blank item is the initial selection, which a
                                    // RequiredFieldValidator with its default empty InitialValue
                                    // treats as missing.
                                    ddl.Items.Add(new ListItem("", ""));

                                    foreach (string optValue in options)
                                    {
                                        ddl.Items.Add(new ListItem(optValue));
                                    }
                                    ddl.SelectedIndex = 0;
                                    ctrToLoad = ddl;
                                    break;
                            }
                            // Required fields get a RequiredFieldValidator bound to the control
                            // built above, unless this is an edit and DisableCFValidationEdit is
                            // set.
                            if (Common.GetDataRowForType<bool>(fdrowview, "isRequired"))
                            {
                                if (!isEdit || !systemData.DisableCFValidationEdit)
                                {
                                    validator = new RequiredFieldValidator();
                                    validator.ID = string.Format("require{0}", currFieldID);
                                    validator.ControlToValidate = ctrToLoad.ID;
                                    validator.Display = ValidatorDisplay.Dynamic;
                                    // The message holds an entity, so it is rendered as markup
                                    // with a non-breaking space before "Required".
                                    validator.ErrorMessage = "&nbsp;Required";
                                    validator.ForeColor = Color.Red;
                                    validator.ValidationGroup = "valRequest";
                                }
                            }
                        }
                        else
                        {
                            // Read-only mode uses a label instead of an input; without loadData
                            // its text stays empty.
                            lblLabel = new Label();
                            lblLabel.ID = string.Format("cfLabel{0}", currFieldID);
                        }

                        if (loadData)
                        {
                            // Narrows the shared values view to this field; the filter is replaced
                            // on each pass of the loop, so valuesDV[0] is always this field's
                            // first stored value.
                            valuesDV.RowFilter = string.Format("fieldID={0}", currFieldID);
                            if (valuesDV.Count > 0)
                            {
                                string value = Common.GetDataRowString(valuesDV[0], "fieldValue");
                                if (!isReadOnly)
                                {
                                    switch (currFieldType)
                                    {
                                        case CustomFieldType.PlainText:
                                        case CustomFieldType.Email:
                                        case CustomFieldType.URL:
                                        case CustomFieldType.Phone:
                                            TextBox tb = (TextBox)ctrToLoad;
                                            tb.Text = value;
                                            break;
                                        case CustomFieldType.DropDown:
                                            DropDownList ddl = (DropDownList)ctrToLoad;
                                            // ClearSelection runs first so that an unmatched
                                            // stored value leaves nothing selected, rather than
                                            // keeping the blank default selected.
                                            ddl.ClearSelection();
                                            // The lookup is by value, which works because each
                                            // option's value equals its text.
                                            ListItem li = ddl.Items.FindByValue(value);
                                            if (li != null)
                                            {
                                                li.Selected = true;
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // Empty or missing stored values read as "Not provided"; any
                                    // other value is HTML-encoded before display.
                                    lblLabel.Text = (!string.IsNullOrEmpty(value) ? HttpUtility.HtmlEncode(value) : "Not provided");
                                }
                            }
                            else
                            {
                                if (isReadOnly)
                                {
                                    lblLabel.Text = "Not provided";
                                }
                            }
                        }

                        //Add to the right cell...
                        if (!isReadOnly)
                        {
                            // The input goes in first and its validators after it, so error text
                            // appears beside the input.
                            tdRight.Controls.Add(ctrToLoad);
                            if (validator != null)
                            {
                                tdRight.Controls.Add(validator);
                            }
                            if (regValidator != null)
                            {
                                tdRight.Controls.Add(regValidator);
                            }
                        }
                        else
                        {
                            tdRight.Controls.Add(lblLabel);
                        }

                        //Add the right cell to the row...
                        tr.Cells.Add(tdRight);

                        //Add the row to the destination table...
                        table.Rows.Add(tr);

                        fieldsFound = true;
                    }
                    if (fieldsFound)
                    {
                        // An empty result hides the whole table, so an empty block of rows is
                        // never shown.
                        table.Visible = true;
                    }
                    else
                    {
                        table.Visible = false;
                    }
                    // Recording the table ID here is what prevents rows from being built twice on
                    // later calls.
                    customFieldsLoaded.Add(table.ID);
                    // Refreshes the partial-update panel so the new rows reach the browser on an
                    // async postback.
                    UpdatePanelCustomFields.Update();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        protected void lstCustomers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // The cell shows "First Middle Last", or "First Last" when the middle name is
                    // empty; for example "Ann", "" and "Lee" give "Ann Lee".
                    string firstName = GetGridDataValue(e, "firstName").ToString();
                    string lastName = GetGridDataValue(e, "lastName").ToString();
                    string middleName = GetGridDataValue(e, "middleName").ToString();
                    string fullName = firstName;
                    if (!middleName.Equals(""))
                    {
                        fullName = fullName + " " + middleName;
                    }
                    fullName = fullName + " " + lastName;
                    // Encoded because the full name is written straight into the cell's Text.
                    e.Row.Cells[0].Text = HttpUtility.HtmlEncode(fullName);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        protected void lstCustomers_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // Stays 0 unless the page is in assign mode, where the active request's customer
                // ID is passed to the search.
                int currCustID = 0;

                if (ViewState["assignCustomer"] != null)
                {
                    if (Convert.ToBoolean(ViewState["assignCustomer"]))
                    {
                        currCustID = ((ActiveRequest)ViewState["activeRequest"]).RequestDS.CustomerID;
                    }
                }
                // Runs the search again for the new page index; the false argument is passed as is
                // to SearchCustomers.
                SearchCustomers(e.NewPageIndex, false, currCustID);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void cmdNewcustomer_Click(object sender, EventArgs e)
        {
            try
            {
                // In assign mode the button finishes the current servicing step with customer ID
                // 0; otherwise it opens the new-customer form.
                bool assignCustomer = false;
                if (ViewState["assignCustomer"] != null)
                {
                    assignCustomer = Convert.ToBoolean(ViewState["assignCustomer"]);
                }
                if (!assignCustomer)
                {
                    customerPanel.Visible = true;
                    PanelCustomerList.Visible = false;
                    lblCustomer.Text = string.Format("New {0}", systemData.PersonDescriptor);
                    ChangeCustomer.Visible = false;

                    // The search box text pre-fills the new-customer form: a whole number becomes
                    // the account number, and anything else is split into names.
                    string text = searchString.Text.Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        int intVal = 0;
                        bool isInt = Int32.TryParse(text, out intVal);

                        if (!isInt) //Not an account number, try to determine first and last name?
                        {
                            //Split on the whitespace...
                            string[] names = text.Split(' ');

                            // One word fills only the first name; two words fill first and last;
                            // more fill first, middle and the rest as last, so "Mary Ann Van Dyke"
                            // gives middle "Ann" and last "Van Dyke".
                            if (names.Length >= 1) //At least one name was provided...
                            {
                                firstName.Text = names[0];
                                if (names.Length == 2)
                                {
                                    lastName.Text = names[1];
                                }
                                else if (names.Length > 2)
                                {
                                    middleName.Text = names[1];
                                    StringBuilder sb = new StringBuilder();
                                    for (int i = 2; i < names.Length; i++)
                                    {
                                        // Each extra word is appended with a leading space, and
                                        // Trim then removes the space in front of the first one.
                                        sb.AppendFormat(" {0}", names[i]);
                                    }
                                    lastName.Text = sb.ToString().Trim();
                                }
                            }
                        }
                        else
                        {
                            accountNumber.Text = searchString.Text;
                        }
                    }

                    //Update the account number field if necessary
                    if (!string.IsNullOrEmpty(cardPAN.Value))
                    {
                        internalCustomerIDNew.Text = cardPAN.Value;
                        firstName.Text = cardFName.Value;
                        lastName.Text = cardLName.Value;
                    }

                    // Clears any earlier grid selection, since a new customer has no row in the
                    // results.
                    lstCustomers.SelectedIndex = -1;
                    CustSearchPanel.Visible = false;
                    // The panel update is what pushes the visibility changes above to the browser
                    // on an async postback.
                    PanelNewRec.Update();

                    newCustomerPanel.Visible = true;

                    SetAjaxFocus(firstName);
                }
                else
                {
                    // The reset and modal close come after the servicing call, so the form is
                    // cleared only once that call returns.
                    ContinueServicingProcess(0);
                    ResetRequestForm();
                    CloseModal("newRecord");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        protected void lstCustomers_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                try
                {
                    // Paging commands are left to the PageIndexChanging handler; only row
                    // selections are handled here.
                    if (!IsPaging(e))
                    {
                        bool assignCustomer = false;

                        if (ViewState["assignCustomer"] != null)
                        {
                            assignCustomer = Convert.ToBoolean(ViewState["assignCustomer"]);
                        }
                        if (!assignCustomer)
                        {
                            customerPanel.Visible = true;
                            PanelCustomerList.Visible = false;
                            // CommandArgument carries the row index, which picks both the grid row
                            // to select and the name shown in lblCustomer.
                            int selRow = Convert.ToInt32(e.CommandArgument);
                            lstCustomers.SelectedIndex = selRow;
                            lblCustomer.Text = lstCustomers.Rows[selRow].Cells[0].Text;
                            ChangeCustomer.Visible = true;
                            newCustomerPanel.Visible = false;

                            RCustomer rCustomer = new RCustomer();
                            rCustomer.PrimaryConnect = dbConnector.GetConnectionString();

                            // The database ID comes from the grid's data keys for the clicked row,
                            // not from the cell text.
                            int selID = GetDataKeyValue(lstCustomers, e);
                            CustomerDS customerDS = rCustomer.GetCustomer(selID);
                            mobileNumber.Text = customerDS.Mobile;
                            // Only the mobile number and provider are copied from the stored
                            // customer into the request form.
                            SetDropDownListSelection(customerDS.MobileProviderID, mobileProvider);
                            SetAjaxFocus(lstQueue);
                            CustSearchPanel.Visible = false;
                            PanelNewRec.Update();
                        }
                        else
                        {
                            // In assign mode the chosen customer's ID goes straight to the
                            // servicing flow and the request form is left unchanged.
                            ContinueServicingProcess(GetDataKeyValue(lstCustomers, e));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
            }
            finally
            {
                // Placed in finally so the UI block is removed however the handler ends.
                UnblockUI();
            }
        }

        protected void lnkUpdateRecord_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    //This property allows the dataview for the custom fields to know whether or not it will be allowing
                    //cascading fields to load.  If the form is being used for the editing of a customer, it cannot.
                    ViewState["isEditingCustomer"] = true;

                    // The active request in ViewState supplies the customer ID to edit.
                    activeRequest = (ActiveRequest)ViewState["activeRequest"];

                    // The true argument is passed as is to LoadCustomer.
                    LoadCustomer(activeRequest.RequestDS.CustomerID, true);

                    OpenModal("Customer");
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

        protected void cmdCancelEdit_Click(object sender, EventArgs e)
        {
            try
            {
                // Clearing both keys means the next edit starts without state left over from this
                // one.
                ViewState["customerDS"] = null;
                ViewState["isEditingCustomer"] = null;
                CloseModal("Customer");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void cmdSaveCustomer_Click(object sender, EventArgs e)
        {
            try
            {
                RCustomer rCustomer = new RCustomer();
                rCustomer.PrimaryConnect = dbConnector.GetConnectionString();
                // The customer being edited must already be in ViewState; if it is missing,
                // nothing is written and a save-failed message is shown.
                CustomerDS customerDS = (CustomerDS)ViewState["customerDS"];
                if (customerDS != null)
                {
                    customerDS.InternalCustomerID = internalCustomerNumber.Text;
                    customerDS.FirstName = update_firstname.Text;
                    customerDS.LastName = update_lastname.Text;
                    // A blank date of birth is stored as a fixed sentinel date rather than left
                    // empty; a non-blank value that cannot be parsed throws and goes to the catch.
                    customerDS.DateOfBirth = (!update_dob.Text.Equals("") ? Convert.ToDateTime(update_dob.Text) : new DateTime(1900, 1, 1));
                    customerDS.SocialSecurityNumber = update_ssn.Text;
                    customerDS.MiddleName = update_middle.Text;
                    customerDS.Email = update_email.Text;
                    customerDS.Phone = update_phone.Text;
                    customerDS.Mobile = update_mobile.Text;
                    customerDS.Address = update_address.Text;
                    customerDS.City = update_city.Text;
                    customerDS.State = update_state.Text;
                    customerDS.Postal = update_zip.Text;
                    // The NA flags record which fields the user marked as not applicable, one per
                    // checkbox.
                    customerDS.NAInternalCustomerID = naInternalCustomer.Checked;
                    customerDS.NAMiddleName = naMiddlename.Checked;
                    customerDS.NADOB = naDOB.Checked;
                    customerDS.NASSN = naSSN.Checked;
                    customerDS.NAAddress = naAddress.Checked;
                    customerDS.NACity = naCity.Checked;
                    customerDS.NAState = naState.Checked;
                    customerDS.NAZip = naZip.Checked;
                    customerDS.NAPhone = naPhone.Checked;
                    customerDS.NAMobile = naMobile.Checked;
                    customerDS.NAEmail = naEmail.Checked;
                    customerDS.ExtendedData.TicklerMessage = customerComment.Text;
                    // A positive return value is taken as success and is used as the owner ID for
                    // the custom field values written below.
                    int customerID = rCustomer.WriteCustomer(customerDS);
                    if (customerID > 0)
                    {
                        RCustomField rCustomField = new RCustomField();
                        rCustomField.PrimaryConnect = dbConnector.GetConnectionString();
                        // Only fields for the Customers screen are read, and only enabled ones, in
                        // name order, like the form that built them.
                        DataView dv = rCustomField.GetFields(ScreenTypeID.Customers).Tables[0].DefaultView;
                        dv.Sort = "fieldName";
                        dv.RowFilter = "enabled=1";

                        foreach (DataRowView fdrowview in dv)
                        {
                            int currFieldID = Common.GetDataRowForType<int>(fdrowview, "fieldID");
                            CustomFieldType currFieldType = Common.GetEnumeratedTypeValue<CustomFieldType>(Common.GetDataRowString(fdrowview, "fieldType"));
                            string value = "";

                            switch (currFieldType)
                            {
                                case CustomFieldType.PlainText:
                                case CustomFieldType.Email:
                                case CustomFieldType.URL:
                                case CustomFieldType.Phone:
                                    // Inputs are found by the "cf{fieldID}" naming used when the
                                    // fields were built; a missing control leaves the value empty.
                                    TextBox tb = (TextBox)customerDataCFEdit.FindControl(string.Format("cf{0}", currFieldID));
                                    if (tb != null)
                                    {
                                        value = tb.Text;
                                    }
                                    break;
                                case CustomFieldType.DropDown:
                                    DropDownList ddl = (DropDownList)customerDataCFEdit.FindControl(string.Format("cf{0}", currFieldID));
                                    if (ddl != null)
                                    {
                                        // The selected item's value equals its text; the blank
                                        // first option saves an empty string.
                                        value = ddl.SelectedItem.Value;
                                    }
                                    break;
                            }
                            // One value is written for every enabled customer field, including
                            // empty ones, so cleared fields are saved as empty.
                            rCustomField.WriteCustomFieldValue(currFieldID, customerID, value);
                        }

                        // The edited customer is attached to the active request and stored back so
                        // later postbacks see the new data.
                        activeRequest = (ActiveRequest)ViewState["activeRequest"];
                        activeRequest.CustomerDS = customerDS;
                        ViewState["activeRequest"] = activeRequest;

                        // Builds the display name the same way as the customer grid: the middle
                        // name is included only when it is non-empty.
                        string customerName = customerDS.FirstName;
                        if (!customerDS.MiddleName.Equals(""))
                        {
                            customerName = customerName + " " + customerDS.MiddleName;
                        }
                        customerName = customerName + " " + customerDS.LastName;
                        custName.Text = HttpUtility.HtmlEncode(customerName);
                        // A blank internal ID is shown as "None".
                        internalCustomerNumberWork.Text = (!customerDS.InternalCustomerID.Equals("") ? customerDS.InternalCustomerID : "None");

                        // Reloads the saved customer by its ID; the false argument is passed as is
                        // to LoadCustomer.
                        LoadCustomer(customerDS.CustomerID, false);

                        UpdatePanelName.Update();

                        // Refreshes the in-service list on its current page so updated customer
                        // details appear there.
                        LoadInServiceRequests(lstInService.PageIndex);
                        // Each not-applicable checkbox is unchecked and hidden, so the next edit
                        // starts from a clean state.
                        ResetCheckbox(naInternalCustomer);
                        ResetCheckbox(naMiddlename);
                        ResetCheckbox(naAddress);
                        ResetCheckbox(naCity);
                        ResetCheckbox(naState);
                        ResetCheckbox(naZip);
                        ResetCheckbox(naPhone);
                        ResetCheckbox(naMobile);
                        ResetCheckbox(naDOB);
                        ResetCheckbox(naSSN);
                        ResetCheckbox(naEmail);
                        UpdatePanelProps.Update();
                        CloseModal("Customer");
                        ShowDialogBox("Data Saved", "Customer information has been updated.");
                        // Same cleanup as cancelling the edit, done only after a successful save.
                        ViewState["customerDS"] = null;
                        ViewState["isEditingCustomer"] = null;
                    }
                    else
                    {
                        // The third argument is passed as is to ShowDialogBox along with the
                        // message about reloading this page.
                        ShowDialogBox("Error", "Customer data could not be reloaded.  This page will reload.  Please try updating the customer information again.", "Lobby.aspx");
                    }
                }
                else
                {
                    ShowDialogBox("Save Failed", "Could not save customer information.  Please try again.");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Resets the Not Applicable checbox, sets it so that the input is not updated, and hide the UI element.
        /// </summary>
        /// <param name="cb"></param>
        private void ResetCheckbox(CheckBox cb)
        {
            try
            {
                // Unchecks and hides the box; any exception here, for example from a null
                // argument, is caught and ignored so the save flow goes on.
                cb.Checked = false;
                cb.Visible = false;
            }
            catch (Exception)
            {
                //Do nothing with exceptions here such as passing a null object reference
            }
        }
    }
}
