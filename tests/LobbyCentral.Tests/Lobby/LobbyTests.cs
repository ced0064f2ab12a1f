using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LobbyCentral.Tests.Site;
using Xunit;

namespace LobbyCentral.Tests.Lobby
{
    /// <summary>
    /// A site with the licensed state in place, two queues at the seed location (services A and B in the first,
    /// C in the second), a counter and "Other Agent", available at the location. Each test logs in its own agent.
    /// </summary>
    public class LobbyFixture : IDisposable
    {
        public readonly SiteHost Host;
        public readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        public readonly int Queue1, Queue2, ServiceA, ServiceB, ServiceC, Counter, OtherAgent;

        public LobbyFixture()
        {
            Db.Exec("UPDATE tblSystemData SET operationMode = 3, usersJoinQueue = 1, useMultiCustomerTicketHandling = 0, breakDownServices = 1");
            Queue1 = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Tellers {Tag}', 0, 1, 1)");
            Queue2 = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Loans {Tag}', 0, 1, 1)");
            ServiceA = Service("Deposit", Queue1);
            ServiceB = Service("Withdrawal", Queue1);
            ServiceC = Service("Mortgage", Queue2);
            Counter = Db.Exec($"INSERT INTO tblCounter (counterName, locationID, status) VALUES ('Window {Tag}', 1, 1)");
            OtherAgent = Db.Exec($"INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status) VALUES ('other{Tag}', SHA2('pw', 256), 'Other', 'Agent{Tag}', 1, 0, 1)");
            Db.Exec($"INSERT INTO tblUserQueue (userID, queueID) VALUES ({OtherAgent}, {Queue1})");
            Db.Exec($"INSERT INTO tblUserStatus (userID, locationID, statusID, activityTimestamp) VALUES ({OtherAgent}, 1, 1, NOW())");
            Host = new SiteHost();
        }

        int Service(string name, int queueID)
        {
            int id = Db.Exec($"INSERT INTO tblService (serviceName, notes, status) VALUES ('{name} {Tag}', '{name} help', 1)");
            Db.Exec($"INSERT INTO tblQueueService (queueID, serviceID) VALUES ({queueID}, {id})");
            return id;
        }

        /// <summary>A new agent in both queues, logged in at the seed location: the client is on Lobby.aspx</summary>
        public SiteClient Agent(out int userID)
        {
            string name = "agent" + Guid.NewGuid().ToString("N").Substring(0, 8);
            userID = Db.Exec($"INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status) VALUES ('{name}', SHA2('pw', 256), 'Agent', '{name}', 1, 0, 1)");
            Db.Exec($"INSERT INTO tblUserLocation (userID, locationID) VALUES ({userID}, 1)");
            Db.Exec($"INSERT INTO tblUserQueue (userID, queueID) VALUES ({userID}, {Queue1}), ({userID}, {Queue2})");
            SiteClient c = Host.NewClient();
            c.Get("/Login.aspx");
            c.PostBack("cmdSubmit", new Dictionary<string, string> { { "login_username", name }, { "login_password", "pw" }, { "lstLocations", "1" } });
            Assert.EndsWith("/Lobby.aspx", c.Location.AbsolutePath);
            return c;
        }

        public void Dispose() => Host.Dispose();
    }

    public class LobbyTests : IClassFixture<LobbyFixture>
    {
        readonly LobbyFixture f;
        public LobbyTests(LobbyFixture fixture) { f = fixture; }

        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        // a grid or list event as __doPostBack raises it (row clicks, AutoPostBack lists, link buttons)
        static string Event(SiteClient c, string control, string argument = "", params string[] fields)
        {
            var d = F(fields);
            d["__EVENTTARGET"] = "ctl00$MainContent$" + control;
            d["__EVENTARGUMENT"] = argument;
            return c.PostBack(null, d);
        }

        static void NoError(SiteClient c) => Assert.DoesNotContain("An error has occurred", c.Html);

