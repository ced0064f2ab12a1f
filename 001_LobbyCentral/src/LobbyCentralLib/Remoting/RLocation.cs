/*
 * Reads and writes location rows in tblLocation through the inherited RBase helpers, and reports
 * whether queues, users, user-location links, counters or requests still refer to a location.
 * GetLocation and WriteLocation use LocationID 0 to mean a location that is not stored, as
 * RLMQueue does for queues. DeleteLocation removes only the tblLocation row and does not call
 * IsLocationInUse itself.
 */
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
        /// <summary>
        /// Returns every location ordered by name, including inactive ones.
        /// </summary>
        public DataTable GetLocations()
        {
            try
            {
                // The query has no parameters, so null is passed instead of a ParamHash.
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
                // The empty-string defaults apply only when no row is found. Otherwise both fields
                // are overwritten by the values read below.
                LocationDS location = new LocationDS() { LocationName = "", TimezoneID = "" };
                if (row != null)
                {
                    location.LocationID = GetDataRowForType<int>(row, "locationID");
                    location.LocationName = GetDataRowForType<string>(row, "locationName");
                    location.Status = GetDataRowForType<int>(row, "status");
                    location.TimezoneID = GetDataRowForType<string>(row, "timezoneID");
                    // Both timezoneID, read as a string, and timezone, read as an int, are copied
                    // from the row.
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

        /// <summary>
        /// Inserts the location (LocationID 0) or updates it.
        /// </summary>
        public bool WriteLocation(LocationDS location)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", location.LocationID, DbType.Int32);
                p.Add("@locationName", location.LocationName ?? "", DbType.String);
                p.Add("@status", location.Status, DbType.Int32);
                p.Add("@timezoneID", location.TimezoneID ?? "", DbType.String);
                p.Add("@timezone", location.Timezone, DbType.Int32);
                p.Add("@maxWaitTime", location.MaxWaitTime, DbType.Int32);

                // A positive LocationID updates the existing row. Zero or a negative id inserts a
                // new one.
                if (location.LocationID > 0)
                {
                    DeleteSingleRow(p, @"UPDATE tblLocation SET locationName = @locationName, status = @status, timezoneID = @timezoneID,
                        timezone = @timezone, maxWaitTime = @maxWaitTime WHERE locationID = @locationID");
                }
                else
                {
                    // The new id is written back into the caller's LocationDS.
                    location.LocationID = WriteSingleRow(p, @"INSERT INTO tblLocation (locationName, status, timezoneID, timezone, maxWaitTime)
                        VALUES (@locationName, @status, @timezoneID, @timezone, @maxWaitTime)");
                }
                // On the update path this is true for any positive LocationID, even if no row
                // matched. On the insert path it is true when WriteSingleRow returns a positive
                // id, for example 7.
                return location.LocationID > 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// True when a queue, user, counter or request refers to the location.
        /// </summary>
        public bool IsLocationInUse(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                // Each EXISTS evaluates to 1 or 0 in MySQL, so a single reference from any of the
                // five tables returns true.
                object inUse = GetSingleValue(p, @"SELECT (EXISTS (SELECT 1 FROM tblQueue WHERE locationID = @locationID)
                    OR EXISTS (SELECT 1 FROM tblUser WHERE locationID = @locationID)
                    OR EXISTS (SELECT 1 FROM tblUserLocation WHERE locationID = @locationID)
                    OR EXISTS (SELECT 1 FROM tblCounter WHERE locationID = @locationID)
                    OR EXISTS (SELECT 1 FROM tblRequest WHERE locationID = @locationID)) AS inUse", "inUse");
                return Convert.ToInt32(inUse) != 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Returns true when DeleteSingleRow reports a result above zero. Rows in other tables that
        /// refer to the location are not touched.
        /// </summary>
        public bool DeleteLocation(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                return DeleteSingleRow(p, "DELETE FROM tblLocation WHERE locationID = @locationID") > 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
