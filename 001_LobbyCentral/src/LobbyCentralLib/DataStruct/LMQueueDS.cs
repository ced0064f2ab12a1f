/*
 * Holds one queue: its ID, name, type, status, location, maximum wait time and whether it is
 * hidden from the QMonitor display.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A queue (tblQueue).
    /// </summary>
    [Serializable]
    public partial class LMQueueDS
    {
        public int QueueID { get; set; }
        public string QueueName { get; set; }
        public QueueType QueueType { get; set; }
        public GeneralStatusType QueueStatus { get; set; }
        public int LocationID { get; set; }
        /// <summary>
        /// A plain int; this class neither checks its range nor defines its unit.
        /// </summary>
        public int MaxWaitTime { get; set; }
        public bool HideFromQMonitor { get; set; }
    }
}
