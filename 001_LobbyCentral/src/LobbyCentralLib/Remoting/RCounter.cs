/*
 * Reads and writes counter rows in tblCounter and hands them to callers as CounterDS objects or as
 * a DataView. Each method builds a ParamHash of typed parameters and runs one SQL statement
 * through the RBase helpers. Single rows are turned into objects by ToCounter, which is also how a
 * missing row becomes null. WriteCounter treats a positive CounterID as an existing row to update;
 * any other ID inserts a row and stores the returned ID back on the object. Every failure is
 * rethrown as a new Exception whose message starts with the class and method name.
 */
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
        /// <summary>
        /// Maps one tblCounter row to a CounterDS through GetDataRowForType, which also turns the
        /// status column into GeneralStatusType. A null row yields null, and that is how both
        /// GetCounter overloads report that nothing was found.
        /// </summary>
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
                // Only rows with status 1 count. When the user holds several such counters at the
                // location, the lowest counterID is returned. No match gives a null row and so a
                // null counter.
                return ToCounter(GetSingleRow(ph, "SELECT * FROM tblCounter WHERE locationID = @locationID AND assignedTo = @userID AND status = 1 ORDER BY counterID LIMIT 1"));
            }
            catch (Exception ex)
            {
                // Only the caught message is carried over, prefixed like
                // "GalsaRel.LobbyCentral.AppServer.Remoting.RCounter.GetCounter: <message>". The
                // original exception is not attached as an inner exception.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The counters of a location, with the name of the user each is assigned to (assignedToName) and the location's name.
        /// </summary>
        public DataView GetCounters(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                // The LEFT JOINs keep counters that have no assigned user or no location row.
                // CONCAT yields NULL when either name part is NULL, so IFNULL turns both that case
                // and a missing user into an empty assignedToName.
                return GetTable(p, @"SELECT C.*, IFNULL(CONCAT(U.firstName, ' ', U.lastName), '') AS assignedToName, IFNULL(L.locationName, '') AS locationName
                    FROM tblCounter AS C
                    LEFT JOIN tblUser AS U ON U.userID = C.assignedTo
                    LEFT JOIN tblLocation AS L ON L.locationID = C.locationID
                    WHERE C.locationID = @locationID ORDER BY C.counterName").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A counter; null when there is none.
        /// </summary>
        public CounterDS GetCounter(int counterID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@counterID", counterID, DbType.Int32);
                // An unknown counterID gives a null row, which ToCounter returns as null.
                return ToCounter(GetSingleRow(p, "SELECT * FROM tblCounter WHERE counterID = @counterID"));
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Inserts the counter (CounterID 0) or updates it; returns the number of rows written.
        /// </summary>
        public int WriteCounter(CounterDS counter)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@counterID", counter.CounterID, DbType.Int32);
                p.Add("@counterName", counter.CounterName ?? "", DbType.String);
                p.Add("@locationID", counter.LocationID, DbType.Int32);
                p.Add("@assignedTo", counter.AssignedTo, DbType.Int32);
                p.Add("@status", (int)counter.Status, DbType.Int32);

                // Only a positive CounterID updates; 0 or a negative ID takes the insert path.
                // Here DeleteSingleRow runs the UPDATE and returns the affected row count, so 0
                // means no row had that ID.
                if (counter.CounterID > 0)
                {
                    return DeleteSingleRow(p, @"UPDATE tblCounter SET counterName = @counterName, locationID = @locationID, assignedTo = @assignedTo,
                        status = @status WHERE counterID = @counterID");
                }
                // The value WriteSingleRow returns becomes CounterID on the caller's object, so
                // the same object can be passed again to update it. A result of 0 or less is
                // reported as 0 rows written.
                counter.CounterID = WriteSingleRow(p, @"INSERT INTO tblCounter (counterName, locationID, assignedTo, status)
                    VALUES (@counterName, @locationID, @assignedTo, @status)");
                return counter.CounterID > 0 ? 1 : 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Deletes the counter; returns the number of rows deleted.
        /// </summary>
        public int DeleteCounter(int counterID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@counterID", counterID, DbType.Int32);
                // Returns 0 when no counter has that ID.
                return DeleteSingleRow(p, "DELETE FROM tblCounter WHERE counterID = @counterID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