        /// <summary>Checks in a new walk-in through the form; returns the request ID</summary>
        int CheckIn(SiteClient c, string first, string last, int queueID, int serviceID)
        {
            c.PostBack("cmdCreate");
            c.PostBack("cmdSearch", F("searchString", ""));
            Event(c, "lstQueue", "", "firstName", first, "lastName", last, "lstQueue", queueID + "|0");
            c.PostBack("cmdSubmit", F("firstName", first, "lastName", last, "lstService", serviceID.ToString()));
            NoError(c);
            return Convert.ToInt32(Db.Scalar($"SELECT R.requestID FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}'"));
        }

        /// <summary>Takes the first waiting customer of the pending list (the row click)</summary>
        static void Take(SiteClient c) => Event(c, "lstPending", "cmdSelectCustomer$0");

        static int Status(int requestID) => Convert.ToInt32(Db.Scalar($"SELECT status FROM tblRequest WHERE requestID = {requestID}"));

        static string LastTicket(int requestID, string column) =>
            Convert.ToString(Db.Scalar($"SELECT {column} FROM tblRequestTicket WHERE requestID = {requestID} ORDER BY ticketID DESC LIMIT 1"));

        static int AgentStatus(int userID) => Convert.ToInt32(Db.Scalar($"SELECT statusID FROM tblUserStatus WHERE userID = {userID} AND locationID = 1"));

        [Fact]
        public void OpenLobbyShowsQueuesCountsListsAndCounter()
        {
            var c = f.Agent(out int me);
            NoError(c);
            Assert.Contains($"Tellers {f.Tag}", c.Html);
            Assert.Contains($"Loans {f.Tag}", c.Html);
            Assert.Contains("id=\"ctl00_MainContent_lstPending\"", c.Html);
            Assert.Contains("No one is being served", c.Html);
            Assert.Equal("Default Assignment", c.Text("counterName"));
            Assert.Equal("Main Branch", c.Text("locationName"));
        }

        [Fact]
        public void CheckInWalkInPutsTheRequestInTheQueue()
        {
            var c = f.Agent(out int me);
            c.PostBack("cmdCreate");
            c.PostBack("cmdSearch", F("searchString", "Nobody Here" + f.Tag));
            Assert.Contains("No match found", c.Html);
            c.PostBack("cmdSearch", F("searchString", ""));
            Assert.Contains("New Customer", c.Text("lblCustomer"));
            Assert.Contains("ctl00$MainContent$firstName", c.Html);

            string last = "Walkin" + f.Tag;
            int requestID = CheckIn(c, "Wanda", last, f.Queue2, f.ServiceC);
            Assert.Equal(0, Status(requestID));
            Assert.Equal(f.Queue2, Convert.ToInt32(Db.Scalar($"SELECT queueID FROM tblRequest_Queue WHERE requestID = {requestID}")));
            Assert.Contains("Wanda " + last, c.Html);
            Assert.Matches($"Loans {f.Tag}</a></td><td>[1-9]", c.Html);

            // an existing customer is found by name and checked in again
            c.PostBack("cmdCreate");
            c.PostBack("cmdSearch", F("searchString", "Wanda " + last));
            Event(c, "lstCustomers", "selectCustomer$0");
            Assert.Equal("Wanda " + last, c.Text("lblCustomer"));
            Event(c, "lstQueue", "", "lstQueue", f.Queue1 + "|0");
            c.PostBack("cmdSubmit", F("lstService", f.ServiceA.ToString()));
            NoError(c);
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}'")));
        }

        [Fact]
        public void ServeTakesThePendingCustomer()
        {
            var c = f.Agent(out int me);
            string last = "Serve" + f.Tag;
            int requestID = CheckIn(c, "Sam", last, f.Queue1, f.ServiceA);
            Take(c);
            NoError(c);
            Assert.Equal(1, Status(requestID));
            Assert.Equal(me.ToString(), LastTicket(requestID, "userID"));
            Assert.True(Convert.ToDateTime(Db.Scalar($"SELECT timeSeen FROM tblRequestTicket WHERE requestID = {requestID}")) > new DateTime(2000, 1, 1));
            Assert.Equal("Sam " + last, c.Text("custName"));
            Assert.Contains($"Deposit {f.Tag}", c.Html);
            Assert.Contains("showWorkRequest", c.Html);
            Assert.Equal(2, AgentStatus(me));
        }

