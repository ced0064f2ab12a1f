using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The requests the repair page lists: broken places in the queue, wait/service time mismatches and closed
    /// requests without a ticket.
    /// </summary>
    public partial class RServiceRequest : RBase
    {
        /// <summary>
        /// Places in a queue (pending or in service) that the lobby cannot show: the request, its customer or its queue
        /// no longer exists, the request has no service, or the request is already closed; newest first.
        /// </summary>
        public DataView ReturnBrokenPendingServiceRequests()
        {
            try
            {
                return GetTable(new ParamHash(), @"SELECT RQ.requestID, RQ.queueID, RQ.locationID, RQ.dateIn, R.timeIn, R.status,
                        IFNULL(C.firstName, '') AS firstName, IFNULL(C.lastName, '') AS lastName, IFNULL(Q.queueName, '') AS queueName
                    FROM tblRequest_Queue AS RQ
                    LEFT JOIN tblRequest AS R ON R.requestID = RQ.requestID
                    LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
                    LEFT JOIN tblQueue AS Q ON Q.queueID = RQ.queueID
                    WHERE R.requestID IS NULL OR C.customerID IS NULL OR Q.queueID IS NULL
                        OR R.status IN (2, 3, 4)
                        OR NOT EXISTS (SELECT 1 FROM tblRequest_Service AS RS WHERE RS.requestID = RQ.requestID)
                    ORDER BY RQ.dateIn DESC").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Completed or abandoned requests whose closed tickets say the customer was seen before checking in (waitTime,
        /// in minutes, below 0) or was served for less than no time (serviceTime, the minutes of those tickets, below 0); newest first.
        /// </summary>
        public DataView GetMismatchRequests()
        {
            try
            {
                return GetTable(new ParamHash(), @"SELECT R.requestID, R.timeIn, R.status, C.firstName, C.lastName,
                        MIN(RT.timeSeen) AS timeSeen, MAX(RT.timeOut) AS timeOut,
                        TIMESTAMPDIFF(MINUTE, R.timeIn, MIN(RT.timeSeen)) AS waitTime,
                        SUM(TIMESTAMPDIFF(MINUTE, RT.timeSeen, RT.timeOut)) AS serviceTime
                    FROM tblRequest AS R
                    JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID AND RT.timeSeen > '1900-01-01' AND RT.timeOut > '1900-01-01'
                    LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
                    WHERE R.status IN (2, 3)
                    GROUP BY R.requestID, R.timeIn, R.status, C.firstName, C.lastName
                    HAVING waitTime < 0 OR serviceTime < 0
                    ORDER BY R.timeIn DESC").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Completed or abandoned requests that have no ticket (no one is recorded as having served them); newest first.
        /// </summary>
        public DataView GetClosedRequestsWithoutTicket()
        {
            try
            {
                return GetTable(new ParamHash(), @"SELECT R.requestID, R.timeIn, R.status, C.firstName, C.lastName, IFNULL(Q.queueName, '') AS queueName
                    FROM tblRequest AS R
                    LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
                    LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID
                    WHERE R.status IN (2, 3)
                        AND NOT EXISTS (SELECT 1 FROM tblRequestTicket AS RT WHERE RT.requestID = R.requestID)
                    ORDER BY R.timeIn DESC").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
