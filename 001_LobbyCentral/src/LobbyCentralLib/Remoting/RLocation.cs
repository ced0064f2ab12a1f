using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Locations (tblLocation).
    /// </summary>
    public partial class RLocation : RBase
    {
        public DataTable GetLocations()
        {
            try
            {
                return GetTable(null, "SELECT * FROM tblLocation ORDER BY locationName");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The location, or an empty one (LocationID 0)
        /// </summary>
        public LocationDS GetLocation(int locationID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@locationID", locationID, DbType.Int32);
                DataRow row = GetSingleRow(ph, "SELECT * FROM tblLocation WHERE locationID = @locationID");
                LocationDS location = new LocationDS() { LocationName = "", TimezoneID = "" };
                if (row != null)
                {
                    location.LocationID = GetDataRowForType<int>(row, "locationID");
                    location.LocationName = GetDataRowForType<string>(row, "locationName");
                    location.Status = GetDataRowForType<int>(row, "status");
                    location.TimezoneID = GetDataRowForType<string>(row, "timezoneID");
                    location.Timezone = GetDataRowForType<int>(row, "timezone");
                    location.MaxWaitTime = GetDataRowForType<int>(row, "maxWaitTime");
                }
                return location;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
