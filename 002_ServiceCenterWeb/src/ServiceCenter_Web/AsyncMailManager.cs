/*
 * Sends email built from the public properties. SendMail sends one message to the whole Recipients
 * list. SendPackage sends one message per Envelope in Package. Callers fill the properties before
 * calling either method. Both methods skip addresses that fail Common.IsValidEmail and can delete
 * the FileAttachments files afterwards. After a successful send they abort ProcessingThread if one
 * is assigned. Errors are written to the PrimaryLog logger and are not rethrown.
 */
using System;
using System.IO;
using System.Web;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Net.Mail;
using log4net;
using GalsaRel.Utils.Mail;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;

namespace ServiceCenter_Web
{
    public class AsyncMailManager
    {
        /// <summary>
        /// SendMail reads its connection string from this, so it must be set before SendMail runs;
        /// SendPackage does not use it.
        /// </summary>
        public DBConnector DBConnector { get; set; }
        //The processing thread
        public Thread ProcessingThread { get; set; }
        //Recipient list
        public ArrayList Recipients { get; set; }
        //Subject
        public string Subject { get; set; }
        //Body
        public string Body { get; set; }
        //FriendlyName
        public string FriendlyName { get; set; }
        //Whether to send as HTML
        public bool SendAsHTML { get; set; }
        //Smtp Sender
        public string SMTPSender { get; set; }
        //List of attachments.
        public List<Attachment> Attachments { get; set; }
        //List of attachment files.
        public List<string> FileAttachments { get; set; }
        //Whether to delete attachments after sending
        public bool DeleteAttachmentsAfterSend { get; set; }
        
        //If sending a package, this is the packaged list.
        public List<Envelope> Package { get; set; }
        //Used to track the application context.
        public HttpContext CurrentContext { get; set; }

        private static readonly ILog log = LogManager.GetLogger("PrimaryLog");


        //default constructor.
        public AsyncMailManager()
        {
            // The collections start empty rather than null, so callers can Add to them directly;
            // Package stays null and must be assigned before SendPackage.
            Recipients = new ArrayList();
            Attachments = new List<Attachment>();
            FileAttachments = new List<string>();
            FriendlyName = "";
            // HttpContext.Current belongs to the request thread that creates this object. Keeping
            // it here lets both send methods use it later, even when they run on another thread.
            CurrentContext = HttpContext.Current;
        }

        /// <summary>
        /// Sends the mail
        /// </summary>
        public void SendMail()
        {
            try
            {
                // The SMTP settings are loaded from the database on every call. SendPackage
                // instead goes through Common.GetMailManager, which prefers the copy cached in the
                // session.
                var d = new RSystemData(CurrentContext);
                d.PrimaryConnect = DBConnector.GetConnectionString();
                var dsSystem = d.GetSystemData();

                if (!string.IsNullOrEmpty(dsSystem.SmtpServer))
                {
                    var mailManager = new MailManager(
                        dsSystem.SmtpUser,
                        dsSystem.SmtpPass,
                        dsSystem.SmtpServer,
                        dsSystem.SMTPSender,
                        dsSystem.SmtpAuth,
                        dsSystem.SMTPPort,
                        dsSystem.EnableTLS
                    );

                    mailManager.FriendlySenderName = FriendlyName;
                    mailManager.Attachments = Attachments;
                    mailManager.FileAttachments = FileAttachments;
                    if (!string.IsNullOrEmpty(SMTPSender))
                        mailManager.smtpSender = SMTPSender;
                    
                    var TempRecipients = new ArrayList();
                    // Recipients is an ArrayList, so each element is cast to string. Invalid
                    // addresses are dropped silently; if none remain, SendMessage still gets the
                    // empty list.
                    foreach (string to in Recipients)
                    {
                        if (Common.IsValidEmail(to)) TempRecipients.Add(to);
                    }
                    mailManager.SendMessage(TempRecipients, Subject, Body, SendAsHTML);

                    // Files are deleted only after SendMessage returns; if sending throws, control
                    // jumps to the catch and the files stay on disk.
                    if (DeleteAttachmentsAfterSend && FileAttachments != null)
                    {
                        foreach (var attachment in FileAttachments)
                        {
                            File.Delete(attachment);
                        }
                    }
                }

                // When ProcessingThread is the thread running this method, Abort raises
                // ThreadAbortException right here. The empty catch below absorbs it, so it is not
                // logged as an error.
                if (ProcessingThread != null) ProcessingThread.Abort();
            }
            catch (ThreadAbortException)
            {
                
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Sends the package
        /// </summary>
        public void SendPackage()
        {
            try
            {
                // GetMailManager returns null when no SMTP server is configured. The next line
                // then throws, and the failure is only logged.
                var mailManager = Common.GetMailManager(CurrentContext);

                mailManager.FriendlySenderName = FriendlyName;
                if (!string.IsNullOrEmpty(SMTPSender))
                    mailManager.smtpSender = SMTPSender;
                
                mailManager.Attachments = Attachments;
                mailManager.FileAttachments = FileAttachments;
                // Each envelope gets its own message: the shared Subject and attachments, with
                // env.Message as the body. Envelopes whose Email fails validation are skipped.
                foreach (Envelope env in Package)
                {
                    if (Common.IsValidEmail(env.Email))
                    {
                        mailManager.SendMessage(env.Email, Subject, env.Message, SendAsHTML);
                    }
                }

                if (DeleteAttachmentsAfterSend && FileAttachments != null)
                {
                    foreach (var attachment in FileAttachments)
                    {
                        File.Delete(attachment);
                    }
                }

                if (ProcessingThread != null)
                {
                    ProcessingThread.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
