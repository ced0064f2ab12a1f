using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The user lists the lobby reads: users of a location or a queue, with their login status (tblUserStatus).
    /// </summary>
    public partial class RUser : RBase
    {
        // a user with the status of his last activity at the location (LoginStatus 0 = logged out when there is none)
        const string userStatusSelect = @"SELECT U.userID, U.firstName, U.lastName, U.status, U.userLevel,
                IFNULL(US.statusID, 0) AS loginStatus, IFNULL(US.statusID, 0) AS statusID, IFNULL(US.customStatus, '') AS customStatus
            FROM tblUser AS U
            LEFT JOIN tblUserStatus AS US ON US.userID = U.userID AND US.locationID = {0} ";

        /// <summary>
        /// The users assigned to a location.
        /// </summary>
        public DataTable GetUsers(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                return GetTable(p, "SELECT * FROM tblUser WHERE locationID = @locationID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The members of a queue with their login status at the queue's location.
        /// </summary>
        public DataTable GetQueueUserWithLoginStatus(int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                return GetTable(p, string.Format(userStatusSelect, "(SELECT locationID FROM tblQueue WHERE queueID = @queueID)") +
                    "WHERE U.status = 1 AND U.userID IN (SELECT userID FROM tblUserQueue WHERE queueID = @queueID)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The active users of a location with their login status there.
        /// </summary>
        public DataView GetLocationUsersWithLoginStatus(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                return GetTable(p, string.Format(userStatusSelect, "@locationID") + "WHERE U.status = 1 AND U.locationID = @locationID").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The status of the queue's members at the location.
        /// </summary>
        public DataTable GetUserStatusByQueue(int queueID, int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                p.Add("@locationID", locationID, DbType.Int32);
                return GetTable(p, string.Format(userStatusSelect, "@locationID") + "WHERE U.status = 1 AND U.userID IN (SELECT userID FROM tblUserQueue WHERE queueID = @queueID)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The status of the users at the location.
        /// </summary>
        public DataTable GetUserStatuses(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                return GetTable(p, string.Format(userStatusSelect, "@locationID") + "WHERE U.status = 1 AND US.userID IS NOT NULL");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public string GetUserFullname(int userID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@userID", userID, DbType.Int32);
                object name = GetSingleValue(p, "SELECT CONCAT(firstName, ' ', lastName) AS fullName FROM tblUser WHERE userID = @userID", "fullName");
                return name == null || name == DBNull.Value ? "" : name.ToString();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
