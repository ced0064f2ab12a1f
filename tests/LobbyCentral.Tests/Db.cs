/*
 * Runs plain SQL against the test database for the tests: the database name comes from LC_DB_NAME
 * with a fallback, each call builds a new DBFactory on the fixed local connection string, and
 * Scalar and Exec wrap the read and write calls.
 */
using System;
using System.Data;
using GalsaRel.DatabaseManager;

namespace LobbyCentral.Tests
{
    /// <summary>
    /// The test database (started by scripts/start-db.sh; name from LC_DB_NAME) and plain SQL on it.
    /// </summary>
    public static class Db
    {
        public static string Name => Environment.GetEnvironmentVariable("LC_DB_NAME") ?? "lobbycentral";

        public static string ConnectionString =>
            "Data Source=127.0.0.1;database=" + Name + ";UID=lobbycentral;PWD=lobbycentral";

        public static DataTable Query(string sql, ParamHash ph = null) =>
            new DBFactory().ExecuteQuery(sql, CommandType.Text, ph, ConnectionString);

        public static object Scalar(string sql, ParamHash ph = null)
        {
            DataTable dt = Query(sql, ph);
            // Gives null when no row comes back, which tests use to assert that a row is gone.
            return dt.Rows.Count > 0 ? dt.Rows[0][0] : null;
        }

        public static int Exec(string sql, ParamHash ph = null)
        {
            object id;
            new DBFactory().ExecuteQueryForWrite(sql, CommandType.Text, ph, ConnectionString, out id);
            // Tests use the returned value as the ID of the row just inserted.
            return Convert.ToInt32(id);
        }
    }
}
