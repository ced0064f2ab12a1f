/*
 * Carries one audit log entry: the kind of event, when it happened, which user ID did it, and a
 * free-text activity.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// An audit log entry (tblSystemTransaction).
    /// </summary>
    [Serializable]
    public partial class AuditTransactionModel
    {
        public SystemTransactionAuditType LogType { get; set; }
        public DateTime TranDateTime { get; set; }
        public int UserID { get; set; }
        public string Activity { get; set; }
    }
}
