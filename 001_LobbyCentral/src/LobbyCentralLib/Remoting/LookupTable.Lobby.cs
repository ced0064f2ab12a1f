using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Lookup table items (tblLUT) as the lobby reads them.
    /// </summary>
    public partial class LookupTable : RBase
    {
        /// <summary>
        /// Lookup tables the lobby names by type.
        /// </summary>
        public enum LookupType
        {
            MobileCrossSell = 12
        }

        LookupTableModel GetItem(ParamHash p, string where)
        {
            DataRow row = GetSingleRow(p, "SELECT * FROM tblLUT WHERE " + where + " LIMIT 1");
            LookupTableModel item = new LookupTableModel();
            item.ItemName = "";
            item.ItemValue = "";
            item.ExtDesc = "";
            if (row != null)
            {
                item.LutItemID = GetDataRowForType<int>(row, "lutID");
                item.LutTableID = GetDataRowForType<long>(row, "lutTableID");
                item.ItemName = GetDataRowForType<string>(row, "itemName") ?? "";
                item.ItemValue = GetDataRowForType<string>(row, "itemValue") ?? "";
                item.ItemStatus = GetDataRowForType<long>(row, "itemStatus");
                item.ItemTypeID = GetDataRowForType<int>(row, "itemTypeID");
                item.ExtDesc = GetDataRowForType<string>(row, "extDesc") ?? "";
                item.Data = row["data"] == DBNull.Value ? null : (byte[])row["data"];
            }
            return item;
        }

        /// <summary>
        /// An item by its id; LutItemID is 0 when there is none.
        /// </summary>
        public LookupTableModel GetItem(int lutItemID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", lutItemID, DbType.Int32);
                return GetItem(p, "lutID = @lutID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public LookupTableModel GetItem(int lutTableID, string itemName)
        {
            return GetItem((LUTTableID)lutTableID, itemName);
        }
    }
}
