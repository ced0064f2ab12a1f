using System;
using System.Data;
using GalsaRel.LobbyCentral.AppServer.Remoting;

namespace GalsaRel.LobbyCentral
{
    /// <summary>
    /// Typed values of a DataRowView's columns (DBNull gives the type's default).
    /// </summary>
    public static class ConvertDataRow
    {
        public static int ToInt(DataRowView row, string columnName)
        {
            return ToType<int>(row, columnName);
        }

        public static T ToType<T>(DataRowView row, string columnName)
        {
            return RBase.GetDataRowForType<T>(row.Row, columnName);
        }
    }
}
