/*
 * Starts the server's background work. It builds the database connection string from appSettings
 * and starts a watchdog timer that expires stale logins. It also starts an optional timer that
 * emails pending callback requests, and a three-hour timer that rereads system data and retunes
 * the reminder timer. Each timer handler logs and swallows its own exceptions, so errors from a
 * tick reach only the log. contactReminderMin is shared between setup and the system checker so
 * that a changed reminder setting can be detected.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Timers;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServerService;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;


namespace AppServerService
{
    public class LobbyCentralServer
    {
        public LobbyCentralServer()
        {

        }

        /// <summary>
        /// Logger named after this class; every handler writes its failures here.
        /// </summary>
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        FSTimer watchdog;
        FSTimer contactQueueReminder;
        FSTimer escalationTimer;

        /// <summary>
        /// Last CallQueueReminder value applied to contactQueueReminder, zero meaning no reminder
        /// timer is running; systemChecker_Elapsed compares fresh system data against it.
        /// </summary>
        int contactReminderMin;
        int escalationMin;
        string escalationEmail;

        /// <summary>
        /// Encrypts the appSettings section of the executable's config with the DPAPI-based
        /// provider when it is not yet protected, then saves the whole file; it only encrypts,
        /// since ConfigurationManager decrypts a protected section transparently on read.
        /// </summary>
        public static void EncryptDecryptConfig()
        {
            try
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ConfigurationSection section = config.GetSection("appSettings");

                if (!section.SectionInformation.IsProtected)
                {
                    // Encrypt the section.
                    section.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    // ForceSave makes Save write the section even though only its protection
                    // changed.
                    section.SectionInformation.ForceSave = true;
                }

                config.Save(ConfigurationSaveMode.Full);
            }
            catch (Exception ex)
            {
                // Rethrows with only the inner message, prefixed by class and method name, so the
                // original stack trace is not carried along.
                throw new Exception(string.Format("{0}.{1}: {2}",MethodBase.GetCurrentMethod().DeclaringType.FullName,MethodBase.GetCurrentMethod().Name,ex.Message));
            }
        }

        /// <summary>
        /// Returns true on success; any failure is logged and rethrown wrapped, so callers never
        /// receive false.
        /// </summary>
        public bool InitializeServer()
        {
            bool isSuccessful = false;
            try
            {
                // Initialize Database
                string dataSource = ConfigurationManager.AppSettings["dataSource"];
                string dbName = ConfigurationManager.AppSettings["dbName"];
                string userId = ConfigurationManager.AppSettings["userID"];
                string password = ConfigurationManager.AppSettings["password"];
                string trustedConnection = ConfigurationManager.AppSettings["trustedConnection"];

                log.Info(string.Format("Connect to {0} on server {1}", dbName, dataSource));

                string serverVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                log.InfoFormat("LobbyCentral Server Version {0} ",serverVersion);
                
                string configPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                log.InfoFormat("Attaching to RemotingConfiguration at {0}", configPath);

                // Settings are inserted verbatim, and a missing key becomes an empty value such as
                // "UID=;".
                DBFactory.ConnectionString = string.Format("Data Source={0};trusted_connection={1};database={2};UID={3};PWD={4}",
                    dataSource,trustedConnection,dbName,userId,password);

                ///////////////////////////////
                // Watchdog for quiting users
                double interval = 900000;

                // The interval setting counts minutes: "5" gives 1000 * 60 * 5 = 300000 ms;
                // without the key the 900000 ms (15 minute) default stays, and a non-numeric value
                // throws and fails initialization.
                if (ConfigurationManager.AppSettings["interval"] !=null)
                {
                    interval = 1000 * 60 * Convert.ToInt32(ConfigurationManager.AppSettings["interval"]);
                }
                watchdog = new FSTimer() { Interval = interval };

                // Hook up the Elapsed event for the timer.
                watchdog.Elapsed += new ElapsedEventHandler(watchdog_Elapsed);
                watchdog.Start();

                // Runs one cleanup immediately so stale logins are cleared at startup instead of
                // after the first interval.
                watchdog_Elapsed(null, null);

                ////////////////////////////
                // Setup Notification Timers
                SystemDataDS sysData = new RSystemData().GetSystemData();

                // Email Reminders for Pending Calls
                if (sysData.CallQueueReminder > 0)
                {
                    // The interval multiplies by 60 * 60000, so the setting counts hours: 2 gives
                    // 7,200,000 ms; Int1 keeps the raw value on the timer.
                    contactQueueReminder = new FSTimer() { Int1 = sysData.CallQueueReminder, Interval = 60 * 60000 * sysData.CallQueueReminder};

                    // Hook up the Elapsed event for the timer. 
                    contactQueueReminder.Elapsed += new ElapsedEventHandler(contactQueueReminder_Elapsed);
                    contactQueueReminder.Start();

                    contactReminderMin = sysData.CallQueueReminder;
                }
                
                ////////////////////////////
                // Setup systemChecker Timer

                // Check every 3 hours for System Data Changes
                FSTimer systemChecker = new FSTimer() {Interval=3*60*60000 };

                // Hook up the Elapsed event for the timer. 
                systemChecker.Elapsed += new ElapsedEventHandler(systemChecker_Elapsed);
                systemChecker.Start();

                isSuccessful = true;
            }
            catch(Exception ex)
            {
                log.Error(ex);
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }

            return isSuccessful;
        }

        /// <summary>
        /// Reapplies CallQueueReminder when it differs from contactReminderMin: creates the timer
        /// on first use, stops it, and restarts it only for a positive value, so 0 disables
        /// reminders; e.g. going from 0 to 3 creates and starts a 10,800,000 ms timer.
        /// </summary>
        void systemChecker_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                SystemDataDS sysData = new RSystemData().GetSystemData();

                // Check for changes to contact reminder value
                if (sysData.CallQueueReminder != contactReminderMin)
                {
                    if (contactQueueReminder == null)
                    {
                        contactQueueReminder = new FSTimer();
                        contactQueueReminder.Elapsed += new ElapsedEventHandler(contactQueueReminder_Elapsed);
                    }

                    contactQueueReminder.Stop();

                    if (sysData.CallQueueReminder > 0)
                    {
                        contactQueueReminder.Interval = 60 * 60000 * sysData.CallQueueReminder;
                        contactQueueReminder.Start();
                    }

                    // Recorded even when zero so the next check sees no change.
                    contactReminderMin = sysData.CallQueueReminder;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        void escalationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(escalationEmail))
                {
                    RServiceRequest remote = new RServiceRequest();

                    DataView view = remote.GetActiveRequestsByLocation(0, DateTime.Now, DateTime.Now, RequestStatusType.All);

                    List<EscalationNotification> notifications = new List<EscalationNotification>();

                    foreach (DataRowView row in view)
                    {
                        DateTime timeIn = remote.GetDataRowViewForType<DateTime>(row, "timeIn");

                        // Only clock times are compared, so a request from an earlier day with a
                        // later clock time gives a negative span and is not over the limit.
                        TimeSpan span = DateTime.Now.TimeOfDay.Subtract(timeIn.TimeOfDay);
                        if (span.TotalMinutes > escalationMin)
                        {
                            new EscalationNotification() { };
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Expires logins and deletes user activity through WatchDog, logging the count at debug
        /// level; called by the timer and once directly with null arguments, which it does not
        /// read.
        /// </summary>
        void watchdog_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                WatchDog watchdog = new WatchDog();
                int quitCnt = watchdog.CheckForExpiredUserLogins();
                log.DebugFormat("Cleaned up {0} logins", quitCnt);

                watchdog.DeleteUserActivity();
            }
            catch(Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Fires every CallQueueReminder hours and asks WatchDog to email pending callback
        /// requests.
        /// </summary>
        void contactQueueReminder_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                WatchDog watchdog = new WatchDog();
                watchdog.EmailPendingCallbackQueueRequests();
            }
            catch(Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
