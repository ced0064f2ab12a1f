/*
 * Sets up and checks the lobby page. LobbyData creates the run-wide system settings, a counter and
 * a second agent once, lazily; each Agent inserts its own queues, services and user, joins them
 * and logs in through Login.aspx, so every test starts on Lobby.aspx with rows no other test uses.
 * LobbyTests holds the posting and reading helpers shared with LobbyMoreTests and tests check-in,
 * serving, service changes and the ticket actions, reading results back from the database. Request
 * status is 0 after check-in, 1 once taken, 2 after completing and 3 after abandoning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LobbyCentral.Tests.Site;
using Xunit;

namespace LobbyCentral.Tests.Lobby
{
    /// <summary>
    /// The lobby's shared data: the system in Router mode with queue joining, a counter at the seed location and
    /// "Other Agent", available there.
    /// </summary>
    public static class LobbyData
    {
        /// <summary>
        /// Six hex characters of a new GUID, shared by the run-wide rows so their names differ from
        /// other runs'.
        /// </summary>
        public static readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// Lazy runs the setup once, on first use of Counter or OtherAgent; its default mode also
        /// lets only one of several concurrent first uses run it.
        /// </summary>
        static readonly Lazy<int[]> ids = new Lazy<int[]>(() =>
        {
            // System-wide: these settings hold for every test on the shared database from here on.
            Db.Exec("UPDATE tblSystemData SET operationMode = 3, usersJoinQueue = 1, useMultiCustomerTicketHandling = 0, breakDownServices = 1");
            int counter = Db.Exec($"INSERT INTO tblCounter (counterName, locationID, status) VALUES ('Window {Tag}', 1, 1)");
            // Every test user's password is pw, stored as the database's SHA2('pw', 256) value.
            int other = Db.Exec($"INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate) VALUES ('other{Tag}', SHA2('pw', 256), 'Other', 'Agent{Tag}', 1, 0, 1, NOW())");
            // Status 1 at location 1, the status an agent returns to after completing, so this
            // agent can be chosen in the hand-over test.
            Db.Exec($"INSERT INTO tblUserStatus (userID, locationID, statusID, activityTimestamp) VALUES ({other}, 1, 1, NOW())");
            return new[] { counter, other };
        });
        public static int Counter => ids.Value[0];
        public static int OtherAgent => ids.Value[1];
    }

    /// <summary>
    /// An agent logged in at the seed location (the client is on Lobby.aspx), member of its own two queues there:
    /// Tellers (services Deposit and Withdrawal, with Other Agent too) and Loans (Mortgage).
    /// </summary>
    public class Agent
    {
        public readonly SiteClient C;
        /// <summary>
        /// Eight hex characters, different per agent, put into every name it creates so each test
        /// finds its own rows.
        /// </summary>
        public readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly int Me, Queue1, Queue2, ServiceA, ServiceB, ServiceC;

        /// <summary>
        /// Both stay 0 unless the agent was made with workQueue.
        /// </summary>
        public readonly int WorkQueue, WorkService;

        /// <param name="workQueue">also a member of a work queue of its own (service Callback)</param>
        /// <param name="level">its UserLevelType</param>
        /// <param name="permissions">its permission ids</param>
        public Agent(SiteHost site, bool workQueue = false, int level = 0, params int[] permissions)
        {
            // queueType 0 at location 1, the seed location the agent logs in to.
            Queue1 = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Tellers {Tag}', 0, 1, 1)");
            Queue2 = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Loans {Tag}', 0, 1, 1)");
            ServiceA = Service("Deposit", Queue1);
            ServiceB = Service("Withdrawal", Queue1);
            ServiceC = Service("Mortgage", Queue2);
            // The login is a plus Tag with password pw; level is stored as userLevel.
            Me = Db.Exec($"INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate) VALUES ('a{Tag}', SHA2('pw', 256), 'Agent', '{Tag}', 1, {level}, 1, NOW())");
            Db.Exec($"INSERT INTO tblUserLocation (userID, locationID) VALUES ({Me}, 1)");
            // Touching LobbyData.OtherAgent here runs the one-time system setup before this agent
            // logs in, and makes the other agent a Tellers member too.
            Db.Exec($"INSERT INTO tblUserQueue (userID, queueID) VALUES ({Me}, {Queue1}), ({Me}, {Queue2}), ({LobbyData.OtherAgent}, {Queue1})");
            if (workQueue)
            {
                WorkQueue = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Calls {Tag}', 1, 1, 1)");
                WorkService = Service("Callback", WorkQueue);
                Db.Exec($"INSERT INTO tblUserQueue (userID, queueID) VALUES ({Me}, {WorkQueue})");
            }
            // Each permission ID becomes its own tblUserPermission row.
            foreach (int permission in permissions)
                Db.Exec($"INSERT INTO tblUserPermission (userID, permissionID) VALUES ({Me}, {permission})");
            // A new client per agent keeps sessions apart; the login must end on Lobby.aspx or the
            // constructor fails.
            C = site.NewClient();
            C.Get("/Login.aspx");
            C.PostBack("cmdSubmit", new Dictionary<string, string> { { "login_username", "a" + Tag }, { "login_password", "pw" }, { "lstLocations", "1" } });
            Assert.EndsWith("/Lobby.aspx", C.Location.AbsolutePath);
        }

        /// <summary>
        /// Names the service name plus Tag, with notes "name help" that the help card later shows,
        /// and links it to the queue.
        /// </summary>
        int Service(string name, int queueID)
        {
            int id = Db.Exec($"INSERT INTO tblService (serviceName, notes, status) VALUES ('{name} {Tag}', '{name} help', 1)");
            Db.Exec($"INSERT INTO tblQueueService (queueID, serviceID) VALUES ({queueID}, {id})");
            return id;
        }
    }

    /// <summary>
    /// Tests in the Site collection share the LicensedSite fixture and, as one xUnit collection, do
    /// not run in parallel with each other.
    /// </summary>
    [Collection("Site")]
    public class LobbyTests
    {
        readonly SiteHost site;
        public LobbyTests(LicensedSite site) { this.site = site; }

        /// <summary>
        /// Builds form fields from alternating names and values; an odd count throws on the missing
        /// value, and a repeated name keeps its last value.
        /// </summary>
        internal static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        // a grid or list event as __doPostBack raises it (row clicks, AutoPostBack lists, link buttons)
        internal static string Event(SiteClient c, string control, string argument = "", params string[] fields)
        {
            var d = F(fields);
            // Controls sit under the master page's MainContent, hence the ctl00$MainContent$
            // prefix; fields may carry the control's own new value, as lstQueue does.
            d["__EVENTTARGET"] = "ctl00$MainContent$" + control;
            d["__EVENTARGUMENT"] = argument;
            return c.PostBack(null, d);
        }

        internal static void NoError(SiteClient c)
        {
            // Captures the error text up to the next double quote; Value is empty when there is
            // none.
            string error = Regex.Match(c.Html, "An error has occurred[^\"]*").Value;
            if (error != "") Assert.Fail(error);
        }

        /// <summary>Checks in a new walk-in through the form; returns the request ID</summary>
        internal static int CheckIn(SiteClient c, string first, string last, int queueID, int serviceID)
        {
            // The form is opened and searched (empty text gives the New Customer form), and the
            // lstQueue change is posted with the names before cmdSubmit, which needs the service
            // list that change fills.
            c.PostBack("cmdCreate");
            c.PostBack("cmdSearch", F("searchString", ""));
            Event(c, "lstQueue", "", "firstName", first, "lastName", last, "lstQueue", queueID + "|0");
            c.PostBack("cmdSubmit", F("firstName", first, "lastName", last, "lstService", serviceID.ToString()));
            NoError(c);
            // Found by surname alone, so callers pass a surname unique to the agent; a surname
            // used twice would give whichever row Scalar reads first.
            return Convert.ToInt32(Db.Scalar($"SELECT R.requestID FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}'"));
        }

        /// <summary>Takes the waiting customer of that name from the pending list (the row click)</summary>
        internal static void Take(SiteClient c, string name)
        {
            // Cuts the page just before the name and searches backwards, so the command found is
            // the nearest one above the name, which is in its own row.
            string html = c.Html.Substring(0, c.Html.IndexOf(">" + name + "<"));
            string row = Regex.Match(html, "cmdSelectCustomer\\$(\\d+)", RegexOptions.RightToLeft).Groups[1].Value;
            Event(c, "lstPending", "cmdSelectCustomer$" + row);
        }

        internal static string Wait(Func<string> read)
        {
            // Retries up to 50 times at 100 ms, about five seconds, while read gives null or
            // empty, then reads once more; a value that never appears comes back null or empty for
            // the caller's assertion.
            for (int i = 0; i < 50 && string.IsNullOrEmpty(read()); i++) System.Threading.Thread.Sleep(100);
            return read();
        }

        internal static int Status(int requestID) => Convert.ToInt32(Db.Scalar($"SELECT status FROM tblRequest WHERE requestID = {requestID}"));

        /// <summary>
        /// Newest ticket by ticketID; the column name goes into the SQL as given.
        /// </summary>
        internal static string LastTicket(int requestID, string column) =>
            Convert.ToString(Db.Scalar($"SELECT {column} FROM tblRequestTicket WHERE requestID = {requestID} ORDER BY ticketID DESC LIMIT 1"));

        /// <summary>
        /// Agent status at location 1: 1 when free and 2 while serving, as the tests below show.
        /// </summary>
        static int AgentStatus(int userID) => Convert.ToInt32(Db.Scalar($"SELECT statusID FROM tblUserStatus WHERE userID = {userID} AND locationID = 1"));

        [Fact]
        public void OpenLobbyShowsQueuesCountsListsAndCounter()
        {
            var a = new Agent(site); var c = a.C; int me = a.Me;
            NoError(c);
            Assert.Contains($"Tellers {a.Tag}", c.Html);
            Assert.Contains($"Loans {a.Tag}", c.Html);
            Assert.Contains("id=\"ctl00_MainContent_lstPending\"", c.Html);
            Assert.Contains("No one is being served", c.Html);
            // A new agent has no counter yet, so the default name shows, at the seed location.
            Assert.Equal("Default Assignment", c.Text("counterName"));
            Assert.Equal("Main Branch", c.Text("locationName"));
        }

        [Fact]
        public void CheckInWalkInPutsTheRequestInTheQueue()
        {
            var a = new Agent(site); var c = a.C; int me = a.Me;
            c.PostBack("cmdCreate");
            // A name nobody has gives No match found; an empty search then opens the blank New
            // Customer form.
            c.PostBack("cmdSearch", F("searchString", "Nobody Here" + a.Tag));
            Assert.Contains("No match found", c.Html);
            c.PostBack("cmdSearch", F("searchString", ""));
            Assert.Contains("New Customer", c.Text("lblCustomer"));
            Assert.Contains("ctl00$MainContent$firstName", c.Html);

            string last = "Walkin" + a.Tag;
            int requestID = CheckIn(c, "Wanda", last, a.Queue2, a.ServiceC);
            Assert.Equal(0, Status(requestID));
            Assert.Equal(a.Queue2, Convert.ToInt32(Db.Scalar($"SELECT queueID FROM tblRequest_Queue WHERE requestID = {requestID}")));
            Assert.Contains("Wanda " + last, c.Html);
            // The Loans row's count cell, right after the queue link, must now be at least 1.
            Assert.Matches($"Loans {a.Tag}</a></td><td>[1-9]", c.Html);

            // an existing customer is found by name and checked in again
            c.PostBack("cmdCreate");
            // The same surname is searched, the first result selected and queued again in Tellers,
            // giving the customer two requests.
            c.PostBack("cmdSearch", F("searchString", "Wanda " + last));
            Event(c, "lstCustomers", "selectCustomer$0");
            Assert.Equal("Wanda " + last, c.Text("lblCustomer"));
            Event(c, "lstQueue", "", "lstQueue", a.Queue1 + "|0");
            c.PostBack("cmdSubmit", F("lstService", a.ServiceA.ToString()));
            NoError(c);
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}'")));
        }

        [Fact]
        public void CheckInSavesADropDownCustomField()
        {
            var a = new Agent(site); var c = a.C;
            // Drop-down type 4 on screen 1; the doubled braces give a JSON value whose FieldValues
            // lists First and Repeat.
            int field = Db.Exec($"INSERT INTO tblCustomField (fieldName, fieldType, screenID, enabled, fieldValues) VALUES ('Visit {a.Tag}', 4, 1, 1, '{{\"FieldValues\":\"First|Repeat\"}}')");
            try
            {
                c.PostBack("cmdCreate");
                c.PostBack("cmdSearch", F("searchString", ""));
                Event(c, "lstQueue", "", "firstName", "Dora", "lastName", "Drop" + a.Tag, "lstQueue", a.Queue1 + "|0");
                c.PostBack("cmdSubmit", F("lstService", a.ServiceA.ToString(), "cf" + field, "Repeat"));
                NoError(c);
                // The stored value hangs off the request (relationID = requestID), found through
                // the customer's unique surname.
                Assert.Equal("Repeat", Db.Scalar($"SELECT V.fieldValue FROM tblCustomField_Value V JOIN tblRequest R ON R.requestID = V.relationID JOIN tblCustomer C ON C.customerID = R.customerID WHERE V.fieldID = {field} AND C.lastName = 'Drop{a.Tag}'"));
            }
            finally
            {
                // Disabled in finally so later check-in forms in other tests no longer show it.
                Db.Exec($"UPDATE tblCustomField SET enabled = 0 WHERE fieldID = {field}");
            }
        }

        [Fact]
        public void ServeTakesThePendingCustomer()
        {
            var a = new Agent(site); var c = a.C; int me = a.Me;
            string last = "Serve" + a.Tag;
            int requestID = CheckIn(c, "Sam", last, a.Queue1, a.ServiceA);
            // Taking sets status 1, opens a ticket for this agent with timeSeen filled in, shows
            // the customer and service, and puts the agent at status 2.
            Take(c, "Sam " + last);
            NoError(c);
            Assert.Equal(1, Status(requestID));
            Assert.Equal(me.ToString(), LastTicket(requestID, "userID"));
            Assert.True(Convert.ToDateTime(Db.Scalar($"SELECT timeSeen FROM tblRequestTicket WHERE requestID = {requestID}")) > new DateTime(2000, 1, 1));
            Assert.Equal("Sam " + last, c.Text("custName"));
            Assert.Contains($"Deposit {a.Tag}", c.Html);
            Assert.Contains("showWorkRequest", c.Html);
            Assert.Equal(2, AgentStatus(me));
        }

        [Fact]
        public void AddAndChangeAServiceOnTheActiveRequest()
        {
            var a = new Agent(site); var c = a.C; int me = a.Me;
            int requestID = CheckIn(c, "Al", "Addservice" + a.Tag, a.Queue1, a.ServiceA);
            Take(c, "Al Addservice" + a.Tag);
            // lnkAddService shows the service list, which offers Withdrawal from the same queue.
            Event(c, "lnkAddService");
            Assert.Contains($"Withdrawal {a.Tag}", c.Html);
            c.PostBack("cmdAddService", F("lstAddServiceList", a.ServiceB.ToString()));
            NoError(c);
            // Ordered by ordinal: adding service B appends a second row and closes the first one
            // with a timeEnd.
            var services = Db.Query($"SELECT serviceID, timeEnd FROM tblRequest_Service WHERE requestID = {requestID} ORDER BY ordinal");
            Assert.Equal(2, services.Rows.Count);
            Assert.Equal(a.ServiceB, Convert.ToInt32(services.Rows[1]["serviceID"]));
            Assert.True(Convert.ToDateTime(services.Rows[0]["timeEnd"]) > new DateTime(2000, 1, 1));

            // the service's help card (its name links to it: the argument is its service ID)
            Event(c, "lstWorkedServices", "showHelp$" + a.ServiceB);
            NoError(c);
            Assert.Equal("Withdrawal help", c.Text("serviceNotes"));

            // change the second service to "Other"
            c.PostBack(null, F("ctl00$MainContent$lstWorkedServices$ctl03$cmdChangeService.x", "1", "ctl00$MainContent$lstWorkedServices$ctl03$cmdChangeService.y", "1"));
            // -1 is the Other entry, which takes free text in addServiceOther; the last row by
            // ordinal then carries Coins.
            Event(c, "lstAddServiceList", "", "lstAddServiceList", "-1");
            c.PostBack("cmdAddService", F("addServiceOther", "Coins"));
            NoError(c);
            Assert.Equal("Coins", Convert.ToString(Db.Scalar($"SELECT serviceDescOvrd FROM tblRequest_Service WHERE requestID = {requestID} ORDER BY ordinal DESC LIMIT 1")));
        }

        [Fact]
        public void CompleteClosesTheTicketAndFollowUpOpensANewCheckIn()
        {
            var a = new Agent(site); var c = a.C; int me = a.Me;
            int requestID = CheckIn(c, "Carl", "Complete" + a.Tag, a.Queue1, a.ServiceA);
            Take(c, "Carl Complete" + a.Tag);
            // Completing stores the comment on a ticket with action 1 and a timeOut, sets status
            // 2, frees the agent (status 1) and removes the queue row.
            c.PostBack("cmdComplete", F("ctl00$MainContent$comments", "All done"));
            NoError(c);
            Assert.Equal(2, Status(requestID));
            Assert.Equal("All done", LastTicket(requestID, "comments"));
            Assert.Equal("1", LastTicket(requestID, "ticketAction"));
            Assert.True(Convert.ToDateTime(LastTicket(requestID, "timeOut")) > new DateTime(2000, 1, 1));
            Assert.Equal(1, AgentStatus(me));
            Assert.Null(Db.Scalar($"SELECT requestID FROM tblRequest_Queue WHERE requestID = {requestID}"));

            // complete and open a follow-up (action 2): a new check-in for the same customer
            string last = "Followup" + a.Tag;
            int first = CheckIn(c, "Fay", last, a.Queue1, a.ServiceA);
            Take(c, "Fay " + last);
            // Action 2 completes the request and reopens the check-in form for the same customer;
            // the new request records the first one as originatingRequestID.
            c.PostBack("actionHandler", F("actionID", "2", "ctl00$MainContent$comments", "Sent to loans"));
            NoError(c);
            Assert.Equal(2, Status(first));
            Assert.Contains("openRequest", c.Html);
            Assert.Equal("Fay " + last, c.Text("lblCustomer"));
            Event(c, "lstQueue", "", "lstQueue", a.Queue2 + "|0");
            c.PostBack("cmdSubmit", F("lstService", a.ServiceC.ToString()));
            NoError(c);
            var follow = Db.Query($"SELECT R.requestID, R.queueID, R.originatingRequestID, R.status FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}' AND R.requestID <> {first}");
            Assert.Equal(1, follow.Rows.Count);
            Assert.Equal(first, Convert.ToInt32(follow.Rows[0]["originatingRequestID"]));
            Assert.Equal(a.Queue2, Convert.ToInt32(follow.Rows[0]["queueID"]));
        }

        [Fact]
        public void AbandonReassignReturnHandOverAndDelete()
        {
            // SMTP is set if none is configured, and notifyOnDelete is on only while the agent is
            // created.
            Db.Exec("UPDATE tblSystemData SET smtpServer = 'localhost', smtpSender = 'lobbycentral@localhost' WHERE smtpServer = ''");
            Db.Exec("UPDATE tblSystemData SET notifyOnDelete = 1");
            Agent a;
            try { a = new Agent(site); }
            finally { Db.Exec("UPDATE tblSystemData SET notifyOnDelete = 0"); }
            var c = a.C; int me = a.Me;
            // This address receives the deletion notice checked at the end.
            Db.Exec($"UPDATE tblUser SET email = 'del{a.Tag}@example.com' WHERE userID = {me}");

            int abandon = CheckIn(c, "Abe", "Abandon" + a.Tag, a.Queue1, a.ServiceA);
            Take(c, "Abe Abandon" + a.Tag);
            // Actions used here: 1 abandon (status 3, ticket action 4), 3 reassign (status 0,
            // action 2), 4 return (status 0, action 3), 5 hand over (action 7) and 6 delete.
            c.PostBack("actionHandler", F("actionID", "1"));
            Assert.Contains("abandon-request", c.Html);
            c.PostBack("submitAbandon", F("ctl00$MainContent$abandonReasonComment", "Left the branch"));
            NoError(c);
            Assert.Equal(3, Status(abandon));
            Assert.Equal("4", LastTicket(abandon, "ticketAction"));
            Assert.Equal("Left the branch", LastTicket(abandon, "comments"));

            int reassign = CheckIn(c, "Rita", "Reassign" + a.Tag, a.Queue1, a.ServiceA);
            Take(c, "Rita Reassign" + a.Tag);
            c.PostBack("actionHandler", F("actionID", "3"));
            // the same queue and service is refused with the page's message
            Event(c, "lstTransferQueue", "", "lstTransferQueue", a.Queue1 + "|0");
            c.PostBack("cmdTransferRequest", F("lstTransferService", a.ServiceA.ToString()));
            Assert.Contains("The queue and/or service must be different than the original", c.Html);
            Assert.Equal(1, Status(reassign));
            Event(c, "lstTransferQueue", "", "lstTransferQueue", a.Queue2 + "|0");
            c.PostBack("cmdTransferRequest", F("lstTransferService", a.ServiceC.ToString()));
            NoError(c);
            Assert.Equal(0, Status(reassign));
            Assert.Equal(a.Queue2, Convert.ToInt32(Db.Scalar($"SELECT queueID FROM tblRequest WHERE requestID = {reassign}")));
            Assert.Equal("2", LastTicket(reassign, "ticketAction"));

            int back = CheckIn(c, "Ben", "Return" + a.Tag, a.Queue1, a.ServiceA);
            Take(c, "Ben Return" + a.Tag);
            c.PostBack("actionHandler", F("actionID", "4"));
            NoError(c);
            Assert.Equal(0, Status(back));
            Assert.Equal("3", LastTicket(back, "ticketAction"));

            int hand = CheckIn(c, "Hal", "Handover" + a.Tag, a.Queue1, a.ServiceA);
            Take(c, "Hal Handover" + a.Tag);
            c.PostBack("actionHandler", F("actionID", "5"));
            Assert.Contains("Agent" + LobbyData.Tag, c.Html);
            string working = LastTicket(hand, "ticketAction");
            // An empty agent choice changes nothing: the newest ticket keeps its action.
            c.PostBack("transferToAgent", F("lstTransferAgent", ""));
            Assert.Equal(working, LastTicket(hand, "ticketAction"));
            // Handing over gives the newest ticket the other agent's userID.
            c.PostBack("transferToAgent", F("lstTransferAgent", LobbyData.OtherAgent.ToString()));
            NoError(c);
            Assert.Equal(LobbyData.OtherAgent.ToString(), LastTicket(hand, "userID"));
            Assert.Equal("7", LastTicket(hand, "ticketAction"));

            int delete = CheckIn(c, "Dee", "Delete" + a.Tag, a.Queue1, a.ServiceA);
            Take(c, "Dee Delete" + a.Tag);
            c.PostBack("actionHandler", F("actionID", "6"));
            NoError(c);
            // Delete removes the request row itself and frees the agent.
            Assert.Null(Db.Scalar($"SELECT requestID FROM tblRequest WHERE requestID = {delete}"));
            Assert.Equal(1, AgentStatus(me));
            // Mails are run through SystemTests.Decode before the notice to this agent is matched.
            Assert.Contains($"from queue Tellers {a.Tag}.", Wait(() => site.Mails().Select(SystemTests.Decode).FirstOrDefault(m => m.Contains($"To: del{a.Tag}@example.com") && m.Contains("permanently removed"))));
        }

        [Fact]
        public void StatusCounterAndQueueMembership()
        {
            var a = new Agent(site); var c = a.C; int me = a.Me;
            // Posting status 2 with a message stores statusID 6 and the text as customStatus;
            // clearing it sets 1 and an empty text.
            c.PostBack("cmdSubmitStatus", F("status", "2", "statusMsg", "Back at 3"));
            NoError(c);
            Assert.Equal(6, AgentStatus(me));
            Assert.Equal("Back at 3", Db.Scalar($"SELECT customStatus FROM tblUserStatus WHERE userID = {me}"));
            Event(c, "cmdClearStatus", "", "status", "0");
            Assert.Equal(1, AgentStatus(me));
            Assert.Equal("", Db.Scalar($"SELECT customStatus FROM tblUserStatus WHERE userID = {me}"));

            // Picks the run-wide counter, whose name then shows on the page.
            c.PostBack("submitCounter", F("lstCounters", LobbyData.Counter.ToString()));
            Assert.Equal($"Window {LobbyData.Tag}", c.Text("counterName"));

            // leave the second queue (row 1, Loans: "All" is row 0), then join it again
            Event(c, "lstQueues", "leaveQueue$1");
            Assert.Contains("You have left the", c.Html);
            Assert.Null(Db.Scalar($"SELECT userID FROM tblUserQueue WHERE userID = {me} AND queueID = {a.Queue2}"));
            Event(c, "lnkJoinQueue");
            c.PostBack("joinQueue", F("joinQueueList", a.Queue2.ToString()));
            Assert.Contains("You are now joined", c.Html);
            Assert.NotNull(Db.Scalar($"SELECT userID FROM tblUserQueue WHERE userID = {me} AND queueID = {a.Queue2}"));
        }
    }
}
