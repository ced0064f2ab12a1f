/*
 * Runs a self-service visitor sign-in screen. The first request reads kiosk settings (greeting,
 * wallpaper, camera and free-form host flags) into a KioskDS, which is kept in view state for the
 * later postback handlers. The location comes from the locID query string or from a picker dialog
 * handled by selectLocation_Click. The host is chosen either from a dropdown of active users or
 * typed as free text. Submitting goes straight to ProcessCheckIn, or, when the camera is on,
 * through a camera dialog whose doCheckIn button calls ProcessCheckIn(true). ProcessCheckIn finds
 * or creates the customer, writes the visit, alerts the host and resets the form.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Text;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Net.Mail;

namespace ServiceCenter_Web.visitorCenter
{
    /// <summary>
    /// Marked serializable because instances are stored in ViewState, which can only persist
    /// serializable custom types.
    /// </summary>
    [System.Serializable()]
    public class KioskDS
    {
        /// <summary>
        /// Location written onto every visit; it is set from the query string or the picker.
        /// </summary>
        public int LocationID { get; set; }
        /// <summary>
        /// Set from the "showCamera" setting; when true, submitting opens the camera step before
        /// the visit is written.
        /// </summary>
        public bool ShowCamera { get; set; }
        /// <summary>
        /// Set from the "employeeList" setting; when true, the host is typed into meetingWithFF
        /// instead of being chosen from meetingWith.
        /// </summary>
        public bool UseFreeFormEmployee { get; set; }
    }

    public partial class VisitorKiosk : PageBase
    {
        /// <summary>
        /// dbConnector is taken from session on every request, postbacks included, because every
        /// data method on this page uses it.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                //not yet logged in, need to load
                dbConnector = (DBConnector)Session["dbConnector"];

                if (!IsPostBack)
                {
                    string queryLocation = Request.QueryString["locID"];
                    // On a first request no view state has been posted, so this is null and a new
                    // KioskDS is created.
                    KioskDS kioskDS = (KioskDS)ViewState["kioskDS"];
                    if (kioskDS == null)
                    {
                        kioskDS = new KioskDS();
                    }

                    // Settings must load before the UseFreeFormEmployee test below, since that
                    // flag is only filled in here.
                    LoadSettings(kioskDS);

                    if (!String.IsNullOrEmpty(queryLocation))
                    {
                        // A non-numeric locID throws FormatException, which reaches
                        // ThrowException.
                        kioskDS.LocationID = Convert.ToInt32(queryLocation);

                        if (kioskDS.UseFreeFormEmployee)
                        {
                            meetingWith.Visible = false;
                            meetingWithFF.Visible = true;
                            // The required validator is moved to the text box so that it checks
                            // the host control that is actually shown.
                            requireMeetingWith.ControlToValidate = "meetingWithFF";
                        }
                        else
                        {
                            LoadEmployees();
                        }

                    }
                    else
                    {
                        // Without a location, employees are not loaded yet; selectLocation_Click
                        // loads them once a location is picked.
                        LoadLocations();

                        RunJQueryScript("openLocation");
                    }
                    // The handlers for later postbacks cast this value without a null check, so it
                    // must be stored on the first request.
                    ViewState["kioskDS"] = kioskDS;

                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }


        /// <summary>
        /// Applies default greeting, subtitle and background, then lets each row of the kiosk
        /// settings lookup table override them.
        /// </summary>
        private void LoadSettings(KioskDS kioskDS)
        {
            try
            {
                RSystemData r = new RSystemData();
                r.PrimaryConnect = dbConnector.GetConnectionString();
                SystemDataModel sd = r.GetSystemData();

                LookupTable lt = new LookupTable();
                lt.PrimaryConnect = dbConnector.GetConnectionString();
                DataSet dt = lt.GetItems(LUTTableID.VisitorKioskSettings);

                DataView dv = dt.Tables[0].DefaultView;

                // These defaults stay unless a "greeting" or "subtitle" row replaces them below.
                greeting.Text = String.Format("Welcome to {0}", sd.CompanyName);
                subtitle.Text = "Please Sign In";

                // The default background style is added to the CSS placeholder; lc keeps a
                // reference to it so a wallpaper row can swap it out.
                StringBuilder sb = new StringBuilder();
                sb.Append("<style type=\"text/css\">");
                sb.Append("body { background-image: url('../mobile/gradient-retina-ipad.jpg');");
                sb.Append("</style>");

                LiteralControl lc = new LiteralControl();
                lc.Text = sb.ToString();
                CSS.Controls.Add(lc);

                foreach (DataRowView drv in dv)
                {
                    String itemValue = drv["itemValue"].ToString();
                    String extDesc = drv["extDesc"].ToString();

                    // Rows are matched by itemName, and unknown names are ignored. Text settings
                    // come from extDesc; the flags come from itemValue.
                    switch (drv["itemName"].ToString())
                    {
                        case "greeting":
                            greeting.Text = extDesc;
                            break;
                        case "subtitle":
                            subtitle.Text = extDesc;
                            break;
                        case "wallpaper":
                            // A wallpaper row with a null data column leaves the default
                            // background in place.
                            if (drv["data"] != DBNull.Value)
                            {
                                byte[] imageData = (byte[])drv["data"];

                                sb = new StringBuilder();

                                sb.Append("<style type=\"text/css\">");
                                sb.Append("body { background-image: ");
                                // The image bytes are embedded in the page as a base64 data URI,
                                // so no separate image request is made.
                                sb.AppendFormat("url('data:image/jpeg;base64,{0}');{1}", Convert.ToBase64String(imageData, Base64FormattingOptions.None), Environment.NewLine);
                                sb.Append("}");
                                sb.Append("</style>");

                                // The current style literal is removed before the new one is
                                // added, so only one background block remains; a later wallpaper
                                // row would replace this one.
                                CSS.Controls.Remove(lc);
                                lc = new LiteralControl();
                                lc.Text = sb.ToString();
                                CSS.Controls.Add(lc);
                            }

                            break;
                        case "showCamera":
                            // Convert.ToBoolean accepts "True" or "False" in any case; any other
                            // text throws and ends LoadSettings with the wrapped exception.
                            kioskDS.ShowCamera = Convert.ToBoolean(itemValue);
                            break;
                        case "employeeList":
                            kioskDS.UseFreeFormEmployee = Convert.ToBoolean(itemValue);
                            break;
                    }
                }

                ViewState["kioskDS"] = kioskDS;
            }
            catch (Exception exc)
            {
                // Same wrapping as in the other methods: type, method name, message and stack
                // trace are joined into a new exception's message.
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                exc.Message, exc.StackTrace));
            }
        }

        /// <summary>
        /// Fills the location picker dialog, sorted by name.
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                RLocation r = new RLocation();
                r.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable dt = r.GetLocations();

                DataView dv = dt.DefaultView;
                dv.Sort = "locationName";

                lstLocations.DataSource = dv;
                lstLocations.DataTextField = "locationName";
                lstLocations.DataValueField = "locationID";
                lstLocations.DataBind();
            }
            catch (Exception exc)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                exc.Message, exc.StackTrace));
            }
        }

        /// <summary>
        /// Builds the host dropdown: a "---" entry with an empty value, the active users sorted by
        /// first and then last name with their userID as the value, and finally "Other Employee Not
        /// Listed" with the value "-1". ProcessCheckIn reads these values back.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                RUser r = new RUser();
                r.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable dt = r.GetUsers(UserStatusType.Active);

                DataView dv = dt.DefaultView;
                dv.Sort = "firstName, lastName";

                // The empty value is what ResetForm's SetDropDownListSelection("") returns the
                // list to.
                meetingWith.Items.Add(new ListItem("---", ""));

                foreach (DataRowView drv in dv)
                {
                    meetingWith.Items.Add(new ListItem(drv["firstName"].ToString() + " " + drv["lastName"].ToString()
                                        , drv["userID"].ToString()));
                }

                meetingWith.Items.Add(new ListItem("Other Employee Not Listed", "-1"));
                meetingWith.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                exc.Message, exc.StackTrace));
            }
        }

        /// <summary>
        /// Clears the visitor fields and whichever host control is in use, then refreshes the
        /// check-in panel during the partial postback.
        /// </summary>
        private void ResetForm()
        {
            try
            {
                KioskDS kioskDS = (KioskDS)ViewState["kioskDS"];
                firstName.Text = "";
                lastName.Text = "";
                company.Text = "";
                visitReason.Text = "";

                if (kioskDS.UseFreeFormEmployee)
                {
                    meetingWithFF.Text = "";
                }
                else
                {
                    SetDropDownListSelection("",meetingWith);
                }

                UpdatePanelCheckIn.Update();
            }
            catch (Exception exc)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                exc.Message, exc.StackTrace));
            }
        }

        /// <summary>
        /// When the camera is on, no visit is written here; doCheckIn_Click writes it after the
        /// photo step.
        /// </summary>
        protected void cmdSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                KioskDS kioskDS = (KioskDS)ViewState["kioskDS"];

                if (kioskDS.ShowCamera)
                {
                    //need to go back to modal to ensure webcam properly refreshes
                    RunJQueryScript("showCamera");
                }
                else
                {
                    ProcessCheckIn(false);
                }
            }
            catch (Exception exc)
            {
                ThrowException(exc);
            }
        }

        /// <summary>
        /// withImage is true only on the camera path, and only then is ImageData assigned.
        /// </summary>
        private void ProcessCheckIn(bool withImage)
        {
            try
            {
                KioskDS kioskDS = (KioskDS)ViewState["kioskDS"];
                RVisitor r = new RVisitor();
                r.PrimaryConnect = dbConnector.GetConnectionString();

                GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.VisitorDS v = new GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.VisitorDS();

                //1/9/2015:  Check customer, write if necessary
                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = dbConnector.GetConnectionString();

                // The customer is matched by first name, last name and company; if there are
                // several matches, the first row's customerID is used.
                DataSet ds = rc.FindCustomersByCompany(firstName.Text, lastName.Text, company.Text);
                DataView dv = ds.Tables[0].DefaultView;
                int customerID = 0;
                if (dv.Count > 0)
                {
                    customerID = Convert.ToInt32(dv[0]["customerID"]);
                }
                else
                {
                    // No matching customer: the company is resolved by name. A CompanyID of 0
                    // together with a non-empty name creates the company. Otherwise the returned
                    // CompanyID is used as is. Both sides of the non-short-circuit & are
                    // evaluated, which has no side effects here.
                    int companyID = 0;
                    RCompany rCompany = new RCompany();
                    rCompany.PrimaryConnect = dbConnector.GetConnectionString();
                    GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.CompanyDS cs = rCompany.GetCompany(company.Text);
                    if (cs.CompanyID == 0 & !company.Text.Equals(""))
                    {
                        cs.CompanyName = company.Text;
                        companyID = rCompany.WriteCompany(cs);
                    }
                    else
                    {
                        companyID = cs.CompanyID;
                    }

                    // The new customer gets only names, company and active status; every other
                    // text field is empty and the birth date is the same fixed 1900 date used for
                    // the unset visit times.
                    GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.CustomerDS c = new GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.CustomerDS();

                    c.FirstName = firstName.Text;
                    c.LastName = lastName.Text;
                    c.CompanyID = companyID;
                    c.Status = GalsaRel.LobbyCentral.CustomerStatus.Active;
                    c.DateOfBirth = new DateTime(1900, 1, 1);
                    c.Address = "";
                    c.City = "";
                    c.Country = "";
                    c.Email = "";
                    c.MiddleName = "";
                    c.Mobile = "";
                    c.Postal = "";
                    c.SocialSecurityNumber = "";
                    c.State = "";
                    c.Phone = "";

                    c.ScanID = "";

                    c.InternalCustomerID = "";

                    customerID = rc.WriteCustomer(c);
                }
                v.CustomerID = customerID;
                v.ScheduledDateTime = new DateTime(1900, 1, 1);

                // TimeIn and VisitDate share one timestamp from GetLocalDateTime.
                v.TimeIn = GetLocalDateTime();
                v.VisitDate = v.TimeIn;
                v.Status = (int)VisitStatus.CheckedIn;
                v.LocationID = kioskDS.LocationID;
                v.CreatedBy = -101;

                if (withImage)
                {
                    if (Session["webcamImage"] != null)
                    {
                        // The session value is expected to be base64 text; malformed text throws
                        // FormatException, which is wrapped below.
                        byte[] imageData = Convert.FromBase64String(Session["webcamImage"].ToString());
                        v.ImageData = imageData;
                    }
                    else
                    {
                        v.ImageData = null;
                    }
                }


                // Host mapping: with free-form entry, HostEmployee is -1 and VisitReason is "host
                // text|reason". In the dropdown, a positive userID becomes the host, and for
                // example choosing user 42 gives HostEmployee 42 with the reason unchanged. The
                // "-1" entry gives HostEmployee -1 with meetingWith.Text prefixed to the reason,
                // and a value of 0 gives HostEmployee 0.
                int beingVisited = 0;
                if (kioskDS.UseFreeFormEmployee)
                {
                    beingVisited = -1;
                    v.HostEmployee = -1;
                    v.VisitReason = meetingWithFF.Text + "|"  + visitReason.Text;
                }
                else
                {
                    beingVisited = Convert.ToInt32(meetingWith.SelectedItem.Value);

                    if (beingVisited > 0)
                    {
                        v.HostEmployee = beingVisited;
                        v.VisitReason = visitReason.Text;
                    }
                    else
                    {
                        if (beingVisited == -1)
                        {
                            v.HostEmployee = -1;
                            v.VisitReason = meetingWith.Text + "|" + visitReason.Text;
                        }
                        else
                        {
                            v.HostEmployee = 0;
                            v.VisitReason = visitReason.Text;
                        }
                    }
                }

                v.TimeSeen = new DateTime(1900, 1, 1);
                v.TimeOut = new DateTime(1900, 1, 1);

                // WriteVisit returns the new visit's ID, and the alert below is sent before that
                // ID is checked.
                int visitID = r.WriteVisit(v);

                // beingVisited is passed as the user ID, so only a positive host ID from the
                // dropdown triggers alerts; free-form entries and the "-1" entry trigger none.
                SendAlert(v.LocationID, String.Format("{0} {1}", firstName.Text, lastName.Text), company.Text, visitReason.Text, beingVisited, true);

                // A failed write shows an error and leaves the form filled in so the visitor can
                // try again.
                if (visitID > 0)
                {
                    ShowDialogBox("Thank You", "Your sign in process is complete");

                    ResetForm();
                }
                else
                {
                    ShowDialogBox("Error", "Could not create visit");
                }
            }
            catch (Exception exc)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                exc.Message, exc.StackTrace));
            }
        }
        /// <summary>
        /// Takes the chosen location, closes the picker and sets up the host control in the same
        /// way as the locID path in Page_Load, then refreshes the check-in panel.
        /// </summary>
        protected void selectLocation_Click(object sender, EventArgs e)
        {
            try
            {
                KioskDS kioskDS = (KioskDS)ViewState["kioskDS"];
                kioskDS.LocationID = Convert.ToInt32(lstLocations.SelectedItem.Value);

                ViewState["kioskDS"] = kioskDS;

                RunJQueryScript("closeLocation");

                if (kioskDS.UseFreeFormEmployee)
                {
                    meetingWith.Visible = false;
                    meetingWithFF.Visible = true;

                    requireMeetingWith.ControlToValidate = "meetingWithFF";
                }
                else
                {
                    LoadEmployees();
                }

                UpdatePanelCheckIn.Update();
            }
            catch (Exception exc)
            {
                ThrowException(exc);
            }
        }


        /// <summary>
        /// Always writes the visit with the image request on; a missing session image leaves
        /// ImageData null.
        /// </summary>
        protected void doCheckIn_Click(object sender, EventArgs e)
        {
            try
            {
                ProcessCheckIn(true);
            }
            catch (Exception exc)
            {
                ThrowException(exc);
            }
        }
        /// <summary>
        /// Alerts only when userID &gt; 0 and checkedIn. It runs a client script carrying the host,
        /// the location and a "/location{id}" channel string, then emails the host if the user
        /// record has an address.
        /// </summary>
        private void SendAlert(int locationID, String name, String company, String reason, int userID, bool checkedIn)
        {
            try
            {
                KioskDS kioskDS = (KioskDS)ViewState["kioskDS"];

                if (userID > 0 & checkedIn)
                {
                    // Only the name is a string placed inside single quotes in the script
                    // arguments, so it is JavaScript-encoded. For example, locationID 3 gives
                    // '/location3' as the last argument.
                    RunJQueryScript("sendAppointmentCheckInAlert", String.Format("{0},{1},{2},'{3}',{4}, '{5}'", userID, locationID, 0, HttpUtility.JavaScriptStringEncode(name), (int)VisitStatus.CheckedIn, String.Format("/location{0}",locationID)), false);

                    RUser r = new RUser();
                    r.PrimaryConnect = dbConnector.GetConnectionString();

                    UserModel userDS = r.GetUser(userID);
                    if (!String.IsNullOrEmpty(userDS.Email))
                    {
                        AsyncMailManager llMail = new AsyncMailManager();
                        llMail.Recipients = new System.Collections.ArrayList();
                        llMail.Recipients.Add(userDS.Email);
                        llMail.Body = String.Format("{0} with {1} has signed into LobbyCentral.  Reason for visit:  {2}  ", name, company, reason);
                        llMail.FriendlyName = "LobbyCentral";
                        llMail.SendAsHTML = false;
                        llMail.DBConnector = dbConnector;
                        llMail.Subject = String.Format("Visitor Check-In Notification: {0}", name);
                        llMail.CurrentContext = HttpContext.Current;

                        // The mail is sent on a new thread so the request does not wait on it; the
                        // thread is handed to the mail manager before Start is called.
                        System.Threading.Thread newThread = new System.Threading.Thread(new System.Threading.ThreadStart(llMail.SendMail));
                        llMail.ProcessingThread = newThread;

                        newThread.Start();
                    }
                }

            }
            catch (Exception exc)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                exc.Message, exc.StackTrace));
            }
        }

        /// <summary>
        /// Cancel only clears the form; the chosen location and settings in view state are kept.
        /// </summary>
        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            try
            {
                ResetForm();
            }
            catch (Exception exc)
            {
                ThrowException(exc);
            }
        }

    }  //end of class
}   //end of namespace
