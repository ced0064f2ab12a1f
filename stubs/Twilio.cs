// Stand-in for Twilio's old REST client (TwilioRestClient.SendSmsMessage), which the served Twilio packages
// no longer have. SendSmsMessage records the message it would send in TwilioRestClient.Sent.
using System.Collections.Generic;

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

        public SMSMessage SendSmsMessage(string from, string to, string body)
        {
            SMSMessage message = new SMSMessage() { From = from, To = to, Body = body };
            lock (sent)
            {
                sent.Add(message);
            }
            return message;
        }
    }
}
