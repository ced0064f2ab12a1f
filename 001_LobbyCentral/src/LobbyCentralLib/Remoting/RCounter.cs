using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Counter windows (tblCounter).
    /// </summary>
    public partial class RCounter : RBase
    {
        static CounterDS ToCounter(DataRow row)
        {
            if (row == null)
            {
                return null;
            }
            CounterDS counter = new CounterDS();
            counter.CounterID = GetDataRowForType<int>(row, "counterID");
            counter.CounterName = GetDataRowForType<string>(row, "counterName");
            counter.LocationID = GetDataRowForType<int>(row, "locationID");
            counter.AssignedTo = GetDataRowForType<int>(row, "assignedTo");
            counter.Status = GetDataRowForType<GeneralStatusType>(row, "status");
            return counter;
        }

        /// <summary>
        /// The active counter assigned to the user at the location, or null
        /// </summary>
        public CounterDS GetCounter(int locationID, int userID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@locationID", locationID, DbType.Int32);
                ph.Add("@userID", userID, DbType.Int32);
                return ToCounter(GetSingleRow(ph, "SELECT * FROM tblCounter WHERE locationID = @locationID AND assignedTo = @userID AND status = 1 ORDER BY counterID LIMIT 1"));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
