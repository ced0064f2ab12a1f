/*
 * Holds one visit: visitor, customer, location, creator and host IDs, a status, badge number,
 * reason, scheduled and actual timestamps, and an optional image.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A visit (visitor center).
    /// </summary>
    [Serializable]
    public partial class VisitorDS
    {
        public int VisitorID { get; set; }
        public int CustomerID { get; set; }
        public int LocationID { get; set; }
        public int CreatedBy { get; set; }
        public int HostEmployee { get; set; }
        /// <summary>
        /// An int rather than an enum.
        /// </summary>
        public int Status { get; set; }
        public string BadgeNumber { get; set; }
        public string VisitReason { get; set; }
        /// <summary>
        /// All five timestamps are non-nullable DateTime, so an unset one reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ScheduledDateTime { get; set; }
        public DateTime VisitDate { get; set; }
        public DateTime TimeIn { get; set; }
        public DateTime TimeSeen { get; set; }
        public DateTime TimeOut { get; set; }
        /// <summary>
        /// Null when no image is held.
        /// </summary>
        public byte[] ImageData { get; set; }
    }
}
