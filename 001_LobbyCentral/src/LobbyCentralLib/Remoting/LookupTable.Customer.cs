using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public partial class LookupTable : RBase
    {
        /// <summary>
        /// The (first) item of a table that holds a single item, such as the customer field settings; LutItemID is 0
        /// when there is none.
        /// </summary>
        public LookupTableModel GetItem(LUTTableID lutTableID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", (long)lutTableID, DbType.Int64);
                return GetItem(p, "lutTableID = @lutTableID ORDER BY lutID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
