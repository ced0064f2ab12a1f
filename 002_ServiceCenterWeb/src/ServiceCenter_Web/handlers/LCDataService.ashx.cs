/*
 * Serves the pending service requests for a location as JSON. ProcessRequest reads the action and
 * locID query values, keeps the location in a field, and hands "pendingRequests" to
 * GetPendingRequests. That method pulls active requests through RServiceRequest, using the
 * connection string from the session's DBConnector and times from GetLocalDateTime, which converts
 * UTC into the location's time zone. Each row becomes a MobileRequestDS, and the reply is a
 * two-element array of a ResponseObject status and the request list. A failure at any step rises
 * to ProcessRequest, which writes a one-element array holding only the error instead.
 */
using System;
using System.Linq;
using System.Web;
using GalsaRel.LobbyCentral;
using log4net;
using System.Web.SessionState;
using log4net.Config;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Web.Script.Serialization;
using System.Text;
using System.Collections;
using System.Data;
using ServiceCenter_Web.Messenger;
using GalsaRel.Utils;

namespace ServiceCenter_Web.handlers
{
    /// <summary>
    /// Session access is read-only; the handler only reads the DBConnector from it.
    /// </summary>
    public class LCDataService : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        /// <summary>
        /// Assigned at the start of each ProcessRequest; GetDBConnector and GetPendingRequests read
        /// the session and write the response through it, so it must be set before either runs.
        /// </summary>
        private HttpContext context;
        /// <summary>
        /// Stays 0 unless the query string carries locID; GetLocalDateTime treats 0 as no location
        /// and uses server local time.
        /// </summary>
        private int locationID;
        
        private DBConnector GetDBConnector()
        {
            // A missing session entry casts to null, and the next call on it throws, which reaches
            // ProcessRequest's catch as an error reply.
            return (DBConnector)context.Session["dbConnector"];
        }

        protected static readonly ILog log = LogManager.GetLogger("PrimaryLog");
        public void ProcessRequest (HttpContext context) {
            
            JavaScriptSerializer js = new JavaScriptSerializer();
            try {
                this.context = context;
                // A missing or unrecognised action writes nothing, so the response body is empty.
                string action = context.Request.QueryString["action"];
                int locID = 0;

                if (context.Request.QueryString["locID"] != null)
                {
                    // A non-numeric locID throws FormatException here, which the catch below turns
                    // into an error object.
                    locID = Convert.ToInt32(context.Request.QueryString["locID"]);
                    locationID = locID;
                }

                if (action != null) {
                    switch (action) {
                        case "pendingRequests" :

                            GetPendingRequests(locID);
                            break;
                    }
                }
                
            } catch (Exception ex) {
                // Error reply is a one-element array such as [{Error: "GetPendingRequest:...",
                // ErrorValue: 1}], the message carrying the prefix added by each rethrowing
                // method.
                log.Error(ex);
                
                ArrayList wrapperArray = new ArrayList();
                ResponseObject respObj = new ResponseObject();
                respObj.Error = ex.Message;
                respObj.ErrorValue = 1;
                wrapperArray.Add(respObj);
                string ret = js.Serialize(wrapperArray);
                context.Response.ContentType = "text/plain";
                context.Response.AddHeader("Cache-Control","no-cache");
                context.Response.Write(ret);
            }
		}
		
        /// <summary>
        /// False because context and locationID are per-request instance fields; a reused instance
        /// would carry them from one request into the next.
        /// </summary>
        public bool IsReusable {
            get {
                return false;
            }
        }

