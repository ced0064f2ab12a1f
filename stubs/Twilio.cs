// Stand-in for Twilio's old REST client (TwilioRestClient.SendSmsMessage), which the served Twilio packages
// no longer have. SendSmsMessage records the message it would send in TwilioRestClient.Sent, and appends it
// (from, to and body, tab-separated, one line each) to SentFile so that another process can read it.
using System;
using System.Collections.Generic;
using System.IO;

namespace Twilio
{
    public class SMSMessage
    {
        public string From { get; set; }
        public string To { get; set; }
        public string Body { get; set; }
    }

    public class TwilioRestClient
    {
        static readonly List<SMSMessage> sent = new List<SMSMessage>();

        public TwilioRestClient(string accountSid, string authToken)
        {
            AccountSid = accountSid;
        }

        public string AccountSid { get; private set; }

        public static List<SMSMessage> Sent
        {
            get { lock (sent) { return new List<SMSMessage>(sent); } }
        }

        /// <summary>
        /// App_Data/twilio/sent.txt in the web application, &lt;temp&gt;/lobbycentral-twilio/sent.txt elsewhere
        /// </summary>
        public static string SentFile
        {
            get
            {
                string dir = System.Web.HttpRuntime.AppDomainAppPath != null ? Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "App_Data", "twilio")
                    : Path.Combine(Path.GetTempPath(), "lobbycentral-twilio");
                return Path.Combine(dir, "sent.txt");
            }
        }

        public SMSMessage SendSmsMessage(string from, string to, string body)
        {
            SMSMessage message = new SMSMessage() { From = from, To = to, Body = body };
            lock (sent)
            {
                sent.Add(message);
                Directory.CreateDirectory(Path.GetDirectoryName(SentFile));
                File.AppendAllText(SentFile, string.Format("{0}\t{1}\t{2}{3}", from, to, (body ?? "").Replace("\r", " ").Replace("\n", " "), Environment.NewLine));
            }
            return message;
        }
    }
}
