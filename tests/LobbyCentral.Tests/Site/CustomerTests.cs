/*
 * Drives the customer search, merge and repair pages over HTTP as a logged-in user. Each test
 * seeds rows straight into the database with Db.Exec, then checks both the rendered grids and the
 * tables. Each test inserts its own data with the random tag in the names and calls Open to create
 * and log in a user with the same tag. It then alternates Post (button postbacks) and Event
 * (__doPostBack postbacks), each of which fails the test if the page shows the site's error text
 * or lands on SystemFailure.aspx. Rows flattens a grid's HTML into strings so whole rows can be
 * compared at once, and Row turns a request ID into the row index that grid commands take as their
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LobbyCentral.Tests.Site
{
    /// <summary>
    /// ~/CustomerSearch.aspx, ~/CustomerMerge.aspx and ~/Repair.aspx through the real site, each test as a
    /// user of its own on records of its own (names ending with its tag).
    /// </summary>
    [Collection("Site")]
    public class CustomerTests
    {
        /// <summary>
        /// Prefix of control names inside the MainContent placeholder; Event adds it to event
        /// targets that hold no '$', so 'lstResults' becomes ctl00$MainContent$lstResults.
        /// </summary>
        const string P = "ctl00$MainContent$";
        readonly SiteHost site;
        /// <summary>
        /// Six hex characters per instance; xUnit builds a new class instance for each test, so
        /// each test gets its own tag, which goes into user, customer, queue and account names so
        /// that searches and row checks match only that test's rows.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public CustomerTests(LicensedSite site) { this.site = site; }

        /// <summary>
        /// Pairs the arguments into form fields, even positions as names and odd positions as
        /// values, so F("a","1","b","2") gives a=1 and b=2; a repeated name keeps its last value,
        /// and an odd count throws on the unpaired last name.
        /// </summary>
        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>A user of the tag (userLevel 1 = agent, 2 = administrator) at the location, logged in, on the page</summary>
        SiteClient Open(string page, int userLevel = 1, int location = 1)
        {
            // The user name is cu plus the tag, and the password 'pw' is hashed by SHA2 in SQL,
            // which is why the login below types it in clear.
            Db.Exec("INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate) " +
                    $"VALUES ('cu{tag}', SHA2('pw', 256), 'Cal', 'User{tag}', {location}, {userLevel}, 1, NOW())");
            var c = site.NewClient();
            // The login page is fetched first so the following PostBack has the login form to post
            // back.
            c.Get("/Login.aspx");
            c.PostBack("cmdSubmit", F("login_username", "cu" + tag, "login_password", "pw"));
            // Only after logging in is the requested page loaded, and Open fails at once if that
            // page shows an error.
            c.Get(page);
            NoError(c);
            return c;
        }

        static void NoError(SiteClient c)
        {
            // Captures the error text up to the next double quote so the message itself appears in
            // the failure output; an empty match means the page has no such text.
            string error = Regex.Match(c.Html, "An error has occurred[^\"]*").Value;
            if (error != "" || c.Location.AbsolutePath.EndsWith("SystemFailure.aspx")) Assert.Fail(error + " " + c.Location);
        }

        static void Post(SiteClient c, string button, params string[] fields) { c.PostBack(button, F(fields)); NoError(c); }

        static void Event(SiteClient c, string control, string argument = "", params string[] fields)
        {
            var d = F(fields);
            // A target that already holds '$' is taken as a full control name (the merge grid's
            // check boxes); any other target gets the MainContent prefix.
            d["__EVENTTARGET"] = control.Contains("$") ? control : P + control;
            d["__EVENTARGUMENT"] = argument;
            // No button name is passed, so the page sees only the event target and argument plus
            // the given fields.
            c.PostBack(null, d);
            NoError(c);
        }

        /// <summary>The data rows of a grid, cells joined by '|'</summary>
        static List<string> Rows(SiteClient c, string grid)
        {
            // Locates the grid by its client ID and cuts the HTML up to the first </table> after
            // it; if the ID is absent, IndexOf gives -1 and the next IndexOf call throws.
            int i = c.Html.IndexOf("id=\"ctl00_MainContent_" + grid + "\"");
            string table = c.Html.Substring(i, c.Html.IndexOf("</table>", i) - i);
            // Only rows containing <td> count, so the header row is dropped; each cell has inner
            // tags stripped, entities decoded and whitespace trimmed, so a row with ID 7, an empty
            // cell and a name reads '7||Sally ...'.
            return Regex.Matches(table, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Where(m => m.Value.Contains("<td"))
                .Select(m => string.Join("|", Regex.Matches(m.Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(td => System.Net.WebUtility.HtmlDecode(Regex.Replace(td.Groups[1].Value, "<[^>]*>", "")).Trim())))
                .ToList();
        }

        /// <summary>
        /// Index of the first row whose first cell is exactly the request ID; the trailing '|'
        /// keeps ID 12 from matching a row for 123, and -1 means no such row.
        /// </summary>
        static int Row(SiteClient c, string grid, int requestID) => Rows(c, grid).FindIndex(r => r.StartsWith(requestID + "|"));

        static object Q(string sql) => Db.Scalar(sql);

        [Fact]
        public void CustomerSearchFindsOpensEditsAndDeletesAProfile()
        {
            // extData holds a JSON tickler message, which the search grid shows as its fourth cell
            // and which the profile save later rewrites from the comment box.
            int cust = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName, phone, extData) VALUES ('Sally', 'Search{tag}', '555-{tag}', '{{\"TicklerMessage\":\"VIP\"}}')");
            int queue = Db.Exec($"INSERT INTO tblQueue (queueName, locationID) VALUES ('Tellers {tag}', 1)");
            int service = Db.Exec($"INSERT INTO tblService (serviceName) VALUES ('Deposit {tag}')");
            // One request with a note, a service link and one ticket, so the profile's history,
            // comment history and request view each have a single row to check.
            int req = Db.Exec($"INSERT INTO tblRequest (customerID, queueID, locationID, status, timeIn, note) VALUES ({cust}, {queue}, 1, 2, '2024-03-01 09:00', 'wants a loan')");
            Db.Exec($"INSERT INTO tblRequest_Service (requestID, serviceID) VALUES ({req}, {service})");
            Db.Exec($"INSERT INTO tblRequestTicket (requestID, queueID, userID, timeSeen, timeOut, comments, ticketAction) VALUES ({req}, {queue}, 1, '2024-03-01 09:05', '2024-03-01 09:15', 'Deposited', 1)");
            int account = Db.Exec($"INSERT INTO tblAccount (accountNumber) VALUES ('A1-{tag}')");
            Db.Exec($"INSERT INTO tblCustomerAccount (customerID, accountID) VALUES ({cust}, {account})");
            // A lookup item in table 3 that the account form accepts as accountType, checked after
            // the account save.
            int savings = Db.Exec($"INSERT INTO tblLUT (lutTableID, itemName) VALUES (3, 'Savings {tag}')");
            // A custom field that the profile renders as an input named cf plus its ID, offering
            // the two choices the save picks from.
            int field = Db.Exec($"INSERT INTO tblCustomField (fieldName, fieldType, screenID, enabled, fieldValues) VALUES ('Branch {tag}', 4, 6, 1, 'North|South')");

            var c = Open("/CustomerSearch.aspx");
            Assert.Equal("Customer Profile Search", c.Text("searchTitle"));
            Post(c, "cmdSubmit", "searchString", "Nobody " + tag);
            Assert.Contains("No match found", c.Html);
            Post(c, "cmdSubmit", "searchString", "555-" + tag);
            // The phone search finds the one customer; the row is ID, an empty cell, full name,
            // tickler text and Open.
            Assert.Equal($"{cust}||Sally Search{tag}|VIP|Open", Rows(c, "lstResults").Single());

            // the profile with its history, accounts, comments and custom fields
            Event(c, "lstResults", "openCustomer$0");
            Assert.Contains($"openCustomer('Sally Search{tag}')", c.Html);
            Assert.Equal($"{req}|3/1/2024|Tellers {tag}|Deposit {tag}", Rows(c, "lstHistory").Single());
            Assert.StartsWith($"A1-{tag}|", Rows(c, "lstAccounts").Single());
            // The request note and the ticket comments share one cell with no separator between
            // them, hence 'wants a loanDeposited'.
            Assert.Equal($"3/1/2024|{req}|wants a loanDeposited", Rows(c, "lstCommentHist").Single());
            Assert.Contains($"name=\"{P}cf{field}\"", c.Html);
            // Opening the same customer a second time must not render the custom field input
            // twice.
            Event(c, "lstResults", "openCustomer$0");
            Assert.Single(Regex.Matches(c.Html, Regex.Escape($"name=\"{P}cf{field}\"")));
            Event(c, "lstHistory", "viewRequest$0");
            // The request was inserted with status 2, which the request view shows as Completed,
            // together with the ticket's comments.
            Assert.Equal("Completed", c.Text("requestStatus"));
            Assert.Equal("Deposited", c.Text("comments"));
            Post(c, "cmdClose");

            // The birth date is posted as MM/dd/yyyy and read back through DATE() as yyyy-MM-dd;
            // the comment box replaces the tickler message inside extData.
            Post(c, "cmdSave", "firstName", "Sal", "dob", "05/17/1980", "status", "0", "comment", "Prefers mornings", "cf" + field, "South");
            Assert.Contains("Profile Updated", c.Html);
            Assert.Equal("Sal|0|{\"TicklerMessage\":\"Prefers mornings\"}|1980-05-17",
                Q($"SELECT CONCAT_WS('|', firstName, status, extData, DATE(dateOfBirth)) FROM tblCustomer WHERE customerID = {cust}"));
            // Custom field values are stored in tblCustomField_Value, keyed by the field ID and
            // the customer ID.
            Assert.Equal("South", Q($"SELECT fieldValue FROM tblCustomField_Value WHERE fieldID = {field} AND relationID = {cust}"));

            // accounts: add one, change it, remove the first (only the link goes)
            Post(c, "cmdSubmit", "searchString", "Search" + tag);
            Event(c, "lstResults", "openCustomer$0");
            Post(c, "cmdNewAccount");
            // The new account takes the lookup item as its type and is linked to the customer
            // through tblCustomerAccount.
            Post(c, "cmdSaveAccount", "accountNumber", "A2-" + tag, "accountType", savings.ToString());
            Assert.Equal(savings, Convert.ToInt32(Q($"SELECT A.accountType FROM tblAccount A JOIN tblCustomerAccount CA ON CA.accountID = A.accountID WHERE CA.customerID = {cust} AND A.accountNumber = 'A2-{tag}'")));
            // Row index 1 opens the second account row, which the value check below shows to be
            // the new A2 account.
            Event(c, "lstAccounts", "modifyAccount$1");
            Assert.Contains($"value=\"A2-{tag}\"", c.Html);
            Post(c, "cmdSaveAccount", "accountNumber", "A3-" + tag);
            // Deleting row 0 removes A1 from the grid while tblAccount still holds it, so only the
            // customer link is removed.
            Event(c, "lstAccounts", "deleteAccount$0");
            Assert.Equal($"A3-{tag}", Rows(c, "lstAccounts").Single().Split('|')[0]);
            Assert.Equal($"A1-{tag}", Q($"SELECT accountNumber FROM tblAccount WHERE accountID = {account}"));

            // delete: the customer goes with its requests
            Post(c, "cmdDelete");
            Assert.Equal(0L, Q($"SELECT COUNT(*) FROM tblCustomer WHERE customerID = {cust}"));
            Assert.Equal(0L, Q($"SELECT COUNT(*) FROM tblRequest WHERE requestID = {req}"));
            // After the delete the page is back on the search, with no match left for the
            // customer.
            Assert.Contains("No match found", c.Html);
        }

        [Fact]
        public void CustomerMergeMovesRequestsAndAccountsToThePrimaryRecord()
        {
            // Only the primary carries the phone, so the first search yields one row; both
            // duplicates share its last name, and only dup2 has extData.
            int primary = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName, phone) VALUES ('Mary', 'Merge{tag}', '555-{tag}')");
            int dup1 = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName) VALUES ('Mary', 'Merge{tag}')");
            int dup2 = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName, extData) VALUES ('Marie', 'Merge{tag}', 'old note')");
            // Each duplicate owns a request and dup1 also owns the account link, so the merge has
            // requests and an account to move.
            int req1 = Db.Exec($"INSERT INTO tblRequest (customerID, status, timeIn) VALUES ({dup1}, 2, NOW())");
            int req2 = Db.Exec($"INSERT INTO tblRequest (customerID, status, timeIn) VALUES ({dup2}, 2, NOW())");
            int account = Db.Exec($"INSERT INTO tblAccount (accountNumber) VALUES ('M-{tag}')");
            Db.Exec($"INSERT INTO tblCustomerAccount (customerID, accountID) VALUES ({dup1}, {account})");

            var c = Open("/CustomerMerge.aspx");
            Post(c, "cmdSearch", "searchString", "555-" + tag);
            Assert.Single(Rows(c, "lstPrimaryCustomer"));
            // Continuing without a radio choice is refused; the next post supplies the chosen
            // customer ID in the RadioButton field.
            Post(c, "cmdPrimaryContinue");
            Assert.Contains("Please select the primary customer record to keep", c.Html);
            Post(c, "cmdPrimaryContinue", "RadioButton", primary.ToString());
            Assert.Equal($"Selected Customer ID {primary}", c.Text("selectedCustomerLabel"));

            Post(c, "cmdSearchMerge", "searchStringMerge", "Merge" + tag);
            var rows = Rows(c, "lstMergingCustomers");
            // The merge search by last name lists the two duplicates but not the selected primary,
            // dup2 before dup1, with the customer ID in the second cell.
            Assert.Equal(new[] { dup2, dup1 }, rows.Select(r => Convert.ToInt32(r.Split('|')[1])));
            // dup2's extData appears as the last cell of its row.
            Assert.EndsWith("|old note", rows[0]);
            Post(c, "cmdMerge");
            Assert.Contains("You must select at least one record to merge", c.Html);

            // tick both; a new search shows the ticked ones ticked
            for (int i = 0; i < 2; i++)
            {
                // Grid row controls are numbered from ctl02 because ctl01 is the header row, so i
                // = 0 and 1 give ctl02 and ctl03; each box posts itself with 'on', as a ticked
                // check box does.
                string box = $"{P}lstMergingCustomers$ctl0{i + 2}$mergeCustomerCheckbox";
                Event(c, box, "", box, "on");
            }
            Post(c, "cmdSearchMerge", "searchStringMerge", "Merge" + tag);
            // The ticks survive a fresh search, so the selection is kept between postbacks rather
            // than read only from the posted grid.
            Assert.Equal(2, Regex.Matches(c.Html, "mergeCustomerCheckbox\"[^>]*checked").Count);
            Post(c, "cmdMerge");
            Assert.Contains("2 records were merged and deleted", c.Html);

            // After the merge both duplicates are gone, their requests point to the primary, and
            // the account link has moved from dup1 to the primary.
            Assert.Equal(0L, Q($"SELECT COUNT(*) FROM tblCustomer WHERE customerID IN ({dup1}, {dup2})"));
            Assert.Equal(2L, Q($"SELECT COUNT(*) FROM tblRequest WHERE requestID IN ({req1}, {req2}) AND customerID = {primary}"));
            Assert.Equal(primary, Convert.ToInt32(Q($"SELECT customerID FROM tblCustomerAccount WHERE accountID = {account}")));
        }

        [Fact]
        public void RepairListsFixesAndDeletesBrokenRequests()
        {
            // The user is placed at this new location so the page's tabs hold only this test's
            // requests; loc2 serves the location switch checked later.
            int loc = Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('Repair {tag}', 1, 'UTC')");
            int queue = Db.Exec($"INSERT INTO tblQueue (queueName, locationID) VALUES ('Queue {tag}', {loc})");
            int cust = Db.Exec($"INSERT INTO tblCustomer (firstName, lastName) VALUES ('Rita', 'Repair{tag}')");
            int loc2 = Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('Repair 2 {tag}', 1, 'UTC')");
            // Inserts a request plus a matching tblRequest_Queue row, with timeIn passed as SQL
            // text such as NOW() - INTERVAL 1 DAY; withService false leaves out the service row,
            // which is how the broken request is made.
            int Queued(int status, string timeIn, bool withService = true, int at = 0)
            {
                // 0 stands for the test's own location, because a local function's default value
                // must be a constant and cannot be loc.
                at = at == 0 ? loc : at;
                int id = Db.Exec($"INSERT INTO tblRequest (customerID, queueID, locationID, status, timeIn, dateCreated) VALUES ({cust}, {queue}, {at}, {status}, {timeIn}, {timeIn})");
                if (withService) Db.Exec($"INSERT INTO tblRequest_Service (requestID, serviceID, serviceDescOvrd) VALUES ({id}, 0, 'Other {tag}')");
                Db.Exec($"INSERT INTO tblRequest_Queue (requestID, queueID, locationID, status, dateIn) VALUES ({id}, {queue}, {at}, {status}, {timeIn})");
                return id;
            }
            // Two requests waiting since before today, one in service since before today, one in
            // status 7 (the edit tab) and one waiting today without a service.
            int waiting = Queued(0, "NOW() - INTERVAL 1 DAY"), waiting2 = Queued(0, "NOW() - INTERVAL 2 DAY");
            int inService = Queued(1, "NOW() - INTERVAL 2 DAY"), editing = Queued(7, "NOW()"), broken = Queued(0, "NOW()", false);
            int inService2 = Queued(1, "NOW() - INTERVAL 3 DAY", true, loc2);
            // A request whose ticket times don't fit its timeIn: timeIn is 840 minutes before
            // midnight, seen 850 and out 835 minutes before, so its row shows -10 (seen before
            // arrival) and 15 (minutes served).
            int mismatch = Db.Exec($"INSERT INTO tblRequest (customerID, locationID, status, timeIn) VALUES ({cust}, {loc}, 2, CURDATE() - INTERVAL 14 HOUR)");
            Db.Exec($"INSERT INTO tblRequestTicket (requestID, timeSeen, timeOut, ticketAction) VALUES ({mismatch}, CURDATE() - INTERVAL 850 MINUTE, CURDATE() - INTERVAL 835 MINUTE, 1)");
            // A status 2 request from 13 hours before today with no ticket, which the closed tab
            // lists.
            int closed = Db.Exec($"INSERT INTO tblRequest (customerID, locationID, status, timeIn) VALUES ({cust}, {loc}, 2, CURDATE() - INTERVAL 13 HOUR)");

            // Logs in as an administrator (userLevel 2) placed at the test's location.
            var c = Open("/Repair.aspx", 2, loc);
            // The waiting tab holds the two waiting requests, oldest first; the waiting one
            // without a service appears only on the broken tab.
            Assert.Equal(new[] { waiting2, waiting }, Rows(c, "lstResults").Select(r => Convert.ToInt32(r.Split('|')[0])));
            Assert.Contains($"|Rita Repair{tag}|Other {tag}|Waiting|", Rows(c, "lstResults")[0]);
            Assert.Equal(inService, Convert.ToInt32(Rows(c, "lstInService").Single().Split('|')[0]));
            Assert.Equal(editing, Convert.ToInt32(Rows(c, "lstEdit").Single().Split('|')[0]));
            // The mismatch row is looked up by request ID because the tab can list other rows too.
            Assert.Contains($"|-10|15|Rita|Repair{tag}|", Rows(c, "lstMismatch")[Row(c, "lstMismatch", mismatch)]);
            Assert.True(Row(c, "lstBroken", broken) >= 0 && Row(c, "lstClosed", closed) >= 0);
            Assert.Matches("tab1Count\" value=\"2\"", c.Html);

            // complete the one in service: choosing "Completed" asks for the times and the agent
            Event(c, "lstInService", "cmdUpdate$0");
            Assert.Contains("showModal('#request-record')", c.Html);
            // Time seen stays disabled until the status list posts back with value 2.
            const string timeSeenOff = "timeSeen\" disabled";
            Assert.Matches(timeSeenOff, c.Html);
            Event(c, "lstStatus", "", "lstStatus", "2");
            Assert.DoesNotMatch(timeSeenOff, c.Html);
            // The agent list posts a user ID, read here from the database for this test's user.
            string user = Q($"SELECT userID FROM tblUser WHERE userName = 'cu{tag}'").ToString();
            Post(c, "cmdUpdate", "timeSeen", "9:10 AM", "timeCompleted", "9:30 AM", "lstUser", user);
            // Completion sets status 2, writes a ticket for the chosen agent with action 1, and
            // puts the posted times into the service row's start and end.
            Assert.Equal($"2|{user}|1|09:10:00|09:30:00", Q($"SELECT CONCAT_WS('|', R.status, T.userID, T.ticketAction, TIME(S.timeStart), TIME(S.timeEnd)) FROM tblRequest R " +
                $"JOIN tblRequestTicket T ON T.requestID = R.requestID JOIN tblRequest_Service S ON S.requestID = R.requestID WHERE R.requestID = {inService}"));
            Assert.Contains("No requests in service since before today", c.Html);

            // abandon the one stuck in edit; put a waiting one back in the queue today
            Event(c, "lstEdit", "cmdUpdate$0");
            Event(c, "lstStatus", "", "lstStatus", "3");
            Post(c, "cmdUpdate");
            // Abandoning sets the request to status 3 and writes a ticket with action 4.
            Assert.Equal("3|4", Q($"SELECT CONCAT_WS('|', R.status, T.ticketAction) FROM tblRequest R JOIN tblRequestTicket T ON T.requestID = R.requestID WHERE R.requestID = {editing}"));
            // Row 1 of the waiting tab is the waiting request, because waiting2 is older and sorts
            // first.
            Event(c, "lstResults", "cmdUpdate$1");
            Event(c, "lstStatus", "", "lstStatus", "0");
            // The date posted as MM/dd/yyyy with 8:15 AM gives today plus 8.25 hours in dateIn;
            // now dated today, the request leaves the waiting tab and only waiting2 remains.
            Post(c, "cmdUpdate", "dateIn", DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), "timeIn", "8:15 AM");
            Assert.Equal(DateTime.Today.AddHours(8.25), Convert.ToDateTime(Q($"SELECT dateIn FROM tblRequest_Queue WHERE requestID = {waiting}")));
            Assert.Equal(waiting2, Convert.ToInt32(Rows(c, "lstResults").Single().Split('|')[0]));

            // Three more requests in the edit state, added after the page loaded, for the
            // delete-all below.
            int[] edits = { Queued(7, "NOW()"), Queued(7, "NOW()"), Queued(7, "NOW()") };

            // another location: all six tabs follow it
            Event(c, "lstLocations", "", "lstLocations", loc2.ToString());
            // At loc2 the in-service tab holds only inService2.
            Assert.Equal(inService2, Convert.ToInt32(Rows(c, "lstInService").Single().Split('|')[0]));
            Event(c, "lstLocations", "", "lstLocations", loc.ToString());
            // Back at the test's location, deleteAllInEdit removes all three of them.
            Post(c, "deleteAllInEdit");
            Assert.Equal(0L, Q($"SELECT COUNT(*) FROM tblRequest WHERE requestID IN ({string.Join(",", edits)})"));

            // delete one, delete all, and the lobby's "delete this broken request" link
            Event(c, "lstClosed", "cmdDelete$" + Row(c, "lstClosed", closed));
            Event(c, "lstBroken", "cmdDelete$" + Row(c, "lstBroken", broken));
            // After deleteAllWaiting, the closed, broken and waiting2 requests are all gone.
            Post(c, "deleteAllWaiting");
            Assert.Equal(0L, Q($"SELECT COUNT(*) FROM tblRequest WHERE requestID IN ({closed}, {broken}, {waiting2})"));
            // Requesting Repair.aspx with an id deletes that request and redirects to the lobby.
            c.Get("/Repair.aspx?id=" + waiting);
            Assert.Equal("/Lobby.aspx", c.Redirects.First());
            Assert.Equal(0L, Q($"SELECT COUNT(*) FROM tblRequest WHERE requestID = {waiting}"));
        }
    }
}
