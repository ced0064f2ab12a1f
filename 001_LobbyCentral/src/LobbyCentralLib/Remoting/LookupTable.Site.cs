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
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@lutID", item.LutItemID, DbType.Int32);
                ph.Add("@lutTableID", item.LutTableID, DbType.Int64);
                ph.Add("@itemName", item.ItemName ?? "", DbType.String);
                ph.Add("@itemValue", item.ItemValue ?? "", DbType.String);
                ph.Add("@itemStatus", item.ItemStatus, DbType.Int64);
                ph.Add("@itemTypeID", item.ItemTypeID, DbType.Int32);
                ph.Add("@extDesc", item.ExtDesc ?? "", DbType.String);
                ph.Add("@data", item.Data, DbType.Binary);
                if (item.LutItemID == 0)
                {
                    newID = WriteSingleRow(ph, "INSERT INTO tblLUT (lutTableID, itemName, itemValue, itemStatus, itemTypeID, extDesc, data) VALUES (@lutTableID, @itemName, @itemValue, @itemStatus, @itemTypeID, @extDesc, @data)");
                }
                else
                {
                    WriteSingleRow(ph, "UPDATE tblLUT SET lutTableID = @lutTableID, itemName = @itemName, itemValue = @itemValue, itemStatus = @itemStatus, itemTypeID = @itemTypeID, extDesc = @extDesc, data = @data WHERE lutID = @lutID");
                    newID = item.LutItemID;
                }
                return newID > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
