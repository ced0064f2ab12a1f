using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// A request's tickets, as the request detail shows and edits them.
    /// </summary>
    public partial class RRequestTicket : RBase
    {
        /// <summary>
        /// The request's tickets in order, with the user's and the queue's names
        /// </summary>
        public DataTable GetTickets(int requestID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", requestID, DbType.Int32);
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
