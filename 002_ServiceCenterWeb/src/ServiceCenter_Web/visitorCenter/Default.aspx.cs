/*
 * Runs a web page for a visitor desk: it lists visitors checked in today at the signed-in user's
 * location, lists scheduled visits for a chosen date range and location, and adds, edits, deletes,
 * signs in and signs out visits through the classes R*-prefixed on one shared connection string.
 * Grid row events hand a visitor ID or row index to command handlers, which reload the grids, open
 * client dialogs by script name and may call SendAlert to push a notification and queue an email
 * to the host employee. State crosses postbacks in ViewState keys "visitDS" (the visit record
 * being edited or given a badge), "visitorID" (the visit whose badge is printed next) and "ral"
 * (rows whose names matched the list from FSRestrictedAccess). The field restrictedList links
 * LoadActiveVisitors to lstVisitors_RowDataBound within one request, so the list must be fetched
 * before the visitor grid binds. Badge labels are .xml files in the labels folder, listed in
 * lstFiles and used for printing on the client.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FM.WebSync.Server;
using FM;
using FM.WebSync;
using System.Web.Script.Serialization;
using System.Collections.Generic;


namespace ServiceCenter_Web.visitorCenter
{
    public partial class Default : PageBase_LoggedIn
    {
        /// <summary>
        /// Filled by LoadActiveVisitors just before lstVisitors binds and read once per row by
        /// lstVisitors_RowDataBound through SearchForName. As an ordinary page field it lasts for
        /// one request only, and every DataBind of lstVisitors in this page happens inside
        /// LoadActiveVisitors after the field is assigned.
        /// </summary>
        private List<GalsaRel.LobbyCentral.AppServer.Remoting.RestrictedAccessDS> restrictedList = null;

        /// <summary>
        /// Fills the dropdowns and both grids on the first request only; on postbacks the controls
        /// get their items and rows back from ViewState, and the handlers below reload the grids as
        /// needed.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The setup runs once per page visit, so changing the dropdown contents or the
                // default filters here has no effect on later postbacks.
                if (!IsPostBack)
                {
                    // The same location query binds both the add form's location list and the
                    // scheduled-visit filter; LoadLocations also preselects the session user's
                    // location in each.
                    LoadLocations(lstVisitLocation);
                    LoadLocations(scheduledLocation);
                    // Must run before any code reads lstEmployee.SelectedItem, because the
                    // sentinel items "0" and "-1" are added here and nowhere else.
                    LoadEmployees();
                    LoadLabelFiles();

                    // Relies on the session user's location being among the bound items; otherwise
                    // FindByValue returns null and the exception reaches the catch block.
                    scheduledLocation.Items.FindByValue(sessionUser.LocationID.ToString()).Selected = true;

                    // Both ends of the range default to today so that the text boxes match the
                    // initial scheduled load two lines below, which later searches and page
                    // changes read back from these boxes.
                    scheduledDateStart.Text = DateTime.Today.ToShortDateString();
                    scheduledDateEnd.Text = DateTime.Today.ToShortDateString();

                    // Page 0 of today's checked-in visitors; LoadActiveVisitors always filters on
                    // the session user's location, whatever date is given.
                    LoadActiveVisitors(0, DateTime.Today);
                    // Same range and location as the filter controls just set, so a later page
                    // change that re-reads those controls shows the same result set.
                    LoadScheduledVisitors(0, DateTime.Today, DateTime.Today, sessionUser.LocationID);
                    // The browser confirm returns false on cancel, which stops the postback, so
                    // LinkButton1_Click runs only after the user agrees.
                    LinkButton1.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this scheduled visit?');");
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Switches the add form between walk-in (index 0) and scheduled (any other index), the
        /// same index test cmdSubmitVisit_Click uses to choose which time fields to fill.
        /// </summary>
        protected void visitType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Walk-in: the schedule fields are hidden and emptied, and badge printing and the
                // badge number box are offered because the visitor is checked in on submit.
                if (visitType.SelectedIndex == 0)
                {
                    scheduledVisitPanel.Visible = false;
                    visitDate.Text = "";
                    visitTime.Text = "";
                    printVisitorBadge.Enabled = true;
                    this.lblBadgeNumber.Visible = true;
                    this.badgeNumber.Visible = true;
                }
                else
                {
                    // Scheduled: the date and time fields appear, while badge printing and the
                    // badge number are withdrawn because cmdSubmitVisit_Click stores an empty
                    // badge number for scheduled visits.
                    scheduledVisitPanel.Visible = true;
                    printVisitorBadge.Enabled = false;
                    this.lblBadgeNumber.Visible = false;
                    this.badgeNumber.Visible = false;
                }

                // The form sits in an UpdatePanel, so Update() is needed for the visibility
                // changes to be sent back in the asynchronous response.
                UpdatePanelVisitorAdd.Update();
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Puts the add/edit form back into new walk-in mode and also undoes what LoadVisitor sets
        /// for editing: disabled name and company boxes, the visible delete link and the
        /// meeting-with box.
        /// </summary>
        private void ClearVisitForm()
        {
            try
            {
                firstName.Text = "";
                lastName.Text = "";
                company.Text = "";
                visitDate.Text = "";
                visitTime.Text = "";

                // ClearSelection comes before setting an index because a DropDownList raises an
                // error when more than one item is marked Selected.
                lstEmployee.ClearSelection();
                // Index 0 is the "Not Applicable" entry with value "0" added first by
                // LoadEmployees.
                lstEmployee.SelectedIndex = 0;

                meetingWith.Text = "";
                // Index 0 is the walk-in choice, matching the defaults set in the rest of this
                // method.
                visitType.SelectedIndex = 0;
                // Cleared here so that the Selected flag set below on the user's location is the
                // only one in the list.
                lstVisitLocation.ClearSelection();
                scheduledVisitPanel.Visible = false;
                printVisitorBadge.Enabled = true;
                this.firstName.Enabled = true;
                this.lastName.Enabled = true;
                this.company.Enabled = true;
                // LinkButton1 deletes the visit held in ViewState and is shown only by LoadVisitor
                // while editing.
                this.LinkButton1.Visible = false;
                this.meetingWith.Visible = false;
                this.lblBadgeNumber.Visible = true;
                this.badgeNumber.Visible = true;
                this.badgeNumber.Text = "";
                this.visitReason.Text = "";

                //clear viewstate for edit
                ViewState["visitDS"] = null;

                // Follows the same rule as Page_Load: a null from FindByValue, when the user's
                // location is not listed, ends in the catch block.
                lstVisitLocation.Items.FindByValue(this.sessionUser.LocationID.ToString()).Selected = true;
                UpdatePanelVisitorAdd.Update();
            }
            catch (Exception ex)
            {
                // The pattern used throughout: the caught exception's message and stack trace are
                // folded into the text of a new exception prefixed with the declaring type and
                // method name, and the original is not attached as an inner exception.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Resets the form on the server before the client closes the dialog, so the next "New
        /// Visitor" dialog starts blank.
        /// </summary>
        protected void cancelVisitAdd_Click(object sender, EventArgs e)
        {
            try
            {
                this.ClearVisitForm();
                this.RunJQueryScript("closeVisitorAdd");
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Saves the add/edit form as a visit. An edit continues the record LoadVisitor left in
        /// ViewState; a new visit first resolves or creates the customer and company. The time
        /// fields and status then follow the visit type, the host choice decides how VisitReason is
        /// stored, the record is written, the host is alerted and the matching grid reloads.
        /// </summary>
        protected void cmdSubmitVisit_Click(object sender, EventArgs e)
        {
            try
            {
                // Each R* helper gets the page's connection string before any call, the same step
                // repeated before every data access in this page.
                RVisitor visitor = new RVisitor();
                visitor.PrimaryConnect = this.dbConnector.GetConnectionString();
                VisitorDS visitorDS;
                //pull from viewstate -- only if doing edits
                if (ViewState["visitDS"] != null)
                {
                    // "visitDS" is set by LoadVisitor for edits and by the cmdAssignBadge row
                    // command; ClearVisitForm and cmdAssign_Click reset it to null.
                    visitorDS = (VisitorDS)ViewState["visitDS"];
                }
                else
                {
                    visitorDS = new VisitorDS();
                }

                // A VisitorID of 0 means a new visit; an existing visit keeps its customer link,
                // and the name and company boxes, which LoadVisitor disables, are not read.
                if (visitorDS.VisitorID == 0)
                {
                    RCustomer customer = new RCustomer();
                    customer.PrimaryConnect = this.dbConnector.GetConnectionString();
                    // Looks up existing customers by first name, last name and company text, so a
                    // returning visitor is linked to the same customer record instead of a new
                    // one.
                    DataSet customerDS = customer.FindCustomersByCompany(firstName.Text, lastName.Text, company.Text);
                    DataView customerView = customerDS.Tables[0].DefaultView;

                    int customerID = 0;

                    if (customerView.Count > 0)
                    {
                        // With several matching rows the first row returned wins.
                        customerID = Convert.ToInt32(customerView[0]["customerID"]);
                    }
                    else
                    {
                        int companyID = 0;
                        RCompany com = new RCompany();
                        com.PrimaryConnect = this.dbConnector.GetConnectionString();
                        // A CompanyID of 0 from the lookup means no company of that name; a new
                        // company is written only when the company box is not empty.
                        CompanyDS comDS = com.GetCompany(company.Text);
                        // With an empty company box no company is written and the ID the lookup
                        // returned is used as is.
                        if (comDS.CompanyID == 0 && !company.Text.Equals(""))
                        {
                            comDS.CompanyName = company.Text;

                            // The return value of WriteCompany is used as the new company's ID for
                            // the customer below.
                            companyID = com.WriteCompany(comDS);
                        }
                        else
                        {
                            companyID = comDS.CompanyID;
                        }
                        //Write this new customer
                        CustomerDS custDS = new CustomerDS();
                        // Only the name and company come from the form; the remaining customer
                        // fields get empty strings.
                        custDS.FirstName = firstName.Text;
                        custDS.LastName = lastName.Text;
                        custDS.CompanyID = companyID;
                        custDS.Status = CustomerStatus.Active;
                        // 1900-01-01 serves on this page as the "no date" value, the same value
                        // LoadScheduledVisitors filters against.
                        custDS.DateOfBirth = new DateTime(1900, 1, 1);
                        custDS.Address = "";
                        custDS.City = "";
                        custDS.Country = "";
                        custDS.Email = "";
                        custDS.MiddleName = "";
                        custDS.Mobile = "";
                        custDS.Postal = "";
                        custDS.SocialSecurityNumber = "";
                        custDS.State = "";
                        custDS.Phone = "";
                        custDS.ScanID = "";
                        custDS.InternalCustomerID = "";

                        // The return value of WriteCustomer becomes the customer ID stored on the
                        // visit.
                        customerID = customer.WriteCustomer(custDS);
                    }
                    visitorDS.CustomerID = customerID;
                }

                //if walk in, set datetimes accordingly
                if (visitType.SelectedIndex == 0)
                {
                    // A walk-in has no scheduled time, is checked in at the current local time and
                    // takes that time as its visit date.
                    visitorDS.ScheduledDateTime = new DateTime(1900, 1, 1);
                    visitorDS.TimeIn = GetLocalDateTime();
                    visitorDS.VisitDate = visitorDS.TimeIn;
                    // The CheckedIn status is what LoadActiveVisitors filters on, so the new
                    // walk-in shows up in the active grid.
                    visitorDS.Status = (int)Common.VisitorStatusType.CheckedIn;

                    // The badge number is stored only for walk-ins; the scheduled branch stores an
                    // empty string.
                    visitorDS.BadgeNumber = badgeNumber.Text;
                }
                else
                {
                    // Convert.ToDateTime parses with the current culture; text it cannot parse
                    // raises a FormatException that reaches ThrowException, and nothing is
                    // written.
                    DateTime visDate = Convert.ToDateTime(visitDate.Text);
                    DateTime visTime = Convert.ToDateTime(visitTime.Text);

                    // Date parts come from the date box and hour and minute from the time box,
                    // with seconds forced to 0; for example a time of "2:30:45 PM" gives 14:30:00
                    // on the chosen day.
                    visitorDS.ScheduledDateTime = new DateTime(visDate.Year, visDate.Month, visDate.Day, visTime.Hour, visTime.Minute, 0);
                    // A scheduled visit has not started, so the visit date and time-in hold the
                    // 1900 "no date" value until SignInOut sets them.
                    visitorDS.VisitDate = new DateTime(1900, 1, 1);
                    visitorDS.TimeIn = new DateTime(1900, 1, 1);
                    visitorDS.Status = (int)Common.VisitorStatusType.Scheduled;
                    visitorDS.BadgeNumber = "";
                }

                // The location comes from the add form's list, not from the session user, so a
                // visit can be booked for another location.
                visitorDS.LocationID = Convert.ToInt32(lstVisitLocation.SelectedItem.Value);
                // Set on every save, including edits, so the current user is recorded as creator.
                visitorDS.CreatedBy = this.sessionUser.UserDS.UserID;

                // The value is one of three kinds from LoadEmployees: a user ID greater than 0,
                // "0" for Not Applicable or "-1" for an employee typed by hand.
                int userID = Convert.ToInt32(lstEmployee.SelectedItem.Value);

                if (userID > 0)
                {
                    visitorDS.HostEmployee = userID;
                    visitorDS.VisitReason = visitReason.Text;
                }
                else if (userID == -1)
                { //integer is used as a text string so AppServer doesn't treat it as a default null value which means -1.
                    // The free-text host is packed in front of the reason with a '|'; for example
                    // "Sales" and "Demo" give "Sales|Demo", which both grids' RowDataBound
                    // handlers and LoadVisitor split apart again.
                    visitorDS.HostEmployee = -1;
                    visitorDS.VisitReason = meetingWith.Text + "|" + visitReason.Text;
                }
                else
                {
                    visitorDS.HostEmployee = 0;
                    visitorDS.VisitReason = visitReason.Text;
                }

                // Time seen and time out are reset to the "no date" value on every save, edits
                // included, which keeps the visit matching the timeOut filter in
                // LoadScheduledVisitors.
                visitorDS.TimeSeen = new DateTime(1900, 1, 1);
                visitorDS.TimeOut = new DateTime(1900, 1, 1);

                // A positive result counts as success and is used below as the visit ID for badge
                // printing.
                int result = visitor.WriteVisit(visitorDS);

                // The alert is sent before the result is checked; SendAlert itself acts only for a
                // host ID above 0 on a walk-in, so scheduled visits and the 0 and -1 host choices
                // send nothing.
                bool checkedIn = visitType.SelectedIndex == 0 ? true : false;

                //send alert to any hosts if walk-in visit
                this.SendAlert(visitorDS.LocationID, String.Format("{0} {1}", firstName.Text, lastName.Text), company.Text, visitReason.Text, userID, checkedIn);

                // The dialog is closed and the form cleared only on success; on failure the
                // entered values stay for another try.
                if (result > 0)
                {
                    this.RunJQueryScript("closeVisitorAdd");
                    this.ShowActionMessage("Record created");

                    if (visitType.SelectedIndex == 0)
                    {
                        // Reloads page 0 of the active grid, which always shows the session user's
                        // location.
                        LoadActiveVisitors(0, this.GetLocalDateTime());
                    }
                    else
                    {
                        // Keeps the scheduled grid's current page and date range but filters by
                        // the location chosen in the add form.
                        this.LoadScheduledVisitors(lstScheduled.PageIndex, Convert.ToDateTime(scheduledDateStart.Text), Convert.ToDateTime(scheduledDateEnd.Text), Convert.ToInt32(lstVisitLocation.SelectedItem.Value));
                    }

                    // PrintBadge does not print by itself; it stores the ID and opens the badge
                    // dialog, and printing happens in cmdPrintBadge_Click.
                    if (printVisitorBadge.Checked)
                    {
                        this.PrintBadge(result);
                    }

                    // Clearing last also nulls ViewState "visitDS", so the next submit creates a
                    // new visit rather than updating this one.
                    this.ClearVisitForm();
                }
                else
                {
                    this.ShowDialogBox("Error", "Could not create visit");
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// First step of two-step badge printing: the visit ID is kept in ViewState across the
        /// postback that cmdPrintBadge_Click handles after the user picks a label in the dialog
        /// opened here.
        /// </summary>
        private void PrintBadge(int visitorID)
        {
            try
            {
                // Each call overwrites the stored ID, so the badge printed is the one for the
                // visit whose dialog was opened last.
                this.ViewState["visitorID"] = visitorID;
                this.RunJQueryScript("showBadgePrint", "", false);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Sends a realtime notification to all hosts
        /// </summary>
        private void SendAlert(int locationID, string name, string companyName, string reason, int userID, bool checkedIn)
        {
            // Despite the summary, notifies the single host given by userID and only when
            // checkedIn is true; SignInOut's check-out call passes 0 and false and so does nothing
            // here.
            try
            {
                // Both conditions must hold: a host user ID above 0 (so neither Not Applicable nor
                // a typed-in host) and a visitor who is actually checked in.
                if (userID > 0 & checkedIn)
                {
                    FM.WebSync.Publisher publisher = new FM.WebSync.Publisher(String.Format("{0}", Common.GetWSClientPath()));

                    publisher.OnHttpRequestCreated += new SingleAction<HttpRequestCreatedArgs>(
                        (HttpRequestCreatedArgs e) =>
                        {
                            // With Windows sign-on, requests created by this publisher carry the
                            // credentials of the process's current security context.
                            if (this.sessionUser.SignOnMethod == SessionUser.SignOnMethodType.Windows)
                            {
                                e.Request.Credentials = CredentialCache.DefaultCredentials;
                            }
                        });

                    // The host, location and visitor name travel in this message object, which is
                    // serialized to JSON for the server-side push below.
                    AppointmentSenderDS trafficMsg = new AppointmentSenderDS();
                    trafficMsg.QueueID = -850;
                    trafficMsg.LocationID = locationID;
                    trafficMsg.UserID = userID;
                    trafficMsg.RequestID = 0;
                    trafficMsg.CustomerName = name;
                    trafficMsg.NotifyType = 3;

                    // JavaScriptSerializer writes the object's public properties as a JSON string.
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    String payload = js.Serialize(trafficMsg);

                    // Config value "0" publishes from the server on a per-location channel, for
                    // example "/location7" for location 7; any other value sends the same details
                    // to the browser's sendAppointmentCheckInAlert script.
                    if (Common.GetConfigValue("notificationPushMethod").Equals("0"))
                    {
                        // The channel name is built from the location ID, so only listeners on
                        // that location's channel receive the message.
                        string channel = String.Format("/location{0}", locationID);
                        WebSyncServer.Publish(channel, payload);
                    }
                    else
                    {
                        // JavaScriptStringEncode escapes quotes and backslashes so the visitor
                        // name stays one string literal inside the generated script call; the JSON
                        // payload is not used on this path.
                        this.RunJQueryScript("sendAppointmentCheckInAlert", String.Format("{0},{1},{2},'{3}',{4}, '{5}'", userID, locationID, 0,
                          HttpUtility.JavaScriptStringEncode(name), 3, String.Format("/location{0}", locationID)), false);
                    }

                    //notify employee via email
                    RUser user = new RUser();
                    user.PrimaryConnect = this.dbConnector.GetConnectionString();
                    // The host's user record supplies the email address for the second
                    // notification.
                    UserModel usermodel = user.GetUser(userID);

                    // No email is sent when the host has no address; the push above has already
                    // gone out.
                    if (!String.IsNullOrEmpty(usermodel.Email))
                    {
                        // The mail goes out on a separate thread so the request does not wait for
                        // delivery.
                        AsyncMailManager mailManager = new AsyncMailManager();
                        mailManager.Recipients = new ArrayList();
                        mailManager.Recipients.Add(usermodel.Email);
                        mailManager.Body = String.Format("{0} with {1} has signed into LobbyCentral.  Reason for visit:  {2}  ", name, companyName, reason);
                        mailManager.FriendlyName = "LobbyCentral";
                        mailManager.SendAsHTML = false;
                        mailManager.DBConnector = this.dbConnector;
                        mailManager.Subject = String.Format("Visitor Check-In Notification: {0}", name);
                        // HttpContext.Current is not set on a newly started thread, so the
                        // request's context is handed to the manager here.
                        mailManager.CurrentContext = HttpContext.Current;
                        //Create the thread that will process the emails from the queue
                        Thread processingThread = new Thread(new ThreadStart(mailManager.SendMail));
                        // The manager is given its own thread object before the thread starts.
                        mailManager.ProcessingThread = processingThread;
                        processingThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure while alerting is logged and not rethrown, so a failed push or
                // email never undoes the visit save or sign-in that called this method.
                PageBase.log.Error(ex);
            }
        }

        /// <summary>
        /// Fills the host dropdown with active users sorted by first then last name, framed by two
        /// sentinel items whose values "0" and "-1" drive cmdSubmitVisit_Click,
        /// lstEmployee_SelectedIndexChanged and both grids' host column.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                RUser user = new RUser();
                user.PrimaryConnect = this.dbConnector.GetConnectionString();
                DataTable ds = user.GetUsers(UserStatusType.Active);
                DataView dv = ds.DefaultView;
                // The sort is applied to the view, so items are added in name order, not database
                // order.
                dv.Sort = "firstName, lastName";

                // Value "0" stores HostEmployee 0, for which no notification is sent.
                lstEmployee.Items.Add(new ListItem("Not Applicable", "0"));

                foreach (DataRowView drv in dv)
                {
                    lstEmployee.Items.Add(new ListItem(drv["firstName"].ToString() + " " + drv["lastName"].ToString(), drv["userID"].ToString()));
                }

                // Value "-1" makes the meeting-with box appear and packs its text into
                // VisitReason; no notification is sent because SendAlert needs an ID above 0.
                lstEmployee.Items.Add(new ListItem("Other Employee (notification not sent)", "-1"));
                lstEmployee.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Binds the given dropdown to all locations sorted by name, value being the location ID,
        /// then marks the session user's location as selected.
        /// </summary>
        private void LoadLocations(DropDownList list)
        {
            try
            {
                RLocation loc = new RLocation();
                loc.PrimaryConnect = this.dbConnector.GetConnectionString();
                DataTable ds = loc.GetLocations();
                DataView dv = ds.DefaultView;
                // The sort is applied to the view before binding, so items appear alphabetically
                // by location name.
                dv.Sort = "locationName";

                list.DataSource = dv;
                list.DataTextField = "locationName";
                list.DataValueField = "locationID";
                list.DataBind();
                
                // The session user is read straight from Session here rather than through
                // sessionUser.
                ListItem selectedLocation = list.Items.FindByValue(((SessionUser)Session["sessionUser"]).LocationID.ToString());

                // When the user's location is not among the bound items nothing is marked selected
                // and the list keeps its default first item.
                if (selectedLocation != null)
                    selectedLocation.Selected = true;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Opens the client add dialog with the title "New Visitor" and puts the cursor in the
        /// first-name box.
        /// </summary>
        protected void addSchedule_Click(object sender, EventArgs e)
        {
            // The title is passed already wrapped in single quotes because the argument string is
            // inserted into the generated script call.
            this.RunJQueryScript("showVisitorAdd", "'New Visitor'", false);
            this.SetAjaxFocus(this.firstName);
        }

        /// <summary>
        /// A new search always starts at page 0, since the new range may have fewer pages than the
        /// page shown.
        /// </summary>
        protected void cmdSearchScheduled_Click(object sender, EventArgs e)
        {
            try
            {
                // Unparsable date text raises a FormatException that reaches ThrowException, and
                // the grid keeps its previous rows.
                this.LoadScheduledVisitors(0, Convert.ToDateTime(scheduledDateStart.Text), Convert.ToDateTime(scheduledDateEnd.Text), Convert.ToInt32(scheduledLocation.SelectedItem.Value));
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Rebinds the checked-in grid for one day at the session user's location, refreshing the
        /// name list and clearing earlier match results first so lstVisitors_RowDataBound rebuilds
        /// them from scratch.
        /// </summary>
        private void LoadActiveVisitors(int pageIndex, DateTime loadDate)
        {
            try
            {
                //attempt to retrieve RAL first
                try
                {
                    FSRestrictedAccess fsra = new FSRestrictedAccess();
                    fsra.PrimaryConnect = this.dbConnector.GetConnectionString();
                    // Fetched on every load, before binding, because the row handler matches each
                    // visitor against this list during DataBind.
                    restrictedList = fsra.GetRestrictedList();

                    // The matched-row list and the page-level alert are reset here; RowDataBound
                    // adds rows back and shows the alert again only when a row matches.
                    ViewState["ral"] = null;
                    flaggedCustomerAlert.Visible = false;
                    UpdatePanelAlert.Update();

                    RVisitor visitor = new RVisitor();
                    visitor.PrimaryConnect = this.dbConnector.GetConnectionString();

                    // Start and end are both loadDate, so one day is queried; the location always
                    // comes from the session user.
                    DataTable ds = visitor.GetVisitors(loadDate, loadDate, this.sessionUser.LocationID);
                    DataView dv = ds.DefaultView;
                    // The filter keeps only checked-in visits, so scheduled and checked-out visits
                    // of the same day drop out of the grid.
                    dv.RowFilter = "status = " + (int)Common.VisitorStatusType.CheckedIn;
                    lstVisitors.DataSource = dv;
                    // The page index is set before DataBind so the bind renders the requested
                    // page.
                    lstVisitors.PageIndex = pageIndex;
                    lstVisitors.DataBind();
                }
                catch (Exception ex)
                {
                    this.ThrowException(ex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Rebinds the scheduled grid for the given range and location, keeping only visits still
        /// scheduled that have a real scheduled time and no time-out.
        /// </summary>
        private void LoadScheduledVisitors(int pageIndex, DateTime startDate, DateTime endDate, int locationID)
        {
            try
            {
                RVisitor visitor = new RVisitor();
                visitor.PrimaryConnect = this.dbConnector.GetConnectionString();

                DataTable ds = visitor.GetVisitors(startDate, endDate, locationID);
                DataView dv = ds.DefaultView;
                // The 1900-01-01 comparisons use the "no date" value the page writes: a timeOut
                // still at that value means not closed, and a scheduledDateTime after it means a
                // real time was given.
                dv.RowFilter = "status=" + (int)Common.VisitorStatusType.Scheduled + " AND timeOut='1/1/1900' AND scheduledDateTime > '1/1/1900'";

                lstScheduled.DataSource = dv;
                lstScheduled.PageIndex = pageIndex;
                lstScheduled.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Paging re-runs the query from the current filter controls, so a change to those boxes
        /// made without pressing search also takes effect here.
        /// </summary>
        protected void lstScheduled_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                this.LoadScheduledVisitors(e.NewPageIndex, Convert.ToDateTime(scheduledDateStart.Text), Convert.ToDateTime(scheduledDateEnd.Text), Convert.ToInt32(scheduledLocation.SelectedItem.Value));
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// RowCreated runs whenever rows are rebuilt, on postbacks from ViewState too, so the
        /// command argument is in place before lstVisitors_RowCommand reads it.
        /// </summary>
        protected void lstVisitors_RowCreated(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Cell 0's Controls[3] is the warning button that lstVisitors_RowDataBound
                    // hides for rows without a name match.
                    ImageButton button = (ImageButton)e.Row.Cells[0].Controls[3];
                    // The row index travels as the command argument, and lstVisitors_RowCommand
                    // maps it to a visitor ID through DataKeys.
                    button.CommandArgument = e.Row.RowIndex.ToString();
                    // The click blocks the page client-side; lstVisitors_RowCommand unblocks it in
                    // its finally block.
                    button.Attributes.Add("onclick", "$.blockUI()");
                    button.CausesValidation = false;
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Reloads the requested page for the current date, using DateTime.Now rather than
        /// GetLocalDateTime.
        /// </summary>
        protected void lstVisitors_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                this.LoadActiveVisitors(e.NewPageIndex, DateTime.Now);
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Handles the scheduled grid's row buttons: sign-in checks the visit in and reloads the
        /// grid, and edit loads the visit into the add form in edit mode.
        /// </summary>
        protected void lstScheduled_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // Page commands are left to lstScheduled_PageIndexChanging; their command argument
                // is a page name, not a row index.
                if (!e.CommandName.Equals("Page"))
                {
                    int index = Convert.ToInt32(e.CommandArgument);
                    // The command argument is the row index within the current page, and DataKeys
                    // at that index gives the visitor ID.
                    int visitorID = Convert.ToInt32(lstScheduled.DataKeys[index].Value);

                    switch (e.CommandName)
                    {
                        case "cmdSignIn":
                            this.SignInOut(visitorID, Common.VisitorStatusType.CheckedIn, lstScheduled.Rows[index].Cells[2].Text); //cells[2] = lastName
                            // After sign-in the visit's status is no longer Scheduled, so the
                            // reload removes it from this grid while SignInOut has already put it
                            // in the active grid.
                            LoadScheduledVisitors(lstScheduled.PageIndex, Convert.ToDateTime(scheduledDateStart.Text), Convert.ToDateTime(scheduledDateEnd.Text), Convert.ToInt32(scheduledLocation.SelectedItem.Value)); 
                            break;
                        case "cmdEdit":
                            // LoadVisitor stores the record in ViewState and fills the form before
                            // the client dialog opens with the title "Edit Visitor".
                            this.LoadVisitor(visitorID);
                            this.RunJQueryScript("showVisitorAdd", "'Edit Visitor'", false);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Adjusts each scheduled row: the sign-in link is hidden for visits scheduled on a day
        /// before today, and the host column shows the employee name or the typed-in host name.
        /// </summary>
        protected void lstScheduled_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Only the date part is compared; a visit scheduled for earlier today keeps
                    // its sign-in link, while one from yesterday loses it.
                    if (Convert.ToDateTime(GetGridDataValue(e, "scheduledDateTime")).Date < DateTime.Today.Date)
                    {
                        LinkButton cmdSignIn = (LinkButton)e.Row.Cells[6].Controls[0];
                        cmdSignIn.Visible = false;
                    }

                    // Host 0 (Not Applicable) leaves the cell as bound; the two branches below
                    // replace it.
                    int employee = Convert.ToInt32(GetGridDataValue(e, "hostEmployee"));

                    if (employee > 0)
                    {
                        e.Row.Cells[4].Text = HttpUtility.HtmlEncode(GetGridDataValue(e, "employeeName").ToString());
                    }
                    else if (employee == -1)
                    {
                        // Reads the "host|reason" text packed by cmdSubmitVisit_Click and shows
                        // only the host part.
                        string reason = GetGridDataValue(e, "visitReason").ToString();
                        string[] unpacked = reason.Split('|');
                        string siblingText = "";

                        if (unpacked.Length == 2) //backward compatibility
                        {
                            siblingText = unpacked[0];
                        }

                        // A value without exactly one '|', for example "Sales|Demo|Q&A" with three
                        // parts, leaves the host cell empty. The text is encoded because Cell.Text
                        // is rendered as raw HTML.
                        e.Row.Cells[4].Text = HttpUtility.HtmlEncode(siblingText);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Handles the active grid's row buttons: sign-out, badge print, full-size photo, badge
        /// assignment and viewing name matches. The finally block removes the client-side block set
        /// up in lstVisitors_RowCreated.
        /// </summary>
        protected void lstVisitors_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // The comparison is case-insensitive, so any casing of the paging command is left
                // to lstVisitors_PageIndexChanging.
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    if (!e.CommandName.Equals(""))
                    {
                        int visitorID = 0;

                        // The photo button carries the visitor ID itself (set in
                        // lstVisitors_RowDataBound), while the other buttons carry a row index.
                        if (e.CommandName.Equals("showImage"))
                        {
                            visitorID = Convert.ToInt32(e.CommandArgument);
                        }
                        else
                        {
                            // Row index to visitor ID through DataKeys, the same mapping the
                            // scheduled grid uses.
                            visitorID = Convert.ToInt32(lstVisitors.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
                        }

                        // A photo button on a row without an image carries "0", so clicking it
                        // falls through here and does nothing.
                        if (visitorID > 0)
                        {
                            switch (e.CommandName)
                            {
                                case "cmdSignout":
                                    this.SignInOut(visitorID, Common.VisitorStatusType.CheckedOut, "");
                                    break;
                                case "cmdPrint":
                                    this.PrintBadge(visitorID);
                                    break;
                                case "showImage":
                                    this.ShowImage(visitorID);
                                    break;
                                case "cmdAssignBadge":
                                    RVisitor visitor = new RVisitor();
                                    visitor.PrimaryConnect = this.dbConnector.GetConnectionString();

                                    // The visit is loaded fresh so the badge dialog shows the
                                    // stored badge number.
                                    VisitorDS visitorDS = visitor.GetVisitor(visitorID);

                                    // Kept in ViewState for cmdAssign_Click, which writes the new
                                    // badge number onto this record.
                                    ViewState["visitDS"] = visitorDS;

                                    this.reassignBadgeNumber.Text = visitorDS.BadgeNumber;
                                    UpdatePanelBadgeAssignment.Update();

                                    // The modal opens after its UpdatePanel is refreshed so it
                                    // shows the current badge number.
                                    this.OpenModal("assign-badge");
                                    break;
                                case "viewFlagRecord":
                                    this.ViewFlagRecord(visitorID);
                                    break;

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
            finally
            {
                // Runs on success and on error, so the page never stays blocked after a row click.
                this.UnblockUI();
            }
        }

        /// <summary>
        /// Prepares each active row: host column text, sign-out confirmation, photo thumbnail and
        /// the name match against restrictedList. Matches are gathered in ViewState "ral" for
        /// ViewFlagRecord, and the page alert is shown when any row matches.
        /// </summary>
        protected void lstVisitors_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string firstName = GetGridDataValue(e, "firstName").ToString();
                    string middleName = GetGridDataValue(e, "middleName").ToString();
                    string lastName = GetGridDataValue(e, "lastName").ToString();
                    int employee = Convert.ToInt32(GetGridDataValue(e, "hostEmployee"));

                    // Same host-column rules as lstScheduled_RowDataBound, here in cell 5.
                    if (employee > 0)
                    {
                        e.Row.Cells[5].Text = HttpUtility.HtmlEncode(GetGridDataValue(e, "employeeName").ToString());
                    }
                    else if (employee == -1)
                    {
                        // Shows the typed-in host from "host|reason" and leaves the cell empty
                        // unless the split gives exactly two parts.
                        string reason = GetGridDataValue(e, "visitReason").ToString();
                        string[] unpacked = reason.Split('|');
                        string siblingText = "";

                        if (unpacked.Length == 2) //backward compatibility
                        {
                            siblingText = unpacked[0];
                        }

                        e.Row.Cells[5].Text = HttpUtility.HtmlEncode(siblingText);
                    }

                    //setup modal
                    LinkButton cmdSignout = (LinkButton)e.Row.Cells[7].Controls[0];
                    // The visitor's names are escaped for a JavaScript string, and a cancel in the
                    // browser stops the sign-out postback.
                    cmdSignout.Attributes.Add("onclick", String.Format("return confirm('Sign out {0} {1}?');", HttpUtility.JavaScriptStringEncode(firstName), HttpUtility.JavaScriptStringEncode(lastName)));

                    // Cell 0's Controls[1] is the photo button; its command name is what
                    // lstVisitors_RowCommand switches on.
                    ImageButton img = (ImageButton)e.Row.Cells[0].Controls[1];
                    img.CommandName = "showImage";

                    object imageData = GetGridDataValue(e, "imageData");

                    // A database null means no photo, handled in the else branch.
                    if (imageData != DBNull.Value)
                    {
                        img.CommandArgument = GetGridDataValue(e, "visitorID").ToString();
                        // Each row with a photo overwrites this session entry, so after binding it
                        // holds the image of the last such row bound.
                        Session["imageData"] = imageData;
                        img.ImageUrl = String.Format("~/handlers/ImageRender.ashx?src=visitor&index={0}&fullsize=false&height=125&width=125", GetGridDataValue(e, "visitorID"));
                    }
                    else
                    {
                        // Rows without a photo get the stock image and command argument "0", which
                        // lstVisitors_RowCommand ignores.
                        img.ImageUrl = "~/images/visitor.gif";
                        img.CommandArgument = "0";
                    }

                    //RAL Check:
                    bool hasBeenFlagged = false;

                    FSRestrictedAccess fsra = new FSRestrictedAccess();
                    // Matching is done by SearchForName on first and last name against the list
                    // loaded in LoadActiveVisitors.
                    List<RestrictedAccessDS> matches = fsra.SearchForName(firstName, lastName, restrictedList);

                    if (matches.Count > 0)
                    {
                        // The row counts as matched whenever at least one entry is found.
                        hasBeenFlagged = true;

                        //add to arraylist
                        List<RARecord> ril = (List<RARecord>)ViewState["ral"];

                        if (ril == null)
                            ril = new List<RARecord>();

                        RARecord rec = new RARecord();
                        // The record is keyed by visitor ID, the same ID the warning button's row
                        // command gives to ViewFlagRecord.
                        rec.RequestID = GetGridDataIntValue(e, "visitorID");
                        rec.FirstName = firstName;
                        rec.LastName = lastName;
                        // The hit count decides what ViewFlagRecord shows: more than one hit opens
                        // the list of matches, and exactly one opens that single entry.
                        rec.Hits = matches.Count;

                        // The entry's UID is kept only when there is exactly one match; with
                        // several, LoadRARecords looks the entries up again by name.
                        if (matches.Count == 1)
                        {
                            rec.UID = matches[0].UID;
                        }

                        ril.Add(rec);

                        // Written back after each addition so the list, begun empty by
                        // LoadActiveVisitors, survives to the postback that views a match.
                        ViewState["ral"] = ril;
                    }

                    // Rows without a match lose their warning button, which lstVisitors_RowCreated
                    // wired as the "viewFlagRecord" command.
                    if (!hasBeenFlagged)
                    {
                        ImageButton imgWarning = (ImageButton)e.Row.Cells[0].Controls[3];
                        imgWarning.Visible = false;
                    }
                    else
                    {
                        // Any matched row shows the page-level alert; LoadActiveVisitors hides it
                        // again before the next bind.
                        this.flaggedCustomerAlert.Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Points the dialog image at the full-size render of the visitor's photo, refreshes its
        /// panel and opens it with the client script.
        /// </summary>
        private void ShowImage(int visitorID)
        {
            try
            {
                // The visitor ID goes into the handler's query string, with fullsize=true for the
                // large image.
                this.visitorImage.ImageUrl = String.Format("~/handlers/ImageRender.ashx?src=visitor&index={0}&fullsize=true", visitorID);

                this.UpdatePanelImage.Update();

                // The panel is refreshed first so the dialog opens with the new image address.
                this.RunJQueryScript("openImage");
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Loads the visit, stamps check-in or check-out times, saves it, reloads the active grid
        /// and, on check-in only, alerts the host. The name parameter is used only for that alert.
        /// </summary>
        private void SignInOut(int visitorID, Common.VisitorStatusType status, string name)
        {
            try
            {
                RVisitor visitor = new RVisitor();
                visitor.PrimaryConnect = this.dbConnector.GetConnectionString();
                // The stored record is reloaded so that only the time and status fields change.
                VisitorDS visitorDS = visitor.GetVisitor(visitorID);

                // Check-out sets only the time-out; the time-in recorded at check-in is kept.
                if (status == Common.VisitorStatusType.CheckedOut)
                {
                    visitorDS.TimeOut = this.GetLocalDateTime();
                }
                else
                {
                    // Check-in uses the current local time for both the visit date and time-in and
                    // resets time-out, so the visit passes the checked-in filter of
                    // LoadActiveVisitors for today.
                    visitorDS.VisitDate = this.GetLocalDateTime();
                    visitorDS.TimeIn = this.GetLocalDateTime();
                    visitorDS.TimeOut = new DateTime(1900, 1, 1);
                }

                visitorDS.Status = (int)status;

                visitor.WriteVisit(visitorDS);

                // Page 0 of today's checked-in visitors, so a signed-out visitor drops off and a
                // signed-in one appears.
                this.LoadActiveVisitors(0, this.GetLocalDateTime());

                // On check-in the host from the visit record is alerted, with the company taken
                // from the add form's company box rather than from the visit.
                if (status == Common.VisitorStatusType.CheckedIn)
                {
                    //send alert to any hosts; only if checking in
                    this.SendAlert(visitorDS.LocationID, name, company.Text, visitorDS.VisitReason, visitorDS.HostEmployee, true);
                }
                else
                {
                    // Passing host 0 and checkedIn false makes SendAlert return without sending
                    // anything.
                    this.SendAlert(visitorDS.LocationID, "", "", "", 0, false);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Fills the add form from a stored visit for editing, disables the name and company boxes
        /// and shows the delete link. It leaves the record in ViewState, where cmdSubmitVisit_Click
        /// updates it and LinkButton1_Click deletes it.
        /// </summary>
        private void LoadVisitor(int visitorID)
        {
            try
            {
                RVisitor visitor = new RVisitor();
                visitor.PrimaryConnect = this.dbConnector.GetConnectionString();
                VisitorDS visitorDS = visitor.GetVisitor(visitorID);

                // A VisitorID of 0 means the lookup found nothing, and the error dialog is shown
                // instead.
                if (visitorDS.VisitorID > 0)
                {
                    //store record to viewstate
                    ViewState["visitDS"] = visitorDS;

                    //load from customer record
                    RCustomer customer = new RCustomer();
                    customer.PrimaryConnect = this.dbConnector.GetConnectionString();
                    // Name and company come from the linked customer record, not from the visit.
                    CustomerDS customerDS = customer.GetCustomer(visitorDS.CustomerID);

                    // A customer without a company leaves the company box unchanged.
                    if (customerDS.CompanyID > 0)
                    {
                        RCompany com = new RCompany();
                        com.PrimaryConnect = this.dbConnector.GetConnectionString();
                        this.company.Text = com.GetCompany(customerDS.CompanyID).CompanyName;
                    }

                    this.firstName.Text = customerDS.FirstName;
                    this.lastName.Text = customerDS.LastName;

                    // Editing keeps the visit's customer link, so name and company cannot be
                    // changed here; ClearVisitForm enables them again.
                    firstName.Enabled = false;
                    lastName.Enabled = false;
                    company.Enabled = false;

                    // Only scheduled visits are edited from here, so the date and time boxes are
                    // filled from the scheduled time and re-parsed on submit.
                    this.visitType.SelectedIndex = 1; //scheduled
                    this.visitDate.Text = visitorDS.ScheduledDateTime.ToShortDateString();
                    this.visitTime.Text = visitorDS.ScheduledDateTime.ToShortTimeString();

                    // Undoes the "host|reason" packing from cmdSubmitVisit_Click.
                    string[] unpacked = visitorDS.VisitReason.Split('|');

                    // For a typed-in host, "Sales|Demo" puts "Sales" in meeting-with and "Demo" in
                    // the reason; text with no '|' goes entirely into the reason and meeting-with
                    // stays empty.
                    if (visitorDS.HostEmployee == -1)
                    {
                        this.meetingWith.Text = unpacked.Length > 1 ? unpacked[0] : "";
                        this.visitReason.Text = unpacked.Length > 1 ? unpacked[1] : unpacked[0];
                        this.meetingWith.Visible = true;
                    }
                    else
                    {
                        // For a listed host only the text before any '|' is shown as the reason.
                        this.visitReason.Text = unpacked[0];
                        this.SetDropDownListSelection(visitorDS.HostEmployee.ToString(), lstEmployee);
                    }
                    
                    this.scheduledVisitPanel.Visible = true;
                    // Selects the visit's own location, which may differ from the user's.
                    this.SetDropDownListSelection(visitorDS.LocationID.ToString(), lstVisitLocation);

                    // The delete link appears only in edit mode; its click handler relies on
                    // ViewState "visitDS" set above.
                    LinkButton1.Visible = true;
                    this.UpdatePanelVisitorAdd.Update();
                }
                else
                {
                    this.ShowDialogBox("Error", "Could not retrieve visitor record");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Deletes the visit loaded by LoadVisitor, then clears and closes the form and reloads the
        /// scheduled grid from page 0.
        /// </summary>
        protected void LinkButton1_Click(object sender, EventArgs e)
        {
            try
            {
                RVisitor visitor = new RVisitor();
                visitor.PrimaryConnect = this.dbConnector.GetConnectionString();

                //pull from viewstate
                VisitorDS visitorDS = (VisitorDS)ViewState["visitDS"];

                // When no visit is in ViewState the cast yields null and the exception reaches
                // ThrowException.
                visitor.DeleteVisit(visitorDS.VisitorID);

                this.ShowActionMessage("Visit removed");
                this.ClearVisitForm();
                this.RunJQueryScript("closeVisitorAdd");
                // Starts at page 0 because the deletion can shorten the list below the current
                // page.
                this.LoadScheduledVisitors(0, Convert.ToDateTime(scheduledDateStart.Text), Convert.ToDateTime(scheduledDateEnd.Text), Convert.ToInt32(scheduledLocation.SelectedItem.Value));
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Shows the meeting-with box, with the cursor in it, only for the "-1" entry, whose text
        /// cmdSubmitVisit_Click packs into VisitReason.
        /// </summary>
        protected void lstEmployee_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Value "-1" is the "Other Employee" item added last by LoadEmployees.
                if (lstEmployee.SelectedValue.Equals("-1"))
                {
                    meetingWith.Visible = true;
                    this.SetAjaxFocus(meetingWith);
                }
                else
                {
                    meetingWith.Visible = false;
                }

                UpdatePanelVisitorAdd.Update();
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Closes the badge dialog without printing; the ID stored by PrintBadge stays in ViewState
        /// until the next PrintBadge call.
        /// </summary>
        protected void cancelprint_Click(object sender, EventArgs e)
        {
            CloseModal("visitor-badge");
        }

        /// <summary>
        /// Second step of badge printing: gathers the visitor's name, company, host name, time-in,
        /// photo and chosen label file for the visit stored by PrintBadge, and passes them to the
        /// client printBadge script.
        /// </summary>
        protected void cmdPrintBadge_Click(object sender, EventArgs e)
        {
            try
            {
                // A missing ViewState entry converts to 0.
                int visitorID = Convert.ToInt32(this.ViewState["visitorID"]);

                RVisitor visitor = new RVisitor();
                visitor.PrimaryConnect = this.dbConnector.GetConnectionString();

                VisitorDS visitorDS =    visitor.GetVisitor(visitorID);

                RCustomer customer = new RCustomer();
                customer.PrimaryConnect = this.dbConnector.GetConnectionString();
                CustomerDS customerDS = customer.GetCustomer(visitorDS.CustomerID);

                string cusCompany = "";
                string userFullName = "";

                // The host name is looked up only for a listed employee; Not Applicable and
                // typed-in hosts print an empty host name.
                if (visitorDS.HostEmployee > 0)
                {
                    RUser usr = new RUser();
                    usr.PrimaryConnect = this.dbConnector.GetConnectionString();
                    userFullName = usr.GetUserFullname(visitorDS.HostEmployee);
                }

                // A customer without a company prints an empty company name.
                if (customerDS.CompanyID > 0)
                {
                    RCompany com = new RCompany();
                    com.PrimaryConnect = this.dbConnector.GetConnectionString();
                    CompanyDS comDS = com.GetCompany(customerDS.CompanyID);
                    cusCompany = comDS.CompanyName;
                }

                String base64image = "";

                // The photo is sent as a Base64 string; its characters include no quotes, so it
                // needs no escaping inside the quoted argument.
                if (visitorDS.ImageData != null)
                {
                    base64image = Convert.ToBase64String(visitorDS.ImageData, Base64FormattingOptions.None);
                }

                // Every text argument is escaped for a single-quoted JavaScript string. The
                // label's file name comes from lstFiles, whose SelectedItem is null when no .xml
                // label exists, and that exception reaches ThrowException.
                RunJQueryScript("printBadge", "'" + HttpUtility.JavaScriptStringEncode(cusCompany) + "','" + HttpUtility.JavaScriptStringEncode(userFullName) + "','" + visitorDS.TimeIn.ToShortTimeString() + "', '" + HttpUtility.JavaScriptStringEncode(this.lstFiles.SelectedItem.Text) + "', '" + HttpUtility.JavaScriptStringEncode(customerDS.FirstName + " " + customerDS.LastName) + "', '" + base64image + "'", false);
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Saves an uploaded label definition into the labels folder, replacing any file of the
        /// same name, then reloads the label list and reports the outcome in a dialog.
        /// </summary>
        protected void cmdUploadFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (FileUpload1.HasFile)
                {
                    // GetFileName keeps only the final name part of whatever file name the browser
                    // sent.
                    String filename = System.IO.Path.GetFileName(FileUpload1.FileName);

                    //save it
                    String path = Server.MapPath("~/visitorCenter/labels/");

                    //check for label extension
                    if (System.IO.Path.GetExtension(path + filename).ToUpper().Equals(".LABEL") || System.IO.Path.GetExtension(path + filename).ToUpper().Equals(".XML"))
                    {
                        // Lower-case ".label" names are saved as ".xml", for example "Badge.label"
                        // becomes "Badge.xml", so LoadLabelFiles, which lists only "*.xml", picks
                        // them up.
                        filename = filename.Replace(".label", ".xml"); //assume nothing; convert all .label files to .xml files
                        // An existing file of that name is deleted first so the upload replaces
                        // it.
                        bool fileExists = System.IO.File.Exists(path + filename);
                        if (fileExists)
                        {
                            System.IO.File.Delete(path + filename);
                        }

                        // The modal closes and the list reloads only after a successful save, so
                        // the new label can be picked at once.
                        FileUpload1.SaveAs(path + filename);
                        this.CloseModal("upload-label");
                        // Reloading rebuilds lstFiles and resets its selection.
                        LoadLabelFiles();
                        ShowDialogBox("Label Uploaded", "Your label has been uploaded to the server");
                    }
                    else
                    {
                        ShowDialogBox("Invalid Label File", "Filename must end in .xml or .label");
                    }
                }
                else
                {
                    ShowDialogBox("No File", "Please select a file to upload");
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Loads list of label definition files
        /// </summary>
        private void LoadLabelFiles()
        {
            try
            {
                // Cleared first because this runs again after each upload.
                lstFiles.Items.Clear();

                String path = Server.MapPath("~/visitorCenter/labels/");

                // Only .xml files are offered; the file name serves as both text and value, and
                // cmdPrintBadge_Click passes the selected text to the client.
                String[] files = System.IO.Directory.GetFiles(path, "*.xml");

                foreach (String filepath in files)
                {
                    lstFiles.Items.Add(new ListItem(System.IO.Path.GetFileName(filepath)));
                }
                // The list sits inside the badge dialog's UpdatePanel, so it must be refreshed for
                // the new items to show.
                this.UpdatePanelBadge.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Action for upload label file
        /// </summary>
        protected void cmdUploadLabel_Click(object sender, EventArgs e)
        {
            // Only opens the upload dialog; the file is saved by cmdUploadFile_Click.
            this.OpenModal("upload-label");
        }

        /// <summary>
        /// cancels upload action
        /// </summary>
        protected void cancelUpload_Click(object sender, EventArgs e)
        {
            // Closes the upload dialog without saving anything.
            CloseModal("upload-label");
        }
        /// <summary>
        /// Writes the badge number from the assign dialog onto the visit cached by the
        /// cmdAssignBadge row command, reloads the active grid and always closes the dialog and
        /// drops the cached record.
        /// </summary>
        protected void cmdAssign_Click(object sender, EventArgs e)
        {
            try
            {
                // Set by lstVisitors_RowCommand; null means there is no cached visit, and an error
                // dialog is shown.
                VisitorDS visitorDS = (VisitorDS)ViewState["visitDS"];

                if (visitorDS != null)
                {
                    // Only the badge number changes; all other fields are written back as they
                    // were when the record was fetched.
                    visitorDS.BadgeNumber = this.reassignBadgeNumber.Text;

                    RVisitor visitor = new RVisitor();
                    visitor.PrimaryConnect = this.dbConnector.GetConnectionString();

                    // WriteVisit saves the whole cached record, including the badge number set
                    // above.
                    visitor.WriteVisit(visitorDS);

                    // Keeps the grid's current page and loads the day of the visit itself.
                    this.LoadActiveVisitors(this.lstVisitors.PageIndex, visitorDS.VisitDate);
                    this.ShowDialogBox("Badge Assigned", "The badge number has been assigned to this visitor.");
                }
                else
                {
                    this.ShowDialogBox("Error", "An error has occured.  Please try again.");
                }

                // The box is cleared and the dialog closed on success and on error alike.
                this.reassignBadgeNumber.Text = "";
                this.UpdatePanelBadgeAssignment.Update();
                this.CloseModal("assign-badge");

                // Dropped so a later form submit does not treat this record as an edit.
                this.ViewState["visitDS"] = null;
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Clears the badge box and closes the dialog without writing anything.
        /// </summary>
        protected void cancelAssignment_Click(object sender, EventArgs e)
        {
            this.reassignBadgeNumber.Text = "";
            this.UpdatePanelBadgeAssignment.Update();
            this.CloseModal("assign-badge");
        }

        /// <summary>
        /// Returns the session user's notification method as text produced by ToString.
        /// </summary>
        public String GetNotificationMethod()
        {
            try
            {
                // ToString on an enum gives the member name; on a number, its digits.
                return this.sessionUser.UserDS.NotificationMethod.ToString();
            }
            catch (Exception ex)
            {
                // Unlike the other catch blocks, this wrapper keeps only the message, not the
                // stack trace.
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Opens the match details for one active visitor: the list of matches when there are
        /// several, or the single entry when there is one. The records come from ViewState "ral",
        /// built during the last bind of the active grid.
        /// </summary>
        private void ViewFlagRecord(int visitorID)
        {
            try
            {
                // Null when no row matched in the last bind, which leads to the refresh message
                // below.
                List<RARecord> ril = (List<RARecord>)ViewState["ral"];

                if (ril != null)
                {
                    // First throws an InvalidOperationException when no record has this visitor
                    // ID, and the exception reaches the catch block.
                    RARecord result = ril.First(o => o.RequestID == visitorID);

                    if (result != null)
                    {
                        // More than one hit opens the list view; for example three entries with
                        // the same name show all three.
                        if (result.Hits > 1)
                        {
                            LoadRARecords(result.RequestID);
                        }
                        else
                        {
                            // A single hit uses the UID stored by lstVisitors_RowDataBound; a UID
                            // of 0 shows the error dialog instead.
                            if (result.UID > 0)
                            {
                                LoadRIRecord(result.UID);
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
                    // Shown when no match list is in ViewState.
                    ShowDialogBox("Error", "Could not load restricted access records.  Press F5 to refresh the page and then try again.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Fills the detail dialog for one entry fetched by UID, with name, instructions, comments
        /// and photo, then opens it. lstRARecords_RowCommand also calls it for a row picked from
        /// the match list.
        /// </summary>
        private void LoadRIRecord(int uid)
        {
            try
            {
                FSRestrictedAccess fsra = new FSRestrictedAccess();
                fsra.PrimaryConnect = this.dbConnector.GetConnectionString();
                // The entry is fetched fresh by UID rather than taken from the list used for
                // matching.
                RestrictedAccessDS result = fsra.GetRestrictedIndividual(uid);

                // When the lookup returns null the fields keep their previous values, and the
                // dialog still opens.
                if (result != null)
                {
                    // The name is HTML-encoded; instructions and comments are assigned as they
                    // are.
                    this.ralName.Text = Server.HtmlEncode(String.Format("{0} {1}", result.FirstName, result.LastName));
                    this.ralInstructions.Text = result.Instructions;
                    this.ralComments.Text = result.Comments;

                    // The photo goes through the session entry shared with the visitor thumbnails,
                    // overwriting whatever image it held.
                    if (result.ImageData != null)
                    {
                        Session["imageData"] = result.ImageData;

                        // The changing ticks value gives each load a different address, so the
                        // browser requests the image again instead of reusing a cached copy of the
                        // same session address.
                        this.ralImage.ImageUrl = String.Format("~/handlers/ImageRender.ashx?src=session&index=0&fullsize=false&height=200&width=200&nocache={0}", DateTime.Now.Ticks);
                    }
                    else
                    {
                        this.ralImage.ImageUrl = "~/images/visitor.gif";
                    }
                }

                // The panel is refreshed before the dialog opens so the new values are shown.
                this.UpdatePanelRAL.Update();

                this.OpenModal("ral-view");
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Shows every entry whose first and last names match those of the visitor's stored record,
        /// compared case-insensitively through ToUpper, in a grid dialog.
        /// </summary>
        private void LoadRARecords(int visitorID)
        {
            try
            {
                // ViewFlagRecord calls this only after finding the record in this list, which
                // keeps Find below from returning null on that path.
                List<RARecord> ril = (List<RARecord>)ViewState["ral"];
                // Find returns null rather than throwing when nothing matches, and the name access
                // below would then fail into the catch block.
                RARecord rec = ril.Find(o => o.RequestID == visitorID);

                FSRestrictedAccess fsra = new FSRestrictedAccess();
                fsra.PrimaryConnect = this.dbConnector.GetConnectionString();

                // The whole list is fetched again because restrictedList lasts only for the
                // request that bound the grid.
                List<RestrictedAccessDS> ralist = fsra.GetRestrictedList();
                // Both names must match exactly apart from case.
                IEnumerable<RestrictedAccessDS> hits = ralist.Where(o => o.FirstName.ToUpper().Equals(rec.FirstName.ToUpper()) && o.LastName.ToUpper().Equals(rec.LastName.ToUpper()));
                this.lstRARecords.DataSource = hits;
                this.lstRARecords.DataBind();

                this.UpdatePanelRAList.Update();

                // The dialog opens after its panel is refreshed with the new rows.
                this.OpenModal("ral-list-view");
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Closes the single-entry dialog; any list dialog stays open.
        /// </summary>
        protected void ralClose_Click(object sender, EventArgs e)
        {
            CloseModal("ral-view");
        }

        /// <summary>
        /// Opens the detail dialog for the entry picked from the match list.
        /// </summary>
        protected void lstRARecords_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // Page commands carry no row index, so they are skipped.
                if (!IsPaging(e))
                {
                    // The row's data key is the entry's UID, which LoadRIRecord fetches.
                    int uid = GetDataKeyValue(this.lstRARecords, e);
                    this.LoadRIRecord(uid);
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Shows each match as one "first last" string in cell 0.
        /// </summary>
        protected void lstRARecords_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Header, footer and pager rows are left unchanged.
                if (IsGridDataRow(e))
                {
                    String firstName = GetGridDataStringValue(e, "FirstName");
                    String lastName = GetGridDataStringValue(e, "LastName");

                    // Encoded because Cell.Text is rendered as raw HTML.
                    e.Row.Cells[0].Text = HttpUtility.HtmlEncode(String.Format("{0} {1}", firstName, lastName));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Closes the list dialog opened by LoadRARecords.
        /// </summary>
        protected void closeList_Click(object sender, EventArgs e)
        {
            CloseModal("ral-list-view");
        }

    }
}
