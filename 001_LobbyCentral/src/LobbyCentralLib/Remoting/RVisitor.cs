/*
 * Reads and writes rows of tblVisitor through RBase's query helpers. GetVisitors lists a
 * location's visits for a range of days, joined with the customer, company and host names.
 * GetVisitor loads one visit into a VisitorDS, WriteVisit inserts or updates a visit from a
 * VisitorDS, and DeleteVisit removes one. A time of 1900-01-01 serves as the unset value:
 * GetVisitor uses it as the default, and GetVisitors treats any visitDate not after it as unset.
 * Each method builds a ParamHash of typed parameters, runs one statement and wraps any failure in
 * a new exception prefixed with the class and method name.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Visits of the visitor center (tblVisitor): walk-ins, kiosk sign-ins and scheduled visits.
    /// </summary>
    public partial class RVisitor : RBase
    {
        /// <summary>
        /// The visits of a location whose day (the visit date once the visitor has signed in, else the scheduled date)
        /// lies in the range, with the visitor's name and company and the host's name.
        /// </summary>
        public DataTable GetVisitors(DateTime fromDate, DateTime toDate, int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                // @fromDate drops the time of day and @toDate moves to midnight after toDate's
                // day, so the half-open range covers both whole days: fromDate at 10:30 on day D
                // and toDate at 09:00 on day D+2 select rows from D 00:00 up to, but not
                // including, D+3 00:00.
                p.Add("@fromDate", fromDate.Date, DbType.DateTime);
                p.Add("@toDate", toDate.Date.AddDays(1), DbType.DateTime);
                // The inner join to tblCustomer drops visits with no matching customer, while the
                // left joins keep visits without a company or host and give '' for those names. A
                // visit counts on its visitDate once that is after 1900-01-01, else on its
                // scheduledDateTime; rows are ordered by timeIn, then by scheduledDateTime.
                return GetTable(p, @"SELECT V.visitorID, V.customerID, V.locationID, V.createdBy, V.hostEmployee, V.status, V.badgeNumber, V.visitReason,
                        V.scheduledDateTime, V.visitDate, V.timeIn, V.timeSeen, V.timeOut, V.imageData,
                        C.firstName, C.middleName, C.lastName, IFNULL(CO.companyName, '') AS companyName,
                        IFNULL(CONCAT(U.firstName, ' ', U.lastName), '') AS employeeName
                    FROM tblVisitor AS V
                    JOIN tblCustomer AS C ON C.customerID = V.customerID
                    LEFT JOIN tblCompany AS CO ON CO.companyID = C.companyID
                    LEFT JOIN tblUser AS U ON U.userID = V.hostEmployee
                    WHERE V.locationID = @locationID
                        AND (CASE WHEN V.visitDate > '1900-01-01' THEN V.visitDate ELSE V.scheduledDateTime END) >= @fromDate
                        AND (CASE WHEN V.visitDate > '1900-01-01' THEN V.visitDate ELSE V.scheduledDateTime END) < @toDate
                    ORDER BY V.timeIn, V.scheduledDateTime");
            }
            catch (Exception e)
            {
                // Only the message text goes into the new exception, prefixed with the full class
                // name and the method name; the other methods here rethrow the same way.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A visit; VisitorID is 0 when there is none.
        /// </summary>
        public VisitorDS GetVisitor(int visitorID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@visitorID", visitorID, DbType.Int32);
                DataRow row = GetSingleRow(p, "SELECT * FROM tblVisitor WHERE visitorID = @visitorID");

                // The defaults are set before the row is checked, so an id with no row yields a
                // VisitorDS with VisitorID 0, empty strings, 1900-01-01 times and no image, which
                // is how a caller tells there is no visit.
                VisitorDS ds = new VisitorDS();
                ds.BadgeNumber = "";
                ds.VisitReason = "";
                ds.ScheduledDateTime = new DateTime(1900, 1, 1);
                ds.VisitDate = new DateTime(1900, 1, 1);
                ds.TimeIn = new DateTime(1900, 1, 1);
                ds.TimeSeen = new DateTime(1900, 1, 1);
                ds.TimeOut = new DateTime(1900, 1, 1);
                if (row != null)
                {
                    ds.VisitorID = GetDataRowForType<int>(row, "visitorID");
                    ds.CustomerID = GetDataRowForType<int>(row, "customerID");
                    ds.LocationID = GetDataRowForType<int>(row, "locationID");
                    ds.CreatedBy = GetDataRowForType<int>(row, "createdBy");
                    ds.HostEmployee = GetDataRowForType<int>(row, "hostEmployee");
                    ds.Status = GetDataRowForType<int>(row, "status");
                    // A null from the helper for a string column becomes "", so these strings
                    // match the no-row defaults.
                    ds.BadgeNumber = GetDataRowForType<string>(row, "badgeNumber") ?? "";
                    ds.VisitReason = GetDataRowForType<string>(row, "visitReason") ?? "";
                    ds.ScheduledDateTime = GetDataRowForType<DateTime>(row, "scheduledDateTime");
                    ds.VisitDate = GetDataRowForType<DateTime>(row, "visitDate");
                    ds.TimeIn = GetDataRowForType<DateTime>(row, "timeIn");
                    ds.TimeSeen = GetDataRowForType<DateTime>(row, "timeSeen");
                    ds.TimeOut = GetDataRowForType<DateTime>(row, "timeOut");
                    // imageData is read directly rather than through the helper: DBNull gives
                    // null, and any other value is cast to a byte array.
                    ds.ImageData = row["imageData"] == DBNull.Value ? null : (byte[])row["imageData"];
                }
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Writes a visit (a new one when VisitorID is 0).
        /// </summary>
        /// <returns>The visitorID.</returns>
        public int WriteVisit(VisitorDS visitorDS)
        {
            try
            {
                // All parameters are added for both paths; the INSERT omits visitorID from its
                // columns and leaves @visitorID unused.
                ParamHash p = new ParamHash();
                p.Add("@visitorID", visitorDS.VisitorID, DbType.Int32);
                p.Add("@customerID", visitorDS.CustomerID, DbType.Int32);
                p.Add("@locationID", visitorDS.LocationID, DbType.Int32);
                p.Add("@createdBy", visitorDS.CreatedBy, DbType.Int32);
                p.Add("@hostEmployee", visitorDS.HostEmployee, DbType.Int32);
                p.Add("@status", visitorDS.Status, DbType.Int32);
                // Null strings are sent as "", so the stored values match what GetVisitor returns
                // for an empty field.
                p.Add("@badgeNumber", visitorDS.BadgeNumber ?? "", DbType.String);
                p.Add("@visitReason", visitorDS.VisitReason ?? "", DbType.String);
                p.Add("@scheduledDateTime", visitorDS.ScheduledDateTime, DbType.DateTime);
                p.Add("@visitDate", visitorDS.VisitDate, DbType.DateTime);
                p.Add("@timeIn", visitorDS.TimeIn, DbType.DateTime);
                p.Add("@timeSeen", visitorDS.TimeSeen, DbType.DateTime);
                p.Add("@timeOut", visitorDS.TimeOut, DbType.DateTime);
                p.Add("@imageData", visitorDS.ImageData, DbType.Binary);
                // VisitorID 0 marks a new visit, the same value GetVisitor returns when no row
                // exists; for the INSERT, the method returns whatever WriteSingleRow gives back.
                if (visitorDS.VisitorID == 0)
                {
                    return WriteSingleRow(p, @"INSERT INTO tblVisitor (customerID, locationID, createdBy, hostEmployee, status, badgeNumber, visitReason,
                            scheduledDateTime, visitDate, timeIn, timeSeen, timeOut, imageData)
                        VALUES (@customerID, @locationID, @createdBy, @hostEmployee, @status, @badgeNumber, @visitReason,
                            @scheduledDateTime, @visitDate, @timeIn, @timeSeen, @timeOut, @imageData)");
                }
                // Any other id runs the UPDATE through DeleteSingleRow and overwrites every column
                // with the VisitorDS values, so fields the caller left unset are written over too.
                DeleteSingleRow(p, @"UPDATE tblVisitor SET customerID = @customerID, locationID = @locationID, createdBy = @createdBy, hostEmployee = @hostEmployee,
                        status = @status, badgeNumber = @badgeNumber, visitReason = @visitReason, scheduledDateTime = @scheduledDateTime, visitDate = @visitDate,
                        timeIn = @timeIn, timeSeen = @timeSeen, timeOut = @timeOut, imageData = @imageData
                    WHERE visitorID = @visitorID");
                // The caller's id is returned as given; this path does not check whether a row
                // with that id existed.
                return visitorDS.VisitorID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Removes the tblVisitor row with the given id in one DELETE statement.
        /// </summary>
        public void DeleteVisit(int visitorID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@visitorID", visitorID, DbType.Int32);
                DeleteSingleRow(p, "DELETE FROM tblVisitor WHERE visitorID = @visitorID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
