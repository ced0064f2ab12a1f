/*
 * Holds a pending request in flat form for JSON clients. Times, names and the colour come as
 * ready-made strings, and the status comes as a plain int rather than an enum.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A pending request as the clients of handlers/LCDataService.ashx read it (JSON).
    /// </summary>
    [Serializable]
    public partial class MobileRequestDS
    {
        public int RequestID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A string, not a DateTime, so it is passed on as text without conversion here.
        /// </summary>
        public string CheckIntime { get; set; }
        public string ServiceDesc { get; set; }
        public string Notes { get; set; }
        public string QueueName { get; set; }
        public int Status { get; set; }
        public string HTMLColorCode { get; set; }
        public string WaitingFor { get; set; }
        public int WaitingForID { get; set; }
        public string InServiceWith { get; set; }
    }
}
