using System;
using System.Data;
using System.Reflection;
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
                return GetRows(p, "SELECT fieldID, relationID, fieldValue FROM tblCustomField_Value WHERE relationID = @relationID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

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
                DataRow row = GetSingleRow(p, @"SELECT F.fieldName, IFNULL(V.fieldValue, '') AS fieldValue
                    FROM tblCustomField AS F
                    LEFT JOIN tblCustomField_Value AS V ON V.fieldID = F.fieldID AND V.relationID = @relationID
                    WHERE F.fieldID = @fieldID");
                fieldName = row == null ? "" : row["fieldName"].ToString();
                return row == null ? "" : row["fieldValue"].ToString();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
