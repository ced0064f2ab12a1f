using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Lookup table items (tblLUT): writing an item as the system admin pages do.
    /// </summary>
    public partial class LookupTable : RBase
    {
        /// <summary>
        /// Inserts (LutItemID 0) or updates the item; a new item gets its LutItemID
        /// </summary>
        public bool WriteLUTItem(LookupTableModel item)
        {
            int newID;
            bool result = WriteLUTItem(item, out newID);
            item.LutItemID = newID;
            return result;
        }
    }
}
