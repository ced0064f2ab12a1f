/*
 * Static helpers shared by the web pages. They read settings from web.config sections and build
 * absolute URLs for the chat, mobile and notification endpoints from the current request. They
 * create mail senders from SMTP settings, taken from the session or loaded from the database. They
 * also convert data-row values, null strings, enum names and email addresses. Several helpers read
 * HttpContext.Current and its Session and expect a "dbConnector" entry and optionally a
 * "systemData" entry, so they only work during a request. Most methods catch failures and rethrow
 * a plain Exception whose message names the method and carries the original message; the original
 * is not kept as InnerException.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Net.Mail;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Configuration;
using System.Threading;
using System.Reflection;
using System.Text.RegularExpressions;
using GalsaRel.Utils.Security;
using GalsaRel.Utils.Mail;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
    public class Common
{
        
        [Obsolete("value is ignored")]
        public static string url = "";
        public static string key1 = "KEY1_PLACEHOLDER";
        public static string key2 = "KEY2_PLACEHOLDER";
        public static string key3 = "KEY3_PLACEHOLDER";
        public static string key4 = "4.0";
        public static string exchangeKey = "EXCHANGE_KEY_PLACEHOLDER";


        /// <summary>
        /// GetConfigValue maps Web and Customer to the same CustomerSettings section, Application
        /// to appSettings and Kiosk to KioskSettings.
        /// </summary>
        public enum ConfigFileType
        {
            Web = 0,
            Customer = 1,
            Application = 2,
            Kiosk = 3
        }

        public enum DelimType
        {
            Comman = 0,
            Tab = 1,
            Pipe = 2
        }

        public enum MobileDeviceUserID
        {
            mobileUser = -100,
            mobileKiosk = -101,
            WebScheduler = -102,
        }

        public enum VisitorStatusType
        {
            Pending = 0,
            CheckedIn = 1,
            CheckedOut = 2,
            /// <summary>
            /// Scheduled is an alias for Pending (both 0). The two compare equal, and converting
            /// the value 0 back to a name cannot tell them apart.
            /// </summary>
            Scheduled = Pending
        }

        /// <summary>
        /// Gets the mobile providers
        /// </summary>
        /// <returns></returns>
        public static List<MobileProviderDS> GetMobileCarriers()
        {
            // Reads carriers from the Mobile lookup table using the session's dbConnector. When
            // the table has no rows, it loads them from a file instead and writes each one into
            // the table.
            try
            {
                var ds = new List<MobileProviderDS>();
                var lut = new LookupTable();

                var primaryConnector = (DBConnector)HttpContext.Current.Session["dbConnector"];
                lut.PrimaryConnect = primaryConnector.GetConnectionString();

                var dv = lut.GetItems(LUTTableID.Mobile).Tables[0].DefaultView;
                if (dv.Count > 0)
                {
                    foreach (DataRowView row in dv)
                    {
                        var tempDataRow = new MobileProviderDS();
                        // Each row's lutID, itemName and itemValue become the provider's id,
                        // display name and syntax.
                        tempDataRow.ProviderID = Convert.ToInt32(row["lutID"]);
                        tempDataRow.ProviderName = row["itemName"].ToString();
                        tempDataRow.ProviderSyntax = row["itemValue"].ToString();
                        ds.Add(tempDataRow);
                    }
                }
                else
                {
                    // Fallback when the lookup table is empty: each line of MobileCarriers.raw is
                    // read as comma-separated fields.
                    var rawFile = File.ReadAllLines(HttpContext.Current.Server.MapPath("~/includes/MobileCarriers.raw"));
                    foreach (var line in rawFile)
                    {
                        // The first field is ignored; the second is the name and the third is the
                        // syntax. A line with fewer than three fields throws
                        // IndexOutOfRangeException, and the outer catch wraps it.
                        var items = line.Split(',');
                        var tempDataRow = new MobileProviderDS();
                        tempDataRow.ProviderName = items[1];
                        tempDataRow.ProviderSyntax = items[2];

                        var newData = new LookupTableModel();
                        newData.ItemName = tempDataRow.ProviderName;
                        newData.ItemStatus = 1;
                        newData.LutTableID = (int)LUTTableID.Mobile;
                        newData.ItemValue = tempDataRow.ProviderSyntax;

                        int newID = 0;
                        // The id returned by WriteLUTItem becomes the provider's id, so
                        // file-seeded entries carry the same kind of id as rows read from the
                        // table.
                        var retVal = lut.WriteLUTItem(newData, out newID);
                        tempDataRow.ProviderID = newID;

                        ds.Add(tempDataRow);
                    }
                }

                // Both branches end here, so callers always get the list ordered by ProviderName
                // whatever its source.
                var ds2 = ds.OrderBy(o => o.ProviderName).ToList();
                return ds2;
            }
            catch (Exception ex)
            {
                // The rethrown message packs the type name, method name, original message and
                // stack trace into one string.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Gets the postback control.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        public static System.Web.UI.Control GetPostBackControl(Page page)
        {
            System.Web.UI.Control control = null;

            // Any exception during the lookup is swallowed, and the method returns null, the same
            // result as when no control is found.
            try
            {
                //first we will check the "__EVENTTARGET" because if post back made by the controls
                //which used "_doPostBack" function also available in Request.Form collection.
                string controlName = page.Request.Params.Get("__EVENTTARGET");

                if (controlName != null && controlName != String.Empty)
                {
                    control = page.FindControl(controlName);
                }
                else
                {
                    // Fallback when __EVENTTARGET is empty: a Button posts back under its own name
                    // as a form key. The first form key that resolves to a Button is taken as the
                    // sender.
                    foreach (string ctl in page.Request.Form)
                    {
                        System.Web.UI.Control c = page.FindControl(ctl);

                        if (c != null)
                        {
                            if (c is System.Web.UI.WebControls.Button)
                            {
                                control = c;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return control;
        }

        /// <summary>
        /// This little reader comes in handy.
        /// </summary>
        /// <param name="name">config value</param>
        /// <returns></returns>
        public static string GetConfigValue(string name)
        {
            // The one-argument overload reads from CustomerSettings, because Web maps to that
            // section.
            return GetConfigValue(ConfigFileType.Web, name);
        }

        /// <summary>
        /// This little reader comes in handy.
        /// </summary>
        /// <param name="configFileType">The settings section to read from.</param>
        /// <param name="name">config value</param>
        /// <returns></returns>
        public static string GetConfigValue(ConfigFileType configFileType, string name)
        {
            try
            {
                string settingsLocation = "";
                switch (configFileType)
                {
                    case ConfigFileType.Web:
                        settingsLocation = "CustomerSettings";
                        break;
                    case ConfigFileType.Customer:
                        settingsLocation = "CustomerSettings";
                        break;
                    case ConfigFileType.Application:
                        settingsLocation = "appSettings";
                        break;
                    case ConfigFileType.Kiosk:
                        settingsLocation = "KioskSettings";
                        break;
                }

                // The root web.config is opened and parsed again on every call; nothing is cached.
                Configuration rootWebConfig = WebConfigurationManager.OpenWebConfiguration("~");
                AppSettingsSection appSettings = (AppSettingsSection)rootWebConfig.GetSection(settingsLocation);
                // A missing key gives "" rather than null. A missing section makes GetSection
                // return null, which throws here and gets wrapped.
                if (appSettings.Settings[name] != null)
                {
                    return appSettings.Settings[name].Value;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Common.GetConfigValue:  " + ex.Message);
            }
        }

        public static MailManager GetMailManager()
        {
            // Passes HttpContext.Current, so this overload only works during a request.
            return GetMailManager(HttpContext.Current);
        }

        public static MailManager GetMailManager(HttpContext context)
        {
            try
            {
                // The session's systemData copy is preferred. Otherwise the settings are loaded
                // through the session's dbConnector, and the loaded copy is not stored back into
                // the session.
                var dsSystem = (SystemDataModel)context.Session["systemData"];

                if (dsSystem == null)
                {
                    var d = new RSystemData();
                    d.PrimaryConnect = ((DBConnector)context.Session["dbConnector"]).GetConnectionString();
                    dsSystem = d.GetSystemData();
                }

                // Returns null when no SMTP server is configured, so every caller must check for
                // null before using the result.
                if (!string.IsNullOrEmpty(dsSystem.SmtpServer))
                {
                    var emailManager = new MailManager(
                        dsSystem.SmtpUser,
                        dsSystem.SmtpPass,
                        dsSystem.SmtpServer,
                        dsSystem.SMTPSender,
                        dsSystem.SmtpAuth,
                        dsSystem.SMTPPort,
                        dsSystem.EnableTLS
                    );

                    return emailManager;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public static void SendEmail(
           SystemDataModel systemDataDS,
           string receiver,
           string subject,
           string body,
           string attachmentData,
           string attachmentSaveAsName,
           bool isHTML)
        {
            try
            {

                #region initialization...

                // Builds an SmtpClient directly from the given settings rather than going through
                // MailManager; the sender address always comes from systemDataDS.SMTPSender.
                var smtpClient = new SmtpClient(systemDataDS.SmtpServer);
                var email = new MailMessage(systemDataDS.SMTPSender, receiver, subject, body);
                email.BodyEncoding = System.Text.Encoding.UTF8;
                email.IsBodyHtml = isHTML;

                // An empty attachmentData adds no attachment. A null attachmentData throws when
                // Equals is called on it, and the catch wraps that.
                if (!attachmentData.Equals(""))
                {
                    // The text is encoded as ASCII, so any character outside ASCII arrives in the
                    // attachment as '?'.
                    var b = System.Text.Encoding.ASCII.GetBytes(attachmentData);
                    var ms = new MemoryStream(b);
                    ms.Write(b, 0, b.Length);
                    // Position goes back to 0 because the Write moved it to the end, and the
                    // attachment reads the stream from its current position.
                    ms.Position = 0;

                    email.Attachments.Add(new System.Net.Mail.Attachment(ms, attachmentSaveAsName));
                }

                // Credentials are set only when SmtpAuth is on; otherwise the client keeps its
                // default settings.
                if (systemDataDS.SmtpAuth) //must use auth...
                {
                    smtpClient.UseDefaultCredentials = false;
                    smtpClient.Credentials = new System.Net.NetworkCredential(systemDataDS.SmtpUser, systemDataDS.SmtpPass);
                    smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                }

                // A port of 0 or less leaves SmtpClient on its default port, which is 25 unless
                // configured elsewhere.
                if (systemDataDS.SMTPPort > 0)
                {
                    smtpClient.Port = Convert.ToInt32(systemDataDS.SMTPPort);
                }

                if (systemDataDS.EnableTLS)
                {
                    smtpClient.EnableSsl = true;
                }

                #endregion

                smtpClient.Send(email);
            }
            catch (Exception ex)
            {
                throw new Exception("Common.SendEmail:  " + ex.Message);
            }
        }

        public static string GetQualifiedServerPath(string requestFile)
        {
            string qualifiedPath = "";

            string server = HttpContext.Current.Request.ServerVariables["SERVER_NAME"];
            string port = HttpContext.Current.Request.ServerVariables["SERVER_PORT"];
            string path = HttpContext.Current.Request.ApplicationPath;
            // remove / and : from the string.
            path = path.Replace("/", "");
            // All slashes are removed from the application path, so the root path "/" becomes
            // empty and no path segment is added.
            port = port.Replace("/", "");
            if (port.Equals("80")) port = "";

            string qServerPath = "";
            if (!string.IsNullOrEmpty(port))
            {
                if (port.Equals("443")) //ssl...
                {
                    qServerPath = string.Format("https://{0}/", server);
                }
                else
                {
                    qServerPath = string.Format("http://{0}:{1}/", server, port);
                }
            }
            else
            {
                qServerPath = string.Format("http://{0}/", server);
            }
            // qServerPath always ends in "/" here, so with an empty path the file is appended
            // directly after the host.
            if (!path.Equals(""))
            {
                qualifiedPath = string.Format("{0}{1}/{2}", qServerPath, path, requestFile);
            }
            else
            {
                if (qServerPath.Substring(qServerPath.Length - 1, 1).Equals("/"))
                {
                    qualifiedPath = string.Format("{0}{1}", qServerPath, requestFile);
                }
                else
                {
                    qualifiedPath = string.Format("{0}/{1}", qServerPath, requestFile);
                }
            }

            return qualifiedPath;
        }

        public static string GetChatCommPath()
        {
            try
            {
                // A configured chatwebsyncserver is used as a base with websync.ashx appended;
                // otherwise the URL is built from the current request. Either way, ?mod=CHAT is
                // added at the end.
                string qPath = GetConfigValue("chatwebsyncserver");
                if (string.IsNullOrEmpty(qPath))
                {
                    qPath = GetQualifiedServerPath("websync.ashx");
                }
                else
                {
                    qPath = string.Format("{0}/websync.ashx", qPath);
                }

                return string.Format("{0}?mod=CHAT", qPath);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string GetChatServerPath()
        {
            try
            {
                // A configured chatserver gets /messenger/ appended; otherwise messenger/ is
                // resolved against the current request. The result keeps its trailing slash.
                string qPath = GetConfigValue("chatserver");
                if (string.IsNullOrEmpty(qPath))
                {
                    qPath = GetQualifiedServerPath("messenger/");
                }
                else
                {
                    qPath = string.Format("{0}/messenger/", qPath);
                }

                return qPath;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string GetMobileURL()
        {
            try
            {
                // A configured mobileHandler gets /LobbyHandler.ashx appended; otherwise the
                // handler path is resolved against the current request.
                string qPath = GetConfigValue("mobileHandler");
                if (string.IsNullOrEmpty(qPath))
                {
                    qPath = GetQualifiedServerPath("/handlers/LobbyHandler.ashx");
                }
                else
                {
                    qPath = string.Format("{0}/LobbyHandler.ashx", qPath);
                }

                return qPath;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string GetWSClientPath()
        {
            // With no notificationServiceURL configured, the URL to Websync.ashx is built from the
            // request with the same rules as GetQualifiedServerPath, and ?mod=WSCLIENT is added.
            var nsURL = GetConfigValue("notificationServiceURL");
            var nsPage = "Websync.ashx";

            if (string.IsNullOrEmpty(nsURL))
            {
                #region create url to local server...

                string qPath = "";
                string server = HttpContext.Current.Request.ServerVariables["SERVER_NAME"];
                string port = HttpContext.Current.Request.ServerVariables["SERVER_PORT"];
                string path = HttpContext.Current.Request.ApplicationPath;
                // remove / and : from the string.
                path = path.Replace("/", "");
                port = port.Replace("/", "");
                if (port.Equals("80")) port = "";
                string qServerPath = "";
                if (!string.IsNullOrEmpty(port))
                {
                    if (port.Equals("443")) //ssl...
                    {
                        qServerPath = string.Format("https://{0}/", server);
                    }
                    else
                    {
                        qServerPath = string.Format("http://{0}:{1}/", server, port);
                    }
                }
                else
                {
                    qServerPath = string.Format("http://{0}/", server);
                }
                if (!path.Equals(""))
                {
                    qPath = string.Format("{0}{1}/{2}", qServerPath, path, nsPage);
                }
                else
                {
                    if (qServerPath.Substring(qServerPath.Length - 1, 1).Equals("/"))
                    {
                        qPath = string.Format("{0}{1}", qServerPath, nsPage);
                    }
                    else
                    {
                        qPath = string.Format("{0}/{1}", qServerPath, nsPage);
                    }
                }

                qPath = string.Format("{0}?mod=WSCLIENT", qPath);

                #endregion

                return qPath;
            }
            else
            {
                // A configured service URL takes the id query parameter from notificationServiceID
                // instead of the mod parameter. An unset id gives an empty value.
                var nsID = GetConfigValue("notificationServiceID");
                return string.Format("{0}/{1}?id={2}", nsURL, nsPage, nsID);
            }
        }

        /// <summary>
        /// Transforms text to title case.
        /// </summary>
        /// <param name="mText">The text.</param>
        /// <returns></returns>
        public static string ToTitleCase(string mText)
        {
            string retVal = "";
            try
            {
                // Uses the current thread's culture. TextInfo.ToTitleCase turns "hello world" into
                // "Hello World" but leaves words written fully in capitals unchanged.
                System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Globalization.TextInfo textInfo = cultureInfo.TextInfo;

                retVal = textInfo.ToTitleCase(mText);
            }

            catch
            {
                // Any failure, such as a null input, returns the input unchanged, so null stays
                // null.
                retVal = mText;
            }
            return retVal;
        }

        public static T GetEnumeratedTypeValue<T>(string value)
        {
            try
            {
                // Null or empty input gives default(T), the enum member with value 0. For example,
                // VisitorStatusType gives Pending. Enum.Parse is case-sensitive here, so an
                // unknown name throws and is wrapped.
                if (!string.IsNullOrEmpty(value))
                {
                    return (T)Enum.Parse(typeof(T), value);
                }
                else
                {
                    return default(T);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string GetDataRowString(DataRowView row, string columnName)
        {
            try
            {
                // DBNull and empty values both come back as "", so callers never get null.
                string retVal = GetDataRowForType<string>(row, columnName);

                if (!string.IsNullOrEmpty(retVal))
                {
                    return retVal;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static DateTime GetDataRowDate(DataRowView row, string columnName)
        {
            try
            {
                DateTime retVal = GetDataRowForType<DateTime>(row, columnName);

                // DBNull yields default(DateTime), which is replaced by 1900-01-01. A stored value
                // equal to DateTime.MinValue comes back as 1900-01-01 too.
                if (retVal == default(DateTime))
                {
                    return new DateTime(1900, 1, 1);
                }
                else
                {
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static T GetDataRowForType<T>(DataRowView row, string columnName)
        {
            try
            {
                var retVal = default(T);

                var val = row[columnName];
                // DBNull yields default(T): null for reference and nullable types, and 0 or
                // MinValue for value types.
                if (val != DBNull.Value)
                {
                    // For a nullable T such as int?, the value is converted to the underlying int
                    // and then boxed back to T, because Convert.ChangeType cannot target Nullable
                    // directly. A missing column throws at the indexer and is wrapped.
                    var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

                    retVal = (T)Convert.ChangeType(val, t);
                }

                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string ConvertNullString(object value)
        {
            try
            {
                if (value != null)
                {
                    // The object overload calls ToString on any non-null value, then applies the
                    // string rules. DBNull.Value therefore becomes "".
                    return ConvertNullString(value.ToString());
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string ConvertNullString(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return "";
                }
                else
                {
                    return value;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// This will encrypt a string based on the secret key using 3DES
        /// </summary>
        /// <param name="id">The id to be stored in the cookie.</param>
        /// <param name="sekret">The secret key (usually the user's password) to ecrypt the token.</param>
        /// <returns>Encrypted token.</returns>
        public static string EncryptKey(int id, string sekret)
        {
            try
            {
                return EncryptKey(id.ToString(), sekret);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// This will encrypt a string based on the secret key using 3DES
        /// </summary>
        /// <param name="value">The token to be stored in the cookie.</param>
        /// <param name="sekret">The secret key (usually the user's password) to ecrypt the token.</param>
        /// <returns>Encrypted token.</returns>
        public static string EncryptKey(string value, string sekret)
        {
            try
            {
                // Crypto.Encrypt takes the secret first and the value second, the reverse of this
                // method's parameter order.
                return Crypto.Encrypt(sekret, value, false);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// This will decyrpt an encoded token.
        /// </summary>
        /// <param name="value">The token to be decrypted.</param>
        /// <param name="sekret">The secret key (usually the user's password) to ecrypt the token.</param>
        /// <returns>Returns the decrypted cooked form the sekret.</returns>
        public static string DecryptKey(string value, string sekret)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // A '+' sent unencoded in a query string arrives as a space after URL
                    // decoding. Turning spaces back into '+' undoes that before decryption. An
                    // empty value returns "" without calling Crypto.
                    value = value.Replace(" ", "+");
                    return Crypto.Decrypt(sekret, value, false);
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string MaxString(string value, int maxLength)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Cuts the string to its first maxLength characters, for example "abcdef" with
                    // 3 gives "abc". Null or empty gives "". A negative maxLength makes Substring
                    // throw, and the catch wraps it.
                    if (value.Length > maxLength)
                    {
                        return value.Substring(0, maxLength);
                    }
                    else
                    {
                        return value;
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static bool IsValidEmail(string email)
        {
            try
            {
                // A null email throws here, and the catch below turns that into false. The trim
                // affects only the local copy, not the caller's string.
                email = email.Trim();
                if (!string.IsNullOrEmpty(email))
                {
                    var pattern = @"^[A-Za-z0-9](([_\.\-]?[a-zA-Z0-9]+)*)@([A-Za-z0-9]+)(([\.\-]?[a-zA-Z0-9]+)*)\.([A-Za-z]{2,})$";
                    var regex = new Regex(pattern);
                    return regex.IsMatch(email);
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public static ListItem GenerateListItem(string text, int value)
        {
            try
            {
                // The int overload passes the number's ToString as the item value and builds the
                // item through the string overload.
                return GenerateListItem(text, value.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static ListItem GenerateListItem(string text, string value)
        {
            try
            {
                return new ListItem(text, value);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string GetDataFolderLocation()
        {
            try
            {
                //Set to default...
                string retVal = HttpContext.Current.Server.MapPath(@"~\data\imageCap");
                string dataLoc = "";

                // The image-capture folder from the session's systemData is preferred. Without
                // that, the settings are loaded through dbConnector and are not cached in the
                // session.
                var systemData = (SystemDataModel)HttpContext.Current.Session["systemData"];

                if (systemData != null)
                {
                    dataLoc = systemData.ImageCaptureFolder;
                }
                else
                {
                    DBConnector dbConnector = (DBConnector)HttpContext.Current.Session["dbConnector"];
                    var sd = new RSystemData();
                    sd.PrimaryConnect = dbConnector.GetConnectionString();

                    systemData = sd.GetSystemData();

                    dataLoc = systemData.ImageCaptureFolder;
                }

                // An empty configured folder falls back to the application's data\imageCap
                // directory, already resolved to a physical path by MapPath.
                if (!string.IsNullOrEmpty(dataLoc))
                {
                    return dataLoc;
                }
                else
                {
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }

    /// <summary>
    /// Converts dates to JavaScript epoch milliseconds.
    /// </summary>
    public static class DateTimeJavaScript
    {
        /// <summary>
        /// The 1970-01-01 UTC epoch as ticks, computed once and reused by every conversion.
        /// </summary>
        private static readonly long DatetimeMinTimeTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;

        public static long ToJavaScriptMilliseconds(this DateTime dt)
        {
            // Converts to UTC first; an Unspecified kind is treated as local time. Ticks are 100
            // ns, so dividing by 10,000 gives milliseconds. For example, 1970-01-01 00:00:01 UTC
            // gives 10,000,000 ticks, which is 1000 ms. Integer division drops any fraction of a
            // millisecond.
            return (dt.ToUniversalTime().Ticks - DatetimeMinTimeTicks) / 10000;
        }
    }
}
