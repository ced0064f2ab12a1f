using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting;

namespace FSLib
{
    /// <summary>
    /// The data of the scheduled report tasks (TaskProcessor).
    /// </summary>
    public partial class FSTask : RBase
    {
        /// <summary>
        /// The requests checked in from startDate to the end of endDate, one row per ticket (request, queue, status,
        /// times), ordered by request
        /// </summary>
        public DataView GetDailyReportData(DateTime startDate, DateTime endDate)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@startDate", startDate.Date, DbType.DateTime);
                ph.Add("@endDate", endDate.Date.AddDays(1), DbType.DateTime);
                return GetTable(ph, GET_DAILY_REPORT_DATA).DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        private static readonly string GET_DAILY_REPORT_DATA =
            "SELECT R.requestID, R.locationID, R.status, R.timeIn, " +
            "IFNULL(T.timeSeen, '1900-01-01') AS timeSeen, IFNULL(T.timeOut, '1900-01-01') AS timeOut, " +
            "IF(IFNULL(T.queueID, 0) = 0, R.queueID, T.queueID) AS queueID, IFNULL(Q.queueType, 0) AS queueType " +
            "FROM tblRequest R " +
            "LEFT JOIN tblRequestTicket T ON T.requestID = R.requestID " +
            "LEFT JOIN tblQueue Q ON Q.queueID = IF(IFNULL(T.queueID, 0) = 0, R.queueID, T.queueID) " +
            "WHERE R.timeIn >= @startDate AND R.timeIn < @endDate " +
            "ORDER BY R.requestID, T.ticketID";
    }
}
