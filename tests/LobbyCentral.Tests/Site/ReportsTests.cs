/*
 * Exercises the site's report features end to end: the Excel report builder, the report manager's
 * upload, run, download and delete, the ReportBot.ashx handler that renders and mails automatic
 * reports, and the customer import. Create seeds a location, queue, service and user of level 2
 * with three permissions for each test, and sets SMTP to localhost when none is set. Mails the
 * site sends are read from site.Mails, which Attachments polls and decodes. Upload and an import
 * handler written into the web root at run time reach what SiteClient's public calls and the pages
 * do not: a multipart post built from SiteClient's own form fields, and an .ashx that runs the
 * importer's thread within the request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// The Excel report generator, the report manager (upload, list, view, download, delete), the automatic
    /// reports of ReportBot.ashx and the customer import, through the real site; each test with a user, location and
    /// queue of its own (an administrator with the report permissions).
    /// </summary>
    [Collection("Site")]
    public class ReportsTests
    {
        const string P = "ctl00$MainContent$";
        readonly SiteHost site;

        public ReportsTests(LicensedSite site) { this.site = site; }

        /// <summary>
        /// Per-test ids: N is the random suffix used in every name, and the rest are the rows
        /// Create inserts.
        /// </summary>
        class Scenario { public string N; public int Loc, Queue, Service, User; }

        static Scenario Create()
        {
            var s = new Scenario { N = Guid.NewGuid().ToString("N").Substring(0, 6) };
            // Fills in SMTP only when the server is blank, leaving a configured one alone.
            Db.Exec("UPDATE tblSystemData SET smtpServer = 'localhost', smtpSender = 'lobbycentral@localhost' WHERE smtpServer = ''");
            s.Loc = Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('Reports {s.N}', 1, 'UTC')");
            s.Queue = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, locationID) VALUES ('Queue {s.N}', 0, {s.Loc})");
            s.Service = Db.Exec($"INSERT INTO tblService (serviceName) VALUES ('Service {s.N}')");
            // User name rp plus the suffix with password rp, stored through SHA2(..., 256); Login
            // signs in with these.
            s.User = Db.Exec("INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate) " +
                             $"VALUES ('rp{s.N}', SHA2('rp', 256), 'Rita', '{s.N}', {s.Loc}, 2, 1, NOW())");
            Db.Exec($"INSERT INTO tblUserPermission (userID, permissionID) VALUES ({s.User}, 2), ({s.User}, 3), ({s.User}, 4)");
            return s;
        }

        SiteClient Login(Scenario s)
        {
            var c = site.NewClient();
            c.Get("/Login.aspx");
            c.PostBack("cmdSubmit", F("login_username", "rp" + s.N, "login_password", "rp"));
            return c;
        }

        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>
        /// Finds a select whose id ends with _select and returns the decoded value of the option
        /// whose text is exactly text; empty when there is no such option.
        /// </summary>
        static string Option(string html, string select, string text)
        {
            string list = Regex.Match(html, "<select[^>]*id=\"[^\"]*_" + select + "\".*?</select>", RegexOptions.Singleline).Value;
            return System.Net.WebUtility.HtmlDecode(Regex.Match(list, "value=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</option>").Groups[1].Value);
        }

        /// <summary>The mails to an address (waiting for count of them) and the first attachment of each</summary>
        string[] Attachments(string to, int count)
        {
            // Polls up to 60 times, 250 ms apart (about 15 s), for mails to the address whose text
            // ends in --, a closed multipart body, and stops once count are there; then exactly
            // count must be found.
            string[] mails = new string[0];
            for (int i = 0; i < 60 && mails.Length < count; i++, Thread.Sleep(250))
                mails = site.Mails().Where(m => m.Contains("To: " + to) && m.TrimEnd().EndsWith("--")).ToArray();
            Assert.Equal(count, mails.Length);
            // Each mail's attachment is the Base64 block after the blank line following its first
            // content-disposition: attachment header, whitespace stripped, decoded as UTF-8.
            return mails.Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(
                Regex.Match(m, "content-disposition: attachment[^\n]*\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase).Groups[1].Value, "\\s", "")))).ToArray();
        }

        static string Mrt(string name) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\n<StiSerializer version=\"1.02\" type=\"Net\" application=\"StiReport\">\n" +
            "  <Dictionary Ref=\"1\" type=\"Dictionary\" isKey=\"true\">\n" +
            "    <Databases isList=\"true\" count=\"1\"><LobbyCentral Ref=\"2\" type=\"Stimulsoft.Report.Dictionary.StiSqlDatabase\" isKey=\"true\"><Name>LobbyCentral</Name></LobbyCentral></Databases>\n" +
            "    <DataSources isList=\"true\" count=\"1\"><Requests Ref=\"3\" type=\"Stimulsoft.Report.Dictionary.StiSqlSource\" isKey=\"true\"><Name>Requests</Name>\n" +
            "      <Parameters isList=\"true\" count=\"3\"><value>_x0040_startDate,,4,0</value><value>_x0040_endDate,,4,0</value><value>_x0040_locationID,,8,0</value></Parameters>\n" +
            "      <SqlCommand>SELECT requestID FROM tblRequest WHERE locationID = @locationID</SqlCommand></Requests></DataSources>\n" +
            "  </Dictionary>\n  <Pages isList=\"true\" count=\"1\"><Form1 Ref=\"4\" type=\"Stimulsoft.Report.Dialogs.StiForm\" isKey=\"true\"><Name>Form1</Name></Form1></Pages>\n" +
            $"  <ReportDescription>Requests by location</ReportDescription>\n  <ReportName>{name}</ReportName>\n</StiSerializer>\n";

        /// <summary>Posts UploadReport.aspx's form with a file (SiteClient posts no files)</summary>
        static void Upload(SiteClient c, string fileName, string content, string kind)
        {
            // Takes the page's current fields from SiteClient's non-public FormFields, so
            // everything the form holds is posted with the chosen kind and the Upload button.
            var form = (Dictionary<string, string>)typeof(SiteClient).GetMethod("FormFields", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
            form[P + "directory"] = kind;
            form[P + "cmdUpload"] = "Upload";
            var body = new MultipartFormDataContent();
            foreach (var kv in form) body.Add(new StringContent(kv.Value), "\"" + kv.Key + "\"");
            body.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "\"" + P + "FileUpload1\"", "\"" + fileName + "\"");
            // Posts to the current page address; the reply becomes the client's page, which the
            // test then checks for the result text.
            typeof(SiteClient).GetMethod("Send", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new HttpRequestMessage(HttpMethod.Post, c.Location) { Content = body } });
        }

        [Fact]
        public void ExcelReport_BuildSaveReloadRun_MailsTheCsv_Delete_NoFieldRefused()
        {
            var s = Create();
            // Seeds a customer with one account and a custom field value, one served request with
            // a ticket by the user, and one waiting request; the expected CSV has one data row.
            int cust = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName) VALUES ('Ann', 'Last{s.N}')");
            int acct = Db.Exec($"INSERT INTO tblAccount (accountNumber) VALUES ('ACC-{s.N}')");
            Db.Exec($"INSERT INTO tblCustomerAccount (customerID, accountID) VALUES ({cust}, {acct})");
            int field = Db.Exec($"INSERT INTO tblCustomField (fieldName, screenID) VALUES ('Branch {s.N}', 6)");
            Db.Exec($"INSERT INTO tblCustomField_Value (fieldID, relationID, fieldValue) VALUES ({field}, {cust}, 'BC-{s.N}')");
            int req = Db.Exec($"INSERT INTO tblRequest (customerID, queueID, locationID, createdBy, status, timeIn) VALUES ({cust}, {s.Queue}, {s.Loc}, {s.User}, 2, NOW())");
            Db.Exec($"INSERT INTO tblRequestTicket (requestID, queueID, userID, timeSeen, timeOut, ticketAction) VALUES ({req}, {s.Queue}, {s.User}, NOW(), NOW(), 1)");
            Db.Exec($"INSERT INTO tblRequest (customerID, queueID, locationID, status, timeIn) VALUES ({cust}, {s.Queue}, {s.Loc}, 0, NOW())");
            // Dates in MM/dd/yyyy with the invariant culture, so the form text does not depend on
            // the machine's culture.
            string mail = $"rep{s.N}@example.com", today = DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            var form = F("startDate", today, "endDate", today, "email", mail, "lstQueue", s.Queue.ToString());

            using (var c = Login(s))
            {
                c.Get("/reports/ExcelReportGenerator.aspx");
                // Selects the scenario's location through the location list's postback before
                // running.
                c.PostBack(null, F("__EVENTTARGET", P + "location", "location", s.Loc.ToString()));
                // With no field added the run is refused.
                c.PostBack("runReport", form);
                Assert.Equal("Add at least one field to the report.", c.Text("lblNoFields"));

                // Field values are looked up by their option text, since the test cannot know the
                // page's option values.
                c.PostBack("addField", F("field", Option(c.Html, "field", "Account Number")));
                c.PostBack("addField", F("field", Option(c.Html, "field", "Customer Last Name")));
                c.PostBack("addCustomField", F("lstCustomFields", Option(c.Html, "lstCustomFields", "Branch " + s.N)));
                form["reportName"] = "Accounts " + s.N;
                // With a name the run is queued and the report saved as a row in table 15.
                c.PostBack("runReport", form);
                Assert.Contains("Report Queued", c.Html);
                string lut = Db.Scalar($"SELECT lutID FROM tblLUT WHERE lutTableID = 15 AND itemName = 'Accounts {s.N}'").ToString();

                c.Get("/reports/ExcelReportGenerator.aspx");
                // Loading the saved report restores its fields and email, so a run with only dates
                // mails the saved address again.
                c.PostBack(null, F("__EVENTTARGET", P + "reportList", "reportList", lut));
                Assert.Contains(">Customer Last Name</td>", c.Html);
                Assert.Matches("id=\"[^\"]*_email\"[^>]*value=\"" + mail + "\"|value=\"" + mail + "\"[^>]*id=\"[^\"]*_email\"", c.Html);
                c.PostBack("runReport", F("startDate", today, "endDate", today));
                Assert.Contains("Report Queued", c.Html);
                // Column names are the field captions with spaces turned into underscores, and
                // every value is quoted; both runs mail this same file.
                string csv = $"\"Account_Number\",\"Customer_Last_Name\",\"Branch_{s.N}\"\n\"ACC-{s.N}\",\"Last{s.N}\",\"BC-{s.N}\"\n";
                Assert.Equal(new[] { csv, csv }, Attachments(mail, 2));

                // deleteReport removes the loaded report's row and its entry in the list.
                c.PostBack("deleteReport");
                Assert.Null(Db.Scalar($"SELECT lutID FROM tblLUT WHERE lutID = {lut}"));
                Assert.DoesNotContain("Accounts " + s.N, c.Html);
            }
        }

        [Fact]
        public void ReportManager_UploadByKind_ListViewDownloadDelete_RefusesOtherFiles()
        {
            var s = Create();
            string name = "Report " + s.N, mrt = Mrt(name), path = Path.Combine(site.WebRoot, "reports/reportManager/files/custom", $"R{s.N}.mrt");
            using (var c = Login(s))
            {
                c.Get("/reports/reportManager/Default.aspx");
                c.PostBack("cmdUpload");
                Assert.EndsWith("/reports/reportManager/UploadReport.aspx", c.Location.AbsolutePath);
                // The .txt name is refused even with valid content; the .mrt is stored under
                // files/custom unchanged.
                Upload(c, $"R{s.N}.txt", mrt, "custom");
                Assert.Contains("Invalid Report File", c.Html);
                Upload(c, $"R{s.N}.mrt", mrt, "custom");
                Assert.Contains("Report Uploaded", c.Html);
                Assert.Equal(mrt, File.ReadAllText(path));

                // Reloads the list and returns the report's index among the data rows, header
                // skipped, after tags and whitespace become spaces and its cells read name,
                // description, Custom, Delete and Download; the index goes into the cmdRun$,
                // cmdDownload$ and cmdDelete$ arguments.
                Func<string> row = () =>
                {
                    c.Get("/reports/reportManager/Default.aspx");
                    var rows = Regex.Matches(c.Html, "<tr.*?</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1).Select(m => Regex.Replace(m.Value, "<[^>]*>|\\s+", " ")).ToList();
                    int i = rows.FindIndex(r => r.Contains(name));
                    Assert.True(i >= 0);
                    Assert.Matches(name + "\\s+Requests by location\\s+Custom\\s+Delete\\s+Download", rows[i]);
                    return i.ToString();
                };
                c.PostBack(null, F("__EVENTTARGET", P + "lstReports", "__EVENTARGUMENT", "cmdRun$" + row()));
                Assert.EndsWith("/reports/reportManager/ViewReport.aspx", c.Location.AbsolutePath);
                Assert.Equal(name, c.Text("reportTitle"));
                Assert.Contains("Parameter @locationID =", c.Html);
                // A copy outside the files folder, asked for by full path, is refused as no longer
                // available; it is deleted right after the request.
                string outside = Path.Combine(site.WebRoot, "reports/reportManager", $"R{s.N}.mrt");
                File.WriteAllText(outside, mrt);
                c.Get("/reports/reportManager/ViewReport.aspx?id=" + Uri.EscapeDataString(outside));
                File.Delete(outside);
                Assert.Contains("This report is no longer available", c.Html);

                // Download returns the file's text unchanged.
                c.PostBack(null, F("__EVENTTARGET", P + "lstReports", "__EVENTARGUMENT", "cmdDownload$" + row()));
                Assert.EndsWith("/handlers/Download.ashx", c.Location.AbsolutePath);
                Assert.Equal(mrt, c.Html);

                c.PostBack(null, F("__EVENTTARGET", P + "lstReports", "__EVENTARGUMENT", "cmdDelete$" + row()));
                Assert.Contains("Report has been removed from the system.", c.Html);
                Assert.False(File.Exists(path));
            }
        }

        [Fact]
        public void ReportBot_RendersEachAutoReportToPdf_AndMailsItsRecipients()
        {
            // The report sits under files/reports as Bot<suffix>.mrt; its PDF is expected under
            // reports/autoReports with the same base name.
            string n = Guid.NewGuid().ToString("N").Substring(0, 6), mrt = Path.Combine(site.WebRoot, "reports/reportManager/files/reports", $"Bot{n}.mrt");
            Db.Exec("UPDATE tblSystemData SET smtpServer = 'localhost', smtpSender = 'lobbycentral@localhost' WHERE smtpServer = ''");
            File.WriteAllText(mrt, Mrt("Bot " + n));
            // One JSON entry per line; the first names a file that does not exist, and the second
            // must still be rendered and mailed, with DaysToPull 7 making the start date a week
            // back.
            File.WriteAllLines(Path.Combine(site.WebRoot, "reports/reportManager/AutoReports.txt"), new[]
            {
                "{\"ReportName\":\"/nowhere/Missing.mrt\",\"EmailList\":[\"x@example.com\"],\"PullType\":0,\"DaysToPull\":1,\"Parameters\":[]}",
                $"{{\"ReportName\":\"{mrt}\",\"EmailList\":[\"a{n}@example.com\",\"b{n}@example.com\"],\"RunOn\":7,\"PullType\":0,\"DaysToPull\":7,\"Parameters\":[{{\"Name\":\"@locationID\",\"Value\":\"1\"}}]}}"
            });

            // Called with no login; the PDF is read once the request returns, while Attachments
            // polls for the mails.
            using (var c = site.NewClient())
                c.Get("/reports/reportManager/ReportBot.ashx");

            string pdf = File.ReadAllText(Path.Combine(site.WebRoot, "reports/autoReports", $"Bot{n}.pdf"));
            Assert.StartsWith("%PDF-1.4", pdf);
            // PDF text lines drawn with Tj; the start date is today less seven days in M/d/yyyy.
            Assert.Contains($"(  Parameter @startDate = {DateTime.Now.AddDays(-7).ToString("M/d/yyyy", CultureInfo.InvariantCulture)}) Tj", pdf);
            Assert.Contains("(  Parameter @locationID = 1) Tj", pdf);
            // Each recipient gets one mail whose attachment is the same PDF.
            Assert.Equal(new[] { pdf }, Attachments($"a{n}@example.com", 1));
            Assert.Equal(new[] { pdf }, Attachments($"b{n}@example.com", 1));
        }

        [Fact]
        public void ImportCustomers_CreatesCustomersAccountsAndTickets_ResultsFileCounts_RefusesABadFile()
        {
            var s = Create();
            // no page starts the import: a handler that only the test's copy of the site holds starts it, on a thread
            File.WriteAllText(Path.Combine(site.WebRoot, "TestImport.ashx"),
                "<%@ WebHandler Language=\"C#\" Class=\"TestImport\" %>\n" +
                "public class TestImport : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState {\n" +
                "  public bool IsReusable { get { return false; } }\n" +
                "  public void ProcessRequest(System.Web.HttpContext c) {\n" +
                "    var imp = new ServiceCenter_Web.AsyncImportCustomers { Context = c, Filepath = c.Request[\"file\"], DelimType = \"2\", ServiceDesc = \"Imported\",\n" +
                "      QueueID = int.Parse(c.Request[\"queue\"]), ServiceID = int.Parse(c.Request[\"service\"]),\n" +
                "      ConnectionString = ((ServiceCenter_Web.DBConnector)c.Session[\"dbConnector\"]).GetConnectionString() };\n" +
                "    imp.ProcessingThread = new System.Threading.Thread(imp.ExecuteAsyncTask);\n" +
                "    imp.ProcessingThread.Start(); imp.ProcessingThread.Join();\n" +
                "  }\n}\n");
            // The import writes its outcome to reports/importResults.txt, and the test checks how
            // that file ends.
            string file = Path.Combine(Path.GetTempPath(), $"import{s.N}.txt"), results = Path.Combine(site.WebRoot, "reports/importResults.txt");
            // Nineteen fields per line; the query below takes only customers with last name
            // Imp<suffix>, so Cy, with none, is left out, while Ann's two rows give one customer
            // with two accounts.
            File.WriteAllLines(file, new[]
            {
                $"Ann|Q|Imp{s.N}|A{s.N}-1|1|1 Main St|Town|NY|10001|US||01/02/1980|123|555|ann@example.com|||0|I{s.N}",
                $"Bob||Imp{s.N}||||||||||||||||",
                $"Cy|||A{s.N}-3|||||||||||||||",
                $"Ann|Q|Imp{s.N}|A{s.N}-2|2|1 Main St|Town|NY|10001|US||01/02/1980|123|555|ann@example.com|||0|I{s.N}"
            });

            // Assigns the queue to the user before the lobby check below.
            Db.Exec($"INSERT INTO tblUserQueue (userID, queueID) VALUES ({s.User}, {s.Queue})");
            using (var c = Login(s))
            {
                // The handler takes its connection from the session, so it is called through the
                // signed-in client.
                c.Get($"/TestImport.ashx?file={file}&queue={s.Queue}&service={s.Service}");
                Assert.EndsWith(",2,2,Success", File.ReadAllText(results));
                Assert.Equal("Ann 1980-01-02 2|Bob 1900-01-01 0", string.Join("|", Db.Query(
                    $"SELECT C.firstName, DATE_FORMAT(C.dateOfBirth, '%Y-%m-%d') AS dob, COUNT(CA.accountID) AS n FROM tblCustomer C LEFT JOIN tblCustomerAccount CA ON CA.customerID = C.customerID " +
                    $"WHERE C.lastName = 'Imp{s.N}' GROUP BY C.customerID ORDER BY C.firstName").Rows.Cast<System.Data.DataRow>().Select(r => $"{r[0]} {r[1]} {r[2]}")));
                Assert.Equal(3L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM tblRequest R JOIN tblRequest_Service RS ON RS.requestID = R.requestID " +
                    $"WHERE R.queueID = {s.Queue} AND R.createdBy = {s.User} AND RS.serviceID = {s.Service} AND RS.serviceDescOvrd = 'Imported'")));
                // the tickets wait in the queue at its location, where the lobby lists them
                c.Get("/Lobby.aspx");
                Assert.Contains($">Bob Imp{s.N}<", c.Html);

                // A two-field line fails validation; the results file then ends with zero counts
                // and the failure message.
                File.WriteAllText(file, "just|two\n");
                c.Get($"/TestImport.ashx?file={file}&queue=0&service=0");
                Assert.EndsWith(",0,0,Failed - CustomerImport.DoImport:  Import validation failed:  GalsaRel.Utils.Data.DeliminToDataset.Convert: line 1 has 2 fields, 19 expected", File.ReadAllText(results));
            }
            // The temp input file is removed once the client is disposed.
            File.Delete(file);
        }
    }
}
