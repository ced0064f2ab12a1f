/*
 * Lists the files found in the directories of the log4net appenders in the first repository,
 * newest first, in a paged grid. A "viewLog" row command shows the selected file's text on the
 * page. Any other row command stores the file's path in ViewState["log"] and opens a mail modal.
 * sendLog_Click then reads that path and emails the file as an attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using log4net;
using log4net.Appender;
using log4net.Repository;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web.admin
{
    public partial class SystemLogs : PageBase_Admin
    {       
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    LoadFiles(0);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        private void LoadFiles(int pageIndex)
        {
            try
            {
                List<LogFile> tmpHash = new List<LogFile>();
                var repositories = LogManager.GetAllRepositories();
                // Only the first repository's appenders are scanned.
                var appenders = repositories[0].GetAppenders(); 
                var tmpFilepath = "";

                foreach (var appender in appenders)
                {
                    // Every appender must be a RollingFileAppender. Any other type fails the cast,
                    // and the exception is rethrown with this method's name.
                    var item = (RollingFileAppender)appender;
                    string filepath = Path.GetDirectoryName(item.File);

                    // Compares only with the previous appender's directory, so consecutive
                    // appenders that share a directory have it scanned once. Every file in that
                    // directory is listed, not just log files.
                    if (!filepath.Equals(tmpFilepath))
                    {
                        string[] filenames = Directory.GetFiles(filepath);

                        foreach (var file in filenames)
                        {
                            var log = new LogFile();
                            log.FilePath = file;
                            log.Filename = Path.GetFileName(file);
                            log.FileDate = System.IO.File.GetLastWriteTime(file);
                            System.IO.FileInfo finfo = new System.IO.FileInfo(file);
                            // Integer division by 1000 truncates, so a 1999-byte file shows as "1
                            // KB".
                            long sizeInKB = finfo.Length / 1000;
                            log.Size = string.Format("{0} KB", sizeInKB);
                            tmpHash.Add(log);
                        }
                    }

                    tmpFilepath = filepath;
                }

                // Newest files first, by last write time.
                var orderedHash = tmpHash.OrderByDescending(o => o.FileDate).ToList();
                lstLogs.DataSource = orderedHash;
                lstLogs.PageIndex = pageIndex;
                lstLogs.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        protected void lstLogs_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // Page commands are handled in lstLogs_PageIndexChanging.
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {                   
                    var filepath = GetDataKeyValueString(lstLogs, e.CommandArgument);

                    if (!string.IsNullOrEmpty(filepath))
                    {
                        if (e.CommandName.Equals("viewLog"))
                        {
                            // FileShare.ReadWrite allows the read even while the logger still has
                            // the file open for writing.
                            System.IO.FileStream fs = new System.IO.FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            string content = "";

                            using (StreamReader sr = new StreamReader(fs))
                            {
                                content = sr.ReadToEnd();
                            }

                            // Tabs are removed, and the text is HTML-encoded before it is shown.
                            content = content.Replace("\t", "");
                            logViewer.Text = HttpUtility.HtmlEncode(content);
                            Label1.Text = HttpUtility.HtmlEncode(filepath);
                        }
                        else
                        {
                            // The path is kept in ViewState so sendLog_Click can use it after the
                            // modal's postback.
                            ViewState["log"] = filepath;
                            OpenModal("mail-log");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstLogs_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadFiles(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void sendLog_Click(object sender, EventArgs e)
        {
            try
            {
                string filepath = ViewState["log"].ToString();

                // The file is checked again at send time because it may have been removed since
                // the list was built.
                if (System.IO.File.Exists(filepath))
                {
                    var mm = Common.GetMailManager();
                    // A null mail manager is treated as SMTP not being configured.
                    if (mm != null)
                    {
                        List<string> list = new List<string>();
                        list.Add(filepath);
                        mm.FileAttachments = list;

                        appCode.FSBranding fsb = new appCode.FSBranding();
                        var model = fsb.GetResellerModel();

                        // Uses a default product name for the subject unless a reseller model
                        // supplies its own.
                        string productName = "LobbyCentral";
                        if (model != null)
                            productName = model.ProductName;

                        mm.SendMessage(email.Text.Trim(), string.Format("{0} log file", productName), string.Format("Attached log file was sent from {0}", senderName.Text));
                        ShowDialogBox("Sent", "Log file was sent");

                        email.Text = "";
                        senderName.Text = "";
                        UpdatePanelEmail.Update();
                        CloseModal("mail-log");
                    }
                    else
                    {
                        ShowDialogBox("Error", "Email server has not been configured.  Please go to System Options and select the Network tab to configure your SMTP settings");
                    }                    
                }
                else
                {
                    ShowDialogBox("File Missing", "The requested log file is no longer available"); 
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void cancel_Click(object sender, EventArgs e)
        {
            email.Text = "";
            senderName.Text = "";
            UpdatePanelEmail.Update();
            CloseModal("mail-log");
        }
    }

    /// <summary>
    /// One grid row per file. FileDate drives the sort, and FilePath is presumably the data key
    /// read by lstLogs_RowCommand.
    /// </summary>
    public class LogFile
    {
        public string Filename { get; set; }
        public string FilePath { get; set; }
        public DateTime FileDate { get; set; }
        public string Size { get; set; }
    }
}
