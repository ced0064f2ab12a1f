using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Lookup table items (tblLUT; lutTableID names the table) as the administration pages read and write them.
    /// </summary>
    public partial class LookupTable : RBase
    {
        /// <summary>
        /// The items of a lookup table (lutID, lutTableID, itemName, itemValue, itemStatus, itemTypeID, extDesc, data).
        /// </summary>
        public DataSet GetItems(int lutTableID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", (long)lutTableID, DbType.Int64);
                return GetRows(p, "SELECT * FROM tblLUT WHERE lutTableID = @lutTableID ORDER BY lutID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The item of the table with this name; LutItemID is 0 (and LutTableID set) when there is none.
        /// </summary>
        public LookupTableModel GetItem(LUTTableID lutTableID, string itemName)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", (long)lutTableID, DbType.Int64);
                p.Add("@itemName", itemName ?? "", DbType.String);
                LookupTableModel model = GetItem(p, "lutTableID = @lutTableID AND itemName = @itemName ORDER BY lutID");
                if (model.LutItemID == 0)
                {
                    model.LutTableID = (long)lutTableID;
                    model.ItemName = itemName ?? "";
                }
                return model;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Inserts the item (LutItemID 0) or updates it; every caller names the default language (langID 0).
        /// </summary>
        public void WriteLUTItem(LookupTableModel model, int langID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", model.LutItemID, DbType.Int32);
                p.Add("@lutTableID", model.LutTableID, DbType.Int64);
                p.Add("@itemName", model.ItemName ?? "", DbType.String);
                p.Add("@itemValue", model.ItemValue ?? "", DbType.String);
                p.Add("@itemStatus", model.ItemStatus, DbType.Int64);
                p.Add("@itemTypeID", model.ItemTypeID, DbType.Int32);
                p.Add("@extDesc", model.ExtDesc ?? "", DbType.String);
                p.Add("@data", model.Data, DbType.Binary);

                if (model.LutItemID > 0)
                {
                    DeleteSingleRow(p, @"UPDATE tblLUT SET lutTableID = @lutTableID, itemName = @itemName, itemValue = @itemValue, itemStatus = @itemStatus,
                        itemTypeID = @itemTypeID, extDesc = @extDesc, data = @data WHERE lutID = @lutID");
                }
                else
                {
                    model.LutItemID = WriteSingleRow(p, @"INSERT INTO tblLUT (lutTableID, itemName, itemValue, itemStatus, itemTypeID, extDesc, data)
                        VALUES (@lutTableID, @itemName, @itemValue, @itemStatus, @itemTypeID, @extDesc, @data)");
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public bool DeleteLUTItem(int lutItemID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", lutItemID, DbType.Int32);
                return DeleteSingleRow(p, "DELETE FROM tblLUT WHERE lutID = @lutID") > 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
