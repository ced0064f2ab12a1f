/*
 * Records a login session for the signed-in user. When the session holds a SessionUser, it fills a
 * LoginSessionDS with the ASP.NET session ID, the server's local time, the user and the location,
 * and saves it through FSLoginSession using the session's connection string. Nothing is written to
 * the response, and failures are only logged.
 */
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using log4net;
using log4net.Config;
using System;
using System.Web;
using System.Diagnostics;
using System.Web.SessionState;

namespace ServiceCenter_Web.handlers
{
    public class UserCheckIn : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        protected static readonly ILog log = LogManager.GetLogger("PrimaryLog");
        public void ProcessRequest(HttpContext context) {
            try {

                log.Debug("Calling UserCheckIn");
                SessionUser su = (SessionUser)context.Session["sessionUser"];
                // With no SessionUser in the session the request does nothing.
                if (su != null) {
                    DBConnector dbConnect = (DBConnector)context.Session["dbConnector"];
                    
                    FSLoginSession loginOps = new FSLoginSession();
                    loginOps.PrimaryConnect = dbConnect.GetConnectionString();

                    LoginSessionDS sessionDS = new LoginSessionDS();
                    sessionDS.ClientID = context.Session.SessionID;
                    sessionDS.LoginDateTime = DateTime.Now;
                    sessionDS.UserID = su.UserDS.UserID;
                    sessionDS.LocationID = su.LocationID;
                    
                    loginOps.WriteSession(sessionDS);
                }
            }
            catch (Exception ex) {
                // Logged and swallowed, so the client gets no error indication.
                log.Error(ex);
            }
        }

        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
