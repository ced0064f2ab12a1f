using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The counters (windows) of a location, as the lobby lists them.
    /// </summary>
    public partial class RCounter : RBase
    {
        public DataView GetCounters(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                return GetTable(p, "SELECT * FROM tblCounter WHERE locationID = @locationID").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