        /// <summary>
        /// Returns the current time in the location's time zone, or server local time when
        /// locationID is 0; each call looks the location up in the database again.
        /// </summary>
        public DateTime GetLocalDateTime() {
            try { 
                
                DateTime datetime = DateTime.Now;
                if (locationID > 0) {
                    RLocation rloc = new RLocation();
                    rloc.PrimaryConnect = GetDBConnector().GetConnectionString();
                    LocationDS ml = rloc.GetLocation(locationID);

                    string tzID = "";
                    // An empty TimezoneID falls back to Eastern Standard Time; an ID the system
                    // does not recognise makes FindSystemTimeZoneById throw, which is rewrapped
                    // below.
                    if (ml.TimezoneID.Equals("")) {
                        tzID = "Eastern Standard Time";
                    } else {
                        tzID = ml.TimezoneID;
                    }
                    datetime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(tzID));                       
                }

                return datetime;
            }
            catch (Exception ex) {
                // Only the message survives, so the caller sees for example "GetLocalDateTime:
                // <message>" without the inner stack trace.
                throw new Exception("GetLocalDateTime:  " + ex.Message); 
            }
        }

        /// <summary>
        /// Writes the success reply straight to the response instead of returning it.
        /// </summary>
        private void GetPendingRequests(int locID)
        {
            try
            {
                // With queueID -1 and collabUserID 0 the branches below take the location-wide
                // path: all statuses, sorted by queue then check-in time, with queue names filled
                // in.
                int queueID = -1;
                int collabUserID = 0;
                string ret = "";
                
                JavaScriptSerializer js = new JavaScriptSerializer();
                ArrayList reqList = new ArrayList();
                DBConnector dbConnect = GetDBConnector();
                
                RServiceRequest rReq = new RServiceRequest();
                rReq.PrimaryConnect = dbConnect.GetConnectionString();

                DataView recSR = null;
                if (queueID == -1 || queueID == -2)     //-1 is All Locations, -2 is Hide System Requests
                {
                    if (collabUserID == 0)
                    {
                        // Both time arguments come from separate GetLocalDateTime calls, so each
                        // one does its own location lookup.
                        recSR = rReq.GetActiveRequestsByLocation(locID, GetLocalDateTime(), GetLocalDateTime(), RequestStatusType.istAll);
                    }
                    else
                    {
                        recSR = rReq.GetActiveRequestsByLocation(locID, GetLocalDateTime(), GetLocalDateTime(), 0);
                        RLMQueue rMQ1 = new RLMQueue();
                        rMQ1.PrimaryConnect = dbConnect.GetConnectionString();
                        DataView dvQueue = rMQ1.GetUserQueues(collabUserID);
                        bool blnFirst = false;
                        StringBuilder uqSB = new StringBuilder();
                        // Joins the user's queues into a filter, e.g. queues 3 and 7 give
                        // "queueID=3 OR queueID=7"; blnFirst turns true after the first term so "
                        // OR " only goes between terms.
                        foreach (DataRowView dr in dvQueue)
                        {
                            if (blnFirst)
                                uqSB.Append(" OR ");
                            uqSB.AppendFormat("queueID={0}", dr["queueID"]); 
                            blnFirst = true;
                            
                        }
                        recSR.RowFilter = string.Format("({0}) AND ", uqSB); 

                    }
                }
                else
                {
                    recSR = rReq.GetActiveRequestsByQueue(queueID, GetLocalDateTime(), GetLocalDateTime(), RequestStatusType.istAll); //get requests for particular queue
                }

                //sort
                if ((queueID == -1 || queueID == -2) && collabUserID == 0)
                {
                    // Groups rows by queue and, inside each queue, puts the oldest check-in first.
                    recSR.Sort = "queueName, timeIn";
                }
                else
                {
                    recSR.Sort = "timeIn";
                }

                // Queue -2 hides rows flagged hideFromQMonitor, ANDing onto any filter already
                // set.
                if (queueID == -2)
                {
                    if (!string.IsNullOrEmpty(recSR.RowFilter))
                    {
                        recSR.RowFilter = string.Format("{0} AND hideFromQMonitor = 0", recSR.RowFilter);
                    }
                    else
                    {
                        recSR.RowFilter = "hideFromQMonitor = 0";
                    }
                }

                // Enumerating the DataView yields rows in its Sort order with RowFilter applied.
                foreach (DataRowView row in recSR)
                {
                    MobileRequestDS mRequest = new MobileRequestDS();
                    mRequest.Name = row["firstName"].ToString() + " " + row["lastName"].ToString();

                    // Written on the 12-hour clock with an AM/PM marker.
                    mRequest.CheckIntime = Convert.ToDateTime(row["timeIn"]).ToString("MM/dd/yyyy hh:mm tt");
                    // serviceID -1 marks a request with a free-text service, so serviceDescOvrd is
                    // used in place of serviceName.
                    if (Convert.ToInt32(row["serviceID"]) == -1)
                    {
                        mRequest.ServiceDesc = row["serviceDescOvrd"].ToString();
                    }
                    else
                    {
                        mRequest.ServiceDesc = row["serviceName"].ToString();
                    }
                    mRequest.Notes = row["note"].ToString();
                    mRequest.RequestID = Convert.ToInt32(row["requestID"]);

                    if (queueID == -1 && collabUserID == 0)
                    {
                        mRequest.QueueName = row["queueName"].ToString();
                    }
                    else
                    {
                        mRequest.QueueName = "";
                    }

                    mRequest.Status = Convert.ToInt32(row["status"]);
                    mRequest.HTMLColorCode = row["colorCode"].ToString();
                    if (collabUserID > 0)
                    {
                        mRequest.WaitingFor = row["requestedUser"].ToString();
                        mRequest.WaitingForID = Convert.ToInt32(row["requestedUserID"]);
                    }

                    // Only a request in active service names its service representative; every
                    // other status gets an empty string.
                    if (mRequest.Status == (int)RequestStatusType.istActive)
                    {
                        mRequest.InServiceWith = row["serviceRep"].ToString();
                    }
                    else
                    {
                        mRequest.InServiceWith = "";
                    }

                    reqList.Add(mRequest);
                }
              
                // Success reply is [ResponseObject with ErrorValue 0, list of requests], so
                // clients check element 0 before reading element 1.
                ArrayList wrapperArray = new ArrayList();
                ResponseObject errorObj = new ResponseObject();
                errorObj.Error = "";
                errorObj.ErrorValue = 0;
                wrapperArray.Add(errorObj);
                wrapperArray.Add(reqList);

                ret = js.Serialize(wrapperArray);
                context.Response.ContentType = "text/plain";
                context.Response.AddHeader("Cache-Control", "no-cache");
                context.Response.Write(ret);
            }

            catch (Exception ex)
            {
                // Rethrown with a prefix for ProcessRequest's catch; a nested failure reads
                // "GetPendingRequest:GetLocalDateTime:  ...".
                throw new Exception("GetPendingRequest:" + ex.Message);
            }
        }

        private string companyID = "";
    }
}
