/*
 * Manages custom field definitions in tblCustomField and the values entered for them in
 * tblCustomField_Value, where relationID holds either a customer ID or a request ID. Definitions
 * round-trip through CustomFieldDS. WriteCustomField stores FieldValue serialized as JSON.
 * GetField deserializes the stored text when IsJSON accepts it and otherwise keeps it as raw text.
 * Values are keyed by fieldID and relationID, and WriteCustomFieldValue replaces an existing value
 * rather than adding another. Every method runs its SQL through RBase helpers with a ParamHash and
 * rethrows failures with the class and method name in the message.
 */
using System;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Custom fields (tblCustomField) and their values for a customer or a request (tblCustomField_Value, by relationID).
    /// </summary>
    public partial class RCustomField : RBase
    {
        /// <summary>
        /// The field values of a customer or a request.
        /// </summary>
        public DataSet GetFieldValues(int relationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@relationID", relationID, DbType.Int32);
                // Returns every value row with that relationID, whatever its field or screen. A
                // customer and a request with the same number therefore both contribute rows.
                return GetRows(p, "SELECT fieldID, relationID, fieldValue FROM tblCustomField_Value WHERE relationID = @relationID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Replaces the value of one field for one customer or request. The DELETE and INSERT run
        /// as one batch through DeleteSingleRow, so repeated calls leave one row per fieldID and
        /// relationID. A null value is stored as an empty string.
        /// </summary>
        public void WriteCustomFieldValue(int fieldID, int relationID, string fieldValue)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@fieldID", fieldID, DbType.Int32);
                p.Add("@relationID", relationID, DbType.Int32);
                p.Add("@fieldValue", fieldValue ?? "", DbType.String);
                DeleteSingleRow(p, @"DELETE FROM tblCustomField_Value WHERE fieldID = @fieldID AND relationID = @relationID;
                    INSERT INTO tblCustomField_Value (fieldID, relationID, fieldValue) VALUES (@fieldID, @relationID, @fieldValue);");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A field's value for a customer or a request ("" when there is none) and the field's name.
        /// </summary>
        public string GetFieldValue(int relationID, int fieldID, out string fieldName)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@fieldID", fieldID, DbType.Int32);
                p.Add("@relationID", relationID, DbType.Int32);
                // Starting from tblCustomField and LEFT JOINing the value means a field with no
                // value still yields its name and an empty value. Only an unknown fieldID gives no
                // row, and then both outputs are empty strings.
                DataRow row = GetSingleRow(p, @"SELECT F.fieldName, IFNULL(V.fieldValue, '') AS fieldValue
                    FROM tblCustomField AS F
                    LEFT JOIN tblCustomField_Value AS V ON V.fieldID = F.fieldID AND V.relationID = @relationID
                    WHERE F.fieldID = @fieldID");
                // The out parameter is set on every path that returns, including when no row is
                // found.
                fieldName = row == null ? "" : row["fieldName"].ToString();
                return row == null ? "" : row["fieldValue"].ToString();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        // fieldValues holds the field's CustomFieldValue as JSON.

        /// <summary>
        /// The fields of a screen, or every field when screenID is null.
        /// </summary>
        public DataSet GetFields(ScreenTypeID? screenID = null)
        {
            try
            {
                ParamHash p = new ParamHash();
                // A null screenID is sent as -1, which the query's (@screenID = -1 OR ...) test
                // reads as no screen filter. Results are sorted by fieldName.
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
                // The strings and FieldValue are preset so an unknown fieldID returns an object
                // with FieldID 0, empty text and a non-null FieldValue instead of null.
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
                    // Rows written by WriteCustomField hold JSON; text that IsJSON rejects is kept
                    // unchanged as the FieldValues string.
                    if (IsJSON(values))
                    {
                        ds.FieldValue = new JavaScriptSerializer().Deserialize<CustomFieldValue>(values);
                    }
                    else
                    {
                        ds.FieldValue.FieldValues = values;
                    }
                    // Deserialized JSON that lacks FieldValues leaves it null, so it is reset to
                    // an empty string here.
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
                // A null FieldValue is written as an empty CustomFieldValue, so this method always
                // stores JSON that GetField can deserialize.
                p.Add("@fieldValues", new JavaScriptSerializer().Serialize(field.FieldValue ?? new CustomFieldValue()), DbType.String);

                // A positive FieldID updates the row and returns whether any row was affected.
                // Otherwise the ID returned by the insert is stored in field.FieldID, and a
                // positive ID counts as success.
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
                // Values are deleted first, so a failure between the two statements leaves a field
                // without values rather than values whose field is gone.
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
