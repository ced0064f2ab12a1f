/*
 * Backs an administrator page for building Excel reports over service requests. The user picks
 * columns, a location, a customer or work queue, a date range, a sort field and a recipient, then
 * queues the report to run on a background thread, and can save its definition as a lookup-table
 * entry. Each column is a ReportField serialized to JSON and carried as a dropdown item's value.
 * Adding a column deserializes it into an ArrayList kept in ViewState["fieldCollection"], which
 * drives the field table that is rebuilt on every postback. Two more view-state flags coordinate
 * saving: "reportLoaded" holds the ID of a saved report opened from the list, and "reportDirty" is
 * set by edits so that running a changed saved report opens a save-changes modal.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using System.Data;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Collections;
using GalsaRel.Utils.Web;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Generic;


namespace ServiceCenter_Web.reports
{
    public partial class ExcelReportGenerator : PageBase_LoggedIn
    {
        /// <summary>
        /// Checks access on every request. It then either fills all lists on the first load or
        /// rebuilds the dynamic field table on a postback.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // only alow user with primary admin to have access to this page
                if (!sessionUser.UserPermissionTable.Contains(ToolTabPermissionBitValue.PrimaryAdmin) && sessionUser.UserDS.UserLevel != UserLevelType.System && sessionUser.UserDS.UserLevel != UserLevelType.Administrator)
                {
                    // Access is granted when any one of three holds: the PrimaryAdmin permission
                    // bit, System user level, or Administrator user level. A user with none of
                    // them is sent to the no-access page and the response is ended.
                    Response.Redirect("~/NoAccess.aspx", true);
                    return;
                }


                // if this is the first request, then load up data
                if (!IsPostBack)
                {
                    // The saved reports, field lists, locations and both queue lists are bound
                    // only on the first request. On postbacks their items come back from view
                    // state, and the loaders here clear their lists first, so calling them again
                    // would drop the user's selections.
                    LoadSavedReports();
                    LoadFields();
                    LoadLocations();
                    // The customer-queue list starts out filled for location 0, the value of the
                    // "All Locations" entry that LoadLocations adds.
                    LoadQueues(0);
                    LoadWorkQueues();

                    // The browser confirm runs before the postback. Returning false from onclick
                    // cancels the click, so deleteReport_Click only runs after the user agrees.
                    deleteReport.Attributes.Add("onclick", "return confirm('Delete this report?');");
                }
                else
                {
                    // since this is a postback, we need to load the field ArrayList and add them to the table
                    LoadTableFields();
                }


            }
            catch (Exception ex) { ThrowException(ex); }

        }

        

       
        /// <summary>
        /// Rebuilds the saved-report dropdown from the lookup table. Index 0 is always the
        /// blank-valued "--- New Report ---" entry, and each saved report follows with its lutID as
        /// the value. This is why other handlers treat SelectedIndex &gt; 0 as "a saved report is
        /// selected".
        /// </summary>
        private void LoadSavedReports()
        {
            try
            {
                // clear out the dropdown list before we start
                reportList.Items.Clear();

                // create a new dropdown option
                ListItem newReport = new ListItem("--- New Report ---", "");
                reportList.Items.Add(newReport);

                LookupTable tbl = new LookupTable();
                tbl.PrimaryConnect = dbConnector.GetConnectionString();
                // Only the first table of the returned DataSet is read. Its itemName becomes the
                // item text, and its lutID becomes the value that GetItem and DeleteLUTItem later
                // receive.
                DataView reports = tbl.GetItems(LUTTableID.ExcelReportGenerator).Tables[0].DefaultView;

                foreach (DataRowView row in reports)
                {
                    ListItem item = new ListItem(row["itemName"].ToString(), row["lutID"].ToString());
                    reportList.Items.Add(item);
                }
            }
            catch (Exception x) { throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace)); }
        }

        /// <summary>
        /// Fills three dropdowns: field gets all standard columns, sortBy gets the same columns
        /// minus Location Name, and lstCustomFields gets the custom fields from the database. Each
        /// list starts with a blank-valued "---" item, which addFieldToList ignores, so choosing it
        /// adds nothing.
        /// </summary>
        private void LoadFields()
        {
            try
            {
                // The standard columns are collected into a separate sortable list first, so they
                // can be sorted by text before being copied into field and sortBy.
                SortableDropDownList sortedList = new SortableDropDownList();

                field.Items.Add(new ListItem("---", ""));
                sortBy.Items.Add(new ListItem("---", ""));
                lstCustomFields.Items.Add(new ListItem("---", ""));

                // first start with the basic fields
                // try to keep the items in order for future reference

                sortedList = LoadListFields(sortedList);

                // now sort the list items so that admins do not need to locate things
                sortedList.SortItems();

                // now load the list items up
                foreach (ListItem item in sortedList.Items)
                {
                    // The same ListItem object goes into both lists. The "---" items were added
                    // before the loop, so they stay on top of the sorted entries.
                    field.Items.Add(item);

                    // the name is selectable as a field to display but not available for sorting
                    if (!item.Text.Equals("Location Name"))
                    {
                        sortBy.Items.Add(item);
                    }
                }

                // get the custom fields as well
                RCustomField custFieldQry = new RCustomField();
                custFieldQry.PrimaryConnect = dbConnector.GetConnectionString();
                // Custom fields are sorted through the DataView by fieldName rather than with
                // SortableDropDownList.
                DataView fields = custFieldQry.GetFields().Tables[0].DefaultView;
                fields.Sort = "fieldName";
                foreach (DataRowView row in fields)
                {
                    // Custom fields carry an empty SQL expression; their fieldID and screen type
                    // go into the ReportField instead. Enum.Parse throws for a non-numeric
                    // screenID that is not a ScreenTypeID name, and the catch below then wraps the
                    // message with the type and method name.
                    lstCustomFields.Items.Add(new ListItem(row["fieldName"].ToString(), GenerateReportField(row["fieldName"].ToString(), "", Convert.ToInt32(row["fieldID"]), (ScreenTypeID)Enum.Parse(typeof(ScreenTypeID), row["screenID"].ToString()))));
                }
            }
            catch (Exception x) { throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace)); }
        }

        /// <summary>
        /// Adds the fixed set of standard report columns. Each item's value is the JSON from
        /// GenerateReportField, holding the SQL expression to select for that column. The list is
        /// changed in place and also returned, so the caller's assignment yields the same object.
        /// </summary>
        private SortableDropDownList LoadListFields(SortableDropDownList sortedList)
        {
            try
            {
                sortedList.Items.Add(new ListItem("Account Number", GenerateReportField("Account Number", "tblAccount.accountNumber")));
                sortedList.Items.Add(new ListItem("Comments In", GenerateReportField("Comments In", "tblRequest.note")));
                sortedList.Items.Add(new ListItem("Comments Out", GenerateReportField("Comments Out", "tblRequestTicket.comments")));
                // Date and time columns split one timestamp into two columns through DATE_FORMAT.
                // For example, tblRequest.timeIn gives Date In as month/day/year here and Time In
                // as 24-hour hours:minutes:seconds below.
                sortedList.Items.Add(new ListItem("Date In", GenerateReportField("Date In", "DATE_FORMAT(tblRequest.timeIn, '%m/%d/%Y')")));
                sortedList.Items.Add(new ListItem("Date Seen", GenerateReportField("Date Seen", "DATE_FORMAT(tblRequestTicket.timeSeen, '%m/%d/%Y')")));
                sortedList.Items.Add(new ListItem("Date Out", GenerateReportField("Date Out", "DATE_FORMAT(tblRequestTicket.timeOut, '%m/%d/%Y')")));
                sortedList.Items.Add(new ListItem("Customer First Name", GenerateReportField("Customer First Name", "tblCustomer.firstName")));
                sortedList.Items.Add(new ListItem("Customer Last Name", GenerateReportField("Customer Last Name", "tblCustomer.lastName")));
                sortedList.Items.Add(new ListItem("Requested User First Name", GenerateReportField("Requested User First Name", "tblUser.firstName")));
                sortedList.Items.Add(new ListItem("Requested User Last Name", GenerateReportField("Requested User Last Name", "tblUser.lastName")));
                sortedList.Items.Add(new ListItem("Location Name", GenerateReportField("Location Name", "tblLocation.locationName")));
                sortedList.Items.Add(new ListItem("Queue", GenerateReportField("Queue", "tblQueue.queueName")));
                sortedList.Items.Add(new ListItem("Request ID", GenerateReportField("Request ID", "tblRequest.requestID")));
                // The display text differs from the name passed in: the dropdown shows "Service or
                // Visit Reason", while FriendlyName and the column name become "Service". The CASE
                // takes tblService.serviceName when serviceID is positive and the request's
                // override description otherwise.
                sortedList.Items.Add(new ListItem("Service or Visit Reason", GenerateReportField("Service", "CASE WHEN tblRequest_Service.serviceID > 0 THEN tblService.serviceName ELSE tblRequest_Service.serviceDescOvrd END")));
                sortedList.Items.Add(new ListItem("Time In", GenerateReportField("Time In", "DATE_FORMAT(tblRequest.timeIn, '%H:%i:%s')")));
                sortedList.Items.Add(new ListItem("Time Seen", GenerateReportField("Time Seen", "DATE_FORMAT(tblRequestTicket.timeSeen, '%H:%i:%s')")));
                sortedList.Items.Add(new ListItem("Time Out", GenerateReportField("Time Out", "DATE_FORMAT(tblRequestTicket.timeOut, '%H:%i:%s')")));
                // CU and CB are aliases rather than table names, so these expressions only work
                // inside a query that declares those aliases.
                sortedList.Items.Add(new ListItem("Check-Out User First Name", GenerateReportField("Check-Out User First Name", "CU.firstName")));
                sortedList.Items.Add(new ListItem("Check-Out User Last Name", GenerateReportField("Check-Out User Last Name", "CU.lastName")));
                sortedList.Items.Add(new ListItem("Internal Customer ID", GenerateReportField("Internal Customer ID", "tblCustomer.internalCustomerID")));
                // CONCAT merges first and last name into one column, unlike the user name fields
                // above, which are split into two columns.
                sortedList.Items.Add(new ListItem("Created By", GenerateReportField("Created By", "CONCAT(CB.firstName, ' ', CB.lastName)")));
                sortedList.Items.Add(new ListItem("Status", GenerateReportField("Status", "tblRequest.status")));

                return sortedList;
            }
            catch (Exception x) { throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace)); }
        }

        /// <summary>
        /// Packs one column definition into a JSON string that is used as a ListItem value;
        /// addFieldToList later turns it back into a ReportField. Standard columns keep the
        /// defaults (custom field ID 0, CheckIn screen), while custom fields pass their own ID and
        /// screen type.
        /// </summary>
        private string GenerateReportField(string name, string sqlField, int customFieldID = 0, ScreenTypeID screenType = ScreenTypeID.CheckIn)
        {
            try
            {
                ReportField field = new ReportField();
                field.FriendlyName = name;
                field.SQLFieldName = sqlField;
                field.CustomFieldID = customFieldID;
                field.SQLColumnName = SQLCleaner(name);
                field.CFScreenType = screenType;

                JavaScriptSerializer serial = new JavaScriptSerializer();
                return serial.Serialize(field);
            }
            catch (Exception x) { throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace)); }
        }

        /// <summary>
        /// Turns a display name into an identifier-style column name. Spaces become underscores
        /// first so that they survive the next step; then every non-word character, meaning
        /// anything but letters, digits and underscore, is stripped. For example, "Check-Out User
        /// First Name" becomes "Check-Out_User_First_Name" and then "CheckOut_User_First_Name". Two
        /// names that differ only in punctuation map to the same column name.
        /// </summary>
        private string SQLCleaner(string value)
        {
            value = value.Replace(" ", "_");
            return Regex.Replace(value, "[\\W]", "");
        }

        /// <summary>
        /// Rebuilds the field table from ViewState["fieldCollection"], one row per field with a
        /// remove link. The links are created in code, so they must be recreated on every postback,
        /// before control events are raised, for deleteField_Click to fire. This is why Page_Load
        /// calls this method whenever IsPostBack is true.
        /// </summary>
        private void LoadTableFields()
        {
            try
            {
                // Rows are cleared first so that repeated calls in one request, such as Page_Load
                // followed by addFieldToList or deleteField_Click, don't duplicate them.
                tblFields.Rows.Clear();

                ArrayList fieldCollection = (ArrayList)ViewState["fieldCollection"];

                // A null collection, as after ResetForm or before any field is added, leaves the
                // table empty.
                if (fieldCollection != null)
                {

                    int i = 0;
                    foreach (ReportField item in fieldCollection)
                    {
                        TableRow tr = new TableRow();
                        TableCell td = new TableCell();
                        td.Text = item.FriendlyName;
                        tr.Cells.Add(td);

                        td = new TableCell();
                        LinkButton btn = new LinkButton();
                        btn.Text = "remove";
                        btn.CommandArgument = i.ToString();
                        // The ID and argument come from the row's position. After a removal the
                        // rebuilt buttons are renumbered from 0, so they stay in step with the
                        // list.
                        btn.ID = string.Format("deleteField_{0}", i);
                        btn.Click += new EventHandler(deleteField_Click);
                        btn.CausesValidation = false;
                        td.Controls.Add(btn);
                        tr.Cells.Add(td);

                        tblFields.Rows.Add(tr);

                        i++;
                    }
                }
                // Refreshes the partial-page region holding the table, so asynchronous postbacks
                // show the new rows.
                UpdatePanelFields.Update();
            }
            catch (Exception x) { throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, x.Message, x.StackTrace)); }
        }

        /// <summary>
        /// Removes the field at the index stored on the clicked button, marks the report changed
        /// and redraws the table. With fields A, B and C, clicking the second remove link passes 1
        /// and leaves A and C, whose links are then renumbered 0 and 1.
        /// </summary>
        private void deleteField_Click(object sender, EventArgs e)
        {
            LinkButton btn = (LinkButton)sender;
            int itemIndex = Convert.ToInt32(btn.CommandArgument);

            ArrayList fieldCollection = (ArrayList)ViewState["fieldCollection"];
            fieldCollection.RemoveAt(itemIndex);
            ViewState["fieldCollection"] = fieldCollection;
            ViewState["reportDirty"] = true;

            LoadTableFields();
            UpdatePanelFields.Update();
        }

        /// <summary>
        /// Binds every location to the location dropdown and then puts "All Locations" with value 0
        /// on top. That value is stored as LocationID when a report is run or saved, and
        /// reportList_SelectedIndexChanged treats 0 as not tied to one location.
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                RLocation locationQry = new RLocation();
                locationQry.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable locations = locationQry.GetLocations();

                location.DataSource = locations;
                location.DataTextField = "locationName";
                location.DataValueField = "locationID";
                location.DataBind();

                // The entry is inserted after DataBind, since binding replaces the items.
                location.Items.Insert(0, new ListItem("All Locations", "0"));

            }
            catch (Exception x) { throw new Exception("LoadLocation:  " + x.Message); }
        }

        /// <summary>
        /// Builds an ExcelReportDS from the form and from view state. It saves the definition as a
        /// new lookup entry when a name is typed, then starts the report on a background thread.
        /// Nothing runs unless at least one field has been added and a customer or work queue is
        /// chosen.
        /// </summary>
        protected void runReport_Click(object sender, EventArgs e)
        {
            try
            {
                // need to add the fields to the ExcelReportDS from the viewstate
                ArrayList fieldCollection = (ArrayList)ViewState["fieldCollection"];

                if (fieldCollection != null)
                {
                    if (fieldCollection.Count > 0)
                    {
                        bool queueOK = true;

                        // Both queue lists use an empty value for their "---" item, while "All"
                        // has value 0, so choosing All counts as a selection.
                        if (string.IsNullOrEmpty(lstQueue.SelectedItem.Value) && string.IsNullOrEmpty(lstWorkQueues.SelectedItem.Value))
                        {
                            queueOK = false;
                            ShowDialogBox("Queue not selected", "You must select a Customer or Work queue to run this report");
                        }

                        if (queueOK)
                        {
                            //See if we are saving the report
                            LookupTable lookUp = new LookupTable();
                            lookUp.PrimaryConnect = dbConnector.GetConnectionString();


                            //Get the report name
                            string savedReportName = "";
                            // Index 0 is the New Report entry, so a higher index means a saved
                            // report is selected and its name is reused.
                            if (reportList.SelectedIndex > 0)
                            {
                                //Use the report name in the dropdown
                                savedReportName = reportList.SelectedItem.Text;
                            }
                            else
                            {
                                savedReportName = reportName.Text;
                            }

                            //Create the Excel report structure to be run
                            ExcelReportDS newReport = new ExcelReportDS();
                            newReport.ReportName = savedReportName;
                            newReport.ReportFields = new List<ReportField>();
                            // The dates stay at MinValue while the definition is serialized for
                            // saving, so stored reports carry no date range. The real dates are
                            // set only after the save step.
                            newReport.StartDate = DateTime.MinValue;
                            newReport.EndDate = DateTime.MinValue;
                            newReport.SortByField = sortBy.SelectedItem.Value;
                            newReport.MatchOn = dateMatch.SelectedItem.Value;
                            newReport.EmailTo = email.Text;
                            newReport.RequestDateTime = GetLocalDateTime();
                            newReport.RequestedBy = string.Format("{0} {1}", sessionUser.UserDS.FirstName, sessionUser.UserDS.LastName);


                            foreach (ReportField item in fieldCollection)
                            {
                                newReport.ReportFields.Add(item);
                            }
                            newReport.LocationID = Convert.ToInt32(location.SelectedItem.Value);

                            newReport.QueueID = new List<int>();
                            newReport.WorkQueueID = new List<int>();
                            // Only one queue of each kind can be chosen, so each list gets at most
                            // one ID. An empty list means that kind of queue was not selected.
                            if (!string.IsNullOrEmpty(lstQueue.SelectedItem.Value))
                            {
                                newReport.QueueID.Add(Convert.ToInt32(lstQueue.SelectedItem.Value));
                            }

                            if (!string.IsNullOrEmpty(lstWorkQueues.SelectedItem.Value))
                            {
                                newReport.WorkQueueID.Add(Convert.ToInt32(lstWorkQueues.SelectedItem.Value));
                            }

                            //Save the report to the DB if the user is creating a new report and specified a new name
                            if (!string.IsNullOrEmpty(reportName.Text.Trim()))
                            {
                                // A non-blank name always creates a new entry, even when a saved
                                // report is selected. An existing entry is overwritten only
                                // through cmdSave_Click.
                                LookupTableModel lookupItem = new LookupTableModel();
                                lookupItem.ItemName = reportName.Text.Trim();
                                lookupItem.ItemStatus = 1;
                                lookupItem.ItemValue = "";
                                lookupItem.LutTableID = 15; //ExcelReport
                                JavaScriptSerializer convert = new JavaScriptSerializer();
                                // The whole definition, fields included, is stored as JSON in
                                // ExtDesc. reportList_SelectedIndexChanged reads this form back,
                                // and cmdSave_Click rewrites it.
                                lookupItem.ExtDesc = convert.Serialize(newReport); //Serialize the object

                                //give the item a new number and save it
                                //Need to create a new entry in case they want to retrieve this same report again.
                                lookUp.WriteLUTItem(lookupItem);

                                // Reloads the dropdown so that the newly saved report appears in
                                // it.
                                LoadSavedReports();
                            }

                            //Set the start and end times from the form
                            newReport.StartDate = Convert.ToDateTime(startDate.Text);
                            // Convert.ToDateTime throws on text it cannot parse, and the catch
                            // hands that to ThrowException. In that case the report is not
                            // started, though any save above has already happened.
                            newReport.EndDate = Convert.ToDateTime(endDate.Text);

                            //run the report asynchronously (this will allow for faster response times and large reports)
                            AsyncExcelReportGen asyncReportGen = new AsyncExcelReportGen();
                            asyncReportGen.ReportDS = newReport;
                            asyncReportGen.DBConnector = dbConnector;
                            asyncReportGen.Context = HttpContext.Current;
                            // The generator gets its own thread and the current HttpContext before
                            // Start. The request then finishes without waiting, so, as the dialog
                            // says, the result arrives only by email.
                            Thread procThread = new Thread(asyncReportGen.ExecuteReport);
                            asyncReportGen.ProcessingThread = procThread;
                            procThread.Start();

                            // A report that was not loaded from the list resets the form at once.
                            // A loaded report that was changed opens the save-changes modal, whose
                            // Save and Cancel buttons each reset the form afterwards. An unchanged
                            // loaded report only shows the message and keeps the form filled.
                            if (ViewState["reportLoaded"] == null)
                            {
                                //reset the form
                                ResetForm();
                                ShowDialogBox("Report Queued", "Your report has been queued for processing and will be delivered via email when it has finished running.");
                            }
                            else
                            {
                                //If the report has changed, prompt for save
                                if (ViewState["reportDirty"] != null)
                                {
                                    OpenModal("save-changes");
                                }
                                else
                                {
                                    ShowDialogBox("Report Queued", "Your report has been queued for processing and will be delivered via email when it has finished running.");
                                }
                            }
                        }
                    }
                    else
                    {
                        // No fields have been added yet, so the warning next to the field table is
                        // shown instead of running the report.
                        lblNoFields.Visible = true;
                        UpdatePanelFields.Update();
                    }
                }
                else
                {
                    lblNoFields.Visible = true;
                    UpdatePanelFields.Update();
                }
            }
            catch (Exception x) { ThrowException(x); }
        }

        

        protected void addField_Click(object sender, EventArgs e)
        {
            try
            {
                // Adds the chosen standard field; addCustomField_Click does the same for the
                // custom-field list.
                addFieldToList(field);
            }
            catch (Exception ex) { ThrowException(ex); }
        }

        /// <summary>
        /// Shared by both add buttons. It deserializes the selected item's JSON back into a
        /// ReportField, appends it to the view-state collection, resets the dropdown to "---" and
        /// redraws the table. The same field can be added more than once, since nothing checks for
        /// duplicates.
        /// </summary>
        private void addFieldToList(DropDownList fromList)
        {
            try
            {
                // add the field to the ViewState
                if (!fromList.SelectedItem.Value.Equals(""))
                {
                    ArrayList fieldCollection = (ArrayList)ViewState["fieldCollection"];

                    if (fieldCollection == null)
                    {
                        // the array list is empty so create it
                        fieldCollection = new ArrayList();
                    }

                    // get the report field object and add it to the field collection
                    JavaScriptSerializer serial = new JavaScriptSerializer();
                    // The value must be JSON produced by GenerateReportField. Anything else makes
                    // Deserialize throw, which the catch passes to ThrowException.
                    ReportField eField = serial.Deserialize<ReportField>(fromList.SelectedItem.Value);
                    fieldCollection.Add(eField);
                    ViewState["fieldCollection"] = fieldCollection;

                    // Returning the list to "---" means that pressing Add again without a new
                    // choice adds nothing.
                    SetDropDownListSelection("", fromList);

                    LoadTableFields();
                    lblNoFields.Visible = false;

                    UpdatePanelFields.Update();
                    ViewState["reportDirty"] = true;
                }
            }
            catch (Exception exp) { ThrowException(exp); }
        }

        /// <summary>
        /// Returns the page to a blank new report and clears both view-state flags, so the next run
        /// counts as a new report. The customer-queue list is cut back to just "---" and stays
        /// empty until a location is chosen again. The work-queue list keeps its items and only has
        /// its selection reset.
        /// </summary>
        private void ResetForm()
        {
            startDate.Text = "";
            endDate.Text = "";

            SetDropDownListSelection("", reportList);
            SetDropDownListSelection("", location);

            // Clearing the collection here and the rows below stops the next postback's
            // LoadTableFields from rebuilding the old fields.
            ViewState["fieldCollection"] = null;

            tblFields.Rows.Clear();

            SetDropDownListSelection("", field);
            SetDropDownListSelection("", reportList);
            SetDropDownListSelection("", sortBy);
            SetDropDownListSelection("timeIn", dateMatch);

            email.Text = "";
            reportName.Text = "";

            lblNoFields.Visible = false;
            deleteReport.Visible = false;

            lstQueue.ClearSelection();
            lstQueue.Items.Clear();
            lstQueue.Items.Add(new ListItem("---", ""));

            SetDropDownListSelection("", lstWorkQueues);

            UpdatePanelFields.Update();

            //Dirty check
            ViewState["reportDirty"] = null;
            ViewState["reportLoaded"] = null;
        }

        /// <summary>
        /// Loads a saved report. It reads the lookup entry by the selected lutID, deserializes
        /// ExtDesc and copies the fields, location, sort, date match, queues and email back into
        /// the form. reportLoaded stores the entry's ID, which later lets runReport_Click open the
        /// save-changes modal and cmdSave_Click write to the same entry. Choosing the New Report
        /// entry resets the form instead.
        /// </summary>
        protected void reportList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (reportList.SelectedIndex > 0)
                {
                    // read the requested report from the db
                    LookupTable lookup = new LookupTable();
                    lookup.PrimaryConnect = dbConnector.GetConnectionString();
                    LookupTableModel requestedRep = lookup.GetItem(Convert.ToInt32(reportList.SelectedItem.Value));
                    JavaScriptSerializer convert = new JavaScriptSerializer();
                    ExcelReportDS report = convert.Deserialize<ExcelReportDS>(requestedRep.ExtDesc);

                    //Get the Fields to list in the report
                    ArrayList fieldCollection = new ArrayList();
                    // Fields are copied into an ArrayList because the view-state collection and
                    // LoadTableFields work with that type.
                    foreach (ReportField reportField in report.ReportFields)
                    {
                        fieldCollection.Add(reportField);
                    }

                    ViewState["fieldCollection"] = fieldCollection;
                    ViewState["reportLoaded"] = requestedRep.LutItemID;

                    LoadTableFields();

                    deleteReport.Visible = true;
                    SetDropDownListSelection(report.LocationID.ToString(), location);
                    SetDropDownListSelection(report.SortByField, sortBy);
                    SetDropDownListSelection(report.MatchOn, dateMatch);

                    // load the queues for the selected location only if the report contains an individual location
                    if (report.LocationID > 0)
                    {
                        // Queues belong to a location, so the queue list is rebuilt for the stored
                        // location before its queue ID can be selected. For "All Locations" (0)
                        // the list is left as it was.
                        LoadQueues(report.LocationID);

                        //Select the correct queues _ 0 is all queues_
                        if (report.QueueID.Count > 0)
                        {
                            // Only the first stored ID is used, matching the single selection that
                            // runReport_Click stores.
                            SetDropDownListSelection(report.QueueID[0].ToString(), lstQueue);
                        }
                    }

                    // Checked because JSON that lacks a WorkQueueID property deserializes with
                    // that list null.
                    if (report.WorkQueueID != null)
                    {
                        if (report.WorkQueueID.Count > 0)
                        {
                            SetDropDownListSelection(report.WorkQueueID[0].ToString(), lstWorkQueues);
                        }
                    }

                    // Dates are not restored, since saved definitions hold MinValue, so the user
                    // enters a range for each run.
                    email.Text = report.EmailTo;
                }
                else
                {
                    //No report is being loaded.  This is a new report
                    ViewState["fieldCollection"] = null;
                    ViewState["reportLoaded"] = null;
                    ResetForm();
                }
                UpdatePanelFields.Update();
            }
            catch (Exception x) { ThrowException(x); }
        }

        /// <summary>
        /// Deletes the selected saved report from the lookup table by its lutID, then reloads the
        /// list and resets the form. The button only becomes visible once a saved report is loaded,
        /// and the browser confirm set in Page_Load guards it.
        /// </summary>
        protected void deleteReport_Click(object sender, EventArgs e)
        {
            try
            {
                LookupTable delete = new LookupTable();
                delete.PrimaryConnect = dbConnector.GetConnectionString();
                delete.DeleteLUTItem(Convert.ToInt32(reportList.SelectedItem.Value));
                deleteReport.Visible = false;
                LoadSavedReports();

                ResetForm();
            }
            catch (Exception x) { ThrowException(x); }
        }

        /// <summary>
        /// Works like addField_Click but takes the field from the custom-field list, whose values
        /// carry a custom field ID and an empty SQL expression.
        /// </summary>
        protected void addCustomField_Click(object sender, EventArgs e)
        {
            addFieldToList(lstCustomFields);
        }

        /// <summary>
        /// The "no" answer in the save-changes modal. The report has already been started, so only
        /// the form is reset and the modal closed; the stored definition stays as it was.
        /// </summary>
        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            ResetForm();
            CloseModal("save-changes");
        }

        /// <summary>
        /// The "yes" answer in the save-changes modal. It rebuilds the definition from the form and
        /// writes it into the loaded lookup entry, whose other properties come from GetItem
        /// unchanged; only ExtDesc is replaced. The report itself was already started by
        /// runReport_Click, so the closing message only confirms that.
        /// </summary>
        protected void cmdSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (ViewState["reportLoaded"] != null)
                {
                    //Load in the report from the lookup table
                    LookupTable lookup = new LookupTable();
                    lookup.PrimaryConnect = dbConnector.GetConnectionString();
                    LookupTableModel requestedRep = lookup.GetItem(Convert.ToInt32(ViewState["reportLoaded"]));

                    //Save the report on top of the existing entry in the lookup table
                    ArrayList fieldCollection = (ArrayList)ViewState["fieldCollection"];

                    ExcelReportDS ds = new ExcelReportDS();
                    ds.ReportName = reportName.Text;
                    ds.ReportFields = new List<ReportField>();
                    // Dates are again stored as MinValue, so the saved definition has no range, as
                    // with a new save.
                    ds.StartDate = DateTime.MinValue;
                    ds.EndDate = DateTime.MinValue;
                    ds.SortByField = sortBy.SelectedItem.Value;
                    ds.MatchOn = dateMatch.SelectedItem.Value;
                    ds.EmailTo = email.Text;

                    foreach (ReportField item in fieldCollection)
                    {
                        ds.ReportFields.Add(item);
                    }
                    ds.LocationID = Convert.ToInt32(location.SelectedItem.Value);

                    ds.QueueID = new List<int>();
                    ds.WorkQueueID = new List<int>();
                    if (!string.IsNullOrEmpty(lstQueue.SelectedItem.Value))
                    {
                        ds.QueueID.Add(Convert.ToInt32(lstQueue.SelectedItem.Value));
                    }

                    if (!string.IsNullOrEmpty(lstWorkQueues.SelectedItem.Value))
                    {
                        ds.WorkQueueID.Add(Convert.ToInt32(lstWorkQueues.SelectedItem.Value));
                    }

                    JavaScriptSerializer convert = new JavaScriptSerializer();
                    requestedRep.ExtDesc = convert.Serialize(ds); //Serialize the object

                    // The model passed here is the fetched entry with its original ID and only
                    // ExtDesc replaced.
                    lookup.WriteLUTItem(requestedRep);
                }

                ResetForm();
                CloseModal("save-changes");

                ShowDialogBox("Report Queued", "Your report has been queued for processing and will be delivered via email when it has finished running.");
            }
            catch (Exception x) { ThrowException(x); }
        }

        /// <summary>
        /// Repopulates the customer-queue list for the newly chosen location, which drops any
        /// earlier queue selection, and marks the report changed.
        /// </summary>
        protected void location_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                LoadQueues(Convert.ToInt32(location.SelectedItem.Value));
                ViewState["reportDirty"] = true;
            }
            catch (Exception x) { ThrowException(x); }
        }

        /// <summary>
        /// Fills the work-queue list with the line-manager queues, sorted by name, after a blank
        /// "---" item and an "All" item with value 0. Inactive queues stay in the list but get "
        /// (Inactive)" appended to their name.
        /// </summary>
        private void LoadWorkQueues()
        {
            try
            {
                RLMQueue queueQry = new RLMQueue();
                queueQry.PrimaryConnect = dbConnector.GetConnectionString();
                DataView queues = queueQry.GetQueues(QueueType.LineManager).DefaultView;

                lstWorkQueues.ClearSelection();
                lstWorkQueues.Items.Clear();
                lstWorkQueues.Items.Add(new ListItem("---", ""));
                lstWorkQueues.Items.Add(new ListItem("All", "0"));

                queues.Sort = "queueName";
                foreach (DataRowView item in queues)
                {

                    string queueName = "";
                    // queueStatus is parsed by name or number into GeneralStatusType. A
                    // non-numeric value that matches no name throws, and the catch rethrows it
                    // with the method name.
                    GeneralStatusType queueStatus = (GeneralStatusType)Enum.Parse(typeof(GeneralStatusType), item["queueStatus"].ToString());

                    if (queueStatus == GeneralStatusType.Inactive)
                    {
                        queueName = string.Format("{0} (Inactive)", item["queueName"]);
                    }
                    else
                    {
                        queueName = item["queueName"].ToString();
                    }

                    lstWorkQueues.Items.Add(new ListItem(queueName, item["queueID"].ToString()));
                }
            }
            catch (System.Exception x) { throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message)); }
        }

        /// <summary>
        /// Fills the customer-queue list the same way as LoadWorkQueues, but for the queues of one
        /// location. It asks for GeneralStatusType.All, so inactive queues are listed too, with the
        /// suffix. The list is cleared first, so any earlier queue selection is lost.
        /// </summary>
        private void LoadQueues(int locationID)
        {
            try
            {
                RLMQueue queueQry = new RLMQueue();
                queueQry.PrimaryConnect = dbConnector.GetConnectionString();
                DataView queues = queueQry.GetQueues(locationID, GeneralStatusType.All).DefaultView;

                lstQueue.ClearSelection();
                lstQueue.Items.Clear();
                lstQueue.Items.Add(new ListItem("---", ""));
                lstQueue.Items.Add(new ListItem("All", "0"));

                queues.Sort = "queueName";
                foreach (DataRowView item in queues)
                {

                    string queueName = "";
                    GeneralStatusType queueStatus = (GeneralStatusType)Enum.Parse(typeof(GeneralStatusType), item["queueStatus"].ToString());

                    if (queueStatus == GeneralStatusType.Inactive)
                    {
                        queueName = string.Format("{0} (Inactive)", item["queueName"]);
                    }
                    else
                    {
                        queueName = item["queueName"].ToString();
                    }

                    lstQueue.Items.Add(new ListItem(queueName, item["queueID"].ToString()));
                }
            }
            catch (System.Exception x) { throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message)); }
        }

        /// <summary>
        /// A change to either queue list or to the email marks the report as changed, which makes
        /// runReport_Click offer to save a loaded report.
        /// </summary>
        protected void lstQueue_SelectedIndexChanged(object sender, EventArgs e)
        {
            ViewState["reportDirty"] = true;
        }

        protected void lstWorkQueues_SelectedIndexChanged(object sender, EventArgs e)
        {
            ViewState["reportDirty"] = true;
        }

        protected void email_TextChanged(object sender, EventArgs e)
        {
            ViewState["reportDirty"] = true;
        }
    }
}
