/*
 * Runs SQL through MySqlConnector in two ways. The methods that take a connectionString open a
 * connection per call and dispose it before returning, falling back to the static ConnectionString
 * when the argument is null or empty. The stateful methods work on one Connection that
 * OpenConnection creates and CloseConnection ends, and they must be called between those two.
 * Every command is built by CreateCommand, which applies the shared CommandTimeout and turns each
 * ParamHash entry into a MySqlParameter. Any SQL-Server-style connection string is passed through
 * ToMySqlConnectionString first.
 */
using System;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace GalsaRel.DatabaseManager
{
    /// <summary>
    /// Runs SQL against the LobbyCentral database (MariaDB through MySqlConnector).
    /// </summary>
    public class DBFactory
    {
        /// <summary>
        /// Static, so every instance shares it; Open uses it whenever a call passes no connection
        /// string.
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// Static and shared; 0 or a negative value leaves the driver's own default in place.
        /// </summary>
        public static int CommandTimeout { get; set; }

        /// <summary>
        /// Keeps the connection-string keys MySqlConnector knows (Data Source, database, UID, PWD...) and drops the
        /// SQL Server ones it refuses, such as trusted_connection.
        /// </summary>
        public static string ToMySqlConnectionString(string connectionString)
        {
            // A null input becomes an empty string. The generic builder accepts any keys, so
            // trusted_connection can be removed before MySqlConnectionStringBuilder, which throws
            // on keys it does not know, parses the rest. Removing an absent key does nothing.
            DbConnectionStringBuilder source = new DbConnectionStringBuilder() { ConnectionString = connectionString ?? "" };
            source.Remove("trusted_connection");
            MySqlConnectionStringBuilder target = new MySqlConnectionStringBuilder(source.ConnectionString);
            // AllowUserVariables lets SQL text use @variables that are not parameters without an
            // error. ConvertZeroDateTime makes all-zero dates read as DateTime.MinValue instead of
            // throwing.
            target.AllowUserVariables = true;
            target.ConvertZeroDateTime = true;
            return target.ConnectionString;
        }

        /// <summary>
        /// Builds a command bound to the given connection; it neither opens nor disposes anything.
        /// </summary>
        MySqlCommand CreateCommand(MySqlConnection connection, string sql, CommandType commandType, ParamHash paramHash)
        {
            MySqlCommand command = new MySqlCommand(sql, connection) { CommandType = commandType };
            if (CommandTimeout > 0)
            {
                command.CommandTimeout = CommandTimeout;
            }
            if (paramHash != null)
            {
                foreach (ParamHash.Param param in paramHash)
                {
                    //dates handed over as strings (ToShortDateString) are read in the current culture, as SQL Server did
                    object value = param.Value;
                    // Only string values declared as Date or DateTime are parsed, using the
                    // current culture. Text that does not parse throws FormatException before the
                    // query runs. DateTime values and all other types pass through unchanged.
                    if (value is string && (param.Type == DbType.Date || param.Type == DbType.DateTime))
                    {
                        value = DateTime.Parse((string)value);
                    }
                    // Setting DbType after construction keeps the caller's declared type rather
                    // than the one inferred from the value.
                    command.Parameters.Add(new MySqlParameter(param.Name, value) { DbType = param.Type });
                }
            }
            return command;
        }

        MySqlConnection Open(string connectionString)
        {
            // Each call creates and opens a new connection; callers here dispose it through using.
            MySqlConnection connection = new MySqlConnection(ToMySqlConnectionString(string.IsNullOrEmpty(connectionString) ? ConnectionString : connectionString));
            connection.Open();
            return connection;
        }

        public DataSet ExecuteQueryForDataset(string sql, CommandType commandType, ParamHash paramHash, string connectionString)
        {
            using (MySqlConnection connection = Open(connectionString))
            using (MySqlCommand command = CreateCommand(connection, sql, commandType, paramHash))
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        public DataTable ExecuteQuery(string sql, CommandType commandType, ParamHash paramHash, string connectionString)
        {
            DataSet ds = ExecuteQueryForDataset(sql, commandType, paramHash, connectionString);
            // A statement that returns no result set gives an empty DataTable, not null.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public object ExecuteQueryForSingleColumn(string sql, CommandType commandType, ParamHash paramHash, string fieldName, string connectionString)
        {
            DataTable dt = ExecuteQuery(sql, commandType, paramHash, connectionString);
            // Returns null when there are no rows, the column value of the first row otherwise; a
            // database NULL comes back as DBNull.Value, and a missing fieldName throws.
            return dt.Rows.Count > 0 ? dt.Rows[0][fieldName] : null;
        }

        public int ExecuteQueryForWrite(string sql, CommandType commandType, ParamHash paramHash, string connectionString)
        {
            object id;
            return ExecuteQueryForWrite(sql, commandType, paramHash, connectionString, out id);
        }

        /// <summary>
        /// Runs an insert, update or delete; id is the AUTO_INCREMENT value of an insert.
        /// </summary>
        public int ExecuteQueryForWrite(string sql, CommandType commandType, ParamHash paramHash, string connectionString, out object id)
        {
            using (MySqlConnection connection = Open(connectionString))
            using (MySqlCommand command = CreateCommand(connection, sql, commandType, paramHash))
            {
                int recs = command.ExecuteNonQuery();
                // LastInsertedId is a long; it is narrowed to int before boxing, so callers must
                // unbox id as int.
                id = (int)command.LastInsertedId;
                return recs;
            }
        }

        // the stateful form: open a connection on DBFactory.ConnectionString, run queries on it, close it

        public MySqlConnection Connection { get; private set; }

        /// <summary>
        /// Opens the connection; true when it is open.
        /// </summary>
        public bool OpenConnection()
        {
            // Assigns a new connection on each call, using the static ConnectionString.
            Connection = Open(null);
            return Connection.State == ConnectionState.Open;
        }

        public void CloseConnection()
        {
            if (Connection != null)
            {
                Connection.Close();
                // Clearing the field lets OpenConnection be called again and makes repeated calls
                // to CloseConnection harmless.
                Connection = null;
            }
        }

        public IDataReader ExecuteSingleQuery(string sql, CommandType commandType, ParamHash paramHash)
        {
            // Needs OpenConnection first. The returned reader keeps Connection busy, so it must be
            // closed before another command runs on the same connection.
            return CreateCommand(Connection, sql, commandType, paramHash).ExecuteReader();
        }

        public DataTable ExecuteDisconnectedSingleQuery(string sql, CommandType commandType, ParamHash paramHash)
        {
            DataSet ds = ExecuteFillQuery(sql, commandType, paramHash);
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public DataSet ExecuteFillQuery(string sql, CommandType commandType, ParamHash paramHash)
        {
            // The adapter is disposed but Connection stays open, because Fill leaves an already
            // open connection as it found it.
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(CreateCommand(Connection, sql, commandType, paramHash)))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        public int ExecuteNonQuery(string sql, CommandType commandType, ParamHash paramHash)
        {
            return CreateCommand(Connection, sql, commandType, paramHash).ExecuteNonQuery();
        }

        public int ExecuteNonQuery(out object id, string sql, CommandType commandType, ParamHash paramHash)
        {
            MySqlCommand command = CreateCommand(Connection, sql, commandType, paramHash);
            int recs = command.ExecuteNonQuery();
            // Same narrowing to int as in ExecuteQueryForWrite.
            id = (int)command.LastInsertedId;
            return recs;
        }
    }
}
