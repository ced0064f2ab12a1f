using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The queue members the lobby reads and writes: queues, their members (tblUserQueue) and a user's queues.
    /// </summary>
    public partial class RLMQueue : RBase
    {
        public void WriteUserQueue(int userID, int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@userID", userID, DbType.Int32);
                p.Add("@queueID", queueID, DbType.Int32);
                DeleteSingleRow(p, @"INSERT INTO tblUserQueue (userID, queueID) SELECT @userID, @queueID FROM DUAL
                    WHERE NOT EXISTS (SELECT 1 FROM tblUserQueue WHERE userID = @userID AND queueID = @queueID)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public void DeleteUserQueues(int userID, int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@userID", userID, DbType.Int32);
                p.Add("@queueID", queueID, DbType.Int32);
                DeleteSingleRow(p, "DELETE FROM tblUserQueue WHERE userID = @userID AND queueID = @queueID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The queue's members.
        /// </summary>
        public DataTable GetQueueMembers(int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                return GetTable(p, @"SELECT U.userID, U.firstName, U.lastName, U.email, U.mobileNumber, U.mobileCarrier, U.userLevel, U.status
                    FROM tblUserQueue AS UQ JOIN tblUser AS U ON U.userID = UQ.userID WHERE UQ.queueID = @queueID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
