using System;
using System.Data;
using System.Reflection;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The system settings row (tblSystemData).
    /// </summary>
    public partial class RSystemData : RBase
    {
        public SystemDataModel GetSystemData()
        {
            try
            {
                DataRow row = GetSingleRow(null, "SELECT * FROM tblSystemData ORDER BY systemDataID LIMIT 1");
                return row == null ? null : ToModel<SystemDataModel>(row);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
