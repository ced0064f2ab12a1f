using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The system settings (tblSystemData): writing them, and database upkeep.
    /// </summary>
    public partial class RSystemData : RBase
    {
        /// <summary>
        /// Writes the settings into the tblSystemData row: each property into the column of its name (lists as JSON)
        /// </summary>
        public bool WriteSystemData(SystemDataModel data)
        {
            try
            {
                DataTable columns = GetTable(null, "SELECT * FROM tblSystemData ORDER BY systemDataID LIMIT 1");
                if (columns.Rows.Count == 0)
                {
                    return false;
                }
                ParamHash ph = new ParamHash();
                List<string> sets = new List<string>();
                foreach (PropertyInfo property in typeof(SystemDataModel).GetProperties())
                {
                    if (!property.CanRead || !columns.Columns.Contains(property.Name) || property.Name.Equals("systemDataID", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    object value = property.GetValue(data, null);
                    Type type = property.PropertyType;
                    if (type.IsEnum)
                    {
                        ph.Add("@" + property.Name, Convert.ToInt32(value), DbType.Int32);
                    }
                    else if (typeof(IList).IsAssignableFrom(type))
                    {
                        ph.Add("@" + property.Name, value == null ? "" : new JavaScriptSerializer().Serialize(value), DbType.String);
                    }
                    else if (type == typeof(string))
                    {
                        ph.Add("@" + property.Name, value ?? "", DbType.String);
                    }
                    else if (type == typeof(bool))
                    {
                        ph.Add("@" + property.Name, value, DbType.Boolean);
                    }
                    else
                    {
                        ph.Add("@" + property.Name, value, DbType.Int32);
                    }
                    sets.Add(string.Format("{0} = @{0}", property.Name));
                }
                ph.Add("@systemDataID", columns.Rows[0]["systemDataID"], DbType.Int32);
                WriteSingleRow(ph, string.Format("UPDATE tblSystemData SET {0} WHERE systemDataID = @systemDataID", string.Join(", ", sets)));
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds the tables and their indexes
        /// </summary>
        public void ReindexDatabase()
        {
            try
            {
                DataTable tables = GetTable(null, "SELECT table_name AS tableName FROM information_schema.tables WHERE table_schema = DATABASE() AND table_type = 'BASE TABLE'");
                foreach (DataRow row in tables.Rows)
                {
                    GetTable(null, string.Format("OPTIMIZE TABLE `{0}`", row["tableName"]));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
