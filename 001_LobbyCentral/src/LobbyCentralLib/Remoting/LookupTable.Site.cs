using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Lookup table items (tblLUT): the members the site's start pages use (Common.GetMobileCarriers).
    /// </summary>
    public partial class LookupTable : RBase
    {
        /// <summary>
        /// The table's items (lutID, itemName, itemValue...)
        /// </summary>
        public DataSet GetItems(LUTTableID lutTableID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@lutTableID", (int)lutTableID, DbType.Int32);
                return GetRows(ph, "SELECT * FROM tblLUT WHERE lutTableID = @lutTableID ORDER BY itemName");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Inserts (LutItemID 0) or updates the item; newID is its id
        /// </summary>
        public bool WriteLUTItem(LookupTableModel item, out int newID)
        {
            WriteLUTItem(item, 0);
            newID = item.LutItemID;
            return newID > 0;
        }

        /// <summary>
        /// Inserts (LutItemID 0) or updates the item.
        /// </summary>
        public bool WriteLUTItem(LookupTableModel item)
        {
            WriteLUTItem(item, 0);
            return true;
        }
    }
}
