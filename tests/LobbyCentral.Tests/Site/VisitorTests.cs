/*
 * Drives the visitor pages of a running site end to end, posting forms through SiteClient and
 * checking both the returned HTML and the rows that Db reads back. Each test seeds its own queues,
 * services, users and visitors. Their names carry a random tag, so lookups by last name find only
 * that test's rows. Helpers build form dictionaries, raise grid and list events as __doPostBack
 * would, and fail on the site's error text. They also read a grid row's index from its command
 * link and poll the captured mails, since notifications arrive later on another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace LobbyCentral.Tests.Site
{
    /// <summary>
    /// The visitor side through the real site: the visitor center (ClientManagerView mode), the visitor log, the visit
    /// history, the public visitor kiosk and the pending-requests handler.
    /// </summary>
    [Collection("Site")]
    public class VisitorTests
    {
        /// <summary>
        /// Prefix of the content placeholder's UniqueIDs; event targets and some posted field names
        /// must carry it in full.
        /// </summary>
        const string P = "ctl00$MainContent$";
        readonly SiteHost site;
        /// <summary>
        /// Eight hex digits of a fresh GUID; xUnit builds a new class instance for each test, so
        /// each test gets its own tag.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public VisitorTests(LicensedSite site) { this.site = site; }

        /// <summary>
        /// Pairs the arguments as name, value, name, value; for example F("a", "1", "b", "2") gives
        /// a → 1 and b → 2, and an odd count throws on the last name.
        /// </summary>
        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            // The indexer overwrites, so a repeated name keeps its last value.
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        // a grid command or AutoPostBack list as __doPostBack raises it
        static void Event(SiteClient c, string control, string argument, params string[] fields)
        {
            var d = F(fields);
            // Set after the caller's fields, so these two win over any same-named entries.
            d["__EVENTTARGET"] = P + control;
            d["__EVENTARGUMENT"] = argument;
            c.PostBack(null, d);
            // Checked after every event, so a failing handler stops the test at that step rather
            // than at a later assertion.
            NoError(c);
        }

        static void NoError(SiteClient c)
        {
            // Takes the error text up to the next double quote and puts it in the failure message;
            // an empty match means the page shows no error.
            string error = Regex.Match(c.Html, "An error has occurred[^\"]*").Value;
            if (error != "") Assert.Fail(error);
        }

        /// <summary>The index of the grid row showing the text (read from the row's command link)</summary>
        static string Row(SiteClient c, string grid, string text, string command)
        {
            // Singleline lets the lazy match run across lines from the grid's client id to the
            // first closing table tag after it.
            string table = Regex.Match(c.Html, "id=\"ctl00_MainContent_" + grid + "\".*?</table>", RegexOptions.Singleline).Value;
            int at = table.IndexOf(text);
            Assert.True(at >= 0, text + " is not listed in " + grid);
            // Searches only after the row's text for the command name, a dollar sign and digits;
            // for example signOutRequest$3 yields "3", and no match yields "".
            return Regex.Match(table.Substring(at), command + "\\$(\\d+)").Groups[1].Value;
        }

        /// <summary>
        /// Convert.ToString gives "" for both null and DBNull, so a missing row or NULL column
        /// reads as an empty string.
        /// </summary>
        static string Scalar(string sql) => Convert.ToString(Db.Scalar(sql));

        /// <summary>A user at the seed location (a host has an e-mail address); returns the userID</summary>
        int User(string first, string last, string email = "")
        {
            // The value Db.Exec returns is used as the new userID; the user name is the first name
            // plus the tag, which Login rebuilds, and the password 'pw' is hashed by the database.
            int id = Db.Exec($"INSERT INTO tblUser (userName, password, firstName, lastName, email, locationID, userLevel, status, pwdChangeDate) VALUES ('{first}{tag}', SHA2('pw', 256), '{first}', '{last}', '{email}', 1, 0, 1, NOW())");
            // Also linked to location 1, the location Login selects.
            Db.Exec($"INSERT INTO tblUserLocation (userID, locationID) VALUES ({id}, 1)");
            return id;
        }

        SiteClient Login(string first)
        {
            var c = site.NewClient();
            // The login page is loaded first so the postback has that page's form to post back.
            c.Get("/Login.aspx");
            c.PostBack("cmdSubmit", F("login_username", first + tag, "login_password", "pw", "lstLocations", "1"));
            return c;
        }

        /// <summary>The mails to that address that contain the text (they are sent on a thread)</summary>
        string Mail(string to, string text)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, then gives null for the caller's
            // NotNull to report.
            for (int i = 0; i < 100; i++)
            {
                // Both the To header and the text may appear anywhere in a captured mail; the
                // first match is returned.
                string m = site.Mails().FirstOrDefault(x => x.Contains("To: " + to) && x.Contains(text));
                if (m != null) return m;
                Thread.Sleep(100);
            }
            return null;
        }

        // the visitor center's sign-in form: a new visitor for a host, with a reason (a service of the queue)
        static void SignIn(SiteClient c, string first, string last, string company, int queue, int service, int host)
        {
            c.PostBack("addVisitor");
            c.PostBack("cmdSearch", F("searchString", ""));
            // The queue list's AutoPostBack carries a value of the form queue|0 and runs before
            // the submit, which then posts a service and host for that queue.
            Event(c, "lstQueue", "", "lstQueue", queue + "|0", "firstName", first, "lastName", last);
            c.PostBack("cmdSubmit", F("firstName", first, "lastName", last, "companyName", company, "lstService", service.ToString(), "requestedUser", host.ToString()));
            NoError(c);
        }

        [Fact]
        public void VisitorCenter_SignInNotifiesHost_ViewBadgeSignOut_FlagsRestricted()
        {
            // Setup: a queue offering one service, a host in that queue with an address to mail, a
            // restricted-access record to match, and an agent with no address who signs visitors
            // in.
            int queue = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Front Desk {tag}', 0, 1, 1)");
            int service = Db.Exec($"INSERT INTO tblService (serviceName, status) VALUES ('Meeting {tag}', 1)");
            Db.Exec($"INSERT INTO tblQueueService (queueID, serviceID) VALUES ({queue}, {service})");
            int host = User("Hal", "Host" + tag, $"hal{tag}@example.com");
            Db.Exec($"INSERT INTO tblUserQueue (userID, queueID) VALUES ({host}, {queue})");
            Db.Exec($"INSERT INTO tblRestrictedAccess (firstName, lastName, instructions) VALUES ('Rex', 'Flag{tag}', 'Call security {tag}')");
            User("Agent", tag);

            // the mode and mail options are read at login: set them for this session only
            string mode = Scalar("SELECT operationMode FROM tblSystemData"), mail = Scalar("SELECT sendQueueUpdateEmail FROM tblSystemData");
            // SMTP fields are filled only where none is set, so an existing configuration is kept.
            Db.Exec("UPDATE tblSystemData SET smtpServer = 'localhost', smtpSender = 'lobbycentral@localhost' WHERE smtpServer = ''");
            Db.Exec("UPDATE tblSystemData SET operationMode = 4, sendQueueUpdateEmail = 1");
            SiteClient c;
            try { c = Login("Agent"); }
            finally { Db.Exec($"UPDATE tblSystemData SET operationMode = {mode}, sendQueueUpdateEmail = {mail}"); }
            Assert.EndsWith("/VisitorCenter.aspx", c.Location.AbsolutePath);

            // sign in: pending at the location, the host is mailed
            string last = "Visit" + tag;
            SignIn(c, "Vera", last, "Acme " + tag, queue, service, host);
            Assert.Contains("Visitor sign-in completed", c.Html);
            // The joined request row is expected to read status 0 at location 1, with the chosen
            // host and queue.
            Assert.Equal($"0|1|{host}|{queue}", Scalar($"SELECT CONCAT_WS('|', R.status, R.locationID, R.requestedUserID, R.queueID) FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}'"));
            Assert.NotNull(Mail($"hal{tag}@example.com", $"Subject: Visitor Vera {last} has signed-in"));

            // view, badge
            Event(c, "lstPending", "cmdViewRequest$" + Row(c, "lstPending", "Vera " + last, "signOutRequest"));
            Assert.Equal("Vera " + last, c.Text("mod_view_name"));
            Assert.Equal($"Hal Host{tag}", c.Text("mod_view_requested"));
            Event(c, "lstPending", "printBadge$" + Row(c, "lstPending", "Vera " + last, "signOutRequest"));
            // Posts the chosen badge template; the page answers with a script call carrying
            // company, host, template and visitor name.
            c.PostBack("cmdPrintBadge", F("lstFiles", "VisitorBadge.xml"));
            Assert.Contains($"printBadge('Acme {tag}','Hal Host{tag}',", c.Html);
            Assert.Contains($"'VisitorBadge.xml', 'Vera {last}')", c.Html);

            // a visitor matching a restricted individual is flagged; the flag shows the instructions
            SignIn(c, "Rex", "Flag" + tag, "", queue, service, host);
            Assert.Contains("matches a restricted access record", c.Html);
            Event(c, "lstPending", "viewFlagRecord$" + Row(c, "lstPending", "Rex Flag" + tag, "signOutRequest"));
            Assert.Equal($"Call security {tag}", c.Text("ralInstructions"));

            // sign out: completed, in today's previous visitors
            Event(c, "lstPending", "signOutRequest$" + Row(c, "lstPending", "Vera " + last, "signOutRequest"));
            c.PostBack("cmdSignout", F("ctl00$MainContent$comments", "left early"));
            // After sign-out the request is expected at status 2, and the comment is stored on its
            // ticket.
            Assert.Equal("2|left early", Scalar($"SELECT CONCAT_WS('|', R.status, T.comments) FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID JOIN tblRequestTicket T ON T.requestID = R.requestID WHERE C.lastName = '{last}'"));
            Assert.Contains("Vera " + last, Regex.Match(c.Html, "lstPreviousVisitors.*?</table>", RegexOptions.Singleline).Value);

            // a visit that someone else removed meanwhile cannot be viewed
            string rex = Row(c, "lstPending", "Rex Flag" + tag, "signOutRequest");
            Db.Exec($"DELETE R FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = 'Flag{tag}'");
            Event(c, "lstPending", "cmdViewRequest$" + rex);
            Assert.Contains("This request is no longer available for viewing.", c.Html);
        }

        /// <summary>Posts the visitor log's upload form with a file (SiteClient posts no files)</summary>
        static void Upload(SiteClient c, string fileName, string content)
        {
            // Reflection reaches SiteClient's non-public FormFields, which the cast expects to
            // return the current form as a name-to-value dictionary.
            var form = (Dictionary<string, string>)typeof(SiteClient).GetMethod("FormFields", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
            // Adds the upload button's name and value as a browser would post them with the file.
            form[P + "cmdUploadFile"] = "Upload";
            var body = new MultipartFormDataContent();
            foreach (var kv in form) body.Add(new StringContent(kv.Value), "\"" + kv.Key + "\"");
            // The file part gets its own quoted name and file name; the text content is sent as
            // UTF-8 bytes.
            body.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "\"" + P + "FileUpload1\"", "\"" + fileName + "\"");
            // Send is also non-public; any exception it throws reaches the test wrapped in a
            // TargetInvocationException.
            typeof(SiteClient).GetMethod("Send", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new HttpRequestMessage(HttpMethod.Post, c.Location) { Content = body } });
        }

        [Fact]
        public void VisitorLog_WalkInScheduleEditDeleteSignIn_AssignBadgeSignOut_UploadLabel()
        {
            int host = User("Hope", "Host" + tag, $"hope{tag}@example.com");
            User("Clerk", tag);
            Db.Exec("UPDATE tblSystemData SET smtpServer = 'localhost', smtpSender = 'lobbycentral@localhost' WHERE smtpServer = ''");
            var c = Login("Clerk");
            c.Get("/visitorCenter/Default.aspx");
            NoError(c);
            // Today's UTC date as month/day/year without leading zeros, the form the visit date
            // field is posted in.
            string today = Scalar("SELECT DATE_FORMAT(UTC_TIMESTAMP(), '%c/%e/%Y')");
            // Reads one column of the visit whose customer has that last name; "" when there is no
            // such visit.
            string visit(string last, string column) => Scalar($"SELECT V.{column} FROM tblVisitor V JOIN tblCustomer C ON C.customerID = V.customerID WHERE C.lastName = '{last}'");

            // a walk-in: checked in, listed today, the host is mailed
            c.PostBack("addSchedule");
            c.PostBack("cmdSubmitVisit", F("firstName", "Wally", "lastName", "Walk" + tag, "company", "Acme", "lstEmployee", host.ToString(), "visitReason", "Audit", "badgeNumber", "B1"));
            NoError(c);
            Assert.Equal("1", visit("Walk" + tag, "status"));
            Row(c, "lstVisitors", "Walk" + tag, "cmdSignout");
            Assert.NotNull(Mail($"hope{tag}@example.com", $"Visitor Check-In Notification: Wally Walk{tag}"));

            // schedule a visit for tonight, edit it, sign it in (the host is mailed with the visitor's name)
            void schedule(string last)
            {
                c.PostBack("addSchedule");
                c.PostBack(null, F("visitType", "1"));
                // Location 1, today's date and 11:59 PM make the visit a scheduled one for later
                // today.
                c.PostBack("cmdSubmitVisit", F("firstName", "Sam", "lastName", last, "lstVisitLocation", "1", "visitDate", today, "visitTime", "11:59 PM", "lstEmployee", host.ToString(), "visitReason", "Contract"));
                NoError(c);
            }
            schedule("Sched" + tag);
            Assert.Equal("0", visit("Sched" + tag, "status"));
            Event(c, "lstScheduled", "cmdEdit$" + Row(c, "lstScheduled", "Sched" + tag, "cmdEdit"));
            // Only the changed fields are posted; 11:58 PM is expected to be stored as 23:58, as
            // the next assertion checks.
            c.PostBack("cmdSubmitVisit", F("visitReason", "Contract review", "visitTime", "11:58 PM"));
            Assert.Equal("Contract review|23:58", Scalar($"SELECT CONCAT(V.visitReason, '|', TIME_FORMAT(V.scheduledDateTime, '%H:%i')) FROM tblVisitor V JOIN tblCustomer C ON C.customerID = V.customerID WHERE C.lastName = 'Sched{tag}'"));
            Event(c, "lstScheduled", "cmdSignIn$" + Row(c, "lstScheduled", "Sched" + tag, "cmdSignIn"));
            Assert.Equal("1", visit("Sched" + tag, "status"));
            Assert.NotNull(Mail($"hope{tag}@example.com", $"Visitor Check-In Notification: Sched{tag}"));

            // a scheduled visit deleted from its edit form
            schedule("Gone" + tag);
            Event(c, "lstScheduled", "cmdEdit$" + Row(c, "lstScheduled", "Gone" + tag, "cmdEdit"));
            Event(c, "LinkButton1", "");
            // Scalar yields "" when the row is gone, so an empty visitorID means the visit was
            // deleted.
            Assert.Equal("", visit("Gone" + tag, "visitorID"));

            // assign a badge, sign out
            Event(c, "lstVisitors", "cmdAssignBadge$" + Row(c, "lstVisitors", "Sched" + tag, "cmdSignout"));
            c.PostBack("cmdAssign", F("reassignBadgeNumber", "B9"));
            Assert.Equal("B9", visit("Sched" + tag, "badgeNumber"));
            Event(c, "lstVisitors", "cmdSignout$" + Row(c, "lstVisitors", "Walk" + tag, "cmdSignout"));
            Assert.Equal("2", visit("Walk" + tag, "status"));
            // Signed-out visitors are expected to leave the lstVisitors table.
            Assert.DoesNotContain("Walk" + tag, Regex.Match(c.Html, "lstVisitors.*?</table>", RegexOptions.Singleline).Value);

            // upload a label file: a .label file is stored as .xml and listed; other files are refused
            c.PostBack("cmdUploadLabel");
            Upload(c, $"Guest{tag}.txt", "<DieCutLabel />");
            Assert.Contains("Filename must end in .xml or .label", c.Html);
            // A .label upload is expected to be saved under the labels folder with an .xml
            // extension and offered in the template list.
            Upload(c, $"Guest{tag}.label", "<DieCutLabel />");
            Assert.Contains($"<option value=\"Guest{tag}.xml\">", c.Html);
            Assert.True(File.Exists(Path.Combine(site.WebRoot, "visitorCenter/labels", $"Guest{tag}.xml")));
        }

        [Fact]
        public void VisitHistory_VisitsBetweenDatesAtALocation_EmptyRangeFindsNone()
        {
            int cust = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName) VALUES ('Hank', 'Hist{tag}')");
            // A closed visit dated inside the first search range and outside the second.
            Db.Exec($"INSERT INTO tblVisitor (customerID, locationID, status, visitReason, visitDate, timeIn, timeOut) VALUES ({cust}, 1, 2, 'Tour {tag}', '2021-03-10 10:00', '2021-03-10 10:00', '2021-03-10 11:00')");
            User("Viewer", tag);
            var c = Login("Viewer");
            c.Get("/visitorCenter/Search.aspx");
            c.PostBack("cmdSearch", F("location", "1", "startDate", "3/1/2021", "endDate", "3/31/2021"));
            NoError(c);
            // The tempered pattern forbids a closing row tag between the opening tag and the tag
            // text, so the match starts at the row that holds this visitor and not at an earlier
            // row.
            string row = Regex.Match(c.Html, "<tr>(?:(?!</tr>).)*Hist" + tag + ".*?</tr>", RegexOptions.Singleline).Value;
            Assert.Contains("Tour " + tag, row);
            Assert.Contains("<td>n/a</td>", row);
            // A range a year earlier excludes the seeded visit, so the page is expected to show
            // its empty message.
            c.PostBack("cmdSearch", F("location", "1", "startDate", "3/1/2020", "endDate", "3/2/2020"));
            Assert.Contains("No visits found", c.Html);
        }

        [Fact]
        public void VisitorKiosk_GreetsSignsInNotifiesHost_AsksLocation_RequiresName()
        {
            int host = User("Kate", "Host" + tag, $"kate{tag}@example.com");
            // Deleted first, then inserted, so each setting exists exactly once with this test's
            // values.
            Db.Exec("DELETE FROM tblLUT WHERE lutTableID = 26 AND itemName IN ('greeting', 'showCamera', 'employeeList')");
            Db.Exec($"INSERT INTO tblLUT (lutTableID, itemName, itemValue, extDesc) VALUES (26, 'greeting', '', 'Welcome {tag}'), (26, 'showCamera', 'False', ''), (26, 'employeeList', 'False', '')");
            Db.Exec("UPDATE tblSystemData SET smtpServer = 'localhost', smtpSender = 'lobbycentral@localhost' WHERE smtpServer = ''");

            // without locID the kiosk asks for its location first
            var k = site.NewClient();
            k.Get("/visitorCenter/VisitorKiosk.aspx");
            // Without locID the page is expected to emit a call opening the location picker.
            Assert.Contains("openLocation()});", k.Html);
            k.PostBack("selectLocation", F("lstLocations", "1"));
            // After a location is chosen, the host list is expected to include the seeded user,
            // with the userID as the option value.
            Assert.Contains($"<option value=\"{host}\">Kate Host{tag}</option>", k.Html);

            // the location's greeting; a visitor signs in: checked in there, the host is mailed
            k = site.NewClient();
            k.Get("/visitorCenter/VisitorKiosk.aspx?locID=1");
            Assert.Equal("Welcome " + tag, k.Text("greeting"));
            k.PostBack("cmdSubmit", F("firstName", "Kim", "lastName", "Kiosk" + tag, "company", "Initech", "meetingWith", host.ToString(), "visitReason", "Interview"));
            Assert.Contains("Your sign in process is complete", k.Html);
            // The visit is expected at status 1 and location 1, with the chosen host and a
            // createdBy of -101.
            Assert.Equal($"1|1|{host}|-101", Scalar($"SELECT CONCAT_WS('|', V.status, V.locationID, V.hostEmployee, V.createdBy) FROM tblVisitor V JOIN tblCustomer C ON C.customerID = V.customerID WHERE C.lastName = 'Kiosk{tag}'"));
            Assert.NotNull(Mail($"kate{tag}@example.com", $"Visitor Check-In Notification: Kim Kiosk{tag}"));

            // an empty name is refused in the browser: the name's required validator is in the page's validation
            using (var http = new HttpClient())
            {
                // A desktop browser User-Agent is sent from a plain HttpClient so the page is
                // fetched as a browser would receive it, client validation script included.
                http.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");
                string html = http.GetStringAsync(site.Url + "/visitorCenter/VisitorKiosk.aspx?locID=1").Result;
                Assert.Contains("RequiredFieldValidator1.controltovalidate = \"firstName\";", html);
                // The validator must be the first entry of Page_Validators for the browser to
                // check the name before posting.
                Assert.Matches("Page_Validators = +new Array\\(document.getElementById \\('RequiredFieldValidator1'\\)", html);
            }
        }

        [Fact]
        public void LCDataService_PendingRequestsOfTheLocationToday()
        {
            // A second location holds a request that must not appear for location 1.
            int other = Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('Other {tag}', 1, 'UTC')");
            int service = Db.Exec($"INSERT INTO tblService (serviceName, status) VALUES ('Pickup {tag}', 1)");
            // Two otherwise identical pending requests made now, differing only in location, so
            // the handler must filter by locID.
            foreach (var (last, loc) in new[] { ("Here" + tag, 1), ("There" + tag, other) })
            {
                int cust = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName) VALUES ('Pat', '{last}')");
                int req = Db.Exec($"INSERT INTO tblRequest (customerID, locationID, status, timeIn, note) VALUES ({cust}, {loc}, 0, UTC_TIMESTAMP(), 'note {tag}')");
                Db.Exec($"INSERT INTO tblRequest_Queue (requestID, locationID, status, dateIn) VALUES ({req}, {loc}, 0, UTC_TIMESTAMP())");
                Db.Exec($"INSERT INTO tblRequest_Service (requestID, serviceID) VALUES ({req}, {service})");
            }
            var c = site.NewClient();
            // Fetched without logging in.
            string json = c.Get("/handlers/LCDataService.ashx?action=pendingRequests&locID=1");
            // The reply is expected to be an array whose first element reports no error, followed
            // by the array of pending requests.
            Assert.StartsWith("[{\"ErrorValue\":0,\"Error\":\"\"},[", json);
            // The fields are expected in this order, with the check-in time present but not
            // checked further.
            Assert.Matches($"\"Name\":\"Pat Here{tag}\",\"CheckIntime\":\"[^\"]+\",\"ServiceDesc\":\"Pickup {tag}\",\"Notes\":\"note {tag}\"", json);
            Assert.DoesNotContain("There" + tag, json);
        }
    }
}
