using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Lookup table items (tblLUT): writing and deleting items as the system admin pages do.
    /// </summary>
    public partial class LookupTable : RBase
    {
        /// <summary>
        /// Inserts (LutItemID 0) or updates the item
        /// </summary>
        public bool WriteLUTItem(LookupTableModel item)
        {
            int newID;
            return WriteLUTItem(item, out newID);
        }

        /// <summary>
        /// Inserts (LutItemID 0) or updates the item in a language (0: all)
        /// </summary>
        public bool WriteLUTItem(LookupTableModel item, int langID)
        {
            try
            {
                int newID;
                bool result = WriteLUTItem(item, out newID);
                ParamHash ph = new ParamHash();
                ph.Add("@lutID", newID, DbType.Int32);
                ph.Add("@langID", langID, DbType.Int32);
                WriteSingleRow(ph, "UPDATE tblLUT SET langID = @langID WHERE lutID = @lutID");
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public bool DeleteLUTItem(int lutItemID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@lutID", lutItemID, DbType.Int32);
                return DeleteSingleRow(ph, "DELETE FROM tblLUT WHERE lutID = @lutID") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
