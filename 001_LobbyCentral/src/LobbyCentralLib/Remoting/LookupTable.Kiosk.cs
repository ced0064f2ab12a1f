using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Lookup table items (tblLUT) as the kiosk, kiosk-language and QMonitor admin pages read and delete them.
    /// </summary>
    public partial class LookupTable : RBase
    {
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
                return DeleteSingleRow(p, "DELETE FROM tblLUT WHERE itemTypeID = @itemTypeID AND lutTableID = @lutTableID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