        [Fact]
        public void AddAndChangeAServiceOnTheActiveRequest()
        {
            var c = f.Agent(out int me);
            int requestID = CheckIn(c, "Al", "Addservice" + f.Tag, f.Queue1, f.ServiceA);
            Take(c);
            Event(c, "lnkAddService");
            Assert.Contains($"Withdrawal {f.Tag}", c.Html);
            c.PostBack("cmdAddService", F("lstAddServiceList", f.ServiceB.ToString()));
            NoError(c);
            var services = Db.Query($"SELECT serviceID, timeEnd FROM tblRequest_Service WHERE requestID = {requestID} ORDER BY ordinal");
            Assert.Equal(2, services.Rows.Count);
            Assert.Equal(f.ServiceB, Convert.ToInt32(services.Rows[1]["serviceID"]));
            Assert.True(Convert.ToDateTime(services.Rows[0]["timeEnd"]) > new DateTime(2000, 1, 1));

            // change the second service to "Other"
            c.PostBack(null, F("ctl00$MainContent$lstWorkedServices$ctl03$cmdChangeService.x", "1", "ctl00$MainContent$lstWorkedServices$ctl03$cmdChangeService.y", "1"));
            c.PostBack("cmdAddService", F("lstAddServiceList", "-1", "addServiceOther", "Coins"));
            NoError(c);
            Assert.Equal("Coins", Convert.ToString(Db.Scalar($"SELECT serviceDescOvrd FROM tblRequest_Service WHERE requestID = {requestID} ORDER BY ordinal DESC LIMIT 1")));
        }

        [Fact]
        public void CompleteClosesTheTicketAndFollowUpOpensANewCheckIn()
        {
            var c = f.Agent(out int me);
            int requestID = CheckIn(c, "Carl", "Complete" + f.Tag, f.Queue1, f.ServiceA);
            Take(c);
            c.PostBack("cmdComplete", F("comments", "All done"));
            NoError(c);
            Assert.Equal(2, Status(requestID));
            Assert.Equal("All done", LastTicket(requestID, "comments"));
            Assert.Equal("1", LastTicket(requestID, "ticketAction"));
            Assert.True(Convert.ToDateTime(LastTicket(requestID, "timeOut")) > new DateTime(2000, 1, 1));
            Assert.Equal(1, AgentStatus(me));
            Assert.Null(Db.Scalar($"SELECT requestID FROM tblRequest_Queue WHERE requestID = {requestID}"));

            // complete and open a follow-up (action 2): a new check-in for the same customer
            string last = "Followup" + f.Tag;
            int first = CheckIn(c, "Fay", last, f.Queue1, f.ServiceA);
            Take(c);
            c.PostBack("actionHandler", F("actionID", "2", "comments", "Sent to loans"));
            NoError(c);
            Assert.Equal(2, Status(first));
            Assert.Contains("openRequest", c.Html);
            Assert.Equal("Fay " + last, c.Text("lblCustomer"));
            Event(c, "lstQueue", "", "lstQueue", f.Queue2 + "|0");
            c.PostBack("cmdSubmit", F("lstService", f.ServiceC.ToString()));
            NoError(c);
            var follow = Db.Query($"SELECT R.requestID, R.queueID, R.originatingRequestID, R.status FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}' AND R.requestID <> {first}");
            Assert.Equal(1, follow.Rows.Count);
            Assert.Equal(first, Convert.ToInt32(follow.Rows[0]["originatingRequestID"]));
            Assert.Equal(f.Queue2, Convert.ToInt32(follow.Rows[0]["queueID"]));
        }

