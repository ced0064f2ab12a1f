/*
 * Reads, writes and deletes the items of tblLUT. There, lutTableID groups items into separate
 * lookup tables and itemTypeID can split one table further. The single-item reads go through the
 * private GetItem, which returns a model with empty strings instead of null when no row matches;
 * the public overloads differ only in the filter they pass. The WriteLUTItem overloads all end in
 * the one taking langID, which chooses update or insert from LutItemID and writes a new id back
 * into the model.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Lookup table items (tblLUT; lutTableID names the table).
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

        /// <summary>
        /// Appends the caller's WHERE clause, which may end in ORDER BY, and then LIMIT 1, so the
        /// row returned is the first in that order. The callers pass fixed clauses and bind every
        /// value as a parameter.
        /// </summary>
        LookupTableModel GetItem(ParamHash p, string where)
        {
            DataRow row = GetSingleRow(p, "SELECT * FROM tblLUT WHERE " + where + " LIMIT 1");
            // The string fields start empty, so a miss still gives a model whose strings are not
            // null. The other fields keep the values a new LookupTableModel starts with.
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
                // The binary data column is cast straight to a byte array, and NULL gives null.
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
                // No table filter is applied, so the item with this lutID is returned whichever
                // table it belongs to.
                return GetItem(p, "lutID = @lutID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public LookupTableModel GetItem(int lutTableID, string itemName)
        {
            // Delegates to the enum overload, which on a miss fills LutTableID and ItemName. Any
            // int converts to the enum, even one it does not name.
            return GetItem((LUTTableID)lutTableID, itemName);
        }

        /// <summary>
        /// The (first) item of a table that holds a single item, such as the customer field settings; LutItemID is 0
        /// when there is none.
        /// </summary>
        public LookupTableModel GetItem(LUTTableID lutTableID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", (long)lutTableID, DbType.Int64);
                // ORDER BY lutID makes the item with the lowest lutID the one returned when the
                // table holds more than one.
                return GetItem(p, "lutTableID = @lutTableID ORDER BY lutID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The items of a lookup table (lutID, lutTableID, itemName, itemValue, itemStatus, itemTypeID, extDesc, data).
        /// </summary>
        public DataSet GetItems(int lutTableID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", (long)lutTableID, DbType.Int64);
                // Binds the table id as Int64 and orders by lutID. The LUTTableID overload further
                // down binds Int32 and orders by itemName instead.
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
                // On a miss the model is given the table id and name that were asked for. A caller
                // can then set its value and pass it to WriteLUTItem, which inserts it because
                // LutItemID is 0.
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

                // Only a positive LutItemID updates; 0 or a negative id inserts a new row. The
                // update runs through DeleteSingleRow, which simply executes the statement.
                if (model.LutItemID > 0)
                {
                    DeleteSingleRow(p, @"UPDATE tblLUT SET lutTableID = @lutTableID, itemName = @itemName, itemValue = @itemValue, itemStatus = @itemStatus,
                        itemTypeID = @itemTypeID, extDesc = @extDesc, data = @data WHERE lutID = @lutID");
                }
                else
                {
                    // The new AUTO_INCREMENT id is written back into the caller's model, which is
                    // how the other WriteLUTItem overloads and FSRoutingRule.WriteRule learn it.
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
                // Deletes by lutID alone, whatever table the item is in, and returns false when no
                // row had that id.
                return DeleteSingleRow(p, "DELETE FROM tblLUT WHERE lutID = @lutID") > 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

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
            // Exceptions from the write come out wrapped rather than as false. For an update newID
            // is the id passed in; for an insert it is the new one.
            WriteLUTItem(item, 0);
            newID = item.LutItemID;
            // False only when the write left a non-positive id in the model.
            return newID > 0;
        }

        /// <summary>
        /// Inserts (LutItemID 0) or updates the item.
        /// </summary>
        public bool WriteLUTItem(LookupTableModel item)
        {
            WriteLUTItem(item, 0);
            // Always true, since a failed write shows up only as an exception.
            return true;
        }

        /// <summary>
        /// The item of the table with this name and item type (a kiosk language set's id; 0 for the default set);
        /// LutItemID is 0 when there is none.
        /// </summary>
        public LookupTableModel GetItem(int lutTableID, string itemName, int itemTypeID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", (long)lutTableID, DbType.Int64);
                p.Add("@itemName", itemName ?? "", DbType.String);
                p.Add("@itemTypeID", itemTypeID, DbType.Int32);
                // Returns the lowest-lutID match on all three fields. Unlike the two-argument name
                // lookup, a miss returns the empty model without filling LutTableID or ItemName.
                return GetItem(p, "lutTableID = @lutTableID AND itemName = @itemName AND itemTypeID = @itemTypeID ORDER BY lutID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Deletes the table's items of this item type (the strings of a kiosk language set).
        /// </summary>
        public int DeleteByItemTypeID(int itemTypeID, LUTTableID lutTableID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@itemTypeID", itemTypeID, DbType.Int32);
                p.Add("@lutTableID", (long)lutTableID, DbType.Int64);
                // Returns the number of rows removed, which can be many. Items of the same type in
                // other tables stay.
                return DeleteSingleRow(p, "DELETE FROM tblLUT WHERE itemTypeID = @itemTypeID AND lutTableID = @lutTableID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
