/*
 * Runs a page for listing, creating, editing, approving, viewing and cancelling scheduled service
 * appointments. Page_Load fills the lookup lists and two grids: confirmed appointments in a date
 * range and appointments awaiting approval. A modal form then collects customer, queue, service,
 * employee, date and time. ViewState "activeRequest" is set by EditAppointment and cleared for new
 * entries; it decides whether saveAppt_Click inserts or updates, and whether dynamic custom field
 * controls are rebuilt in edit mode on each postback. After saving or cancelling, the code may
 * sync the assignee's Exchange calendar, email them, call an external appointment handler, and
 * publish a WebSync refresh for the location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;

using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using System.Net.Mail;
using System.Net.Cache;
using System.Threading;
using FM.WebSync;
using System.Web.UI.DataVisualization;
using System.Web.UI.DataVisualization.Charting;

namespace ServiceCenter_Web
{
	/// <summary>
	/// Summary description for Appointments.
	/// </summary>
	public class Appointments : PageBase_LoggedIn
	{
        /// <summary>
        /// Table IDs whose custom field controls were already built during the current request.
        /// LoadCustomRequestFields checks this list so each table is filled only once per request,
        /// and EditAppointment removes an ID to force a rebuild with other values. A new page
        /// object handles each request, so this list starts empty every time.
        /// </summary>
        ArrayList customFieldsLoaded = new ArrayList();
        /// <summary>
        /// Set in Page_Load when referral controls are hidden. While it is true, saveAppt_Click
        /// stores 0 as the referrer, and the referral list is neither loaded nor reset.
        /// </summary>
        bool noReferred;
        /// <summary>
        /// True when an Exchange server URL is configured. It gates calendar availability lookups
        /// and calendar create, update and delete on this page. It also decides whether
        /// notification emails carry an ICS attachment instead of a direct calendar entry.
        /// </summary>
        bool hasExchange = false;

        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.Label searchTitle;
        protected System.Web.UI.WebControls.TextBox requestID;
        protected System.Web.UI.WebControls.CompareValidator CompareValidator3;
        protected System.Web.UI.WebControls.DropDownList lstLocations;
        protected System.Web.UI.WebControls.TextBox startDate;
        protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
        protected System.Web.UI.WebControls.TextBox firstNameSearch;
        protected System.Web.UI.WebControls.TextBox endDate;
        protected System.Web.UI.WebControls.CompareValidator CompareValidator2;
        protected System.Web.UI.WebControls.TextBox lastNameSearch;
        protected System.Web.UI.WebControls.Button cmdSubmit;
        protected System.Web.UI.WebControls.Button newAppointment;
        protected System.Web.UI.WebControls.GridView lstPendingAppt;
        protected System.Web.UI.WebControls.GridView lstAppointments;
        protected System.Web.UI.UpdatePanel UpdatePanelAppointment;
        protected System.Web.UI.WebControls.Panel CustSearchPanel;
        protected System.Web.UI.WebControls.Label searchParamLabel;
        protected System.Web.UI.WebControls.TextBox searchString;
        protected System.Web.UI.WebControls.Button cmdSearch;
        protected System.Web.UI.WebControls.LinkButton cmdCancelSearch;
        protected System.Web.UI.WebControls.Panel SelectedCustomerPanel;
        protected System.Web.UI.WebControls.Label lblCustomer;
        protected System.Web.UI.WebControls.LinkButton ChangeCustomer;
        protected System.Web.UI.WebControls.Panel PanelCustomerList;
        protected System.Web.UI.WebControls.GridView lstCustomers;
        protected System.Web.UI.WebControls.Button cmdNewcustomer;
        protected System.Web.UI.WebControls.Panel customerPanel;
        protected System.Web.UI.WebControls.Panel newCustomerPanel;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.TextBox firstName;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator7;
        protected System.Web.UI.WebControls.TextBox middleName;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.TextBox lastName;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator8;
        protected System.Web.UI.WebControls.Label lblAcctNumNew;
        protected System.Web.UI.WebControls.TextBox accountNumber;
        protected System.Web.UI.WebControls.Label lblInternalCustIDNew;
        protected System.Web.UI.WebControls.Label lblReqInternalCust;
        protected System.Web.UI.WebControls.TextBox internalCustomerIDNew;
        protected System.Web.UI.WebControls.RequiredFieldValidator requireInternalCustID;
        protected System.Web.UI.WebControls.Panel RequestEntryPanel;
        protected System.Web.UI.WebControls.Label reqMobilePhoneLabel;
        protected System.Web.UI.WebControls.TextBox contactPhone;
        protected System.Web.UI.WebControls.RequiredFieldValidator requireMobilePhone;
        protected System.Web.UI.WebControls.Label reqEmailLabel;
        protected System.Web.UI.WebControls.TextBox email;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator2;
        protected System.Web.UI.WebControls.RequiredFieldValidator requireEmail;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.DropDownList scheduledLocation;
        protected System.Web.UI.WebControls.Label queueTitle;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.DropDownList lstQueue;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.DropDownList lstService;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
        protected System.Web.UI.WebControls.Panel OtherServicePanel;
        protected System.Web.UI.WebControls.TextBox otherService;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
        /// <summary>
        /// Item values are user IDs as text. "0" is "First Available" and an empty value is a
        /// placeholder; several handlers test for these two values before choosing how to build the
        /// time list.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList requestedUser;
        protected System.Web.UI.WebControls.CheckBox showAllApptUsers;
        protected System.Web.UI.WebControls.Label Label8;
        protected System.Web.UI.WebControls.TextBox dateScheduled;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator10;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected System.Web.UI.WebControls.Label Label7;
        /// <summary>
        /// Items are created from text only, so each value equals its text in the "hh:mm tt" format
        /// produced by the slot builders. saveAppt_Click parses the selected value as a time, and
        /// EditAppointment selects a stored time by formatting it the same way.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList timeScheduledDD;
        protected System.Web.UI.WebControls.RequiredFieldValidator requireTime;
        protected System.Web.UI.WebControls.TextBox notes;
        protected System.Web.UI.UpdatePanel UpdatePanelCustomFields;
        /// <summary>
        /// Holds dynamically created custom field controls whose IDs are "cf" plus the field ID.
        /// They must be recreated on every postback before saveAppt_Click reads them with
        /// FindControl, or their posted values are lost.
        /// </summary>
        protected System.Web.UI.WebControls.Table tblCustomFields;
        protected System.Web.UI.WebControls.Label lblReferral;
        protected System.Web.UI.WebControls.DropDownList referredBy;
        protected System.Web.UI.WebControls.LinkButton referredByMe;
        protected System.Web.UI.WebControls.Label lblSpecialNeeds;
        protected System.Web.UI.WebControls.CheckBoxList lstSpecialNeeds;
        protected System.Web.UI.WebControls.CheckBox sendSMS;
        protected System.Web.UI.WebControls.Panel smsPanel;
        protected System.Web.UI.WebControls.TextBox mobileNumber;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator17;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Button saveAppt;
        protected System.Web.UI.WebControls.LinkButton lnkDeleteTicket;
        protected System.Web.UI.WebControls.LinkButton cmdCancel;
        protected System.Web.UI.UpdatePanel UpdatePanelViewRequest;
        protected System.Web.UI.WebControls.Label mod_view_requestID;
        protected System.Web.UI.WebControls.Label mod_view_timeIn;
        protected System.Web.UI.WebControls.Label mod_view_confcode;
        protected System.Web.UI.WebControls.Label mod_view_name;
        protected System.Web.UI.WebControls.Label mod_view_accountID_label;
        protected System.Web.UI.WebControls.Label mod_view_accountID;
        protected System.Web.UI.WebControls.Label mod_view_email;
        protected System.Web.UI.WebControls.Label mod_view_phone;
        protected System.Web.UI.WebControls.Label mod_view_service;
        protected System.Web.UI.WebControls.Label mod_view_requested;
        protected System.Web.UI.WebControls.Label mod_view_comments;
        protected System.Web.UI.WebControls.Label mod_view_source;
        protected System.Web.UI.WebControls.Table mod_view_custom_fields;
        protected System.Web.UI.WebControls.Button close_mod_view;

		#region Web Form Designer generated code
		/// <summary>
		/// Runs on every request. The Exchange and referral flags are recomputed each time because
		/// they live in plain fields. A first load fills the lookups, sets the date filter, binds
		/// both grids and may open the form from the query string action. A postback only rebuilds
		/// the custom field table, so values typed into its dynamic controls are restored.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            try
            {
                if (!string.IsNullOrEmpty(systemData.ExchangeServerURL))
                {
                    hasExchange = true;
                }
                // When referrals are hidden, the three controls stay invisible on every request,
                // and noReferred stops saveAppt_Click and ResetRequestForm from touching the
                // referral list.
                if (systemData.HideReferrer)
                {
                    lblReferral.Visible = false;
                    referredBy.Visible = false;
                    referredByMe.Visible = false;
                    noReferred = true;
                }
                if (!IsPostBack)
                {
                    // Locations must be bound before the session user's location can be selected
                    // in scheduledLocation. LoadQueues then fills the queue list for that same
                    // location, and may load services and employees when there is only one queue.
                    LoadSpecialNeeds();
                    LoadLocations();
                    SetDropDownListSelection(sessionUser.LocationID.ToString(), scheduledLocation);
                    LoadQueues(sessionUser.LocationID);
                    if (!systemData.HideReferrer)
                    {
                        LoadReferralEmployees(sessionUser.LocationID);
                    }

                    string action = GetQueryStringValue("action");
                    // The "month" action covers the whole current local month, with DaysInMonth
                    // supplying the last day. Month 4 of year yyyy gives 4/1/yyyy to 4/30/yyyy,
                    // and February ends on 28 or 29. Any other action uses today's date on the
                    // server clock for both ends.
                    if (action.Equals("month"))
                    {
                        DateTime d = GetLocalDateTime();
                        startDate.Text = string.Format("{0}/1/{1}",d.Month, d.Year);
                        endDate.Text = string.Format("{0}/{1}/{2}", d.Month, DateTime.DaysInMonth(d.Year, d.Month), d.Year);
                    }
                    else
                    {
                        startDate.Text = DateTime.Now.ToShortDateString();
                        endDate.Text = DateTime.Now.ToShortDateString();
                    }
                    // The first call fills the confirmed grid for the date range. The second fills
                    // the pending-approval grid, which ignores the dates.
                    GetAppointments(true, 0);
                    GetAppointments(false, 0);

                    // hide custom fields if required
                    if (systemData.HideAccountNumberField)
                    {
                        lblAcctNumNew.Visible = false;
                        accountNumber.Visible = false;
                    }
                    if (systemData.HideInternalCustomerNumberField)
                    {
                        lblInternalCustIDNew.Visible = false;
                        internalCustomerIDNew.Visible = false;
                        lblReqInternalCust.Visible = false;
                        requireInternalCustID.Visible = false;
                    }

                    // update labels with dynamic names
                    lblInternalCustIDNew.Text = string.Format("{0} Number:", systemData.PersonDescriptor);
                    // Labels take the configured person descriptor, so a descriptor of "Member"
                    // yields "Member Number:" and a "New Member" button.
                    searchParamLabel.Text = string.Format("Name, Phone, Account Number, or {0} Number:", systemData.PersonDescriptor);
                    cmdNewcustomer.Text = string.Format("New {0}", systemData.PersonDescriptor);
                    mod_view_accountID_label.Text = string.Format("Account Number:");

                    // "new" opens an empty form. "edit" loads the request named by the "id" query
                    // value; a non-numeric id makes Convert.ToInt32 throw, and the catch below
                    // passes that to ThrowException.
                    switch (action)
                    {
                        case "new":
                            NewAppointment();
                            break;
                        case "edit":
                            int requestID = Convert.ToInt32(GetQueryStringValue("id"));
                            EditAppointment(requestID);
                            break;
                    }

                    // create some default values
                    lstService.Items.Add(new ListItem("---", ""));
                    // These placeholders are appended after any items that LoadQueues or the edit
                    // action already put in the lists.
                    requestedUser.Items.Add(new ListItem("---", ""));
                    timeScheduledDD.Items.Add(new ListItem("---", ""));
                }
                else
                {
                    // On postback the form mode is read back from ViewState. An ActiveRequest
                    // means an edit, so the table is rebuilt with that request's values and
                    // post-request fields. The newAppt flag means a new appointment, rebuilt with
                    // no stored values. With neither set, no custom field controls exist on this
                    // request.
                    ActiveRequest activeReq = this.ViewState["activeRequest"] as ActiveRequest;
                    object newAppt = this.ViewState["newAppt"];
                    if (activeReq != null)
                    {
                        LoadCustomRequestFields(true, false, tblCustomFields, activeReq.RequestDS.RequestID, true);
                    }
                    else if (newAppt != null)
                    {
                        LoadCustomRequestFields(true, false, tblCustomFields, 0, false);
                    }
                }
			}
			catch(Exception ex)
			{
				ThrowException(ex);
			}
		}
		#endregion

        #region View Request
        /// <summary>
        /// Fills the read-only "mod_view" panel for one request and returns true when it was found;
        /// the caller opens the modal only on true. A RequestID of 0 from GetRequest means the
        /// request no longer exists; a dialog is then shown and false returned.
        /// </summary>
        private bool LoadRequestForView(int requestID, bool isAppt)
        {
            try
            {
                RServiceRequest srv = new RServiceRequest();
                srv.PrimaryConnect = dbConnector.GetConnectionString();
                ServiceRequestDS reqDS = srv.GetRequest(requestID);
                if (reqDS.RequestID > 0)
                {
                    RCustomer rc = new RCustomer();
                    rc.PrimaryConnect = dbConnector.GetConnectionString();
                    CustomerDS custDS = rc.GetCustomer(reqDS.CustomerID);

                    mod_view_requestID.Text = reqDS.RequestID.ToString();
                    // Name and notes are HTML-encoded because the labels render raw HTML. Email
                    // and phone fall back to "Not available" when empty.
                    mod_view_name.Text = Server.HtmlEncode(reqDS.CustomerName);
                    mod_view_email.Text = !string.IsNullOrEmpty(custDS.Email) ? custDS.Email : "Not available";
                    mod_view_phone.Text = !string.IsNullOrEmpty(custDS.Phone) ? custDS.Phone : "Not available";
                    // The confirmation code is built the same way as in the appointment grid, from
                    // the last name, first initial and request ID.
                    mod_view_confcode.Text = GenerateConfirmationID(reqDS.RequestID, custDS.FirstName, custDS.LastName);
                    mod_view_timeIn.Text = reqDS.ScheduledDate.ToString("MM/dd/yyyy hh:mm  tt");
                    // Requests whose CreatedBy is -102 get a fixed source label. Any other creator
                    // is shown by the user name looked up from that ID.
                    if (reqDS.CreatedBy == -102)
                    {
                        
                        mod_view_source.Text = "LobbyCentral Appointments";
                    }
                    else
                    {
                        RUser r = new RUser();
                        r.PrimaryConnect = dbConnector.GetConnectionString();
                        string userName = r.GetUserName(reqDS.CreatedBy);
                        mod_view_source.Text = string.Format("Created by {0}", userName);
                    }

                    // The service description is hidden unless the viewer meets any one of these:
                    // holds the EditStatusReason permission, is the user the request is assigned
                    // to, or is an Administrator, SuperAdministrator or Manager.
                    if (!sessionUser.UserPermissionTable.Contains((int)GalsaRel.LobbyCentral.UserPermissionType.EditStatusReason) &&
                        reqDS.RequestedUserID != sessionUser.UserDS.UserID &&
                        sessionUser.UserDS.UserLevel != UserLevelType.Administrator &&
                        sessionUser.UserDS.UserLevel != UserLevelType.SuperAdministrator &&
                        sessionUser.UserDS.UserLevel != UserLevelType.Manager)
                    {
                        mod_view_service.Text = "Hidden by Adminstrator";
                    }
                    else
                    {
                        mod_view_service.Text = reqDS.ServiceDescription;
                    }

                    string requested = "";
                    // A requested user ID of 0 or less means no specific employee was asked for,
                    // so "First Available" is shown.
                    if (reqDS.RequestedUserID > 0)
                    {
                        requested = reqDS.RequestedUserName;
                    }
                    else
                    {
                        requested = "First Available";
                    }
                    mod_view_requested.Text = requested;

                    mod_view_comments.Text = string.IsNullOrEmpty(reqDS.Note) ? "none" : Server.HtmlEncode(reqDS.Note);

                    RAccount a = new RAccount();
                    a.PrimaryConnect = dbConnector.GetConnectionString();
                    // Every linked account number is listed in sorted order, each followed by a
                    // line break, because the label renders its text as HTML. With no accounts the
                    // label reads "None".
                    DataView dv = a.GetCustomerAccounts(reqDS.CustomerID).Tables[0].DefaultView;
                    dv.Sort = "accountNumber";
                    if (dv.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (DataRowView row in dv)
                        {
                            sb.Append(row["accountNumber"].ToString());
                            sb.Append("<br/>");
                        }
                        mod_view_accountID.Text = sb.ToString();
                    }
                    else
                    {
                        mod_view_accountID.Text = "None";
                    }

                    RCustomField rCF = new RCustomField();
                    rCF.PrimaryConnect = dbConnector.GetConnectionString();
                    DataView availFields = rCF.GetFields().Tables[0].DefaultView;
                    availFields.Sort = "fieldName";
                    // Only enabled fields for the request, request-and-report and post-request
                    // screens are shown. This is the same set used when an existing request is
                    // edited.
                    availFields.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1} OR screenID={2})", (int)CustomFieldScreenType.Request, (int)CustomFieldScreenType.RequestAndReport, (int)CustomFieldScreenType.PostRequest);

                    // All field values for this request are fetched once. The loop narrows this
                    // view to one field ID at a time with RowFilter, so only the first matching
                    // value is shown; an empty or absent value becomes "n/a".
                    DataView fieldValues = rCF.GetFieldValues(requestID).Tables[0].DefaultView;
                    foreach (DataRowView row in availFields)
                    {
                        TableRow tr = new TableRow();
                        TableCell tc = new TableCell();
                        tc.Text = string.Format("<span class=\"greyLabel pad-right\">{0}:</span>", row["fieldName"]);
                        tr.Cells.Add(tc);

                        tc = new TableCell();
                        Label rowLabel = new Label();
                        rowLabel.ID = "cfLabel" + row["fieldID"].ToString();
                        int tempFieldID = Convert.ToInt32(row["fieldID"]);
                        fieldValues.RowFilter = "fieldID=" + tempFieldID.ToString();
                        if (fieldValues.Count > 0)
                        {
                            string setFieldValue = fieldValues[0]["fieldValue"].ToString();
                            if (string.IsNullOrEmpty(setFieldValue))
                            {
                                setFieldValue = "n/a";
                            }
                            rowLabel.Text = Server.HtmlEncode(setFieldValue);
                        }
                        else
                        {
                            rowLabel.Text = "n/a";
                        }
                        tc.Controls.Add(rowLabel);
                        tr.Cells.Add(tc);
                        mod_view_custom_fields.Rows.Add(tr);

                    }
                    // Update pushes the filled panel back during a partial postback. UnblockUI is
                    // called here and again in the finally block, so the UI is released on every
                    // path, including exceptions.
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
            catch (Exception ex)
            {
                // Errors are rethrown as a plain Exception whose message holds the class name,
                // method name, message and stack trace, so callers lose the original exception
                // type.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
            finally
            {
                UnblockUI();
            }
        }

        /// <summary>
        /// Pager clicks are skipped because their CommandArgument is a page name, not a row index.
        /// For other commands the row index selects the request ID from DataKeys. "cmdUpdate" opens
        /// the edit form, and "cmdView" opens the read-only modal only when the request still
        /// exists.
        /// </summary>
        protected void lstAppointments_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    int index = Convert.ToInt32(e.CommandArgument);

                    int requestID = Convert.ToInt32(((GridView)sender).DataKeys[index].Value);
                    switch (e.CommandName)
                    {
                        case "cmdUpdate":
                            EditAppointment(requestID);
                            break;
                        case "cmdView":
                            if (LoadRequestForView(requestID, false))
                            {
                                OpenModal("mod_view");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        #endregion

        #region Grid Functions
        /// <summary>
        /// Paging needs a fresh query because the grid keeps no data source between postbacks. The
        /// current date, location and name filters are applied again for the new page.
        /// </summary>
        protected void lstAppointments_PageIndexChanging(object sender, GridViewPageEventArgs e)
		{
			try
			{
                GetAppointments(true, e.NewPageIndex);
			}
			catch(Exception ex)
			{
				ThrowException(ex);
			}
		}

        /// <summary>
        /// Column 0 gets the confirmation code and column 7 a status word. Only
        /// RequestStatusType.New shows "Confirmed"; every other status shows "Pending Approval".
        /// The status value must parse as a RequestStatusType name or number, or Enum.Parse throws.
        /// </summary>
        protected void lstAppointments_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    e.Row.Cells[0].Text = GenerateConfirmationID(GetGridDataIntValue(e, "requestID"), GetGridDataStringValue(e, "firstName"), GetGridDataStringValue(e, "lastName"));
                    RequestStatusType status = (RequestStatusType)Enum.Parse(typeof(RequestStatusType), GetGridDataValue(e, "status").ToString());
                    if (status == RequestStatusType.New)
                    {
                        e.Row.Cells[7].Text = "Confirmed";
                    }
                    else
                    {
                        e.Row.Cells[7].Text = "Pending Approval";
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Queries and binds one of the two grids. Confirmed appointments (status New) are limited
        /// to the entered date range. Appointments awaiting approval are queried with the
        /// 1900-01-01 sentinel for both dates. The selected location is passed as is, including 0
        /// for "All". Name filters are applied to the returned view in memory.
        /// </summary>
        private void GetAppointments(bool confirmedAppt, int pageIndex)
        {
            try
            {
                try
                {
                    RServiceRequest req = new RServiceRequest();
                    req.PrimaryConnect = dbConnector.GetConnectionString();
                    // An empty start date means no lower bound and uses the 1900-01-01 sentinel.
                    // An empty end date becomes five years from now. Text that does not parse as a
                    // date throws.
                    DateTime start = !string.IsNullOrEmpty(startDate.Text) ? Convert.ToDateTime(startDate.Text) : new DateTime(1900, 1, 1);
                    DateTime end = !string.IsNullOrEmpty(endDate.Text) ? Convert.ToDateTime(endDate.Text) : DateTime.Now.AddYears(5);
                    DataView appointments = null;
                    GridView theGrid = null;
                    if (confirmedAppt)
                    {
                        appointments = req.GetAppointments(start, end, Convert.ToInt32(lstLocations.SelectedItem.Value), RequestStatusType.New);
                        theGrid = lstAppointments;
                    }
                    else
                    {
                        appointments = req.GetAppointments(new DateTime(1900, 1, 1, 0, 0, 0), new DateTime(1900, 1, 1, 0, 0, 0), Convert.ToInt32(lstLocations.SelectedItem.Value), RequestStatusType.AwaitingApproval);
                        theGrid = lstPendingAppt;
                    }

                    // Builds an exact-match DataView filter. Single quotes are doubled, so O'Neil
                    // becomes 'O''Neil' inside the expression. With both boxes filled the result
                    // is firstName = 'Ann' AND lastName = 'Lee'. With both empty the filter is an
                    // empty string, which shows every row.
                    string filter = "";
                    bool filterSet = false;
                    if (!firstNameSearch.Text.Equals(""))
                    {
                        filter += "firstName = '" + firstNameSearch.Text.Replace("'", "''") + "'";
                        filterSet = true;
                    }
                    if (!lastNameSearch.Text.Equals(""))
                    {
                        if (filterSet)
                        {
                            filter += " AND ";
                        }
                        filter += string.Format("lastName = '{0}'", lastNameSearch.Text.Replace("'", "''"));
                        filterSet = true;
                    }
                    appointments.RowFilter = filter;
                    theGrid.DataSource = appointments;
                    theGrid.PageIndex = pageIndex;
                    theGrid.DataBind();
                    // The update panel is refreshed explicitly because this method is called
                    // during partial postbacks.
                    UpdatePanelAppointment.Update();
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
                }
            }
            finally
            {
                // The outer finally unblocks the UI even when the inner catch rethrows.
                UnblockUI();
            }
            
        }
        #endregion

        #region Other Events
        /// <summary>
        /// Binds active locations (status 1), sorted by name, into two lists from the same view.
        /// The search filter gets "All" with value 0 at the top. The appointment form gets a
        /// placeholder with an empty value, which scheduledLocation_SelectedIndexChanged uses to
        /// tell it from a real location.
        /// </summary>
        private void LoadLocations()
		{
			try
			{
				RLocation loc = new RLocation();
				loc.PrimaryConnect = dbConnector.GetConnectionString();
				DataTable locationsTable = loc.GetLocations();
				DataView filteredLocations = locationsTable.DefaultView;
				filteredLocations.RowFilter = "status = 1";
				filteredLocations.Sort = "locationName";
				
				// dropdown for filtered user
				lstLocations.DataSource = filteredLocations;
				lstLocations.DataTextField = "locationName";
				lstLocations.DataValueField = "locationID";
				lstLocations.DataBind();
                lstLocations.Items.Insert(0, new ListItem("All", "0"));
                lstLocations.SelectedIndex = 0;

				// dropdown for the appointent
				scheduledLocation.DataSource = filteredLocations;
				scheduledLocation.DataTextField = "locationName";
				scheduledLocation.DataValueField = "locationID";
				scheduledLocation.DataBind();
				scheduledLocation.Items.Insert(0, new ListItem("--- select location ---", ""));
			}
			catch(Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// Reruns both grid queries with the current filters and starts each grid at page 0.
		/// </summary>
		protected void cmdSubmit_Click(object sender, System.EventArgs e)
		{
			try
			{
				GetAppointments(true, 0);
                GetAppointments(false, 0);
			}
			catch(Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// The active request is cleared before the reset, so the next postback does not rebuild
		/// the form in edit mode.
		/// </summary>
		protected void cmdCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
                this.ViewState["activeRequest"] = null;
				ResetRequestForm();
                CloseModal("newRecord");
			}
			catch(Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// Saves the appointment form. It validates date, time and service, resolves or creates the
		/// customer, and writes the request through CreateRequest. It then stores custom field
		/// values, syncs the assignee's Exchange calendar and emails them. Requests with CreatedBy
		/// -102 also notify the external handler. Finally it refreshes the grids and publishes a
		/// location refresh. ViewState's activeRequest chooses between new and edit.
		/// </summary>
		protected void saveAppt_Click(object sender, System.EventArgs e)
		{
			try
			{
                int customerID = 0;
                int accountID = 0;

                bool isEdit = false;
                bool isValid = true;
                
                DateTime scheduledDate = new DateTime(1900,1,1);
                string customerName = "";
                int savedAssignedID = 0;


                string alertText = "Appointment created";

                int queueID = Convert.ToInt32(lstQueue.SelectedItem.Value);
                

                int invalidReason = -1;
                // The date comes from the text box and the time from the dropdown value, merged
                // with seconds set to 0. A date of 5/3/yyyy with "02:30 PM" gives 14:30:00 on that
                // day. Either conversion throws when its text is empty or not a date, and the
                // outer catch reports it.
                DateTime d = Convert.ToDateTime(dateScheduled.Text);      // date
                DateTime t = Convert.ToDateTime(timeScheduledDD.SelectedItem.Value);          // time
                DateTime scheduledDateTime = new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, 0);

                // An appointment strictly before the location-adjusted current time is rejected
                // with reason 0.
                if (scheduledDateTime < GetLocalDateTime())
                {
                    isValid = false;
                    invalidReason = 0;
                }

                // The service check runs after the time check, so when both fail invalidReason
                // ends as 3 and only the missing-service message is shown. The service list is
                // reloaded for the selected queue so the form can be completed.
                if (string.IsNullOrEmpty(lstService.SelectedItem.Value))
                {
                    isValid = false;
                    invalidReason = 3;
                    ShouldLoadServicesForQueue();
                }

                if (isValid)
                {
                    ActiveRequest activeRequest = this.ViewState["activeRequest"] as ActiveRequest;
                    // No active request means a new appointment. A selected row in the customer
                    // grid supplies an existing customer. Otherwise the name fields create a new
                    // customer and, if an account number was typed, a linked account.
                    if (activeRequest == null)
                    {
                        if (lstCustomers.SelectedIndex >= 0)
                        {
                            customerID = Convert.ToInt32(lstCustomers.DataKeys[lstCustomers.SelectedIndex].Value);
                        }
                        else
                        {
                            customerID = 0;
                        }

                        if (customerID == 0)
                        {
                            // New customer
                            customerID = CreateCustomer(firstName.Text, lastName.Text, middleName.Text, accountNumber.Text, internalCustomerIDNew.Text, out accountID);
                            customerName = string.Format("{0} {1}", firstName.Text, lastName.Text);
                        }
                        else
                        {
                            RCustomer rcc = new RCustomer();
                            rcc.PrimaryConnect = dbConnector.GetConnectionString();

                            CustomerDS curCustomer = rcc.GetCustomer(customerID);
                            customerName = string.Format("{0} {1}", curCustomer.FirstName, curCustomer.LastName);

                            // Dashes are stripped before storing, so "555-123-4567" is saved as
                            // "5551234567". The mobile number is replaced only when SMS is ticked.
                            curCustomer.Phone = contactPhone.Text.Replace("-", "");

                            curCustomer.Email = GetTextFieldValue(email);
                            if (sendSMS.Checked)
                            {
                                if (curCustomer != null)
                                {
                                    curCustomer.Mobile = mobileNumber.Text.Replace("-", "");
                                }
                            }
                            rcc.WriteCustomer(curCustomer);

                            // For an existing customer, the account ID is looked up with the raw
                            // search text used as an account number. With empty search text the
                            // account ID stays 0.
                            if (!searchString.Text.Equals(""))
                            {
                                RAccount rar = new RAccount();
                                rar.PrimaryConnect = dbConnector.GetConnectionString();
                                AccountDS arDS = rar.GetAccount(searchString.Text);
                                accountID = arDS.AccountID;
                            }
                        }
                    }
                    else
                    {
                        // In edit mode the customer comes from the stored request. The previously
                        // assigned user ID is kept so a change of assignee can be detected after
                        // saving.
                        isEdit = true;
                        alertText = "Appointment has been updated";
                        customerID = activeRequest.CustomerDS.CustomerID;
                        scheduledDate = activeRequest.RequestDS.ScheduledDate;
                        savedAssignedID = activeRequest.RequestDS.RequestedUserID;
                        RCustomer rcc = new RCustomer();
                        rcc.PrimaryConnect = dbConnector.GetConnectionString();

                        CustomerDS curCustomer = rcc.GetCustomer(customerID);
                        curCustomer.Phone = contactPhone.Text.Replace("-", "");
                        curCustomer.Email = GetTextFieldValue(email);
                        rcc.WriteCustomer(curCustomer);
                    }

                    // A customer ID of 0 here means CreateCustomer did not write a record, so an
                    // error dialog is shown instead of saving.
                    if (customerID > 0)
                    {
                        string service = "";
                        // Only the "Other" choice, value -1, carries free text as the service
                        // description. Named services pass an empty description.
                        if (Convert.ToInt32(lstService.SelectedItem.Value) == -1)
                        {
                            service = otherService.Text;
                        }
                        else
                        {
                            service = "";
                        }

                        int requestID = 0;
                        RequestStatusType newRequestStatus = RequestStatusType.New;
                        int locationID = 0;

                        locationID = Convert.ToInt32(scheduledLocation.SelectedItem.Value);
                        newRequestStatus = RequestStatusType.New;

                        // Referrer ID 0 is stored when referrals are hidden. Otherwise the
                        // selected value is used, and "None" is also 0.
                        int referred = 0;
                        if (!noReferred)
                        {
                            referred = Convert.ToInt32(referredBy.SelectedItem.Value);
                        }

                        int serviceID = Convert.ToInt32(lstService.SelectedItem.Value);

                        ServiceRequestDS reqDS = null;
                        // Status is always New here, so approving a pending appointment through
                        // this form moves it into the confirmed grid. sendAlert is false, so
                        // CreateRequest publishes no same-day alert; a refresh is sent further
                        // down. A result of 0 or less means the request was not saved.
                        requestID = CreateRequest(queueID, serviceID, service, notes.Text, Convert.ToInt32(requestedUser.SelectedItem.Value), customerID, scheduledDateTime, accountID, false, activeRequest, newRequestStatus, locationID, referred, GalsaRel.LobbyCentral.QueueType.Counter, out reqDS, customerName);
                        if (requestID > 0)
                        {

                            // write custom field values
                            RCustomField rCF = new RCustomField();
                            rCF.PrimaryConnect = dbConnector.GetConnectionString();
                            DataView availFields = rCF.GetFields().Tables[0].DefaultView;
                            availFields.Sort = "fieldName";
                            // The field set must match the one LoadCustomRequestFields built for
                            // the same mode, because each field is looked up by its "cf" ID in the
                            // table. Edits include post-request fields; new appointments do not.
                            if (isEdit)
                            {
                                availFields.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1} OR screenID={2})", (int)CustomFieldScreenType.Request, (int)CustomFieldScreenType.RequestAndReport, (int)CustomFieldScreenType.PostRequest);
                            }
                            else
                            {
                                availFields.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1})", (int)CustomFieldScreenType.Request, (int)CustomFieldScreenType.RequestAndReport);
                            }

                            // Every field in the set gets a value written, including an empty
                            // string for types the switch does not list, so stored values are
                            // overwritten on each save.
                            foreach (DataRowView row in availFields)
                            {
                                CustomFieldType fieldType = (CustomFieldType)Enum.Parse(typeof(CustomFieldType), row["fieldType"].ToString());
                                string fieldValue = "";
                                switch (fieldType)
                                {
                                    case CustomFieldType.FreeformAlphanumeric:
                                    case CustomFieldType.Email:
                                    case CustomFieldType.Url:
                                    case CustomFieldType.PhoneNumber:
                                        TextBox tb = tblCustomFields.FindControl("cf" + row["fieldID"].ToString()) as TextBox;
                                        fieldValue = tb.Text;
                                        break;
                                    case CustomFieldType.List:
                                        DropDownList ddl = tblCustomFields.FindControl("cf" + row["fieldID"].ToString()) as DropDownList;
                                        fieldValue = ddl.SelectedItem.Value;
                                        break;
                                }
                                rCF.WriteCustomFieldValue(Convert.ToInt32(row["fieldID"]), requestID, fieldValue);
                            }
                            CloseModal("newRecord");

                            // removeOldAppt is set only when the request had an assigned user
                            // before and the saved request names a different one. That user's
                            // email is kept so the old calendar entry can be deleted from their
                            // mailbox.
                            bool removeOldAppt = false;
                            RUser closedUser = new RUser();
                            closedUser.PrimaryConnect = dbConnector.GetConnectionString();
                            string oldEmail = "";
                            if (savedAssignedID != reqDS.RequestedUserID && savedAssignedID > 0)
                            {
                                removeOldAppt = true;
                                UserModel um = closedUser.GetUser(savedAssignedID);
                                oldEmail = um.Email;
                            }

                            // Calendar sync and email happen only when a specific user is
                            // assigned; "First Available" (0) skips both.
                            if (reqDS.RequestedUserID > 0)
                            {
                                string userEmail = "";
                                userEmail = closedUser.GetUser(reqDS.RequestedUserID).Email;

                                customerName = "";
                                // The display name is rebuilt. For a new customer it comes from
                                // the typed names or from the selected grid row's first cell,
                                // decoded because lstCustomers_RowDataBound HTML-encoded it. For
                                // edits it comes from the stored customer record.
                                if (!isEdit)
                                {
                                    int j = 0;
                                    if (lstCustomers.SelectedIndex == -1)
                                    {
                                        j = 0;
                                    }
                                    else if (lstCustomers.SelectedIndex >= 0)
                                    {
                                        j = 1;
                                    }
                                    if (j == 0)
                                    {
                                        customerName = firstName.Text + " " + lastName.Text;
                                    }
                                    else
                                    {
                                        customerName = Server.HtmlDecode(lstCustomers.Rows[lstCustomers.SelectedIndex].Cells[0].Text);
                                    }
                                }
                                else
                                {
                                    customerName = activeRequest.CustomerDS.FirstName + " " + activeRequest.CustomerDS.LastName;
                                }

                                if (!userEmail.Equals(""))
                                {
                                    try
                                    {
                                        if (Convert.ToInt32(lstService.SelectedItem.Value) == -1)
                                        {
                                            service = otherService.Text;
                                        }
                                        else
                                        {
                                            service = lstService.SelectedItem.Text;
                                        }
                                        // Appointment length is 60 minutes for "Other" and
                                        // otherwise the service's Duration. The end time is start
                                        // plus that many minutes, so a 45-minute service at 14:30
                                        // ends at 15:15.
                                        int duration = 60;
                                        if (serviceID != -1)
                                        {
                                            service = lstService.SelectedItem.Text;
                                            RService rs = new RService();
                                            rs.PrimaryConnect = dbConnector.GetConnectionString();
                                            ServiceDS sds = rs.GetService(serviceID);
                                            duration = sds.Duration;
                                        }
                                        else
                                        {
                                            service = otherService.Text;
                                        }
                                        DateTime end = scheduledDateTime.AddMinutes(duration);

                                        RLocation rLoc = new RLocation();
                                        rLoc.PrimaryConnect = dbConnector.GetConnectionString();
                                        LocationDS ldsn = rLoc.GetLocation(reqDS.LocationID);

                                        //IMPERSONATE
                                        if (hasExchange)
                                        {
                                            // The stored impersonation user name and password are
                                            // decrypted with the shared exchange key. The
                                            // connection impersonates the assignee's mailbox, so
                                            // the appointment is written to their calendar.
                                            string username = Common.DecryptKey(systemData.ImpersonateUser, Common.exchangeKey);
                                            FSIExchangeConnector.EWSConnect conn = new FSIExchangeConnector.EWSConnect(username, Common.DecryptKey(systemData.ImpersonatePassword, Common.exchangeKey), username);
                                            conn.ExchangeServerURL = systemData.ExchangeServerURL;
                                            conn.ImpersonateID = userEmail;
                                            FSIExchangeConnector.EWSResult eResult = conn.ConnectToServer();
                                            if (eResult == FSIExchangeConnector.EWSResult.Success)
                                            {
                                                // The location's time zone ID must be a valid system
                                                // ID, because FindSystemTimeZoneById throws
                                                // otherwise and the outer handler here only logs it.
                                                TimeZoneInfo tf = TimeZoneInfo.FindSystemTimeZoneById(ldsn.TimezoneID);
                                                FSIExchangeConnector.EWSResult checkUser = conn.VerifyMailboxUser(userEmail);
                                                StringBuilder exchangeAlertMsg = new StringBuilder();
                                                if (checkUser == FSIExchangeConnector.EWSResult.Success)
                                                {
                                                    // A new calendar entry is created for new
                                                    // appointments, when the assignee changed, or when
                                                    // an edited request has no stored calendar ID.
                                                    // Otherwise the existing entry is updated in place.
                                                    if (!isEdit || removeOldAppt || (isEdit && string.IsNullOrEmpty(activeRequest.RequestDS.ExchangeAppointmentID)))
                                                    {
                                                        if (removeOldAppt)
                                                        {
                                                            try
                                                            {
                                                                // A failed removal from the previous assignee's
                                                                // calendar is logged and does not stop the new entry
                                                                // from being created.
                                                                RemoveExchangeAppointment(activeRequest.RequestDS.ExchangeAppointmentID, oldEmail);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                exchangeAlertMsg.AppendFormat("Could not remove appointment from {0} calendar.  Please see the Web error log for more information.", oldEmail);
                                                                log.ErrorFormat("Error trying to remove appointment from {0} calendar:  {1}", oldEmail, ex.Message);
                                                            }
                                                        }
                                                        string appID = "";
                                                        try
                                                        {
                                                            // A failed create leaves appID empty, and the
                                                            // request is still written with that empty ID. A
                                                            // later edit therefore takes the create branch
                                                            // again.
                                                            appID = conn.CreateAppointment(scheduledDateTime, end, customerName, string.Format("Service Requested<br/>{0}<br/><br/>Comments<br/>{1}<br/><br/>Created by LobbyCentral.  Update this appointment in LobbyCentral.", service, reqDS.Note), ldsn.LocationName, 30, tf);
                                                        }
                                                        catch (Exception)
                                                        {
                                                            exchangeAlertMsg.AppendFormat("Could not create appointment on {0}'s calendar.  Please see the Web error log for more information.", userEmail);
                                                        }
                                                        // RequestID is set before WriteRequest so the write
                                                        // targets the saved request, together with the new
                                                        // calendar ID.
                                                        reqDS.RequestID = requestID;
                                                        reqDS.ExchangeAppointmentID = appID;
                                                        RServiceRequest rsr = new RServiceRequest();
                                                        rsr.PrimaryConnect = dbConnector.GetConnectionString();
                                                        rsr.WriteRequest(reqDS);
                                                    }
                                                    else
                                                    {
                                                        if (!string.IsNullOrEmpty(reqDS.ExchangeAppointmentID))
                                                        {
                                                            try
                                                            {
                                                                // Update failures are logged and reported in a
                                                                // dialog; the saved request stays as written.
                                                                conn.UpdateAppointment(reqDS.ExchangeAppointmentID, scheduledDateTime, end, customerName, string.Format("Service Requested<br/>{0}<br/><br/>Comments<br/>{1}<br/><br/>Created by LobbyCentral.  Update this appointment in LobbyCentral.", service, reqDS.Note), ldsn.LocationName, 30, tf);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                log.Error(ex);
                                                                ShowDialogBox("Exchange Server Communication Problem", "This appointment has been updated but not on the user's Outlook calendar due to a communication failure.  Please check the Web error log for more information.");
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Shown when the mailbox check for the assignee's
                                                    // email does not return success.
                                                    ShowDialogBox("User does not exist", string.Format("Could not create an appointment on user {0} calendar because the user does not exist", userEmail));
                                                }
                                            }
                                            else
                                            {
                                                ShowDialogBox("Exchange Server Communication Problem", string.Format("Could not connect to Exchange server {0}.  Please check the master username/password in Administration->Integrations", systemData.ExchangeServerURL));
                                            }
                                        }

                                        //EMAIL
                                        string emailSubj = "";
                                        // The notification body is plain text built with
                                        // Environment.NewLine. appDescription is a copy with
                                        // "=0D=0A" line breaks.
                                        string emailBody = "An appointment has been assigned to you:" + Environment.NewLine + Environment.NewLine;
                                        emailBody += "Name: " + customerName + Environment.NewLine;
                                        emailBody += "Date / Time: " + scheduledDateTime.ToString() + Environment.NewLine;
                                        emailBody += "Location:  " + scheduledLocation.SelectedItem.Text + Environment.NewLine;
                                        emailBody += "Service:  " + service + Environment.NewLine;
                                        emailBody += "Comments:  " + notes.Text + Environment.NewLine;
                                        string appDescription = emailBody;
                                        appDescription = appDescription.Replace(Environment.NewLine, "=0D=0A");

#region Ical.Net
                                        // The Ical.Net event converts start and end to UTC, so the
                                        // attached invite carries absolute times. The summary
                                        // names the customer and the location is the saved
                                        // location's name.
                                        Ical.Net.Calendar iCal = new Ical.Net.Calendar();
                                        iCal.Events.Add(new Ical.Net.CalendarComponents.CalendarEvent
                                        {
                                            Start = new Ical.Net.DataTypes.CalDateTime(scheduledDateTime.ToUniversalTime()),
                                            End = new Ical.Net.DataTypes.CalDateTime(end.ToUniversalTime()),
                                            Summary = string.Format("LobbyCentral Appointment with {0}", customerName),
                                            Location = ldsn.LocationName
                                        });
                                        var serializer = new Ical.Net.Serialization.CalendarSerializer();
                                        var serializedCalendar = serializer.SerializeToString(iCal);

#endregion

                                        // The subject uses the last name text box. For edits and
                                        // for existing customers picked from the grid, that box is
                                        // filled from the customer record.
                                        if (!isEdit)
                                        {
                                            emailSubj = "Appointment:  " + lastName.Text;
                                        }
                                        else
                                        {
                                            emailSubj = "Updated:  Appointment:  " + lastName.Text;
                                        }
                                        AsyncMailManager amm = new AsyncMailManager();
                                        amm.DBConnector = dbConnector;
                                        amm.Recipients = new ArrayList();
                                        amm.Recipients.Add(userEmail);
                                        // The ICS file is attached only when Exchange is not
                                        // configured, because with Exchange the calendar entry is
                                        // written directly. Spaces in the customer name become
                                        // underscores in the file name, so "Ann Lee" gives
                                        // LCAppt_Ann_Lee.ics.
                                        if (!hasExchange)
                                        {
                                            // Encoding.ASCII turns any non-ASCII character in the
                                            // calendar text into '?'.
                                            byte[] byteArray = Encoding.ASCII.GetBytes(serializedCalendar);
                                            MemoryStream fileStream = new MemoryStream(byteArray);
                                            fileStream.Write(byteArray, 0, byteArray.Length);
                                            fileStream.Position = 0;
                                            amm.Attachments.Add(new Attachment(fileStream, string.Format("LCAppt_{0}.ics", customerName.Replace(" ", "_"))));
                                        }
                                        amm.Subject = emailSubj;
                                        amm.Body = emailBody;
                                        amm.FriendlyName = "LobbyCentral Appointment";
                                        amm.SendAsHTML = false;
                                        // Mail is sent on a new thread so the postback does not
                                        // wait for delivery. The thread is handed to the mail
                                        // manager through ProcessingThread.
                                        Thread amailThread = new Thread(new ThreadStart(amm.SendMail));
                                        amm.ProcessingThread = amailThread;
                                        amailThread.Start();
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure in the calendar or email steps is only
                                        // logged, so the save still finishes and the success
                                        // dialog is shown.
                                        log.Error("Mail error occured while sending the appointment ICS:  " + ex.Message);
                                    }
                                }
                            }
                            // handle request from LOBBY-Check-In
                            if (reqDS.CreatedBy == -102)
                            {
                                // For requests with CreatedBy -102, the external appointment
                                // handler named in the application config receives the new date,
                                // time, location and service as a GET query string. The service
                                // text is URL-encoded and status is always 1.
                                alertText = "Appointment has been updated";
                                if (Convert.ToInt32(lstService.SelectedItem.Value) == -1)
                                {
                                    service = otherService.Text;
                                }
                                else
                                {
                                    service = lstService.SelectedItem.Text;
                                }

                                string url = Common.GetConfigValue(Common.ConfigFileType.Application, "appointmentHandler");
                                StringBuilder sb = new StringBuilder();
                                sb.AppendFormat("&id={0}", systemData.OLSSubscriberID);
                                sb.AppendFormat("&scheduledDate={0}", d.ToShortDateString());
                                sb.AppendFormat("&scheduledTime={0}", t.ToShortTimeString());
                                // This reads activeRequest, so this branch relies on the request
                                // having been loaded into ViewState by EditAppointment.
                                sb.AppendFormat("&requestID={0}", activeRequest.RequestDS.RequestID);
                                sb.AppendFormat("&locID={0}", locationID);
                                sb.AppendFormat("&status={0}", 1);
                                sb.AppendFormat("&service={0}", HttpUtility.UrlEncode(service));
                                string theUrlString = string.Format("{0}?action=updateAppt{1}", url, sb.ToString());
                                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(theUrlString);
                                request.Method = "GET";
                                request.Accept = "application/json";
                                HttpRequestCachePolicy noCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                                request.CachePolicy = noCachePolicy;
                                string responseText = "";
                                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                                {
                                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                    {
                                        responseText = reader.ReadToEnd();
                                    }
                                }
                                // The handler's JSON reply is parsed into SingleResponse. A
                                // nonzero ErrorValue only changes the alert text, and an empty
                                // reply leaves the success text. A network failure throws from
                                // GetResponse after the request has already been saved.
                                if (!string.IsNullOrEmpty(responseText))
                                {
                                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                                    SingleResponse respObj = serializer.Deserialize<SingleResponse>(responseText);
                                    if (respObj.Response.ErrorValue != 0)
                                    {
                                        alertText = "Appointment was saved  but the reminder database could not be updated.  Please log into https://schedule.portal.example to change the reminder.";
                                    }
                                }
                            }

                            // With a "ret" query value the dialog sends the user to Lobby.aspx;
                            // otherwise both grids are refreshed in place.
                            if (!string.IsNullOrEmpty(GetQueryStringValue("ret")))
                            {
                                ShowDialogBox("Appointment", alertText, "Lobby.aspx");
                            }
                            else
                            {
                                ShowDialogBox("Appointment", alertText);
                                GetAppointments(false, 0);
                                GetAppointments(true, 0);
                            }
                            ResetRequestForm();
                            // Publishes a refresh for the request's location with code -850 and
                            // the request ID, then rebinds the confirmed grid at its current page.
                            SendAlert(-850, reqDS.LocationID, reqDS.RequestID);
                            GetAppointments(true, lstAppointments.PageIndex);

                        }
                        else
                        {
                            ShowDialogBox("Error", "Unabled to create the request.  The system failed to save the request.");
                        }
                    }
                    else
                    {
                        ShowDialogBox("Error", "Unable to create the request.  The customer ID is missing or invalid.");
                    }
                }
                else
                {
                    string errTitle = "";
                    string errMsg = "";

                    // This method sets reason 0 for a past date or time and 3 for a missing
                    // service. Any other value falls to the generic message.
                    switch (invalidReason)
                    {
                        case 0:
                            errTitle = "Invalid Scheduled Time";
                            errMsg = "The date and time of the appointment must be greater than the current date and/or time";
                            break;
                        case 1:
                            errTitle = "Invalid Date/Time";
                            errMsg = "The values for Date / Time Seen and/or Date / Time Completed are invalid";
                            break;
                        case 2:
                            errTitle = "Invalid Date/Time Seen";
                            errMsg = "The values for Date / Time Seen are invalid";
                            break;
                        case 3:
                            errTitle = "No service selected";
                            errMsg = "Please select a service description as the reason for visit";
                            break;
                        default:
                            errTitle = "Error";
                            errMsg = "An error has occured.  Please check that all values on the form are valid and try again.";
                            break;
                    }
                    ShowDialogBox(errTitle, errMsg);
                }
			}
			catch(Exception ex)
			{
                // Logs whether the failure happened while an active request was in ViewState, then
                // passes the exception on.
                if (this.ViewState["activeRequest"] != null)
                {
                    log.Error("Viewstate activeRequest object is set");
                }
				ThrowException(ex);
			}
            finally
            {
                UnblockUI();
            }
		}

        /// <summary>
        /// Resets and closes the form. Unlike cmdCancel_Click, it does not clear activeRequest from
        /// ViewState.
        /// </summary>
        protected void cmdCancelSearch_Click(object sender, System.EventArgs e)
        {
            try
            {
                ResetRequestForm();
                CloseModal("newRecord");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Any previously typed new-customer names are cleared first. An empty search switches
        /// straight to new-customer entry. Otherwise matching customers are listed, and the label
        /// asks the user to pick one or create a new one, using the person descriptor in lower and
        /// title case.
        /// </summary>
        protected void cmdSearch_Click(object sender, System.EventArgs e)
        {
            try
            {
                try
                {
                    newCustomerPanel.Visible = false;
                    firstName.Text = "";
                    middleName.Text = "";
                    lastName.Text = "";
                    accountNumber.Text = "";
                    SelectedCustomerPanel.Visible = true;
                    // An empty search string is taken as a request to create a new customer rather
                    // than a search.
                    if (searchString.Text.Equals(""))
                    {
                        customerPanel.Visible = true;
                        PanelCustomerList.Visible = false;
                        lblCustomer.Visible = true;
                        lblCustomer.Text = string.Format("New {0}", systemData.PersonDescriptor);
                        ChangeCustomer.Visible = false;
                        newCustomerPanel.Visible = true;
                        CustSearchPanel.Visible = false;
                        UpdatePanelAppointment.Update();
                    }
                    else
                    {
                        SearchCustomers(0);
                        lblCustomer.Text = string.Format("select a {0} or click New {1}", systemData.PersonDescriptor.ToLower(), Common.ToTitleCase(systemData.PersonDescriptor));
                    }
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

        /// <summary>
        /// Loads an existing request into the form and opens it. A non-positive ID, or a request
        /// whose CustomerID is 0, only shows an error. Storing the ActiveRequest in ViewState makes
        /// later postbacks rebuild custom fields in edit mode, and makes saveAppt_Click update
        /// instead of insert.
        /// </summary>
        private void EditAppointment(int requestID)
        {
            try
            {
                try
                {
                    if (requestID > 0)
                    {
                        RServiceRequest rservreq = new RServiceRequest();
                        rservreq.PrimaryConnect = dbConnector.GetConnectionString();
                        ServiceRequestDS sReq = rservreq.GetRequest(requestID);
                        if (sReq.CustomerID > 0)
                        {
                            // load request
                            ActiveRequest curRequest = new ActiveRequest();
                            curRequest.IsAppointment = true;
                            curRequest.RequestDS = sReq;
                            // The last service ticket is kept so the save updates it. A ReqServID
                            // of 0 means there is none; it is stored as null, which makes
                            // CreateRequest create a new ticket.
                            curRequest.ServiceTicketDS = rservreq.GetLastRequestService(requestID);
                            if (curRequest.ServiceTicketDS.ReqServID == 0)
                            {
                                curRequest.ServiceTicketDS = null;
                            }

                            // load customer
                            RCustomer rc = new RCustomer();
                            rc.PrimaryConnect = dbConnector.GetConnectionString();
                            curRequest.CustomerDS = rc.GetCustomer(sReq.CustomerID);

                            this.ViewState["activeRequest"] = curRequest;

                            if ((sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.Administrator) ||
                               (sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.SuperAdministrator) ||
                               (sessionUser.UserDS.UserLevel == GalsaRel.LobbyCentral.UserLevelType.Manager) ||
                                Convert.ToInt32(curRequest.RequestDS.CreatedBy) == sessionUser.UserDS.UserID)
                            {
                                lnkDeleteTicket.Visible = true;
                            }
                            else
                            {
                                lnkDeleteTicket.Visible = false;
                            }

                            customerPanel.Visible = true;
                            CustSearchPanel.Visible = false;
                            firstName.Text = curRequest.CustomerDS.FirstName;
                            middleName.Text = curRequest.CustomerDS.MiddleName;
                            lastName.Text = curRequest.CustomerDS.LastName;
                            contactPhone.Text = curRequest.CustomerDS.Phone;
                            email.Text = curRequest.CustomerDS.Email;

                            SelectedCustomerPanel.Visible = true;
                            lblCustomer.Text = Server.HtmlEncode(string.Format("{0} {1}", curRequest.CustomerDS.FirstName, curRequest.CustomerDS.LastName));
                            lblCustomer.Visible = true;


                            // Order matters here. The location is selected before its queues load,
                            // the queue before its services and users, and the time list is built
                            // last so the stored time can be selected in it.
                            dateScheduled.Text = curRequest.RequestDS.ScheduledDate.ToShortDateString();
                            SetDropDownListSelection(curRequest.RequestDS.LocationID.ToString(), scheduledLocation);
                            LoadQueues(Convert.ToInt32(scheduledLocation.SelectedItem.Value));
                            lstQueue.ClearSelection();
                            foreach (ListItem li in lstQueue.Items)
                            {
                                if (li.Value.Equals(curRequest.RequestDS.QueueID.ToString()))
                                {
                                    li.Selected = true;
                                }
                            }
                            // Listing all location users keeps the stored requested user in the
                            // list even if they no longer belong to the queue.
                            showAllApptUsers.Checked = true;
                            LoadEmployees(Convert.ToInt32(lstQueue.SelectedItem.Value), true);

                            if (!noReferred)
                            {
                                SetDropDownListSelection(curRequest.RequestDS.ReferredBy.ToString(), referredBy);
                            }

                            LoadServices(curRequest.RequestDS.QueueID, lstService);

                            SetDropDownListSelection(curRequest.RequestDS.ServiceID.ToString(), lstService);
                            // For "Other" (-1) the override text is restored and ServiceSelected
                            // shows the text box. It also builds a time list, which the steps
                            // below build again.
                            if (curRequest.RequestDS.ServiceID == -1)
                            {
                                otherService.Text = curRequest.RequestDS.ServiceDescOvrd;
                                ServiceSelected();
                            }

                            SetDropDownListSelection(curRequest.RequestDS.RequestedUserID.ToString(), requestedUser);

                            if (!curRequest.RequestDS.SpecialNeeds.Equals(""))
                            {
                                lstSpecialNeeds.ClearSelection();
                                // Each stored special-need ID is ticked if it still exists in the
                                // list; unknown IDs are ignored.
                                foreach (string specialNeed in curRequest.RequestDS.SpecialNeeds)
                                {
                                    ListItem sn = lstSpecialNeeds.Items.FindByValue(specialNeed);
                                    if (sn != null)
                                    {
                                        sn.Selected = true;
                                    }
                                }
                            }

                            // load custom fields
                            tblCustomFields.Rows.Clear();
                            // Clearing the rows and removing the table from customFieldsLoaded
                            // forces LoadCustomRequestFields to rebuild the controls with this
                            // request's stored values, including post-request fields.
                            customFieldsLoaded.Remove(tblCustomFields.ID);
                            LoadCustomRequestFields(true, false, tblCustomFields, curRequest.RequestDS.RequestID, true);
                            

                            notes.Text = curRequest.RequestDS.Note;
                            // With Exchange configured and a specific user requested, times come
                            // from that user's calendar. Otherwise they come from the default slot
                            // builder in edit mode, which leaves this request out of the slot
                            // counts.
                            if (hasExchange && !requestedUser.SelectedItem.Value.Equals("0"))
                            {
                                LoadESEmployeeAvailability();
                            }
                            else
                            {
                                LoadDefaultTimeSchedule(true);
                            }
                            // The stored time is formatted as "hh:mm tt", the same text the slot
                            // builders use as item values, so it can only be matched while that
                            // slot is still offered.
                            SetDropDownListSelection(curRequest.RequestDS.ScheduledDate.ToString("hh:mm tt"), timeScheduledDD);

                            lnkDeleteTicket.Visible = true;

                            UpdatePanelAppointment.Update();
                            OpenModal("newRecord");
                        }
                        else
                        {
                            ShowDialogBox("Error", "The customer record could not be loaded for this request.  Please try again.");
                        }
                    }
                    else
                    {
                        ShowDialogBox("Error", "A request ID was not supplied.  Cannot edit this request.  Please try again.");
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
                }
            }
            finally
            {
                UnblockUI();
            }
        }

        #region Queue Events
        /// <summary>
        /// Rebuilds the queue list for a location from active queues with queueType 0, sorted by
        /// name. The list is cleared first, so repeated calls do not pile up items.
        /// </summary>
        private void LoadQueues(int locationID)
        {
            try
            {
                lstQueue.Items.Clear();
                RLMQueue rlm = new RLMQueue();
                rlm.PrimaryConnect = dbConnector.GetConnectionString();
                DataView queueDV = rlm.GetQueues(locationID, GeneralStatusType.Active).DefaultView;
                queueDV.RowFilter = "queueType= 0";
                queueDV.Sort = "queueName";
                foreach (DataRowView row in queueDV)
                {
                    ListItem li = new ListItem();
                    li.Text = row["queueName"].ToString();
                    li.Value = row["queueID"].ToString();
                    lstQueue.Items.Add(li);

                }

                bool somethingWrong = false;
                // With several queues a placeholder is selected and services cleared. With exactly
                // one queue it is selected and its services and employees load at once. With none,
                // a message item with an empty value is added so the required validator still
                // fails.
                if (queueDV.Count > 1)
                {
                    lstQueue.Items.Insert(0, new ListItem("--- select queue ---", ""));
                    lstQueue.SelectedIndex = 0;
                    lstService.Items.Clear();
                }
                else if (queueDV.Count == 1)
                {
                    lstQueue.SelectedIndex = 0;
                    int queueID = Convert.ToInt32(queueDV[0]["queueID"]);
                    LoadServices(queueID, lstService);
                    LoadEmployees(queueID, showAllApptUsers.Checked);
                }
                else
                {
                    somethingWrong = true;
                }

                if (somethingWrong)
                {
                    lstQueue.Items.Add(new ListItem("No active queues for this location", ""));
                }

                UpdatePanelAppointment.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Binds active services for a queue, sorted by name, into the given list. DataBind
        /// replaces the old items, and the placeholders are added again afterwards.
        /// </summary>
        private void LoadServices(int queueID, DropDownList serviceList)
        {
            try
            {
                RService rs = new RService();
                rs.PrimaryConnect = dbConnector.GetConnectionString();
                DataTable theTable = rs.GetServicesByQueue(queueID, GeneralStatusType.Active);
                DataView servicesDV = theTable.DefaultView;
                servicesDV.Sort = "serviceName";
                serviceList.DataSource = servicesDV;
                serviceList.DataTextField = "serviceName";
                serviceList.DataValueField = "serviceID";
                serviceList.DataBind();
                // "Select Service" has an empty value, which saveAppt_Click treats as no service.
                // "Other" with value -1 is appended unless HideOtherService is set.
                serviceList.Items.Insert(0, new ListItem("Select Service", ""));
                if (!systemData.HideOtherService)
                {
                    serviceList.Items.Add(new ListItem("Other", "-1"));
                }

                UpdatePanelAppointment.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Fills requestedUser. A positive queue ID lists the queue's users, or with showAllUsers
        /// every user at the selected location, sorted by first then last name. "First Available"
        /// (0) goes on top and is selected. A queue ID of 0 or less leaves only a "----"
        /// placeholder with an empty value.
        /// </summary>
        private void LoadEmployees(int queueID, bool showAllUsers)
        {
            try
            {
                RUser ru = new RUser();
                ru.PrimaryConnect = dbConnector.GetConnectionString();
                requestedUser.Items.Clear();
                if (queueID > 0)
                {
                    DataView eWithStatus = null;
                    if (!showAllUsers)
                    {
                        eWithStatus = ru.GetQueueUserWithLoginStatus(queueID).DefaultView;
                    }
                    else
                    {
                        // A location with a numeric value must be selected, because the empty
                        // placeholder value does not convert.
                        int locID = Convert.ToInt32(scheduledLocation.SelectedItem.Value);
                        eWithStatus = ru.GetLocationUsersWithLoginStatus(locID);
                    }
                    eWithStatus.Sort = "firstName, lastName";

                    foreach (DataRowView row in eWithStatus)
                    {
                        string firstLastName = "";
                        firstLastName = string.Format("{0} {1}", row["firstName"], row["lastName"]);
                        ListItem li = new ListItem(firstLastName, row["userID"].ToString());
                        requestedUser.Items.Add(li);
                    }
                    requestedUser.Items.Insert(0, new ListItem("First Available", "0"));
                    requestedUser.SelectedIndex = 0;
                }
                else
                {
                    requestedUser.Items.Add(new ListItem("----", ""));
                }
                UpdatePanelAppointment.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Forwards to ServiceSelected so the edit path can reuse the same logic.
        /// </summary>
        protected void lstService_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                ServiceSelected();
                
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Shows the free-text box for "Other" (-1) and clears it for any other choice. When a date
        /// is already entered the time list is rebuilt, because slot colouring depends on the
        /// service duration.
        /// </summary>
        private void ServiceSelected()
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

                if (!string.IsNullOrEmpty(dateScheduled.Text))
                {
                    if (hasExchange && !requestedUser.SelectedItem.Value.Equals("0"))
                    {
                        LoadESEmployeeAvailability();
                    }
                    else
                    {
                        //time
                        bool isEdit = false;
                        if (this.ViewState["activeRequest"] != null)
                        {
                            isEdit = true;
                        }

                        LoadDefaultTimeSchedule(isEdit);
                    }
                }
                UpdatePanelAppointment.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion
        #region Custom Fields
        /// <summary>
        /// Builds one table row per enabled custom field. Each row has a label cell, with a red
        /// asterisk for required fields when editable, and a cell holding either an input control
        /// with validators or a read-only label. loadData fills values stored for requestID. isEdit
        /// or isReadOnly adds post-request fields. Each table ID is built at most once per request.
        /// </summary>
        private void LoadCustomRequestFields(bool loadData, bool isReadOnly, Table table, int requestID, bool isEdit)
        {
            try
            {
                // The guard keeps Page_Load and the edit path from adding a second set of controls
                // with the same IDs in one request.
                if (!customFieldsLoaded.Contains(table.ID))
                {
                    RCustomField rCF = new RCustomField();
                    rCF.PrimaryConnect = dbConnector.GetConnectionString();
                    DataView availFields = rCF.GetFields().Tables[0].DefaultView;
                    availFields.Sort = "fieldName";

                    // The non-short-circuit | gives the same result as || here, since both
                    // operands are plain booleans.
                    if (isEdit | isReadOnly)
                    {
                        availFields.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1} OR screenID={2})", (int)CustomFieldScreenType.Request, (int)CustomFieldScreenType.RequestAndReport, (int)CustomFieldScreenType.PostRequest);
                    }
                    else
                    {
                        availFields.RowFilter = string.Format("enabled = 1 AND (screenID={0} OR screenID={1})", (int)CustomFieldScreenType.Request, (int)CustomFieldScreenType.RequestAndReport);
                    }

                    bool foundAtLeastOne = false;

                    DataView fieldValues = null;
                    if (loadData)
                    {
                        fieldValues = rCF.GetFieldValues(requestID).Tables[0].DefaultView;
                    }
                    foreach (DataRowView row in availFields)
                    {
                        TableRow tr = new TableRow();
                        TableCell tc = new TableCell();
                        // Both branches set the same 180-pixel label width.
                        if (isReadOnly)
                        {
                            tc.Width = new Unit(180, UnitType.Pixel);
                        }
                        else
                        {
                            tc.Width = new Unit(180, UnitType.Pixel);
                        }
                        tc.Text = "<span class=\"greyLabel\">" + row["fieldName"].ToString() + ":</span> ";
                        if (Convert.ToBoolean(row["isRequired"]) && !isReadOnly)
                        {
                            tc.Text += "<span style=\"color:red;\">*</span>";
                        }
                        tr.Cells.Add(tc);

                        tc = new TableCell();
                        Control ctrlObj = null;
                        RegularExpressionValidator regEx = null;
                        Label fieldLabel = null;
                        RequiredFieldValidator reqFieldVal = null;
                        CustomFieldType fieldType = (CustomFieldType)Enum.Parse(typeof(CustomFieldType), row["fieldType"].ToString());
                        // The fieldValues column is parsed as JSON into CustomFieldValue when it
                        // looks like JSON. Otherwise the raw text becomes FieldValues.
                        string fType = row["fieldValues"].ToString();
                        CustomFieldValue customFieldObj = null;
                        JavaScriptSerializer j = new JavaScriptSerializer();
                        if (RBase.IsJSON(fType))
                        {
                            customFieldObj = j.Deserialize<CustomFieldValue>(fType);
                        }
                        else
                        {
                            customFieldObj = new CustomFieldValue();
                            customFieldObj.FieldValues = fType;
                        }
                        if (!isReadOnly)
                        {
                            switch (fieldType)
                            {
                                case CustomFieldType.FreeformAlphanumeric:
                                case CustomFieldType.Email:
                                case CustomFieldType.Url:
                                case CustomFieldType.PhoneNumber:
                                    TextBox tb = new TextBox();
                                    // The "cf" plus field ID naming is what saveAppt_Click uses
                                    // with FindControl. The ID must be the same on every postback
                                    // for posted values to be restored into the control.
                                    tb.ID = "cf" + row["fieldID"].ToString();
                                    tb.Width = new Unit(200, UnitType.Pixel);
                                    tb.TextMode = TextBoxMode.SingleLine;
                                    switch (fieldType)
                                    {
                                        case CustomFieldType.Email:
                                            tb.Attributes.Add("type", "email");
                                            regEx = new RegularExpressionValidator();
                                            regEx.CssClass = "val";
                                            regEx.ValidationExpression = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
                                            regEx.ErrorMessage = "Invalid";
                                            regEx.ValidationGroup = "valRequest";
                                            regEx.ControlToValidate = tb.ID;
                                            regEx.Display = ValidatorDisplay.Dynamic;
                                            break;
                                        case CustomFieldType.Url:
                                            tb.Attributes.Add("type", "url");
                                            regEx = new RegularExpressionValidator();
                                            regEx.CssClass = "val";
                                            regEx.ValidationExpression = @"(http(s)?://)?([\w-]+\.)+[\w-]+(/[\w- ;,./?%&=]*)?";
                                            regEx.ControlToValidate = tb.ID;
                                            regEx.ErrorMessage = "Invalid";
                                            regEx.ValidationGroup = "valRequest";
                                            regEx.Display = ValidatorDisplay.Dynamic;
                                            break;
                                        case CustomFieldType.PhoneNumber:
                                            regEx = new RegularExpressionValidator();
                                            regEx.CssClass = "val";
                                            // The phone pattern accepts 555-1234, 555-555-1234 or
                                            // (555) 555-1234. The validator needs the whole value
                                            // to match, and it skips empty input, so blanks are
                                            // caught only by the required validator.
                                            regEx.ValidationExpression = @"((\(\d{3}\) ?)|(\d{3}-))?\d{3}-\d{4}";
                                            regEx.ControlToValidate = tb.ID;
                                            regEx.ErrorMessage = "Invalid";
                                            regEx.ValidationGroup = "valRequest";
                                            regEx.Display = ValidatorDisplay.Dynamic;
                                            break;
                                    }
                                    ctrlObj = tb;
                                    break;
                                case CustomFieldType.List:
                                    DropDownList ddl = new DropDownList();
                                    ddl.ID = "cf" + row["fieldID"].ToString();
                                    // Options come from a pipe-separated string, so "Red|Blue"
                                    // gives a blank first item followed by Red and Blue. The blank
                                    // item is selected, so a required validator fails until a real
                                    // option is chosen. Items are made from text only, so each
                                    // value equals its text.
                                    string[] fieldVals = customFieldObj.FieldValues.Split('|');
                                    ddl.Items.Add(new ListItem(""));
                                    foreach (string fieldItem in fieldVals)
                                    {
                                        ddl.Items.Add(new ListItem(fieldItem));
                                    }
                                    ddl.SelectedIndex = 0;
                                    ctrlObj = ddl;
                                    break;
                            }

                            // The required validator's ID is "require" plus the field ID, and it
                            // checks the control just created. Its "&nbsp;Required" message
                            // renders as HTML.
                            if (Convert.ToBoolean(row["isRequired"]))
                            {
                                reqFieldVal = new RequiredFieldValidator();
                                reqFieldVal.ID = "require" + row["fieldID"].ToString();
                                reqFieldVal.ControlToValidate = ctrlObj.ID;
                                reqFieldVal.Display = ValidatorDisplay.Dynamic;
                                reqFieldVal.ErrorMessage = "&nbsp;Required";
                                reqFieldVal.ForeColor = System.Drawing.Color.Red;
                                reqFieldVal.ValidationGroup = "valRequest";
                            }
                        }
                        else
                        {
                            fieldLabel = new Label();
                            fieldLabel.ID = "cfLabel" + row["fieldID"].ToString();
                        }

                        if (loadData)
                        {
                            int tempFieldID = Convert.ToInt32(row["fieldID"]);
                            // The values view is re-filtered for each field, and the first row
                            // found wins. A list selects the item whose value equals the stored
                            // text; if that option was removed, none is selected.
                            fieldValues.RowFilter = "fieldID=" + tempFieldID.ToString();
                            if (fieldValues.Count > 0)
                            {
                                string setFieldValue = fieldValues[0]["fieldValue"].ToString();
                                if (!isReadOnly)
                                {
                                    switch (fieldType)
                                    {
                                        case CustomFieldType.FreeformAlphanumeric:
                                        case CustomFieldType.Email:
                                        case CustomFieldType.Url:
                                        case CustomFieldType.PhoneNumber:
                                            ((TextBox)ctrlObj).Text = setFieldValue;
                                            break;
                                        case CustomFieldType.List:
                                            DropDownList curList = ((DropDownList)ctrlObj);
                                            curList.ClearSelection();
                                            // FindByValue returns null when the stored option no
                                            // longer exists, which is why the selection is
                                            // guarded.
                                            ListItem theItem = curList.Items.FindByValue(setFieldValue);
                                            if (theItem != null)
                                            {
                                                theItem.Selected = true;
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    fieldLabel.Text = setFieldValue;
                                }
                            }
                        }

                        if (!isReadOnly)
                        {
                            tc.Controls.Add(ctrlObj);
                            if (reqFieldVal != null)
                            {
                                tc.Controls.Add(reqFieldVal);
                            }
                            if (regEx != null)
                            {
                                tc.Controls.Add(regEx);
                            }
                        }
                        else
                        {
                            tc.Controls.Add(fieldLabel);
                        }
                        tr.Cells.Add(tc);
                        table.Rows.Add(tr);
                        foundAtLeastOne = true;

                    }
                    // The table is hidden when no fields qualify. The ID is recorded even then, so
                    // a second call in the same request does nothing.
                    if (foundAtLeastOne)
                    {
                        table.Visible = true;
                    }
                    else
                    {
                        table.Visible = false;
                    }
                    customFieldsLoaded.Add(table.ID);
                    UpdatePanelCustomFields.Update();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion
        /// <summary>
        /// Replaces the first cell with the full name, adding the middle name only when present,
        /// and HTML-encodes it. saveAppt_Click later decodes this cell back into the customer name.
        /// </summary>
        protected void lstCustomers_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string fName = GetGridDataValue(e, "firstName").ToString();
                    string mName = GetGridDataValue(e, "middleName").ToString();
                    string lName = GetGridDataValue(e, "lastName").ToString();
                    string name = "";
                    if (string.IsNullOrEmpty(mName))
                    {
                        name = string.Format("{0} {1}", fName, lName);
                    }
                    else
                    {
                        name = string.Format("{0} {1} {2}", fName, mName, lName);
                    }
                    e.Row.Cells[0].Text = Server.HtmlEncode(name);

                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Reruns the customer search for the requested page, because the grid keeps no data source
        /// between postbacks.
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
        /// Makes the customer cells clickable. Each posts back to the grid with
        /// "cmdSelectCustomer$" plus the row index; GridView splits this into a command name and
        /// argument and raises RowCommand. The argument is the row index on the current page.
        /// </summary>
        protected void lstCustomers_RowCreated(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    e.Row.Cells[0].ToolTip = "Click to select this customer";
                    e.Row.Cells[1].ToolTip = "Click to select this customer";
                    e.Row.Cells[0].Attributes["onclick"] = string.Format("javascript:__doPostBack('{1}','cmdSelectCustomer${0}')", e.Row.RowIndex, lstCustomers.UniqueID);
                    e.Row.Cells[1].Attributes["onclick"] = string.Format("javascript:__doPostBack('{1}','cmdSelectCustomer${0}')", e.Row.RowIndex, lstCustomers.UniqueID);
                    e.Row.Cells[2].Attributes["onclick"] = string.Format("javascript:__doPostBack('{1}','cmdSelectCustomer${0}')", e.Row.RowIndex, lstCustomers.UniqueID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
       
        /// <summary>
        /// Switches to entering a new customer and pre-fills from the search text. A whole number
        /// becomes the account number. Otherwise the first two space-separated words become first
        /// and last name, so "Ann Marie Lee" gives Ann and Marie. Clearing the grid selection makes
        /// saveAppt_Click create a new customer.
        /// </summary>
        protected void cmdNewcustomer_Click(object sender, System.EventArgs e)
        {
            try
            {
                customerPanel.Visible = true;

                PanelCustomerList.Visible = false;
                RequestEntryPanel.Visible = true;
                SelectedCustomerPanel.Visible = false;

                lblCustomer.Text = string.Format("New {0}", systemData.PersonDescriptor);
                ChangeCustomer.Visible = false;
                if (!searchString.Text.Equals(""))
                {
                    int searchID = 0;
                    bool isInt = int.TryParse(searchString.Text, out searchID);
                    if (!isInt)
                    {
                        string[] name = searchString.Text.Split(' ');
                        if (name.Length >= 1)
                        {
                            firstName.Text = name[0];
                            if (name.Length >= 2)
                            {
                                lastName.Text = name[1];
                            }
                        }
                    }
                    else
                    {
                        accountNumber.Text = searchString.Text;
                    }
                }
                lstCustomers.SelectedIndex = -1;
                CustSearchPanel.Visible = false;
                UpdatePanelAppointment.Update();
                newCustomerPanel.Visible = true;
            }
            catch (Exception ex)
            {

                ThrowException(ex);
            }
        }

        /// <summary>
        /// The newAppt flag makes Page_Load rebuild the custom fields in new mode on later
        /// postbacks. Clearing activeRequest makes saveAppt_Click insert rather than update.
        /// </summary>
        private void NewAppointment()
        {
            try
            {

                this.ViewState["newAppt"] = true;
                this.ViewState["activeRequest"] = null;
                lnkDeleteTicket.Visible = false;
                UpdatePanelAppointment.Update();
                OpenModal("newRecord");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The grid selection set here is what saveAppt_Click reads through DataKeys to pick the
        /// existing customer. The customer's phone, email and last name fill the form. A CustomerID
        /// of 0 from GetCustomer is treated as a failed load.
        /// </summary>
        protected void lstCustomers_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    customerPanel.Visible = true;

                    PanelCustomerList.Visible = false;

                    int index = Convert.ToInt32(e.CommandArgument);
                    lstCustomers.SelectedIndex = index;
                    RCustomer c = new RCustomer();
                    c.PrimaryConnect = dbConnector.GetConnectionString();
                    int custID = GetDataKeyValue(lstCustomers, e);
                    CustomerDS cDS = c.GetCustomer(custID);
                    if (cDS.CustomerID > 0)
                    {
                        SelectedCustomerPanel.Visible = true;
                        lblCustomer.Text = Server.HtmlEncode(string.Format("{0} {1}", cDS.FirstName, cDS.LastName));
                        contactPhone.Text = string.Format("{0:000-000-0000}", cDS.Phone);
                        email.Text = cDS.Email;
                        lastName.Text = cDS.LastName;

                        ChangeCustomer.Visible = true;
                        newCustomerPanel.Visible = false;
                        CustSearchPanel.Visible = false;
                        RequestEntryPanel.Visible = true;
                        UpdatePanelAppointment.Update();
                    }
                    else
                    {
                        ShowDialogBox("Error", "An error occured while trying to retrieve the customer profile.   Please refresh the page and try again.");
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        #region Search
        /// <summary>
        /// Searches active customers by the free text and keeps only rows with companyID 0, sorted
        /// by first, middle and last name. Blank or whitespace-only text leaves the grid as it was
        /// but still shows the list panel.
        /// </summary>
        private void SearchCustomers(int pageIndex)
        {
            try
            {
                PanelCustomerList.Visible = true;
                lblCustomer.Visible = true;
                if (!searchString.Text.Trim().Equals(""))
                {
                    RCustomer c = new RCustomer();
                    c.PrimaryConnect = dbConnector.GetConnectionString();
                    DataSet results = c.FindCustomers(searchString.Text, CustomerStatus.Active);
                    DataView filteredResults = results.Tables[0].DefaultView;
                    filteredResults.RowFilter = "companyID = 0";
                    filteredResults.Sort = "firstName, middleName, lastName";
                    lstCustomers.DataSource = filteredResults;
                    lstCustomers.PageIndex = pageIndex;
                    lstCustomers.DataBind();
                }
                UpdatePanelAppointment.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// Returns the form to its search state. Text is cleared, lists reset, panels hidden except
        /// search, and the location set back to the session user's with queues reloaded. It clears
        /// the newAppt and isEdit ViewState entries and the custom field rows, but not
        /// activeRequest, which callers clear themselves.
        /// </summary>
        private void ResetRequestForm()
        {
            try
            {
                firstName.Text = "";
                lastName.Text = "";
                middleName.Text = "";
                accountNumber.Text = "";
                searchString.Text = "";
                lstService.Items.Clear();
                notes.Text = "";
                otherService.Text = "";

                requestedUser.ClearSelection();
                if (!noReferred)
                {
                    referredBy.ClearSelection();
                    referredBy.SelectedIndex = 0;
                }
                lstSpecialNeeds.ClearSelection();
                requestedUser.Visible = true;

                lstCustomers.SelectedIndex = -1;

                SelectedCustomerPanel.Visible = false;
                CustSearchPanel.Visible = true;
                customerPanel.Visible = false;
                lblCustomer.Visible = false;
                PanelCustomerList.Visible = false;
                newCustomerPanel.Visible = false;
                OtherServicePanel.Visible = false;

                showAllApptUsers.Checked = false;
                dateScheduled.Text = "";
                SetDropDownListSelection("", timeScheduledDD);

                SetDropDownListSelection(sessionUser.LocationID.ToString(), scheduledLocation);
                LoadQueues(sessionUser.LocationID);
                ChangeCustomer.Visible = false;
                mobileNumber.Text = "";

                this.ViewState["isEdit"] = null;
                this.ViewState["newAppt"] = null;
                tblCustomFields.Rows.Clear();
                UpdatePanelAppointment.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Cancels the active request. It deletes the request and its reservation, removes the
        /// Exchange calendar entry if one is stored, and emails the assignee. Requests with
        /// CreatedBy -102 also notify the external handler. Then it publishes a refresh and clears
        /// the form. Without an active request it only resets and closes the form.
        /// </summary>
        protected void lnkDeleteTicket_Click(object sender, System.EventArgs e)
        {
            try
            {
                try
                {
                    ActiveRequest curRequest = this.ViewState["activeRequest"] as ActiveRequest;
                    if (curRequest != null)
                    {
                        RServiceRequest r = new RServiceRequest();
                        r.PrimaryConnect = dbConnector.GetConnectionString();
                        // The request is deleted before its reservation and calendar entry; later
                        // steps read only the ActiveRequest copy held in ViewState.
                        r.DeleteRequest(curRequest.RequestDS.RequestID);

                        RReservation rr = new RReservation();
                        rr.PrimaryConnect = dbConnector.GetConnectionString();
                        rr.DeleteReservationByRequestID(curRequest.RequestDS.RequestID);

                        bool directAccess = hasExchange; // determines if a gobacks or appt; gobacks have no scheduled date
                        // Exchange removal runs only when Exchange is configured and the request
                        // stored a calendar ID. The entry is deleted from the assigned user's
                        // mailbox.
                        if (directAccess && !string.IsNullOrEmpty(curRequest.RequestDS.ExchangeAppointmentID))
                        {
                            directAccess = true;
                            RUser u = new RUser();
                            u.PrimaryConnect = dbConnector.GetConnectionString();
                            UserModel t = u.GetUser(curRequest.RequestDS.RequestedUserID);
                            //IMPERSONATE
                            RemoveExchangeAppointment(curRequest.RequestDS.ExchangeAppointmentID, t.Email);
                        }

                        // A cancellation email goes only to an assigned user who has a non-empty
                        // email.
                        if (curRequest.RequestDS.RequestedUserID > 0)
                        {
                            string customerName = curRequest.CustomerDS.FirstName + " " + curRequest.CustomerDS.LastName;
                            string dateOfReq = curRequest.RequestDS.ScheduledDate.ToString();
                            string calendarBody = "";

                            string emailBody = "An appointment has been canceled:" + Environment.NewLine + Environment.NewLine;
                            emailBody += "Name: " + customerName + Environment.NewLine;
                            emailBody += "Date / Time: " + dateOfReq.ToString() + Environment.NewLine;
                            string appDescription = emailBody;
                            appDescription = appDescription.Replace(Environment.NewLine, "=0D=0A");
                            // The cancellation iCalendar text is built by hand with STATUS
                            // CANCELLED and a UID made from the request ID. The location comes
                            // from the form's current selection.
                            calendarBody = "BEGIN:VCALENDAR" + Environment.NewLine;
                            calendarBody = calendarBody + "VERSION:2.0" + Environment.NewLine;
                            calendarBody = calendarBody + "BEGIN:VEVENT" + Environment.NewLine;
                            calendarBody = calendarBody + "UID:" + curRequest.RequestDS.RequestID.ToString() + "@lobbycentral" + Environment.NewLine;
                            // DTSTART and DTEND are local times exactly 60 minutes apart, whatever
                            // the service length. The T in the format is copied literally, so
                            // 14:30 becomes "...T1430".
                            calendarBody = calendarBody + "DTSTART:" + curRequest.RequestDS.ScheduledDate.ToString("yyyyMMddTHHmm") + Environment.NewLine;
                            calendarBody = calendarBody + "DTEND:" + curRequest.RequestDS.ScheduledDate.AddMinutes(60).ToString("yyyyMMddTHHmm") + Environment.NewLine;
                            calendarBody = calendarBody + "SUMMARY:LobbyCentral Appointment: " + customerName + Environment.NewLine;
                            calendarBody = calendarBody + "LOCATION:" + scheduledLocation.SelectedItem.Text + Environment.NewLine;
                            calendarBody = calendarBody + "DESCRIPTION;ENCODING=QUOTED-PRINTABLE:" + appDescription + Environment.NewLine;
                            calendarBody = calendarBody + "PRIORITY:3" + Environment.NewLine;
                            calendarBody = calendarBody + "STATUS: CANCELLED" + Environment.NewLine;
                            calendarBody = calendarBody + "END:VEVENT" + Environment.NewLine;
                            calendarBody += "END:VCALENDAR";
                            string notificationBody = "LobbyCentral Appointment Canceled";
                            RUser user = new RUser();
                            user.PrimaryConnect = dbConnector.GetConnectionString();
                            UserModel assignedUser = user.GetUser(curRequest.RequestDS.RequestedUserID);
                            if (!string.IsNullOrEmpty(assignedUser.Email))
                            {
                                AsyncMailManager amm = new AsyncMailManager();
                                amm.DBConnector = dbConnector;
                                amm.Recipients = new ArrayList();
                                amm.Recipients.Add(assignedUser.Email);
                                // The ICS attachment is added only when no direct Exchange removal
                                // happened.
                                if (!directAccess)
                                {
                                    byte[] byteArray = Encoding.ASCII.GetBytes(calendarBody);
                                    MemoryStream calStream = new MemoryStream(byteArray);
                                    calStream.Write(byteArray, 0, byteArray.Length);
                                    calStream.Position = 0;
                                    amm.Attachments.Add(new Attachment(calStream, string.Format("LCAppt_{0}.ics", customerName.Replace(" ", "_"))));
                                }
                                amm.Subject = notificationBody;
                                amm.Body = emailBody;
                                amm.FriendlyName = "LobbyCentral Appointment";
                                amm.SendAsHTML = false;
                                Thread amailThread = new Thread(new ThreadStart(amm.SendMail));
                                amm.ProcessingThread = amailThread;
                                amailThread.Start();
                            }
                        }

                        string alertText = "Appointment has been canceled";
                        // handle request from from LOBBY-Check-In
                        if (curRequest.RequestDS.CreatedBy == -102)
                        {
                            // For requests with CreatedBy -102, the configured handler is called
                            // with action cancelAppt, the subscriber ID and the request ID.
                            string url = Common.GetConfigValue(Common.ConfigFileType.Application, "appointmentHandler");
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat("&id={0}", systemData.OLSSubscriberID);
                            sb.AppendFormat("&requestID={0}", curRequest.RequestDS.RequestID);
                            string theUrlString = string.Format("{0}?action=cancelAppt{1}", url, sb.ToString());
                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(theUrlString);
                            request.Method = "GET";
                            request.Accept = "application/json";
                            HttpRequestCachePolicy noCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                            request.CachePolicy = noCachePolicy;
                            string responseText = "";
                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            {
                                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                {
                                    responseText = reader.ReadToEnd();
                                }
                            }
                            // A nonzero ErrorValue in the handler's JSON reply only changes the
                            // alert text; the cancellation already happened.
                            if (!string.IsNullOrEmpty(responseText))
                            {
                                JavaScriptSerializer serializer = new JavaScriptSerializer();
                                SingleResponse respObj = serializer.Deserialize<SingleResponse>(responseText);
                                if (respObj.Response.ErrorValue != 0)
                                {
                                    alertText = "Appointment was canceled but the reminder database could not be updated.  Please log into https://schedule.portal.example to cancel the reminder.";
                                }
                            }
                        }

                        // Publishes a location refresh with code -850 and request ID 0.
                        SendAlert(-850, curRequest.RequestDS.LocationID, 0);

                        // clear the request
                        this.ViewState["activeRequest"] = null;

                        if (!string.IsNullOrEmpty(GetQueryStringValue("ret")))
                        {
                            ShowDialogBox("Appointment Canceled", alertText, "Lobby.aspx");
                        }
                        else
                        {
                            ShowDialogBox("Appointment Canceled", alertText);
                            GetAppointments(false, 0);
                            GetAppointments(true, 0);
                        }
                    }
                    ResetRequestForm();
                    CloseModal("newRecord");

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

        /// <summary>
        /// A real location reloads its queues and, unless referrals are hidden, its referral list.
        /// The empty placeholder resets the service and queue lists to "---" and hides the "Other"
        /// box.
        /// </summary>
        protected void scheduledLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(scheduledLocation.SelectedItem.Value))
                {
                    int locationID = Convert.ToInt32(scheduledLocation.SelectedItem.Value);
                    LoadQueues(locationID);
                    if (!noReferred)
                    {
                        LoadReferralEmployees(locationID);
                    }
                }
                else
                {
                    lstService.Items.Clear();
                    lstQueue.Items.Clear();
                    OtherServicePanel.Visible = false;
                    lstService.Items.Add("---");
                    lstQueue.Items.Add("---");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Returns to customer search: clears the search text, hides the customer label and request
        /// entry, and focuses the search box.
        /// </summary>
        protected void ChangeCustomer_Click(object sender, EventArgs e)
        {
            try
            {
                searchString.Text = "";
                lblCustomer.Visible = false;
                ChangeCustomer.Visible = false;
                CustSearchPanel.Visible = true;
                RequestEntryPanel.Visible = false;
                SetAjaxFocus(searchString);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        #region Synced to Requests.aspx
        /// <summary>
        /// Fills the referrer list with active users (status 1) of the location, sorted by first
        /// then last name. "None" with value 0 is inserted at the top.
        /// </summary>
        private void LoadReferralEmployees(int locationID)
        {
            try
            {
                RUser ru = new RUser();
                ru.PrimaryConnect = dbConnector.GetConnectionString();
                DataView locUsers = ru.GetLocationUsersWithLoginStatus(locationID);
                locUsers.RowFilter = "status = 1";
                locUsers.Sort = "firstName, lastName";
                referredBy.ClearSelection();
                referredBy.Items.Clear();
                foreach (DataRowView row in locUsers)
                {
                    string firstLastName = "";
                    firstLastName = string.Format("{0} {1}", row["firstName"], row["lastName"]);
                    ListItem li = new ListItem(firstLastName, row["userID"].ToString());
                    referredBy.Items.Add(li);
                }
                referredBy.Items.Insert(0, new ListItem("None", "0"));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// The date and time are cleared because available slots depend on the queue. With "show
        /// all" ticked and the placeholder queue chosen, LoadEmployees(0) leaves only "----". A
        /// real queue reloads services and employees; the placeholder otherwise resets both lists
        /// to "---".
        /// </summary>
        protected void lstQueue_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                dateScheduled.Text = "";
                timeScheduledDD.Items.Clear();
                timeScheduledDD.ClearSelection();
                timeScheduledDD.Items.Add(new ListItem("---", ""));
                if (showAllApptUsers.Checked && string.IsNullOrEmpty(lstQueue.SelectedItem.Value))
                {
                    LoadEmployees(0, showAllApptUsers.Checked);
                }
                else
                {
                    if (!string.IsNullOrEmpty(lstQueue.SelectedItem.Value))
                    {
                        ShouldLoadServicesForQueue();
                        LoadEmployees(Convert.ToInt32(lstQueue.SelectedItem.Value), showAllApptUsers.Checked);
                    }
                    else
                    {
                        lstService.Items.Clear();
                        lstService.ClearSelection();
                        lstService.Items.Add(new ListItem("---", ""));
                        requestedUser.Items.Clear();
                        requestedUser.ClearSelection();
                        requestedUser.Items.Add(new ListItem("---", ""));
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Reloads services for the selected queue, or empties the list when the placeholder (empty
        /// value) is selected.
        /// </summary>
        private void ShouldLoadServicesForQueue()
        {
            try
            {
                // see if there are services for this queue
                if (!string.IsNullOrEmpty(lstQueue.SelectedItem.Value))
                {
                    int queueID = Convert.ToInt32(lstQueue.SelectedItem.Value);
                    LoadServices(queueID, lstService);
                }
                else
                {
                    lstService.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Selects the session user as referrer, provided their ID is in the referral list.
        /// </summary>
        protected void referredByMe_Click(object sender, EventArgs e)
        {
            try
            {
                SetDropDownListSelection(sessionUser.UserDS.UserID.ToString(), referredBy);
                UpdatePanelAppointment.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Unticking hides the SMS panel and clears the mobile number. saveAppt_Click writes a
        /// mobile number only while the box is ticked.
        /// </summary>
        protected void sendSMS_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (sendSMS.Checked)
                {
                    smsPanel.Visible = true;
                    UpdatePanelAppointment.Update();
                }
                else
                {
                    smsPanel.Visible = false;
                    mobileNumber.Text = "";
                    UpdatePanelAppointment.Update();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Writes a new customer with blank contact fields and returns its ID. An account is
        /// created and linked only when the customer was written (ID above 0) and an account number
        /// was given; otherwise accountID stays 0.
        /// </summary>
        private int CreateCustomer(string firstName, string lastName, string middle, string accountNumber, string internalCustomerID, out int accountID)
        {
            int customerID = 0;
            accountID = 0;
            try
            {
                RCustomer r = new RCustomer();
                r.PrimaryConnect = dbConnector.GetConnectionString();
                CustomerDS customerDS = new CustomerDS();
                customerDS.CustomerID = 0;
                customerDS.FirstName = firstName.Trim();
                customerDS.LastName = lastName.Trim();
                // DateOfBirth uses the 1900-01-01 sentinel that this code uses for unset dates.
                customerDS.DateOfBirth = new DateTime(1900, 1, 1, 0, 0, 0);
                customerDS.SocialSecurityNumber = "";
                customerDS.MiddleName = middle;
                customerDS.Email = "";
                customerDS.Address = "";
                customerDS.City = "";
                customerDS.State = "";
                customerDS.Postal = "";
                customerDS.Phone = "";
                customerDS.Country = "";
                customerDS.ScanID = "";
                customerDS.Mobile = "";
                customerDS.MobileProviderID = 0;
                customerDS.InternalCustomerID = internalCustomerID;
                customerID = r.WriteCustomer(customerDS);

                // The customer-account link is written only when the account write returns a
                // positive ID.
                if ((customerID > 0) && (!accountNumber.Equals("")))
                {
                    RAccount a = new RAccount();
                    a.PrimaryConnect = dbConnector.GetConnectionString();
                    AccountDS aDS = new AccountDS();
                    aDS.AccountNumber = accountNumber;
                    aDS.AccountType = 0;
                    accountID = a.WriteAccount(aDS);
                    if (accountID > 0)
                    {
                        a.WriteCustomerAccount(customerID, accountID);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
            return customerID;
        }

        /// <summary>
        /// Writes a request and its reservation and service ticket, and returns the ID from the
        /// first WriteRequest. A null activeRequest creates a new request stamped with creator,
        /// creation time and sentinel TimeIn. Otherwise the stored request is updated in place. The
        /// same fields apply in both cases from queue, note, time, assignee, SMS flag, referrer and
        /// special needs.
        /// </summary>
        private int CreateRequest(int queueID, int serviceID, string serviceDesc, string note, int assignedUserID, int customerID, DateTime scheduledDateTime, int accountID, bool sendAlert, ActiveRequest activeRequest, RequestStatusType requestStatus, int locationID, int referredBy, GalsaRel.LobbyCentral.QueueType queueType, out ServiceRequestDS requestDS, string customerName)
        {
            try
            {
                int reqTicketID = 0;
                bool isEdit = false;
                RServiceRequest rservreq = new RServiceRequest();
                rservreq.PrimaryConnect = dbConnector.GetConnectionString();
                requestDS = null;

                // New requests start with ID 0. Edits reuse the ViewState copy, so changes made
                // here also appear on activeRequest.
                if (activeRequest == null)
                {
                    requestDS = new ServiceRequestDS();
                    DateTime todaysDate = GetLocalDateTime();
                    requestDS.CustomerID = customerID;
                    requestDS.DateCreated = GetLocalDateTime();
                    requestDS.CreatedBy = sessionUser.UserDS.UserID;
                    requestDS.TimeIn = new DateTime(1900, 1, 1, 0, 0, 0);
                    requestDS.OriginatingRequestID = 0;
                    requestDS.CounterID = 0;
                    requestDS.TicketNumber = 0;
                    requestDS.AccountID = accountID;
                    requestDS.LocationID = locationID;
                }
                else
                {
                    isEdit = true;
                    requestDS = activeRequest.RequestDS;
                    requestDS.LocationID = locationID;
                }

                requestDS.Status = requestStatus;
                requestDS.QueueID = queueID;
                requestDS.Note = note;
                requestDS.ScheduledDate = scheduledDateTime;
                requestDS.RequestedUserID = assignedUserID;
                requestDS.NotifyBySMS = sendSMS.Checked;
                requestDS.ReferredBy = referredBy;
                // When a TransferRequest is present in ViewState, its original request ID becomes
                // the originating request ID.
                if (this.ViewState["transferRequest"] != null)
                {
                    
                    TransferRequest tr = this.ViewState["transferRequest"] as TransferRequest;
                    requestDS.OriginatingRequestID = tr.OriginalRequestID;
                }

                // The values of ticked special-need items are collected and stored as a string
                // array of IDs.
                ArrayList specialNeedsID = new ArrayList();
                foreach (ListItem li in lstSpecialNeeds.Items)
                {
                    if (li.Selected)
                    {
                        specialNeedsID.Add(li.Value);
                    }
                }
                requestDS.SpecialNeeds = (string[])specialNeedsID.ToArray(typeof(string));

                // WriteRequest with a queue type returns the ticket ID. For a new request
                // RequestID is still 0 and is filled from that value.
                reqTicketID = rservreq.WriteRequest(requestDS, queueType);

                if (requestDS.RequestID == 0)
                {
                    requestDS.RequestID = reqTicketID;
                }

                if (requestDS.RequestID > 0)
                {
                    // A reservation is written only for a real date after the 1900-01-01 sentinel.
                    // Its slot date is the day and its slot time the full date and time.
                    if (scheduledDateTime > new DateTime(1900, 1, 1, 0, 0, 0))
                    {
                        //SAVE THE RESERVATION
                        ReservationDS rDS = null;
                        // When editing, the existing reservation is reused if one exists, so no
                        // duplicate is created.
                        if (isEdit)
                        {
                            RReservation rr = new RReservation();
                            rr.PrimaryConnect = dbConnector.GetConnectionString();
                            rDS = rr.GetReservationByRequestID(requestDS.RequestID);
                        }
                        if (rDS == null)
                        {
                            rDS = new ReservationDS();
                        }
                        rDS.RequestID = requestDS.RequestID;
                        rDS.LocationID = locationID;
                        rDS.CustID = requestDS.CustomerID;
                        rDS.QueueID = requestDS.QueueID;
                        rDS.Status = RequestStatusType.New;
                        rDS.SlotDate = scheduledDateTime.Date;
                        rDS.SlotTime = scheduledDateTime;

                        RReservation rRes = new RReservation();
                        rRes.PrimaryConnect = dbConnector.GetConnectionString();
                        rRes.WriteReservation(rDS);

                    }
                    // Ticket numbers cycle from 1 to 100: an ID of 1234 gives 34 + 1 = 35, and
                    // 1299 gives 100. The second WriteRequest saves this number.
                    requestDS.TicketNumber = (reqTicketID % 100) + 1;
                    rservreq.WriteRequest(requestDS);
                    ServiceTicketDS ticketDS;
                    // A new service ticket with sentinel start and end times is made when there is
                    // none to reuse; otherwise the loaded ticket is updated.
                    if (activeRequest == null || activeRequest.ServiceTicketDS == null)
                    {
                        ticketDS = new ServiceTicketDS();
                        ticketDS.ReqServID = 0;
                        ticketDS.RequestID = requestDS.RequestID;
                        ticketDS.Ordinal = 0;
                        ticketDS.TimeStart = new DateTime(1900, 1, 1, 0, 0, 0);
                        ticketDS.TimeEnd = new DateTime(1900, 1, 1, 0, 0, 0);
                    }
                    else
                    {
                        ticketDS = activeRequest.ServiceTicketDS;
                    }

                    if (string.IsNullOrEmpty(serviceDesc))
                    {
                        serviceDesc = "";
                    }

                    ticketDS.ServiceID = serviceID;
                    ticketDS.ServiceDescOvrd = serviceDesc;

                    rservreq.WriteRequestService(ticketDS);

                    // The same-day alert, code -800, goes out only when asked for, for New
                    // requests scheduled on today's local date with a positive location.
                    if ((sendAlert) && (scheduledDateTime.Date == GetLocalDateTime().Date) && requestDS.Status == RequestStatusType.New)
                    {
                        if (locationID > 0)
                        {
                            SendAlert(-800, locationID, reqTicketID);
                        }
                    }
                }
                // The returned value is the first WriteRequest's result, which callers test for
                // being greater than 0.
                return reqTicketID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Publishes a JSON-serialised SenderDS on the WebSync channel for the location. The
        /// queueID argument carries the code passed in, such as -800 or -850. Other fields are
        /// blank or 0.
        /// </summary>
        private void SendAlert(int queueID, int locationID, int requestID)
        {
            try
            {
                //update the jquery
                string wsPath = string.Format("{0}", Common.GetWSClientPath());
                Publisher rPublish = new Publisher(wsPath);
                SenderDS sDS = new SenderDS();
                sDS.QueueID = queueID;
                sDS.LocationID = locationID;
                sDS.CustomerName = "";
                sDS.ReportToName = "";
                sDS.Counter = "";
                sDS.RequestID = requestID;
                sDS.IsReturn = 0;
                sDS.IsGlobalQueue = 0;
                sDS.CalloutNumber = "";
                sDS.IsWorkQueue = 0;
                // The channel name is "/location" plus the ID, so location 12 publishes on
                // "/location12".
                string refreshChannel = string.Format("/location{0}", locationID);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                string refreshMessage = jss.Serialize(sDS);
                FM.WebSync.Server.WebSyncServer.Publish(refreshChannel, refreshMessage);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Opens an empty appointment form through NewAppointment.
        /// </summary>
        protected void newAppointment_Click(object sender, EventArgs e)
        {
            try
            {
                NewAppointment();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Reruns the pending-approval query for the requested page.
        /// </summary>
        protected void lstPendingAppt_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            GetAppointments(false, e.NewPageIndex);
        }

        /// <summary>
        /// "cmdApprove" relabels the save button and opens the pending request in the edit form.
        /// Saving writes status New, which moves it into the confirmed grid.
        /// </summary>
        protected void lstPendingAppt_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    int index = Convert.ToInt32(e.CommandArgument);

                    int requestID = Convert.ToInt32(((GridView)sender).DataKeys[index].Value);
                    switch (e.CommandName)
                    {
                        case "cmdApprove":
                            saveAppt.Text = "Approve";
                            UpdatePanelAppointment.Update();
                            EditAppointment(requestID);
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Same status wording as the confirmed grid, but in column 6, since this grid has no
        /// confirmation column.
        /// </summary>
        protected void lstPendingAppt_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    RequestStatusType status = (RequestStatusType)Enum.Parse(typeof(RequestStatusType), GetGridDataValue(e, "status").ToString());
                    if (status == RequestStatusType.New)
                    {
                        e.Row.Cells[6].Text = "Confirmed";
                    }
                    else
                    {
                        e.Row.Cells[6].Text = "Pending Approval";
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Binds active special-need items (itemStatus 1) by ID. The list and its label are hidden
        /// when there are none.
        /// </summary>
        private void LoadSpecialNeeds()
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = dbConnector.GetConnectionString();
                DataView specialNeeds = lut.GetItems((int)LutType.SpecialNeeds).Tables[0].DefaultView;
                specialNeeds.RowFilter = "itemStatus = 1";
                lstSpecialNeeds.DataSource = specialNeeds;
                lstSpecialNeeds.DataTextField = "itemName";
                lstSpecialNeeds.DataValueField = "lutID";
                lstSpecialNeeds.DataBind();

                if (lstSpecialNeeds.Items.Count == 0)
                {
                    lstSpecialNeeds.Visible = false;
                    lblSpecialNeeds.Visible = false;
                }
                else
                {
                    lstSpecialNeeds.Visible = true;
                    lblSpecialNeeds.Visible = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// With a queue selected, the user list is rebuilt from the queue's users or from every
        /// user at the location. Without a queue, only "First Available" (0) remains.
        /// </summary>
        protected void showAllApptUsers_CheckedChanged(object sender, EventArgs e)
        {
            int queueID = 0;
            if (!string.IsNullOrEmpty(lstQueue.SelectedItem.Value))
            {
                queueID = Convert.ToInt32(lstQueue.SelectedItem.Value);
            }
            if (queueID > 0)
            {
                if (showAllApptUsers.Checked)
                {
                    LoadEmployees(queueID, true);
                }
                else
                {
                    LoadEmployees(queueID, false);
                }
            }
            else
            {
                requestedUser.ClearSelection();
                requestedUser.Items.Clear();
                requestedUser.Items.Add(new ListItem("First Available", "0"));
            }
            UpdatePanelAppointment.Update();
        }

        #region Exchange
        /// <summary>
        /// Deletes one calendar entry from the given mailbox, impersonating it with the decrypted
        /// credentials, and only when Exchange is configured. A failed connection shows a dialog
        /// instead of throwing. Other errors are rethrown with the stack trace in the message.
        /// </summary>
        private void RemoveExchangeAppointment(string appointmentID, string email)
        {
            try
            {
                if (hasExchange)
                {
                    //IMPERSONATE
                    string username = Common.DecryptKey(systemData.ImpersonateUser, Common.exchangeKey);
                    FSIExchangeConnector.EWSConnect conn = new FSIExchangeConnector.EWSConnect(username, Common.DecryptKey(systemData.ImpersonatePassword, Common.exchangeKey), username);
                    conn.ExchangeServerURL = systemData.ExchangeServerURL;
                    conn.ImpersonateID = email;
                    FSIExchangeConnector.EWSResult eResult = conn.ConnectToServer();
                    if (eResult == FSIExchangeConnector.EWSResult.Success)
                    {
                        conn.DeleteAppointment(appointmentID);
                    }
                    else
                    {
                        ShowDialogBox("Connection Failed", "The exchange server is not responding, is invalid, or the username/password is incorrect.  Please check Administration->Integrations.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion


        /// <summary>
        /// Rebuilds the time list for the newly chosen user once a date is entered. It tests the
        /// configured URL directly, which is the same condition hasExchange reflects.
        /// </summary>
        protected void requestedUser_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    if (!string.IsNullOrEmpty(dateScheduled.Text))
                    {
                        if (!string.IsNullOrEmpty(systemData.ExchangeServerURL) && !requestedUser.SelectedItem.Value.Equals("0"))
                        {
                            LoadESEmployeeAvailability();
                        }
                        else
                        {
                            bool isEdit = false;
                            if (this.ViewState["activeRequest"] != null)
                            {
                                isEdit = true;
                            }

                            LoadDefaultTimeSchedule(isEdit);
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
                UnblockUI();
            }
        }

        /// <summary>
        /// Rebuilds the time list for the new date. The default builder is called with isEdit false
        /// here, so no request is left out of the slot counts.
        /// </summary>
        protected void dateScheduled_TextChanged(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    if (hasExchange && !requestedUser.SelectedItem.Value.Equals("0"))
                    {
                        LoadESEmployeeAvailability();
                    }
                    else
                    {
                        LoadDefaultTimeSchedule(false);
                    }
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

        #region Exchange
        /// <summary>
        /// Builds the time list from configured slots for the chosen date. The window runs over the
        /// assigned user's working hours, or a full day. Each slot is checked against existing
        /// appointments in the same queue and location: the requested user's own bookings block a
        /// slot, and other bookings count toward MaxAppointmentPerSlot.
        /// </summary>
        private void LoadDefaultTimeSchedule(bool isEdit)
        {
            try
            {
                bool notAvailable = false;
                timeScheduledDD.Items.Clear();
                timeScheduledDD.ClearSelection();

                DateTime scheduledDate = DateTime.Now;

                string queueID = lstQueue.SelectedItem.Value;
                string serviceID = lstService.SelectedItem.Value;
                string empID = requestedUser.SelectedItem.Value;

                int locationID = 0;
                if (!string.IsNullOrEmpty(scheduledLocation.SelectedItem.Value))
                {
                    locationID = Convert.ToInt32(scheduledLocation.SelectedItem.Value);
                }

                // A parseable date, a selected service and a positive location are all required;
                // otherwise the list holds only "---".
                bool parseable = DateTime.TryParse(dateScheduled.Text, out scheduledDate);
                if (parseable && !string.IsNullOrEmpty(serviceID) && locationID > 0)
                {
                    timeScheduledDD.Items.Add(new ListItem("--- select a time ---", ""));

                    // The default window runs from midnight to midnight of the next day. The loop
                    // test is <=, so with a 30-minute interval 49 candidates are produced and
                    // 12:00 AM appears at both ends.
                    DateTime start = new DateTime(1900, 1, 1, 0, 0, 0);
                    DateTime end = start.AddHours(24);
                    DateTime compDate = Convert.ToDateTime(scheduledDate);

                    //check for employees work schedule and assign sched properly
                    RUser rEmp = new RUser();
                    rEmp.PrimaryConnect = dbConnector.GetConnectionString();

                    // "0" (First Available) skips the working-hours lookup and keeps the full-day
                    // window.
                    int empIDint = Convert.ToInt32(empID);
                    if (empIDint > 0)
                    {
                        UserModel userModel = rEmp.GetUser(empIDint);

                        // The user's hours for that weekday replace the window, so 9:00 AM to 5:00
                        // PM gives slots from 9:00 through 5:00 inclusive. Convert.ToDateTime of a
                        // time-only string keeps today's date for both ends, and only times of day
                        // are compared with bookings.
                        foreach (WorkingScheduleModel ws in userModel.WorkingHours)
                        {
                            if (ws.Day == compDate.DayOfWeek)
                            {
                                if (!string.IsNullOrEmpty(ws.StarTime))
                                {
                                    start = Convert.ToDateTime(ws.StarTime);
                                    end = Convert.ToDateTime(ws.EndTime);
                                }
                            }
                        }
                    }

                    if (!notAvailable)
                    {
                        int duration = 60;
                        int tempServiceID = Convert.ToInt32(serviceID);
                        if (tempServiceID > 0)
                        {
                            RService rs = new RService();
                            rs.PrimaryConnect = dbConnector.GetConnectionString();
                            ServiceDS sds = rs.GetService(tempServiceID);
                            duration = sds.Duration;
                        }

                        RServiceRequest srr = new RServiceRequest();
                        srr.PrimaryConnect = dbConnector.GetConnectionString();
                        // Existing appointments on that date and location are narrowed to the
                        // selected queue, so other queues never fill a slot.
                        DataView existingAppointments = srr.GetAppointments(scheduledDate, scheduledDate, locationID);
                        existingAppointments.Sort = "scheduledDate";
                        existingAppointments.RowFilter = string.Format("queueID = {0}", queueID);

                        int exReqID = 0;
                        // In edit mode the request being edited is left out, so its own slot stays
                        // free.
                        if (isEdit)
                        {
                            ActiveRequest attemptR = this.ViewState["activeRequest"] as ActiveRequest;
                            exReqID = attemptR.RequestDS.RequestID;
                        }
                        int cntr = 0;
                        while (start <= end)
                        {
                            // For today, only slots from the current local time of day onward are
                            // offered. Later dates offer every slot, and past dates offer none.
                            if ((compDate.Date == GetLocalDateTime().Date && start.TimeOfDay >= GetLocalDateTime().TimeOfDay) || (compDate.Date > GetLocalDateTime().Date))
                            {
                                bool slotAvailable = true;
                                int currentSlotCount = 0;
                                foreach (DataRowView row in existingAppointments)
                                {
                                    DateTime sd = Convert.ToDateTime(row["scheduledDate"]);
                                    if (sd > new DateTime(1900, 1, 1, 0, 0, 0))
                                    {
                                        // A booking fills a slot when its date and exact start
                                        // time match. With user 7 requested, another request for
                                        // user 7 at 10:00 removes the 10:00 slot. Requests for
                                        // other users or First Available at 10:00 only add to the
                                        // count.
                                        if ((sd.Date == compDate.Date) && (sd.TimeOfDay == start.TimeOfDay))
                                        {
                                            if (empIDint > 0 && ((empIDint == Convert.ToInt32(row["requestedUserID"]))) && Convert.ToInt32(row["requestID"]) != exReqID)
                                            {
                                                slotAvailable = false;
                                            }
                                            else
                                            {
                                                if (!(Convert.ToInt32(row["requestID"]) == exReqID))
                                                {
                                                    currentSlotCount++;
                                                }
                                            }
                                        }
                                    }
                                }   // end foreach

                                // With MaxAppointmentPerSlot 2 and two other bookings, 2 + 1 = 3
                                // is over the limit and the slot is dropped. A value of 0 or less
                                // means no limit.
                                if (systemData.MaxAppointmentPerSlot > 0)
                                {
                                    int slotSpace = currentSlotCount + 1;
                                    if (slotSpace > systemData.MaxAppointmentPerSlot)
                                    {
                                        slotAvailable = false;
                                    }
                                }


                                // Slots whose service would run past the end of the window are
                                // still offered but coloured amber. With a window ending at 17:00
                                // and a 60-minute service, the 16:30 slot ends at 17:30 and is
                                // coloured.
                                DateTime endOfSlot = start.AddMinutes(duration);
                                ListItem li = new ListItem(start.ToString("hh:mm tt"));
                                if (endOfSlot > end)
                                {
                                    li.Attributes["style"] = "color:#FFC300;";
                                }
                                if (slotAvailable)
                                {
                                    timeScheduledDD.Items.Add(li);
                                    cntr++;
                                }
                            }

                            // Candidates step by ApptSlotInterval minutes from the window start.
                            start = start.AddMinutes(systemData.ApptSlotInterval);
                        }

                        // When no slot survived, the list is replaced by a single message item
                        // with an empty value, so the required validator still fails.
                        if (cntr == 0)
                        {
                            timeScheduledDD.Items.Clear();
                            timeScheduledDD.ClearSelection();
                            timeScheduledDD.Items.Add(new ListItem("No available slots for selected date", ""));
                        }
                    }
                    else
                    {
                        timeScheduledDD.Items.Add(new ListItem("Closed", ""));
                    }
                }
                else
                {
                    timeScheduledDD.Items.Add(new ListItem("---", ""));
                }

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region Exchange
        /// <summary>
        /// Builds the time list from the requested user's Exchange free/busy data inside their
        /// working hours for the chosen weekday. It is used only when the user's email domain
        /// matches the impersonation account's; otherwise a notice is shown and the default builder
        /// is used.
        /// </summary>
        private void LoadESEmployeeAvailability()
        {
            try
            {
                //start fresh
                timeScheduledDD.ClearSelection();
                timeScheduledDD.Items.Clear();

                string date = dateScheduled.Text;
                string serviceID = lstService.SelectedItem.Value;
                string empID = requestedUser.SelectedItem.Value;

                RUser rEmp = new RUser();
                rEmp.PrimaryConnect = dbConnector.GetConnectionString();
                // An empty user value (placeholder) leaves only "---" and stops here.
                if (string.IsNullOrEmpty(empID))
                {
                    timeScheduledDD.Items.Add(new ListItem("---", ""));
                    UpdatePanelAppointment.Update();
                    return;
                }
                UserModel um = rEmp.GetUser(Convert.ToInt32(empID));

                // isEM needs a user email and a configured impersonation user. When the decrypted
                // name has exactly one @, the parts after @ of both addresses must match
                // case-insensitively. If it has no @ or more than one, any user with an email
                // qualifies.
                bool isEM = false;
                if (!string.IsNullOrEmpty(um.Email))
                {
                    string[] us = um.Email.Split('@');
                    if (!string.IsNullOrEmpty(systemData.ImpersonateUser))
                    {
                        string username = Common.DecryptKey(systemData.ImpersonateUser, Common.exchangeKey);
                        string[] um2 = username.Split('@');
                        if (um2.Length == 2)
                        {
                            if (us.Length == 2)
                            {
                                if (us[1].ToLower().Equals(um2[1].ToLower()))
                                {
                                    isEM = true;
                                }
                            }
                        }
                        else
                        {
                            isEM = true;
                        }
                    }
                }
                if (isEM)
                {
                    // Date, service and user must all be set before connecting; otherwise the list
                    // shows only "---".
                    if (!string.IsNullOrEmpty(date) && !string.IsNullOrEmpty(serviceID) && !string.IsNullOrEmpty(empID))
                    {
                        string username = Common.DecryptKey(systemData.ImpersonateUser, Common.exchangeKey);
                        FSIExchangeConnector.EWSConnect conn = new FSIExchangeConnector.EWSConnect(username, Common.DecryptKey(systemData.ImpersonatePassword, Common.exchangeKey), username);
                        conn.ExchangeServerURL = systemData.ExchangeServerURL;
                        conn.ExchangeServerVersion = FSIExchangeConnector.ExchangeVer.Exchange2007_SP1;
                        FSIExchangeConnector.EWSResult eResult = conn.ConnectToServer();
                        if (eResult == FSIExchangeConnector.EWSResult.Success)
                        {
                            RService rs = new RService();
                            rs.PrimaryConnect = dbConnector.GetConnectionString();
                            // The slot length is 60 minutes unless a real service (ID above 0)
                            // supplies its Duration.
                            int duration = 60;
                            int tempServiceID = Convert.ToInt32(serviceID);
                            if (tempServiceID > 0)
                            {
                                ServiceDS sds = rs.GetService(tempServiceID);
                                duration = sds.Duration;
                            }

                            DateTime compDate = Convert.ToDateTime(date);
                            // Both ends stay at the 1900-01-01 sentinel when the user has no hours
                            // for that weekday, which leads to the "not available" item below.
                            DateTime workStart = new DateTime(1900, 1, 1, 0, 0, 0);
                            DateTime workEnd = new DateTime(1900, 1, 1, 0, 0, 0);

                            foreach (WorkingScheduleModel ws in um.WorkingHours)
                            {
                                if (ws.Day == compDate.DayOfWeek)
                                {
                                    if (!string.IsNullOrEmpty(ws.StarTime))
                                    {
                                        workStart = Convert.ToDateTime(ws.StarTime);
                                        workEnd = Convert.ToDateTime(ws.EndTime);
                                    }
                                }
                            }

                            if (workStart > new DateTime(1900, 1, 1, 0, 0, 0))
                            {
                                timeScheduledDD.Items.Add(new ListItem("--- select time ---", ""));
                                // Availability for the whole chosen date is fetched once and then
                                // checked for every candidate slot.
                                List<FSIExchangeConnector.EventItem> availData = conn.GetUserAvailability(um.Email, Convert.ToDateTime(dateScheduled.Text));
                                while (workStart <= workEnd)
                                {
                                    bool availSlot = true;
                                    DateTime endOfSlot = workStart.AddMinutes(duration);
                                    // loop thru each available and unavailable calendar entry
                                    foreach (FSIExchangeConnector.EventItem ei in availData)
                                    {
                                        // Busy, OutOfOffice and Tentative entries block a slot;
                                        // free entries are ignored. For an event from 10:00 to
                                        // 11:00 and a 60-minute service, 9:30 is blocked because
                                        // it ends at 10:30. 10:00 is blocked because it starts
                                        // inside the event. 9:00 and 11:00 stay available because
                                        // they only touch it.
                                        if (ei.Status == FSIExchangeConnector.EventStatus.Busy || ei.Status == FSIExchangeConnector.EventStatus.OutOfOffice || ei.Status == FSIExchangeConnector.EventStatus.Tentative)
                                        {
                                            // this is not a good date
                                            if (workStart.TimeOfDay >= ei.StartTime.TimeOfDay && workStart.TimeOfDay < ei.EndTime.TimeOfDay)
                                            {
                                                availSlot = false;
                                            }
                                            if (endOfSlot.TimeOfDay > ei.StartTime.TimeOfDay && endOfSlot.TimeOfDay < ei.EndTime.TimeOfDay)
                                            {
                                                availSlot = false;
                                            }
                                            if (ei.StartTime.TimeOfDay >= workStart.TimeOfDay && ei.StartTime.TimeOfDay < endOfSlot.TimeOfDay)
                                            {
                                                availSlot = false;
                                            }
                                        }

                                    } // end foreach ds
                                    if (availSlot)
                                    {
                                        ListItem li = new ListItem(workStart.ToString("hh:mm tt"));
                                        if (endOfSlot > workEnd)
                                        {
                                            li.Attributes["style"] = "color:#FFC300;";
                                        }
                                        timeScheduledDD.Items.Add(li);
                                    }
                                    workStart = workStart.AddMinutes(systemData.ApptSlotInterval);
                                } // end while
                            }
                            else
                            {
                                timeScheduledDD.Items.Add(new ListItem("--- not available on selected date ---", ""));
                            }
                        }
                        else
                        {
                            ShowDialogBox("Connection Failed", string.Format("Could not connect to Exchange server {0}.  Please check the master username/password in Administration->Integrations", systemData.ExchangeServerURL));
                        }
                    }
                    else
                    {
                        timeScheduledDD.Items.Add(new ListItem("---", ""));
                    }
                }
                else
                {
                    // The fallback keeps scheduling possible without calendar data, and passes
                    // edit mode so the edited request's own slot stays free.
                    ShowDialogBox("Scheduling Notice", "The selected user does not have an assigned Outlook email address or the email does not belong to the same domain as the configured Exchange server. &nbsp;This appointment will not sync with the user's calendar and the default time schedule will be displayed.");
                    bool isEdit = false;
                    if (this.ViewState["activeRequest"] != null)
                    {
                        isEdit = true;
                    }

                    LoadDefaultTimeSchedule(isEdit);
                }

                UpdatePanelAppointment.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        /// <summary>
        /// Builds a confirmation code from up to three uppercase letters of the last name, the
        /// uppercase first initial and the request ID. Request 57 for John Smith gives "SMIJ57",
        /// and for a last name of Li gives "LIJ57". The first name must have at least one
        /// character, or Substring throws and the error is rethrown with the method name.
        /// </summary>
        private string GenerateConfirmationID(int requestID, string firstName, string lastName)
        {
            try
            {
                string ln = "";
                string fn = "";
                if (lastName.Length >= 3)
                {
                    ln = lastName.Substring(0, 3);
                }
                else
                {
                    ln = lastName;
                }
                fn = firstName.Substring(0, 1);
                return string.Format("{0}{1}{2}", ln.ToUpper(), fn.ToUpper(), requestID);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion
	}
}
