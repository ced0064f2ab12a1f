using System;
using System.Text;

namespace ServiceCenter_Web
{
    /// <summary>
    /// The database settings of a session (CustomerSettings or a private-label instance) and the connection string
    /// built from them. Kept in Session["dbConnector"].
    /// </summary>
    [Serializable]
    public class DBConnector
    {
        /// <summary>
        /// The connection string of the last session initialized: the data layer's default connection, used where
        /// no session is (e.g. QMonitor_Cloud.DSAdLoader)
        /// </summary>
        public static string ConnectionString
        {
            // Static and forwarded to DBFactory, so setting it changes the one shared connection
            // string for every session in the process.
            get { return GalsaRel.DatabaseManager.DBFactory.ConnectionString; }
            set { GalsaRel.DatabaseManager.DBFactory.ConnectionString = value; }
        }

        public string DBServer { get; set; }
        public string DBName { get; set; }
        public string DBUsername { get; set; }
        public string DBPassword { get; set; }
        public string TrustedConnection { get; set; }
        public string DBConnectTimeout { get; set; }
        public string AdditionalParameters { get; set; }

        public string GetConnectionString()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // An empty TrustedConnection becomes "false", and UID and PWD are always written,
                // empty when unset. E.g. db1, sc, u, p give "Data
                // Source=db1;trusted_connection=false;database=sc;UID=u;PWD=p;".
                sb.AppendFormat("Data Source={0};trusted_connection={1};database={2};UID={3};PWD={4};", DBServer, string.IsNullOrEmpty(TrustedConnection) ? "false" : TrustedConnection, DBName, DBUsername, DBPassword);
                if (!string.IsNullOrEmpty(DBConnectTimeout))
                {
                    sb.AppendFormat("Connect Timeout={0};", DBConnectTimeout);
                }
                if (!string.IsNullOrEmpty(AdditionalParameters))
                {
                    // Appended verbatim after the final ';', so it must already be in key=value;
                    // form.
                    sb.Append(AdditionalParameters);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
