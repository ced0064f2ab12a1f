/*
 * Starts a private copy of the web site for tests and drives it like a browser without script.
 * SiteHost copies the built web root into a fresh temp folder and rewrites its web.config:
 * database name, chat connection string, mail pickup folder and any customer settings. It then
 * picks a free loopback port and runs the start script, whose last output line is the site URL.
 * Dispose stops the site and deletes the folder. LicensedSite and SiteCollection let one licensed
 * host be shared by the test classes of the "Site" collection. SiteClient keeps cookies and
 * follows redirects itself, and each Get or PostBack replaces Html and Location, so a PostBack
 * always submits the form of the page fetched last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace LobbyCentral.Tests.Site
{
    /// <summary>
    /// The real site on 127.0.0.1: a copy of the built web root (web.config pointed at the test database, mail into
    /// MailDir) served by scripts/start-site.sh on a free port. Licensed: a page that only this copy holds puts the
    /// licensed application state in place (Application["hasLicense"], Application["key"]), as DESIGN.md allows.
    /// </summary>
    public class SiteHost : IDisposable
    {
        /// <summary>
        /// Computed once per process, before any host is built, by walking up from the test
        /// binaries' folder.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();
        public string WebRoot { get; }
        public string MailDir { get; }
        public int Port { get; }
        public string Url { get; }

        /// <param name="customerSettings">edits the copy's CustomerSettings (key -> value) before the start</param>
        public SiteHost(bool licensed, IDictionary<string, string> customerSettings)
        {
            // The random eight-character suffix keeps the shared host and any host a test builds
            // in separate folders. Web root and mail folder sit side by side so Dispose can delete
            // their common parent.
            string dir = Path.Combine(Path.GetTempPath(), "lc-site-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            WebRoot = Path.Combine(dir, "web");
            MailDir = Path.Combine(dir, "mail");
            CopyDir(Path.Combine(RepoRoot, "002_ServiceCenterWeb/src/ServiceCenter_Web"), WebRoot);
            Directory.CreateDirectory(MailDir);

            string config = Path.Combine(WebRoot, "web.config");
            XDocument doc = XDocument.Load(config);
            // dbName goes in first so a caller's customerSettings can still override it. Every key
            // must already exist as an add element under CustomerSettings, or First throws and the
            // host never starts.
            var settings = new Dictionary<string, string> { { "dbName", Db.Name } };
            foreach (var kv in customerSettings ?? new Dictionary<string, string>()) settings[kv.Key] = kv.Value;
            foreach (var kv in settings)
                doc.Root.Element("CustomerSettings").Elements("add").First(e => (string)e.Attribute("key") == kv.Key).SetAttributeValue("value", kv.Value);
            // The chat component keeps its own connection string in appSettings. Its database part
            // is rewritten only where it holds the exact text "database=lobbycentral;", and
            // otherwise it stays as it was.
            var chat = doc.Root.Element("appSettings").Elements("add").First(e => (string)e.Attribute("key") == "ASPNETChatControl.DAL.SqlServer.DSN");
            chat.SetAttributeValue("value", ((string)chat.Attribute("value")).Replace("database=lobbycentral;", "database=" + Db.Name + ";"));
            // Single needs exactly one specifiedPickupDirectory element. Mail the site sends is
            // then written as .eml files into MailDir, where Mails() reads it.
            doc.Descendants("specifiedPickupDirectory").Single().SetAttributeValue("pickupDirectoryLocation", MailDir);
            doc.Save(config);
            // This handler exists only in the copy. One request to it sets application-wide state,
            // so every later session on this site sees a licensed application until the
            // application restarts.
            File.WriteAllText(Path.Combine(WebRoot, "TestLicense.ashx"),
                "<%@ WebHandler Language=\"C#\" Class=\"TestLicense\" %>\n" +
                "public class TestLicense : System.Web.IHttpHandler {\n" +
                "  public bool IsReusable { get { return true; } }\n" +
                "  public void ProcessRequest(System.Web.HttpContext c) {\n" +
                "    c.Application[\"hasLicense\"] = true;\n" +
                "    c.Application[\"key\"] = new GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.LicenseKey { IsTrial = false, IsSubscription = false, ExpireDate = new System.DateTime(1900, 1, 1) };\n" +
                "    c.Response.Write(\"licensed\");\n  }\n}\n");

            // Binding to port 0 lets the OS choose a free port. The listener is stopped right away
            // so the start script can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // An empty argument starts the site. The script's last output line is taken as the
            // URL, and its trailing slash is trimmed so paths such as "/Login.aspx" can be
            // appended directly.
            Url = Script("").Trim().Split('\n').Last().TrimEnd('/');
            // Runs once, blocking, before any client is handed out, so every client of a licensed
            // host starts on a licensed site.
            if (licensed)
                using (var c = new HttpClient()) c.GetStringAsync(Url + "/TestLicense.ashx").Wait();
        }

        public SiteClient NewClient() => new SiteClient(Url);

        /// <summary>The mails dropped so far (.eml text)</summary>
        public string[] Mails() => Directory.GetFiles(MailDir, "*.eml").Select(File.ReadAllText).ToArray();

        /// <summary>
        /// Each step swallows its own errors, so a failed stop still lets the folder be removed and
        /// cleanup never throws into xUnit.
        /// </summary>
        public void Dispose()
        {
            try { Script("stop"); } catch { }
            try { Directory.Delete(Path.GetDirectoryName(WebRoot), true); } catch { }
        }

        /// <summary>
        /// Runs start-site.sh under bash with one argument, passing the web root and port through
        /// environment variables so that start and stop address the same copy. A non-zero exit
        /// throws with stderr followed by stdout.
        /// </summary>
        string Script(string arg)
        {
            var psi = new ProcessStartInfo("bash", Path.Combine(RepoRoot, "scripts/start-site.sh") + " " + arg)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["LC_WEB_ROOT"] = WebRoot;
            psi.EnvironmentVariables["LC_WEB_PORT"] = Port.ToString();
            using (var p = Process.Start(psi))
            {
                // Both streams are read to their end before WaitForExit, so the exit code is read
                // only after the script has closed its output.
                string err = p.StandardError.ReadToEndAsync().Result;
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("start-site.sh failed: " + err + output);
                return output;
            }
        }

        /// <summary>
        /// Directories are created first, then files are copied, with each path mapped by replacing
        /// the source prefix with the target. A directory whose path contains "/logs" is not
        /// created, and files under a "/logs/" folder are not copied, so the copy starts without
        /// the built site's logs.
        /// </summary>
        static void CopyDir(string from, string to)
        {
            foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                if (!d.Contains("/logs")) Directory.CreateDirectory(d.Replace(from, to));
            // Creates the root even when the source has no subdirectories, so the file copies that
            // follow have a target.
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                if (!f.Contains("/logs/")) File.Copy(f, f.Replace(from, to));
        }

        /// <summary>
        /// Walks up one directory at a time from the base directory until LobbyCentral.slnx is
        /// found. The trailing '/' is trimmed first, because GetDirectoryName of a path ending in
        /// '/' returns that same directory.
        /// </summary>
        static string FindRepoRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "LobbyCentral.slnx"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
            return d;
        }
    }

    /// <summary>
    /// The licensed site shared by the tests of the "Site" collection: [Collection("Site")] and a constructor taking it.
    /// </summary>
    public class LicensedSite : SiteHost
    {
        /// <summary>
        /// Licensed, and with no customer setting changes beyond the test database name.
        /// </summary>
        public LicensedSite() : base(true, null) { }
    }

    /// <summary>
    /// xUnit builds a single LicensedSite for every class marked [Collection("Site")], disposes it
    /// after the last of them has run, and runs those classes one after another rather than in
    /// parallel.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<LicensedSite> { }

    /// <summary>
    /// A browser without script: GET a page, post its form back (hidden fields such as __VIEWSTATE and
    /// __EVENTVALIDATION, the current field values, the changed fields by control ID, and the button's name).
    /// </summary>
    public class SiteClient : IDisposable
    {
        /// <summary>
        /// The cookie container keeps the session cookie across requests. Automatic redirects are
        /// off so that Send can record each redirect path.
        /// </summary>
        readonly HttpClient http;
        readonly string baseUrl;
        public string Html { get; private set; }
        public Uri Location { get; private set; }
        /// <summary>The paths the last request was redirected to, in order</summary>
        public List<string> Redirects { get; } = new List<string>();

        public SiteClient(string baseUrl)
        {
            this.baseUrl = baseUrl;
            http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
        }

        /// <summary>
        /// The path is appended to baseUrl as it is, so it must start with '/'.
        /// </summary>
        public string Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, baseUrl + path));

        /// <summary>Posts content (e.g. a multipart upload) to a path in this client's session; the page stays the last one</summary>
        public string Post(string path, HttpContent content) => http.PostAsync(baseUrl + path, content).Result.Content.ReadAsStringAsync().Result;

        /// <summary>Posts the last page's form, pressing the button (control ID or a field name); fields by control ID</summary>
        public string PostBack(string button, IDictionary<string, string> fields = null)
        {
            // Starts from the fields the last page would submit, then overlays the caller's
            // fields. Short IDs such as "txtLicense" are mapped by Name to the posted name such as
            // "ctl00$MainContent$txtLicense". Keys that match nothing, such as __EVENTTARGET, are
            // posted as given.
            var form = FormFields();
            foreach (var kv in fields ?? new Dictionary<string, string>()) form[Name(form.Keys, kv.Key)] = kv.Value;
            if (button != null)
            {
                // Looks for an input whose name ends in "$" plus the button ID. If there is none,
                // as for a button outside a naming container, the ID itself is used as the name.
                // The value "x" only has to be present for ASP.NET to raise the click. A null
                // button posts the form without any click.
                string name = Regex.Match(Html, "<input[^>]*name=\"([^\"]*\\$" + button + ")\"").Groups[1].Value;
                form[name == "" ? button : name] = "x";
            }
            // The action is HTML-decoded (for example &amp; becomes &) and then resolved against
            // Location, so a relative action works from the current page's URL.
            var action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            // encoded here: FormUrlEncodedContent refuses a value over 64K (e.g. a long log in a textarea)
            var req = new HttpRequestMessage(HttpMethod.Post, new Uri(Location, action))
            {
                Content = new StringContent(string.Join("&", form.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value))),
                    System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")
            };
            return Send(req);
        }

        /// <summary>The text of an element by its id (HTML-decoded, tags removed)</summary>
        public string Text(string id)
        {
            // Matches the first element whose id ends with the given id, so container prefixes
            // such as "MainContent_" are allowed. Text is captured only up to the first "</", so a
            // nested element cuts it short. Returns null when nothing matches.
            var m = Regex.Match(Html, "id=\"[^\"]*" + id + "\"[^>]*>(.*?)</", RegexOptions.Singleline);
            return m.Success ? WebUtility.HtmlDecode(Regex.Replace(m.Groups[1].Value, "<[^>]*>", "")).Trim() : null;
        }

        string Send(HttpRequestMessage req)
        {
            // Cleared first so the list holds only this request's redirects.
            Redirects.Clear();
            var resp = http.SendAsync(req).Result;
            // At most 10 redirects are followed, each one as a GET. If the limit is reached, the
            // last 3xx response becomes Html.
            while ((int)resp.StatusCode >= 300 && (int)resp.StatusCode < 400 && Redirects.Count < 10)
            {
                // A Location header can be relative, so it is resolved against the URI that
                // produced the redirect.
                var next = new Uri(resp.RequestMessage.RequestUri, resp.Headers.Location);
                Redirects.Add(next.PathAndQuery);
                resp = http.GetAsync(next).Result;
            }
            Location = resp.RequestMessage.RequestUri;
            Html = resp.Content.ReadAsStringAsync().Result;
            return Html;
        }

        /// <summary>
        /// Rebuilds what a browser would submit. Named inputs are included except submit, button
        /// and image. Checkboxes and radios are included only when checked, with a checkbox
        /// defaulting to "on". An input with no type counts as text. Each select posts its selected
        /// option, or its first option when none is selected. Textareas are not read, so their
        /// values must come through PostBack's fields.
        /// </summary>
        Dictionary<string, string> FormFields()
        {
            var form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
            {
                var a = Attrs(m.Value);
                if (!a.ContainsKey("name")) continue;
                string type = a.ContainsKey("type") ? a["type"] : "text";
                if (type == "submit" || type == "button" || type == "image") continue;
                if ((type == "checkbox" || type == "radio") && !a.ContainsKey("checked")) continue;
                form[a["name"]] = a.ContainsKey("value") ? a["value"] : (type == "checkbox" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
            {
                var a = Attrs(m.Groups[1].Value);
                var options = Regex.Matches(m.Groups[2].Value, "<option[^>]*>").Cast<Match>().Select(o => Attrs(o.Value)).ToList();
                var sel = options.FirstOrDefault(o => o.ContainsKey("selected")) ?? options.FirstOrDefault();
                if (a.ContainsKey("name") && sel != null) form[a["name"]] = sel["value"];
            }
            return form;
        }

        /// <summary>
        /// Example: the id "txtLicense" matches "ctl00$MainContent$txtLicense". The first name in
        /// dictionary order that is equal or ends in "$" plus the id wins, and the id itself is
        /// returned when none does.
        /// </summary>
        static string Name(IEnumerable<string> names, string id) =>
            names.FirstOrDefault(n => n == id || n.EndsWith("$" + id)) ?? id;

        /// <summary>
        /// Reads only attributes written as name="value", so a bare checked or selected is not
        /// seen. When an attribute appears twice, the first value is kept, and values are
        /// HTML-decoded.
        /// </summary>
        static Dictionary<string, string> Attrs(string tag) =>
            Regex.Matches(tag, "([\\w-]+)=\"([^\"]*)\"").Cast<Match>()
                .GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));

        public void Dispose() => http.Dispose();
    }
}