        [Fact]
        public void AbandonReassignReturnHandOverAndDelete()
        {
            var c = f.Agent(out int me);

            int abandon = CheckIn(c, "Abe", "Abandon" + f.Tag, f.Queue1, f.ServiceA);
            Take(c);
            c.PostBack("actionHandler", F("actionID", "1"));
            Assert.Contains("abandon-request", c.Html);
            c.PostBack("submitAbandon", F("abandonReasonComment", "Left the branch"));
            NoError(c);
            Assert.Equal(3, Status(abandon));
            Assert.Equal("4", LastTicket(abandon, "ticketAction"));
            Assert.Equal("Left the branch", LastTicket(abandon, "comments"));

            int reassign = CheckIn(c, "Rita", "Reassign" + f.Tag, f.Queue1, f.ServiceA);
            Take(c);
            c.PostBack("actionHandler", F("actionID", "3"));
            // the same queue and service is refused with the page's message
            Event(c, "lstTransferQueue", "", "lstTransferQueue", f.Queue1 + "|0");
            c.PostBack("cmdTransferRequest", F("lstTransferService", f.ServiceA.ToString()));
            Assert.Contains("The queue and/or service must be different than the original", c.Html);
            Assert.Equal(1, Status(reassign));
            Event(c, "lstTransferQueue", "", "lstTransferQueue", f.Queue2 + "|0");
            c.PostBack("cmdTransferRequest", F("lstTransferService", f.ServiceC.ToString()));
            NoError(c);
            Assert.Equal(0, Status(reassign));
            Assert.Equal(f.Queue2, Convert.ToInt32(Db.Scalar($"SELECT queueID FROM tblRequest WHERE requestID = {reassign}")));
            Assert.Equal("2", LastTicket(reassign, "ticketAction"));

            int back = CheckIn(c, "Ben", "Return" + f.Tag, f.Queue1, f.ServiceA);
            Take(c);
            c.PostBack("actionHandler", F("actionID", "4"));
            NoError(c);
            Assert.Equal(0, Status(back));
            Assert.Equal("3", LastTicket(back, "ticketAction"));

            int hand = CheckIn(c, "Hal", "Handover" + f.Tag, f.Queue1, f.ServiceA);
            Take(c);
            c.PostBack("actionHandler", F("actionID", "5"));
            Assert.Contains("Agent" + f.Tag, c.Html);
            c.PostBack("transferToAgent", F("lstTransferAgent", f.OtherAgent.ToString()));
            NoError(c);
            Assert.Equal(f.OtherAgent.ToString(), LastTicket(hand, "userID"));
            Assert.Equal("7", LastTicket(hand, "ticketAction"));

            int delete = CheckIn(c, "Dee", "Delete" + f.Tag, f.Queue1, f.ServiceA);
            Take(c);
            c.PostBack("actionHandler", F("actionID", "6"));
            NoError(c);
            Assert.Null(Db.Scalar($"SELECT requestID FROM tblRequest WHERE requestID = {delete}"));
            Assert.Equal(1, AgentStatus(me));
        }

        [Fact]
        public void StatusCounterAndQueueMembership()
        {
            var c = f.Agent(out int me);
            c.PostBack("cmdSubmitStatus", F("status", "2", "statusMsg", "Back at 3"));
            NoError(c);
            Assert.Equal(6, AgentStatus(me));
            Assert.Equal("Back at 3", Db.Scalar($"SELECT customStatus FROM tblUserStatus WHERE userID = {me}"));
            c.PostBack("cmdClearStatus", F("status", "0"));
            Assert.Equal(1, AgentStatus(me));
            Assert.Equal("", Db.Scalar($"SELECT customStatus FROM tblUserStatus WHERE userID = {me}"));

            c.PostBack("submitCounter", F("lstCounters", f.Counter.ToString()));
            Assert.Equal($"Window {f.Tag}", c.Text("counterName"));

            // leave the second queue (row 1, Loans: "All" is row 0), then join it again
            Event(c, "lstQueues", "leaveQueue$1");
            Assert.Contains("You have left the", c.Html);
            Assert.Null(Db.Scalar($"SELECT userID FROM tblUserQueue WHERE userID = {me} AND queueID = {f.Queue2}"));
            Event(c, "lnkJoinQueue");
            c.PostBack("joinQueue", F("joinQueueList", f.Queue2.ToString()));
            Assert.Contains("You are now joined", c.Html);
            Assert.NotNull(Db.Scalar($"SELECT userID FROM tblUserQueue WHERE userID = {me} AND queueID = {f.Queue2}"));
        }
    }
}
