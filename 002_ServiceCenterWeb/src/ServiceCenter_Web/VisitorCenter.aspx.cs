/*
 * Runs the visitor check-in screen for a logged-in user. It lists active visitor requests from the
 * past 30 days and today's completed ones, and lets staff find or create a customer. Staff then
 * pick a queue, service and requested employee, fill in custom fields, and record the visit as a
 * service request. Page_Load fills the queue, request and badge-label lists on the first request,
 * and rebuilds the code-created custom-field controls on every request so cmdSubmit_Click can read
 * them back. Commands on the pending grid lead to delete, sign-out, view, badge print and
 * restricted-access lookups, and the chosen request ID is carried between postbacks in ViewState.
 * After each write the page reloads its grids and publishes a location-wide alert through
 * SendAlert.
 */
using System;
using System.Linq;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.Threading;
using FM.WebSync;
using FM.WebSync.Server;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Drawing;
using System.Web.Script.Serialization;
using ServiceCenter_Web.appCode;

namespace ServiceCenter_Web
{
    /// <summary>
    /// Relies on sessionUser, systemData, dbConnector, log and the dialog, modal and grid helpers
    /// inherited from PageBase_LoggedIn. Most data calls build a fresh remoting object and set its
    /// PrimaryConnect to the connection string from dbConnector before using it.
    /// </summary>
    public class VisitorCenter : PageBase_LoggedIn
    {
        #region declarations

        /// <summary>
        /// Records the IDs of Table controls that LoadCustomRequestFields has already filled in
        /// this request. A page instance lives for one request, so this guard only stops a second
        /// build within the same request; the next postback starts empty and rebuilds.
        /// </summary>
        private ArrayList customFieldsLoaded = new ArrayList();
        /// <summary>
        /// Restricted-access list that LoadRequests fetches just before binding lstPending, so
        /// lstPending_RowDataBound can match each row's name against it. It stays null on any
        /// request where LoadRequests has not run first.
        /// </summary>
        private List<RestrictedAccessDS> restrictedList = null;

        protected UpdatePanel UpdatePanel1;
        protected UpdatePanel UpdatePanelAlert;
        protected Panel flaggedCustomerAlert;
        protected UpdatePanel UpdatePanelRequests;
        protected HiddenField lstPendingPageIndex;
        protected Button addVisitor;
        protected GridView lstPending;
        protected Button RefreshIt;
        protected UpdatePanel UpdatePanel2;
        protected GridView lstPreviousVisitors;
        protected Button Button2;
        protected UpdatePanel UpdatePanelVisitor;
        protected HiddenField selCustomerID;
        protected Panel CustSearchPanel;
        protected TextBox searchString;
        protected Button cmdSearch;
        protected LinkButton cmdCancelSearch;
        protected Panel PanelCustomerList;
        protected GridView lstCustomers;
        protected Button cmdNewcustomer;
        protected Panel customerPanel;
        protected Panel newCustomerPanel;
        protected Label Label2;
        protected TextBox firstName;
        protected RequiredFieldValidator RequiredFieldValidator7;
        protected Label Label3;
        protected TextBox lastName;
        protected RequiredFieldValidator RequiredFieldValidator8;
        protected TextBox companyName;
        protected Panel ExistingCustomer;
        protected Label lblVisitorName;
        protected Label lblCompanyName;
        protected Label queueTitle;
        protected Label Label4;
        protected DropDownList lstQueue;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected Label lblRequestedUser;
        protected Label Label10;
        protected DropDownList requestedUser;
        protected RequiredFieldValidator RequiredFieldValidator13;
        protected Label Label5;
        protected DropDownList lstService;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected Panel OtherServicePanel;
        protected TextBox otherService;
        protected RequiredFieldValidator RequiredFieldValidator5;
        protected TextBox notes;
        protected UpdatePanel UpdatePanelCustomFields;
        protected Table tblCustomFields;
        protected Panel InServicePanel;
        protected Label Label9;
        protected TextBox InServiceTimeSeen;
        protected RequiredFieldValidator RequiredFieldValidator12;
        protected Label lblInServiceTimeOut;
        protected Label reqInServiceTimeOut;
        protected TextBox InServiceTimeOut;
        protected RequiredFieldValidator RequireTimeCompleted;
        protected Label Label1;
        protected Button cmdSubmit;
        protected LinkButton cmdCancel;
        protected UpdatePanel UpdatePanelSignout;
        protected TextBox comments;
        protected Button cmdSignout;
        protected LinkButton cancelSignout;
        protected UpdatePanel UpdatePanelViewRequest;
        protected Label mod_view_requestID;
        protected Label mod_view_name;
        protected System.Web.UI.WebControls.Image mod_view_picture;
        protected Label mod_view_timeIn;
        protected Label mod_view_service;
        protected Label mod_view_requested;
        protected Label mod_view_comments;
        protected Button close_mod_view;
        protected Table mod_view_custom_fields;
        protected UpdatePanel UpdatePanelRAList;
        protected GridView lstRARecords;
        protected Button closeList;
        protected UpdatePanel UpdatePanelRAL;
        protected Label ralName;
        protected System.Web.UI.WebControls.Image ralImage;
        protected Label ralInstructions;
        protected Label ralComments;
        protected Button ralClose;
        protected UpdatePanel UpdatePanelBadge;
        protected DropDownList lstTray;
        protected DropDownList lstFormat;
        protected DropDownList lstFiles;
        protected Button cmdPrintBadge;
        protected LinkButton cancelPrint;
        #endregion


        #region events

