/*
 * Static startup, database and licensing setup. InitApplication loads the log4net configuration.
 * InitPrivateLabelDatabase or InitPremiseDatabase builds a DBConnector, stores it in session and
 * in the shared static connection string, then tests it. GetDBVersion, StartEvaluation and
 * CheckForLicense all read that connector from Session["dbConnector"], so one of the init methods
 * must have run earlier in the same session. StartEvaluation and CheckForLicense validate each
 * stored license key and record a LicenseKey in application state, which every user shares;
 * CheckForLicense also records the merged feature flags.
 */
using System;
using System.Web;
using System.Collections;
using System.Data;

using log4net;

using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web
{
    public class SystemInit
    {
        /// <summary>
        /// Logger named PrimaryLog, the same name AsyncTwilio uses.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger("PrimaryLog");

        /// <summary>
        /// Called when the application is started
        /// </summary>
        /// <returns></returns>
        public static bool InitApplication()
        {
            // Returns false and logs the error if log4net cannot load its configuration; otherwise
            // returns true.
            bool result = true;

            try
            {
                log4net.Config.XmlConfigurator.Configure();
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                log.Error(ex);
            }
            
            return result;
        }

        /// <summary>
        /// For PrivateLabel, this method gets the connection information from the passed in domain instance data
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static bool InitPrivateLabelDatabase(InstanceModel instance, out string error)
        {
            // Copies the instance's connection data into a new connector, with empty timeout and
            // extra parameters. The connector goes into session and its string into the static
            // DBConnector.ConnectionString before the test, so both are set even when the test
            // fails. Returns true only when TestConnection gives an empty message; otherwise error
            // holds that message. Exceptions are rethrown with class, method, message and stack
            // trace.
            try
            {
                bool result = false;
                error = "";
                //
                //  Database connection
                //
                DBConnector dbConnector = new DBConnector();
                dbConnector.DBServer = instance.DBServer;
                dbConnector.DBName = instance.DBName;
                dbConnector.DBUsername = instance.DBUsername;
                dbConnector.DBPassword = instance.DBPassword;
                dbConnector.TrustedConnection = instance.TrustedConnection.ToString();
                dbConnector.DBConnectTimeout = "";
                dbConnector.AdditionalParameters = "";

                HttpContext.Current.Session["dbConnector"] = dbConnector;
                DBConnector.ConnectionString = dbConnector.GetConnectionString();

                string conError = TestConnection(dbConnector.GetConnectionString());
                if (conError.Equals(""))
                {
                    result = true;
                }
                else
                {
                    error = conError;
                    log.Error("Test connection failed:  " + conError);
                    result = false;
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// Gets the connection parameters from the CustomerSetting config file uses for Default and Corp deployment type
        /// </summary>
        /// <returns></returns>
        public static bool InitPremiseDatabase(out string error)
        {
            // Reads the connection values from the Customer config file, except adtlConnParam,
            // which comes through the overload with no file type. Unlike the private-label path,
            // exceptions are logged and turned into false instead of being rethrown.
            bool result = false;
            error = "";

            try
            {
                //
                //  Database connection
                //
                string dbServer = Common.GetConfigValue(Common.ConfigFileType.Customer, "dbServer");
                string dbName = Common.GetConfigValue(Common.ConfigFileType.Customer, "dbName");
                string dbUsername = Common.GetConfigValue(Common.ConfigFileType.Customer, "dbUsername");
                string dbPassword = Common.GetConfigValue(Common.ConfigFileType.Customer, "dbPassword");
                string dbTrusted = Common.GetConfigValue(Common.ConfigFileType.Customer, "trustedConnection");
                string dbConnectTimeout = Common.GetConfigValue(Common.ConfigFileType.Customer, "dbConnectTimeout");
                string dbCommandTimeout = Common.GetConfigValue(Common.ConfigFileType.Customer, "dbCommandTimeout");
                string aditionalParameters = Common.GetConfigValue("adtlConnParam");

                int dbCommandTimeoutInt = 0;

                // An empty command timeout leaves 0. Non-numeric text makes Convert.ToInt32 throw,
                // which ends in the catch with result false.
                if (!string.IsNullOrEmpty(dbCommandTimeout))
                {
                    dbCommandTimeoutInt = Convert.ToInt32(dbCommandTimeout);
                }


                // Server and database name are always required. Username and password are required
                // only when trustedConnection is not "true" in any letter case. For example,
                // "TRUE" with empty credentials passes, but "yes" with empty credentials fails.
                if (dbServer.Equals("") || dbName.Equals("") || (!string.Equals(dbTrusted, "true", StringComparison.OrdinalIgnoreCase) && (dbUsername.Equals("") || dbPassword.Equals(""))))
                {
                    result = false;
                    error = "Missing database parameters in CustomerSettings.config";
                }
                else
                {

                    DBConnector dbConnector = new DBConnector();
                    dbConnector.DBServer = dbServer;
                    dbConnector.DBName = dbName;
                    dbConnector.DBUsername = dbUsername;
                    dbConnector.DBPassword = dbPassword;
                    dbConnector.TrustedConnection = dbTrusted;
                    dbConnector.DBConnectTimeout = dbConnectTimeout;
                    dbConnector.AdditionalParameters = aditionalParameters;

                    HttpContext.Current.Session["dbConnector"] = dbConnector;
                    // DBFactory.CommandTimeout is static, so this value applies to the whole
                    // process, not only to this session.
                    DBFactory.CommandTimeout = dbCommandTimeoutInt;
                    DBConnector.ConnectionString = dbConnector.GetConnectionString();

                    string conError = TestConnection(dbConnector.GetConnectionString());
                    if (conError.Equals(""))
                    {
                        result = true;
                    }
                    else
                    {
                        error = conError;
                        log.Error("Test connection failed:  " + conError);
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                log.Error(ex);
            }

            return result;
        }

        public static string GetDBVersion()
        {
            // Returns DBSubVersion from the system data. Failures are logged, then rethrown with
            // class, method, message and stack trace.
            try
            {
                string version = "";
                DBConnector dbConnector = (DBConnector)HttpContext.Current.Session["dbConnector"];

                RSystemData rSystemData = new RSystemData();
                rSystemData.PrimaryConnect = dbConnector.GetConnectionString();
                SystemDataModel data = rSystemData.GetSystemData();
                version = data.DBSubVersion;

                return version;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }


        /// <summary>
        /// Starts the evaluation key if this is a new database
        /// </summary>
        /// <returns></returns>
        public static void StartEvaluation()
        {
            // Checks every stored key. Any key that validates, is not cancelled, and has Core or
            // Enterprise turns the evaluation off. Otherwise it fetches an evaluation key,
            // validates it to learn its expiry, stores it, and records a trial LicenseKey with
            // that expiry. With a Core or Enterprise key it records a non-trial key whose date
            // equals expireDate's initial value.
            try
            {
                bool isEval = true;
                DBConnector dbConnector = (DBConnector)HttpContext.Current.Session["dbConnector"];

                RSystemData rSystemData = new RSystemData();
                rSystemData.PrimaryConnect = dbConnector.GetConnectionString();

                //check if the evaluation key needs to be started
                DataView dv = rSystemData.GetKeys().DefaultView;

                int daysToExpire = 0;
                bool canceled = false;
                int userCount = 0;

                //
                //  Only initialize the evaluation key if there are no core or enterprise licenses
                //
                SysFeatureDS sysFeatures = null;
                DateTime expireDate = new DateTime(1900, 1, 1);
                foreach (DataRowView drv in dv)
                {
                    string key = drv["serialNumber"].ToString().Trim();
                    // The out parameters receive the days left, the cancelled flag, the user
                    // count, the features and the expiry. A failed validation leaves isEval
                    // unchanged.
                    bool result = rSystemData.ValidateLicense(key, "", Common.key1, Common.key2, Common.key3, out daysToExpire, out canceled, out userCount, out sysFeatures, out expireDate);

                    if (result == true)
                    {
                        if (canceled == false)
                        {
                            if (sysFeatures.Core == true)
                            {
                                isEval = false;
                            }
                        }
                        if (canceled == false)
                        {
                            if (sysFeatures.Enterprise == true)
                            {
                                isEval = false;
                            }
                        }

                    }
                }

                
                LicenseKey theKey = new LicenseKey();
                if (isEval == true)
                {
                    string evalKey = rSystemData.GetEvaluationKey();
                    rSystemData.ValidateLicense(evalKey, "", Common.key1, Common.key2, Common.key3, out daysToExpire, out canceled, out userCount, out sysFeatures, out expireDate);
                    // The expiry used below is whatever this ValidateLicense call puts in
                    // expireDate. WriteKey stores the trimmed key with the current server time.
                    rSystemData.WriteKey(evalKey.Trim(), "", DateTime.Now);

                    theKey.IsSubscription = false;
                    theKey.IsTrial = true;
                    theKey.ExpireDate = expireDate;
                }
                else
                {
                    theKey.IsSubscription = false;
                    theKey.IsTrial = false;
                    theKey.ExpireDate = new DateTime(1900, 1, 1);
                }

                // Application state is shared across all sessions, so this result applies to every
                // user until it is replaced.
                HttpContext.Current.Application["key"] = theKey;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));

            }
        }


        /// <summary>
        /// Checks for 1.8 core or enterprise license.
        /// </summary>
        /// <returns></returns>
        public static bool CheckForLicense(out bool isInvalidLicense, out ArrayList locationsDisabled)
        {
            // Returns true when at least one key validates and qualifies. That means a
            // non-cancelled Core or Enterprise key, a non-cancelled subscription, or a cancelled
            // key, which counts as an evaluation. A Site-only key adds users but does not make the
            // result true on its own. isInvalidLicense is set when a key that has Core, Site,
            // Subscription or Enterprise fails validation.
            bool result = false;
            isInvalidLicense = false;
            locationsDisabled = new ArrayList();

            try
            {
                DBConnector dbConnector = (DBConnector)HttpContext.Current.Session["dbConnector"];

                RSystemData rSystemData = new RSystemData();
                rSystemData.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable keyDT = rSystemData.GetKeys();

                SysFeatureDS sysFeatures = new SysFeatureDS();
                int daysToExpire = 0;
                int totalUserCount = 0;
                LicenseKey theKey = new LicenseKey();

                DataView dv = keyDT.DefaultView;
                log.DebugFormat("Returned {0} license keys", dv.Count);

                if (dv.Count == 0)
                {
                    log.Error("!!!!  NO LICENSE KEYS WERE RETURNED  !!!!");
                    log.ErrorFormat("Connection information:  server {0}, database {1}", dbConnector.DBServer, dbConnector.DBName);
                }


                foreach (DataRowView drv in dv)
                {
                    // Keys are trimmed; an empty key is only logged and then skipped.
                    string key = drv["serialNumber"].ToString().Trim();
                    string regname = drv["regname"].ToString();

                    SysFeatureDS tempSysFeatures;
                    bool canceled = false;
                    int userCount = 0;
                    DateTime expireDate = new DateTime(1900, 1, 1);

                    log.DebugFormat("Validating serial number '{0}'", key);

                    if (!string.IsNullOrEmpty(key))
                    {
                        // tempSysFeatures is read right after this call. C# out parameters
                        // guarantee that ValidateLicense has assigned it.
                        bool licResult = rSystemData.ValidateLicense(key, "", Common.key1, Common.key2, Common.key3, out daysToExpire, out canceled, out userCount, out tempSysFeatures, out expireDate);

                        if (tempSysFeatures.Core == true || tempSysFeatures.Site == true || tempSysFeatures.Subscription == true || tempSysFeatures.Enterprise == true )
                        {
                            log.DebugFormat("Validated License:  {0}  with count {1}.  Result={2}", key, userCount, licResult);
                            log.DebugFormat("Features:  Core: {0}, Site: {1}, Enterprise: {2}", tempSysFeatures.Core, tempSysFeatures.Site, tempSysFeatures.Enterprise);

                            //
                            //  Valid license and not cancelled
                            //
                            if (licResult == true)
                            {
                                if (canceled == false)
                                {
                                    // Each qualifying key overwrites theKey, so with several such
                                    // keys the last one in row order sets IsSubscription, IsTrial
                                    // and ExpireDate. For example, a subscription row followed by
                                    // a Core row ends with IsSubscription false.
                                    if (tempSysFeatures.Subscription == false)
                                    {
                                        //
                                        //  Not subscription which means they have a Core or Enterprise License, either way we're good, but all the counts from other licenses gets ignored
                                        //
                                        if (tempSysFeatures.Core == true || tempSysFeatures.Enterprise == true)
                                        {
                                            result = true;
                                            theKey.IsSubscription = false;
                                            theKey.IsTrial = false;
                                            theKey.ExpireDate = new DateTime(1900, 1, 1);

                                            if (tempSysFeatures.Enterprise == true)
                                            {
                                                //nothing needed, just logging
                                            }
                                            else
                                            {
                                                // Enterprise keys add no users; Core, Site and
                                                // non-Enterprise subscription keys add their
                                                // userCount.
                                                totalUserCount += userCount;
                                            }
                                            
                                            log.Debug("Core or Enterprise found");
                                        }
                                        else if(tempSysFeatures.Site == true)
                                        {
                                            totalUserCount += userCount;
                                            log.Debug("Site license found");
                                        }
                                    }
                                    else
                                    {
                                        result = true;
                                        theKey.IsSubscription = true;
                                        theKey.ExpireDate = expireDate;
                                        theKey.IsTrial = false;
                                        theKey.SerialNumber = key;

                                        if (tempSysFeatures.Enterprise == true)
                                        {
                                        }
                                        else
                                        {
                                            totalUserCount += userCount;
                                        }
                                        log.Debug("Subscription license found");
                                    }
                                }
                                else
                                {
                                    //
                                    //  Cancelled key means this is an evaluation
                                    //
                                    log.Debug("Evaluation license found");
                                    result = true;
                                    theKey.IsSubscription = false;
                                    theKey.IsTrial = true;
                                    // A trial's expiry counts from now, so daysToExpire 14 gives a
                                    // date 14 days after this check.
                                    theKey.ExpireDate = DateTime.Now.AddDays(daysToExpire);
                                }

                            }
                            else
                            {
                                isInvalidLicense = true;
                            }

                        }

                        //
                        //  Pick out the key feature, to determine priviledges
                        //
                        if (licResult == true)
                        {
                            if (tempSysFeatures.Site == true)
                            {
                                sysFeatures.Site = true;
                            }
                            if (tempSysFeatures.Core == true)
                            {
                                sysFeatures.Core = true;
                            }
                            if (tempSysFeatures.Kiosk == true)
                            {
                                sysFeatures.Kiosk = true;
                            }
                            if (tempSysFeatures.QMonitor == true)
                            {
                                sysFeatures.QMonitor = true;
                            }
                            if (tempSysFeatures.Enterprise == true)
                            {
                                sysFeatures.Enterprise = true;
                            }
                            if (tempSysFeatures.VisitorKiosk == true)
                            {
                                sysFeatures.VisitorKiosk = true;
                                sysFeatures.VisitorKioskTrialExpire = tempSysFeatures.VisitorKioskTrialExpire;
                            }
                        }
                    }
                    else
                    {
                        log.Debug("!!! LobbyCentral license key is missing !!!");
                    }
                }

                //
                //  Store the state of the key into Application for the rest of the session
                //
                HttpContext.Current.Application["key"] = theKey;

                HttpContext.Current.Application["sysFeaturesDS"] = sysFeatures;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
            return result;
        }

        /// <summary>
        /// Attempts to connect to the database using the connection string given
        /// </summary>
        /// <param name="connString"></param>
        /// <returns>"" if no error, otherwise the error message</returns>
        public static string TestConnection(string connString)
        {
            // Runs a full select on tblSystemData with the given string, and an empty result means
            // success. Any exception's message becomes the result. A null or empty connection
            // string returns a fixed message without running a query.
            try
            {
                string result = "";

                DBFactory dbFactory = null;
                log.Debug("Testing database connection");
                if (!string.IsNullOrEmpty(connString))
                {
                    dbFactory = new DBFactory();
                    dbFactory.ExecuteQuery("SELECT * FROM tblSystemData", CommandType.Text, null, connString);
                }
                else
                {
                    result = "The database connection string has not been initialized.";
                }

                return result;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
