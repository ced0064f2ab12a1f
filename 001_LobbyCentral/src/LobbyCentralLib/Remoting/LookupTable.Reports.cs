using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public partial class LookupTable : RBase
    {
        /// <summary>
        /// Inserts (LutItemID 0) or updates the item, in every language.
        /// </summary>
        public bool WriteLUTItem(LookupTableModel item)
        {
            WriteLUTItem(item, 0);
            return true;
        }
    }
}