        /// <summary>
        /// Requires OperationMode.ClientManagerView; in any other mode the user is sent to
        /// Lobby.aspx. Passing false to Redirect lets the response finish normally instead of
        /// aborting the thread, so no ThreadAbortException reaches the catch block.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (systemData.OperationMode == OperationMode.ClientManagerView)
                {
                    // Queues, both grids and the label files are loaded only on the first GET; on
                    // postbacks the drop-downs and grids are restored from view state.
                    if (!IsPostBack)
                    {
                        LoadQueues(sessionUser.LocationID, lstQueue);
                        LoadRequests();
                        LoadPreviousRequests();
                        LoadLabelFiles();
                    }
                    // These inputs are created in code, so they must be recreated on every
                    // request, postbacks included, for ASP.NET to restore their posted values
                    // before cmdSubmit_Click reads them through FindControl. The arguments build
                    // editable, empty inputs into tblCustomFields.
                    LoadCustomRequestFields(false, false, tblCustomFields, 0);
                }
                else
                {
                    Response.Redirect("Lobby.aspx", false);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void addVisitor_Click(object sender, EventArgs e)
        {
            // Focus moves to the search box so a name can be typed as soon as the visitor dialog
            // opens.
            SetAjaxFocus(searchString);
            OpenModal("visitor");
        }

        protected void lstPending_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // The request ID is the grid's data key for the clicked row; lstPending_RowCreated
                // gives each image button the row index as its CommandArgument.
                int requestID = GetDataKeyValue(lstPending, e);
                switch (e.CommandName)
                {
                    case "deleteRequest":
                        DeleteVisitor(requestID);
                        break;
                    case "signOutRequest":
                        // Sign-out takes two steps: this only stores the ID and opens the
                        // confirmation dialog, and cmdSignout_Click does the write.
                        ConfirmSignout(requestID);
                        break;
                    case "cmdViewRequest":
                        // The view dialog opens only when the request still exists; otherwise
                        // LoadRequestForView has already shown a 'Not Available' message.
                        if(LoadRequestForView(requestID)){
                            OpenModal("mod_view");
                        }
                        break;
                    case "printBadge":
                        // Like sign-out, this only stores the ID and shows the badge dialog;
                        // cmdPrintBadge_Click gathers the data and prints.
                        PrintBadge(requestID);
                        break;
                    case "viewFlagRecord":
                        // Reads the restricted-access hits collected in ViewState while the
                        // pending grid was bound.
                        ViewFlagRecord(requestID);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            finally
            {
                // Placed in finally so the UI is released whether or not the command threw.
                UnblockUI();
            }
        }

        /// <summary>
        /// Fills the read-only view dialog for one request and returns true. When GetRequest yields
        /// a RequestID of 0 or less, it shows a 'Not Available' dialog and returns false; that is
        /// how a removed or unknown request is detected here.
        /// </summary>
        private bool LoadRequestForView(int requestID)
        {
            try
            {
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = this.dbConnector.GetConnectionString();
                ServiceRequestDS srds = rsr.GetRequest(requestID);
                if (srds.RequestID > 0)
                {
                    this.mod_view_requestID.Text = srds.RequestID.ToString();
                    // Customer name and note are HTML-encoded because Label text is written to the
                    // page as-is.
                    this.mod_view_name.Text = Server.HtmlEncode(srds.CustomerName);
                    // The hh format is a 12-hour clock with no AM/PM marker, so 14:05:09 displays
                    // as 02:05:09.
                    this.mod_view_timeIn.Text = srds.TimeIn.ToString("MM/dd/yyyy hh:mm:ss");

                    if (srds.ImageData != null)
                    {
                        this.mod_view_picture.Visible = true;
                        // The picture bytes are placed in Session and the image URL tells
                        // ImageRender.ashx to read from the session. The Ticks value makes every
                        // URL different, so the browser does not reuse a cached picture of an
                        // earlier visitor. LoadRIRecord writes the same Session key, so whichever
                        // ran last decides the picture served.
                        Session["imageData"] = srds.ImageData;
                        this.mod_view_picture.ImageUrl = string.Format("~/handlers/ImageRender.ashx?src=session&cache={0}",System.DateTime.Now.Ticks);
                    }
                    else
                    {
                        this.mod_view_picture.Visible = false;
                    }

                    // Full service text is shown to users with UnrestrictedView permission, to the
                    // requested employee, and to Administrator or PrimaryAdministrator levels.
                    // Supervisors also see it through the nested branch; every other user sees the
                    // placeholder text.
                    if ((sessionUser.UserPermissionTable.Contains((int)UserPermType.UnrestrictedView)) || (srds.RequestedUserID == sessionUser.UserDS.UserID) || sessionUser.UserDS.UserLevel == UserLevelType.Administrator || sessionUser.UserDS.UserLevel == UserLevelType.PrimaryAdministrator)
                    {
                        this.mod_view_service.Text = srds.ServiceDescription;
                    }
                    else
                    {
                        if (sessionUser.UserDS.UserLevel == UserLevelType.Supervisor)
                        {
                            this.mod_view_service.Text = srds.ServiceDescription;
                        }
                        else
                        {
                            this.mod_view_service.Text = "Hidden by Adminstrator";
                        }
                    }


                    // A requested user ID of 0 is what the 'Not Applicable' choice from
                    // LoadEmployees stores, shown here as 'First Available'.
                    if (srds.RequestedUserID > 0)
                    {
                        this.mod_view_requested.Text = srds.RequestedUserName;
                    }
                    else
                    {
                        this.mod_view_requested.Text = "First Available";
                    }

                    if (string.IsNullOrEmpty(srds.Note))
                    {
                        this.mod_view_comments.Text = "none";
                    }
                    else
                    {
                        this.mod_view_comments.Text = Server.HtmlEncode(srds.Note);
                    }

                    RCustomField rcf = new RCustomField();
                    rcf.PrimaryConnect = this.dbConnector.GetConnectionString();
                    // The filter adds VisitorViewPanel fields to the VisitorScreen and Both fields
                    // of the check-in form, so view-only fields appear in this dialog but never on
                    // the form.
                    DataView dv = rcf.GetFields().Tables[0].DefaultView;
                    dv.Sort = "fieldName";
                    dv.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1} OR screenID={2})", (int)CustomFieldScreenType.VisitorScreen, (int)CustomFieldScreenType.Both, (int)CustomFieldScreenType.VisitorViewPanel);
                    // All stored values for this request are fetched once; below, only the view's
                    // RowFilter changes per field, so no new query is made.
                    DataView fieldValuesView = rcf.GetFieldValues(requestID).Tables[0].DefaultView;

                    // build the table
                    foreach (DataRowView drv in dv)
                    {
                        TableRow fieldRow = new TableRow();
                        TableCell fieldLabel = new TableCell();
                        fieldLabel.Text = string.Format("<span class=\"{1}\">{0}:</span>", drv["fieldName"], "greyLabel pad-right");

                        fieldRow.Cells.Add(fieldLabel);
                        fieldLabel = new TableCell();
                        Label larg = new Label();
                        larg.ID = "cfLabel" + drv["fieldID"].ToString();
                        int fieldID = Convert.ToInt32(drv["fieldID"]);
                        // For fieldID 7 the filter becomes 'fieldID=7'. Only the first matching
                        // row is shown, and both a missing row and an empty value display as
                        // 'n/a'.
                        fieldValuesView.RowFilter = "fieldID=" + fieldID.ToString();
                        if (fieldValuesView.Count > 0)
                        {
                            string val = fieldValuesView[0]["fieldValue"].ToString();
                            if (string.IsNullOrEmpty(val)) val = "n/a";
                            larg.Text = Server.HtmlEncode(val);
                        }
                        else
                        {
                            larg.Text = "n/a";
                        }

                        fieldLabel.Controls.Add(larg);
                        fieldRow.Cells.Add(fieldLabel);
                        this.mod_view_custom_fields.Rows.Add(fieldRow);
                    }

                    
                    // The dialog sits in its own UpdatePanel, which must be refreshed for the new
                    // labels to reach the browser on a partial postback. Update is only allowed
                    // when that panel's UpdateMode is Conditional.
                    this.UpdatePanelViewRequest.Update();
                    this.UnblockUI();
                    return true;
                }
                else
                {
                    this.UnblockUI();
                    this.ShowDialogBox("Not Available", "This request is no longer available for viewing.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The error is rewrapped with type name, method name, message and stack trace
                // flattened into one message string for the caller's ThrowException; the original
                // exception is not attached as InnerException.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs once per bound row during the DataBind in LoadRequests. It formats the visitor
        /// name, picks the service text and checks the name against restrictedList, adding an entry
        /// to ViewState["ral"] for every flagged row.
        /// </summary>
        protected void lstPending_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string firstName = GetGridDataValue(e, "firstName").ToString();
                    string middleName = GetGridDataValue(e, "middleName").ToString();
                    string lastName = GetGridDataValue(e, "lastName").ToString();
                    string fullName = "";
                    // With first 'Ann', an empty middle and last 'Lee', this gives 'Ann Lee', or
                    // 'Lee, Ann' when UseLastNameFirst is set. With middle 'M' the results are
                    // 'Ann M Lee' and 'Lee, Ann M'.
                    if (!systemData.UseLastNameFirst)
                    {
                        if (string.IsNullOrEmpty(middleName))
                        {
                            fullName = string.Format("{0} {1}", firstName, lastName);
                        }
                        else
                        {
                            fullName = string.Format("{0} {1} {2}", firstName, middleName, lastName);
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(middleName))
                        {
                            fullName = string.Format("{0}, {1}", lastName, firstName);
                        }
                        else
                        {
                            fullName = string.Format("{0}, {1} {2}", lastName, firstName, middleName);
                        }
                    }

                    // Cell indexes follow the column order of the grid markup: cell 1 holds the
                    // name and cell 6 the service.
                    e.Row.Cells[1].Text = Server.HtmlEncode(fullName);
                    object so = GetGridDataValue(e, "serviceID");
                    string service = "";
                    int serviceID = Convert.ToInt32(so);
                    // Service ID -1 is the 'Other' entry added by LoadServices; its free text was
                    // saved as serviceDescOvrd. Any other ID shows the catalogue serviceName.
                    if (serviceID == -1)
                    {
                        service = GetGridDataValue(e, "serviceDescOvrd").ToString();
                    }
                    else
                    {
                        service = GetGridDataValue(e, "serviceName").ToString();
                    }

                    e.Row.Cells[6].Text = service;


                    bool isFlagged = false;
                    FSRestrictedAccess restrictedAccess = new FSRestrictedAccess();
                    // Only first and last name are matched, against the list cached by
                    // LoadRequests; the middle name plays no part.
                    List<RestrictedAccessDS> result = restrictedAccess.SearchForName(firstName, lastName, restrictedList);
                    if (result.Count > 0)
                    {
                        isFlagged = true;
                        // The list is read, extended by one record and written back, so it grows
                        // by one per flagged row. LoadRequests sets it to null before each bind,
                        // so it only covers the rows currently shown. RARecord must be
                        // serializable to be kept in ViewState.
                        List<RARecord> rals = (List<RARecord>)this.ViewState["ral"];
                        if (rals == null) rals = new List<RARecord>();
                        RARecord ral = new RARecord();
                        ral.RequestID = GetGridDataIntValue(e, "requestID");
                        ral.FirstName = firstName;
                        ral.LastName = lastName;
                        ral.Hits = result.Count;
                        // A UID is stored only for a single hit. With several hits, ViewFlagRecord
                        // opens a list matched by name and needs no UID.
                        if (result.Count == 1)
                        {
                            ral.UID = result[0].UID;
                        }

                        rals.Add(ral);
                        this.ViewState["ral"] = rals;
                    }

                    // Controls[3] of the first cell is the flag button that lstPending_RowCreated
                    // also wires up; it stays visible only on flagged rows.
                    if (!isFlagged)
                    {
                        ImageButton ib = (ImageButton)e.Row.Cells[0].Controls[3];
                        ib.Visible = false;
                    }
                    else
                    {
                        // One flagged row is enough to show the page-level alert; LoadRequests
                        // hides it again before the next bind.
                        this.flaggedCustomerAlert.Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }

        /// <summary>
        /// Reloads both grids. Because LoadRequests also fetches the restricted list again, flags
        /// follow the current list.
        /// </summary>
        protected void RefreshIt_Click(object sender, EventArgs e)
        {
            try
            {
                LoadRequests();
                LoadPreviousRequests();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Clears the form and the stored customer before closing, so the next visitor starts from
        /// a blank dialog.
        /// </summary>
        protected void cmdCancelSearch_Click(object sender, EventArgs e)
        {
            try
            {
                ResetForm();
                this.ViewState["customerDS"] = null;
                CloseModal("visitor");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// An empty search box skips the result list and opens the new-customer form directly; any
        /// other text loads the first page of matches.
        /// </summary>
        protected void cmdSearch_Click(object sender, EventArgs e)
        {
            try
            {
                // The new-customer inputs and selCustomerID are cleared first, so a customer
                // picked in an earlier search cannot leak into the next submit.
                newCustomerPanel.Visible = false;
                firstName.Text = "";
                lastName.Text = "";
                companyName.Text = "";
                selCustomerID.Value = "";
                if (searchString.Text.Equals(""))
                {
                    customerPanel.Visible = true;
                    PanelCustomerList.Visible = false;
                    newCustomerPanel.Visible = true;
                    SetAjaxFocus(firstName);
                    CustSearchPanel.Visible = false;
                    UpdatePanelVisitor.Update();
                }
                else
                {
                    SearchCustomers(0);
                }

                UnblockUI();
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
        /// Paging runs the search again with the new page index, so the text currently in the
        /// search box decides what the page shows.
        /// </summary>
        protected void lstCustomers_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                SearchCustomers(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Row clicks arrive here through the __doPostBack calls from lstCustomers_RowCreated, with
        /// CommandName 'selectVisitor' and the row index as argument. Paging commands raise this
        /// same event and are skipped.
        /// </summary>
        protected void lstCustomers_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    customerPanel.Visible = true;
                    PanelCustomerList.Visible = false;
                    // A click on the third row posts 'selectVisitor$2', so index is 2, and the
                    // name and company are copied from that row's rendered cells.
                    int index = Convert.ToInt32(e.CommandArgument);
                    // Filling selCustomerID is what makes cmdSubmit_Click use this existing
                    // customer instead of creating a new one.
                    this.selCustomerID.Value = GetDataKeyValueString(lstCustomers, e);
                    lblVisitorName.Text = lstCustomers.Rows[index].Cells[0].Text;
                    string companyName = lstCustomers.Rows[index].Cells[1].Text;
                    // Both cells already hold HTML-encoded text from lstCustomers_RowDataBound, so
                    // it is copied into the labels unchanged.
                    if (string.IsNullOrEmpty(companyName)) companyName = "None";
                    lblCompanyName.Text = companyName;
                    ExistingCustomer.Visible = true;
                    newCustomerPanel.Visible = false;
                    CustSearchPanel.Visible = false;
                    UpdatePanelVisitor.Update();
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Formats each search result: name in display order, company name, and a per-customer
        /// message taken from extData. All three are HTML-encoded.
        /// </summary>
        protected void lstCustomers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string firstName = GetGridDataValue(e, "firstName").ToString();
                    string middleName = GetGridDataValue(e, "middleName").ToString();
                    string lastName = GetGridDataValue(e, "lastName").ToString();
                    string fullName = "";
                    if (!systemData.UseLastNameFirst)
                    {
                        if (string.IsNullOrEmpty(middleName))
                        {
                            fullName = string.Format("{0} {1}", firstName, lastName);
                        }
                        else
                        {
                            fullName = string.Format("{0} {1} {2}", firstName, middleName, lastName);
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(middleName))
                        {
                            fullName = string.Format("{0}, {1}", lastName, firstName);
                        }
                        else
                        {
                            fullName = string.Format("{0}, {1} {2}", lastName, firstName, middleName);
                        }
                    }

                    e.Row.Cells[0].Text = Server.HtmlEncode(fullName);
                    e.Row.Cells[1].Text = Server.HtmlEncode(GetGridDataStringValue(e, "companyName"));

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    string scData = GetGridDataValue(e, "extData").ToString();
                    string tickler = "";
                    // extData holds either JSON for ExtendedCustData, of which only TicklerMessage
                    // is shown, or plain text, which is shown as it is.
                    if (RBase.IsJSON(scData))
                    {
                        ExtendedCustData ex = serializer.Deserialize<ExtendedCustData>(scData);
                        tickler = ex.TicklerMessage;
                    }
                    else
                    {
                        tickler = scData;
                    }

                    e.Row.Cells[2].Text = Server.HtmlEncode(tickler);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Opens the new-customer form, prefilled from whatever was typed in the search box.
        /// </summary>
        protected void cmdNewcustomer_Click(object sender, EventArgs e)
        {
            try
            {
                customerPanel.Visible = true;
                PanelCustomerList.Visible = false;
                // An empty selCustomerID makes cmdSubmit_Click create a new customer.
                selCustomerID.Value = "";
                if (!searchString.Text.Equals(""))
                {
                    // Splits on single spaces. 'Ann Lee' fills first 'Ann' and last 'Lee', and
                    // 'Ann' fills only the first name. Words after the second are dropped. A
                    // double space yields an empty element, so 'Ann  Lee' leaves the last name
                    // blank.
                    string[] name = searchString.Text.Split(new Char[] { ' ' });
                    if (name.Length >= 1)
                    {
                        firstName.Text = name[0];
                        if (name.Length >= 2)
                        {
                            lastName.Text = name[1];
                        }
                    }
                }
                lstCustomers.SelectedIndex = -1;
                CustSearchPanel.Visible = false;
                UpdatePanelVisitor.Update();
                newCustomerPanel.Visible = true;
                SetAjaxFocus(firstName);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Queue values are 'queueID|queueType' as built in LoadQueues; '12|0' yields 12, and the
        /// employee and service lists are reloaded for queue 12. The empty placeholder value clears
        /// both lists.
        /// </summary>
        protected void lstQueue_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!lstQueue.SelectedItem.Value.Equals(""))
                {
                    string[] value = lstQueue.SelectedItem.Value.Split(new Char[] { '|' });
                    int resourceID = Convert.ToInt32(value[0]);
                    requestedUser.Visible = true;
                    lblRequestedUser.Visible = true;
                    LoadEmployees(resourceID);
                    LoadServices(resourceID, lstService);
                }
                else
                {
                    lstService.Items.Clear();
                    requestedUser.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Value -1 ('Other') shows the free-text box. Any other choice clears and hides it, so
        /// stale text is not saved as the service description.
        /// </summary>
        protected void lstService_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (lstService.SelectedItem.Value.Equals("-1"))
                {
                    OtherServicePanel.Visible = true;
                    SetAjaxFocus(otherService);
                }
                else
                {
                    otherService.Text = "";
                    OtherServicePanel.Visible = false;
                }
                UpdatePanelVisitor.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Check-in path: resolve or create the customer, then create the request with its first
        /// ticket and service row. Next it saves the custom-field values and, when configured,
        /// notifies the requested employee by SMS and email. Finally it publishes an alert and
        /// either signs the visitor straight out or reports success.
        /// </summary>
        protected void cmdSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                int customerID = 0;

                bool isValid = true;
                // These parses assume the required-field validators made sure a queue, a service
                // and a requested user were chosen. The placeholder value '' would make
                // Convert.ToInt32 throw, and the catch would hand that to ThrowException.
                string[] value = lstQueue.SelectedItem.Value.Split(new Char[] { '|' });
                int resourceID = Convert.ToInt32(value[0]);
                int service = Convert.ToInt32(lstService.SelectedItem.Value);
                int requestedUserID = Convert.ToInt32(requestedUser.SelectedItem.Value);

                if(isValid)
                {
                    // An empty selCustomerID means no search result was picked, so a customer is
                    // created from the typed names; otherwise the picked ID is parsed.
                    if (selCustomerID.Value.Equals(""))
                    {
                        customerID = CreateCustomer(firstName.Text, lastName.Text, companyName.Text);
                    }
                    else
                    {
                        customerID = Convert.ToInt32(selCustomerID.Value);
                    }

                    // CreateCustomer returns the written ID; a value of 0 or less stops the
                    // check-in with an error dialog.
                    if (customerID > 0)
                    {
                        string serviceDescription = "";
                        // Only 'Other' saves its free text as the description override; catalogue
                        // services save an empty override.
                        if (service == -1)
                        {
                            serviceDescription = otherService.Text;
                        }
                        else
                        {
                            serviceDescription = "";
                        }

                        // Location 0 makes CreateRequest use the location of the session.
                        ServiceRequestDS srds = CreateRequest(resourceID, Convert.ToInt32(lstService.SelectedItem.Value), serviceDescription, notes.Text, requestedUserID, customerID, 0);
                        int requestID = srds.RequestID;

                        if (requestID > 0)
                        {

                            StringBuilder sb = new StringBuilder();
                            RCustomField rcf = new RCustomField();
                            rcf.PrimaryConnect = this.dbConnector.GetConnectionString();
                            DataView dv = rcf.GetFields().Tables[0].DefaultView;
                            dv.Sort = "fieldName";
                            // Same filter as the editable build in LoadCustomRequestFields, so
                            // every field here has a matching control in tblCustomFields named
                            // 'cf' plus its ID, such as 'cf5' for field 5.
                            dv.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1})", (int)CustomFieldScreenType.VisitorScreen, (int)CustomFieldScreenType.Both);
                            foreach (DataRowView drv in dv)
                            {
                                // fieldType holds text that Enum.Parse turns back into
                                // CustomFieldType. A type outside the listed cases leaves
                                // fieldValues empty, and that empty value is still written.
                                CustomFieldType fieldType = (CustomFieldType)System.Enum.Parse(typeof(CustomFieldType), drv["fieldType"].ToString());
                                string fieldValues = "";
                                switch (fieldType)
                                { 
                                case CustomFieldType.FreeText:
                                case CustomFieldType.Email:
                                case CustomFieldType.Website:
                                case CustomFieldType.Phone:
                                    TextBox tb = (TextBox)tblCustomFields.FindControl("cf" + drv["fieldID"].ToString());
                                    fieldValues = tb.Text;
                                    break;
                                case CustomFieldType.DropDown:
                                    DropDownList ddl = (DropDownList)tblCustomFields.FindControl("cf" + drv["fieldID"].ToString());
                                    // Drop-down items were added by text only, so Value equals the
                                    // text. The blank first item saves an empty string.
                                    fieldValues = ddl.SelectedItem.Value;
                                    break;
                                }

                                // One value is written per enabled field, including empty ones.
                                rcf.WriteCustomFieldValue(Convert.ToInt32(drv["fieldID"]), requestID, fieldValues);

                                // When IncludeCustomFieldsInEmail is set, each field becomes an
                                // HTML table row that later fills the [custom_fields] placeholder
                                // of the email body.
                                if(systemData.IncludeCustomFieldsInEmail){

                                    sb.AppendFormat("<tr><td width=\"150\">{0}</td><td>{1}</td>", drv["fieldName"], fieldValues);
                                }
                            }

                           

                            // The dialog closes once request and fields are saved, before any
                            // notification is attempted.
                            CloseModal("visitor");

                            // Notifications go only to the requested employee. With 'Not
                            // Applicable' (ID 0), umd stays null and neither SMS nor email is
                            // sent.
                            if (systemData.SendQueueUpdateEmail || systemData.SendSMSToUsers)
                            {
                                RLMQueue rlmq = new RLMQueue();
                                rlmq.PrimaryConnect = this.dbConnector.GetConnectionString();
                                RCustomer rc = new RCustomer();
                                rc.PrimaryConnect = this.dbConnector.GetConnectionString();
                                CustomerDS cds = rc.GetCustomer(customerID);

                                // 'Not provided' stays when the customer has no company ID.
                                string companyName = "Not provided";
                                if (cds.CompanyID > 0)
                                {
                                    RCompany rco = new RCompany();
                                    rco.PrimaryConnect = this.dbConnector.GetConnectionString();
                                    companyName = rco.GetCompany(cds.CompanyID).CompanyName;
                                }

                                
                                RUser ru = new RUser();
                                ru.PrimaryConnect = this.dbConnector.GetConnectionString();
                                UserModel umd = null;
                                if (srds.RequestedUserID > 0)
                                {
                                    umd = ru.GetUser(srds.RequestedUserID);
                                }

                                if (umd != null)
                                {
                                    // For the messages, a catalogue service now takes the visible
                                    // list text instead of the empty override saved with the
                                    // request.
                                    if (Convert.ToInt32(lstService.SelectedItem.Value) == -1)
                                    {
                                        serviceDescription = otherService.Text;
                                    }
                                    else
                                    {
                                        serviceDescription = lstService.SelectedItem.Text;
                                    }

                                    // Each square-bracket placeholder in the template is replaced
                                    // by string.Replace, which changes every occurrence of it.
                                    string body = HTMLTemplate.GetHTMLFile(HTMLFileType.VisitorCheckInNotification, this.Context);
                                    body = body.Replace("[queue_name]", lstQueue.SelectedItem.Text);
                                    body = body.Replace("[company_name]", companyName);
                                    body = body.Replace("[customer_name]", string.Format("{0} {1}", cds.FirstName, cds.LastName));
                                    body = body.Replace("[checkin_time]", srds.TimeIn.ToShortTimeString());
                                    body = body.Replace("[reason_for_visit]", serviceDescription);
                                    body = body.Replace("[requested_employee]", requestedUser.SelectedItem.Text);
                                    string comments = (!string.IsNullOrEmpty(notes.Text)) ? notes.Text : "none";
                                    body = body.Replace("[comments]", comments);
                                    body = body.Replace("[custom_fields]", sb.ToString());
                                    ArrayList recipientsSMS = new ArrayList();
                                    ArrayList recipientsEmail = new ArrayList();
                                    string mobile = umd.MobileNumber;
                                    string mobileProvider = umd.MobileCarrier;
                                    string email = umd.Email;
                                    // Dashes, brackets, spaces and dots are stripped and the
                                    // carrier value is appended after '@' to form an email-to-SMS
                                    // address. '(555) 555-0100' becomes the digits 5555550100,
                                    // followed by '@' and the carrier value.
                                    if (!string.IsNullOrEmpty(mobile))
                                    {
                                        string cell = mobile.Replace("-", "");
                                        cell = cell.Replace("(", "");
                                        cell = cell.Replace(")", "");
                                        cell = cell.Replace(" ", "");
                                        cell = cell.Replace(".", "");
                                        recipientsSMS.Add(string.Format("{0}@{1}", cell, mobileProvider));
                                    }

                                    if (!string.IsNullOrEmpty(email)) recipientsEmail.Add(email);

                                    // Sends only when SendSMSToUsers is on and a number exists. An
                                    // error while setting up or starting the send is logged, and
                                    // the check-in still completes.
                                    if (recipientsSMS.Count > 0 && systemData.SendSMSToUsers)
                                    {
                                        try
                                        {
                                            AsyncMailManager msm = new AsyncMailManager();
                                            msm.Recipients = recipientsSMS;
                                            msm.DBConnector = this.dbConnector;
                                            msm.Subject = "";
                                            msm.Body = string.Format("Visitor {0} {1} has signed into {2}", cds.FirstName, cds.LastName, lstQueue.SelectedItem.Text);
                                            msm.FriendlyName = "LobbyCentral";
                                            msm.SendAsHTML = false;
                                            // The mail is sent on a new thread so the response
                                            // does not wait for delivery. The thread and
                                            // HttpContext.Current are handed to the manager
                                            // because a newly started thread has no HttpContext of
                                            // its own.
                                            Thread eThread = new Thread(msm.SendMail);
                                            msm.ProcessingThread = eThread;
                                            msm.CurrentContext = HttpContext.Current;
                                            eThread.Start();
                                        }
                                        catch (Exception ex)
                                        {
                                            log.ErrorFormat("SMS Error {0}", ex);
                                        }
                                    }


                                    if (recipientsEmail.Count > 0 && systemData.SendQueueUpdateEmail)
                                    {
                                        try
                                        {
                                            AsyncMailManager amm = new AsyncMailManager();
                                            amm.Recipients = recipientsEmail;
                                            amm.DBConnector = this.dbConnector;
                                            string subject = string.Format("Visitor {0} {1} has signed-in", cds.FirstName, cds.LastName);
                                            LookupTable lut = new LookupTable();
                                            lut.PrimaryConnect = this.dbConnector.GetConnectionString();
                                            // A custom subject can come from the 'visitor' entry
                                            // of the EmailNotifyType lookup table. When that entry
                                            // exists and has ExtDesc, its text with
                                            // [customer_name], [queue_name] and [service] filled
                                            // in replaces the default subject.
                                            LookupTableModel cem = lut.GetItem(LUTTableID.EmailNotifyType, "visitor");
                                            if (cem.LutItemID > 0 && !string.IsNullOrEmpty(cem.ExtDesc))
                                            {
                                                subject = cem.ExtDesc;
                                                subject = subject.Replace("[customer_name]", string.Format("{0} {1}", cds.FirstName, cds.LastName));
                                                subject = subject.Replace("[queue_name]", lstQueue.SelectedItem.Text);
                                                subject = subject.Replace("[service]", serviceDescription);
                                            }

                                            amm.Recipients = recipientsEmail;
                                            amm.Subject = subject;
                                            amm.Body = body.ToString();
                                            amm.FriendlyName = "LobbyCentral";
                                            amm.SendAsHTML = true;
                                            amm.CurrentContext = HttpContext.Current;
                                            Thread mThread = new Thread(amm.SendMail);
                                            amm.ProcessingThread = mThread;
                                            mThread.Start();
                                        }
                                        catch (Exception ex)
                                        {
                                            log.ErrorFormat("Email Error {0}", ex);
                                        }
                                    }
                                }
                            }
                            // Publishes to the location channel after every successful check-in,
                            // whether or not any notification was sent.
                            SendAlert(srds.QueueID);

                            string statusMessage = "";
                            // With CloseAfterCheckIn the visit is signed out at once and stored as
                            // Completed; SignOutVisitor shows its own message, so statusMessage
                            // stays empty.
                            if (this.systemData.CloseAfterCheckIn)
                            {
                                SignOutVisitor(requestID, "");
                            }
                            else
                            {
                                statusMessage = "Visitor sign-in completed";
                            }


                            UnblockUI();
                            ShowActionMessage(statusMessage);
                            // ResetForm drops the custom-field rows; Page_Load builds them again
                            // on the next request.
                            ResetForm();
                            LoadRequests();

                        }
                        else
                        {
                            UnblockUI();
                            ShowDialogBox("Error", "Unabled to create the request.  The system failed to save the request.");
                        }

                    }
                    else
                    {
                        UnblockUI();
                        ShowDialogBox("Error", "Unable to create the request.  The customer ID is missing or invalid.");
                    }
                }
                else
                {
                    UnblockUI();
                    ShowDialogBox("Invalid Scheduled Time", "You cannot schedule an appointment with a past date or time.  Please correct the information and submit your request again.");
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
        /// Same reset as cmdCancelSearch_Click, for the cancel link on the details step of the
        /// dialog.
        /// </summary>
        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            try
            {
                ResetForm();
                this.ViewState["customerDS"] = null;
                CloseModal("visitor");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Makes the first three cells of each result row clickable. A click posts back to the grid
        /// with 'selectVisitor$' plus the row index; the GridView splits that at '$' into
        /// CommandName and CommandArgument for lstCustomers_RowCommand. The fifth row on a page
        /// posts 'selectVisitor$4'.
        /// </summary>
        protected void lstCustomers_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                e.Row.Cells[0].ToolTip = "Click to select";
                e.Row.Cells[1].ToolTip = "Click to select";
                e.Row.Cells[2].ToolTip = "Click to select";
                e.Row.Cells[0].Attributes["onclick"] = string.Format("javascript:__doPostBack('{1}','selectVisitor${0}')", e.Row.RowIndex, this.lstCustomers.UniqueID);
                e.Row.Cells[1].Attributes["onclick"] = string.Format("javascript:__doPostBack('{1}','selectVisitor${0}')", e.Row.RowIndex, this.lstCustomers.UniqueID);
                e.Row.Cells[2].Attributes["onclick"] = string.Format("javascript:__doPostBack('{1}','selectVisitor${0}')", e.Row.RowIndex, this.lstCustomers.UniqueID);
            }
        }
        #endregion
        #region helpers

        /// <summary>
        /// Builds one table row per enabled custom field: a label cell, then either an input with
        /// its validators or a read-only label. loadData fills the controls from the stored values
        /// of requestID, and isReadOnly switches between inputs and labels. In this file the only
        /// caller is Page_Load, with both flags false and requestID 0.
        /// </summary>
        private void LoadCustomRequestFields(bool loadData, bool isReadOnly, Table table, int requestID)
        {
            try
            {
                // Skips a table already built in this request, so no duplicate control IDs are
                // added.
                if (!customFieldsLoaded.Contains(table.ID))
                {
                    RCustomField rcf = new RCustomField();
                    rcf.PrimaryConnect = this.dbConnector.GetConnectionString();
                    DataView dv = rcf.GetFields().Tables[0].DefaultView;
                    dv.Sort = "fieldName";
                    if (!isReadOnly)
                    {
                        // Editable forms show VisitorScreen and Both fields; cmdSubmit_Click
                        // iterates with this same filter to find the controls again.
                        dv.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1})", (int)CustomFieldScreenType.VisitorScreen, (int)CustomFieldScreenType.Both);
                    }
                    else
                    {
                        dv.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1} OR screenID-{2})", (int)CustomFieldScreenType.VisitorScreen, (int)CustomFieldScreenType.Both, (int)CustomFieldScreenType.VisitorViewPanel);
                    }

                    bool hasFields = false;

                    DataView fieldValuesView = null;
                    if (loadData)
                    {
                        fieldValuesView = rcf.GetFieldValues(requestID).Tables[0].DefaultView;
                    }

                    // build the table
                    foreach (DataRowView drv in dv)
                    {
                        TableRow fieldRow = new TableRow();
                        TableCell fieldLabel = new TableCell();

                        if (isReadOnly)
                        {
                            fieldLabel.Width = new Unit(180, UnitType.Pixel);
                        }
                        else
                        {
                            fieldLabel.Width = new Unit(180, UnitType.Pixel);
                        }

                        fieldLabel.Text = "<span class=\"greyLabel\">" + drv["fieldName"].ToString() + ":</span> ";
                        // The red asterisk appears only on editable forms, which are also the only
                        // place a RequiredFieldValidator is created.
                        if (Convert.ToBoolean(drv["isRequired"]) && !isReadOnly)
                        {
                            fieldLabel.Text += "<span style=\"color:red;\">*</span>";
                        }

                        fieldRow.Cells.Add(fieldLabel);
                        fieldLabel = new TableCell();
                        System.Web.UI.Control c = null;
                        RegularExpressionValidator reVal = null;
                        Label rlabel = null;
                        RequiredFieldValidator reqVal = null;

                        CustomFieldType fieldType = (CustomFieldType)System.Enum.Parse(typeof(CustomFieldType), drv["fieldType"].ToString());
                        // fieldValues is either JSON for CustomFieldValue or a plain string. In
                        // both cases cfv.FieldValues ends up holding the pipe-separated option
                        // list that drop-downs use.
                        string fieldValues = drv["fieldValues"].ToString();
                        CustomFieldValue cfv = null;
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        if (GalsaRel.LobbyCentral.AppServer.Remoting.RBase.IsJSON(fieldValues))
                        {
                            cfv = serializer.Deserialize<CustomFieldValue>(fieldValues);
                        }
                        else
                        {
                            cfv = new CustomFieldValue();
                            cfv.FieldValues = fieldValues;
                        }

                        if (!isReadOnly)
                        {
                            switch (fieldType)
                            {
                                case CustomFieldType.FreeText:
                                case CustomFieldType.Email:
                                case CustomFieldType.Website:
                                case CustomFieldType.Phone:
                                    TextBox tb = new TextBox();
                                    // 'cf' plus fieldID is the key cmdSubmit_Click passes to
                                    // FindControl, and the validators point at it through
                                    // ControlToValidate.
                                    tb.ID = "cf" + drv["fieldID"].ToString();
                                    tb.Width = new Unit(200, UnitType.Pixel);
                                    tb.TextMode = TextBoxMode.SingleLine;
                                    switch (fieldType)
                                    {
                                        case CustomFieldType.Email:
                                            // The HTML input type lets browsers offer a suitable
                                            // keyboard. The regex validator checks the value
                                            // within the 'valRequest' group shared by all inputs
                                            // here.
                                            tb.Attributes.Add("type", "email");
                                            reVal = new RegularExpressionValidator();
                                            reVal.CssClass = "val";
                                            reVal.ValidationExpression = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
                                            reVal.ErrorMessage = "Invalid";
                                            reVal.ValidationGroup = "valRequest";
                                            reVal.ControlToValidate = tb.ID;
                                            reVal.Display = ValidatorDisplay.Dynamic;
                                            break;
                                        case CustomFieldType.Website:
                                            tb.Attributes.Add("type", "url");
                                            reVal = new RegularExpressionValidator();
                                            reVal.CssClass = "val";
                                            reVal.ValidationExpression = @"(http(s)?://)?([\w-]+\.)+[\w-]+(/[\w- ;,./?%&=]*)?";
                                            reVal.ControlToValidate = tb.ID;
                                            reVal.ErrorMessage = "Invalid";
                                            reVal.ValidationGroup = "valRequest";
                                            reVal.Display = ValidatorDisplay.Dynamic;
                                            break;
                                        case CustomFieldType.Phone:
                                            reVal = new RegularExpressionValidator();
                                            reVal.CssClass = "val";
                                            // The whole value must match: '(555) 555-0100',
                                            // '(555)555-0100', '555-555-0100' and '555-0100' pass,
                                            // while ten bare digits fail.
                                            reVal.ValidationExpression = @"((\(\d{3}\) ?)|(\d{3}-))?\d{3}-\d{4}";
                                            reVal.ControlToValidate = tb.ID;
                                            reVal.ErrorMessage = "Invalid";
                                            reVal.ValidationGroup = "valRequest";
                                            reVal.Display = ValidatorDisplay.Dynamic;
                                            break;
                                    }
                                    c = tb;
                                    break;
                                case CustomFieldType.DropDown:
                                    DropDownList ddl = new DropDownList();
                                    ddl.ID = "cf" + drv["fieldID"].ToString();
                                    // Options come from a pipe-separated list: 'Red|Blue' gives a
                                    // blank item followed by 'Red' and 'Blue'. The blank item's
                                    // value is '', which a RequiredFieldValidator with its default
                                    // InitialValue treats as empty.
                                    string[] list = cfv.FieldValues.Split(new Char[] { '|' });
                                    ddl.Items.Add(new ListItem("", ""));
                                    foreach (string item in list)
                                    {
                                        ddl.Items.Add(new ListItem(item));
                                    }
                                    ddl.SelectedIndex = 0;
                                    c = ddl;
                                    break;
                            }


                            // Required fields get a validator in the 'valRequest' group. Its ID is
                            // built from the field ID, so it is unique per row.
                            if (Convert.ToBoolean(drv["isRequired"]))
                            {
                                reqVal = new RequiredFieldValidator();
                                reqVal.ID = "require" + drv["fieldID"].ToString();
                                reqVal.ControlToValidate = c.ID;
                                reqVal.Display = ValidatorDisplay.Dynamic;
                                reqVal.ErrorMessage = "&nbsp;Required";
                                reqVal.ForeColor = Color.Red;
                                reqVal.ValidationGroup = "valRequest";
                            }
                        }
                        else
                        {
                            rlabel = new Label();
                            rlabel.ID = "cfLabel" + drv["fieldID"].ToString();

                        }

                        // Each field's value is found by setting a new filter on the preloaded
                        // value view; only the first match is used. When a drop-down no longer
                        // offers the stored value, no item is marked selected and the list shows
                        // its first item.
                        if (loadData)
                        {
                            int fieldID = Convert.ToInt32(drv["fieldID"]);
                            fieldValuesView.RowFilter = "fieldID=" + fieldID.ToString();
                            if (fieldValuesView.Count > 0)
                            {
                                string val = fieldValuesView[0]["fieldValue"].ToString();
                                if (!isReadOnly)
                                {
                                    switch (fieldType)
                                    {
                                        case CustomFieldType.FreeText:
                                        case CustomFieldType.Email:
                                        case CustomFieldType.Website:
                                        case CustomFieldType.Phone:
                                            ((TextBox)c).Text = val;
                                            break;
                                        case CustomFieldType.DropDown:
                                            DropDownList ddl = (DropDownList)c;
                                            ddl.ClearSelection();
                                            ListItem lt = ddl.Items.FindByValue(val);
                                            if (lt != null) lt.Selected = true;
                                            break;
                                    }
                                }
                                else
                                {
                                    rlabel.Text = val;
                                }
                            }
                        }

                        // Validators are added next to the input they check; read-only rows get
                        // only the label.
                        if (!isReadOnly)
                        {
                            fieldLabel.Controls.Add(c);
                            if (reqVal != null) fieldLabel.Controls.Add(reqVal);
                            if (reVal != null) fieldLabel.Controls.Add(reVal);
                        }
                        else
                        {
                            fieldLabel.Controls.Add(rlabel);
                        }

                        fieldRow.Cells.Add(fieldLabel);
                        table.Rows.Add(fieldRow);
                        hasFields = true;
                    }

                    // finalize the table
                    if (hasFields)
                    {
                        table.Visible = true;
                    }
                    else
                    {
                        table.Visible = false;
                    }

                    // Recording the ID turns later calls in this request into no-ops.
                    // UpdatePanelCustomFields is refreshed so a partial postback carries the new
                    // rows.
                    customFieldsLoaded.Add(table.ID);
                    UpdatePanelCustomFields.Update();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Binds lstPending to active visitor requests for the session location, from 30 days
        /// before the local time up to that time, optionally narrowed to the user's queues.
        /// restrictedList is refreshed and ViewState["ral"] cleared before DataBind, because
        /// lstPending_RowDataBound reads the first and appends to the second for each row.
        /// </summary>
        private void LoadRequests()
        {
            try
            {
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = this.dbConnector.GetConnectionString();
                DataView dv = rsr.GetActiveVisitorRequests(sessionUser.LocationID, GetLocalDateTime().Subtract(new System.TimeSpan(30, 0, 0, 0, 0)), GetLocalDateTime());

                FSRestrictedAccess app = new FSRestrictedAccess();
                app.PrimaryConnect = this.dbConnector.GetConnectionString();
                this.restrictedList = app.GetRestrictedList();
                this.ViewState["ral"] = null;

                // With ShowVisitorByQueue, the filter ORs together the user's queue IDs. For
                // queues 4 and 9 the loop builds ' queueID = 4 OR  queueID = 9', which is trimmed
                // before use. When the user belongs to no queue the string stays empty, and an
                // empty RowFilter leaves every row visible.
                if (this.systemData.ShowVisitorByQueue)
                {
                    string condString = "";
                    bool hasLocProf = false;
                    RLMQueue rlmq = new RLMQueue();
                    rlmq.PrimaryConnect = this.dbConnector.GetConnectionString();
                    DataView dv2 = rlmq.GetUserQueues(sessionUser.UserDS.UserID);
                    foreach (DataRowView drv in dv2)
                    {
                        int queueID = Convert.ToInt32(drv["queueID"]);
                        if (hasLocProf)
                        {
                            condString = string.Format("{0} OR ", condString);
                        }

                        condString = string.Format("{0} queueID = {1}", condString, queueID);
                        hasLocProf = true;
                    }

                    dv.RowFilter = condString.Trim();
                }

                // The alert is hidden first; lstPending_RowDataBound shows it again if any row is
                // flagged during the bind below.
                this.flaggedCustomerAlert.Visible = false;
                this.lstPending.DataSource = dv;
                this.lstPending.DataBind();
                this.UpdatePanelRequests.Update();
                this.UpdatePanelAlert.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        private void LoadPreviousRequests()
        {
            try
            {
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = this.dbConnector.GetConnectionString();
                // Completed requests are requested with the current local time as both range
                // arguments, as GetRequests receives them.
                DataView dv = rsr.GetRequests(0, RequestStatusType.Completed, GetLocalDateTime(), GetLocalDateTime()).DefaultView;
                this.lstPreviousVisitors.DataSource = dv;
                this.lstPreviousVisitors.DataBind();
                this.UpdatePanelRequests.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        private void ResetForm()
        {
            try
            {
                selCustomerID.Value = "";
                firstName.Text = "";
                lastName.Text = "";
                companyName.Text = "";
                searchString.Text = "";
                notes.Text = "";
                otherService.Text = "";
                // More than one item means the list begins with '--- select ---', so the dependent
                // lists are cleared and the placeholder reselected. With a single queue,
                // LoadQueues preselected it and loaded its services and employees; those lists are
                // kept for the next visitor.
                if (lstQueue.Items.Count > 1)
                {
                    lstService.Items.Clear();
                    requestedUser.Items.Clear();
                    SetDropDownListSelection("", lstQueue);
                    SetDropDownListSelection("", requestedUser);
                }
                lstCustomers.SelectedIndex = -1;
                CustSearchPanel.Visible = true;
                customerPanel.Visible = false;
                ExistingCustomer.Visible = false;
                PanelCustomerList.Visible = false;
                newCustomerPanel.Visible = false;
                OtherServicePanel.Visible = false;

                InServiceTimeSeen.Text = "";
                InServiceTimeOut.Text = "";
                InServicePanel.Visible = false;
                // Removes the code-created custom-field rows; Page_Load recreates them on the next
                // request.
                tblCustomFields.Rows.Clear();

                // The stored customer is cleared here as well as by the cancel handlers, so every
                // reset path drops it.
                this.ViewState["customerDS"] = null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Searches active customers with the raw search text and binds the requested page, sorted
        /// to match the chosen name order. Text made only of spaces shows the list panel without
        /// querying, so the grid keeps what view state restored.
        /// </summary>
        private void SearchCustomers(int pageIndex)
        {
            try
            {
                PanelCustomerList.Visible = true;
                if (!searchString.Text.Trim().Equals(""))
                {
                    RCustomer rc = new RCustomer();
                    rc.PrimaryConnect = this.dbConnector.GetConnectionString();
                    DataSet ds = rc.FindCustomers(this.searchString.Text, CustomerStatus.Active);
                    DataView dv = ds.Tables[0].DefaultView;
                    if (this.systemData.UseLastNameFirst)
                    {
                        dv.Sort = "lastName, firstName";
                    }
                    else
                    {
                        dv.Sort = "firstName, lastName";
                    }
                    lstCustomers.DataSource = dv;
                    lstCustomers.PageIndex = pageIndex;
                    lstCustomers.DataBind();
                }
                UpdatePanelVisitor.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Writes a new customer with trimmed first and last names and empty or placeholder values
        /// elsewhere, and returns the ID from WriteCustomer. A non-empty company name takes the
        /// company ID from the first row FindCompanies returns, or writes a new company when none
        /// is returned. With an empty name, CompanyID is left unset.
        /// </summary>
        private int CreateCustomer(string firstName, string lastName, string companyName)
        {
            try
            {
                int customerID = 0;
                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = this.dbConnector.GetConnectionString();
                CustomerDS cds = new CustomerDS();
                cds.CustomerID = 0;
                cds.FirstName = firstName.Trim();
                cds.LastName = lastName.Trim();
                // An unknown birth date gets the same fixed early date that this file uses as a
                // 'not set' marker for times.
                cds.DateOfBirth = new DateTime(1900, 1, 1);
                cds.SocialSecurityNumber = "";
                cds.MiddleName = "";
                cds.Email = "";
                cds.Address = "";
                cds.City = "";
                cds.State = "";
                cds.Postal = "";
                cds.Phone = "";
                cds.Country = "";
                cds.Mobile = "";
                cds.MobileProviderID = 0;
                cds.ExtendedData = new ExtendedCustData();
                if (!companyName.Equals(""))
                {
                    int companyID = 0;
                    RCompany rco = new RCompany();
                    rco.PrimaryConnect = this.dbConnector.GetConnectionString();
                    DataView collection = rco.FindCompanies(companyName).DefaultView;
                    if (collection.Count > 0)
                    {
                        companyID = Convert.ToInt32(collection[0]["companyID"]);
                    }
                    else
                    {
                        CompanyDS cmds = new CompanyDS();
                        cmds.CompanyName = companyName;
                        companyID = rco.WriteCompany(cmds);
                    }

                    cds.CompanyID = companyID;
                }

                customerID = rc.WriteCustomer(cds);
                return customerID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Writes a pending visitor request and, once it has an ID, a first ticket and a first
        /// service row. The returned object carries the RequestID from WriteRequest, so callers
        /// test RequestID &gt; 0 for success. On failure, no ticket or service row is written.
        /// </summary>
        private ServiceRequestDS CreateRequest(int queueID, int serviceID, string serviceDesc, string note, int assignedUserID, int customerID, int locationID)
        {
            try
            {
                
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = this.dbConnector.GetConnectionString();
                ServiceRequestDS srds = new ServiceRequestDS();

                DateTime now = GetLocalDateTime();
                // Time in is cut to the minute, so 14:37:52 becomes 14:37:00; DateCreated keeps
                // the seconds. SignOutVisitor cuts the out time the same way.
                DateTime timeIn = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, 0);

                srds.CustomerID = customerID;
                srds.DateCreated = GetLocalDateTime();
                srds.CreatedBy = sessionUser.UserDS.UserID;
                srds.TimeIn = timeIn;
                srds.OriginatingRequestID = 0;
                srds.CounterID = 0;
                srds.TicketNumber = 0;
                srds.AccountID = 0;
                // A locationID of 0 means the request belongs to the session's location.
                srds.LocationID = (locationID == 0) ? sessionUser.LocationDS.LocationID : locationID;
                srds.Status = RequestStatusType.Pending;
                srds.QueueID = queueID;
                srds.Note = note;
                srds.ScheduledDate = new DateTime(1900, 1, 1);
                srds.RequestedUserID = assignedUserID;
                srds.NotifyBySMS = false;
                srds.ReferredBy = 0;
                srds.SpecialNeeds = null;
                int requestID = rsr.WriteRequest(srds, QueueType.Visitor);
                srds.RequestID = requestID;
                if (srds.RequestID > 0)
                {
                    // The ticket starts as seen at TimeIn, with the placeholder out time and
                    // NoAction; SignOutVisitor later loads this last ticket and fills in TimeOut.
                    RequestTicketDS rtds = new RequestTicketDS();
                    rtds.TimeSeen = srds.TimeIn;
                    rtds.TimeOut = new DateTime(1900, 1, 1);
                    rtds.Comments = "";
                    rtds.TicketAction = TicketActionType.NoAction;
                    rtds.RequestID = requestID;
                    rtds.QueueID = srds.QueueID;
                    RRequestTicket rrt = new RRequestTicket();
                    rrt.PrimaryConnect = this.dbConnector.GetConnectionString();
                    int ticketID = rrt.WriteRequestTicket(rtds);
                    // ReqServID 0 and Ordinal 0 describe the request's first service; serviceDesc
                    // is the 'Other' text or empty.
                    ServiceTicketDS stds = new ServiceTicketDS();
                    stds.ReqServID = 0;
                    stds.RequestID = srds.RequestID;
                    stds.Ordinal = 0;
                    stds.TimeStart = srds.TimeIn;
                    stds.TimeEnd = new DateTime(1900, 1, 1, 0, 0, 0);
                    stds.ServiceID = serviceID;
                    stds.ServiceDescOvrd = serviceDesc;
                    rsr.WriteRequestService(stds);
                }

                return srds;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Fills the queue list with active queues of type 0 at the location, sorted by name, each
        /// valued 'queueID|queueType'. With several queues, '--- select ---' goes first. With
        /// exactly one, that queue is preselected and its services and employees are loaded at
        /// once. With none, a single 'No queues have been created' entry with an empty value
        /// appears.
        /// </summary>
        private void LoadQueues(int locationID, DropDownList queueList)
        {
            try
            {
                queueList.Items.Clear();
                RLMQueue rlmq = new RLMQueue();
                rlmq.PrimaryConnect = this.dbConnector.GetConnectionString();
                DataTable dt = null;
                dt = rlmq.GetQueues(locationID, GeneralStatusType.Active);

                DataView dv = dt.DefaultView;
                dv.RowFilter = "queueType= 0";
                dv.Sort = "queueName";

                foreach (DataRowView drv in dv)
                {
                    ListItem item = new ListItem();
                    item.Text = drv["queueName"].ToString();
                    item.Value = drv["queueID"].ToString() + "|" + drv["queueType"].ToString();
                    queueList.Items.Add(item);
                }

                bool showNoQueueMessage = false;
                if (dv.Count > 1)
                {
                    queueList.Items.Insert(0, new ListItem("--- select ---", ""));
                    queueList.SelectedIndex = 0;
                    this.lstService.Items.Clear();
                }
                else if (dv.Count == 1)
                {
                    queueList.SelectedIndex = 0;
                    int qid = Convert.ToInt32(dv[0]["queueID"]);
                    // With only one queue, no SelectedIndexChanged would ever fire, so the
                    // dependent lists are filled here.
                    LoadServices(qid, lstService);
                    LoadEmployees(qid);
                }
                else
                {
                    showNoQueueMessage = true;
                }


                if( showNoQueueMessage )
                {
                    queueList.Items.Add(new ListItem("No queues have been created", ""));
                }


                UpdatePanelVisitor.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Lists queue members with status 1, sorted by first then last name and valued by user ID.
        /// 'Not Applicable' (value 0) is appended, and '--- select ---' (value '') is put first so
        /// the required validator forces an explicit choice. Value 0 later means no requested
        /// employee: nothing is sent, and the view dialog shows 'First Available'.
        /// </summary>
        private void LoadEmployees(int queueID)
        {
            try
            {
                requestedUser.Items.Clear();
                RLMQueue rlmq = new RLMQueue();
                rlmq.PrimaryConnect = this.dbConnector.GetConnectionString();
                DataView dv = rlmq.GetQueueMembers(queueID).DefaultView;
                dv.Sort = "firstName, lastName";
                dv.RowFilter = "status=1";

                foreach (DataRowView drv in dv)
                {
                    ListItem temp = new ListItem(drv["firstName"].ToString() + " " + drv["lastName"].ToString(), drv["userID"].ToString());
                    this.requestedUser.Items.Add(temp);
                }
                this.requestedUser.Items.Add(new ListItem("Not Applicable", "0"));
                requestedUser.Items.Insert(0, new ListItem("--- select ---", ""));
                UpdatePanelVisitor.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Binds the queue's active services by name, puts '--- select ---' first and, unless
        /// HideOtherService is set, 'Other' with value -1 last. Value -1 is what
        /// lstService_SelectedIndexChanged, cmdSubmit_Click and lstPending_RowDataBound treat as a
        /// free-text service.
        /// </summary>
        private void LoadServices(int queueID, DropDownList serviceList)
        {
            try
            {
                RService rs = new RService();
                rs.PrimaryConnect = this.dbConnector.GetConnectionString();
                DataTable dt = rs.GetServicesByQueue(queueID, GeneralStatusType.Active);
                DataView dv = dt.DefaultView;
                dv.Sort = "serviceName";
                serviceList.DataSource = dv;
                serviceList.DataTextField = "serviceName";
                serviceList.DataValueField = "serviceID";
                serviceList.DataBind();
                serviceList.Items.Insert(0, new ListItem("--- select ---", ""));
                if (!systemData.HideOtherService)
                {
                    serviceList.Items.Add(new ListItem("Other", "-1"));
                }

                UpdatePanelVisitor.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// ViewState["requestID"] keeps the chosen request between this postback and
        /// cmdSignout_Click. PrintBadge writes the same key, so the dialog opened last decides
        /// which request the next confirm acts on.
        /// </summary>
        private void ConfirmSignout(int requestID)
        {
            try
            {
                this.ViewState["requestID"] = requestID;
                OpenModal("confirm-signout");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Closes a visit. It fills the last ticket with out time, comments, SignOut action and
        /// requested user, or fills the returned object as a new ticket when none exists. It then
        /// marks the request Completed and stamps every service row with the ticket's seen and out
        /// times. When GetRequest finds no request, an error dialog is shown and nothing is
        /// written.
        /// </summary>
        private void SignOutVisitor(int requestID, string comments)
        {
            try
            {
                DateTime now = GetLocalDateTime();
                // Out time is cut to the minute, matching how CreateRequest stores time in.
                DateTime timeOut = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, 0);
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = this.dbConnector.GetConnectionString();
                ServiceRequestDS srds = rsr.GetRequest(requestID);
                if (srds.RequestID > 0)
                {
                    RRequestTicket rrt = new RRequestTicket();
                    rrt.PrimaryConnect = this.dbConnector.GetConnectionString();
                    RequestTicketDS rtds = rrt.GetLastTicket(requestID);
                    // A TicketID of 0 means no ticket was found, so request, queue and seen time
                    // are set on the returned object as well.
                    if (rtds.TicketID > 0)
                    {
                        // A seen time before the placeholder date counts as never set, so TimeIn
                        // is used and the service rows below get a real start time.
                        if (rtds.TimeSeen < new DateTime(1900, 1, 1))
                        {
                            rtds.TimeSeen = srds.TimeIn;
                        }

                        rtds.TimeOut = timeOut;
                        rtds.Comments = comments;
                        rtds.TicketAction = TicketActionType.SignOut;
                        rtds.UserID = srds.RequestedUserID;
                    }
                    else
                    {
                        rtds.Comments = comments;
                        rtds.RequestID = requestID;
                        rtds.QueueID = srds.QueueID;
                        rtds.TimeSeen = srds.TimeIn;
                        rtds.TimeOut = timeOut;
                        rtds.Comments = comments;
                        rtds.TicketAction = TicketActionType.SignOut;
                        rtds.UserID = srds.RequestedUserID;
                    }

                    rrt.WriteRequestTicket(rtds);
                    srds.Status = RequestStatusType.Completed;
                    rsr.WriteRequest(srds);
                    DataTable dt = rsr.GetRequestServices(requestID);
                    DataView dv = dt.DefaultView;
                    // Each service row keeps its own IDs, description and ordinal but takes its
                    // start and end from the ticket: seen 09:10 and out 09:45 give every service
                    // of the request the span 09:10 to 09:45.
                    foreach (DataRowView drv in dv)
                    {
                        ServiceTicketDS std = new ServiceTicketDS();
                        std.ReqServID = Convert.ToInt32(drv["reqServID"]);
                        std.RequestID = Convert.ToInt32(drv["requestID"]);
                        std.ServiceID = Convert.ToInt32(drv["serviceID"]);
                        std.ServiceDescOvrd = drv["serviceDescOvrd"].ToString();
                        std.Ordinal = Convert.ToInt32(drv["ordinal"]);
                        std.TimeStart = rtds.TimeSeen;
                        std.TimeEnd = rtds.TimeOut;
                        rsr.WriteRequestService(std);
                    }

                    ShowActionMessage("Visitor signed out");
                    // Both grids reload so the visitor leaves the pending list.
                    LoadRequests();
                    LoadPreviousRequests();
                }
                else
                {
                    ShowDialogBox("Error", "Could not sign-out visitor due to a system error.  Please refresh this page and try again.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// The request is read before deletion only to learn its queue for SendAlert; the pending
        /// grid is reloaded afterwards.
        /// </summary>
        private void DeleteVisitor(int requestID)
        {
            try
            {
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = this.dbConnector.GetConnectionString();
                ServiceRequestDS srds = rsr.GetRequest(requestID);
                rsr.DeleteRequest(requestID);
                SendAlert(srds.QueueID);
                LoadRequests();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
            finally
            {
                UnblockUI();
            }
        }

        /// <summary>
        /// Short form used after check-in and deletion; it publishes for the session's location
        /// with empty names and request ID 0.
        /// </summary>
        private void SendAlert(int queueID)
        {
            SendAlert(queueID, false);
        }

        /// <summary>
        /// The flag is not passed on; the call goes to the full overload with the session's
        /// location.
        /// </summary>
        private void SendAlert(int queueID, bool isReturning)
        {
            log.Debug("Sending comet alert");
            SendAlert(queueID, sessionUser.LocationID, "", "", "", 0);
        }

        /// <summary>
        /// Serializes a SenderDS with the given values and IsReturn 0 to JSON, and publishes it on
        /// '/location' plus the location ID, such as '/location7'. Listeners for that location
        /// therefore hear about queue changes from this page.
        /// </summary>
        private void SendAlert(int queueID, int locationID, string customerName, string reportToName, string counter, int requestID)
        {
            log.Debug("Sending comet alert");
            string wsClientPath = string.Format("{0}", Common.GetWSClientPath());
            Publisher publisher = new Publisher(wsClientPath);
            SenderDS ds = new SenderDS();
            ds.QueueID = queueID;
            ds.LocationID = locationID;
            ds.CustomerName = customerName;
            ds.ReportToName = reportToName;
            ds.Counter = counter;
            ds.RequestID = requestID;
            ds.IsReturn = 0;

            string cannel = string.Format("/location{0}", locationID);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string message = serializer.Serialize(ds);
            WebSyncServer.Publish(cannel, message);
        }

        /// <summary>
        /// Signs out the request that ConfirmSignout stored, with the typed comments, then clears
        /// the stored ID and the comment box before closing the dialog. A missing ViewState value
        /// converts to 0.
        /// </summary>
        protected void cmdSignout_Click(object sender, EventArgs e)
        {
            try
            {
                SignOutVisitor(Convert.ToInt32(this.ViewState["requestID"]), comments.Text);
                this.ViewState["requestID"] = null;
                comments.Text = "";
                UpdatePanelSignout.Update();
                CloseModal("confirm-signout");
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
        /// Drops the stored ID and the typed comment so a later confirm starts clean.
        /// </summary>
        protected void cancelSignout_Click(object sender, EventArgs e)
        {
            this.ViewState["requestID"] = null;
            comments.Text = "";
            UpdatePanelSignout.Update();
            CloseModal("confirm-signout");
        }

        /// <summary>
        /// Runs for every data row, including rows rebuilt from view state on postback. It gives
        /// the two image buttons of the first cell, Controls[1] and Controls[3], the row index as
        /// CommandArgument and blocks the UI on click. It also turns off validation, so the visitor
        /// form's required fields cannot stop these commands.
        /// </summary>
        protected void lstPending_RowCreated(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow )
                {
                    ImageButton ib = (ImageButton)e.Row.Cells[0].Controls[1];

                    ib.CommandArgument = e.Row.RowIndex.ToString();
                    ib.Attributes.Add("onclick", "$.blockUI()");
                    ib.CausesValidation = false;

                    ImageButton ib2 = (ImageButton)e.Row.Cells[0].Controls[3];
                    ib2.CommandArgument = e.Row.RowIndex.ToString();
                    ib2.Attributes.Add("onclick", "$.blockUI()");
                    ib2.CausesValidation = false;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Lists the names of the .xml files in ~/visitorCenter/labels/, without their folders. The
        /// chosen name is later passed to the client printBadge function.
        /// </summary>
        private void LoadLabelFiles()
        {
            try
            {
                this.lstFiles.Items.Clear();
                string templatePath = Server.MapPath("~/visitorCenter/labels/");
                string[] files = System.IO.Directory.GetFiles(templatePath, "*.xml");
                foreach (string file in files)
                {
                    this.lstFiles.Items.Add(new ListItem(System.IO.Path.GetFileName(file)));
                }
                this.UpdatePanelBadge.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void cancelprint_Click(object sender, EventArgs e)
        {
            this.RunJQueryScript("closeBadgePrint", "", false);
        }

        /// <summary>
        /// Uses the request ID stored by PrintBadge to gather the company, the requested employee's
        /// name and the time in. It then calls the client printBadge function with company,
        /// attending-to name, short time, label file and visitor name, in that order. Each text
        /// argument is JavaScript-string-encoded and wrapped in single quotes.
        /// </summary>
        protected void cmdPrintBadge_Click(object sender, EventArgs e)
        {
            try
            {
                int requestID = Convert.ToInt32(this.ViewState["requestID"]);
                RServiceRequest rsr = new RServiceRequest();
                rsr.PrimaryConnect = this.dbConnector.GetConnectionString();
                ServiceRequestDS srds = rsr.GetRequest(requestID);

                RCustomer rcust = new RCustomer();
                rcust.PrimaryConnect = this.dbConnector.GetConnectionString();
                CustomerDS cust = rcust.GetCustomer(srds.CustomerID);

                string company = "";
                // 'n/a' remains when no employee was requested; company stays empty when the
                // customer has no company ID.
                string attendingTo = "n/a";

                if (srds.RequestedUserID > 0)
                {
                    RUser ru = new RUser();
                    ru.PrimaryConnect = this.dbConnector.GetConnectionString();
                    UserModel umd = ru.GetUser(srds.RequestedUserID);
                    attendingTo = string.Format("{0} {1}", umd.FirstName, umd.LastName);
                }

                if (cust.CompanyID > 0)
                {
                    RCompany rco = new RCompany();
                    rco.PrimaryConnect = this.dbConnector.GetConnectionString();
                    CompanyDS cds = rco.GetCompany(cust.CompanyID);
                    company = cds.CompanyName;
                }

                this.RunJQueryScript("printBadge", "'" + HttpUtility.JavaScriptStringEncode(company) + "','" + HttpUtility.JavaScriptStringEncode(attendingTo) + "','" + srds.TimeIn.ToShortTimeString() + "', '" + HttpUtility.JavaScriptStringEncode(this.lstFiles.SelectedItem.Text) + "', '" + HttpUtility.JavaScriptStringEncode(string.Format("{0} {1}", cust.FirstName, cust.LastName)) + "'", false);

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

        private void PrintBadge(int requestID)
        {
            try
            {
                // Shares the ViewState key with ConfirmSignout; cmdPrintBadge_Click reads it back.
                this.ViewState["requestID"] = requestID;

                this.RunJQueryScript("showBadgePrint", "", false);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Applies the pending grid's name formatting to column 0 of the completed list.
        /// </summary>
        protected void lstPreviousVisitors_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string firstName = GetGridDataValue(e, "firstName").ToString();
                    string middleName = GetGridDataValue(e, "middleName").ToString();
                    string lastName = GetGridDataValue(e, "lastName").ToString();
                    string fullName = "";
                    if (!systemData.UseLastNameFirst)
                    {
                        if (string.IsNullOrEmpty(middleName))
                        {
                            fullName = string.Format("{0} {1}", firstName, lastName);
                        }
                        else
                        {
                            fullName = string.Format("{0} {1} {2}", firstName, middleName, lastName);
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(middleName))
                        {
                            fullName = string.Format("{0}, {1}", lastName, firstName);
                        }
                        else
                        {
                            fullName = string.Format("{0}, {1} {2}", lastName, firstName, middleName);
                        }
                    }

                    e.Row.Cells[0].Text = Server.HtmlEncode(fullName);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Finds the flagged-row record for the request in ViewState["ral"]. Several hits open the
        /// list of matching restricted entries, and a single hit with a UID opens that entry
        /// directly. The other outcomes show an error asking for a refresh. The list exists only
        /// after lstPending has been bound in an earlier request.
        /// </summary>
        private void ViewFlagRecord(int requestID)
        {
            try
            {

                List<RARecord> rals = (List<RARecord>)this.ViewState["ral"];
                if (rals != null)
                {
                    RARecord r = rals.First(o => (o.RequestID == requestID));
                    if (r != null)
                    {
                        if (r.Hits > 1)
                        {
                            this.LoadRARecords(r.RequestID);
                        }
                        else
                        {
                            if (r.UID > 0)
                            {
                                this.LoadRIRecord(r.UID);
                            }
                            else
                            {
                                ShowDialogBox("Error", "Could not load restricted access records.  Press F5 to refresh the page and then try again.");
                            }
                        }
                    }
                    else
                    {
                        ShowDialogBox("Error", "Could not load restricted access records.  Press F5 to refresh the page and then try again.");
                    }
                }
                else
                {
                    ShowDialogBox("Error", "Could not load restricted access records.  Press F5 to refresh the page and then try again.");
                }

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Fills the detail dialog for one restricted-access entry and opens it. The picture goes
        /// through Session as in LoadRequestForView, and a default image is used when the entry has
        /// none.
        /// </summary>
        private void LoadRIRecord(int uid)
        {
            try
            {
                FSRestrictedAccess app = new FSRestrictedAccess();
                app.PrimaryConnect = this.dbConnector.GetConnectionString();
                RestrictedAccessDS rads = app.GetRestrictedIndividual(uid);
                if (rads != null)
                {
                    this.ralName.Text = Server.HtmlEncode(string.Format("{0} {1}", rads.FirstName, rads.LastName));
                    this.ralInstructions.Text = rads.Instructions;
                    this.ralComments.Text = rads.Comments;
                    if (rads.ImageData != null)
                    {
                        Session["imageData"] = rads.ImageData;
                        this.ralImage.ImageUrl = string.Format("~/handlers/ImageRender.ashx?src=session&cache={0}", System.DateTime.Now.Ticks);
                    }
                    else
                    {
                        this.ralImage.ImageUrl = "~/images/visitor.gif";
                    }
                }

                this.UpdatePanelRAL.Update();
                this.OpenModal("ral-view");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Fetches the full restricted list again and shows entries whose first and last names
        /// equal the flagged visitor's, ignoring case, so 'ann lee' matches 'ANN LEE'. Clicking a
        /// row opens that entry through lstRARecords_RowCommand.
        /// </summary>
        private void LoadRARecords(int requestID)
        {
            try
            {
                List<RARecord> recs = (List<RARecord>)this.ViewState["ral"];
                RARecord rec = recs.Find(o => (o.RequestID == requestID));
                FSRestrictedAccess app = new FSRestrictedAccess();
                app.PrimaryConnect = this.dbConnector.GetConnectionString();
                List<RestrictedAccessDS> collection = app.GetRestrictedList();
                IEnumerable<RestrictedAccessDS> result = collection.Where(o => (o.FirstName.ToUpper().Equals(rec.FirstName.ToUpper()) && o.LastName.ToUpper().Equals(rec.LastName.ToUpper())));

                this.lstRARecords.DataSource = result;
                this.lstRARecords.DataBind();
                this.UpdatePanelRAList.Update();
                this.OpenModal("ral-list-view");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        
        #endregion

        protected void ralClose_Click(object sender, EventArgs e)
        {
            this.CloseModal("ral-view");
        }

        /// <summary>
        /// Paging commands are ignored; any other command opens the entry whose data key, the UID,
        /// belongs to the clicked row.
        /// </summary>
        protected void lstRARecords_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!IsPaging(e))
                {
                    int uid = GetDataKeyValue(this.lstRARecords, e);
                    this.LoadRIRecord(uid);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Shows first and last name together, HTML-encoded, in the first column.
        /// </summary>
        protected void lstRARecords_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (IsGridDataRow(e))
                {
                    string fname = GetGridDataStringValue(e, "FirstName");
                    string lname = GetGridDataStringValue(e, "LastName");
                    e.Row.Cells[0].Text = Server.HtmlEncode(string.Format("{0} {1}", fname, lname));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void closeList_Click(object sender, EventArgs e)
        {
            this.CloseModal("ral-list-view");
        }
    }
}
