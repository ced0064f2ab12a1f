/*
 * Drives the site's administration pages end to end, as a browser would. Each test logs in through
 * the login form and loads an admin page, then raises WebForms postbacks by posting __EVENTTARGET
 * and __EVENTARGUMENT or a button name. It checks both the returned HTML (dialog calls, grid rows,
 * selected options) and the database rows the page wrote. The helpers build on one another: F
 * makes form dictionaries, Event and Post send postbacks and fail on the site's error text, Row
 * pages a grid until a cell matches, and Command pulls the row's command index to raise that
 * command. A random per-instance tag keeps each test's records apart in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LobbyCentral.Tests.Lobby;
using Xunit;

namespace LobbyCentral.Tests.Site
{
    /// <summary>
    /// The administration pages (~/admin/...) and admin/ws/User.asmx, as the seed administrator, through the
    /// real site; each test works on records of its own (names ending with its tag).
    /// </summary>
    [Collection("Site")]
    public class AdminTests
    {
        /// <summary>
        /// Prefix of the content placeholder's control names: Event prepends it to build the full
        /// UniqueID that __doPostBack would send, and form fields that need the full name are given
        /// with it prepended by the caller.
        /// </summary>
        const string P = "ctl00$MainContent$";
        readonly SiteHost site;
        /// <summary>
        /// Six hex characters taken from a fresh GUID; xUnit builds a new class instance for each
        /// test, so every test gets its own tag to suffix its record names.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public AdminTests(LicensedSite site) { this.site = site; }

        /// <summary>
        /// Pairs up alternating key/value arguments, e.g. F("a", "1", "b", "2") gives {a: 1, b: 2};
        /// a repeated key keeps its last value, and an odd count throws on kv[i + 1].
        /// </summary>
        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>
        /// Logs in at location 1 and then loads the admin page. Nothing here checks where the
        /// client ended up, so NonAdministrator_LandsOnNoAccess can read the final Location itself.
        /// </summary>
        SiteClient Admin(string page, string user = "admin", string password = "admin")
        {
            var c = site.NewClient();
            c.Get("/Login.aspx");
            c.PostBack("cmdSubmit", F("login_username", user, "login_password", password, "lstLocations", "1"));
            c.Get("/admin/" + page);
            return c;
        }

        /// <summary>
        /// Raises a control's own postback (an auto-postback list or a grid link) rather than a
        /// button press, so no button name is sent. For example, Event(c, "lstStatus", "",
        /// "lstStatus", "1") posts lstStatus=1 with __EVENTTARGET ctl00$MainContent$lstStatus.
        /// </summary>
        static void Event(SiteClient c, string control, string argument = "", params string[] fields)
        {
            var d = F(fields);
            d["__EVENTTARGET"] = P + control;
            d["__EVENTARGUMENT"] = argument;
            c.PostBack(null, d);
            NoError(c);
        }

        /// <summary>
        /// A button press: the button name plus the field values that change, checked afterwards
        /// for the site's error text.
        /// </summary>
        static void Post(SiteClient c, string button, params string[] fields)
        {
            c.PostBack(button, F(fields));
            NoError(c);
        }

        static void NoError(SiteClient c)
        {
            // Captures the error text up to the next double quote, where the surrounding attribute
            // or string ends; with no match Value is "" and nothing fails.
            string error = Regex.Match(c.Html, "An error has occurred[^\"]*").Value;
            if (error != "") Assert.Fail(error);
        }

        /// <summary>
        /// Pages report outcomes through a showDialogBox script call whose first argument is the
        /// title, so only the title is compared.
        /// </summary>
        static void Dialog(SiteClient c, string title) => Assert.Contains("showDialogBox(\"" + title + "\"", c.Html);

        /// <summary>The grid row (its HTML) holding a cell with this text, paging the grid until it is found</summary>
        static string Row(SiteClient c, string grid, string text)
        {
            Func<string> find = () =>
            {
                // Non-greedy and Singleline, so each row is matched on its own even when it spans
                // lines. The ">" + text + "<" test needs a whole cell text, so "Loc ab" does not
                // match a row showing "Loc abb".
                foreach (Match m in Regex.Matches(c.Html, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline))
                    if (m.Groups[1].Value.Contains(">" + text + "<")) return m.Groups[1].Value;
                return null;
            };
            string row = find();
            // The pager posts "Page$N". \D after the number keeps Page$1 from matching Page$12.
            Func<int, bool> link = page => Regex.IsMatch(c.Html, "Page\\$" + page + "\\D");
            // The page being shown has no link of its own, so the loop goes on while either page
            // or page + 1 has a link, skipping the current one. On page 1 of 3: link(1) fails and
            // link(2) holds, so it continues to page 2, posts Page$2, then Page$3, and stops at 4.
            // It returns null if the text is on no page, and the grid stays on the last page
            // visited.
            for (int page = 1; row == null && (link(page) || link(page + 1)); page++)
            {
                if (!link(page)) continue;
                Event(c, grid, "Page$" + page);
                row = find();
            }
            return row;
        }

        /// <summary>Clicks the command of the row holding text (the grid's link, as __doPostBack raises it)</summary>
        static void Command(SiteClient c, string grid, string text, string command)
        {
            string row = Row(c, grid, text);
            Assert.True(row != null, text + " is not listed");
            // Grid commands go through __doPostBack with the argument "command$index"; the index
            // is read from the row's own link, e.g. a link holding cmdDeleteLocation$3 raises
            // "cmdDeleteLocation$3".
            Event(c, grid, command + "$" + Regex.Match(row, Regex.Escape(command) + "\\$(\\d+)").Groups[1].Value);
        }

        /// <summary>
        /// Value of the first option marked selected after the select whose name ends in "$" +
        /// list; Singleline lets the match cross lines, and "" is returned when nothing matches.
        /// </summary>
        static string Selected(SiteClient c, string list) =>
            Regex.Match(c.Html, "name=\"[^\"]*\\$" + list + "\"[^>]*>.*?<option selected=\"selected\" value=\"([^\"]*)\"", RegexOptions.Singleline).Groups[1].Value;

        /// <summary>
        /// Fails unless the query yields exactly one row, so duplicate or missing records surface
        /// here.
        /// </summary>
        static DataRow One(string sql)
        {
            DataTable dt = Db.Query(sql);
            Assert.Equal(1, dt.Rows.Count);
            return dt.Rows[0];
        }

        [Fact]
        public void Locations_CreateListEditDelete_InUseAndOverLicenceRefused()
        {
            var c = Admin("Locations.aspx");
            string name = "Loc " + tag;
            // The form names differ from the columns: offset is stored as timezoneID and waitTime
            // as maxWaitTime. Status 0 creates the location inactive.
            Post(c, "cmdSubmit", "locationName", name, "offset", "America/Chicago", "status", "0", "waitTime", "15");
            Dialog(c, "Save Location");
            var loc = One($"SELECT * FROM tblLocation WHERE locationName = '{name}'");
            Assert.Equal("America/Chicago", loc["timezoneID"]);
            Assert.Equal(0, Convert.ToInt32(loc["status"]));
            Assert.Equal(15, Convert.ToInt32(loc["maxWaitTime"]));

            // Status filter 1 lists only active locations, hiding the new inactive one; filter 0
            // lists it with its Inactive label.
            Event(c, "lstStatus", "", "lstStatus", "1");
            Assert.Null(Row(c, "lstLocations", name));
            Event(c, "lstStatus", "", "lstStatus", "0");
            Assert.Contains(">Inactive<", Row(c, "lstLocations", name));

            // activating it goes beyond the licence (the stand-in grants none): refused
            Command(c, "lstLocations", name, "cmdModifyLocation");
            // The edit form reloads the stored timezone into the offset list.
            Assert.Equal("America/Chicago", Selected(c, "offset"));
            // Saving it as active is refused with the License Exceeded dialog. Saving under the
            // new name with status 0 goes through, and this is checked against the same
            // locationID, so it is an update and not a new row.
            Post(c, "cmdSubmit", "locationName", name + "b", "status", "1");
            Dialog(c, "License Exceeded");
            Post(c, "cmdSubmit", "locationName", name + "b", "status", "0");
            Dialog(c, "Save Location");
            Assert.Equal(name + "b", Db.Scalar($"SELECT locationName FROM tblLocation WHERE locationID = {loc["locationID"]}"));

            Command(c, "lstLocations", name + "b", "cmdDeleteLocation");
            Dialog(c, "Delete Location");
            Assert.Null(Db.Scalar($"SELECT locationID FROM tblLocation WHERE locationID = {loc["locationID"]}"));

            // Back to the active filter so the seed location "Main Branch" (locationID 1) is
            // listed. Its delete is refused as in use and its row stays.
            Event(c, "lstStatus", "", "lstStatus", "1");
            Command(c, "lstLocations", "Main Branch", "cmdDeleteLocation");
            Dialog(c, "Location In-Use");
            Assert.NotNull(Db.Scalar("SELECT locationID FROM tblLocation WHERE locationID = 1"));
        }

        [Fact]
        public void Licenses_ListsDecodedKeys_RefusesAKey_DeletesOne()
        {
            string serial = "LIC-" + tag;
            // A license row written straight to the table. Its serial is not a valid key, so the
            // list shows it as Invalid with empty name cells and a count of 0.
            Db.Exec($"INSERT INTO tblLicense (serialNumber, regname, date) VALUES ('{serial}', '', NOW())");
            var c = Admin("Licenses.aspx");
            try
            {
                Assert.Matches("<td>\\s*</td><td>Invalid</td><td>" + serial + "</td><td>&nbsp;</td><td>0</td>", Row(c, "lstLicenses", serial));

                // A key entered through the form is checked before saving: the Invalid Key dialog
                // shows and no row is written.
                Post(c, "cmdSubmit", "serialNumber", "BAD-" + tag);
                Dialog(c, "Invalid Key");
                Assert.Null(Db.Scalar($"SELECT licenseID FROM tblLicense WHERE serialNumber = 'BAD-{tag}'"));

                Command(c, "lstLicenses", serial, "cmdDeleteLicense");
                Dialog(c, "Delete License");
                Assert.Null(Db.Scalar($"SELECT licenseID FROM tblLicense WHERE serialNumber = '{serial}'"));
            }
            finally
            {
                // the delete rechecks the licence (refused by the stand-in): put the test's licensed state back
                site.NewClient().Get("/TestLicense.ashx");
            }
        }

        [Fact]
        public void Counters_CreateEditKeepsTheAssignment_Delete()
        {
            // The value Db.Exec returns is used as the new row's id, here the user later assigned
            // to the counter.
            int user = Db.Exec($"INSERT INTO tblUser (userName, firstName, lastName, locationID, userLevel, status) VALUES ('c{tag}', 'Cora', 'C{tag}', 1, 0, 1)");
            var c = Admin("Counters.aspx");
            string name = "Window " + tag;
            // Both location lists are set to location 1 by postback before the save, the location
            // the new user belongs to.
            Event(c, "lstLocation", "", "lstLocation", "1");
            Event(c, "counterLocation", "", "counterLocation", "1");
            Post(c, "cmdSubmit", "counterName", name, "assignedTo", user.ToString(), "status", "1");
            var counter = One($"SELECT * FROM tblCounter WHERE counterName = '{name}'");
            Assert.Equal(user, Convert.ToInt32(counter["assignedTo"]));
            Assert.Contains(">Cora C" + tag + "<", Row(c, "lstCounters", name));

            // The edit form preselects the assigned user, and saving with only a new name leaves
            // assignedTo unchanged.
            Command(c, "lstCounters", name, "modifyCounter");
            Assert.Equal(user.ToString(), Selected(c, "assignedTo"));
            Post(c, "cmdSubmit", "counterName", name + "b");
            counter = One($"SELECT * FROM tblCounter WHERE counterID = {counter["counterID"]}");
            Assert.Equal(name + "b", counter["counterName"]);
            Assert.Equal(user, Convert.ToInt32(counter["assignedTo"]));

            Command(c, "lstCounters", name + "b", "deleteCounter");
            // Counter deletion reports with an inline message instead of a dialog.
            Assert.Contains("Counter has been removed", c.Html);
            Assert.Null(Db.Scalar($"SELECT counterID FROM tblCounter WHERE counterID = {counter["counterID"]}"));
        }

        [Fact]
        public void Queues_CreateWithMembersAndServices_ListCopyEditDelete_InUseRefused()
        {
            // A category in lookup table 5 with one active and one inactive (status 0) service,
            // plus a second location to copy the queue to.
            int category = Db.Exec($"INSERT INTO tblLUT (lutTableID, itemName, itemStatus) VALUES (5, 'Qcat {tag}', 1)");
            int service = Db.Exec($"INSERT INTO tblService (serviceName, status, categoryID) VALUES ('Qsvc {tag}', 1, {category})");
            Db.Exec($"INSERT INTO tblService (serviceName, status, categoryID) VALUES ('Qold {tag}', 0, {category})");
            int loc2 = Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('Qloc {tag}', 1, 'UTC')");
            string name = "Queue " + tag;
            var c = Admin("Queues.aspx");
            // cmdCreate leaves the list for the QueueMaint.aspx editor, where the members and
            // services are added before the queue is saved.
            Post(c, "cmdCreate");
            Assert.EndsWith("/admin/QueueMaint.aspx", c.Location.AbsolutePath);
            // Adding user 1 a second time is refused with a message, and the save below stores one
            // membership row.
            Post(c, "cmdAddMember", "lstUsers", "1");
            Post(c, "cmdAddMember", "lstUsers", "1");
            Assert.Contains("already a member of the queue", c.Html);
            // a category offers its active services only
            Event(c, "lstCategory", "", "lstCategory", category.ToString());
            Assert.Contains($">Qsvc {tag}<", c.Html);
            Assert.DoesNotContain($"Qold {tag}", c.Html);
            Post(c, "cmdAddService", "lstServices", service.ToString());
            Post(c, "cmdSubmit", "queueName", name, "lstLocation", "1", "maxWaitTime", "20");
            Dialog(c, "Queue Saved");
            // [0] is the first selected column, queueID; the WHERE clause also checks the location
            // and wait time that were saved.
            int queue = Convert.ToInt32(One($"SELECT queueID FROM tblQueue WHERE queueName = '{name}' AND locationID = 1 AND maxWaitTime = 20")[0]);
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM tblUserQueue WHERE queueID = {queue} AND userID = 1")));
            Assert.Equal(service, Convert.ToInt32(Db.Scalar($"SELECT serviceID FROM tblQueueService WHERE queueID = {queue}")));

            // copy to another location: the services come along, the members do not
            c.Get("/admin/Queues.aspx");
            // The copy command opens the editor with action=copy in its query string. Saving there
            // with a new name and loc2 writes a new queue.
            Command(c, "lstQueues", name, "cmdCopy");
            Assert.Contains("action=copy", c.Location.Query);
            Post(c, "cmdSubmit", "queueName", name + " copy", "lstLocation", loc2.ToString());
            int copy = Convert.ToInt32(One($"SELECT queueID FROM tblQueue WHERE queueName = '{name} copy' AND locationID = {loc2}")[0]);
            Assert.Equal(service, Convert.ToInt32(Db.Scalar($"SELECT serviceID FROM tblQueueService WHERE queueID = {copy}")));
            Assert.Null(Db.Scalar($"SELECT userID FROM tblUserQueue WHERE queueID = {copy}"));

            // list by type, location and status
            c.Get("/admin/Queues.aspx");
            // Filtering by loc2 lists the copy but not the original at location 1. Type 1 then
            // hides the copy as well.
            Event(c, "lstLocation", "", "lstLocation", loc2.ToString());
            Assert.NotNull(Row(c, "lstQueues", name + " copy"));
            Assert.Null(Row(c, "lstQueues", name));
            Event(c, "queueTypeSel", "", "queueTypeSel", "1");
            Assert.Null(Row(c, "lstQueues", name + " copy"));
            Event(c, "queueTypeSel", "", "queueTypeSel", "0");
            // With type 0 back and status filter 0, the original (active) queue is left out.
            Event(c, "lstStatus", "", "lstStatus", "0");
            Assert.Null(Row(c, "lstQueues", name));

            // Reloading the list resets the filters before each command.
            c.Get("/admin/Queues.aspx");
            Command(c, "lstQueues", name, "cmdModifyQueue");
            // The lookahead makes the name maxWaitTime and value="20" belong to the same input
            // tag.
            Assert.Matches("<input(?=[^>]*maxWaitTime)[^>]*value=\"20\"", c.Html);
            // The checkbox needs its full name; "on" is what a browser posts for a ticked box. The
            // members are kept after the edit.
            Post(c, "cmdSubmit", "queueName", name + "b", P + "hideFromQMonitor", "on");
            var row = One($"SELECT * FROM tblQueue WHERE queueID = {queue}");
            Assert.Equal(name + "b", row["queueName"]);
            Assert.True(Convert.ToBoolean(row["hideFromQMonitor"]));
            Assert.NotNull(Db.Scalar($"SELECT userID FROM tblUserQueue WHERE queueID = {queue}"));

            c.Get("/admin/Queues.aspx");
            Command(c, "lstQueues", name + " copy", "cmdDeleteQueue");
            Dialog(c, "Delete Queue");
            Assert.Null(Db.Scalar($"SELECT queueID FROM tblQueue WHERE queueID = {copy}"));

            // A request on the queue makes it in use, so its delete is refused and the row stays.
            Db.Exec($"INSERT INTO tblRequest (queueID, locationID) VALUES ({queue}, 1)");
            Command(c, "lstQueues", name + "b", "cmdDeleteQueue");
            Dialog(c, "Queue In-Use");
            Assert.NotNull(Db.Scalar($"SELECT queueID FROM tblQueue WHERE queueID = {queue}"));
        }

        [Fact]
        public void Services_CreateWithColourCategoryAndQueue_SaveAndNew_Edit_Delete()
        {
            int category = Db.Exec($"INSERT INTO tblLUT (lutTableID, itemName, itemStatus) VALUES (5, 'Cat {tag}', 1)");
            int queue = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Squeue {tag}', 0, 1, 1)");
            string name = "Svc " + tag;
            var c = Admin("Services.aspx");
            // Saving a service with no queue is refused with a message and writes no row.
            Post(c, "cmdSubmit", "serviceName", name);
            Assert.Contains("Add the service to at least one queue.", c.Html);
            Assert.Null(Db.Scalar($"SELECT serviceID FROM tblService WHERE serviceName = '{name}'"));

            // Picking a queue is a postback that attaches it to the service being edited; the save
            // below then links them in tblQueueService.
            Event(c, "lstQueue", "", "lstQueue", queue.ToString());
            // cmdSaveNew saves and clears the form. The colour is posted without "#" and stored
            // with it.
            Post(c, "cmdSaveNew", "serviceName", name, "colorCode", "00ff00", "lstCategory", category.ToString(), "kioskDescription", "Kiosk " + tag);
            var svc = One($"SELECT * FROM tblService WHERE serviceName = '{name}'");
            Assert.Equal("#00ff00", svc["colorCode"]);
            Assert.Equal(category, Convert.ToInt32(svc["categoryID"]));
            Assert.Equal(queue, Convert.ToInt32(Db.Scalar($"SELECT queueID FROM tblQueueService WHERE serviceID = {svc["serviceID"]}")));
            // The lookahead finds the serviceName input, and the negative lookahead asserts that
            // the same tag has no value attribute, i.e. the form was cleared.
            Assert.Matches("<input(?=[^>]*serviceName\")(?![^>]*value=)", c.Html);
            // The row lists name, kiosk description, category and colour in that order.
            Assert.Matches(">" + name + "<.*>Kiosk " + tag + "<.*>Cat " + tag + "<.*>#00ff00<", Row(c, "lstServices", name));

            // The cleared form needs its queue again before the second service can be saved.
            Event(c, "lstQueue", "", "lstQueue", queue.ToString());
            Post(c, "cmdSubmit", "serviceName", name + " 2");
            Dialog(c, "Save Service");
            int second = Convert.ToInt32(One($"SELECT serviceID FROM tblService WHERE serviceName = '{name} 2'")[0]);

            Command(c, "lstServices", name, "cmdModifyService");
            // The edit form shows the stored colour with its "#" and preselects the category, and
            // renaming keeps both the category and the queue link.
            Assert.Contains("value=\"#00ff00\"", c.Html);
            Assert.Equal(category.ToString(), Selected(c, "lstCategory"));
            Post(c, "cmdSubmit", "serviceName", name + "b");
            svc = One($"SELECT * FROM tblService WHERE serviceID = {svc["serviceID"]}");
            Assert.Equal(name + "b", svc["serviceName"]);
            Assert.Equal(category, Convert.ToInt32(svc["categoryID"]));
            Assert.NotNull(Db.Scalar($"SELECT queueID FROM tblQueueService WHERE serviceID = {svc["serviceID"]}"));

            // A request_Service row naming the service (requestID 0) puts it in use. Its delete is
            // refused, while the second service, unused, is deleted.
            Db.Exec($"INSERT INTO tblRequest_Service (requestID, serviceID) VALUES (0, {svc["serviceID"]})");
            Command(c, "lstServices", name + "b", "cmdDeleteService");
            Dialog(c, "Service In-Use");
            Command(c, "lstServices", name + " 2", "cmdDeleteService");
            Dialog(c, "Delete Service");
            Assert.Null(Db.Scalar($"SELECT serviceID FROM tblService WHERE serviceID = {second}"));
        }

        [Fact]
        public void CustomFields_CreateEditDeleteADropDownField()
        {
            string name = "Field " + tag;
            var c = Admin("CustomFields.aspx");
            // Type 4 is a drop-down field; the postback brings up the values box (ddList) before
            // the save.
            Event(c, "fieldType", "", "fieldType", "4");
            // The list values are one per line with CRLF breaks. showIn$2 is an item of a checkbox
            // list, posted with its value as a ticked box would be.
            Post(c, "cmdSubmit", "fieldName", name, "lstScreenChoice", "1", "fieldType", "4", P + "ddList", "Red\r\nGreen\r\nBlue", P + "showIn$2", "qmonitor");
            var field = One($"SELECT * FROM tblCustomField WHERE fieldName = '{name}'");
            Assert.Equal(4, Convert.ToInt32(field["fieldType"]));
            Assert.Equal(1, Convert.ToInt32(field["screenID"]));
            // fieldValues holds JSON: the lines are joined with "|" and the screen choice is
            // stored as a flag.
            Assert.Contains("\"FieldValues\":\"Red|Green|Blue\"", (string)field["fieldValues"]);
            Assert.Contains("\"ShowInQMonitor\":true", (string)field["fieldValues"]);
            // Screen 1 is listed as "All Check-In Screens".
            Assert.Contains(">All Check-In Screens<", Row(c, "lstFields", name));

            Command(c, "lstFields", name, "editField");
            // The edit form puts the values back one per line. Posting two lines drops Blue, and
            // the QMonitor flag survives though it is not posted again.
            Assert.Contains("Red\nGreen\nBlue</textarea>", c.Html);
            Post(c, "cmdSubmit", "fieldName", name + "b", P + "ddList", "Red\r\nGreen");
            field = One($"SELECT * FROM tblCustomField WHERE fieldID = {field["fieldID"]}");
            Assert.Equal(name + "b", field["fieldName"]);
            Assert.Contains("\"FieldValues\":\"Red|Green\"", (string)field["fieldValues"]);
            Assert.Contains("\"ShowInQMonitor\":true", (string)field["fieldValues"]);

            Command(c, "lstFields", name + "b", "deleteField");
            Assert.Contains("Field removed", c.Html);
            Assert.Null(Db.Scalar($"SELECT fieldID FROM tblCustomField WHERE fieldID = {field["fieldID"]}"));
        }

        [Fact]
        public void RequiredFields_ARequiredCityStopsTheLobbyFromClosingACheckInWithoutIt()
        {
            var c = Admin("RequiredFields.aspx");
            try
            {
                // Sets the city requirement to "1" and ticks cityOO. Reloading the page then shows
                // both were stored.
                Post(c, "cmdSave", "city", "1", P + "cityOO", "on");
                Dialog(c, "Changes Saved");
                c.Get("/admin/RequiredFields.aspx");
                Assert.Equal("1", Selected(c, "city"));
                Assert.Matches("name=\"[^\"]*cityOO\" checked", c.Html);

                // the lobby: check a customer in without a city, take and complete the request: refused
                var a = new Agent(site);
                var l = a.C;
                string last = "Req" + a.Tag;
                // Lobby check-in: create, an empty search, a queue chosen by postback as
                // "queueID|0", then submit with first and last name but no city.
                l.PostBack("cmdCreate");
                l.PostBack("cmdSearch", F("searchString", ""));
                Event(l, "lstQueue", "", "firstName", "Rita", "lastName", last, "lstQueue", a.Queue1 + "|0");
                Post(l, "cmdSubmit", "firstName", "Rita", "lastName", last, "lstService", a.ServiceA.ToString());
                int request = Convert.ToInt32(Db.Scalar($"SELECT R.requestID FROM tblRequest R JOIN tblCustomer C ON C.customerID = R.customerID WHERE C.lastName = '{last}'"));
                // Takes the HTML before the customer's name. The right-to-left match then picks
                // the last select link before it, the link of that customer's row.
                string html = l.Html.Substring(0, l.Html.IndexOf(">Rita " + last + "<"));
                Event(l, "lstPending", "cmdSelectCustomer$" + Regex.Match(html, "cmdSelectCustomer\\$(\\d+)", RegexOptions.RightToLeft).Groups[1].Value);
                // Completing is refused with the city notice, and the request keeps status 1.
                Post(l, "cmdComplete");
                Assert.Contains("lblRequireCity", l.Html);
                Assert.Equal(1, Convert.ToInt32(Db.Scalar($"SELECT status FROM tblRequest WHERE requestID = {request}")));
            }
            finally
            {
                // Required-field settings live in lookup table 25; deleting them removes what this
                // test saved, so later tests do not inherit the city requirement.
                Db.Exec("DELETE FROM tblLUT WHERE lutTableID = 25");
            }
        }

        [Fact]
        public void RoutingRules_CreateEditDeleteAServiceRule()
        {
            int queue = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID) VALUES ('Rqueue {tag}', 0, 1, 1)");
            int service = Db.Exec($"INSERT INTO tblService (serviceName, status) VALUES ('Rsvc {tag}', 1)");
            Db.Exec($"INSERT INTO tblQueueService (queueID, serviceID) VALUES ({queue}, {service})");
            // Another active location, so location 1 is not the only one offered when the rule is
            // edited.
            Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('A first {tag}', 1, 'UTC')");
            string name = "Rule " + tag;
            var c = Admin("RoutingRules.aspx");
            Event(c, "lstLocation", "", "lstLocation", "1");
            // Rule type 2 is a service rule: the postback shows the conditionService list used by
            // the save.
            Event(c, "ruleType", "", "ruleType", "2");
            Post(c, "cmdSave", "ruleName", name, "conditionService", service.ToString(), "actionOptions", "1", "actionOptions2", "0");
            Assert.Contains("Rule saved", c.Html);
            // Rules are lookup table 31 rows with their settings as JSON in extDesc; Condition1
            // holds the service id as a string.
            var rule = One($"SELECT * FROM tblLUT WHERE lutTableID = 31 AND itemName = '{name}'");
            Assert.Contains("\"Condition1\":\"" + service + "\"", (string)rule["extDesc"]);
            Assert.Contains("\"RouteToID\":1,", (string)rule["extDesc"]);
            Assert.Contains(">Active<", Row(c, "lstRules", name));

            // the rule's location is not the first one listed: its services are those offered
            Command(c, "lstRules", name, "modifyRule");
            Assert.Equal(service.ToString(), Selected(c, "conditionService"));
            // Status 0 is stored as itemStatus 0 and listed as Inactive; the service condition is
            // kept through the rename.
            Post(c, "cmdSave", "ruleName", name + "b", "status", "0");
            rule = One($"SELECT * FROM tblLUT WHERE lutID = {rule["lutID"]}");
            Assert.Equal(0L, Convert.ToInt64(rule["itemStatus"]));
            Assert.Contains("\"Condition1\":\"" + service + "\"", (string)rule["extDesc"]);
            Assert.Contains(">Inactive<", Row(c, "lstRules", name + "b"));

            Command(c, "lstRules", name + "b", "deleteRule");
            Dialog(c, "Rule Deleted");
            Assert.Null(Db.Scalar($"SELECT lutID FROM tblLUT WHERE lutID = {rule["lutID"]}"));
        }

        [Fact]
        public void Sections_ReachedByTheHeaderLinks_AdministrationListsEachPage()
        {
            var c = site.NewClient();
            c.Get("/Login.aspx");
            // A successful admin login lands on the lobby page.
            c.PostBack("cmdSubmit", F("login_username", "admin", "login_password", "admin", "lstLocations", "1"));
            Assert.Equal("/Lobby.aspx", c.Location.AbsolutePath);
            // Collects the href values inside the first element of the given class, up to its
            // closing span or ul.
            Func<string, string[]> links = list => Regex.Matches(Regex.Match(c.Html, "class=\"" + list + "\".*?</(span|ul)>", RegexOptions.Singleline).Value,
                "href=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            string[] header = links("header-links");
            // Exact counts: the header must carry 14 links and the admin menu 21, so adding or
            // removing a page fails here.
            Assert.Equal(14, header.Length);
            // The logout link is skipped so the session lasts for the rest of the walk.
            foreach (string link in header.Where(l => !l.Contains("logout")))
            {
                c.Get(link);   // each page keeps its own check (the visitor center, outside its mode, returns to the lobby)
                // Each header page must load without sending the visitor to SystemFailure.aspx or
                // showing the error text.
                Assert.NotEqual("/SystemFailure.aspx", c.Location.AbsolutePath);
                NoError(c);
            }
            // Single throws unless exactly one header link starts with /admin/.
            c.Get(header.Single(l => l.StartsWith("/admin/")));
            string[] admin = links("admin-menu");
            Assert.Equal(21, admin.Length);
            foreach (string link in admin)
            {
                // The menu links are relative; each page must load in place without redirecting
                // elsewhere.
                c.Get("/admin/" + link);
                Assert.Equal("/admin/" + link, c.Location.AbsolutePath);
                NoError(c);
            }
        }

        [Fact]
        public void NonAdministrator_LandsOnNoAccess()
        {
            // A level-1 user whose password is stored as a SHA-256 hash computed in SQL; Admin
            // logs in as that user.
            Db.Exec($"INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate) VALUES ('n{tag}', SHA2('pw', 256), 'Nora', '{tag}', 1, 1, 1, NOW())");
            var c = Admin("Services.aspx", "n" + tag, "pw");
            Assert.EndsWith("/NoAccess.aspx", c.Location.AbsolutePath);
        }

        [Fact]
        public async Task UserService_LookupUsers_ReturnsTheActiveUsersOfAPrefix()
        {
            // Three users: only the first is active with a first name starting with the filter.
            // The second is inactive, and the third holds the filter text inside its name but not
            // at the start.
            Db.Exec($"INSERT INTO tblUser (userName, firstName, lastName, status) VALUES ('u{tag}', 'Ulla{tag}', 'Active', 1), ('v{tag}', 'Ulla{tag}x', 'Gone', 0), ('w{tag}', 'Xulla{tag}', 'Other', 1)");
            var c = Admin("Default.aspx");
            // Takes the HttpClient from the logged-in SiteClient's private field, so the service
            // call is made by the same client that logged in.
            var http = (HttpClient)typeof(SiteClient).GetField("http", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
            // A JSON POST to the ASMX method; the argument goes by parameter name and the reply is
            // wrapped in "d".
            var response = await http.PostAsync(site.Url + "/admin/ws/User.asmx/LookupUsers",
                new StringContent("{\"filter\":\"Ulla" + tag + "\"}", Encoding.UTF8, "application/json"));
            string json = await response.Content.ReadAsStringAsync();
            // The whole reply is compared, so property order, fullName and the absence of the
            // other two users are all checked.
            Assert.Equal($"{{\"d\":[{{\"userID\":{Db.Scalar($"SELECT userID FROM tblUser WHERE userName = 'u{tag}'")},\"firstName\":\"Ulla{tag}\",\"lastName\":\"Active\",\"fullName\":\"Ulla{tag} Active\"}}]}}", json);
        }
    }
}
