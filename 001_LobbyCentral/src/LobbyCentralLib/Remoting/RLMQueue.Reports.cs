using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public partial class RLMQueue : RBase
    {
        /// <summary>
        /// The queues of a type at every location, with their location's name.
        /// </summary>
        public DataTable GetQueues(QueueType queueType)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueType", (int)queueType, DbType.Int32);
                return GetTable(p, queueSelect + "WHERE Q.queueType = @queueType ORDER BY Q.queueName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
