/*
 * Holds one lookup table item: its IDs, name and value, status, type, extra description and an
 * optional binary payload.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A lookup table item (tblLUT).
    /// </summary>
    [Serializable]
    public partial class LookupTableModel
    {
        public int LutItemID { get; set; }
        public long LutTableID { get; set; }
        public string ItemName { get; set; }
        public string ItemValue { get; set; }
        public long ItemStatus { get; set; }
        public int ItemTypeID { get; set; }
        public string ExtDesc { get; set; }
        /// <summary>
        /// Null when the item has no binary data.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
