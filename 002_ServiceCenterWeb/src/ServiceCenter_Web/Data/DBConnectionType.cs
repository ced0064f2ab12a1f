/*
 * Enumerates database connection kinds: SQL Server, OLE DB and ODBC, numbered 0 to 2.
 */
namespace ServiceCenter_Web.Data
{
    public enum DBConnectionType
    {
        SQL_SERVER = 0,
        OLEDB = 1,
        ODBC = 2
    }
}
