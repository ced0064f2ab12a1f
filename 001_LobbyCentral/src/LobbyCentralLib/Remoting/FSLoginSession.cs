using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The heartbeats of logged-in clients (tblLoginSession): one row per client session, whose loginDateTime is
    /// the last check-in. The app server's watchdog logs out the users whose last check-in is too old.
    /// </summary>
    public partial class FSLoginSession : RBase
    {
        /// <summary>
        /// Records the client's check-in (replaces its previous one)
        /// </summary>
        public void WriteSession(LoginSessionDS session)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@clientID", session.ClientID, DbType.String);
                ph.Add("@userID", session.UserID, DbType.Int32);
                ph.Add("@locationID", session.LocationID, DbType.Int32);
                ph.Add("@loginDateTime", session.LoginDateTime, DbType.DateTime);
                DeleteSingleRow(ph, "DELETE FROM tblLoginSession WHERE clientID = @clientID; " +
                    "INSERT INTO tblLoginSession (clientID, userID, locationID, loginDateTime) VALUES (@clientID, @userID, @locationID, @loginDateTime)");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public void DeleteSession(string clientID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@clientID", clientID, DbType.String);
                DeleteSingleRow(ph, "DELETE FROM tblLoginSession WHERE clientID = @clientID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
