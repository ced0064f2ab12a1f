/*
 * Gives the data-access classes thin wrappers around DBFactory that run text SQL with a ParamHash
 * of bound parameters, plus helpers that read typed column values and check JSON text. Each
 * wrapper creates a new DBFactory and passes PrimaryConnect, so all queries of one instance use
 * the same connection setting.
 */
using System;
using System.Data;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Base of the data-access classes: SQL through DBFactory on PrimaryConnect (or DBFactory.ConnectionString when unset).
    /// </summary>
    public class RBase
    {
        /// <summary>
        /// A helper object created inside another class starts without this value, which is why
        /// FSRoutingRule.WriteRule copies it onto its LookupTable.
        /// </summary>
        public string PrimaryConnect { get; set; }

        public DataSet GetRows(ParamHash paramHash, string sql)
        {
            return new DBFactory().ExecuteQueryForDataset(sql, CommandType.Text, paramHash, PrimaryConnect);
        }

        public DataTable GetTable(ParamHash paramHash, string sql)
        {
            return new DBFactory().ExecuteQuery(sql, CommandType.Text, paramHash, PrimaryConnect);
        }

        public DataRow GetSingleRow(ParamHash paramHash, string sql)
        {
            DataTable dt = GetTable(paramHash, sql);
            // Rows after the first are ignored, and an empty result gives null.
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        public object GetSingleValue(ParamHash paramHash, string sql, string fieldName)
        {
            return new DBFactory().ExecuteQueryForSingleColumn(sql, CommandType.Text, paramHash, fieldName, PrimaryConnect);
        }

        public int DeleteSingleRow(ParamHash paramHash, string sql)
        {
            // Runs any non-query statement, not only deletes. The callers here use it for updates,
            // conditional inserts and deletes, and read the result as the number of rows affected.
            return new DBFactory().ExecuteQueryForWrite(sql, CommandType.Text, paramHash, PrimaryConnect);
        }

        /// <summary>
        /// Runs an insert or update and returns the new AUTO_INCREMENT id (0 for an update).
        /// </summary>
        public int WriteSingleRow(ParamHash paramHash, string sql)
        {
            object id;
            new DBFactory().ExecuteQueryForWrite(sql, CommandType.Text, paramHash, PrimaryConnect, out id);
            // Convert.ToInt32 turns a null id into 0 and throws OverflowException for an id above
            // int.MaxValue.
            return Convert.ToInt32(id);
        }

        public T GetDataRowViewForType<T>(DataRowView row, string columnName)
        {
            return GetDataRowForType<T>(row.Row, columnName);
        }

        public static T GetDataRowForType<T>(DataRow row, string columnName)
        {
            object value = row[columnName];
            if (value == null || value == DBNull.Value)
            {
                // NULL gives default(T): 0 for int, and null for string or a nullable type.
                return default(T);
            }
            // A nullable type is converted to its underlying type, so an Int64 itemStatus of 1
            // read as int? becomes 1.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.ToObject(type, Convert.ToInt32(value));
            }
            return (T)Convert.ChangeType(value, type);
        }

        public static bool IsJSON(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            value = value.Trim();
            // Only the outer characters are checked, so "{x}" passes, and " [1] " passes after
            // trimming.
            return (value.StartsWith("{") && value.EndsWith("}")) || (value.StartsWith("[") && value.EndsWith("]"));
        }

        public static bool IsJsonValid<T>(string value)
        {
            try
            {
                new JavaScriptSerializer().Deserialize<T>(value);
                // Both checks must pass. Text that deserializes but is not wrapped in braces or
                // brackets still gives false, and any deserialization error gives false.
                return IsJSON(value);
            }
            catch
            {
                return false;
            }
        }
    }
}
