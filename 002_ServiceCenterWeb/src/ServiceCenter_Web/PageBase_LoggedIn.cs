/*
 * Base page for signed-in users. During init it checks that the session holds the user, the system
 * data and the database connector, copies them into fields, and sends the browser back to
 * Default.aspx when any of them is missing. It also drops uploaded image data once the user leaves
 * the pages that use it. Derived pages call its helpers: they read and update a user's status
 * through RUser, send Twilio texts on a background thread through AsyncTwilio, and push queue or
 * appointment alerts. The notificationPushMethod setting picks whether those alerts go through
 * WebSync channels or a client-side jQuery call. The status and alert helpers rely on the
 * sessionUser and dbConnector fields that OnInit fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.IO;
using Twilio;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

using FM.WebSync;


namespace ServiceCenter_Web
{
    public class PageBase_LoggedIn : PageBase
    {

        /// <summary>
        /// Set from Session in OnInit. GetUserStatus reads it for its fallback status, and
        /// SendAlert reads it for the location and the sign-on method.
        /// </summary>
        protected SessionUser sessionUser;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The path is compared upper-cased below, so the page-name checks ignore letter case.
            string url = System.Web.HttpContext.Current.Request.Path;

            // A missing user abandons the session, and the redirect with true ends the request, so
            // nothing below runs.
            if (Session["sessionUser"] == null)
            {
                Session.Abandon();
                Response.Redirect("~/Default.aspx?action=expired", true);
            }
            else
            {
                sessionUser = (SessionUser)Session["sessionUser"];
                // A session without system data or without a database connector cannot serve the
                // page, and both cases go back to Default.aspx. Only the system-data case also
                // abandons the session.
                if (Session["systemData"] == null)
                {
                    Session.Abandon();
                    Response.Redirect("~/Default.aspx", true);
                }
                else
                {
                    systemData = (SystemDataModel)Session["systemData"];
                }

                if (Session["dbConnector"] != null)
                {
                    dbConnector = (DBConnector)Session["dbConnector"];
                }
                else
                {
                    Response.Redirect("~/Default.aspx", true);
                }

                // Outside the admin default page, uploaded image data (imageData and filename) is
                // kept only on the QMonitor ad, kiosk settings and restricted individual pages,
                // matched by substring. Every other page removes it from the session.
                if (!url.ToUpper().Contains("/ADMIN/DEFAULT.ASPX"))
                {
                    if (Session["imageData"] != null)
                    {
                        bool isImageOk = false;
                        if (url.ToUpper().Contains("QMONITORADMAINT.ASPX"))
                        {
                            isImageOk = true;
                        }
                        if (url.ToUpper().Contains("KIOSKSETTINGS.ASPX"))
                        {
                            isImageOk = true;
                        }
                        if (url.ToUpper().Contains("RESTRICTEDINDIVIDUAL.ASPX"))
                        {
                            isImageOk = true;
                        }
                        if (!isImageOk)
                        {
                            Session.Remove("imageData");
                            Session.Remove("filename");
                        }
                    }
                }
            }

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Marks the response no-cache, so the browser asks for these signed-in pages again
            // instead of reusing a stored copy.
            System.Web.HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }

        /// <summary>
        /// Update the user status
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="locationID"></param>
        /// <param name="loginStatus"></param>
        public void ChangeUserStatus(int userID, int locationID, LoginStatus loginStatus)
        {
            // Not a login and no message, and ignoreAway is true, so a current Away status is
            // overwritten.
            ChangeUserStatus(userID, locationID, loginStatus, false, null, true);
        }

        /// <summary>
        /// Update the user status
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="locationID"></param>
        /// <param name="loginStatus"></param>
        public void ChangeUserStatus(int userID, int locationID, LoginStatus loginStatus, string message)
        {
            // Same as the short overload, but stores the custom status message as well.
            ChangeUserStatus(userID, locationID, loginStatus, false, message, true);
        }

        /// <summary>
        /// Update the user status
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="locationID"></param>
        /// <param name="loginStatus"></param>
        /// <param name="message"></param>
        public void ChangeUserStatus(int userID, int locationID, LoginStatus loginStatus, bool isLogIn, string message, bool ignoreAway)
        {
            // Does nothing when locationID is 0 or below. With ignoreAway false, a current Away
            // status is kept and nothing is written. Otherwise a login first records Available.
            // Then it records loginStatus, with or without the message, stamped by
            // GetLocalDateTime and passed the UserActivityToRetain setting. Last, it copies
            // loginStatus into the session user. Any failure is rethrown as a new exception whose
            // text holds the class, the method name and the original message.
            try
            {
                if (locationID > 0)
                {
                    //make sure the dbconnector is current
                    if (Session["dbConnector"] != null)
                    {
                        dbConnector = (DBConnector)Session["dbConnector"];
                    }

                    RUser rUser = new RUser();
                    rUser.PrimaryConnect = dbConnector.GetConnectionString();

                    bool updateStatus = true;
                    if (!ignoreAway)
                    {
                        //if the log-in status is already set to Away, leave it there until the attendant adjusts it
                        DataView dv = rUser.GetUserStatus(userID, locationID).DefaultView;
                        if (dv.Count > 0)
                        {
                            // statusID is parsed from text. Numeric text maps to the LoginStatus
                            // value with that number; text that names no member throws and ends in
                            // the catch.
                            LoginStatus curStatus = (LoginStatus)Enum.Parse(typeof(LoginStatus), dv[0]["statusID"].ToString());
                            if (curStatus == LoginStatus.Away)
                            {
                                updateStatus = false;
                            }
                        }
                    }

                    if (updateStatus != false)
                    {
                        SystemDataModel data = (SystemDataModel)Session["systemData"];

                        // A login writes the status twice: first as Available, then with the
                        // requested status.
                        if (isLogIn)
                        {
                            rUser.UpdateUserStatus(userID, locationID, LoginStatus.Available, data.UserActivityToRetain);
                        }
                        if (message != null)
                        {
                            rUser.UpdateUserStatus(userID, locationID, loginStatus, message, this.GetLocalDateTime(), data.UserActivityToRetain);
                        }
                        else
                        {
                            rUser.UpdateUserStatus(userID, locationID, loginStatus, this.GetLocalDateTime(),data.UserActivityToRetain);
                        }

                        // Assigning the object back to Session keeps the stored copy in step, even
                        // when session state holds serialized copies instead of references.
                        SessionUser sessionUser = (SessionUser)Session["sessionUser"];
                        sessionUser.LoginStatus = loginStatus;
                        Session["sessionUser"] = sessionUser;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Returns the status and custom text from the first row for this user and location. With
        /// no rows it falls back to the session user's status and empty text. If RUser returns
        /// null, the result stays Off with empty text. Errors are rethrown with the prefix
        /// "GetUserStatus:".
        /// </summary>
        protected LoginStatus GetUserStatus(int userID, int locationID, out string customStatus)
        {
            LoginStatus loginStatus = LoginStatus.Off;
            customStatus = "";

            try
            {
                RUser rUser = new RUser();
                rUser.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable dt = rUser.GetUserStatus(userID, locationID);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        string userStatus = dt.Rows[0]["statusID"].ToString();
                        loginStatus = (LoginStatus)Enum.Parse(typeof(LoginStatus), userStatus);
                        customStatus = dt.Rows[0]["customStatus"].ToString();
                    }
                    else
                    {
                        //no status so use default value on login
                        loginStatus = sessionUser.LoginStatus;
                        customStatus = "";
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GetUserStatus:  " + ex.Message);
            }
            return loginStatus;
        }

        /// <summary>
        /// Send text message to one user
        /// </summary>
        /// <param name="message"></param>
        /// <param name="mobileNumber"></param>
        /// <param name="twilioPhone"></param>
        /// <param name="twilioAccount"></param>
        /// <param name="twilioToken"></param>
        public void SendTwilioSMS(string message, string mobileNumber, string twilioPhone, string twilioAccount, string twilioToken)
        {
            try
            {
                // Wraps the single number in a list so that both overloads share one send path.
                ArrayList recipients = new ArrayList();
                recipients.Add(mobileNumber);

                SendTwilioSMS(message, recipients, twilioPhone, twilioAccount, twilioToken);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Send text messages
        /// </summary>
        /// <param name="message"></param>
        /// <param name="recipients"></param>
        /// <param name="twilioPhone"></param>
        /// <param name="twilioAccount"></param>
        /// <param name="twilioToken"></param>
        public void SendTwilioSMS(string message, ArrayList recipients, string twilioPhone, string twilioAccount, string twilioToken)
        {
            try
            {
                // Returns as soon as the thread starts. It never waits for the sends, and send
                // errors stay inside AsyncTwilio, which only logs them. The thread is stored on
                // the AsyncTwilio object before Start, so SendSMS can end that thread when it
                // finishes.
                AsyncTwilio async = new AsyncTwilio();
                async.Recipients = recipients;
                async.Message = message;
                async.TwilioPhone = twilioPhone;
                async.TwilioAccount = twilioAccount;
                async.TwilioToken = twilioToken;

                System.Threading.Thread sendMessage = new System.Threading.Thread(async.SendSMS);
                async.ProcessingThread = sendMessage;
                sendMessage.Start();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void SendAlert(int queueID, bool isGlobal, bool isWorkQueue, string action)
        {
            SendAlert(queueID, false, isGlobal, isWorkQueue, action);
        }

        protected void SendAlert(int queueID, bool isReturning, bool isGlobal, bool isWorkQueue, string action)
        {
            // Uses the session user's location, empty customer, report-to, counter and callout
            // values, and request 0.
            SendAlert(queueID, sessionUser.LocationID, "", "", "", 0, isReturning, isGlobal, "", isWorkQueue, action);
        }

        /// <summary>
        /// Publishes a queue-change alert. The three flags become 0 or 1 integers for the payload.
        /// With notificationPushMethod "0" it serializes a SenderDS to JSON and publishes it on a
        /// WebSync channel. Any other setting emits a client call to sendQueueUpdateAlert instead.
        /// Failures go to ThrowException.
        /// </summary>
        protected void SendAlert(int queueID, int locationID, string customerName, string reportToName, string counter, int requestID, bool returning, bool isGlobal, string calloutNumber, bool isWorkQueue, string action)
        {
            try
            {

                int isReturnInt = 0;
                int isGlobalInt = 0;
                int isWorkQueueInt = 0;

                if (returning == true)
                {
                    isReturnInt = 1;
                }
                if (isGlobal == true)
                {
                    isGlobalInt = 1;
                }
                if (isWorkQueue == true)
                {
                    isWorkQueueInt = 1;
                }

                // Apostrophes become &#39; so the names can sit inside the single-quoted script
                // arguments below. The JSON payload also carries this encoded text.
                customerName = customerName.Replace("'", "&#39;");
                reportToName = reportToName.Replace("'", "&#39;");


                if (Common.GetConfigValue("notificationPushMethod").Equals("0"))
                {
                    string WSClientPath = string.Format("{0}", Common.GetWSClientPath());
                    FM.WebSync.Publisher p = new FM.WebSync.Publisher(WSClientPath);
                    p.OnHttpRequestCreated += delegate (FM.HttpRequestCreatedArgs pub)
                    {
                        if (sessionUser.SignOnMethod == SessionUser.SignOnMethodType.Windows)
                        {
                            pub.Request.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        }
                    };

                    SenderDS data = new SenderDS();
                    data.QueueID = queueID;
                    data.LocationID = locationID;
                    data.CustomerName = customerName;
                    data.ReportToName = reportToName;
                    data.Counter = counter;
                    data.RequestID = requestID;
                    data.IsReturn = isReturnInt;
                    data.IsGlobalQueue = isGlobalInt;
                    data.CalloutNumber = calloutNumber;
                    data.IsWorkQueue = isWorkQueueInt;
                    data.Action = action;

                    string channel = "";
                    // The channel is /location plus the id, so location 7 gives "/location7".
                    // Global alerts use "/global" and ignore the location.
                    if (isGlobal == false)
                    {
                        channel = string.Format("/location{0}", locationID);
                        
                    } else
                    {
                        channel = "/global";
                    }

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    string jsonData = serializer.Serialize(data);

                    FM.WebSync.Server.WebSyncServer.Publish(channel, jsonData);
                }
                else
                {
                    // Arguments are positional. Queue, location and request ids and the work-queue
                    // flag are unquoted; the names, counter, return and global flags, callout
                    // number and action are single-quoted. requestID comes third here, not in its
                    // parameter position.
                    RunJQueryScript("sendQueueUpdateAlert", string.Format("{0},{1},{2},'{3}','{4}','{5}','{6}','{7}','{8}', {9}, '{10}'", queueID, locationID, requestID, customerName, reportToName, counter, isReturnInt, isGlobalInt, calloutNumber, isWorkQueueInt, action));
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// Publishes an appointment check-in alert, always on the location channel. The WebSync
        /// payload carries the fixed QueueID -850 together with the notify type and the user id.
        /// </summary>
        protected void SendAppointmentCheckInAlert(int requestID, int locationID, string name, NotifyType notifyType, int notifyUserID)
        {
            try
            {
                if (Common.GetConfigValue("notificationPushMethod").Equals("0"))
                {
                    string WSClientPath = string.Format("{0}", Common.GetWSClientPath());
                    FM.WebSync.Publisher p = new FM.WebSync.Publisher(WSClientPath);
                    p.OnHttpRequestCreated += delegate (FM.HttpRequestCreatedArgs pub)
                    {
                        if (sessionUser.SignOnMethod == SessionUser.SignOnMethodType.Windows)
                        {
                            pub.Request.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        }
                    };

                    AppointmentSenderDS data = new AppointmentSenderDS();

                    data.QueueID = -850;
                    data.LocationID = locationID;
                    data.CustomerName = name;
                    data.RequestID = requestID;
                    data.NotifyType = (int)notifyType;
                    data.UserID = notifyUserID;

                    string channel = string.Format("/location{0}", locationID);
                    
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    string jsonData = serializer.Serialize(data);

                    FM.WebSync.Server.WebSyncServer.Publish(channel, jsonData);
                }
                else
                {
                    // JavaScriptStringEncode escapes quotes and backslashes in the name, so it
                    // stays inside its single quotes. notifyUserID goes first in the argument
                    // list.
                    RunJQueryScript("sendAppointmentCheckInAlert", string.Format("{0},{1},{2},'{3}',{4}", notifyUserID, locationID, requestID, HttpUtility.JavaScriptStringEncode(name), (int)notifyType));
                }

            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

    }
}
