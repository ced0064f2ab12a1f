/*
 * Tests of site start-up, licensing, the not-ready page, login and logout, password reset, user
 * preferences and two handlers, run through SiteClient. Most tests use the shared licensed host.
 * Tests that need a different license state or web.config build a SiteHost of their own and
 * dispose it at the end. Each test posts forms back and checks both the returned HTML and rows in
 * the test database through Db.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace LobbyCentral.Tests.Site
{
    /// <summary>
    /// The site starts (licence check, NotReady), login and logout, lost password and preferences, the
    /// server-time and check-in handlers. Through the real site on 127.0.0.1.
    /// </summary>
    [Collection("Site")]
    public class SiteStartTests
    {
        readonly SiteHost site;

        /// <summary>
        /// xUnit passes in the collection's shared LicensedSite.
        /// </summary>
        public SiteStartTests(LicensedSite site) { this.site = site; }

        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            // Takes alternating keys and values. An odd number of arguments throws on the last
            // key, and a repeated key keeps its last value.
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        [Fact]
        public void FreshDatabase_OffersTrial_RefusesKeys_TrialEndsExpired()
        {
            // With no license rows, the site offers a trial. A host of its own is needed because
            // the shared site's application state is already licensed.
            Db.Exec("DELETE FROM tblLicense");
            using (var host = new SiteHost(false, null))
            using (var c = host.NewClient())
            {
                c.Get("/");
                Assert.EndsWith("/License.aspx", c.Location.AbsolutePath);
                Assert.Contains("Welcome to LobbyCentral!", c.Html);
                Assert.Contains("Start trial", c.Html);

                c.PostBack("cmdSubmit", F("txtLicense", "ABCD-EFGH-1234"));
                Assert.Contains("Invalid.  Please check the license", c.Html);
                // An invalid key is refused without being stored.
                Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM tblLicense")));

                c.PostBack("cmdSubmit", F("txtLicense", ""));
                // An empty key is caught by the validator, whose element id ends in valLicense.
                Assert.Matches("id=\"[^\"]*valLicense\"[^>]*>Please enter a license key", c.Html);

                // Starting the trial stores one license row, and the trial is then reported as
                // expired.
                c.PostBack("cmdTrial");
                Assert.Contains("/License.aspx?action=expired", c.Location.PathAndQuery);
                Assert.Contains("Your trial period has expired", c.Html);
                Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM tblLicense")));
            }
        }

        [Fact]
        public void Reseller_RefusedLicence_LoginReturnsToTheCompanyForm()
        {
            // The branding file goes into the shared site's web root and declares one instance
            // whose License is encrypted with the instance's key. The finally block deletes it so
            // later tests do not run in this mode.
            string branding = System.IO.Path.Combine(site.WebRoot, "includes/whitelabel/branding.json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(branding));
            System.IO.File.WriteAllText(branding, "{\"ProductName\":\"Acme Lobby\",\"SupportPhone\":\"555-0100\",\"PrivateKey\":\"acme\",\"Instances\":[{\"CompanyID\":\"acme\"," +
                $"\"DBServer\":\"127.0.0.1\",\"DBName\":\"{Db.Name}\",\"DBUsername\":\"lobbycentral\",\"DBPassword\":\"lobbycentral\",\"License\":\"{GalsaRel.Utils.Security.Crypto.Encrypt("acme", "ACME-KEY", false)}\"}}]}}");
            try
            {
                using (var c = site.NewClient())
                {
                    c.Get("/Default.aspx");
                    c.PostBack("submit", F("companyID", "acme"));
                    Assert.Contains("The license is missing or is invalid", c.Html);
                    // From the refusal message, Button1 returns the user to the company form on
                    // Default.aspx.
                    c.PostBack("Button1");
                    Assert.Equal("/Default.aspx", c.Location.AbsolutePath);
                }
            }
            finally { System.IO.File.Delete(branding); }
        }

        [Fact]
        public void MissingDatabaseSettings_NotReadyShowsReason_SavingThemStartsSite()
        {
            // An empty dbServer customer setting leaves the site without database parameters, so
            // requests are sent to NotReady.aspx.
            using (var host = new SiteHost(false, F("dbServer", "")))
            using (var c = host.NewClient())
            {
                c.Get("/Login.aspx");
                Assert.EndsWith("/NotReady.aspx", c.Location.AbsolutePath);
                Assert.Contains("Missing database parameters", c.Text("lblError"));
                // The password input must not echo any value back.
                Assert.DoesNotContain("value=", System.Text.RegularExpressions.Regex.Match(c.Html, "<input[^>]*\\$password\"[^>]*>").Value);

                // Saving valid settings starts the site and writes them into this copy's
                // web.config.
                c.PostBack("cmdSave", F("servername", "127.0.0.1", "database", Db.Name, "username", "lobbycentral", "password", "lobbycentral"));
                Assert.DoesNotContain("NotReady", c.Location.AbsolutePath);
                Assert.Contains("key=\"dbServer\" value=\"127.0.0.1\"", System.IO.File.ReadAllText(host.WebRoot + "/web.config"));
            }
        }

        [Fact]
        public void Login_WrongPasswordIsAudited_AdminLogsInAndOut()
        {
            using (var c = site.NewClient())
            {
                c.Get("/Login.aspx");
                c.PostBack("cmdSubmit", F("login_username", "admin", "login_password", "wrong"));
                Assert.Contains("Invalid username/password", c.Html);
                // The failed login is audited as a row in tblSystemTransaction.
                Assert.NotNull(Db.Scalar("SELECT transactionID FROM tblSystemTransaction WHERE activity = 'LOGIN FAILURE:  Username admin'"));

                // The list holds exact paths, so Contains needs "/Lobby.aspx" to appear as a
                // redirect with no query.
                c.PostBack("cmdSubmit", F("login_username", "admin", "login_password", "admin", "lstLocations", "1"));
                Assert.Contains("/Lobby.aspx", c.Redirects);
                // Login sets a non-zero status for user 1 at location 1, and logout resets it to
                // 0.
                Assert.NotEqual(0, Convert.ToInt32(Db.Scalar("SELECT statusID FROM tblUserStatus WHERE userID = 1 AND locationID = 1")));

                c.Get("/Login.aspx?action=logout");
                Assert.Contains("You have logged out", c.Html);
                Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT statusID FROM tblUserStatus WHERE userID = 1 AND locationID = 1")));
            }
        }

        [Fact]
        public void LostPassword_SecurityAnswerResetsIt_UserPrefChangesPasswordAndName()
        {
            // Removes any user left with this name, then inserts one. The value Db.Exec returns is
            // used later as this user's ID.
            Db.Exec("DELETE FROM tblUser WHERE userName = 'pwtest'");
            int id = Db.Exec("INSERT INTO tblUser (userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate, securityQuestion, securityAnswer) " +
                             "VALUES ('pwtest', SHA2('old', 256), 'Pat', 'Test', 1, 1, 1, NOW(), 'What city were you born in?', 'Paris')");
            using (var c = site.NewClient())
            {
                c.Get("/Login.aspx");
                c.PostBack("cmdContinue", F("resetUsername", "pwtest"));
                Assert.Equal("What city were you born in?", c.Text("securityQuestion"));

                c.PostBack("cmdAnswerQuestion", F("securityAnswer", "Rome", "newPassword", "new1", "confirmNewPassword", "new1"));
                Assert.Contains("Invalid answer", c.Html);
                // The stored answer is "Paris", so this lowercase answer passing shows the
                // comparison ignores case.
                c.PostBack("cmdAnswerQuestion", F("securityAnswer", "paris", "newPassword", "new1", "confirmNewPassword", "new1"));
                Assert.Contains("Your password has been updated", c.Html);

                c.PostBack("cmdSubmit", F("login_username", "pwtest", "login_password", "new1", "lstLocations", "1"));
                Assert.Contains("/Lobby.aspx", c.Redirects);

                c.Get("/UserPref.aspx");
                Assert.Contains("value=\"Pat\"", c.Html);
                // Saving with a mobile phone filled in is refused, and the same save with it empty
                // succeeds.
                c.PostBack("cmdSave", F("firstName", "Patricia", "password", "new2", "confirmPassword", "new2", "mobilePhone", "555-0100"));
                Assert.Contains("Please correct the errors", c.Html);
                c.PostBack("cmdSave", F("firstName", "Patricia", "password", "new2", "confirmPassword", "new2", "mobilePhone", ""));
                Assert.Contains("Changes have been saved", c.Html);
                // The comparison is done in SQL and yields 1 when the stored hash is that of the
                // new password.
                var row = Db.Query("SELECT firstName, password = SHA2('new2', 256) AS pwOk FROM tblUser WHERE userID = " + id).Rows[0];
                Assert.Equal("Patricia", row["firstName"]);
                Assert.Equal(1L, Convert.ToInt64(row["pwOk"]));
            }
        }

        [Fact]
        public void ServerTimeIsUtc_UserCheckInRecordsHeartbeat()
        {
            using (var c = site.NewClient())
            {
                // The reply must parse in exactly this format and lie within two minutes of the
                // test's UTC clock.
                var time = DateTime.ParseExact(c.Get("/handlers/ServerTime.ashx"), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                Assert.True(Math.Abs((time - DateTime.UtcNow).TotalMinutes) < 2);

                c.Get("/Login.aspx");
                c.PostBack("cmdSubmit", F("login_username", "admin", "login_password", "admin", "lstLocations", "1"));
                // Sessions are deleted first, so the row read back below must come from the
                // check-in call.
                Db.Exec("DELETE FROM tblLoginSession WHERE userID = 1");
                c.Get("/handlers/UserCheckIn.ashx");
                var seen = Db.Scalar("SELECT MAX(loginDateTime) FROM tblLoginSession WHERE userID = 1 AND locationID = 1");
                // The stored time is compared with the local clock, not UTC.
                Assert.True(seen is DateTime && Math.Abs(((DateTime)seen - DateTime.Now).TotalMinutes) < 2);
            }
        }
    }
}
