/*
 * Records one cross-sell answer on a request: which request, user and item, when it happened, its
 * status and free-text comments.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A cross-sell answer on a request.
    /// </summary>
    [Serializable]
    public partial class CrossSellDS
    {
        public int RequestID { get; set; }
        public DateTime SellDate { get; set; }
        public int UserID { get; set; }
        public int ItemID { get; set; }
        public CrossSellStatus Status { get; set; }
        public string Comments { get; set; }
    }
}
