using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Queues (tblQueue) and their members (tblUserQueue).
    /// </summary>
    public partial class RLMQueue : RBase
    {
        /// <summary>
        /// The queues the user is a member of (queueID, queueName, queueType, queueStatus, locationID...)
        /// </summary>
        public DataView GetUserQueues(int userID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userID", userID, DbType.Int32);
                return GetTable(ph, "SELECT Q.* FROM tblUserQueue UQ INNER JOIN tblQueue Q ON Q.queueID = UQ.queueID WHERE UQ.userID = @userID ORDER BY Q.queueName").DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The queues the user is a member of, whatever their status.
        /// </summary>
        public DataTable GetAllUserQueues(int userID)
        {
            return GetUserQueues(userID).Table;
        }
    }
}
