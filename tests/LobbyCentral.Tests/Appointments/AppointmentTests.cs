/*
 * Drives the web site through SiteClient to cover appointments, the request search and the request
 * detail page, checking page text and database rows. Each test builds a fresh Desk: an agent
 * logged in at location 1, a queue, a 30-minute service and an employee, all named with a random
 * Tag so that tests sharing one database find only their own rows. Each step reads, or posts back,
 * the page left by the step before it. F builds the posted fields, and Event imitates __doPostBack
 * for grid commands and auto-postback controls. RowCommand and Options scrape the current HTML for
 * grid arguments and list values, and NoError fails on the site's error text. Mail polls the
 * site's mail folder until a matching mail stops changing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LobbyCentral.Tests.Site;
using Xunit;

namespace LobbyCentral.Tests.Appointments
{
    /// <summary>
    /// A logged-in agent (userLevel given) at the seed location, with a queue of its own (one 30-minute service) and
    /// an employee in it who has an e-mail address and works 9:00 AM to 12:00 PM every day. Appointments: 30-minute
    /// slots, one per slot, no Exchange server; mail goes to the site's pickup folder.
    /// </summary>
    public class Desk
    {
        public readonly SiteClient C;
        /// <summary>
        /// Eight hex digits, appended to every name created here so that searches and SQL lookups
        /// match this Desk's rows only.
        /// </summary>
        public readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly int Me, Queue, Service, Employee;
        /// <summary>
        /// Tomorrow's date as month/day/year without leading zeros, the form posted into the date
        /// fields. It is computed once, when Desk is first used.
        /// </summary>
        public static readonly string Tomorrow = DateTime.Today.AddDays(1).ToString("M/d/yyyy");

        public Desk(SiteHost site, int userLevel = 2)
        {
            // These settings apply to every row of tblSystemData and so are shared with the other
            // tests: 30-minute slots, one appointment per slot and no Exchange URL. The interest
            // column header 3 set here is the "Not interested" text the request detail test
            // expects.
            Db.Exec("UPDATE tblSystemData SET operationMode = 3, apptSlotInterval = 30, maxAppointmentPerSlot = 1, exchangeServerURL = '', " +
                    "hideReferrer = 0, smtpServer = 'localhost', smtpSender = 'lobbycentral@localhost', interestSectionTitle = 'Interests', interestColHeader3 = 'Not interested'");
            Queue = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Advisors {Tag}', 0, 1, 1)");
            Service = Db.Exec($"INSERT INTO tblService (serviceName, duration, status) VALUES ('Loan review {Tag}', 30, 1)");
            Db.Exec($"INSERT INTO tblQueueService (queueID, serviceID) VALUES ({Queue}, {Service})");
            // Seven entries, days 0 to 6, each like {"Day":0,"StarTime":"9:00 AM","EndTime":"12:00
            // PM"}; the key StarTime is kept exactly as the site reads it.
            string hours = "[" + string.Join(",", Enumerable.Range(0, 7).Select(d => "{\"Day\":" + d + ",\"StarTime\":\"9:00 AM\",\"EndTime\":\"12:00 PM\"}")) + "]";
            // The employee gets userLevel 0 and the address that Mail later searches for. Its
            // password is hashed with MySQL's SHA2 at 256 bits, as is the agent's below.
            Employee = Db.Exec("INSERT INTO tblUser (userName, password, firstName, lastName, email, locationID, userLevel, status, pwdChangeDate, workingHours) " +
                               $"VALUES ('e{Tag}', SHA2('pw', 256), 'Erin', 'Advisor{Tag}', 'erin{Tag}@example.com', 1, 0, 1, NOW(), '{hours}')");
            Me = Db.Exec("INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate) " +
                         $"VALUES ('d{Tag}', SHA2('pw', 256), 'Desk', 'Agent{Tag}', 1, {userLevel}, 1, NOW())");
            // The agent is tied to location 1, which the login posts as lstLocations. Only the
            // employee, not the agent, is a member of the queue.
            Db.Exec($"INSERT INTO tblUserLocation (userID, locationID) VALUES ({Me}, 1)");
            Db.Exec($"INSERT INTO tblUserQueue (userID, queueID) VALUES ({Employee}, {Queue})");
            C = site.NewClient();
            // The login page is fetched first so the postback carries that page's form state.
            C.Get("/Login.aspx");
            C.PostBack("cmdSubmit", AppointmentTests.F("login_username", "d" + Tag, "login_password", "pw", "lstLocations", "1"));
        }

        /// <summary>A customer and a request of theirs (the given status; scheduled for an appointment); returns the request ID</summary>
        public int Request(string first, string last, int status, DateTime scheduled, DateTime timeIn, int requestedUserID = 0, int createdBy = 0)
        {
            int customer = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName, email) VALUES ('{first}', '{last}', '{first}@example.com')");
            // The dates are written to the minute; seconds are dropped. With requestedUserID 0 the
            // view shows "First Available", and the note 'Bring papers' is what the view test
            // reads back.
            int request = Db.Exec("INSERT INTO tblRequest (customerID, queueID, locationID, status, requestedUserID, createdBy, scheduledDate, timeIn, dateCreated, note) " +
                                  $"VALUES ({customer}, {Queue}, 1, {status}, {requestedUserID}, {createdBy}, '{scheduled:yyyy-MM-dd HH:mm}', '{timeIn:yyyy-MM-dd HH:mm}', NOW(), 'Bring papers')");
            // One service row running 10 to 25 minutes after timeIn; with timeIn at 8:00 it runs
            // 8:10 to 8:25.
            Db.Exec($"INSERT INTO tblRequest_Service (requestID, serviceID, ordinal, timeStart, timeEnd) VALUES ({request}, {Service}, 0, '{timeIn.AddMinutes(10):yyyy-MM-dd HH:mm}', '{timeIn.AddMinutes(25):yyyy-MM-dd HH:mm}')");
            return request;
        }
    }

    /// <summary>
    /// Appointments (list, view, new, edit, approve, cancel), the request search and the request detail, through
    /// the real site.
    /// </summary>
    [Collection("Site")]
    public class AppointmentTests
    {
        readonly SiteHost site;
        public AppointmentTests(LicensedSite site) { this.site = site; }

        /// <summary>
        /// Pairs alternate name, value, name, value. A repeated name keeps its last value, and an
        /// odd count throws on the missing value.
        /// </summary>
        public static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        // a postback as __doPostBack raises it (grid commands, AutoPostBack lists and text boxes, link buttons)
        static string Event(SiteClient c, string control, string argument, params string[] fields)
        {
            var d = F(fields);
            // The control's UniqueID inside the master page's content area. No button is named in
            // the post, so the site raises the event from __EVENTTARGET; the fields given, such as
            // a list's new value, are posted with it.
            d["__EVENTTARGET"] = "ctl00$MainContent$" + control;
            d["__EVENTARGUMENT"] = argument;
            return c.PostBack(null, d);
        }

        // the command argument of a grid's link (e.g. cmdView$2) on the row that shows the text
        static string RowCommand(SiteClient c, string command, string text)
        {
            // The search starts at the first occurrence of the text and takes the first
            // command$digits after it, so the link must come after the text in its row. When the
            // text is absent, IndexOf gives -1 and Substring throws.
            string html = c.Html.Substring(c.Html.IndexOf(text));
            return Regex.Match(html, command + "\\$\\d+").Value;
        }

        /// <summary>
        /// Takes the select whose id is ctl00_MainContent_ plus the list name, up to its first
        /// &lt;/select&gt;, and returns every option value in page order. When there is no such
        /// select, the array is empty.
        /// </summary>
        static string[] Options(SiteClient c, string list) =>
            Regex.Matches(Regex.Match(c.Html, "<select[^>]*id=\"ctl00_MainContent_" + list + "\".*?</select>", RegexOptions.Singleline).Value, "value=\"([^\"]*)\"")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        static void NoError(SiteClient c)
        {
            // Captures the site's error text up to the next double quote; an empty match means the
            // page shows no error.
            string error = Regex.Match(c.Html, "An error has occurred[^\"]*").Value;
            if (error != "") Assert.Fail(error);
        }

        // the mail to the address with the subject whose text (base64 parts decoded) holds the given text; waits for the
        // mail thread to write all of it
        string Mail(string to, string subject, string holding = "")
        {
            string last = null;
            for (int i = 0; i < 100; i++)
            {
                // Base64 blocks of at least 40 characters that follow a blank line are decoded and
                // appended to the mail text, so holding can match the text of the mail's parts,
                // such as the .ics content. The first mail that holds the text wins.
                string mail = site.Mails().Where(m => m.Contains(to) && m.Contains(subject)).Select(m => m + string.Concat(
                        Regex.Matches(m, "\r?\n\r?\n([A-Za-z0-9+/=\r\n]{40,})").Cast<Match>()
                        .Select(b => Encoding.UTF8.GetString(Convert.FromBase64String(b.Groups[1].Value.Replace("\r", "").Replace("\n", ""))))))
                    .FirstOrDefault(m => m.Contains(holding));
                // A mail is returned only when two reads 200 ms apart give the same text, so the
                // mail is complete. After 100 tries, about 20 seconds, the method throws.
                if (mail != null && mail == last)
                    return mail;
                last = mail;
                Thread.Sleep(200);
            }
            throw new Exception("no mail to " + to + ": " + subject);
        }

        [Fact]
        public void ListAppointmentsByDateLocationAndName_ViewOne()
        {
            var d = new Desk(site); var c = d.C;
            // Tomorrow at 10:00. The three requests fall tomorrow, four days ahead (status 5) and
            // eleven days ahead (status 6, createdBy -102). The unfiltered page must list the
            // status-6 request as Pending Approval.
            DateTime at = DateTime.Today.AddDays(1).AddHours(10);
            int mine = d.Request("Grace", "Hopper" + d.Tag, 5, at, new DateTime(1900, 1, 1));
            int later = d.Request("Alan", "Turing" + d.Tag, 5, at.AddDays(3), new DateTime(1900, 1, 1));
            int pending = d.Request("Edsger", "Dijkstra" + d.Tag, 6, at.AddDays(10), new DateTime(1900, 1, 1), 0, -102);
            c.Get("/Appointments.aspx");
            NoError(c);
            Assert.Contains("Dijkstra" + d.Tag, c.Html);
            Assert.Contains("Pending Approval", c.Html);

            c.PostBack("cmdSubmit", F("startDate", Desk.Tomorrow, "endDate", Desk.Tomorrow, "lstLocations", "1", "lastNameSearch", "Hopper" + d.Tag));
            // As these assertions show, each row carries a code made of the last name's first
            // three letters, the first name's first letter and the request ID, here HOPG followed
            // by the ID.
            Assert.Contains($"HOPG{mine}", c.Html);
            Assert.DoesNotContain("Turing" + d.Tag, c.Html);
            // The range runs from tomorrow to five days ahead, so it takes in the request four
            // days ahead. Only the last name keeps the first request out.
            c.PostBack("cmdSubmit", F("startDate", Desk.Tomorrow, "endDate", DateTime.Today.AddDays(5).ToString("M/d/yyyy"), "lastNameSearch", "Turing" + d.Tag));
            Assert.Contains($"TURA{later}", c.Html);
            Assert.DoesNotContain("Hopper" + d.Tag, c.Html);

            Event(c, "lstAppointments", RowCommand(c, "cmdView", "Turing" + d.Tag));
            NoError(c);
            Assert.Equal("Alan Turing" + d.Tag, c.Text("mod_view_name"));
            Assert.Equal("Loan review " + d.Tag, c.Text("mod_view_service"));
            Assert.Equal("Bring papers", c.Text("mod_view_comments"));
            Assert.Equal("First Available", c.Text("mod_view_requested"));
        }

        [Fact]
        public void ApproveEditAndCancelAppointment_CancellationMailed()
        {
            var d = new Desk(site); var c = d.C;
            DateTime at = DateTime.Today.AddDays(1).AddHours(10);
            // Status 6 puts the request in the pending grid. Approving opens the form with 10:00
            // AM, the scheduled time, already selected, and saving must set status 5.
            int id = d.Request("Barbara", "Liskov" + d.Tag, 6, at, new DateTime(1900, 1, 1));
            c.Get("/Appointments.aspx");
            Event(c, "lstPendingAppt", RowCommand(c, "cmdApprove", "Liskov" + d.Tag));
            NoError(c);
            Assert.Contains("value=\"Approve\"", c.Html);
            Assert.Contains("selected=\"selected\" value=\"10:00 AM\"", c.Html);
            c.PostBack("saveAppt");
            NoError(c);
            Assert.Equal(5, Convert.ToInt32(Db.Scalar($"SELECT status FROM tblRequest WHERE requestID = {id}")));

            // edit: another queue, the employee, another time and a note
            int queue2 = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Planners {d.Tag}', 0, 1, 1)");
            Db.Exec($"INSERT INTO tblQueueService (queueID, serviceID) VALUES ({queue2}, {d.Service})");
            c.PostBack("cmdSubmit", F("startDate", Desk.Tomorrow, "endDate", Desk.Tomorrow, "lastNameSearch", "Liskov" + d.Tag));
            Event(c, "lstAppointments", RowCommand(c, "cmdUpdate", "Liskov" + d.Tag));
            // Changing the queue posts back and refills the service and employee lists, so they
            // are checked only after this step. The employee and the date are then posted in the
            // same way before the save.
            Event(c, "lstQueue", "", "lstQueue", queue2.ToString());
            Assert.Contains(d.Service.ToString(), Options(c, "lstService"));
            Assert.Contains(d.Employee.ToString(), Options(c, "requestedUser"));
            Event(c, "requestedUser", "", "lstService", d.Service.ToString(), "requestedUser", d.Employee.ToString());
            Event(c, "dateScheduled", "", "dateScheduled", Desk.Tomorrow);
            // 11:30 AM is the scheduled 10:00 plus 90 minutes. Both the request and its
            // reservation slot must move to it.
            c.PostBack("saveAppt", F("timeScheduledDD", "11:30 AM", "ctl00$MainContent$notes", "Moved"));
            NoError(c);
            Assert.Contains("Appointment has been updated", c.Html);
            var row = Db.Query($"SELECT R.scheduledDate, R.requestedUserID, R.note, R.queueID, V.slotTime FROM tblRequest R JOIN tblReservation V ON V.requestID = R.requestID WHERE R.requestID = {id}").Rows[0];
            Assert.Equal(queue2, Convert.ToInt32(row["queueID"]));
            Assert.Equal(at.AddMinutes(90), row["scheduledDate"]);
            Assert.Equal(at.AddMinutes(90), row["slotTime"]);
            Assert.Equal(d.Employee, Convert.ToInt32(row["requestedUserID"]));
            Assert.Equal("Moved", row["note"]);
            // The update mail to the employee must carry an attachment named LCAppt_ something.
            // The subject is matched with the two spaces as written.
            Assert.Contains("LCAppt_", Mail($"erin{d.Tag}@example.com", "Updated:  Appointment:"));

            // cancel
            c.PostBack("cmdSubmit", F("startDate", Desk.Tomorrow, "endDate", Desk.Tomorrow, "lastNameSearch", "Liskov" + d.Tag));
            Event(c, "lstAppointments", RowCommand(c, "cmdUpdate", "Liskov" + d.Tag));
            Assert.Contains("selected=\"selected\" value=\"11:30 AM\"", c.Html);
            Event(c, "lnkDeleteTicket", "");
            NoError(c);
            Assert.Contains("Appointment has been canceled", c.Html);
            // Canceling deletes the request row and its reservation, and mails the employee a
            // calendar cancellation whose decoded text holds STATUS: CANCELLED.
            Assert.Null(Db.Scalar($"SELECT requestID FROM tblRequest WHERE requestID = {id}"));
            Assert.Null(Db.Scalar($"SELECT requestID FROM tblReservation WHERE requestID = {id}"));
            string mail = Mail($"erin{d.Tag}@example.com", "LobbyCentral Appointment Canceled");
            Assert.Contains("Barbara Liskov" + d.Tag, mail);
            Assert.Contains("STATUS: CANCELLED", mail);
        }

        // a completed request of today (in 8:00, seen 8:05 by the employee, out 8:30; its service 8:10 to 8:25); returns its ID
        static int Served(Desk d, string first, string last)
        {
            DateTime timeIn = DateTime.Today.AddHours(8);
            // Status 2, with a scheduled date in 1900. The ticket adds seen at 8:05 and out at
            // 8:30, which the detail page shows as a 0h 5m wait (8:05 − 8:00) and a 0h 25m service
            // (8:30 − 8:05).
            int id = d.Request(first, last, 2, new DateTime(1900, 1, 1), timeIn);
            Db.Exec("INSERT INTO tblRequestTicket (requestID, queueID, userID, timeSeen, timeOut, comments, ticketAction) " +
                    $"VALUES ({id}, {d.Queue}, {d.Employee}, '{timeIn.AddMinutes(5):yyyy-MM-dd HH:mm}', '{timeIn.AddMinutes(30):yyyy-MM-dd HH:mm}', 'All done', 1)");
            return id;
        }

        [Fact]
        public void SearchRequestsAndAppointments_OpenOneInRequestDetail()
        {
            var d = new Desk(site); var c = d.C;
            int done = Served(d, "Ken", "Thompson" + d.Tag);
            // Same name as the completed request, but status 0 and timed in today at 9:00. Today's
            // search must list only the completed one.
            int waiting = d.Request("Ken", "Thompson" + d.Tag, 0, new DateTime(1900, 1, 1), DateTime.Today.AddHours(9));
            d.Request("Dennis", "Ritchie" + d.Tag, 5, DateTime.Today.AddDays(2).AddHours(11), new DateTime(1900, 1, 1));
            string today = DateTime.Today.ToString("M/d/yyyy");
            c.Get("/Search.aspx");
            NoError(c);
            c.PostBack("cmdSubmit", F("startDate", today, "endDate", today, "lastName", "Thompson" + d.Tag));
            NoError(c);
            Assert.Contains($">{done}</td>", c.Html);
            Assert.DoesNotContain($">{waiting}</td>", c.Html);
            c.PostBack("cmdSubmit", F("startDate", DateTime.Today.AddDays(-3).ToString("M/d/yyyy"), "endDate", DateTime.Today.AddDays(-1).ToString("M/d/yyyy")));
            Assert.DoesNotContain($">{done}</td>", c.Html);
            // The search for today is run again so the grid holds this customer's row before the
            // view commands are posted.
            c.PostBack("cmdSubmit", F("startDate", today, "endDate", today, "lastName", "Thompson" + d.Tag));

            Event(c, "lstResults", RowCommand(c, "cmdViewRecord", "Thompson" + d.Tag));
            Assert.Equal("Ken Thompson" + d.Tag, c.Text("_name"));
            Assert.Equal("Completed", c.Text("_status"));
            Assert.Equal("Erin Advisor" + d.Tag, c.Text("completedBy"));
            Assert.Equal("Loan review " + d.Tag, c.Text("services"));
            // The detail command redirects to RequestDetail.aspx with the request ID in the query
            // string.
            Event(c, "lstResults", RowCommand(c, "cmdViewDetail", "Thompson" + d.Tag));
            Assert.Equal($"/RequestDetail.aspx?id={done}", c.Location.PathAndQuery);
            Assert.Equal("Ken Thompson" + d.Tag, c.Text("_name"));

            // appointments, with no end date (until five years ahead)
            c.Get("/Search.aspx?action=appointment");
            // An empty end date still finds the appointment two days ahead. Status 5 must be shown
            // as Confirmed, and modifying it redirects to the edit page.
            c.PostBack("cmdSubmit", F("endDate", "", "lastName", "Ritchie" + d.Tag));
            NoError(c);
            Assert.Contains("Ritchie" + d.Tag, c.Html);
            Assert.Contains("Confirmed", c.Html);
            Event(c, "lstAppointments", RowCommand(c, "cmdModifyAppt", "Ritchie" + d.Tag));
            Assert.StartsWith("/Appointments.aspx?action=edit&id=", c.Location.PathAndQuery);
            Assert.Equal("Dennis Ritchie" + d.Tag, c.Text("lblCustomer"));
        }

        [Fact]
        public void RequestDetail_ShowsRequest_AdminEditsTicketsAndServices_RemovesCrossSell_Deletes_CloseReturnsToSearch()
        {
            var d = new Desk(site, 19);     // ClientAdmin: may edit and delete requests
            var c = d.C;
            int id = Served(d, "Linus", "Torvalds" + d.Tag);
            // The cross-sell item comes from lookup table 11. Status 3 must be shown under the
            // column header 3 that Desk set, "Not interested".
            int item = Db.Exec($"INSERT INTO tblLUT (lutTableID, itemName) VALUES (11, 'Credit card {d.Tag}')");
            Db.Exec($"INSERT INTO tblCrossSell (requestID, sellDate, userID, itemID, status, comments) VALUES ({id}, NOW(), {d.Employee}, {item}, 3, 'Has one')");
            // A custom field on screen 8 with the value VIP for this request; the page shows it in
            // a control named cf plus the field ID.
            int field = Db.Exec($"INSERT INTO tblCustomField (fieldName, fieldType, screenID, enabled) VALUES ('Branch note {d.Tag}', 0, 8, 1)");
            Db.Exec($"INSERT INTO tblCustomField_Value (fieldID, relationID, fieldValue) VALUES ({field}, {id}, 'VIP')");
            string today = DateTime.Today.ToString("M/d/yyyy");
            c.Get("/Search.aspx");
            c.PostBack("cmdSubmit", F("startDate", today, "endDate", today, "lastName", "Torvalds" + d.Tag));
            Event(c, "lstResults", RowCommand(c, "cmdViewDetail", "Torvalds" + d.Tag));
            NoError(c);
            Assert.Equal("Linus Torvalds" + d.Tag, c.Text("_name"));
            Assert.Equal("0h 5m", c.Text("lblWaitTime"));
            Assert.Equal("0h 25m", c.Text("lblServiceTime"));
            Assert.Contains("Loan review " + d.Tag, c.Html);
            Assert.Contains("Credit card " + d.Tag, c.Html);
            Assert.Contains("Not interested", c.Html);
            Assert.Equal("VIP", c.Text("cf" + field));

            c.PostBack("cmdEdit");
            NoError(c);
            int ticket = Convert.ToInt32(Db.Scalar($"SELECT ticketID FROM tblRequestTicket WHERE requestID = {id}"));
            int service = Convert.ToInt32(Db.Scalar($"SELECT reqServID FROM tblRequest_Service WHERE requestID = {id}"));
            // The ticket and service time fields are named by their row IDs and posted without the
            // ctl00 prefix. The ticket's comments are posted as closingComments. The new time out,
            // 8:40, makes the service time 8:40 − 8:05 = 0h 35m.
            c.PostBack("cmdSumbitEdit", F("timeOut" + ticket, "8:40 AM", "timeEnd" + service, "8:35 AM", "ctl00$MainContent$closingComments", "Checked"));
            NoError(c);
            Assert.Contains("Changes have been saved", c.Html);
            Assert.Equal(DateTime.Today.AddHours(8).AddMinutes(40), Db.Scalar($"SELECT timeOut FROM tblRequestTicket WHERE ticketID = {ticket}"));
            Assert.Equal(DateTime.Today.AddHours(8).AddMinutes(35), Db.Scalar($"SELECT timeEnd FROM tblRequest_Service WHERE reqServID = {service}"));
            Assert.Equal("Checked", Db.Scalar($"SELECT comments FROM tblRequestTicket WHERE ticketID = {ticket}"));
            Assert.Equal("0h 35m", c.Text("lblServiceTime"));

            // Removes the first cross-sell row of the grid, which is this request's only one.
            Event(c, "lstCrossSell", "cmdRemovedXSell$0");
            Assert.Contains("Item has been removed", c.Html);
            Assert.Null(Db.Scalar($"SELECT crossSellID FROM tblCrossSell WHERE requestID = {id}"));
            c.PostBack("cmdEdit");
            // The ticket row must still exist after an edit is posted with action set to remove.
            c.PostBack("cmdSumbitEdit", F("action" + ticket, "remove"));
            Assert.NotNull(Db.Scalar($"SELECT ticketID FROM tblRequestTicket WHERE ticketID = {ticket}"));

            // Closing returns to the search with action=return, and the earlier results are shown
            // again.
            c.PostBack("cmdClose");
            Assert.Equal("/Search.aspx?action=return", c.Location.PathAndQuery);
            Assert.Contains("Torvalds" + d.Tag, c.Html);

            Event(c, "lstResults", RowCommand(c, "cmdViewDetail", "Torvalds" + d.Tag));
            // Deleting redirects to the search with sub=delete and removes the request row.
            c.PostBack("cmdDelete");
            Assert.Equal("/Search.aspx?action=return&sub=delete", c.Location.PathAndQuery);
            Assert.Contains("Request has been deleted.", c.Html);
            Assert.Null(Db.Scalar($"SELECT requestID FROM tblRequest WHERE requestID = {id}"));
        }

        [Fact]
        public void RequestDetail_DownloadsAnAttachment()
        {
            var d = new Desk(site); var c = d.C;
            int id = Served(d, "Grace", "Hopper" + d.Tag);
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"notes{d.Tag}.txt");
            System.IO.File.WriteAllText(file, "Attached " + d.Tag);
            // The attachment row stores the full path of a temp file that holds known text.
            int attachment = Db.Exec($"INSERT INTO tblAttachment (requestID, filename) VALUES ({id}, '{file}')");
            c.Get($"/RequestDetail.aspx?id={id}");
            Assert.Contains($"notes{d.Tag}.txt", c.Html);
            // The download command only renders a downloadFile(id) call. The URL prefix is then
            // read from that function in site.js, and fetching prefix plus ID must return the
            // file's text.
            Event(c, "lstAttachments", "cmdDownload$0");
            Assert.Contains($"downloadFile({attachment})", c.Html);
            string url = Regex.Match(c.Get("/scripts/site.js"), "function downloadFile[^']*'([^']*)'").Groups[1].Value;
            Assert.Equal("Attached " + d.Tag, c.Get(url + attachment));
        }

        [Fact]
        public void NewAppointment_NewCustomerEmployeeAndFreeSlot_SavedAndMailedWithIcs_SlotThenTaken()
        {
            var d = new Desk(site); var c = d.C;
            c.Get("/Appointments.aspx?action=new");
            NoError(c);
            // An empty search leaves the form set up for a new customer.
            c.PostBack("cmdSearch", F("searchString", ""));
            Assert.Equal("New Customer", c.Text("lblCustomer"));
            Event(c, "lstQueue", "", "lstQueue", d.Queue.ToString());
            Assert.Contains(d.Service.ToString(), Options(c, "lstService"));
            Event(c, "requestedUser", "", "lstService", d.Service.ToString(), "requestedUser", d.Employee.ToString());
            Event(c, "dateScheduled", "", "dateScheduled", Desk.Tomorrow);
            var slots = Options(c, "timeScheduledDD");
            // Slots every 30 minutes from the 9:00 AM start through the 12:00 PM end, both
            // included, after an empty first option: eight values in all.
            Assert.Equal(new[] { "", "09:00 AM", "09:30 AM", "10:00 AM", "10:30 AM", "11:00 AM", "11:30 AM", "12:00 PM" }, slots);

            // a mistake: no time picked; nothing is saved
            c.PostBack("saveAppt", F("firstName", "Ada", "lastName", "Lovelace" + d.Tag));
            // Without a time the save fails with the site's error, and no customer row may be
            // written.
            Assert.Contains("An error has occurred", c.Html);
            Assert.Null(Db.Scalar($"SELECT customerID FROM tblCustomer WHERE lastName = 'Lovelace{d.Tag}'"));

            c.PostBack("saveAppt", F("firstName", "Ada", "lastName", "Lovelace" + d.Tag, "timeScheduledDD", "09:30 AM", "ctl00$MainContent$notes", "First visit"));
            NoError(c);
            Assert.Contains("Appointment created", c.Html);
            var row = Db.Query("SELECT R.requestID, R.status, R.scheduledDate, R.requestedUserID, R.note, RS.serviceID, V.slotTime FROM tblRequest R " +
                               "JOIN tblCustomer C ON C.customerID = R.customerID JOIN tblRequest_Service RS ON RS.requestID = R.requestID " +
                               $"JOIN tblReservation V ON V.requestID = R.requestID WHERE C.lastName = 'Lovelace{d.Tag}'").Rows[0];
            // Tomorrow at 9:30, the slot posted above.
            DateTime at = DateTime.Today.AddDays(1).AddHours(9.5);
            Assert.Equal(5, Convert.ToInt32(row["status"]));
            Assert.Equal(at, row["scheduledDate"]);
            Assert.Equal(at, row["slotTime"]);
            Assert.Equal(d.Employee, Convert.ToInt32(row["requestedUserID"]));
            Assert.Equal(d.Service, Convert.ToInt32(row["serviceID"]));

            string mail = Mail($"erin{d.Tag}@example.com", "Appointment:  Lovelace" + d.Tag);
            Assert.Contains("LCAppt_Ada_Lovelace" + d.Tag + ".ics", mail);
            Assert.Contains("BEGIN:VCALENDAR", mail);
            // The .ics start time is written in UTC with a Z, so tomorrow's local 9:30 is
            // converted before it is formatted.
            Assert.Contains($"DTSTART:{at.ToUniversalTime():yyyyMMdd'T'HHmmss}Z", mail);
            Assert.Contains("SUMMARY:LobbyCentral Appointment with Ada Lovelace" + d.Tag, mail);

            // the same customer, picked from the search: the slot is taken for that employee
            c.PostBack("newAppointment");
            c.PostBack("cmdSearch", F("searchString", "Lovelace" + d.Tag));
            Event(c, "lstCustomers", "cmdSelectCustomer$0");
            Assert.Equal("Ada Lovelace" + d.Tag, c.Text("lblCustomer"));
            Event(c, "lstQueue", "", "lstQueue", d.Queue.ToString());
            Event(c, "requestedUser", "", "lstService", d.Service.ToString(), "requestedUser", d.Employee.ToString());
            Event(c, "dateScheduled", "", "dateScheduled", Desk.Tomorrow);
            Assert.DoesNotContain("09:30 AM", Options(c, "timeScheduledDD"));
            c.PostBack("saveAppt", F("timeScheduledDD", "10:00 AM"));
            NoError(c);
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID " +
                                                       $"WHERE C.lastName = 'Lovelace{d.Tag}' AND R.status = 5")));
            // Waits for the second booking's mail, the one whose decoded .ics starts at 10:00
            // local time, which is the 9:30 slot plus 30 minutes.
            Mail($"erin{d.Tag}@example.com", "Appointment:  Lovelace" + d.Tag, $"DTSTART:{at.AddMinutes(30).ToUniversalTime():yyyyMMdd'T'HHmmss}Z");
        }
    }
}
