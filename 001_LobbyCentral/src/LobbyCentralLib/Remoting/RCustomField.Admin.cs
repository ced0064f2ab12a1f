using System;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Custom fields (tblCustomField) as the CustomFields page lists, writes and deletes them; fieldValues holds the
    /// field's CustomFieldValue as JSON.
    /// </summary>
    public partial class RCustomField : RBase
    {
        /// <summary>
        /// The fields of a screen, or every field when screenID is null.
        /// </summary>
        public DataSet GetFields(ScreenTypeID? screenID = null)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@screenID", screenID.HasValue ? (int)screenID.Value : -1, DbType.Int32);
                return GetRows(p, "SELECT * FROM tblCustomField WHERE (@screenID = -1 OR screenID = @screenID) ORDER BY fieldName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A field; FieldID is 0 when there is none.
        /// </summary>
        public CustomFieldDS GetField(int fieldID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@fieldID", fieldID, DbType.Int32);
                DataRow row = GetSingleRow(p, "SELECT * FROM tblCustomField WHERE fieldID = @fieldID");
                CustomFieldDS ds = new CustomFieldDS();
                ds.FieldName = "";
                ds.FieldValue = new CustomFieldValue();
                ds.FieldValue.FieldValues = "";
                if (row != null)
                {
                    ds.FieldID = GetDataRowForType<int>(row, "fieldID");
                    ds.FieldName = GetDataRowForType<string>(row, "fieldName") ?? "";
                    ds.FieldType = GetDataRowForType<CustomFieldType>(row, "fieldType");
                    ds.ScreenID = GetDataRowForType<ScreenTypeID>(row, "screenID");
                    ds.IsRequired = GetDataRowForType<bool>(row, "isRequired");
                    ds.Enabled = GetDataRowForType<bool>(row, "enabled");
                    string values = GetDataRowForType<string>(row, "fieldValues") ?? "";
                    if (IsJSON(values))
                    {
                        ds.FieldValue = new JavaScriptSerializer().Deserialize<CustomFieldValue>(values);
                    }
                    else
                    {
                        ds.FieldValue.FieldValues = values;
                    }
                    if (ds.FieldValue.FieldValues == null)
                    {
                        ds.FieldValue.FieldValues = "";
                    }
                }
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Inserts the field (FieldID 0) or updates it.
        /// </summary>
        public bool WriteCustomField(CustomFieldDS field)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@fieldID", field.FieldID, DbType.Int32);
                p.Add("@fieldName", field.FieldName ?? "", DbType.String);
                p.Add("@fieldType", (int)field.FieldType, DbType.Int32);
                p.Add("@screenID", (int)field.ScreenID, DbType.Int32);
                p.Add("@isRequired", field.IsRequired, DbType.Boolean);
                p.Add("@enabled", field.Enabled, DbType.Boolean);
                p.Add("@fieldValues", new JavaScriptSerializer().Serialize(field.FieldValue ?? new CustomFieldValue()), DbType.String);

                if (field.FieldID > 0)
                {
                    return DeleteSingleRow(p, @"UPDATE tblCustomField SET fieldName = @fieldName, fieldType = @fieldType, screenID = @screenID,
                        isRequired = @isRequired, enabled = @enabled, fieldValues = @fieldValues WHERE fieldID = @fieldID") > 0;
                }
                field.FieldID = WriteSingleRow(p, @"INSERT INTO tblCustomField (fieldName, fieldType, screenID, isRequired, enabled, fieldValues)
                    VALUES (@fieldName, @fieldType, @screenID, @isRequired, @enabled, @fieldValues)");
                return field.FieldID > 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Deletes the field and every value kept for it.
        /// </summary>
        public void DeleteCustomField(int fieldID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@fieldID", fieldID, DbType.Int32);
                DeleteSingleRow(p, "DELETE FROM tblCustomField_Value WHERE fieldID = @fieldID");
                DeleteSingleRow(p, "DELETE FROM tblCustomField WHERE fieldID = @fieldID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
