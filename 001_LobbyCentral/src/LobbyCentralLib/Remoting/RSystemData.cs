using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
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
                DataRow row = GetSingleRow(null, "SELECT * FROM tblSystemData ORDER BY systemDataID LIMIT 1");
                SystemDataModel data = new SystemDataModel();
                if (row == null)
                {
                    return data;
                }
                foreach (PropertyInfo property in typeof(SystemDataModel).GetProperties())
                {
                    if (!property.CanWrite || !row.Table.Columns.Contains(property.Name) || row[property.Name] == DBNull.Value)
                    {
                        continue;
                    }
                    object value = row[property.Name];
                    Type type = property.PropertyType;
                    if (type.IsEnum)
                    {
                        property.SetValue(data, Enum.ToObject(type, Convert.ToInt32(value)), null);
                    }
                    else if (typeof(IList).IsAssignableFrom(type))
                    {
                        if (IsJSON(value.ToString()))
                        {
                            property.SetValue(data, new JavaScriptSerializer().Deserialize(value.ToString(), type), null);
                        }
                    }
                    else
                    {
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
    }
}
