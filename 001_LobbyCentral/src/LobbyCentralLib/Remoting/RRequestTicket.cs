/*
 * Reads and writes request tickets in tblRequestTicket. Each ticket records a user's handling of a
 * request in a queue, with the time seen, the time out, comments and an action. Tickets are
 * ordered by ticketID, so GetLastTicket's highest id is the same row GetTickets lists last.
 * WriteRequestTicket inserts when TicketID is 0 and updates otherwise.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Tickets (tblRequestTicket): each agent's handling of a request, from the time seen to the time out.
    /// </summary>
    public partial class RRequestTicket : RBase
    {
        /// <summary>
        /// The request's last ticket; TicketID is 0 when it has none.
        /// </summary>
        public RequestTicketDS GetLastTicket(int requestID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@requestID", requestID, DbType.Int32);
                // The highest ticketID is treated as the latest ticket, and LIMIT 1 returns just
                // that row.
                DataRow row = GetSingleRow(p, "SELECT * FROM tblRequestTicket WHERE requestID = @requestID ORDER BY ticketID DESC LIMIT 1");

                RequestTicketDS ds = new RequestTicketDS();
                ds.Comments = "";
                // When the request has no ticket, both times stay at 1900-01-01 rather than
                // DateTime.MinValue.
                ds.TimeSeen = new DateTime(1900, 1, 1);
                ds.TimeOut = new DateTime(1900, 1, 1);
                if (row != null)
                {
                    ds.TicketID = GetDataRowForType<int>(row, "ticketID");
                    ds.RequestID = GetDataRowForType<int>(row, "requestID");
                    ds.QueueID = GetDataRowForType<int>(row, "queueID");
                    ds.UserID = GetDataRowForType<int>(row, "userID");
                    ds.TimeSeen = GetDataRowForType<DateTime>(row, "timeSeen");
                    ds.TimeOut = GetDataRowForType<DateTime>(row, "timeOut");
                    ds.Comments = GetDataRowForType<string>(row, "comments") ?? "";
                    // ticketAction is read as the TicketActionType enum.
                    ds.TicketAction = GetDataRowForType<TicketActionType>(row, "ticketAction");
                }
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Writes a ticket (a new one when TicketID is 0).
        /// </summary>
        /// <returns>The ticketID.</returns>
        public int WriteRequestTicket(RequestTicketDS ticketDS)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@ticketID", ticketDS.TicketID, DbType.Int32);
                p.Add("@requestID", ticketDS.RequestID, DbType.Int32);
                p.Add("@queueID", ticketDS.QueueID, DbType.Int32);
                p.Add("@userID", ticketDS.UserID, DbType.Int32);
                p.Add("@timeSeen", ticketDS.TimeSeen, DbType.DateTime);
                p.Add("@timeOut", ticketDS.TimeOut, DbType.DateTime);
                p.Add("@comments", ticketDS.Comments ?? "", DbType.String);
                p.Add("@ticketAction", (int)ticketDS.TicketAction, DbType.Int32);
                // Only exactly 0 selects an insert. Any other id, including a negative one, goes
                // to the UPDATE.
                if (ticketDS.TicketID == 0)
                {
                    // The new id is returned but not stored back into ticketDS, unlike WriteQueue
                    // and WriteLocation.
                    return WriteSingleRow(p, @"INSERT INTO tblRequestTicket (requestID, queueID, userID, timeSeen, timeOut, comments, ticketAction)
                        VALUES (@requestID, @queueID, @userID, @timeSeen, @timeOut, @comments, @ticketAction)");
                }
                // The UPDATE rewrites every column of the matched row, and the method returns the
                // caller's TicketID whether or not a row matched.
                DeleteSingleRow(p, @"UPDATE tblRequestTicket SET requestID = @requestID, queueID = @queueID, userID = @userID, timeSeen = @timeSeen,
                        timeOut = @timeOut, comments = @comments, ticketAction = @ticketAction
                    WHERE ticketID = @ticketID");
                return ticketDS.TicketID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The request's tickets in order, with the user's and the queue's names
        /// </summary>
        public DataTable GetTickets(int requestID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", requestID, DbType.Int32);
                // In MySQL, CONCAT returns NULL when either name is NULL. A ticket with no
                // matching tblUser row is therefore shown as 'Mobile User', and a ticket whose
                // queue is missing gets an empty queueName.
                return GetTable(ph, @"SELECT T.ticketID, T.requestID, T.userID, T.comments, T.queueID, T.ticketAction, T.timeSeen, T.timeOut,
                        IFNULL(CONCAT(U.firstName, ' ', U.lastName), 'Mobile User') AS userName, IFNULL(Q.queueName, '') AS queueName
                    FROM tblRequestTicket AS T
                    LEFT JOIN tblUser AS U ON U.userID = T.userID
                    LEFT JOIN tblQueue AS Q ON Q.queueID = T.queueID
                    WHERE T.requestID = @requestID
                    ORDER BY T.ticketID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Deletes one ticket by its id. Its result is ignored, so an id that matches no row is not
        /// reported.
        /// </summary>
        public void DeleteRequestTicket(int ticketID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@ticketID", ticketID, DbType.Int32);
                DeleteSingleRow(ph, "DELETE FROM tblRequestTicket WHERE ticketID = @ticketID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
