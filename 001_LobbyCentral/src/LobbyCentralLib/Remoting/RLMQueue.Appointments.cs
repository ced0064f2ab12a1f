using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// A queue's name, as the request search shows it.
    /// </summary>
    public partial class RLMQueue : RBase
    {
        /// <summary>
        /// The queue's name ("" when there is no such queue)
        /// </summary>
        public string GetQueueName(int queueID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@queueID", queueID, DbType.Int32);
                DataRow row = GetSingleRow(ph, "SELECT queueName FROM tblQueue WHERE queueID = @queueID");
                return row != null ? GetDataRowForType<string>(row, "queueName") : "";
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
