/*
 * Sends one text message to a list of phone numbers through the Twilio REST client on a background
 * thread. The caller fills Message, Recipients and the Twilio phone, account and token, creates a
 * thread over SendSMS, stores that thread in ProcessingThread and then starts it. SendSMS cleans
 * each number, sends to it, and then aborts the thread it runs on. The abort exception is
 * swallowed, and any other error is only logged.
 */
using System;
using System.Linq;

using Twilio;
using log4net;

namespace ServiceCenter_Web
{
    public class AsyncTwilio
    {
        private static readonly ILog log = LogManager.GetLogger("PrimaryLog");

        public string Message;

        public System.Threading.Thread ProcessingThread { get; set; }

        #region TwilioSMS
        public System.Collections.ArrayList Recipients { get; set; }
        public string TwilioPhone { get; set; }
        public string TwilioAccount { get; set; }
        public string TwilioToken { get; set; }
        #endregion

        public void SendSMS()
        {
            try
            {
                TwilioRestClient client = new TwilioRestClient(this.TwilioAccount, this.TwilioToken);
                foreach (string mobileNumber in this.Recipients)
                {
                    // Strips dashes, parentheses, spaces and dots, so "(555) 123-4567" becomes
                    // "5551234567".
                    string phoneAdd = (mobileNumber.Replace("-", ""));
                    phoneAdd = phoneAdd.Replace("(", "");
                    phoneAdd = phoneAdd.Replace(")", "");
                    phoneAdd = phoneAdd.Replace(" ", "");
                    phoneAdd = phoneAdd.Replace(".", "");

                    // A value such as "5551234567@host" keeps only the text before the first @,
                    // here "5551234567".
                    if (phoneAdd.Contains("@"))
                    {
                        string[] strArr = phoneAdd.Split('@');
                        phoneAdd = strArr[0];
                    }

                    // Every number gets a +1 prefix before it is sent.
                    var sms = client.SendSmsMessage(this.TwilioPhone, string.Format("+1{0}", phoneAdd), this.Message);
                }

                // When ProcessingThread is the thread running this method, as SendTwilioSMS
                // arranges, the abort raises ThreadAbortException right here, and the first catch
                // ends the method quietly.
                if (ProcessingThread != null)
                {
                    ProcessingThread.Abort();
                }
            }
            catch (System.Threading.ThreadAbortException)   //ThreadAbortException gets thrown when we call ProcessingThread.Abort() above, so don't log
            {
                return;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
