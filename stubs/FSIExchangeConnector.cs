// Stand-in for FSIExchangeConnector, the maker's connector to Microsoft Exchange Web Services (EWS), which cannot be had.
// No Exchange server is reached: the "server" is a local folder (LC_EXCHANGE_DIR; by default App_Data/exchange in the
// web application, <temp>/lobbycentral-exchange elsewhere).
// Calendar entries are kept there per mailbox (<mailbox>/calendar/<id>.txt) and sent messages in <mailbox>/sent/.
// ConnectToServer succeeds when the user is an e-mail address, the password is not empty and the server URL (when set)
// is an http(s) URL; autodiscover (no URL set) answers https://<mail domain>/EWS/Exchange.asmx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FSIExchangeConnector
{
    public enum EWSResult
    {
        Success = 0,
        Failed = 1,
        InvalidCredentials = 2,
        UserNotFound = 3
    }

    public enum ExchangeVer
    {
        Exchange2007_SP1 = 0,
        Exchange2010 = 1,
        Exchange2010_SP1 = 2,
        Exchange2010_SP2 = 3,
        Exchange2013 = 4
    }

    public enum EventStatus
    {
        Free = 0,
        Tentative = 1,
        Busy = 2,
        OutOfOffice = 3,
        NoData = 4
    }

    public class EventItem
    {
        public string ID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public EventStatus Status { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
    }

    public class EWSConnect
    {
        private readonly string username;
        private readonly string password;
        private readonly string email;
        private bool connected;

        public EWSConnect(string username, string password, string email)
        {
            this.username = username ?? "";
            this.password = password ?? "";
            this.email = email ?? "";
            ExchangeServerVersion = ExchangeVer.Exchange2013;
        }

        public string ExchangeServerURL { get; set; }

        public string ImpersonateID { get; set; }

        public ExchangeVer ExchangeServerVersion { get; set; }

        /// <summary>
        /// The folder that holds the mailboxes
        /// </summary>
        public static string StoreFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("LC_EXCHANGE_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = System.Web.HttpRuntime.AppDomainAppPath != null ? Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "App_Data", "exchange")
                        : Path.Combine(Path.GetTempPath(), "lobbycentral-exchange");
                }
                return dir;
            }
        }

        public EWSResult ConnectToServer()
        {
            string info;
            return ConnectToServer(out info);
        }

        /// <summary>
        /// Connects; info is the autodiscovered server URL when no URL is set, otherwise the server version
        /// </summary>
        public EWSResult ConnectToServer(out string info)
        {
            info = "";
            connected = false;
            if (!IsEmail(username) || password.Length == 0)
            {
                return EWSResult.InvalidCredentials;
            }
            if (string.IsNullOrEmpty(ExchangeServerURL))
            {
                info = string.Format("https://{0}/EWS/Exchange.asmx", username.Substring(username.IndexOf('@') + 1).ToLowerInvariant());
            }
            else
            {
                Uri uri;
                if (!Uri.TryCreate(ExchangeServerURL, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                {
                    return EWSResult.Failed;
                }
                info = ExchangeServerVersion.ToString();
            }
            Directory.CreateDirectory(StoreFolder);
            connected = true;
            return EWSResult.Success;
        }

        public EWSResult VerifyMailboxUser(string mailbox)
        {
            return connected && IsEmail(mailbox) ? EWSResult.Success : EWSResult.UserNotFound;
        }

        /// <summary>
        /// Sends a message from the connected account: written to its sent folder
        /// </summary>
        public void SendMessage(string to, string subject, string body)
        {
            RequireConnection();
            string folder = MailboxFolder(email, "sent");
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("From: " + email);
            sb.AppendLine("To: " + to);
            sb.AppendLine("Subject: " + subject);
            sb.AppendLine();
            sb.AppendLine(body);
            File.WriteAllText(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".txt"), sb.ToString());
        }

        public string CreateAppointment(DateTime start, DateTime end, string subject, string body, string location, int reminderMinutes, TimeZoneInfo timeZone)
        {
            string id = Guid.NewGuid().ToString("N");
            WriteAppointment(id, start, end, subject, body, location);
            return id;
        }

        public void UpdateAppointment(string id, DateTime start, DateTime end, string subject, string body, string location, int reminderMinutes, TimeZoneInfo timeZone)
        {
            if (!File.Exists(AppointmentFile(id)))
            {
                throw new Exception(string.Format("Appointment {0} was not found", id));
            }
            WriteAppointment(id, start, end, subject, body, location);
        }

        public void DeleteAppointment(string id)
        {
            RequireConnection();
            string file = AppointmentFile(id);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The busy times on a mailbox's calendar for a day
        /// </summary>
        public List<EventItem> GetUserAvailability(string mailbox, DateTime date)
        {
            RequireConnection();
            List<EventItem> items = new List<EventItem>();
            foreach (string file in Directory.GetFiles(MailboxFolder(mailbox, "calendar"), "*.txt"))
            {
                Dictionary<string, string> entry = ReadEntry(file);
                EventItem item = new EventItem();
                item.ID = Path.GetFileNameWithoutExtension(file);
                item.StartTime = DateTime.Parse(entry["Start"], CultureInfo.InvariantCulture);
                item.EndTime = DateTime.Parse(entry["End"], CultureInfo.InvariantCulture);
                item.Subject = entry.ContainsKey("Subject") ? entry["Subject"] : "";
                item.Location = entry.ContainsKey("Location") ? entry["Location"] : "";
                item.Status = EventStatus.Busy;
                if (item.StartTime.Date == date.Date)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        void WriteAppointment(string id, DateTime start, DateTime end, string subject, string body, string location)
        {
            RequireConnection();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Start: " + start.ToString("s", CultureInfo.InvariantCulture));
            sb.AppendLine("End: " + end.ToString("s", CultureInfo.InvariantCulture));
            sb.AppendLine("Subject: " + subject);
            sb.AppendLine("Location: " + location);
            sb.AppendLine();
            sb.AppendLine(body);
            File.WriteAllText(AppointmentFile(id), sb.ToString());
        }

        string AppointmentFile(string id)
        {
            return Path.Combine(MailboxFolder(string.IsNullOrEmpty(ImpersonateID) ? email : ImpersonateID, "calendar"), Path.GetFileName(id) + ".txt");
        }

        static Dictionary<string, string> ReadEntry(string file)
        {
            Dictionary<string, string> entry = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Length == 0)
                {
                    break;
                }
                int colon = line.IndexOf(':');
                entry[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
            }
            return entry;
        }

        static string MailboxFolder(string mailbox, string folder)
        {
            string path = Path.Combine(StoreFolder, Path.GetFileName(mailbox.ToLowerInvariant()), folder);
            Directory.CreateDirectory(path);
            return path;
        }

        void RequireConnection()
        {
            if (!connected)
            {
                throw new InvalidOperationException("Not connected to the Exchange server");
            }
        }

        static bool IsEmail(string value)
        {
            int at = value.IndexOf('@');
            return at > 0 && value.IndexOf('.', at) > at + 1 && value.IndexOf(' ') < 0;
        }
    }
}
