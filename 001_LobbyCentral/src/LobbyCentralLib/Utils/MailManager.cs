/*
 * Builds and sends one MailMessage per call, using the SMTP settings passed to the constructor.
 * The two shorter SendMessage overloads both reach the ArrayList overload: a single address is
 * wrapped in a one-item list, and plain text is the default. The message is given every
 * caller-owned Attachment in Attachments and a new Attachment for each path in FileAttachments.
 * The caller-owned attachments are detached again before the message is disposed, so they stay
 * usable. SmtpSettings.Apply adds the config file's pickup-directory delivery just before Send,
 * and any failure is rethrown as an Exception naming this type and method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Reflection;

namespace GalsaRel.Utils.Mail
{
    /// <summary>
    /// Sends mail through System.Net.Mail with the system's SMTP settings. The delivery method and pickup
    /// directory of the configuration file (system.net/mailSettings) apply.
    /// </summary>
    public class MailManager
    {
        /// <summary>
        /// Connection and credential settings, set once by the constructor and read on every send.
        /// </summary>
        private readonly string smtpUser;
        private readonly string smtpPass;
        private readonly string smtpServer;
        private readonly bool smtpAuth;
        private readonly int smtpPort;
        private readonly bool enableTLS;

        /// <summary>
        /// Public and writable: its value at send time becomes the From address.
        /// </summary>
        public string smtpSender;

        public string FriendlySenderName { get; set; }

        /// <summary>
        /// Attachment objects owned by the caller. They are added to every message and removed
        /// before it is disposed, so the caller disposes them.
        /// </summary>
        public List<Attachment> Attachments { get; set; }

        /// <summary>
        /// File paths. Each send opens a new Attachment per path, and that Attachment is disposed
        /// together with the message.
        /// </summary>
        public List<string> FileAttachments { get; set; }

        public MailManager(string user, string pass, string server, string sender, bool auth, int port, bool tls)
        {
            smtpUser = user;
            smtpPass = pass;
            smtpServer = server;
            smtpSender = sender;
            smtpAuth = auth;
            smtpPort = port;
            enableTLS = tls;
            // Empty defaults let SendMessage loop without setup. Lists later set to null are still
            // skipped by the checks in SendMessage.
            FriendlySenderName = "";
            Attachments = new List<Attachment>();
            FileAttachments = new List<string>();
        }

        public void SendMessage(string to, string subject, string body)
        {
            SendMessage(to, subject, body, false);
        }

        public void SendMessage(string to, string subject, string body, bool isHtml)
        {
            ArrayList recipients = new ArrayList();
            recipients.Add(to);
            SendMessage(recipients, subject, body, isHtml);
        }

        public void SendMessage(ArrayList to, string subject, string body, bool isHtml)
        {
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    try
                    {
                    // The display name is used only when FriendlySenderName is non-empty. A null
                    // or malformed sender makes MailAddress throw, and the outer catch wraps that
                    // exception.
                    message.From = string.IsNullOrEmpty(FriendlySenderName) ? new MailAddress(smtpSender) : new MailAddress(smtpSender, FriendlySenderName);
                    // Each element is cast to string and parsed by MailAddressCollection.Add. A
                    // non-string element or an invalid address throws and is wrapped.
                    foreach (string address in to)
                    {
                        message.To.Add(address);
                    }
                    message.Subject = subject;
                    message.Body = body;
                    message.IsBodyHtml = isHtml;
                    message.BodyEncoding = System.Text.Encoding.UTF8;
                    if (Attachments != null)
                    {
                        foreach (Attachment attachment in Attachments)
                        {
                            message.Attachments.Add(attachment);
                        }
                    }
                    if (FileAttachments != null)
                    {
                        foreach (string file in FileAttachments)
                        {
                            message.Attachments.Add(new Attachment(file));
                        }
                    }

                    // The port is set only when it is positive. With 0 or less, the client keeps
                    // its own default port.
                    SmtpClient client = new SmtpClient(smtpServer);
                    if (smtpPort > 0)
                    {
                        client.Port = smtpPort;
                    }
                    client.EnableSsl = enableTLS;
                    // Credentials are set only when authentication is on. Otherwise the client
                    // keeps its default credential settings.
                    if (smtpAuth)
                    {
                        client.UseDefaultCredentials = false;
                        client.Credentials = new NetworkCredential(smtpUser, smtpPass);
                    }
                    // Apply runs after all other settings, so a pickup directory in the config
                    // overrides delivery over the network for this client.
                    SmtpSettings.Apply(client).Send(message);
                    }
                    finally
                    {
                        // Runs before the using block disposes the message. MailMessage.Dispose
                        // disposes its attachments, so removing them here keeps the caller's
                        // objects open for later sends.
                        if (Attachments != null)
                        {
                            foreach (Attachment attachment in Attachments)
                            {
                                message.Attachments.Remove(attachment);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
