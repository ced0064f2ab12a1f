/*
 * Holds one appointment slot reservation: the request, location, customer and queue IDs, a request
 * status, and the slot's date and time.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// An appointment slot reservation.
    /// </summary>
    [Serializable]
    public partial class ReservationDS
    {
        public int RequestID { get; set; }
        public int LocationID { get; set; }
        public int CustID { get; set; }
        public int QueueID { get; set; }
        public RequestStatusType Status { get; set; }
        public DateTime SlotDate { get; set; }
        /// <summary>
        /// The date and the time are separate DateTime fields; callers combine them as needed.
        /// </summary>
        public DateTime SlotTime { get; set; }
    }
}
