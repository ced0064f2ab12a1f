/*
 * Holds one ticket, which is one agent's handling of a request: the request, queue and user IDs,
 * seen and out times, comments and the action taken.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A ticket: one agent's handling of a request (tblRequestTicket).
    /// </summary>
    [Serializable]
    public partial class RequestTicketDS
    {
        public int TicketID { get; set; }
        public int RequestID { get; set; }
        public int QueueID { get; set; }
        public int UserID { get; set; }
        public DateTime TimeSeen { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so a ticket that is still open reads as DateTime.MinValue
        /// unless a value is set.
        /// </summary>
        public DateTime TimeOut { get; set; }
        public string Comments { get; set; }
        public TicketActionType TicketAction { get; set; }
    }
}
