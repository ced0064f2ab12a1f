using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// The queue's id, so that an edited queue (QueueMaint) is written back to its own row.
    /// </summary>
    public partial class LMQueueDS
    {
        public int QueueID { get; set; }
    }
}
