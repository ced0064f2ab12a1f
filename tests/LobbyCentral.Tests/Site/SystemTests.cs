/*
 * Tests of the admin pages, each run inside WithSystemData. That helper copies the tblSystemData
 * row into a table of its own, optionally changes it, and inserts and logs in an administrator
 * named "sy" plus n. The row is put back in a finally block even when an assertion fails. xUnit
 * builds a new instance for each test, so n gives each test its own user names, mail addresses and
 * table names in the shared database and mail folder. Mail polls the shared host's pickup folder
 * and decodes base64 bodies, so tests can search mails for plain text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace LobbyCentral.Tests.Site
{
    /// <summary>
    /// System options, e-mail subjects, integrations, system logs, scheduled report mails and restricted
    /// individuals, through the real site as an administrator of each test's own. The system settings row is put back
    /// as it was after each test.
    /// </summary>
    [Collection("Site")]
    public class SystemTests
    {
        /// <summary>
        /// The name prefix of controls inside MainContent, used where a field or event target must
        /// be given by its full name.
        /// </summary>
        const string P = "ctl00$MainContent$";
        readonly SiteHost site;
        /// <summary>
        /// Six hex characters, new for each test instance.
        /// </summary>
        readonly string n = Guid.NewGuid().ToString("N").Substring(0, 6);

        public SystemTests(LicensedSite site) { this.site = site; }

        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>Runs a job on a copy of the system settings row, then puts the row back</summary>
        void WithSystemData(string set, Action<SiteClient> job)
        {
            // Dropped first so that CREATE TABLE ... AS SELECT cannot fail on an existing table.
            Db.Exec("DROP TABLE IF EXISTS tmpSystemData" + n);
            Db.Exec("CREATE TABLE tmpSystemData" + n + " AS SELECT * FROM tblSystemData");
            try
            {
                // set is a raw SQL SET clause. It is applied after the copy is taken, so the
                // restore below undoes it.
                if (set != null) Db.Exec("UPDATE tblSystemData SET " + set);
                Db.Exec("INSERT INTO tblUser (userName, password, firstName, lastName, email, locationID, userLevel, status, pwdChangeDate) " +
                        $"VALUES ('sy{n}', SHA2('sy', 256), 'Sam', '{n}', 'sam{n}@bank.example', 1, 2, 1, NOW())");
                using (var c = Login())
                {
                    job(c);
                }
            }
            finally
            {
                // The restore deletes every row and reinserts the copy, then drops the temporary
                // table.
                Db.Exec("DELETE FROM tblSystemData");
                Db.Exec("INSERT INTO tblSystemData SELECT * FROM tmpSystemData" + n);
                Db.Exec("DROP TABLE tmpSystemData" + n);
            }
        }

        /// <summary>
        /// Each call gives a new client with its own cookies, logged in as this test's
        /// administrator at location 1.
        /// </summary>
        SiteClient Login()
        {
            var c = site.NewClient();
            c.Get("/Login.aspx");
            c.PostBack("cmdSubmit", F("login_username", "sy" + n, "login_password", "sy", "lstLocations", "1"));
            return c;
        }

        static DataRow SystemData() => Db.Query("SELECT * FROM tblSystemData").Rows[0];

        // the mail holding the text that also holds the given end, so a pickup file still being written is waited for
        static string Mail(SiteHost host, string text, string holding = "")
        {
            // Tries 50 times with 200 ms between tries, about 10 seconds in all. Returns the first
            // decoded mail holding both texts, or null. The default holding of "" matches any
            // mail.
            for (int i = 0; i < 50; i++)
            {
                string mail = host.Mails().Select(Decode).FirstOrDefault(m => m.Contains(text) && m.Contains(holding));
                if (mail != null) return mail;
                Thread.Sleep(200);
            }
            return null;
        }

        /// <summary>The .eml text with a base64 body decoded</summary>
        internal static string Decode(string eml)
        {
            // The headers end at the first blank line. Only when they declare base64 is the body
            // decoded as UTF-8. Otherwise, or when the body is not valid base64 (for example a
            // multipart body), the raw text is returned.
            int body = eml.IndexOf("\r\n\r\n");
            if (body < 0 || !eml.Substring(0, body).Contains("Content-Transfer-Encoding: base64")) return eml;
            try { return eml.Substring(0, body) + "\r\n\r\n" + Encoding.UTF8.GetString(Convert.FromBase64String(eml.Substring(body + 4).Trim())); }
            catch (FormatException) { return eml; }
        }

        [Fact]
        public void SystemOptions_SavedAndUsed_BadDatabaseRefused_TestMailAndSms_ClearChat()
        {
            // The SMTP server and sender are emptied, so the first save must fail for want of a
            // sender.
            WithSystemData("smtpServer = '', smtpSender = ''", c =>
            {
                c.Get("/admin/SystemOptions.aspx");
                c.PostBack("cmdSubmit", F("smtpServer", "localhost", "defaultSender", "", P + "operationMode", "3"));
                Assert.Contains("You must specify the Default SMTP Sender", c.Html);
                // The refused save leaves the SMTP server empty in the database.
                Assert.Equal("", SystemData()["smtpServer"]);

                c.PostBack("cmdSubmit", F("personDescriptor", "Member" + n, "company", "Acme " + n, P + "operationMode", "3", "passwordExpireDays", "45",
                    "smtpServer", "localhost", "defaultSender", "lobby@acme.example", "twilioPhone", "5550001111", "twilioAccount", "AC" + n,
                    "colorAlertMin1", "10", "colorAlert1", "#FF0000", "imageCap", "/tmp/lc-imagecap-" + n));
                Assert.Contains("Settings have been saved", c.Html);
                DataRow row = SystemData();
                Assert.Equal("Member" + n, row["personDescriptor"]);
                Assert.Equal("Acme " + n, row["companyName"]);
                Assert.Equal(45, Convert.ToInt32(row["passwordExpireDays"]));
                // The alert colours are saved as a JSON list. The single row given gets Id 1 with
                // its colour and its 10 minutes.
                Assert.Contains("{\"Id\":1,\"ColorCode\":\"#FF0000\",\"Minutes\":10}", (string)row["listAlertColors"]);
                // The change is audited in tblSystemTransaction under this test's user name.
                Assert.NotNull(Db.Scalar($"SELECT transactionID FROM tblSystemTransaction WHERE activity = 'System options modified by Username sy{n}'"));
                c.Get("/admin/SystemOptions.aspx");
                Assert.Contains($"Make Member{n} Number a required field", c.Html);

                // A database name that cannot be connected to is refused, shown back to the user,
                // and kept out of web.config.
                c.PostBack("cmdSubmit", F("database", "lc_nosuch" + n, P + "operationMode", "3"));
                Assert.Contains("Could not connect to the database server using the supplied credentials", c.Html);
                Assert.Contains("lc_nosuch" + n, c.Html);
                Assert.DoesNotContain("lc_nosuch", File.ReadAllText(Path.Combine(site.WebRoot, "web.config")));

                c.PostBack("testEmail", F("testEmailAddr", $"ops{n}@acme.example"));
                Assert.Contains("A test email has been sent", c.Html);
                Assert.Contains("Subject: LobbyCentral Test Email", Mail(site, $"To: ops{n}@acme.example"));

                // The number typed with punctuation is sent in the form +1555123 followed by the
                // four characters.
                c.PostBack("testSMS", F("testMobileNumber", "(555) 123-" + n.Substring(0, 4)));
                Assert.Contains("Check your mobile phone", c.Html);
                // This handler is written into the shared web root and lists each message in the
                // site's Twilio.TwilioRestClient.Sent as From|To|Body. The loop polls it for up to
                // 20 tries, 200 ms apart.
                File.WriteAllText(Path.Combine(site.WebRoot, "SentSms.ashx"), "<%@ WebHandler Language=\"C#\" Class=\"SentSms\" %>\n" +
                    "public class SentSms : System.Web.IHttpHandler { public bool IsReusable { get { return true; } }\n" +
                    "  public void ProcessRequest(System.Web.HttpContext c) { foreach (var m in Twilio.TwilioRestClient.Sent) c.Response.Write(m.From + \"|\" + m.To + \"|\" + m.Body + \"\\n\"); } }\n");
                for (int i = 0; i < 20 && !c.Get("/SentSms.ashx").Contains("+1555123" + n.Substring(0, 4)); i++) Thread.Sleep(200);
                // From is the Twilio phone number saved earlier in this test.
                Assert.Contains("5550001111|+1555123" + n.Substring(0, 4) + "|Test message sent at", c.Html);

                c.Get("/admin/SystemOptions.aspx");
                // Inserts two empty chat sessions, so the reset has something to delete.
                Db.Exec("INSERT INTO Session () VALUES (), ()");
                c.PostBack("resetChat");
                Assert.Contains("All chat sessions have been deleted", c.Html);
                Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM Session")));
            });
        }

        [Fact]
        public void EmailSubjects_SetThenClearOne()
        {
            WithSystemData(null, c =>
            {
                try
                {
                    c.Get("/admin/EmailMaint.aspx");
                    c.PostBack("cmdSave", F("checkInSubject", "Checked in " + n, "visitorSubject", "Visitor " + n));
                    Assert.Contains("Changes have been saved", c.Html);
                    c.Get("/admin/EmailMaint.aspx");
                    Assert.Contains($"value=\"Checked in {n}\"", c.Html);
                    Assert.Contains($"value=\"Visitor {n}\"", c.Html);

                    // Clearing one subject deletes its tblLUT row (table 23), while the other
                    // subject stays.
                    c.PostBack("cmdSave", F("checkInSubject", ""));
                    Assert.Null(Db.Scalar("SELECT lutID FROM tblLUT WHERE lutTableID = 23 AND itemName = 'checkin'"));
                    Assert.Equal("Visitor " + n, Db.Scalar("SELECT extDesc FROM tblLUT WHERE lutTableID = 23 AND itemName = 'visitor'"));
                }
                finally
                {
                    // WithSystemData restores only tblSystemData, so both subject rows are removed
                    // here.
                    Db.Exec("DELETE FROM tblLUT WHERE lutTableID = 23 AND itemName IN ('checkin', 'visitor')");
                }
            });
        }

        [Fact]
        public void Integrations_AutodiscoverFillsUrl_WrongCredentialsRefused_SavedWithConfirmation()
        {
            WithSystemData("exchangeServerURL = '', impersonateUser = '', impersonatePassword = ''", c =>
            {
                string user = $"svc{n}@bank.example";
                c.Get("/admin/Integrations.aspx");
                // Button1 opens the autodiscover dialog.
                c.PostBack("Button1");
                Assert.Contains("showModal('#autodiscover')", c.Html);
                c.PostBack("submitAutoDiscover", F("autodiscovermeail", user, "autodiscoverPassword", "pw"));
                // Autodiscover fills in an EWS URL built from the domain of the address given.
                Assert.Contains("value=\"https://bank.example/EWS/Exchange.asmx\"", c.Html);

                // With an empty password the connection fails, and impersonateUser stays empty.
                c.PostBack("saveOutlook", F("exchangeUser", user, "exchangePassword", ""));
                Assert.Contains("Could not make a connection with your Exchange server", c.Html);
                Assert.Equal("", SystemData()["impersonateUser"]);

                c.PostBack("saveOutlook", F("exchangeUser", user, "exchangePassword", "secret"));
                Assert.Contains($"A confirmation email was sent to \\u003cstrong\\u003esam{n}@bank.example", c.Html);
                DataRow row = SystemData();
                Assert.Equal("https://bank.example/EWS/Exchange.asmx", row["exchangeServerURL"]);
                Assert.NotEqual("", row["impersonatePassword"]);
                // The user name is stored in a form other than the address typed in.
                Assert.NotEqual(user, row["impersonateUser"]);
                // The confirmation is written as a file under App_Data/exchange/<user>/sent, and
                // exactly one is expected there.
                string sent = Directory.GetFiles(Path.Combine(site.WebRoot, "App_Data/exchange", user, "sent")).Select(File.ReadAllText).Single();
                Assert.Contains($"To: sam{n}@bank.example", sent);
                Assert.Contains("Subject: LobbyCentral<->Exchange Integration Confirmation", sent);

                c.Get("/admin/Integrations.aspx");
                Assert.Contains($"value=\"{user}\"", c.Html);
            });
        }

        [Fact]
        public void SystemLogs_ListViewAndMail_NoSmtpRefused()
        {
            WithSystemData("smtpServer = '', smtpSender = 'lobby@acme.example'", c =>
            {
                c.Get("/admin/SystemLogs.aspx");
                // Takes the grid row index from the postback link of lobbycentral.log, where &#39;
                // is the encoded quote inside the link's script.
                string row = Regex.Match(c.Html, "viewLog\\$(\\d+)&#39;\\)\">lobbycentral.log<").Groups[1].Value;
                Assert.NotEqual("", row);

                // With no button, the grid command is raised through __EVENTTARGET and
                // __EVENTARGUMENT, the two fields that __doPostBack fills in.
                c.PostBack(null, F("__EVENTTARGET", P + "lstLogs", "__EVENTARGUMENT", "viewLog$" + row));
                Assert.EndsWith("lobbycentral.log", c.Text("Label1"));
                Assert.Contains("PrimaryLog", c.Text("logViewer"));

                c.PostBack(null, F("__EVENTTARGET", P + "lstLogs", "__EVENTARGUMENT", "mailLog$" + row));
                Assert.Contains("showModal('#mail-log')", c.Html);
                c.PostBack("sendLog", F("email", $"ops{n}@acme.example", "senderName", "Sam"));
                Assert.Contains("Email server has not been configured", c.Html);

                // After the SMTP server is set directly in the row, a new client logs in and the
                // steps are repeated from the log list.
                Db.Exec("UPDATE tblSystemData SET smtpServer = 'localhost'");
                c = Login();
                c.Get("/admin/SystemLogs.aspx");
                c.PostBack(null, F("__EVENTTARGET", P + "lstLogs", "__EVENTARGUMENT", "mailLog$" + row));
                c.PostBack("sendLog", F("email", $"ops{n}@acme.example", "senderName", "Sam"));
                Assert.Contains("Log file was sent", c.Html);
                // Waiting for the attachment's filename makes sure the pickup file has been
                // written past its attachment before the mail is read.
                string mail = Mail(site, $"To: ops{n}@acme.example", "filename=lobbycentral.log");
                Assert.Contains("Subject: LobbyCentral log file", mail);
                Assert.Contains("filename=lobbycentral.log", mail);
            });
        }

        [Fact]
        public void ScheduledTasks_DailyReportMailedToValidRecipients()
        {
            // Creates a location and a queue, plus two requests timed yesterday. One has status 2,
            // with a ticket seen 10 minutes and closed 30 minutes after it came in. The other has
            // status 3. Db.Exec returns each new ID.
            int loc = Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('Branch {n}', 1, 'UTC')");
            int queue = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, locationID) VALUES ('Teller {n}', 0, {loc})");
            // Midnight at the start of yesterday on the local clock, the day the daily report
            // covers.
            DateTime y = DateTime.Now.Date.AddDays(-1);
            var ph = new GalsaRel.DatabaseManager.ParamHash();
            ph.Add("@in", y.AddHours(9), DbType.DateTime);
            ph.Add("@seen", y.AddHours(9).AddMinutes(10), DbType.DateTime);
            ph.Add("@out", y.AddHours(9).AddMinutes(30), DbType.DateTime);
            int done = Db.Exec($"INSERT INTO tblRequest (queueID, locationID, status, timeIn) VALUES ({queue}, {loc}, 2, @in)", ph);
            Db.Exec($"INSERT INTO tblRequestTicket (requestID, queueID, timeSeen, timeOut, ticketAction) VALUES ({done}, {queue}, @seen, @out, 1)", ph);
            Db.Exec($"INSERT INTO tblRequest (queueID, locationID, status, timeIn) VALUES ({queue}, {loc}, 3, @in)", ph);
            WithSystemData("smtpServer = 'localhost', smtpSender = 'lobby@acme.example'", c =>
            {
                try
                {
                    c.Get("/admin/TaskManager.aspx");
                    // Recipients are given one per line. The invalid line is dropped, so the saved
                    // JSON holds only the two valid addresses.
                    c.PostBack("saveChanges", F(P + "dailyReport", "on", P + "dailyReportEmail", $"boss{n}@bank.example\r\nnot-an-address\r\nteller{n}@bank.example",
                        P + "monthlyReport", "on", P + "monthlyReportEmail", $"cfo{n}@bank.example"));
                    Assert.Contains("Changes have been saved", c.Html);
                    Assert.Contains($"\"IsActive\":true,\"Email\":[\"boss{n}@bank.example\",\"teller{n}@bank.example\"]", (string)Db.Scalar("SELECT extDesc FROM tblLUT WHERE lutTableID = 27"));
                    c.Get("/admin/TaskManager.aspx");
                    Assert.Contains($"cfo{n}@bank.example</textarea>", c.Html);

                    // Calling the task handler runs the scheduled tasks. The mail is awaited until
                    // it is addressed to both recipients and holds the queue's table row.
                    c.Get("/tasks/TaskProcessor.ashx");
                    string mail = Mail(site, $"To: boss{n}@bank.example, teller{n}@bank.example", $"<td>Teller {n}</td>");
                    Assert.NotNull(mail);
                    // The report formats the day as M/d/yyyy in the invariant culture, so subject
                    // and heading are built the same way here.
                    string day = y.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
                    Assert.Contains("Subject: Service Activity " + day, mail);
                    Assert.Contains("<h2>LobbyCentral Daily Report " + day + "</h2>", mail);
                    Assert.Contains($"<td>Branch {n}</td><td class=\"alignRight\">2</td><td class=\"alignRight\">1</td><td class=\"alignRight\">1</td><td class=\"alignRight\">5</td>", mail);
                    Assert.Contains($"<td>Teller {n}</td><td class=\"alignRight\">2</td>", mail);
                }
                finally
                {
                    // Removes the task settings in tblLUT tables 27 and 28, and deactivates the
                    // location instead of deleting it.
                    Db.Exec("DELETE FROM tblLUT WHERE lutTableID IN (27, 28)");
                    Db.Exec($"UPDATE tblLocation SET status = 0 WHERE locationID = {loc}");
                }
            });
        }

        [Fact]
        public void RestrictedIndividuals_CreateWithPhoto_Edit_RemovePhoto_Delete()
        {
            WithSystemData(null, c =>
            {
                // An id with no record shows the load error.
                c.Get("/admin/RestrictedIndividual.aspx?id=999999");
                Assert.Contains("Could not load selected record", c.Html);

                c.Get("/admin/RestrictedIndividuals.aspx");
                c.PostBack("cmdCreate");
                Assert.EndsWith("/admin/RestrictedIndividual.aspx", c.Location.AbsolutePath);
                var upload = new MultipartFormDataContent();
                upload.Add(new ByteArrayContent(File.ReadAllBytes(Path.Combine(site.WebRoot, "images/visitor.gif"))), "file", "photo.gif");
                // Post does not replace Html, so the updateImage postback that follows still
                // submits the record form. The uploader answers "1", and the page then shows the
                // image from the session.
                Assert.Equal("1", c.Post("/admin/ws/FileUploader.ashx", upload));
                c.PostBack("updateImage");
                Assert.Contains("ImageRender.ashx?src=session", c.Html);
                c.PostBack("saveChange", F("firstName", "Ray" + n, "lastName", "Stone", P + "instructions", "Call security", P + "comments", "Banned"));
                Assert.Contains("Record changes saved", c.Html);
                DataRow rec = Db.Query($"SELECT * FROM tblRestrictedAccess WHERE firstName = 'Ray{n}'").Rows[0];
                // The stored path may use backslashes. They are turned into '/' before File.Exists
                // checks it.
                string photo = ((string)rec["imageFilename"]).Replace('\\', '/');
                Assert.True(File.Exists(photo), photo);

                c.Get("/admin/RestrictedIndividuals.aspx");
                // Finds the edit link's row index that follows this record's name cell in the
                // grid.
                string row = Regex.Match(c.Html, $"Ray{n} Stone</td>.*?editRecord\\$(\\d+)", RegexOptions.Singleline).Groups[1].Value;
                c.PostBack(null, F("__EVENTTARGET", P + "lstRecords", "__EVENTARGUMENT", "editRecord$" + row));
                Assert.Equal("?id=" + rec["uid"], c.Location.Query);
                Assert.Contains("ImageRender.ashx?src=session", c.Html);
                Assert.Contains("Remove photo", c.Html);
                c.PostBack("saveChange", F(P + "instructions", "Call security", P + "comments", "Banned twice"));
                Assert.Equal("Banned twice", Db.Scalar($"SELECT comments FROM tblRestrictedAccess WHERE uid = {rec["uid"]}"));
                // Saving without a new upload keeps the stored file name.
                Assert.Equal((string)rec["imageFilename"], Db.Scalar($"SELECT imageFilename FROM tblRestrictedAccess WHERE uid = {rec["uid"]}"));

                c.Get("/admin/RestrictedIndividual.aspx?id=" + rec["uid"]);
                // The remove link is raised through __EVENTTARGET. The page falls back to the
                // default image, and the next save clears the file name.
                c.PostBack(null, F("__EVENTTARGET", P + "lnkRemove"));
                Assert.Contains("images/visitor.gif", c.Html);
                c.PostBack("saveChange", F(P + "instructions", "Call security", P + "comments", "Banned twice"));
                Assert.Equal("", Db.Scalar($"SELECT imageFilename FROM tblRestrictedAccess WHERE uid = {rec["uid"]}"));

                c.Get("/admin/RestrictedIndividual.aspx?id=" + rec["uid"]);
                // Deleting removes the row from tblRestrictedAccess.
                c.PostBack("deleteRecord");
                Assert.Contains("The record has been removed", c.Html);
                Assert.Null(Db.Scalar($"SELECT uid FROM tblRestrictedAccess WHERE uid = {rec["uid"]}"));
            });
        }
    }
}
