/*
 * Appends one audit entry to tblSystemTransaction per call, storing LogType as its int and a null
 * Activity as "". It returns what WriteSingleRow gives for the insert, which WriteService and
 * WriteUser elsewhere take as the new row's id. A failure is rethrown as a new Exception prefixed
 * with the type and method name.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The audit log (tblSystemTransaction).
    /// </summary>
    public partial class RSystemTransaction : RBase
    {
        public int WriteTransaction(AuditTransactionModel transaction)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@logType", (int)transaction.LogType, DbType.Int32);
                ph.Add("@tranDateTime", transaction.TranDateTime, DbType.DateTime);
                ph.Add("@userID", transaction.UserID, DbType.Int32);
                ph.Add("@activity", transaction.Activity ?? "", DbType.String);
                return WriteSingleRow(ph, "INSERT INTO tblSystemTransaction (logType, tranDateTime, userID, activity) VALUES (@logType, @tranDateTime, @userID, @activity)");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
