/*
 * Drives the kiosk, kiosk-language, card-capture and QMonitor admin pages over HTTP as the seed
 * administrator, then checks each result in the returned HTML and directly in the database. Each
 * test signs in with Login and walks a page through GETs and postbacks: named buttons go through
 * SiteClient.PostBack and control events through Raise. It reads state back with Value and
 * RowCommand, which scrape the rendered markup, and with Lut, which queries tblLUT. Upload calls
 * SiteClient's non-public Send by reflection and then restores Html and Location, so the client
 * still holds the page it was on. Names carry a random suffix from N, so runs do not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using GalsaRel.LobbyCentral;
using Xunit;

namespace LobbyCentral.Tests.Site
{
    /// <summary>
    /// The admin pages of the kiosks, card capture and QMonitor, and the QMonitor ad loader, through the real
    /// site as the seed administrator.
    /// </summary>
    [Collection("Site")]
    public class KioskAdminTests
    {
        /// <summary>
        /// Name prefix for controls inside the MainContent placeholder, used in posted field names;
        /// Value and RowCommand instead match element ids in the underscore form
        /// ctl00_MainContent_.
        /// </summary>
        const string P = "ctl00$MainContent$";
        readonly SiteHost site;

        public KioskAdminTests(LicensedSite site) { this.site = site; }

        /// <summary>
        /// Six hex characters of a new GUID, appended to names so that rows made by this run can be
        /// found by name and do not clash with earlier runs.
        /// </summary>
        static string N() => Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Builds a form-field map from alternating names and values, e.g. F("a","1","b","2") gives
        /// a=1 and b=2; a repeated name keeps its last value, and an odd count throws on the
        /// missing value.
        /// </summary>
        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>A postback raised by a control (__doPostBack: lists, check boxes, link buttons, grid rows)</summary>
        static void Raise(SiteClient c, string control, string argument = "", params string[] fields)
        {
            // Extra fields are name/value pairs posted with the form; the event target gets the
            // MainContent prefix, so callers pass the short control id.
            var f = F(fields);
            f["__EVENTTARGET"] = P + control;
            f["__EVENTARGUMENT"] = argument;
            c.PostBack(null, f);
        }

        SiteClient Login()
        {
            var c = site.NewClient();
            c.Get("/Login.aspx");
            // Signs in with the seed credentials and picks location 1 in the location list.
            c.PostBack("cmdSubmit", F("login_username", "admin", "login_password", "admin", "lstLocations", "1"));
            return c;
        }

        /// <summary>Posts a file to admin/ws/FileUploader.ashx in the client's session (as the pages' upload script does)</summary>
        static string Upload(SiteClient c, string fileName, byte[] data)
        {
            // Saved here and set back after the call, so the uploader's reply does not take the
            // page's place in the client and later postbacks start from the page.
            string html = c.Html;
            Uri location = c.Location;
            var body = new MultipartFormDataContent();
            // The part name and file name are wrapped in quotes by hand because they go into the
            // Content-Disposition header as given.
            body.Add(new ByteArrayContent(data), "\"file\"", "\"" + fileName + "\"");
            // Send is non-public, so it is reached by reflection; its string result is the
            // handler's response body, which the tests compare with "1".
            var result = (string)typeof(SiteClient).GetMethod("Send", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(c, new object[] { new HttpRequestMessage(HttpMethod.Post, new Uri(location, "/admin/ws/FileUploader.ashx")) { Content = body } });
            typeof(SiteClient).GetProperty("Html").SetValue(c, html);
            typeof(SiteClient).GetProperty("Location").SetValue(c, location);
            return result;
        }

        /// <summary>The value of a text box, or the selected value of a list</summary>
        static string Value(SiteClient c, string id)
        {
            // Looks first for an input tag with the control's rendered id and returns its
            // HTML-decoded value attribute.
            string tag = Regex.Match(c.Html, "<input[^>]*id=\"" + "ctl00_MainContent_" + id + "\"[^>]*>").Value;
            if (tag != "") return WebUtility.HtmlDecode(Regex.Match(tag, "value=\"([^\"]*)\"").Groups[1].Value);
            // Falls back to a select with that id and returns the option marked selected; the
            // pattern only matches when selected comes before value in the tag, and an empty
            // string comes back when nothing matches.
            string list = Regex.Match(c.Html, "<select[^>]*id=\"ctl00_MainContent_" + id + "\".*?</select>", RegexOptions.Singleline).Value;
            return Regex.Match(list, "<option selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>The postback argument of a grid row's command, for the row holding the text</summary>
        static string RowCommand(SiteClient c, string grid, string text, string command)
        {
            // Cuts out the grid's table, then the first row containing the text; the (?!</tr>)
            // loop keeps a match from starting in one row and ending in a later one.
            string table = Regex.Match(c.Html, "<table[^>]*id=\"ctl00_MainContent_" + grid + "\".*?</table>", RegexOptions.Singleline).Value;
            string row = Regex.Match(table, "<tr>(?:(?!</tr>).)*" + Regex.Escape(text) + ".*?</tr>", RegexOptions.Singleline).Value;
            // Returns the first command$index token in that row, e.g. modifyProfile$3, which Raise
            // posts as the event argument; empty if the row or command is absent.
            return Regex.Match(row, command + "\\$\\d+").Value;
        }

        /// <summary>
        /// Reads one column of the tblLUT row with the given table, item name and item type (0
        /// unless given); the raw scalar is returned, so callers convert it or compare it with
        /// DBNull.Value.
        /// </summary>
        static object Lut(int table, string name, string column, int itemTypeID = 0) =>
            Db.Scalar($"SELECT {column} FROM tblLUT WHERE lutTableID = {table} AND itemName = '{name}' AND itemTypeID = {itemTypeID}");

        [Fact]
        public void KioskLanguage_CreateSaveReloadDelete_DefaultSetIsKept()
        {
            string name = "Lang " + N();
            using (var c = Login())
            {
                c.Get("/admin/KioskLanguage.aspx");
                // With no set chosen the page shows the default set, and deleting it is refused.
                c.PostBack("deleteLanguage");
                Assert.Contains("You can not delete the default language set", c.Html);

                // cmdAddOption opens a blank set; saving it with a name creates the row looked up
                // below by that name.
                c.PostBack("cmdAddOption");
                c.PostBack("saveChanges", F("setName", name, "kioskHeader", "Bienvenido", "meetWithSub", "Con quien", "textNotifyLabel", "Texto", "ackDays", "30"));
                Assert.Contains("Changes have been saved", c.Html);
                int id = Convert.ToInt32(Db.Scalar($"SELECT lutID FROM tblLUT WHERE lutTableID = {(int)LUTTableID.TABLET_LANG_SET} AND itemName = '{name}'"));

                c.Get("/admin/KioskLanguage.aspx");
                // Choosing the set in the list reloads its fields, which must match what was
                // saved.
                Raise(c, "kioskLanguages", "", "kioskLanguages", id.ToString());
                Assert.Equal(name, Value(c, "setName"));
                Assert.Equal("Bienvenido", Value(c, "kioskHeader"));
                Assert.Equal("Con quien", Value(c, "meetWithSub"));
                Assert.Equal("30", Value(c, "ackDays"));
                // Value 0 switches back to the default set, whose notify label is empty, showing
                // that fields are reloaded and not left over from the previous set.
                Raise(c, "kioskLanguages", "", "kioskLanguages", "0");
                Assert.Equal("", Value(c, "textNotifyLabel"));

                Raise(c, "kioskLanguages", "", "kioskLanguages", id.ToString());
                c.PostBack("deleteLanguage");
                Assert.Contains("Language set has been deleted", c.Html);
                // Deleting removes both the set's own row and the system-settings rows whose item
                // type is the set's id.
                Assert.Equal(0L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM tblLUT WHERE lutID = {id} OR (lutTableID = {(int)LUTTableID.SYSTEM_SETTINGS} AND itemTypeID = {id})")));
                // The page is back on the default set, so this save writes the header to the
                // system-settings rows with item type 0 and adds no set row named Default.
                c.PostBack("saveChanges", F("kioskHeader", "Welcome " + name));
                Assert.Equal(0L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM tblLUT WHERE lutTableID = {(int)LUTTableID.TABLET_LANG_SET} AND itemName = 'Default'")));
                Assert.Equal("Welcome " + name, Lut((int)LUTTableID.SYSTEM_SETTINGS, "header", "extDesc"));
            }
        }

        [Fact]
        public void KioskProfile_CreateWithQueuesAndCardProfile_Edit_Delete()
        {
            string n = N();
            // Empties table 21 first, so the count at the end can expect zero.
            Db.Exec("DELETE FROM tblLUT WHERE lutTableID = 21");
            int loc = Db.Exec($"INSERT INTO tblLocation (locationName, status, timezoneID) VALUES ('Kiosk {n}', 1, 'UTC')");
            int qa = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, locationID) VALUES ('A {n}', 0, {loc})");
            int qb = Db.Exec($"INSERT INTO tblQueue (queueName, queueType, locationID) VALUES ('B {n}', 0, {loc})");
            // A queue of type 1, which the location's queue list must leave out.
            Db.Exec($"INSERT INTO tblQueue (queueName, queueType, locationID) VALUES ('Work {n}', 1, {loc})");
            // A row in table 22, the table the card capture page saves to, chosen below in
            // cardSwipe; the doubled braces give literal braces in the JSON.
            int card = Db.Exec($"INSERT INTO tblLUT (lutTableID, itemName, extDesc) VALUES (22, 'Card {n}', '{{\"Name\":\"Card {n}\",\"Delimiter\":\"^\"}}')");
            using (var c = Login())
            {
                c.Get("/admin/KioskProfile.aspx");
                c.PostBack("cmdCreate");
                // Picking the location reloads the queue list with that location's queues.
                Raise(c, "location", "", "location", loc.ToString());
                Assert.Contains("B " + n, c.Html);
                Assert.DoesNotContain("Work " + n, c.Html);
                Raise(c, "displayAllQueues", "", P + "displayAllQueues", "");
                // queueList$1 is the second check box, ticked with B's id; the saved profile gets
                // a token of twelve lowercase letters or digits.
                c.PostBack("submit", F("profileName", "Lobby " + n, P + "queueList$1", qb.ToString(), "cardSwipe", card.ToString(), "keyboardOption", "True"));
                Assert.Contains("Profile changes have been saved", c.Html);
                var row = Db.Query($"SELECT itemValue, extDesc FROM tblLUT WHERE lutTableID = 21 AND itemName = 'Lobby {n}'").Rows[0];
                string token = (string)row["itemValue"];
                Assert.Matches("^[a-z0-9]{12}$", token);
                Assert.Contains($"\"Queues\":[{qb}]", (string)row["extDesc"]);
                Assert.Contains($"\"CardProfileId\":{card}", (string)row["extDesc"]);

                // Opening the profile for edit shows its name and leaves the queue boxes enabled.
                Raise(c, "lstProfiles", RowCommand(c, "lstProfiles", "Lobby " + n, "modifyProfile"));
                Assert.Equal("Lobby " + n, Value(c, "profileName"));
                Assert.DoesNotMatch("queueList_0\"[^>]*disabled", c.Html);
                // Renaming keeps the token, and ticking the first box adds A, so the saved list
                // becomes [qa,qb].
                c.PostBack("submit", F("profileName", "Entrance " + n, P + "queueList$0", qa.ToString()));
                row = Db.Query($"SELECT itemValue, extDesc FROM tblLUT WHERE lutTableID = 21 AND itemName = 'Entrance {n}'").Rows[0];
                Assert.Equal(token, row["itemValue"]);
                Assert.Contains($"\"Queues\":[{qa},{qb}]", (string)row["extDesc"]);

                Raise(c, "lstProfiles", RowCommand(c, "lstProfiles", "Entrance " + n, "deleteProfile"));
                Assert.Contains("The profile has been deleted", c.Html);
                // Zero rows left, since the table was emptied at the start.
                Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM tblLUT WHERE lutTableID = 21")));
            }
        }

        [Fact]
        public void KioskSettings_AndVisitorKioskSettings_SaveOptionsAndWallpaper_RemoveIt()
        {
            // Two small images that differ only in their last three bytes, so each stored
            // wallpaper can be told apart.
            byte[] first = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 }, second = { 0x89, 0x50, 0x4E, 0x47, 4, 5, 6 };
            string greeting = "Welcome " + N();
            using (var c = Login())
            {
                c.Get("/admin/kiosksettings.aspx");
                // The file goes to the uploader in this session first; updateImage then takes it
                // into the page before the save stores it.
                Assert.Equal("1", Upload(c, "wall.png", first));
                c.PostBack("updateImage");
                // lstOptions$2 is the third check box; the assertions show it stores
                // splitQueueService as True.
                c.PostBack("saveKiosk", F(P + "lstOptions$2", "1", "idleMinutes", "5", "langTitle", "Choose a language"));
                Assert.Contains("Changes have been saved", c.Html);
                Assert.Equal("True", Lut(10, "splitQueueService", "itemValue"));
                Assert.Equal("5", Lut(10, "idleTimeout", "itemValue"));
                Assert.Equal(first, (byte[])Lut(10, "wallpaper", "data"));

                c.Get("/admin/kiosksettings.aspx");
                // lnkRemove clears the wallpaper, and the next save writes a NULL data column.
                Raise(c, "lnkRemove");
                c.PostBack("saveKiosk");
                Assert.Equal(DBNull.Value, Lut(10, "wallpaper", "data"));

                int visitor = (int)LUTTableID.VisitorKioskSettings;
                c.Get("/admin/VisitorKioskSettings.aspx");
                Assert.Equal("1", Upload(c, "visitor.png", first));
                c.PostBack("updateImage");
                c.PostBack("saveKiosk", F("greeting", greeting, "subtitle", "Please sign in"));
                Assert.Contains("Mobile Kiosk Settings have been saved", c.Html);
                // A separate client with no login loads the visitor kiosk for location 1 and must
                // show the saved greeting.
                using (var kiosk = site.NewClient())
                {
                    kiosk.Get("/visitorCenter/VisitorKiosk.aspx?locID=1");
                    Assert.Equal(greeting, kiosk.Text("greeting"));
                }
                Assert.Equal(first, (byte[])Lut(visitor, "wallpaper", "data"));

                // Removing and uploading another image replaces the stored wallpaper with the
                // second one.
                Raise(c, "lnkRemove");
                Assert.Equal("1", Upload(c, "visitor2.png", second));
                c.PostBack("updateImage");
                c.PostBack("saveKiosk");
                Assert.Equal(second, (byte[])Lut(visitor, "wallpaper", "data"));
            }
        }

        [Fact]
        public void CardCapture_SwipeIsParsed_FieldsMapped_ProfileSaved()
        {
            string name = "Card " + N(), track = "%B4111111111111111^DOE/JOHN^25121010000000000000?";
            using (var c = Login())
            {
                c.Get("/admin/CardCaptureProfile.aspx");
                // With | as delimiter the input cannot be split, so the page reports a parse
                // error.
                c.PostBack("doWedgeCapture", F("name", name, "delim", "|", P + "wedgeInput", track));
                Assert.Contains("Could not parse the card input", c.Html);

                // With ^ it splits, and option value 1 of the field lists is the field DOE/JOHN.
                c.PostBack("doWedgeCapture", F("delim", "^", P + "wedgeInput", track));
                Assert.Contains("<option value=\"1\">DOE/JOHN</option>", c.Html);
                // Mapping the last name to field 1 with length 3 highlights the first three
                // characters, DOE.
                Raise(c, "mapLN", "", "mapLN", "1");
                Raise(c, "LNLen", "", "LNLen", "3");
                Assert.Contains("<span style=\"color:red;background-color:yellow\">DOE</span>/JOHN", c.Html);
                Raise(c, "mapFN", "", "mapFN", "1");
                // First name at position 4 with length 3 highlights JOH, right after DOE/.
                Raise(c, "FNPos", "", "FNPos", "4");
                Raise(c, "FNLength", "", "FNLength", "3");
                Assert.Contains("DOE/<span style=\"color:red;background-color:yellow\">JOH</span>N", c.Html);
                c.PostBack("saveProfile");
                Assert.Contains("Card Profile Saved", c.Html);

                var row = Db.Query($"SELECT lutID, extDesc FROM tblLUT WHERE lutTableID = 22 AND itemName = '{name}'").Rows[0];
                // The last-name mapping is saved with position 0, since no position was set for
                // it.
                Assert.Contains("{\"Type\":1,\"Index\":1,\"Data\":\"DOE/JOHN\",\"Position\":0,\"Length\":3", (string)row["extDesc"]);
                // OK goes to the list, which holds it and the other saved profiles; each opens its profile
                Db.Exec($"INSERT INTO tblLUT (lutTableID, itemName, itemStatus, extDesc) VALUES (22, 'Other {name}', 1, '{{\"Name\":\"Other {name}\",\"Delimiter\":\"^\"}}')");
                // The saved dialog's fifth argument is the page OK leads to; the test opens it as
                // the profile list.
                c.Get("/admin/" + Regex.Match(c.Html, "showDialogBox\\(\"Card Profile Saved\",\"[^\"]*\",\"\",0,\"([^\"]*)\"").Groups[1].Value);
                Assert.Contains($">Other {name}</a>", c.Html);
                // Follows the profile's link; its query after the first four characters must equal
                // the row's lutID.
                c.Get("/admin/" + WebUtility.HtmlDecode(Regex.Match(c.Html, "href=\"([^\"]*)\">" + name + "</a>").Groups[1].Value));
                Assert.Equal(row["lutID"].ToString(), c.Location.Query.Substring(4));
                // The reopened profile shows the saved mapping.
                Assert.Equal("4", Value(c, "FNPos"));
                Assert.Equal("3", Value(c, "LNLen"));
            }
        }

        [Fact]
        public void QMonitor_ReportToMessage_AdUploadReassignDelete_Messages_AdLoader()
        {
            string n = N(), folder = Path.Combine(Path.GetTempPath(), "lc-ads-" + n), file = "ad" + n + ".png";
            byte[] image = { 0x89, 0x50, 0x4E, 0x47, 7, 8, 9 };
            // Points the ad folder at a temp directory named per run, so the saved file can be
            // read back and its removal checked.
            Db.Exec($"UPDATE tblSystemData SET qMonitorAdFolder = '{folder}'");
            using (var c = Login())
            {
                c.Get("/admin/QMonitorMaint.aspx");
                c.PostBack("save", F("reportToMsg", "Please report to " + n));
                Assert.Equal("Please report to " + n, Lut(16, "reportToMsg", "extDesc"));

                c.Get("/admin/QMonitorAdMaint.aspx");
                c.PostBack("newAd");
                // Choosing new in the set list saves the ad under a new set named adSetName.
                Raise(c, "adSets", "", "adSets", "new");
                // With no file uploaded in the session, the save reports a time-out.
                c.PostBack("uploadCompleted");
                c.PostBack("uploadAd", F("desc", "Spring", "adSetName", "Set " + n));
                Assert.Contains("Upload session timed-out", c.Html);
                Assert.Equal("1", Upload(c, file, image));
                c.PostBack("uploadAd", F("desc", "Spring", "adSetName", "Set " + n));
                Assert.Contains("Ad file has been saved", c.Html);
                Assert.Equal(image, File.ReadAllBytes(Path.Combine(folder, file)));
                int set = Convert.ToInt32(Db.Scalar($"SELECT lutID FROM tblLUT WHERE lutTableID = 17 AND itemName = 'Set {n}'"));
                // The ad's row holds its set's lutID as item type.
                Assert.Equal(set, Convert.ToInt32(Db.Scalar($"SELECT itemTypeID FROM tblLUT WHERE lutTableID = 18 AND extDesc = '{file}'")));

                // A plain client with no session reaches the ad loader: it returns the file as
                // Base64 and 404 for an unknown name.
                using (var qm = new HttpClient())
                {
                    Assert.Equal(Convert.ToBase64String(image), qm.GetStringAsync(site.Url + "/DSAdLoader?adname=" + file).Result);
                    Assert.Equal(HttpStatusCode.NotFound, qm.GetAsync(site.Url + "/DSAdLoader?adname=none" + file).Result.StatusCode);
                }

                Raise(c, "lstAds", RowCommand(c, "lstAds", file, "reassignAd"));
                Assert.Equal(file, c.Text("adFilename"));
                // Set 0 leaves the ad in no set, so its item type drops to 0, and the new
                // description becomes its item value.
                c.PostBack("submitAdChange", F("adDesc", "Summer", "adSetAssigned", "0"));
                Assert.Contains("Ad changes have been saved", c.Html);
                Assert.Equal(0, Convert.ToInt32(Db.Scalar($"SELECT itemTypeID FROM tblLUT WHERE lutTableID = 18 AND extDesc = '{file}' AND itemValue = 'Summer'")));
                Raise(c, "lstAds", RowCommand(c, "lstAds", file, "deleteAd"));
                Assert.Contains("Ad file has been removed", c.Html);
                // Deleting the ad also removes its file from the ad folder.
                Assert.False(File.Exists(Path.Combine(folder, file)));

                c.PostBack("newAd");
                // Selects the set just created and deletes it; its row must be gone.
                Raise(c, "adSets", "", "adSets", set.ToString());
                Raise(c, "deleteAdSet");
                Assert.Contains("Ad set removed", c.Html);
                Assert.Null(Db.Scalar($"SELECT lutID FROM tblLUT WHERE lutID = {set}"));

                c.PostBack("addMessage", F("message", "Coffee " + n));
                Assert.Contains("Message has been saved", c.Html);
                // The message is deleted through its grid row's command, found by its text.
                Raise(c, "lstMessages", RowCommand(c, "lstMessages", "Coffee " + n, "deleteMsg"));
                Assert.Contains("Message removed", c.Html);
                Assert.Null(Db.Scalar($"SELECT lutID FROM tblLUT WHERE lutTableID = 20 AND extDesc = 'Coffee {n}'"));
            }
        }
    }
}
