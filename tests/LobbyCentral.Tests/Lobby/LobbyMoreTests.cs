/*
 * Drives the lobby page through a SiteClient as a logged-in Agent, posting the form fields and
 * __doPostBack events a browser would, then checks both the returned HTML and the rows written to
 * the database. Fixtures are mostly inserted straight into tables with Db.Exec, with names
 * carrying the agent's Tag so each test finds only its own rows in the shared database. Grid, Row
 * and Image find controls in a grid by the text shown before them, while CheckIn, Take, Event and
 * F come from LobbyTests. Tests that switch on system-wide settings or custom fields switch them
 * off again in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LobbyCentral.Tests.Site;
using Xunit;
using static LobbyCentral.Tests.Lobby.LobbyTests;

namespace LobbyCentral.Tests.Lobby
{
    /// <summary>
    /// The lobby's other jobs: work queues, appointments, viewing and editing requests, the customer tabs and record,
    /// flagged customers, card swipes, notifications and the page methods.
    /// </summary>
    [Collection("Site")]
    public class LobbyMoreTests
    {
        /// <summary>
        /// The shared site host from the xUnit collection fixture; each Agent gets its own client
        /// from it.
        /// </summary>
        readonly SiteHost site;
        public LobbyMoreTests(LicensedSite site) { this.site = site; }

        /// <summary>The part of the page from the grid on</summary>
        static string Grid(SiteClient c, string grid) => c.Html.Substring(c.Html.IndexOf("id=\"ctl00_MainContent_" + grid + "\""));

        /// <summary>The row index of the grid's first command (command$index) after this text</summary>
        static string Row(SiteClient c, string grid, string text, string command = "cmdSelectCustomer")
        {
            // Searching from the grid's own ID on keeps an earlier grid showing the same text from
            // matching; if the grid's ID is absent, IndexOf gives -1 and Substring throws, failing
            // the test.
            string html = Grid(c, grid);
            // The text must be a whole element body (between > and <); from there the first
            // command$N names the row, e.g. cmdSelectCustomer$3 yields "3", and no match yields an
            // empty string.
            return Regex.Match(html.Substring(html.IndexOf(">" + text + "<")), Regex.Escape(command) + "\\$(\\d+)").Groups[1].Value;
        }

        /// <summary>Clicks the grid's first image button of that ID after this text</summary>
        static void Image(SiteClient c, string grid, string button, string text)
        {
            string html = Grid(c, grid);
            // Image buttons post their full control name (ctl00$MainContent$grid$ctlNN$button)
            // rather than an event target, so the first such name after the text is captured.
            string name = Regex.Match(html.Substring(html.IndexOf(">" + text + "<")), "name=\"(ctl00\\$MainContent\\$" + grid + "\\$ctl\\d+\\$" + button + ")\"").Groups[1].Value;
            // An image button click is sent as the name's .x and .y click coordinates; any value
            // works, 1 is used.
            c.PostBack(null, F(name + ".x", "1", name + ".y", "1"));
        }

        [Fact]
        public void WorkQueueTicketIsCreatedEditedOpenedAndPaged()
        {
            // workQueue: true also gives the agent a Calls queue of type 1 with the Callback
            // service.
            var a = new Agent(site, workQueue: true); var c = a.C;
            string last = "Work" + a.Tag;
            c.PostBack("newCallQueue");
            c.PostBack("cmdSearch", F("searchString", ""));
            // The lstQueue change fills the service list; its value is the queue ID, a bar and a
            // suffix that in every call here matches the queue's queueType (1 for this work queue,
            // 0 for the others).
            Event(c, "lstQueue", "", "firstName", "Wendy", "lastName", last, "lstQueue", a.WorkQueue + "|1");
            c.PostBack("cmdSubmit", F("firstName", "Wendy", "lastName", last, "lstService", a.WorkService.ToString(), "ctl00$MainContent$notes", "Call back"));
            NoError(c);
            // The surname is unique to this agent, so with the queue it picks out the one request
            // just created.
            int requestID = Convert.ToInt32(Db.Scalar($"SELECT R.requestID FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}' AND R.queueID = {a.WorkQueue}"));

            // Argument 0 picks the first entry of the call-queue list; the workQueueName check
            // confirms it is this agent's Calls queue.
            Event(c, "lstCallQueues", "mnuSelectQueue$0");
            Assert.Equal($"Calls {a.Tag}", c.Text("workQueueName"));
            Image(c, "lstCallRequests", "cmdEditCall", "Wendy " + last);
            Assert.Contains("openRequest('Edit Request')", c.Html);
            // Only the note is posted; the check below shows that it replaced the stored note.
            c.PostBack("cmdSubmit", F("ctl00$MainContent$notes", "Call back after 3"));
            NoError(c);
            Assert.Equal("Call back after 3", Db.Scalar($"SELECT note FROM tblRequest WHERE requestID = {requestID}"));

            // Selecting the customer row takes the call: the request moves to status 1, the newest
            // ticket belongs to this agent and the customer panel shows Wendy.
            Event(c, "lstCallRequests", "cmdSelectCustomer$" + Row(c, "lstCallRequests", "Wendy " + last));
            NoError(c);
            Assert.Equal(1, Status(requestID));
            Assert.Equal(a.Me.ToString(), LastTicket(requestID, "userID"));
            Assert.Equal("Wendy " + last, c.Text("custName"));

            // ten more tickets: eight a page, Wendy's (the oldest, being worked) first
            int customer = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName, status) VALUES ('Pat', 'Page{a.Tag}', 1)");
            // Each dateCreated is i seconds later, so the order is fixed; with Wendy's that makes
            // eleven requests in the queue, so at eight a page the first page holds Wendy and
            // seven of Pat's, the second the other three.
            for (int i = 0; i < 10; i++)
                Db.Exec($"INSERT INTO tblRequest (customerID, queueID, locationID, status, dateCreated, timeIn) VALUES ({customer}, {a.WorkQueue}, 1, 0, NOW() + INTERVAL {i} SECOND, NOW())");
            // The page is fetched again so the rows inserted behind its back are read, and the
            // queue is selected again.
            c.Get("/Lobby.aspx");
            Event(c, "lstCallQueues", "mnuSelectQueue$0");
            // Counts occurrences of the name in the whole page, one per listed row.
            Assert.Equal(7, Regex.Matches(c.Html, "Pat Page" + a.Tag).Count);
            Event(c, "lstCallRequests", "Page$2");
            Assert.Equal(3, Regex.Matches(c.Html, "Pat Page" + a.Tag).Count);
        }

        [Fact]
        public void TodaysAppointmentIsCheckedInViewedAndEdited()
        {
            var a = new Agent(site); var c = a.C;
            string last = "Appt" + a.Tag;
            int customer = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName, status) VALUES ('Ann', '{last}', 1)");
            // at midnight: first in the location's list of the day
            int requestID = Db.Exec($"INSERT INTO tblRequest (customerID, queueID, locationID, status, requestedUserID, dateCreated, timeIn, scheduledDate, note) VALUES ({customer}, {a.Queue1}, 1, 5, {a.Me}, NOW(), NOW(), CURDATE(), 'Bring papers')");
            // Its service row (ordinal 1) supplies the Deposit name shown beside the customer.
            Db.Exec($"INSERT INTO tblRequest_Service (requestID, serviceID, ordinal, serviceDescOvrd) VALUES ({requestID}, {a.ServiceA}, 1, '')");
            // RefreshAppointments re-reads the list, since the rows were inserted after the page
            // loaded.
            c.PostBack("RefreshAppointments");
            Assert.Contains($"<td>Ann {last}</td><td>Deposit {a.Tag}</td>", c.Html);
            // The surname must also appear, as a whole element, inside the lstAppt grid.
            Assert.Contains(">" + last + "<", c.Html.Substring(c.Html.IndexOf("id=\"ctl00_MainContent_lstAppt\"")));

            // The view button fills the read-only dialog fields and puts OpenRequestForView() into
            // the page script.
            Image(c, "lstAppointments", "cmdViewAppt", "Ann " + last);
            Assert.Equal("Ann " + last, c.Text("mod_view_name"));
            Assert.Equal("Bring papers", c.Text("mod_view_comments"));
            Assert.Contains("OpenRequestForView()", c.Html);

            Image(c, "lstAppointments", "cmdEditAppt", "Ann " + last);
            // Editing leaves the lobby: the first recorded redirect goes to the appointment editor
            // with ret=true, so Lobby.aspx is loaded again before the check-in.
            Assert.Equal($"/Appointments.aspx?action=edit&id={requestID}&ret=true", c.Redirects[0]);

            c.Get("/Lobby.aspx");
            // Check-in is a command in the same row, so Row is asked for cmdCheckIn's index.
            Event(c, "lstAppointments", "cmdCheckIn$" + Row(c, "lstAppointments", "Ann " + last, "cmdCheckIn"));
            NoError(c);
            Assert.Equal(0, Status(requestID));
            // Checking in adds the request to tblRequest_Queue and emits the alert call with the
            // agent, location 1, the request ID and the customer's name.
            Assert.NotNull(Db.Scalar($"SELECT requestID FROM tblRequest_Queue WHERE requestID = {requestID}"));
            Assert.Contains($"sendAppointmentCheckInAlert({a.Me},1,{requestID},'Ann {last}',2)", c.Html);
            Assert.Contains("Ann " + last, c.Html.Substring(c.Html.IndexOf("id=\"ctl00_MainContent_lstPending\"")));
        }

        [Fact]
        public void RequestsAreViewedAndEditedPendingAndInService()
        {
            var a = new Agent(site); var c = a.C;
            int served = CheckIn(c, "Ivy", "Served" + a.Tag, a.Queue1, a.ServiceA);
            int waiting = CheckIn(c, "Wes", "Waiting" + a.Tag, a.Queue1, a.ServiceB);
            // Set directly: the note is read back in the view dialog, and the scheduledDate is
            // checked at the end to show that the supervisor's edit keeps it.
            Db.Exec($"UPDATE tblRequest SET scheduledDate = '2020-02-02 10:00', note = 'Needs coins' WHERE requestID = {waiting}");
            // Taking Ivy puts her in service while Wes stays in the pending work list.
            Take(c, "Ivy Served" + a.Tag);
            // viewRequest opens the read-only dialog for a pending row without taking it.
            Event(c, "lstPendingQueueWork", "viewRequest$" + Row(c, "lstPendingQueueWork", "Wes Waiting" + a.Tag, "viewRequest"));
            Assert.Equal(waiting.ToString(), c.Text("mod_view_requestID"));
            Assert.Equal("Needs coins", c.Text("mod_view_comments"));

            // the in-service request: who served it, when, completed
            c.Get("/Lobby.aspx");
            Image(c, "lstInService", "cmdEditInService", "Ivy Served" + a.Tag);
            Assert.Contains("openRequest('Edit In-Service Request')", c.Html);
            // InServiceStatus posts back on change; 2 is the status the request then carries, the
            // same one completing gives.
            Event(c, "InServiceStatus", "", "InServiceStatus", "2");
            // Date and 12-hour time are posted as separate fields; the ticket stores them
            // combined, so 9:15 AM and 9:40 AM come back as 09:15 and 09:40 on the posted day.
            c.PostBack("cmdSubmit", F("InServiceDateSeen", "01/15/2026", "InServiceTimeSeen", "9:15 AM", "InServiceDateOut", "01/15/2026", "InServiceTimeOut", "9:40 AM"));
            NoError(c);
            Assert.Equal(2, Status(served));
            Assert.Equal(new DateTime(2026, 1, 15, 9, 15, 0), Convert.ToDateTime(LastTicket(served, "timeSeen")));
            Assert.Equal(new DateTime(2026, 1, 15, 9, 40, 0), Convert.ToDateTime(LastTicket(served, "timeOut")));

            // a supervisor edits the pending one by its link; without an ID it is refused
            var s = new Agent(site, level: 4, permissions: new[] { 9 }).C;
            // Without id the edit is refused with the page's message; with a valid id the edit
            // dialog opens.
            s.Get("/Lobby.aspx?action=edit");
            Assert.Contains("Could not edit request.  ID was not provided or is invalid", s.Html);
            s.Get($"/Lobby.aspx?action=edit&id={waiting}");
            Assert.Contains("openRequest('Edit Request')", s.Html);
            // Moving to Loans needs one of its services, hence ServiceC, which belongs to Queue2.
            Event(s, "lstQueue", "", "lstQueue", a.Queue2 + "|0");
            s.PostBack("cmdSubmit", F("lstService", a.ServiceC.ToString(), "ctl00$MainContent$notes", "Moved to loans"));
            NoError(s);
            // After the move the request is still waiting (status 0), now in Queue2 with the new
            // note, and scheduledDate is untouched.
            var row = Db.Query($"SELECT status, queueID, note, scheduledDate FROM tblRequest WHERE requestID = {waiting}").Rows[0];
            Assert.Equal(0, Convert.ToInt32(row["status"]));
            Assert.Equal(a.Queue2, Convert.ToInt32(row["queueID"]));
            Assert.Equal("Moved to loans", row["note"]);
            Assert.Equal(new DateTime(2020, 2, 2, 10, 0, 0), Convert.ToDateTime(row["scheduledDate"]));
        }

        [Fact]
        public void CustomerTabsShowHistoryNotesDuplicatesAndCrossSell()
        {
            var a = new Agent(site); var c = a.C;
            string last = "History" + a.Tag;
            int customer = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName, status) VALUES ('Hank', '{last}', 1)");
            // A second Hank with middle name Q; the doubled braces give literal JSON braces in the
            // interpolated string, so this record carries a TicklerMessage the tab should show and
            // makes DupesFoundPanel appear.
            Db.Exec($"INSERT INTO tblCustomer (firstName, middleName, lastName, status, extData) VALUES ('Hank', 'Q', '{last}', 1, '{{\"TicklerMessage\":\"Same man? {a.Tag}\"}}')");
            // Seven completed visits (status 2), i days ago, each with an Other service (ID -1)
            // described as Visit i and a ticket commented Note i.
            for (int i = 1; i <= 7; i++)
            {
                int r = Db.Exec($"INSERT INTO tblRequest (customerID, queueID, locationID, status, timeIn) VALUES ({customer}, {a.Queue1}, 1, 2, NOW() - INTERVAL {i} DAY)");
                Db.Exec($"INSERT INTO tblRequest_Service (requestID, serviceID, ordinal, serviceDescOvrd) VALUES ({r}, -1, 1, 'Visit {i}')");
                Db.Exec($"INSERT INTO tblRequestTicket (requestID, queueID, userID, timeSeen, timeOut, comments, ticketAction) VALUES ({r}, {a.Queue1}, {a.Me}, NOW() - INTERVAL {i} DAY, NOW() - INTERVAL {i} DAY, 'Note {i}', 1)");
            }
            // A lookup row in table 12 that the cross-sell tab is expected to list.
            Db.Exec($"INSERT INTO tblLUT (lutTableID, itemName, itemValue, itemStatus) VALUES (12, 'Card {a.Tag}', '', 1)");

            // Hank is checked in again by search and the first result, then taken, which opens the
            // customer tabs.
            c.PostBack("cmdCreate");
            c.PostBack("cmdSearch", F("searchString", "Hank " + last));
            Event(c, "lstCustomers", "selectCustomer$0");
            Event(c, "lstQueue", "", "lstQueue", a.Queue1 + "|0");
            c.PostBack("cmdSubmit", F("lstService", a.ServiceA.ToString()));
            Take(c, "Hank " + last);
            NoError(c);
            // History runs newest first over pages: Visit 1, one day ago, is on page one and Visit
            // 6 only on page two; the notes tab likewise shows Note 5 at first and Note 7 after
            // paging.
            Assert.Contains("<td>Visit 1</td>", c.Html);
            Assert.DoesNotContain("<td>Visit 6</td>", c.Html);
            Assert.Contains("<td>Note 5</td>", c.Html);
            Assert.Contains($"<td>Same man? {a.Tag}</td>", c.Html);
            Assert.NotNull(c.Text("DupesFoundPanel"));
            Assert.Contains($"<td>Card {a.Tag}</td>", c.Html);

            // Page$N is the grid's paging postback argument, with N counting from 1.
            Event(c, "lstCustomerHistory", "Page$2");
            Assert.Contains("<td>Visit 6</td>", c.Html);
            Event(c, "lstClosingNotes", "Page$2");
            Assert.Contains("<td>Note 7</td>", c.Html);
        }

        [Fact]
        public void CustomerRecordIsEditedWithNotApplicableAndCustomFields()
        {
            var a = new Agent(site); var c = a.C;
            // Type 4 as in CheckInSavesADropDownCustomField, but on screen 6 and with plain
            // bar-separated values instead of JSON.
            int field = Db.Exec($"INSERT INTO tblCustomField (fieldName, fieldType, screenID, enabled, fieldValues) VALUES ('Tier {a.Tag}', 4, 6, 1, 'Gold|Silver')");
            // The field and the lookup rule affect every session, so finally disables and deletes
            // them even when an assertion fails.
            try
            {
                int requestID = CheckIn(c, "Edna", "Edit" + a.Tag, a.Queue1, a.ServiceA);
                Take(c, "Edna Edit" + a.Tag);
                // The update link of the first row opens the #Customer modal.
                Event(c, "lnkUpdateRecord0");
                Assert.Contains("showModal('#Customer')", c.Html);
                // A custom field posts under cf plus its field ID.
                c.PostBack("cmdSaveCustomer", F("update_city", "Springfield", "cf" + field, "Silver"));
                Assert.Contains("Customer information has been updated.", c.Html);
                int customer = Convert.ToInt32(Db.Scalar($"SELECT customerID FROM tblRequest WHERE requestID = {requestID}"));
                Assert.Equal("Springfield", Db.Scalar($"SELECT city FROM tblCustomer WHERE customerID = {customer}"));
                // Here relationID is the customer, whereas the check-in field's value is tied to
                // the request.
                Assert.Equal("Silver", Db.Scalar($"SELECT fieldValue FROM tblCustomField_Value WHERE fieldID = {field} AND relationID = {customer}"));

                // a date of birth is required (N/A allowed): the check-out is refused until the record says N/A; the
                // record's custom fields are kept
                Db.Exec("INSERT INTO tblLUT (lutTableID, itemName, itemValue, itemStatus, extDesc) VALUES (25, '', '', 1, '[{\"Field\":2,\"Condition\":1,\"HideField\":false,\"AllowNA\":true}]')");
                // Reloaded after the rule is inserted and before completing.
                c.Get("/Lobby.aspx");
                // With no DOB and no N/A the check-out is refused: the request stays in service
                // (status 1) and the naDOB box is offered.
                c.PostBack("cmdComplete", F("ctl00$MainContent$comments", "Done"));
                Assert.Equal(1, Status(requestID));
                Assert.Contains("ctl00$MainContent$naDOB", c.Html);
                // Checks naDOB through an auto-postback whose event target is the box itself,
                // posted as on.
                c.PostBack(null, F("__EVENTTARGET", "ctl00$MainContent$naDOB", "ctl00$MainContent$naDOB", "on"));
                // Saved without the cf field; the Silver value must still be there afterwards.
                c.PostBack("cmdSaveCustomer");
                Assert.True(Convert.ToBoolean(Db.Scalar($"SELECT naDOB FROM tblCustomer WHERE customerID = {customer}")));
                Assert.Equal("Silver", Db.Scalar($"SELECT fieldValue FROM tblCustomField_Value WHERE fieldID = {field} AND relationID = {customer}"));
                // With N/A saved, the same completion now succeeds and gives status 2.
                c.PostBack("cmdComplete", F("ctl00$MainContent$comments", "Done"));
                NoError(c);
                Assert.Equal(2, Status(requestID));
            }
            finally
            {
                // Removes every table-25 row, not just this one, and disables the field instead of
                // deleting it.
                Db.Exec("DELETE FROM tblLUT WHERE lutTableID = 25");
                Db.Exec($"UPDATE tblCustomField SET enabled = 0 WHERE fieldID = {field}");
            }
        }

        [Fact]
        public void FlaggedCustomerShowsTheAlertAndTheRecords()
        {
            var a = new Agent(site); var c = a.C;
            // A restricted-access row with the same first and last name as the customer checked in
            // next; Dan gets two such rows.
            Db.Exec($"INSERT INTO tblRestrictedAccess (firstName, lastName, instructions, comments) VALUES ('Fred', 'Flag{a.Tag}', 'Call security', 'Banned')");
            Db.Exec($"INSERT INTO tblRestrictedAccess (firstName, lastName, instructions) VALUES ('Dan', 'Twice{a.Tag}', 'Watch one'), ('Dan', 'Twice{a.Tag}', 'Watch two')");
            CheckIn(c, "Fred", "Flag" + a.Tag, a.Queue1, a.ServiceA);
            // The check-in page warns that a flagged customer is waiting.
            Assert.Contains("A flagged customer is waiting", c.Html);
            // One matching record opens the single view (#ral-view); two open the list
            // (#ral-list-view), where viewRecord$1 shows the second record.
            Image(c, "lstPending", "cmdFlag", "Fred Flag" + a.Tag);
            Assert.Contains("showModal('#ral-view')", c.Html);
            Assert.Equal("Call security", c.Text("ralInstructions"));

            CheckIn(c, "Dan", "Twice" + a.Tag, a.Queue1, a.ServiceA);
            Image(c, "lstPending", "cmdFlag", "Dan Twice" + a.Tag);
            Assert.Contains("showModal('#ral-list-view')", c.Html);
            Event(c, "lstRARecords", "viewRecord$1");
            Assert.Equal("Watch two", c.Text("ralInstructions"));
        }

        [Fact]
        public void CardSwipeFillsANewCheckIn()
        {
            var a = new Agent(site); var c = a.C;
            // "4" plus nine random digits (Next's upper bound is exclusive) plus six fixed digits
            // gives sixteen digits, new on each run, so the customer can be found by
            // internalCustomerID alone.
            string pan = "4" + new Random().Next(100000000, 999999999) + "123456";
            // Upper case, to match the name as read from the card.
            string last = "SWIPE" + a.Tag.ToUpper();
            // The reader's keystrokes: a %B track with SURNAME/FIRST between carets, then a
            // ;number=...? track; an unknown card gives No match found.
            c.PostBack("doWedgeCapture", F("wedgeInput", $"%B{pan}^{last}/CARL^2512101?;{pan}=2512101?"));
            Assert.Contains("No match found", c.Html);
            // The new-customer form starts from the swipe, so only queue and service are posted;
            // the stored name comes out as first name then surname.
            c.PostBack("cmdNewcustomer");
            Event(c, "lstQueue", "", "lstQueue", a.Queue1 + "|0");
            c.PostBack("cmdSubmit", F("lstService", a.ServiceA.ToString()));
            NoError(c);
            Assert.Equal("CARL " + last, Db.Scalar($"SELECT CONCAT(firstName, ' ', lastName) FROM tblCustomer WHERE internalCustomerID = '{pan}'"));

            // the card of a known customer finds it; an empty read and a track without a name are refused
            c.PostBack("doWedgeCapture", F("wedgeInput", $";{pan}=2512101?"));
            Assert.Contains(">CARL " + last + "<", c.Html);
            c.PostBack("doWedgeCapture", F("wedgeInput", ""));
            Assert.Contains("Card Not Read", c.Html);
            // A name field with no SURNAME/FIRST slash is rejected with the page's error.
            c.PostBack("doWedgeCapture", F("wedgeInput", $"%B{pan}^NONAME^2512?"));
            Assert.Contains("An error has occurred", c.Html);
        }

        [Fact]
        public void CallOutIsRepeatedAndCustomerAndQueueMembersAreNotified()
        {
            // Sets SMTP only where none is configured, leaving an existing server alone.
            Db.Exec("UPDATE tblSystemData SET smtpServer = 'localhost', smtpSender = 'lobbycentral@localhost' WHERE smtpServer = ''");
            // Customer and queue notifications and the SMS settings are on while the agent is
            // created; finally switches them off even if creation fails, so other tests see them
            // off.
            Db.Exec("UPDATE tblSystemData SET allowCustomerNotification = 1, sendQueueUpdateEmail = 1, twilioPhoneNumber = '5550001111', twilioAccountSID = 'AC1', twilioToken = 'secret'");
            Agent a;
            try { a = new Agent(site); }
            finally { Db.Exec("UPDATE tblSystemData SET allowCustomerNotification = 0, sendQueueUpdateEmail = 0, twilioPhoneNumber = '', twilioAccountSID = '', twilioToken = ''"); }
            var c = a.C;
            // A second user in Loans with an e-mail address, to receive the queue update when Sue
            // checks into Loans.
            int mate = Db.Exec($"INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate, email) VALUES ('m{a.Tag}', SHA2('pw', 256), 'Mate', '{a.Tag}', 1, 0, 1, NOW(), 'mate{a.Tag}@example.com')");
            Db.Exec($"INSERT INTO tblUserQueue (userID, queueID) VALUES ({mate}, {a.Queue2})");
            // The carrier's lookup ID from table 1, posted as the mobile provider.
            string carrier = Convert.ToString(Db.Scalar("SELECT lutID FROM tblLUT WHERE lutTableID = 1 AND itemName = 'Verizon'"));

            c.PostBack("cmdCreate");
            c.PostBack("cmdSearch", F("searchString", ""));
            Event(c, "lstQueue", "", "firstName", "Sue", "lastName", "Sms" + a.Tag, "lstQueue", a.Queue2 + "|0");
            c.PostBack("cmdSubmit", F("firstName", "Sue", "lastName", "Sms" + a.Tag, "lstService", a.ServiceC.ToString(),
                "ctl00$MainContent$sendSMS", "on", "mobileNumber", "555-123-4567", "mobileProvider", carrier));
            NoError(c);
            // Mails arrive asynchronously, so Wait polls for the one to the mate that names Loans.
            Assert.NotNull(Wait(() => site.Mails().FirstOrDefault(m => m.Contains($"To: mate{a.Tag}@example.com") && m.Contains($"has checked into Loans {a.Tag}"))));

            // Taking Sue sends her the ready message; the line read from sent.txt is tab-separated
            // from number, to number and text, with 555-123-4567 turned into +15551234567.
            Take(c, "Sue Sms" + a.Tag);
            string sent = Path.Combine(site.WebRoot, "App_Data/twilio/sent.txt");
            Assert.Equal($"5550001111\t+15551234567\tWe are ready to assist you! Please report to Agent {a.Tag}.",
                Wait(() => File.Exists(sent) ? File.ReadAllLines(sent).FirstOrDefault(l => l.Contains("Agent " + a.Tag)) : null));

            // repeatAlert sends the call-out again: the page confirms it and emits
            // sendQueueUpdateAlert for Loans at location 1 with the customer and agent names.
            c.PostBack("repeatAlert");
            Assert.Contains("Notification sent to QMonitor", c.Html);
            Assert.Contains($"sendQueueUpdateAlert({a.Queue2},1,", c.Html);
            Assert.Contains($"'Sue Sms{a.Tag}','Agent {a.Tag}'", c.Html);
        }

        /// <summary>
        /// Page methods are called with an empty JSON object; the property makes new content on
        /// each read.
        /// </summary>
        static StringContent Json => new StringContent("{}", Encoding.UTF8, "application/json");

        [Fact]
        public void PageMethodsAnswerTheAgentsUpdateSettings()
        {
            var a = new Agent(site); var c = a.C;
            // Sets the two values, then logs in again before the page methods are asked.
            Db.Exec($"UPDATE tblUser SET notificationMethod = 1, pullIntervalInMS = 15000 WHERE userID = {a.Me}");
            c.Get("/Login.aspx");
            c.PostBack("cmdSubmit", F("login_username", "a" + a.Tag, "login_password", "pw", "lstLocations", "1"));
            // Page-method answers come wrapped in a d property, here as strings.
            Assert.Equal("{\"d\":\"1\"}", c.Post("/Lobby.aspx/GetNotificationMethod", Json));
            Assert.Equal("{\"d\":\"15000\"}", c.Post("/Lobby.aspx/GetPullInterval", Json));
        }
    }
}
