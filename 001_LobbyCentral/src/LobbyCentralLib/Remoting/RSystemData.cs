/*
 * Maps the first tblSystemData row onto SystemDataModel and back by reflection, matching each
 * public property to the column of the same name. A new setting therefore needs only a property
 * and a matching column to be both read and written. Enums travel as ints and IList properties as
 * JSON text. The class also lists, adds and deletes entries in tblLicense, answers license checks
 * by refusing them with zeroed outputs, and runs OPTIMIZE TABLE over every base table of the
 * connected database. Each failure is rethrown as a new Exception prefixed with the type and
 * method name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The system settings (tblSystemData, one row).
    /// </summary>
    public partial class RSystemData : RBase
    {
        /// <summary>
        /// The system settings: each property from the tblSystemData column of its name (lists from JSON)
        /// </summary>
        public SystemDataModel GetSystemData()
        {
            try
            {
                // ORDER BY systemDataID with LIMIT 1 picks the lowest id. That is the same row
                // WriteSystemData later updates.
                DataRow row = GetSingleRow(null, "SELECT * FROM tblSystemData ORDER BY systemDataID LIMIT 1");
                SystemDataModel data = new SystemDataModel();
                if (row == null)
                {
                    // An empty table yields a model with every property at its default.
                    return data;
                }
                foreach (PropertyInfo property in typeof(SystemDataModel).GetProperties())
                {
                    // A property keeps its default when it has no setter, has no matching column,
                    // or the column is NULL.
                    if (!property.CanWrite || !row.Table.Columns.Contains(property.Name) || row[property.Name] == DBNull.Value)
                    {
                        continue;
                    }
                    object value = row[property.Name];
                    Type type = property.PropertyType;
                    if (type.IsEnum)
                    {
                        // Enum columns hold ints. A stored 2 becomes the enum value 2 through
                        // Enum.ToObject, even when no named member has that value.
                        property.SetValue(data, Enum.ToObject(type, Convert.ToInt32(value)), null);
                    }
                    else if (typeof(IList).IsAssignableFrom(type))
                    {
                        // A list column that IsJSON rejects leaves the property at its default
                        // instead of failing the read.
                        if (IsJSON(value.ToString()))
                        {
                            property.SetValue(data, new JavaScriptSerializer().Deserialize(value.ToString(), type), null);
                        }
                    }
                    else
                    {
                        // Convert.ChangeType covers the other types, so a numeric 1 put into a
                        // bool property gives true. A value it cannot convert throws and ends the
                        // whole read.
                        property.SetValue(data, Convert.ChangeType(value, type), null);
                    }
                }
                return data;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        // ValidateLicense (both forms) and GetEvaluationKey are STAND-INS: the licence algorithm and keys are the product
        // maker's and cannot be had. ValidateLicense always refuses (false, no features, expire date 1900-01-01) and
        // GetEvaluationKey hands a fixed serial that it refuses like any other. Nothing here makes or accepts a key.
        public const string EvaluationSerial = "LOBBYCENTRAL-EVALUATION";

        /// <summary>
        /// The keys entered (serialNumber, regname, date)
        /// </summary>
        public DataTable GetKeys()
        {
            try
            {
                // Keys come back in licenseID order, with three columns only.
                return GetTable(null, "SELECT serialNumber, regname, date FROM tblLicense ORDER BY licenseID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Adds one tblLicense row per call. A null regname is stored as "".
        /// </summary>
        public bool WriteKey(string serialNumber, string regname, DateTime date)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@serialNumber", serialNumber, DbType.String);
                ph.Add("@regname", regname ?? "", DbType.String);
                ph.Add("@date", date, DbType.DateTime);
                // DeleteSingleRow runs this INSERT, and its count above 0 becomes the true result.
                return DeleteSingleRow(ph, "INSERT INTO tblLicense (serialNumber, regname, date) VALUES (@serialNumber, @regname, @date)") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Removes every row with this serial number. Returns true when at least one row went.
        /// </summary>
        public bool DeleteKey(string serialNumber)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@serialNumber", serialNumber, DbType.String);
                return DeleteSingleRow(ph, "DELETE FROM tblLicense WHERE serialNumber = @serialNumber") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// STAND-IN: the maker's evaluation key cannot be made here; a fixed serial stands in
        /// </summary>
        public string GetEvaluationKey()
        {
            // Returns the EvaluationSerial constant. ValidateLicense refuses it like any other
            // serial.
            return EvaluationSerial;
        }

        /// <summary>
        /// STAND-IN: always refuses
        /// </summary>
        public bool ValidateLicense(string serialNumber, string url, string key1, string key2, string key3, out int count1, out bool flag, out int count2, out SysFeatureDS features, out DateTime expireDate)
        {
            // Sets the expire date to 1900-01-01 and takes every other output, and the false
            // result, from the nine-output overload.
            expireDate = new DateTime(1900, 1, 1);
            return ValidateLicense(serialNumber, url, key1, key2, key3, out count1, out flag, out count2, out features);
        }

        /// <summary>
        /// STAND-IN: always refuses
        /// </summary>
        public bool ValidateLicense(string serialNumber, string url, string key1, string key2, string key3, out int count1, out bool flag, out int count2, out SysFeatureDS features)
        {
            // None of the arguments is read. Counts are 0, the flag is false, and features is a
            // new SysFeatureDS whose VisitorKioskTrialExpire is 1900-01-01.
            count1 = 0;
            flag = false;
            count2 = 0;
            features = new SysFeatureDS() { VisitorKioskTrialExpire = new DateTime(1900, 1, 1) };
            return false;
        }

        // AsyncMailManager's mail thread creates the system data with the request's context and then sets PrimaryConnect.
        public RSystemData()
        {
        }

        public RSystemData(HttpContext context)
        {
        }

        /// <summary>
        /// Writes the settings into the tblSystemData row: each property into the column of its name (lists as JSON)
        /// </summary>
        public bool WriteSystemData(SystemDataModel data)
        {
            try
            {
                // The row is fetched for two things: its column set, which limits which properties
                // get written, and its systemDataID for the WHERE clause.
                DataTable columns = GetTable(null, "SELECT * FROM tblSystemData ORDER BY systemDataID LIMIT 1");
                if (columns.Rows.Count == 0)
                {
                    // With no row there is nothing to update. No row is inserted and false is
                    // returned.
                    return false;
                }
                ParamHash ph = new ParamHash();
                List<string> sets = new List<string>();
                foreach (PropertyInfo property in typeof(SystemDataModel).GetProperties())
                {
                    // systemDataID is skipped, so the key column is never in the SET. Properties
                    // without a getter or without a matching column are left out too.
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
                        // Lists are stored as JSON text, the form GetSystemData deserializes, and
                        // a null list is stored as "".
                        ph.Add("@" + property.Name, value == null ? "" : new JavaScriptSerializer().Serialize(value), DbType.String);
                    }
                    else if (type == typeof(string))
                    {
                        // A null string is stored as "", not NULL.
                        ph.Add("@" + property.Name, value ?? "", DbType.String);
                    }
                    else if (type == typeof(bool))
                    {
                        ph.Add("@" + property.Name, value, DbType.Boolean);
                    }
                    else
                    {
                        // Every type not handled above is sent as Int32.
                        ph.Add("@" + property.Name, value, DbType.Int32);
                    }
                    // Each written property adds a clause such as "pageTitle = @pageTitle", with
                    // the column and parameter named after the property.
                    sets.Add(string.Format("{0} = @{0}", property.Name));
                }
                ph.Add("@systemDataID", columns.Rows[0]["systemDataID"], DbType.Int32);
                // A single UPDATE sets every collected column on the row read above, through
                // WriteSingleRow.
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
                // Only base tables of the schema selected by DATABASE() are listed, so views are
                // left out.
                DataTable tables = GetTable(null, "SELECT table_name AS tableName FROM information_schema.tables WHERE table_schema = DATABASE() AND table_type = 'BASE TABLE'");
                foreach (DataRow row in tables.Rows)
                {
                    // Each table name is wrapped in backticks and optimized in its own statement
                    // through GetTable. A failure on one table stops the tables after it.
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
