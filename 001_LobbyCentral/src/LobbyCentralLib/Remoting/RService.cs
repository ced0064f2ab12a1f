using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Services (tblService) and the queues offering them (tblQueueService).
    /// </summary>
    public partial class RService : RBase
    {
        /// <summary>
        /// The services of a queue (queueID -1 = every service) with the given status (GeneralStatusType.All = any).
        /// </summary>
        public DataTable GetServicesByQueue(int queueID, GeneralStatusType status)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                p.Add("@status", (int)status, DbType.Int32);
                p.Add("@all", status == GeneralStatusType.All, DbType.Boolean);
                return GetTable(p, @"SELECT DISTINCT S.serviceID, S.serviceName, S.status
                    FROM tblService AS S
                    LEFT JOIN tblQueueService AS QS ON QS.serviceID = S.serviceID
                    WHERE (@queueID = -1 OR QS.queueID = @queueID) AND (@all OR S.status = @status)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
