/*
 * Integration tests for the metrics page, each run against a fresh set of rows in the shared
 * database. Create inserts a location, queue, service, an agent, a viewing user and five requests
 * with fixed times today, and returns their ids. Open then logs in as that viewing user through
 * SiteClient and lands on the metrics page, so Create must run first. The tests assert on control
 * text and on grid or chart rows parsed out of the HTML by Rows, often after a postback.
 * AddCompleted adds rows between postbacks so that the refresh paths can be observed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace LobbyCentral.Tests.Site
{
    /// <summary>
    /// ~/metrics/Default.aspx and its six controls, on requests written as the lobby writes them, at a
    /// location of each test's own (the metrics user's default location).
    /// </summary>
    [Collection("Site")]
    public class MetricsTests
    {
        /// <summary>
        /// Prefix of the content placeholder's control names, used for postback event targets and
        /// buttons.
        /// </summary>
        const string P = "ctl00$MainContent$";
        readonly SiteHost site;

        public MetricsTests(LicensedSite site) { this.site = site; }

        /// <summary>
        /// The ids come back from Db.Exec for each insert. N is a six-character hex suffix that
        /// keeps names unique, since tests share one database.
        /// </summary>
        class Scenario { public string N; public int Loc, Queue, Service, Agent, User, Waiting; }

        /// <summary>
        /// Today: A completed (in 09:00, seen 09:05, out 09:17), B completed (in 09:29:30, seen 09:42, out 09:50),
        /// C abandoned (in 09:59:10, seen 10:20), D waiting, E in service; the agent available.
        /// </summary>
        static Scenario Create(int userLevel = 2, bool permission = true)
        {
            var s = new Scenario { N = Guid.NewGuid().ToString("N").Substring(0, 6) };
            s.Loc = Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('Metrics {s.N}', 1, 'UTC')");
            s.Queue = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, locationID) VALUES ('Queue {s.N}', 0, {s.Loc})");
            s.Service = Db.Exec($"INSERT INTO tblService (serviceName) VALUES ('Service {s.N}')");
            Db.Exec($"INSERT INTO tblQueueService (queueID, serviceID) VALUES ({s.Queue}, {s.Service})");
            // The agent has level 1 and no password, so it never logs in; its tblUserStatus row
            // (status 1) is what the page counts as one available.
            s.Agent = Db.Exec($"INSERT INTO tblUser (userName, firstName, lastName, locationID, userLevel, status) VALUES ('ma{s.N}', 'Mia', '{s.N}', {s.Loc}, 1, 1)");
            // Only this user logs in, with password 'mx' hashed by SHA2 to match the login post in
            // Open; userLevel and the permission row vary in the no-access test.
            int user = s.User = Db.Exec("INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate) " +
                               $"VALUES ('mx{s.N}', SHA2('mx', 256), 'Max', '{s.N}', {s.Loc}, {userLevel}, 1, NOW())");
            if (permission) Db.Exec($"INSERT INTO tblUserPermission (userID, permissionID) VALUES ({user}, 1)");
            Db.Exec($"INSERT INTO tblUserStatus (userID, locationID, statusID, activityTimestamp) VALUES ({s.Agent}, {s.Loc}, 1, NOW())");
            int cust = Db.Exec("INSERT INTO tblCustomer (firstName, lastName) VALUES ('Cora', 'Metric')");
            // A waits 5 min and is served 12; B waits 12.5 and is served 8; C waits 20 min 50 s
            // and is closed at its seen time with action 4.
            Request(s, cust, 2, "'09:00:00'", "'09:05:00'", "'09:17:00'", 1);
            Request(s, cust, 2, "'09:29:30'", "'09:42:00'", "'09:50:00'", 1);
            Request(s, cust, 3, "'09:59:10'", "'10:20:00'", "'10:20:00'", 4);
            // The waiting request has no ticket; its id is the one the lobby edit redirect must
            // carry.
            s.Waiting = Request(s, cust, 0, null, null, null, 0);
            // The in-service request has a ticket seen now with no time out, which Request stores
            // as '1900-01-01'.
            Request(s, cust, 1, null, "NOW()", null, 0);
            return s;
        }

        static int Request(Scenario s, int cust, int status, string timeIn, string seen, string timeOut, int action)
        {
            // Turns a time literal into today at that time, e.g. '09:29:30' becomes CURDATE() +
            // INTERVAL '09:29:30' HOUR_SECOND. A null time becomes NOW(), and "NOW()" passes
            // through unchanged.
            Func<string, string> today = t => t == null ? "NOW()" : t == "NOW()" ? t : "CURDATE() + INTERVAL " + t + " HOUR_SECOND";
            int id = Db.Exec($"INSERT INTO tblRequest (customerID, queueID, locationID, status, timeIn, dateCreated) VALUES ({cust}, {s.Queue}, {s.Loc}, {status}, {today(timeIn)}, NOW())");
            Db.Exec($"INSERT INTO tblRequest_Service (requestID, serviceID, ordinal) VALUES ({id}, {s.Service}, 0)");
            if (seen != null)
                Db.Exec($"INSERT INTO tblRequestTicket (requestID, queueID, userID, timeSeen, timeOut, ticketAction) VALUES ({id}, {s.Queue}, {s.Agent}, {today(seen)}, {(timeOut == null ? "'1900-01-01'" : today(timeOut))}, {action})");
            // Only waiting (0) and in-service (1) requests also get a tblRequest_Queue row;
            // completed and abandoned ones have only the request and ticket.
            if (status < 2)
                Db.Exec($"INSERT INTO tblRequest_Queue (requestID, queueID, locationID, status, dateIn) VALUES ({id}, {s.Queue}, {s.Loc}, {status}, NOW())");
            return id;
        }

        SiteClient Open(Scenario s)
        {
            var c = site.NewClient();
            c.Get("/Login.aspx");
            c.PostBack("cmdSubmit", F("login_username", "mx" + s.N, "login_password", "mx"));
            c.Get("/metrics/Default.aspx");
            return c;
        }

        /// <summary>
        /// Builds form fields from name, value pairs; a repeated name keeps the last value, and an
        /// odd count throws on the missing value.
        /// </summary>
        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>The rows of a table (grid or chart) by the end of its id, cells joined by '|'</summary>
        static List<string> Rows(string html, string id)
        {
            // Takes the first table whose id ends with the given text, cut at the first closing
            // table tag. If no table matches, the result is an empty list. The header row is
            // included, and each cell has its tags stripped, is HTML-decoded and is trimmed.
            string table = Regex.Match(html, "<table[^>]*id=\"[^\"]*" + id + "\".*?</table>", RegexOptions.Singleline).Value;
            return Regex.Matches(table, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => string.Join("|", Regex.Matches(r.Groups[1].Value, "<t[dh][^>]*>(.*?)</t[dh]>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Trim()))).ToList();
        }

        /// <summary>
        /// Invariant M/d/yyyy without leading zeros, the form the date fields and grid dates use.
        /// </summary>
        static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("M/d/yyyy", CultureInfo.InvariantCulture);

        /// <summary>
        /// Customer 0, in and seen at 11:00 and out at 11:05, so it adds one completed request with
        /// no wait.
        /// </summary>
        static void AddCompleted(Scenario s) => Request(s, 0, 2, "'11:00:00'", "'11:00:00'", "'11:05:00'", 1);

        [Fact]
        public void LocationStatus_TodaysStatsAndHalfHourChart_RefreshAndAutoRefresh()
        {
            var s = Create();
            using (var c = Open(s))
            {
                Assert.Equal("1", c.Text("LocationStatus1_available"));
                Assert.Equal("1", c.Text("LocationStatus1_waiting"));
                Assert.Equal("1", c.Text("LocationStatus1_inService"));
                Assert.Equal("2", c.Text("LocationStatus1_closed"));
                Assert.Equal("1", c.Text("LocationStatus1_abandoned"));
                // The three waits (5, 12.5 and 20.8 min) land one in each bucket.
                Assert.Equal(new[] { "1", "1", "1" }, new[] { c.Text("LocationStatus1_wait0"), c.Text("LocationStatus1_wait11"), c.Text("LocationStatus1_wait16") });
                // The mean of the three waits is 12.78 min, shown as 12; the service average of 10
                // comes from A and B's 12 and 8 minutes.
                Assert.Equal("00 hr 12 min", c.Text("LocationStatus1_avgWait"));
                Assert.Equal("00 hr 10 min", c.Text("LocationStatus1_avgService"));
                // 09:29:30 falls in the 09:00 half hour, 09:59:10 in the 09:30 one
                Assert.Equal(new[] { "Customers per half hour|member_count", "09:00|2", "09:30|1" }, Rows(c.Html, "LocationStatus1_hourlyActivity"));

                AddCompleted(s);
                // The refresh button recounts, so the request added after page load now shows as a
                // third closed one.
                c.PostBack(P + "LocationStatus1$Button1");
                Assert.Equal("3", c.Text("LocationStatus1_closed"));

                // Simulates the dropdown's auto-postback; choosing 5 sets the timer to 300000 ms,
                // five minutes.
                c.PostBack(null, F("__EVENTTARGET", P + "LocationStatus1$autoRefresh", "LocationStatus1$autoRefresh", "5"));
                Assert.Contains("{\"enabled\":true,\"interval\":300000,\"uniqueID\":\"" + P + "LocationStatus1$refreshTimer\"}", c.Html);
                AddCompleted(s);
                // Posting the timer as event target acts as a tick and refreshes the counts to 4.
                c.PostBack(null, F("__EVENTTARGET", P + "LocationStatus1$refreshTimer"));
                Assert.Equal("4", c.Text("LocationStatus1_closed"));
            }
        }

        [Fact]
        public void ServiceHistory_ServedRequestsBetweenDatesByQueue()
        {
            var s = Create();
            using (var c = Open(s))
            {
                // A range ending yesterday excludes every request made today.
                c.PostBack(P + "ServiceHistory1$cmdRefresh", F("ServiceHistory1$startDateSH", Day(-2), "ServiceHistory1$endDateSH", Day(-1)));
                Assert.Empty(Rows(c.Html, "ServiceHistory1_lstService"));

                c.PostBack(P + "ServiceHistory1$cmdRefresh", F("ServiceHistory1$startDateSH", Day(-1), "ServiceHistory1$endDateSH", Day(0),
                    "ServiceHistory1$lstQueue", s.Queue.ToString()));
                var rows = Rows(c.Html, "ServiceHistory1_lstService");
                // The header plus A, B and C in time order; the in-service request is not listed.
                Assert.Equal(4, rows.Count);
                string served = $"Metrics {s.N}|Queue {s.N}|Service {s.N}|Cora Metric|Mia {s.N}|";
                Assert.StartsWith(served + Day(0) + " 9:00:00 AM|", rows[1]);
                Assert.EndsWith("|Completed", rows[2]);
                Assert.StartsWith(served, rows[3]);
                Assert.EndsWith("|Abandoned", rows[3]);
            }
        }

        [Fact]
        public void ServiceLevels_AveragesWaitBucketsAndCharts()
        {
            var s = Create();
            using (var c = Open(s))
            {
                c.PostBack(P + "ServiceLevels1$Button1", F("ServiceLevels1$lstService", s.Service.ToString()));
                Assert.Equal($"Metrics {s.N}|2|1|00h 12m|00h 10m|1|1|1", Rows(c.Html, "ServiceLevels1_lstLevels")[1]);
                var hourly = Rows(c.Html, "ServiceLevels1_hourlyActivity");
                // The header plus 48 half-hour rows; all but two are zero.
                Assert.Equal(49, hourly.Count);
                Assert.Equal(new[] { "Customers per half hour|member_count", "09:00|2", "09:30|1" }, hourly.Where(r => !r.EndsWith("|0")));
                // A, B and C, the three requests with tickets, count toward the service.
                Assert.Equal($"Service {s.N}|3", Rows(c.Html, "ServiceLevels1_servicesProvided")[1]);
            }
        }

        [Fact]
        public void ServicesProvided_CountsPerServiceByQueueType()
        {
            var s = Create();
            using (var c = Open(s))
            {
                // By default, 2 completed and 1 abandoned; the scenario's queue has type 0, so
                // filtering on type 1 leaves nothing.
                Assert.Equal($"Service {s.N}|Metrics {s.N}|2|1", Rows(c.Html, "ServicesProvided1_lstLevels")[1]);
                c.PostBack(P + "ServicesProvided1$Button1", F("ServicesProvided1$lstQueueType", "1"));
                Assert.Empty(Rows(c.Html, "ServicesProvided1_lstLevels"));
                c.PostBack(P + "ServicesProvided1$Button1", F("ServicesProvided1$lstQueueType", "0", "ServicesProvided1$startDate", Day(-3)));
                Assert.Equal($"Service {s.N}|2, 1", Rows(c.Html, "ServicesProvided1_Chart1")[1]);
            }
        }

        [Fact]
        public void UserProductivity_ServedCountsAndTimesPerUser()
        {
            var s = Create();
            using (var c = Open(s))
            {
                c.PostBack(P + "UserProductivity1$cmdRefresh", F("UserProductivity1$lstUser", s.Agent.ToString(), "UserProductivity1$startDate", Day(-1)));
                // Two completed requests; A's 12 min and B's 8 min add up to 20.
                Assert.Equal(new[] { "User|Completed|Service time|Services", $"Mia {s.N}|2|00h 20m|2" }, Rows(c.Html, "UserProductivity1_lstUsers"));
                Assert.Equal($"Mia {s.N}|20", Rows(c.Html, "UserProductivity1_userHours")[1]);
            }
        }

        [Fact]
        public void OpenRequests_WaitingAndInService_EditOpensTheLobby()
        {
            var s = Create();
            Db.Exec($"INSERT INTO tblUserPermission (userID, permissionID) VALUES ({s.User}, 9)"); // supervisor: the lobby's edit
            using (var c = Open(s))
            {
                // The last cell is the edit command, shown because permission 9 was granted above.
                Assert.Matches("^Cora Metric\\|.*\\|Service " + s.N + "\\|First Available\\|edit$", Rows(c.Html, "OpenRequests1_lstWaiting")[1]);
                Assert.StartsWith($"Cora Metric|Mia {s.N}|", Rows(c.Html, "OpenRequests1_lstInService")[1]);

                // Row command "open" on the first waiting row; the page redirects to the lobby's
                // edit form for that request.
                c.PostBack(null, F("__EVENTTARGET", P + "OpenRequests1$lstWaiting", "__EVENTARGUMENT", "open$0"));
                Assert.Equal("/Lobby.aspx?action=edit&id=" + s.Waiting, c.Redirects.First());
                Assert.Contains("openRequest('Edit Request')", c.Html);
                Assert.Equal("Cora Metric", c.Text("lblCustomer"));
            }
        }

        [Fact]
        public void WithoutThePermission_NoAccess_ProviderMayView()
        {
            // A level-2 user without permission 1 is sent to NoAccess; a level-7 user without it
            // still sees the page.
            var s = Create(2, false);
            using (var c = Open(s))
                Assert.Equal("/NoAccess.aspx", c.Location.AbsolutePath);
            s = Create(7, false);
            using (var c = Open(s))
                Assert.Equal("1", c.Text("LocationStatus1_waiting"));
        }
    }
}
