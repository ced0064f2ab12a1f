/*
 * Reports the server clock: ProcessRequest writes the current UTC time as plain text and needs
 * nothing from the session. GetCurrentServerDateTimeAdjustedTZ formats the result of
 * GetLocalDateTime as a sortable timestamp; that helper converts UTC into the sessionUser
 * location's time zone, or returns server local time when the field is null.
 */
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Web;

namespace ServiceCenter_Web.handlers
{
    public class ServerTime : IHttpHandler, System.Web.SessionState.IReadOnlySessionState, System.Web.SessionState.IRequiresSessionState
    {
        private SessionUser sessionUser = null;

        public void ProcessRequest(HttpContext context) {
            context.Response.ContentType = "text/plain";
            // 24-hour UTC with no zone marker, e.g. 14:05:09 rather than 02:05 PM, so the reader
            // has to treat it as UTC.
            context.Response.Write(DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss"));
        }

        public bool IsReusable {
            get {
                return true;
            }
        }

        public string GetCurrentServerDateTimeAdjustedTZ()
        {
            // This debug line calls GetLocalDateTime on its own, so the value returned comes from
            // the separate call below.
            System.Diagnostics.Debug.WriteLine(string.Format("time {0}", DateTimeJavaScript.ToJavaScriptMilliseconds(GetLocalDateTime())));

            DateTime localTime = GetLocalDateTime();
            // No offset is appended, so the string is wall-clock time in the chosen zone.
            var s = localTime.ToString("yyyy-MM-ddTHH:mm:ss");
            
            System.Diagnostics.Debug.WriteLine(string.Format("local time {0}", localTime));
            System.Diagnostics.Debug.WriteLine(string.Format("time in js {0}", s));
            
            return s;
        }

        private DateTime GetLocalDateTime() {
            try { 
                 
                DateTime utcTime = DateTime.UtcNow; 
                DateTime datetime = DateTime.Now;
                if (sessionUser != null) {
                    string tzID = "";
                    if (sessionUser != null) {
                        // An empty TimezoneID falls back to Eastern Standard Time; an unknown one
                        // throws and is rewrapped below.
                        if (sessionUser.LocationDS.TimezoneID.Equals("")) {
                            tzID = "Eastern Standard Time";
                        } else {
                            tzID = sessionUser.LocationDS.TimezoneID;
                        }
                    } else {
                        string tzdefault = System.TimeZone.CurrentTimeZone.StandardName;
                        tzID = tzdefault;
                    }
                    datetime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(tzID));                       
                }

                return datetime;
            }
            catch (Exception ex) {
                throw new Exception("GetLocalDateTime:  " + ex.Message); 
            }
        }
    }
}
