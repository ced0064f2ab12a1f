/*
 * Exercises the app server from outside and from inside. CopyServer makes a throwaway copy of a
 * built exe folder whose config is rewritten to the test database and a log folder inside the
 * copy. The console is then run under mono and the service under mono-service, and their output,
 * the log and the user rows are checked. The watchdog methods are also called in process:
 * DeleteUserActivity directly, and EmailPendingCallbackQueueRequests inside a separate AppDomain
 * that reads this assembly's config. Before any in-process call, DBFactory.ConnectionString, a
 * static, must be set to Db.ConnectionString. Every test shares the one test database through Db,
 * and the "AppServer" collection keeps xUnit from running these tests in parallel with each other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using Xunit;

namespace LobbyCentral.Tests
{
    /// <summary>
    /// The app server (001_LobbyCentral): console, watchdog, callback reminders, service.
    /// </summary>
    [Collection("AppServer")]
    public class AppServerTests
    {
        /// <summary>
        /// Five folders above the test binaries' folder; the paths below take this as the folder
        /// that holds 001_LobbyCentral.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        /// <summary>A copy of a built exe's folder whose config points at the test database (and the given password).</summary>
        static string CopyServer(string project, string exe, string password = "lobbycentral")
        {
            string source = Path.Combine(Root, "001_LobbyCentral/src", project, "bin/Debug/net48");
            string target = Path.Combine(Path.GetTempPath(), "lc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);
            // Only the top-level files are copied (GetFiles is not recursive), so subfolders of
            // bin/Debug/net48 are not present in the copy.
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            string config = Path.Combine(target, exe + ".config");
            // Each Replace needs the exact text of the built config; if that text differs, the
            // setting is silently left as it was. The log path is moved into the copy's folder,
            // which is where the service test reads LobbyCentral.log.
            File.WriteAllText(config, File.ReadAllText(config)
                .Replace("key=\"dbName\" value=\"lobbycentral\"", "key=\"dbName\" value=\"" + Db.Name + "\"")
                .Replace("key=\"password\" value=\"lobbycentral\"", "key=\"password\" value=\"" + password + "\"")
                .Replace("/tmp/lobbycentral-log/", target + "/"));
            return Path.Combine(target, exe);
        }

        static string RunConsole(string exe, TimeSpan wait)
        {
            var psi = new ProcessStartInfo("mono", exe) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                // Reading starts before the sleep so the child never blocks on a full output pipe;
                // Result at the end waits for the stream to close when the process exits.
                var output = p.StandardOutput.ReadToEndAsync();
                Thread.Sleep(wait);
                // Enter is written twice, and the process then has 30 seconds to exit before the
                // assertion fails.
                p.StandardInput.WriteLine();
                p.StandardInput.WriteLine();
                Assert.True(p.WaitForExit(30000), "the console did not stop on Enter");
                return output.Result;
            }
        }

        /// <summary>A user logged in (available) whose last sign of life is the given time; returns the user id.</summary>
        static int LoggedInUser(DateTime lastSeen)
        {
            // The parameter set is reused: @userID is added after the first insert, so the second
            // insert sees @userID and @seen together. The user name is "u" plus 12 hex digits,
            // which keeps it unique across runs.
            var ph = new ParamHash();
            ph.Add("@name", "u" + Guid.NewGuid().ToString("N").Substring(0, 12), System.Data.DbType.String);
            ph.Add("@seen", lastSeen, System.Data.DbType.DateTime);
            // Exec's result is taken as the new row's ID, both here and in every other insert in
            // these files.
            int userID = Db.Exec("INSERT INTO tblUser (userName, firstName, lastName, locationID, userLevel, status) VALUES (@name, 'Test', 'User', 1, 1, 1)", ph);
            ph.Add("@userID", userID, System.Data.DbType.Int32);
            Db.Exec("INSERT INTO tblUserStatus (userID, locationID, statusID, activityTimestamp) VALUES (@userID, 1, 1, @seen)", ph);
            return userID;
        }

        static int StatusOf(int userID) => Convert.ToInt32(Db.Scalar("SELECT statusID FROM tblUserStatus WHERE userID = " + userID));

        /// <summary>
        /// Both users were last seen two hours ago, but only one has a login session, with clientID
        /// 'heartbeat'. After 8 seconds of the console running, the watchdog must have set the
        /// other user to Off and left this one Available. The regex then rules out a report of 0
        /// cleaned-up logins.
        /// </summary>
        [Fact]
        public void ConsoleStartsRunsTheWatchdogAndStopsOnEnter()
        {
            int lapsed = LoggedInUser(DateTime.Now.AddHours(-2));
            int active = LoggedInUser(DateTime.Now.AddHours(-2));
            Db.Exec("INSERT INTO tblLoginSession (clientID, userID, locationID, loginDateTime) VALUES ('heartbeat', " + active + ", 1, NOW())");

            string output = RunConsole(CopyServer("LobbyCentral", "LobbyCentral.exe"), TimeSpan.FromSeconds(8));

            Assert.Contains("Starting remoting service", output);
            Assert.Contains("Remoting service started", output);
            Assert.Matches(@"Cleaned up [1-9]\d* logins", output);
            Assert.Equal((int)LoginStatus.Off, StatusOf(lapsed));
            Assert.Equal((int)LoginStatus.Available, StatusOf(active));
        }

        [Fact]
        public void ConsoleWithAWrongPasswordPrintsTheErrorAndEnds()
        {
            // The password in the copied config is set to "wrong", so the console must print the
            // database's refusal and never reach the remoting start.
            string output = RunConsole(CopyServer("LobbyCentral", "LobbyCentral.exe", "wrong"), TimeSpan.FromSeconds(5));

            Assert.Contains("Access denied", output);
            Assert.DoesNotContain("Remoting service started", output);
        }

        [Fact]
        public void WatchdogDeletesActivityOlderThanTheRetentionOnly()
        {
            DBFactory.ConnectionString = Db.ConnectionString;
            // This sets a 30-day retention on every row of tblSystemData. The two rows, 31 and 29
            // days old, sit one day on either side of that limit, so only the older one may be
            // deleted.
            Db.Exec("UPDATE tblSystemData SET userActivityToRetain = 30");
            int old = Db.Exec("INSERT INTO tblUserActivity (userID, locationID, statusID, activityTimestamp) VALUES (1, 1, 1, NOW() - INTERVAL 31 DAY)");
            int recent = Db.Exec("INSERT INTO tblUserActivity (userID, locationID, statusID, activityTimestamp) VALUES (1, 1, 1, NOW() - INTERVAL 29 DAY)");

            new WatchDog().DeleteUserActivity();

            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM tblUserActivity WHERE userActivityID = " + old)));
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM tblUserActivity WHERE userActivityID = " + recent)));
        }

        [Fact]
        public void CallbackReminderMailsEachMemberThePendingRequestsOnly()
        {
            DBFactory.ConnectionString = Db.ConnectionString;
            // Mails are read from this folder. The random queue name lets mails left by other runs
            // be filtered out.
            string mail = "/tmp/lobbycentral-tests-mail", name = "Callbacks " + Guid.NewGuid().ToString("N");
            int queue = Db.Exec("INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('" + name + "', " + (int)QueueType.CALL + ", 1, 1)");
            int member = LoggedInUser(DateTime.Now);
            Db.Exec("UPDATE tblUser SET email = 'agent@example.com' WHERE userID = " + member);
            Db.Exec("INSERT INTO tblUserQueue (userID, queueID) VALUES (" + member + ", " + queue + ")");
            // Keeps only the mails that mention this queue's name, and gives none when the folder
            // does not exist yet.
            Func<string[]> mails = () => Directory.Exists(mail) ? Directory.GetFiles(mail).Select(File.ReadAllText).Where(m => m.Contains(name)).ToArray() : new string[0];

            // With no pending request in the member's queue, no mail may be written. Once a
            // Waiting request exists, exactly one mail must name the member's address and the
            // customer. The count returned by SendReminders is not checked here.
            SendReminders();
            Assert.Empty(mails());

            int customer = Db.Exec("INSERT INTO tblCustomer (firstName, lastName, phone) VALUES ('Callme', 'Back', '555-0100')");
            Db.Exec("INSERT INTO tblRequest (customerID, queueID, locationID, status, timeIn) VALUES (" + customer + ", " + queue + ", 1, " + (int)RequestStatusType.Waiting + ", NOW())");

            SendReminders();
            string sent = Assert.Single(mails());
            Assert.Contains("agent@example.com", sent);
            Assert.Contains("Callme", sent);
        }

        /// <summary>Runs the reminder in an app domain that reads this assembly's config (its mail settings).</summary>
        static int SendReminders()
        {
            // The new domain takes this assembly's .config as its configuration file, so the mail
            // settings come from there and not from the test host's config.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = typeof(AppServerTests).Assembly.Location + ".config" };
            AppDomain domain = AppDomain.CreateDomain("mail", null, setup);
            try
            {
                // Statics are per AppDomain, so the connection string must be handed over as
                // domain data and set again inside the callback before WatchDog is used.
                domain.SetData("connection", Db.ConnectionString);
                domain.DoCallBack(() =>
                {
                    DBFactory.ConnectionString = (string)AppDomain.CurrentDomain.GetData("connection");
                    // The result goes back through domain data and is cast to int below, so the
                    // method's return value must box to an int.
                    AppDomain.CurrentDomain.SetData("sent", new WatchDog().EmailPendingCallbackQueueRequests());
                });
                return (int)domain.GetData("sent");
            }
            finally
            {
                // Unloading in finally releases the domain even when the callback throws.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ServiceStartsUnderMonoServiceAndStops()
        {
            int lapsed = LoggedInUser(DateTime.Now.AddHours(-2));
            string exe = CopyServer("LobbyCentralServer", "LobbyCentralServer.exe");
            string lockFile = exe + ".lock";
            // mono-service is told where to write its lock file and which working folder to use.
            // The wait covers only the launcher; the polling below waits for the service itself to
            // act.
            Process.Start(new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + Path.GetDirectoryName(exe) + " " + exe) { UseShellExecute = false }).WaitForExit();

            // Polls up to 60 × 500 ms, 30 seconds in all, for the watchdog to set the lapsed user
            // to Off.
            for (int i = 0; i < 60 && StatusOf(lapsed) != (int)LoginStatus.Off; i++)
            {
                Thread.Sleep(500);
            }
            Assert.Equal((int)LoginStatus.Off, StatusOf(lapsed));
            Assert.Contains("Cleaned up", File.ReadAllText(Path.Combine(Path.GetDirectoryName(exe), "LobbyCentral.log")));

            // The lock file holds the service's process ID. kill with no signal option sends
            // SIGTERM.
            int pid = int.Parse(File.ReadAllText(lockFile).Trim());
            Process.Start("kill", pid.ToString()).WaitForExit();
            // A /proc/<pid> folder exists while the process is alive, so the loop gives it up to
            // 30 × 500 ms, 15 seconds, to stop.
            for (int i = 0; i < 30 && Directory.Exists("/proc/" + pid); i++)
            {
                Thread.Sleep(500);
            }
            Assert.False(Directory.Exists("/proc/" + pid), "the service did not stop");
        }
    }
}
