/*
 * Holds one counter window: its ID, name and location ID, the int in AssignedTo, and a general
 * status value.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// A counter window (tblCounter).
    /// </summary>
    [Serializable]
    public partial class CounterDS
    {
        public int CounterID { get; set; }
        public string CounterName { get; set; }
        public int LocationID { get; set; }
        public int AssignedTo { get; set; }
        public GeneralStatusType Status { get; set; }
    }
}
