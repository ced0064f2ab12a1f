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
                LookupTableModel model = ToModel(GetSingleRow(p, "SELECT * FROM tblLUT WHERE lutTableID = @lutTableID AND itemName = @itemName ORDER BY lutID LIMIT 1"));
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
        /// Inserts the item (LutItemID 0) or updates it, in the given language (tblLUT.langID).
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
                p.Add("@langID", langID, DbType.Int32);

                if (model.LutItemID > 0)
                {
                    DeleteSingleRow(p, @"UPDATE tblLUT SET lutTableID = @lutTableID, itemName = @itemName, itemValue = @itemValue, itemStatus = @itemStatus,
                        itemTypeID = @itemTypeID, extDesc = @extDesc, data = @data, langID = @langID WHERE lutID = @lutID");
                }
                else
                {
                    model.LutItemID = WriteSingleRow(p, @"INSERT INTO tblLUT (lutTableID, itemName, itemValue, itemStatus, itemTypeID, extDesc, data, langID)
                        VALUES (@lutTableID, @itemName, @itemValue, @itemStatus, @itemTypeID, @extDesc, @data, @langID)");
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

        /// <summary>
        /// The model of a tblLUT row (an empty model for null).
        /// </summary>
        public static LookupTableModel ToModel(DataRow row)
        {
            LookupTableModel model = new LookupTableModel();
            if (row != null)
            {
                model.LutItemID = GetDataRowForType<int>(row, "lutID");
                model.LutTableID = GetDataRowForType<long>(row, "lutTableID");
                model.ItemName = GetDataRowForType<string>(row, "itemName");
                model.ItemValue = GetDataRowForType<string>(row, "itemValue");
                model.ItemStatus = GetDataRowForType<long>(row, "itemStatus");
                model.ItemTypeID = GetDataRowForType<int>(row, "itemTypeID");
                model.ExtDesc = GetDataRowForType<string>(row, "extDesc");
                model.Data = row["data"] == DBNull.Value ? null : (byte[])row["data"];
            }
            return model;
        }
    }
}
