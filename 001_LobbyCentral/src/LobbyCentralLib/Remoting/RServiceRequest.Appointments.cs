using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Appointments, the request search, and a request's detail (services, cross-sell answers).
    /// </summary>
    public partial class RServiceRequest : RBase
    {
        // An appointment with its customer, location, queue, requested user and (last) service.
        const string appointmentSelect = @"SELECT R.requestID, R.customerID, R.queueID, R.locationID, R.status, R.requestedUserID, R.createdBy,
                R.scheduledDate, R.timeIn, R.note, C.firstName, C.middleName, C.lastName,
                IFNULL(L.locationName, '') AS locationName, IFNULL(Q.queueName, '') AS queueName,
                IFNULL(CONCAT(U.firstName, ' ', U.lastName), 'First Available') AS requestedUserName,
                IFNULL(RS.serviceID, 0) AS serviceID, IFNULL(RS.serviceDescOvrd, '') AS serviceDescOvrd, IFNULL(S.serviceName, '') AS serviceName,
                CASE WHEN RS.serviceID > 0 THEN IFNULL(S.serviceName, '') ELSE IFNULL(RS.serviceDescOvrd, '') END AS serviceDescription
            FROM tblRequest AS R
            LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
            LEFT JOIN tblLocation AS L ON L.locationID = R.locationID
            LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID
            LEFT JOIN tblUser AS U ON U.userID = R.requestedUserID
            LEFT JOIN tblRequest_Service AS RS ON RS.reqServID = (SELECT MAX(reqServID) FROM tblRequest_Service WHERE requestID = R.requestID)
            LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID ";

        /// <summary>
        /// The appointments (confirmed or awaiting approval) scheduled from the start day to the end day.
        /// </summary>
        /// <param name="locationID">The location (0 = all).</param>
        public DataView GetAppointments(DateTime startDate, DateTime endDate, int locationID)
        {
            try
            {
                return GetAppointments(startDate, endDate, locationID, "R.status IN (@confirmed, @awaiting)", RequestStatusType.All);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The appointments with this status scheduled from the start day to the end day; 1900-01-01 for both: any day.
        /// </summary>
        /// <param name="locationID">The location (0 = all).</param>
        public DataView GetAppointments(DateTime startDate, DateTime endDate, int locationID, RequestStatusType status)
        {
            try
            {
                return GetAppointments(startDate, endDate, locationID, "R.status = @status", status);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        DataView GetAppointments(DateTime startDate, DateTime endDate, int locationID, string statusFilter, RequestStatusType status)
        {
            DateTime noDate = new DateTime(1900, 1, 1);
            ParamHash ph = new ParamHash();
            ph.Add("@locationID", locationID, DbType.Int32);
            ph.Add("@status", (int)status, DbType.Int32);
            ph.Add("@confirmed", (int)RequestStatusType.New, DbType.Int32);
            ph.Add("@awaiting", (int)RequestStatusType.AwaitingApproval, DbType.Int32);
            ph.Add("@anyDay", startDate.Date == noDate && endDate.Date == noDate, DbType.Boolean);
            ph.Add("@startDate", startDate.Date, DbType.DateTime);
            ph.Add("@endDate", endDate.Date.AddDays(1), DbType.DateTime);
            return GetTable(ph, appointmentSelect + "WHERE " + statusFilter + @" AND (@locationID = 0 OR R.locationID = @locationID)
                    AND (@anyDay OR (R.scheduledDate >= @startDate AND R.scheduledDate < @endDate))
                ORDER BY R.scheduledDate").DefaultView;
        }

        /// <summary>
        /// The requests of a search: by request ID (SearchBucket3) alone, or by time in (from the start day to the end day),
        /// first name (SearchBucket1), last name (SearchBucket2) and location (0 = all). currentUserID is the user of the
        /// request's last ticket.
        /// </summary>
        public DataTable SearchRequests(SearchParam param)
        {
            try
            {
                int requestID = 0;
                bool byID = !string.IsNullOrEmpty(param.SearchBucket3) && int.TryParse(param.SearchBucket3, out requestID);
                ParamHash ph = new ParamHash();
                ph.Add("@byID", byID, DbType.Boolean);
                ph.Add("@requestID", requestID, DbType.Int32);
                ph.Add("@startDate", param.StartDate.Date, DbType.DateTime);
                ph.Add("@endDate", param.EndDate.Date.AddDays(1), DbType.DateTime);
                ph.Add("@firstName", param.SearchBucket1 ?? "", DbType.String);
                ph.Add("@lastName", param.SearchBucket2 ?? "", DbType.String);
                ph.Add("@locationID", param.LocationID, DbType.Int32);
                return GetTable(ph, @"SELECT R.requestID, R.customerID, R.status, R.timeIn, R.queueID, R.locationID,
                        C.firstName, C.lastName, IFNULL(Q.queueName, '') AS queueName, IFNULL(Q.queueType, 0) AS queueType,
                        IFNULL(RT.userID, 0) AS currentUserID,
                        IFNULL(RS.serviceID, 0) AS serviceID, IFNULL(RS.serviceDescOvrd, '') AS serviceDescOvrd, IFNULL(S.serviceName, '') AS serviceName
                    FROM tblRequest AS R
                    LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
                    LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID
                    LEFT JOIN tblRequestTicket AS RT ON RT.ticketID = (SELECT MAX(ticketID) FROM tblRequestTicket WHERE requestID = R.requestID)
                    LEFT JOIN tblRequest_Service AS RS ON RS.reqServID = (SELECT MAX(reqServID) FROM tblRequest_Service WHERE requestID = R.requestID)
                    LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID
                    WHERE (@byID AND R.requestID = @requestID)
                        OR (NOT @byID AND R.timeIn >= @startDate AND R.timeIn < @endDate
                            AND (@firstName = '' OR C.firstName LIKE CONCAT(@firstName, '%'))
                            AND (@lastName = '' OR C.lastName LIKE CONCAT(@lastName, '%'))
                            AND (@locationID = 0 OR R.locationID = @locationID))");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The request's cross-sell answers with the item's name (key crossSellID).
        /// </summary>
        public DataTable GetCrossSellItemsByRequest(int requestID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", requestID, DbType.Int32);
                return GetTable(ph, @"SELECT X.crossSellID, X.requestID, X.itemID, X.status, X.sellDate, X.comments,
                        IFNULL(I.itemName, '') AS itemName, IFNULL(CONCAT(U.firstName, ' ', U.lastName), '') AS userName
                    FROM tblCrossSell AS X
                    LEFT JOIN tblLUT AS I ON I.lutID = X.itemID
                    LEFT JOIN tblUser AS U ON U.userID = X.userID
                    WHERE X.requestID = @requestID
                    ORDER BY X.crossSellID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <returns>true when the item was removed</returns>
        public bool DeleteCrossSellItem(int crossSellID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@crossSellID", crossSellID, DbType.Int32);
                return DeleteSingleRow(ph, "DELETE FROM tblCrossSell WHERE crossSellID = @crossSellID") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public void DeleteAllRequestService(int requestID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", requestID, DbType.Int32);
                DeleteSingleRow(ph, "DELETE FROM tblRequest_Service WHERE requestID = @requestID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
