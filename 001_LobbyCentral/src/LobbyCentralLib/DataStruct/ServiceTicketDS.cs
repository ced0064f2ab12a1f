/*
 * Holds one service given on a request: its own ID, the request and service IDs, an ordinal, an
 * override description and start and end times.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A service given on a request (tblRequest_Service).
    /// </summary>
    [Serializable]
    public partial class ServiceTicketDS
    {
        public int ReqServID { get; set; }
        public int RequestID { get; set; }
        public int ServiceID { get; set; }
        /// <summary>
        /// A plain int; this class does not enforce uniqueness or a starting value.
        /// </summary>
        public int Ordinal { get; set; }
        public string ServiceDescOvrd { get; set; }
        public DateTime TimeStart { get; set; }
        public DateTime TimeEnd { get; set; }
    }
}
