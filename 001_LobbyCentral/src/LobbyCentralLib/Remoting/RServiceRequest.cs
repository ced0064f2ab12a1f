/*
 * Maps tblRequest rows, joined with customers, queues, services and tickets, to ServiceRequestDS
 * and ServiceTicketDS objects, and back. Missing text becomes "" and a missing date becomes the
 * no-date placeholder (1900, 1, 1), so callers never get nulls in those fields. WriteRequest keeps
 * tblRequest and tblRequest_Queue in step: an open request has exactly one queue row, and the
 * lobby lists read through that row. Most list queries take a request's current service as the
 * tblRequest_Service row with the highest reqServID, and its current ticket as the highest
 * ticketID. The last few queries find rows that are out of step for a repair page. Date ranges are
 * whole days, with the end moved to the next midnight and compared with <.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Service requests (tblRequest), their place in the queues (tblRequest_Queue), their services (tblRequest_Service)
    /// and cross-sell answers (tblCrossSell).
    /// </summary>
    public partial class RServiceRequest : RBase
    {
        // The request with its customer, queue, current service and last ticket, as the lobby lists show it.
        const string activeRequestSelect = @"SELECT R.requestID, R.customerID, R.queueID, R.locationID, R.status, R.requestedUserID, R.createdBy,
                R.ticketNumber, R.counterName, R.specialReq, R.note, R.timeIn, R.dateCreated, R.scheduledDate, RQ.dateIn,
                C.firstName, C.middleName, C.lastName, Q.queueName, Q.queueType,
                IFNULL(RS.serviceID, 0) AS serviceID, IFNULL(RS.serviceDescOvrd, '') AS serviceDescOvrd, IFNULL(S.serviceName, '') AS serviceName,
                IFNULL(S.colorCode, '') AS colorCode, IFNULL(RT.userID, 0) AS userID, RT.timeSeen,
                IFNULL((SELECT CONCAT(firstName, ' ', lastName) FROM tblUser WHERE userID = RT.userID), '') AS serviceRep
            FROM tblRequest_Queue AS RQ
            JOIN tblRequest AS R ON R.requestID = RQ.requestID
            LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
            LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID
            LEFT JOIN tblRequest_Service AS RS ON RS.reqServID = (SELECT MAX(reqServID) FROM tblRequest_Service WHERE requestID = R.requestID)
            LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID
            LEFT JOIN tblRequestTicket AS RT ON RT.ticketID = (SELECT MAX(ticketID) FROM tblRequestTicket WHERE requestID = R.requestID) ";

        /// <summary>
        /// Never returns null. When the request does not exist, the result has RequestID 0, empty
        /// strings, an empty SpecialNeeds and placeholder dates.
        /// </summary>
        public ServiceRequestDS GetRequest(int requestID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@requestID", requestID, DbType.Int32);
                // tblRequest_Queue is joined with LEFT JOIN, so a closed request that has left its
                // queue is still found, with dateIn NULL. NULLIF turns an empty middle name into
                // NULL, and CONCAT_WS skips NULLs. So "Ann", "" and "Lee" become "Ann Lee", with
                // no double space.
                DataRow row = GetSingleRow(p, @"SELECT R.*, RQ.dateIn,
                        CONCAT_WS(' ', C.firstName, NULLIF(C.middleName, ''), C.lastName) AS customerName,
                        IFNULL(CONCAT(U.firstName, ' ', U.lastName), '') AS requestedUserName,
                        IFNULL(RS.serviceID, 0) AS serviceID, IFNULL(RS.serviceDescOvrd, '') AS serviceDescOvrd,
                        CASE WHEN RS.serviceID > 0 THEN IFNULL(S.serviceName, '') ELSE IFNULL(RS.serviceDescOvrd, '') END AS serviceDescription
                    FROM tblRequest AS R
                    LEFT JOIN tblRequest_Queue AS RQ ON RQ.requestID = R.requestID
                    LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
                    LEFT JOIN tblUser AS U ON U.userID = R.requestedUserID
                    LEFT JOIN tblRequest_Service AS RS ON RS.reqServID = (SELECT MAX(reqServID) FROM tblRequest_Service WHERE requestID = R.requestID)
                    LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID
                    WHERE R.requestID = @requestID");

                // The defaults are set before the row check, so the missing-request case and the
                // found case have the same non-null shape.
                ServiceRequestDS ds = new ServiceRequestDS();
                ds.Note = "";
                ds.ServiceDescOvrd = "";
                ds.ServiceDescription = "";
                ds.CounterName = "";
                ds.CustomerName = "";
                ds.RequestedUserName = "";
                ds.ImageFilename = "";
                ds.ExchangeAppointmentID = "";
                ds.SpecialNeeds = new string[0];
                ds.TimeIn = new DateTime(1900, 1, 1);
                ds.DateCreated = new DateTime(1900, 1, 1);
                ds.ScheduledDate = new DateTime(1900, 1, 1);
                ds.RQDateIn = new DateTime(1900, 1, 1);
                if (row != null)
                {
                    ds.RequestID = GetDataRowForType<int>(row, "requestID");
                    ds.CustomerID = GetDataRowForType<int>(row, "customerID");
                    ds.QueueID = GetDataRowForType<int>(row, "queueID");
                    ds.LocationID = GetDataRowForType<int>(row, "locationID");
                    ds.ServiceID = GetDataRowForType<int>(row, "serviceID");
                    ds.RequestedUserID = GetDataRowForType<int>(row, "requestedUserID");
                    ds.ReferredBy = GetDataRowForType<int>(row, "referredBy");
                    ds.CreatedBy = GetDataRowForType<int>(row, "createdBy");
                    ds.TicketNumber = GetDataRowForType<int>(row, "ticketNumber");
                    ds.CounterID = GetDataRowForType<int>(row, "counterID");
                    ds.AccountID = GetDataRowForType<int>(row, "accountID");
                    ds.OriginatingRequestID = GetDataRowForType<int>(row, "originatingRequestID");
                    ds.Status = GetDataRowForType<RequestStatusType>(row, "status");
                    ds.TimeIn = GetDataRowForType<DateTime>(row, "timeIn");
                    ds.DateCreated = GetDataRowForType<DateTime>(row, "dateCreated");
                    ds.ScheduledDate = GetDataRowForType<DateTime>(row, "scheduledDate");
                    // A request with no queue row (closed, for example) reports its time in as
                    // RQDateIn.
                    ds.RQDateIn = row["dateIn"] == DBNull.Value ? ds.TimeIn : GetDataRowForType<DateTime>(row, "dateIn");
                    ds.Note = GetDataRowForType<string>(row, "note") ?? "";
                    // No "" fallback is needed here because the SQL's IFNULL makes both columns
                    // non-null, even when the request has no service.
                    ds.ServiceDescOvrd = GetDataRowForType<string>(row, "serviceDescOvrd");
                    ds.ServiceDescription = GetDataRowForType<string>(row, "serviceDescription");
                    ds.CounterName = GetDataRowForType<string>(row, "counterName") ?? "";
                    ds.CustomerName = GetDataRowForType<string>(row, "customerName") ?? "";
                    // IFNULL in the SELECT already gives "" when no user is requested.
                    ds.RequestedUserName = GetDataRowForType<string>(row, "requestedUserName");
                    ds.ImageFilename = GetDataRowForType<string>(row, "imageFilename") ?? "";
                    ds.ExchangeAppointmentID = GetDataRowForType<string>(row, "exchangeAppointmentID") ?? "";
                    ds.NotifyBySMS = GetDataRowForType<bool>(row, "notifyBySMS");
                    // SpecialNeeds is stored as one comma-joined string by WriteRequest. For
                    // example, "wheelchair,interpreter" reads back as two entries.
                    string specialReq = GetDataRowForType<string>(row, "specialReq") ?? "";
                    // The length check matters: "".Split(',') would give one empty entry instead
                    // of an empty array.
                    ds.SpecialNeeds = specialReq.Length > 0 ? specialReq.Split(',') : new string[0];
                }
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Primary queue type, not an appointment, no queue-time reset, and queue entry time equal
        /// to TimeIn.
        /// </summary>
        public int WriteRequest(ServiceRequestDS requestDS)
        {
            // All the WriteRequest overloads end in the five-argument version.
            return WriteRequest(requestDS, QueueType.Primary, false, false, requestDS.TimeIn);
        }

        public int WriteRequest(ServiceRequestDS requestDS, QueueType queueType)
        {
            return WriteRequest(requestDS, queueType, false, false, requestDS.TimeIn);
        }

        public int WriteRequest(ServiceRequestDS requestDS, QueueType queueType, bool isAppointment)
        {
            return WriteRequest(requestDS, queueType, isAppointment, false, requestDS.TimeIn);
        }

        /// <summary>
        /// Writes a request (a new one when RequestID is 0) and keeps its place in the queue: an open request stays in
        /// tblRequest_Queue with its status; a completed or abandoned one (or an appointment not yet checked in) leaves it.
        /// A request never waits in its queue from before its time in (a request put back in the queue at a later time in).
        /// </summary>
        /// <param name="requestDS">The request.</param>
        /// <param name="queueType">The queue placement the caller names; the request goes to the queue of its QueueID.</param>
        /// <param name="isAppointment">The request is an appointment that is not checked in.</param>
        /// <param name="resetQueueTime">Restart the request's time in the queue at queueTimeIn.</param>
        /// <param name="queueTimeIn">The time the request entered the queue (for a new place in the queue).</param>
        /// <returns>The request ID (0 when nothing was written).</returns>
        public int WriteRequest(ServiceRequestDS requestDS, QueueType queueType, bool isAppointment, bool resetQueueTime, DateTime queueTimeIn)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@requestID", requestDS.RequestID, DbType.Int32);
                p.Add("@customerID", requestDS.CustomerID, DbType.Int32);
                p.Add("@queueID", requestDS.QueueID, DbType.Int32);
                p.Add("@locationID", requestDS.LocationID, DbType.Int32);
                p.Add("@status", (int)requestDS.Status, DbType.Int32);
                p.Add("@requestedUserID", requestDS.RequestedUserID, DbType.Int32);
                p.Add("@referredBy", requestDS.ReferredBy, DbType.Int32);
                p.Add("@createdBy", requestDS.CreatedBy, DbType.Int32);
                p.Add("@ticketNumber", requestDS.TicketNumber, DbType.Int32);
                p.Add("@counterID", requestDS.CounterID, DbType.Int32);
                // A null text field is written as "", which matches what GetRequest returns for a
                // missing value.
                p.Add("@counterName", requestDS.CounterName ?? "", DbType.String);
                p.Add("@accountID", requestDS.AccountID, DbType.Int32);
                p.Add("@originatingRequestID", requestDS.OriginatingRequestID, DbType.Int32);
                p.Add("@timeIn", requestDS.TimeIn, DbType.DateTime);
                p.Add("@dateCreated", requestDS.DateCreated, DbType.DateTime);
                p.Add("@scheduledDate", requestDS.ScheduledDate, DbType.DateTime);
                p.Add("@note", requestDS.Note ?? "", DbType.String);
                // A need that itself contains a comma comes back from GetRequest as two needs.
                p.Add("@specialReq", requestDS.SpecialNeeds != null ? string.Join(",", requestDS.SpecialNeeds) : "", DbType.String);
                p.Add("@notifyBySMS", requestDS.NotifyBySMS, DbType.Boolean);
                p.Add("@exchangeAppointmentID", requestDS.ExchangeAppointmentID ?? "", DbType.String);

                int requestID = requestDS.RequestID;
                // RequestID 0 means insert, and WriteSingleRow's result becomes the id that the
                // queue step below uses.
                if (requestID == 0)
                {
                    requestID = WriteSingleRow(p, @"INSERT INTO tblRequest (customerID, queueID, locationID, status, requestedUserID, referredBy, createdBy,
                            ticketNumber, counterID, counterName, accountID, originatingRequestID, timeIn, dateCreated, scheduledDate, note, specialReq, notifyBySMS, exchangeAppointmentID)
                        VALUES (@customerID, @queueID, @locationID, @status, @requestedUserID, @referredBy, @createdBy,
                            @ticketNumber, @counterID, @counterName, @accountID, @originatingRequestID, @timeIn, @dateCreated, @scheduledDate, @note, @specialReq, @notifyBySMS, @exchangeAppointmentID)");
                }
                else
                {
                    // A count of 0 alone does not mean the request is missing. The SELECT, which
                    // runs only when the update reports 0, confirms the row is absent before the
                    // method gives up.
                    if (DeleteSingleRow(p, @"UPDATE tblRequest SET customerID = @customerID, queueID = @queueID, locationID = @locationID, status = @status,
                            requestedUserID = @requestedUserID, referredBy = @referredBy, createdBy = @createdBy, ticketNumber = @ticketNumber,
                            counterID = @counterID, counterName = @counterName, accountID = @accountID, originatingRequestID = @originatingRequestID,
                            timeIn = @timeIn, dateCreated = @dateCreated, scheduledDate = @scheduledDate, note = @note, specialReq = @specialReq, notifyBySMS = @notifyBySMS, exchangeAppointmentID = @exchangeAppointmentID
                        WHERE requestID = @requestID") == 0 && GetSingleRow(p, "SELECT requestID FROM tblRequest WHERE requestID = @requestID") == null)
                    {
                        // The request does not exist, so the queue table is not touched.
                        return 0;
                    }
                }

                // A separate ParamHash carries the resolved requestID, which is the new id after
                // an insert.
                ParamHash q = new ParamHash();
                q.Add("@requestID", requestID, DbType.Int32);
                q.Add("@queueID", requestDS.QueueID, DbType.Int32);
                q.Add("@locationID", requestDS.LocationID, DbType.Int32);
                q.Add("@status", (int)requestDS.Status, DbType.Int32);
                // @dateIn is used only when the queue time is reset, or when a new queue row is
                // inserted.
                q.Add("@dateIn", queueTimeIn, DbType.DateTime);
                q.Add("@resetQueueTime", resetQueueTime, DbType.Boolean);
                q.Add("@timeIn", requestDS.TimeIn, DbType.DateTime);

                // Completed or Abandoned always removes the queue row. Status Appointment removes
                // it only when isAppointment is true; without that flag, an Appointment-status
                // request stays in or enters the queue.
                bool leavesQueue = requestDS.Status == RequestStatusType.Completed || requestDS.Status == RequestStatusType.Abandoned
                    || (isAppointment && requestDS.Status == RequestStatusType.Appointment);
                if (leavesQueue)
                {
                    DeleteSingleRow(q, "DELETE FROM tblRequest_Queue WHERE requestID = @requestID");
                }
                else
                {
                    // Without a reset, dateIn is moved forward to TimeIn but never back. With
                    // TimeIn 10:30, a stored 09:00 becomes 10:30, while a stored 11:00 stays.
                    if (DeleteSingleRow(q, @"UPDATE tblRequest_Queue SET queueID = @queueID, locationID = @locationID, status = @status,
                            dateIn = CASE WHEN @resetQueueTime THEN @dateIn WHEN dateIn < @timeIn THEN @timeIn ELSE dateIn END
                        WHERE requestID = @requestID") == 0)
                    {
                        // Runs when the update reports 0 rows. The NOT EXISTS guard keeps it from
                        // adding a second queue row if the row was there but nothing changed. A
                        // new row takes queueTimeIn as it is, without the TimeIn adjustment.
                        DeleteSingleRow(q, @"INSERT INTO tblRequest_Queue (requestID, queueID, locationID, status, dateIn)
                            SELECT @requestID, @queueID, @locationID, @status, @dateIn FROM DUAL
                            WHERE NOT EXISTS (SELECT 1 FROM tblRequest_Queue WHERE requestID = @requestID)");
                    }
                }
                return requestID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Deletes a request with its place in the queue, its services, tickets and cross-sell answers.
        /// </summary>
        /// <returns>true when something was deleted</returns>
        public bool DeleteRequest(int requestID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@requestID", requestID, DbType.Int32);
                // The child tables are cleared before tblRequest, all in one batch with one return
                // value.
                return DeleteSingleRow(p, @"DELETE FROM tblRequest_Queue WHERE requestID = @requestID;
                    DELETE FROM tblRequest_Service WHERE requestID = @requestID;
                    DELETE FROM tblRequestTicket WHERE requestID = @requestID;
                    DELETE FROM tblCrossSell WHERE requestID = @requestID;
                    DELETE FROM tblRequest WHERE requestID = @requestID;") > 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The where text is appended to the SQL as it is, and may end with ORDER BY and LIMIT.
        /// Failures are not caught here; they reach the calling public method's wrapper. With no
        /// matching row, the result has ReqServID 0, an empty override and placeholder times.
        /// </summary>
        ServiceTicketDS GetServiceTicket(ParamHash p, string where)
        {
            DataRow row = GetSingleRow(p, "SELECT * FROM tblRequest_Service WHERE " + where);
            ServiceTicketDS ds = new ServiceTicketDS();
            ds.ServiceDescOvrd = "";
            ds.TimeStart = new DateTime(1900, 1, 1);
            ds.TimeEnd = new DateTime(1900, 1, 1);
            if (row != null)
            {
                ds.ReqServID = GetDataRowForType<int>(row, "reqServID");
                ds.RequestID = GetDataRowForType<int>(row, "requestID");
                ds.ServiceID = GetDataRowForType<int>(row, "serviceID");
                ds.Ordinal = GetDataRowForType<int>(row, "ordinal");
                ds.ServiceDescOvrd = GetDataRowForType<string>(row, "serviceDescOvrd") ?? "";
                ds.TimeStart = GetDataRowForType<DateTime>(row, "timeStart");
                ds.TimeEnd = GetDataRowForType<DateTime>(row, "timeEnd");
            }
            return ds;
        }

        /// <summary>
        /// The request's current (last) service; ReqServID is 0 when it has none.
        /// </summary>
        public ServiceTicketDS GetLastRequestService(int requestID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@requestID", requestID, DbType.Int32);
                // Chooses by highest ordinal, then newest reqServID. This can differ from the
                // MAX(reqServID) row that the list queries join, when ordinals do not rise with
                // reqServID.
                return GetServiceTicket(p, "requestID = @requestID ORDER BY ordinal DESC, reqServID DESC LIMIT 1");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public ServiceTicketDS GetRequestService(int reqServID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@reqServID", reqServID, DbType.Int32);
                // An unknown reqServID gives the empty ticket, with ReqServID 0.
                return GetServiceTicket(p, "reqServID = @reqServID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Writes a service of a request (a new one when ReqServID is 0).
        /// </summary>
        /// <returns>The reqServID.</returns>
        public int WriteRequestService(ServiceTicketDS serviceDS)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@reqServID", serviceDS.ReqServID, DbType.Int32);
                p.Add("@requestID", serviceDS.RequestID, DbType.Int32);
                p.Add("@serviceID", serviceDS.ServiceID, DbType.Int32);
                p.Add("@serviceDescOvrd", serviceDS.ServiceDescOvrd ?? "", DbType.String);
                p.Add("@ordinal", serviceDS.Ordinal, DbType.Int32);
                p.Add("@timeStart", serviceDS.TimeStart, DbType.DateTime);
                p.Add("@timeEnd", serviceDS.TimeEnd, DbType.DateTime);
                // A new service's id comes from WriteSingleRow.
                if (serviceDS.ReqServID == 0)
                {
                    return WriteSingleRow(p, @"INSERT INTO tblRequest_Service (requestID, serviceID, serviceDescOvrd, ordinal, timeStart, timeEnd)
                        VALUES (@requestID, @serviceID, @serviceDescOvrd, @ordinal, @timeStart, @timeEnd)");
                }
                // An update returns the given ReqServID without checking whether a row matched.
                DeleteSingleRow(p, @"UPDATE tblRequest_Service SET requestID = @requestID, serviceID = @serviceID, serviceDescOvrd = @serviceDescOvrd,
                        ordinal = @ordinal, timeStart = @timeStart, timeEnd = @timeEnd
                    WHERE reqServID = @reqServID");
                return serviceDS.ReqServID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public DataTable GetRequestServices(int requestID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@requestID", requestID, DbType.Int32);
                // serviceName is "" for an ad-hoc service with serviceID 0, or when the service is
                // no longer in tblService.
                return GetTable(p, @"SELECT RS.reqServID, RS.requestID, RS.serviceID, RS.serviceDescOvrd, RS.ordinal, RS.timeStart, RS.timeEnd,
                        IFNULL(S.serviceName, '') AS serviceName
                    FROM tblRequest_Service AS RS
                    LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID
                    WHERE RS.requestID = @requestID
                    ORDER BY RS.ordinal, RS.reqServID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Each call adds a new row. Recording the same item twice gives two rows, each with its
        /// own crossSellID.
        /// </summary>
        public void WriteCrossSell(CrossSellDS crossSellDS)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@requestID", crossSellDS.RequestID, DbType.Int32);
                p.Add("@sellDate", crossSellDS.SellDate, DbType.DateTime);
                p.Add("@userID", crossSellDS.UserID, DbType.Int32);
                p.Add("@itemID", crossSellDS.ItemID, DbType.Int32);
                p.Add("@status", (int)crossSellDS.Status, DbType.Int32);
                p.Add("@comments", crossSellDS.Comments ?? "", DbType.String);
                WriteSingleRow(p, @"INSERT INTO tblCrossSell (requestID, sellDate, userID, itemID, status, comments)
                    VALUES (@requestID, @sellDate, @userID, @itemID, @status, @comments)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The open requests (still in a queue) of a location with the given status (RequestStatusType.istAll = any).
        /// Open requests stay listed until they are closed, so only the end of the range bounds them: older ones
        /// are the expired requests the lobby flags and the repair page fixes.
        /// </summary>
        public DataView GetActiveRequestsByLocation(int locationID, DateTime fromDate, DateTime toDate, RequestStatusType status)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                // The whole of toDate is included: any time on that day becomes the following
                // midnight, which is compared with <.
                p.Add("@toDate", toDate.Date.AddDays(1), DbType.DateTime);
                p.Add("@status", (int)status, DbType.Int32);
                // The @all flag lets one SQL text serve both cases: when it is true, the status
                // test always passes.
                p.Add("@all", status == RequestStatusType.istAll, DbType.Boolean);
                // Filters on the queue row's location. WriteRequest keeps that equal to the
                // request's location.
                return GetTable(p, activeRequestSelect + @"WHERE RQ.locationID = @locationID AND (@all OR R.status = @status) AND RQ.dateIn < @toDate").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The open requests of a queue with the given status (RequestStatusType.istAll = any); see GetActiveRequestsByLocation.
        /// </summary>
        public DataView GetActiveRequestsByQueue(int queueID, DateTime fromDate, DateTime toDate, RequestStatusType status)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                p.Add("@toDate", toDate.Date.AddDays(1), DbType.DateTime);
                p.Add("@status", (int)status, DbType.Int32);
                p.Add("@all", status == RequestStatusType.istAll, DbType.Boolean);
                // Filters on the queue row's queue, which WriteRequest sets from the request's
                // QueueID.
                return GetTable(p, activeRequestSelect + @"WHERE RQ.queueID = @queueID AND (@all OR R.status = @status) AND RQ.dateIn < @toDate").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The number of the queue's requests of that day with the given status.
        /// </summary>
        public int GetActiveQueueCount(int queueID, DateTime date, RequestStatusType status)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                p.Add("@fromDate", date.Date, DbType.DateTime);
                p.Add("@toDate", date.Date.AddDays(1), DbType.DateTime);
                p.Add("@status", (int)status, DbType.Int32);
                // Counts tblRequest, not the queue table, so closed requests count too when their
                // status matches. The day is bounded by timeIn, from midnight to the next
                // midnight.
                return Convert.ToInt32(GetSingleValue(p, @"SELECT COUNT(*) AS requests FROM tblRequest
                    WHERE queueID = @queueID AND status = @status AND timeIn >= @fromDate AND timeIn < @toDate", "requests"));
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A customer's requests, newest first.
        /// </summary>
        public DataTable GetCustomerRequests(int customerID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerID, DbType.Int32);
                // The service shown is the one with the highest reqServID. A request with no
                // service shows serviceID 0 and empty names.
                return GetTable(p, @"SELECT R.requestID, R.status, R.timeIn, R.queueID, Q.queueName,
                        IFNULL(RS.serviceID, 0) AS serviceID, IFNULL(RS.serviceDescOvrd, '') AS serviceDescOvrd, IFNULL(S.serviceName, '') AS serviceName
                    FROM tblRequest AS R
                    LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID
                    LEFT JOIN tblRequest_Service AS RS ON RS.reqServID = (SELECT MAX(reqServID) FROM tblRequest_Service WHERE requestID = R.requestID)
                    LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID
                    WHERE R.customerID = @customerID
                    ORDER BY R.timeIn DESC");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Requests with the given status whose day (the scheduled day of an appointment, else the time in) lies in the range.
        /// </summary>
        /// <param name="locationID">The location (0 = all).</param>
        public DataTable GetRequests(int locationID, RequestStatusType status, DateTime fromDate, DateTime toDate)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                p.Add("@status", (int)status, DbType.Int32);
                p.Add("@fromDate", fromDate.Date, DbType.DateTime);
                p.Add("@toDate", toDate.Date.AddDays(1), DbType.DateTime);
                // A scheduledDate after the placeholder marks a scheduled day, and that day is
                // used for the range; otherwise timeIn is used. No ORDER BY is given, so the row
                // order is up to the database.
                return GetTable(p, @"SELECT R.requestID, R.customerID, R.queueID, R.locationID, R.status, R.requestedUserID, R.scheduledDate, R.timeIn, R.note,
                        C.firstName, C.middleName, C.lastName,
                        IFNULL(RS.serviceID, 0) AS serviceID, IFNULL(RS.serviceDescOvrd, '') AS serviceDescOvrd, IFNULL(S.serviceName, '') AS serviceName
                    FROM tblRequest AS R
                    LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
                    LEFT JOIN tblRequest_Service AS RS ON RS.reqServID = (SELECT MAX(reqServID) FROM tblRequest_Service WHERE requestID = R.requestID)
                    LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID
                    WHERE R.status = @status AND (@locationID = 0 OR R.locationID = @locationID)
                        AND (CASE WHEN R.scheduledDate > '1900-01-01' THEN R.scheduledDate ELSE R.timeIn END) >= @fromDate
                        AND (CASE WHEN R.scheduledDate > '1900-01-01' THEN R.scheduledDate ELSE R.timeIn END) < @toDate");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The tickets of a work (contact) queue created in the range.
        /// </summary>
        public DataView GetContactQueueRequests(int queueID, DateTime fromDate, DateTime toDate)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                p.Add("@fromDate", fromDate.Date, DbType.DateTime);
                p.Add("@toDate", toDate.Date.AddDays(1), DbType.DateTime);
                // Filters on dateCreated rather than timeIn, and on every status.
                return GetTable(p, @"SELECT R.requestID, R.customerID, R.status, R.dateCreated, R.timeIn, R.requestedUserID, R.note,
                        CONCAT_WS(' ', C.firstName, NULLIF(C.middleName, ''), C.lastName) AS customerName,
                        IFNULL(RS.serviceID, 0) AS serviceID, IFNULL(RS.serviceDescOvrd, '') AS serviceDescOvrd, IFNULL(S.serviceName, '') AS serviceName
                    FROM tblRequest AS R
                    LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID
                    LEFT JOIN tblRequest_Service AS RS ON RS.reqServID = (SELECT MAX(reqServID) FROM tblRequest_Service WHERE requestID = R.requestID)
                    LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID
                    WHERE R.queueID = @queueID AND R.dateCreated >= @fromDate AND R.dateCreated < @toDate").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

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
                // The two statuses are listed in the filter text; the status argument passed here
                // does not appear in that filter.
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
                // Matches exactly the one status given.
                return GetAppointments(startDate, endDate, locationID, "R.status = @status", status);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// statusFilter is spliced into the SQL text, so callers pass only fixed strings that use
        /// the bound parameters.
        /// </summary>
        DataView GetAppointments(DateTime startDate, DateTime endDate, int locationID, string statusFilter, RequestStatusType status)
        {
            DateTime noDate = new DateTime(1900, 1, 1);
            ParamHash ph = new ParamHash();
            ph.Add("@locationID", locationID, DbType.Int32);
            ph.Add("@status", (int)status, DbType.Int32);
            ph.Add("@confirmed", (int)RequestStatusType.Appointment, DbType.Int32);
            ph.Add("@awaiting", (int)RequestStatusType.AwaitingApproval, DbType.Int32);
            // Both dates must fall on the placeholder day for every day to match. If only one is
            // the placeholder, the range is used as given.
            ph.Add("@anyDay", startDate.Date == noDate && endDate.Date == noDate, DbType.Boolean);
            ph.Add("@startDate", startDate.Date, DbType.DateTime);
            // The end day is included by moving it to the next midnight.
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
                // Only text that parses fully as an int searches by id. "123" finds request 123
                // whatever the dates, names and location; "12a" or "" falls back to the date and
                // name search.
                bool byID = !string.IsNullOrEmpty(param.SearchBucket3) && int.TryParse(param.SearchBucket3, out requestID);
                ParamHash ph = new ParamHash();
                ph.Add("@byID", byID, DbType.Boolean);
                ph.Add("@requestID", requestID, DbType.Int32);
                ph.Add("@startDate", param.StartDate.Date, DbType.DateTime);
                ph.Add("@endDate", param.EndDate.Date.AddDays(1), DbType.DateTime);
                // The names are prefix matches: "Jo" matches "John" and "Joan". A % or _ typed in
                // the box also acts as a LIKE wildcard.
                ph.Add("@firstName", param.SearchBucket1 ?? "", DbType.String);
                ph.Add("@lastName", param.SearchBucket2 ?? "", DbType.String);
                ph.Add("@locationID", param.LocationID, DbType.Int32);
                // currentUserID is 0 when the request has no ticket.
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
                // itemID is matched against lutID without a lutTableID filter. The user name is ""
                // when the user row is gone.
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
                // crossSellID is the key, so at most one row is removed.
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
                // After this, the lookups that read a request's current service give serviceID 0
                // for it.
                DeleteSingleRow(ph, "DELETE FROM tblRequest_Service WHERE requestID = @requestID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Places in a queue (pending or in service) that the lobby cannot show: the request, its customer or its queue
        /// no longer exists, the request has no service, or the request is already closed; newest first.
        /// </summary>
        public DataView ReturnBrokenPendingServiceRequests()
        {
            try
            {
                // tblRequest, tblCustomer and tblQueue are all joined with LEFT JOIN, so a queue
                // row whose request, customer or queue is missing still appears, with NULL or ""
                // in those columns. The queue is taken from the queue row itself. The literal
                // status codes in the IN list are matched as stored.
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
                // Only tickets with both timeSeen and timeOut after the placeholder count.
                // waitTime runs from timeIn to the earliest timeSeen, and serviceTime adds up each
                // ticket's seen-to-out minutes. TIMESTAMPDIFF truncates to whole minutes: seen 5
                // minutes before checking in gives -5 and is listed, but 30 seconds before gives 0
                // and is not.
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
                // A request with at least one ticket of any kind is left out.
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
                // The inner join on tblRequest_Queue limits the list to visitors still in a queue.
                // The range is bounded by the request's time in, in whole days, and the list runs
                // oldest first. The company comes from the customer's companyID.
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
