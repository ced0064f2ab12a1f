using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public partial class RServiceRequest : RBase
    {
        /// <summary>
        /// The visitors signed in at a location in the range who have not signed out yet (their requests still in a queue),
        /// with their company, host and reason for the visit (the service).
        /// </summary>
        public DataView GetActiveVisitorRequests(int locationID, DateTime fromDate, DateTime toDate)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                p.Add("@fromDate", fromDate.Date, DbType.DateTime);
                p.Add("@toDate", toDate.Date.AddDays(1), DbType.DateTime);
                return GetTable(p, @"SELECT R.requestID, R.customerID, R.queueID, R.locationID, R.status, R.requestedUserID, R.timeIn, R.note,
                        C.firstName, C.middleName, C.lastName, IFNULL(CO.companyName, '') AS companyName, Q.queueName,
                        IFNULL(CONCAT(U.firstName, ' ', U.lastName), '') AS requestedUserName,
                        IFNULL(RS.serviceID, 0) AS serviceID, IFNULL(RS.serviceDescOvrd, '') AS serviceDescOvrd, IFNULL(S.serviceName, '') AS serviceName
                    FROM tblRequest_Queue AS RQ
                    JOIN tblRequest AS R ON R.requestID = RQ.requestID
                    LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
                    LEFT JOIN tblCompany AS CO ON CO.companyID = C.companyID
                    LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID
                    LEFT JOIN tblUser AS U ON U.userID = R.requestedUserID
                    LEFT JOIN tblRequest_Service AS RS ON RS.reqServID = (SELECT MAX(reqServID) FROM tblRequest_Service WHERE requestID = R.requestID)
                    LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID
                    WHERE RQ.locationID = @locationID AND R.timeIn >= @fromDate AND R.timeIn < @toDate
                    ORDER BY R.timeIn").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
