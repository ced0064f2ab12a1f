/*
 * Builds a request report as CSV from a user-chosen field list and queue selection, saves it in
 * the configured attachment storage folder, and emails it to the requester. ExecuteReport works in
 * order: it assembles the SELECT list, adds only the joins the chosen columns need, adds date,
 * status, location and queue filters, and runs the query through the inherited GetRows using the
 * connection from DBConnector. It then writes the CSV and mails it. Context and DBConnector must
 * be set first, because the template, the mailer and the connection string all read them. Any
 * failure other than a thread abort sends a plain-text failure mail instead.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Web;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral;
using ServiceCenter_Web.appCode;

namespace ServiceCenter_Web
{
    public class AsyncExcelReportGen : RBase
    {
        private static readonly ILog localLog = LogManager.GetLogger("PrimaryLog");

        /// <summary>
        /// This thread is aborted at the end of a successful run, once the mail has been handed
        /// off.
        /// </summary>
        public Thread ProcessingThread { get; set; }
        public reports.ExcelReportDS ReportDS { get; set; }
        public HttpContext Context { get; set; }
        public DBConnector DBConnector { get; set; }
        
        public void ExecuteReport()
        {
            try
            {
                // Makes the request context current on this worker thread, so any code reading
                // HttpContext.Current during the run sees the original request.
                HttpContext.Current = Context;
                StringBuilder sql = new StringBuilder();
                sql.Append("SELECT ");
                int fieldCounter = 1;
                int customFieldCounter = 0;
                // Standard fields emit "SQLFieldName AS SQLColumnName", while custom fields read
                // fieldValue from alias CVn, where n counts custom fields only. With fields [name,
                // custom 7, phone, custom 9], custom 7 is CV0 and custom 9 is CV1. This matches
                // the join loop below, which must walk the list in the same order.
                foreach (reports.ReportField field in ReportDS.ReportFields)
                {
                    if (field.CustomFieldID == 0)
                    {
                        sql.AppendFormat("{0} AS {1}", field.SQLFieldName, field.SQLColumnName);
                    }
                    else
                    {
                        sql.AppendFormat("CV" + customFieldCounter.ToString() + ".fieldValue AS {0}", field.SQLColumnName);
                        customFieldCounter++;
                    }
                    // A comma follows every column but the last; fieldCounter is 1-based, so with
                    // 3 fields, commas follow the first two.
                    if (fieldCounter < ReportDS.ReportFields.Count) sql.Append(",");
                    fieldCounter++;
                }

                //Create a list of queues in order to build the where clause easily
                List<int> allQueues = new List<int>();                
                foreach (int q in ReportDS.QueueID)
                {
                    allQueues.Add(q);
                }
                foreach (int q in ReportDS.WorkQueueID)
                {
                    allQueues.Add(q);
                }

                // A snapshot of the SELECT list alone. The joins below are chosen by searching it
                // for table names and aliases, so a field that names a table pulls in that table's
                // join.
                string selColumns = sql.ToString();

                sql.Append(" FROM tblRequest ");
                sql.Append(" LEFT JOIN tblRequestTicket ON tblRequestTicket.requestID = tblRequest.requestID ");
                // tblCustomer is also joined for tblCompany columns and for customer-screen custom
                // fields, because their joins refer to tblCustomer.companyID and
                // tblCustomer.customerID.
                if (selColumns.Contains("tblCustomer") || selColumns.Contains("tblCompany") || ReportDS.ReportFields.Exists(f => f.CustomFieldID > 0 && f.CFScreenType == ScreenTypeID.customer)) sql.Append(" LEFT JOIN tblCustomer ON tblCustomer.customerID = tblRequest.customerID ");
                if (selColumns.Contains("tblRequest_Service"))
                {
                    // Only ordinal 0 is joined, so each request contributes its first service line
                    // and additional services do not multiply rows.
                    sql.Append(" LEFT JOIN tblRequest_Service ON (tblRequest_Service.requestID = tblRequest.requestID AND tblRequest_Service.ordinal = 0) ");
                    sql.Append(" LEFT JOIN tblService ON tblService.serviceID = tblRequest_Service.serviceID ");
                }
                sql.Append(" LEFT JOIN tblQueue ON tblQueue.queueID = tblRequest.queueID ");
                sql.Append(" LEFT JOIN tblLocation on tblLocation.locationID = tblQueue.locationID ");                
                if (selColumns.Contains("tblAccount"))
                {
                    sql.Append(" LEFT JOIN tblCustomerAccount on tblCustomerAccount.customerID = tblRequest.customerID ");
                    sql.Append(" LEFT JOIN tblAccount on tblAccount.accountID = tblCustomerAccount.accountID");
                }
                // This comes after the tblCustomer join, which its ON clause depends on.
                if (selColumns.Contains("tblCompany")) sql.Append(" LEFT JOIN tblCompany ON tblCustomer.companyID = tblCompany.companyID");
                if (selColumns.Contains("tblUser")) sql.Append(" LEFT JOIN tblUser ON tblUser.userID = tblRequest.requestedUserID");
                // CU is the ticket's user and CB is the request's creator. Both are aliases of
                // tblUser, detected by the prefixes "CU." and "CB.".
                if (selColumns.Contains("CU.")) sql.Append(" LEFT JOIN tblUser AS CU ON CU.userID = tblRequestTicket.userID");
                if (selColumns.Contains("CB.")) sql.Append(" LEFT JOIN tblUser AS CB ON CB.userID = tblRequest.createdBy");

                int customFieldJoinCounter = 0;
                foreach (reports.ReportField field in ReportDS.ReportFields)
                {
                    if (field.CustomFieldID > 0)
                    {
                        string relationOnField = "tblRequest.requestID";
                        if (field.CFScreenType == ScreenTypeID.customer)
                        {
                            //Custom field references a customer record
                            relationOnField = "tblCustomer.customerID";
                        }
                        // The argument order is counter, relation column, field ID. So CV0 for
                        // custom field 7 on a customer screen joins on fieldID = 7 AND relationID
                        // = tblCustomer.customerID, while other screens relate on
                        // tblRequest.requestID.
                        sql.AppendFormat(" LEFT JOIN tblCustomField_Value as CV{0} ON CV{0}.fieldID = {2} AND CV{0}.relationID = {1}", customFieldJoinCounter, relationOnField, field.CustomFieldID);
                        customFieldJoinCounter++;
                    }
                }
                // Keeps requests that have a ticket, other than action 5, whose MatchOn column
                // falls from startDate up to but not including the day after endDate (MySQL
                // DATE_ADD). The whole end day is therefore included.
                sql.AppendFormat(" WHERE tblRequest.requestID IN (SELECT requestID FROM tblRequestTicket WHERE requestID=tblRequest.requestID  AND ticketAction <> 5 AND {0} >= @startDate AND {0} < DATE_ADD(@endDate, INTERVAL 1 DAY)) ", ReportDS.MatchOn);
                sql.Append(" AND tblRequest.status <> 0 AND tblRequest.status <> 1 ");
                // Statuses 0 and 1 are excluded. Rows keep only ticket action 1, or action 4 with
                // a timeSeen later than the 1900-01-01 placeholder. An @locationID of 0 matches
                // every location.
                sql.Append(" AND (tblRequestTicket.ticketAction = 1 OR (tblRequestTicket.ticketAction=4 AND tblRequestTicket.timeSeen > '1900-01-01'))");
                sql.Append(" AND (tblQueue.locationID = @locationID OR @locationID=0)");
                
                //Build a string of queues.  We will make sure things get put into where clause in correct order.
                StringBuilder queues = new StringBuilder();
                // A 0 in QueueID selects all queues and becomes a queueType 0 test. Otherwise the
                // positive IDs are ORed, so [3,5] gives "(tblRequest.queueID = 3  OR
                // tblRequest.queueID = 5 )".
                if (ReportDS.QueueID.Contains(0))
                {
                    //all queues selected
                    queues.Append(" tblQueue.queueType = 0");
                }
                else
                {
                    queues.Append(" (");
                    int counter = 1;
                    foreach (int queue in ReportDS.QueueID)
                    {
                        if (queue > 0)
                        {
                            queues.AppendFormat("tblRequest.queueID = {0} ", queue);
                            if (counter < ReportDS.QueueID.Count) queues.Append(" OR ");
                        }
                        counter++;
                    }
                    queues.AppendFormat(")");
                }

                //Build a string of work queues.  We will make sure things get put into where clause in correct order.
                StringBuilder workQueues = new StringBuilder();
                // Work queues follow the same pattern, where 0 means every queue of type 1.
                if (ReportDS.WorkQueueID.Contains(0))
                {
                    //all workqueues selected
                    workQueues.Append(" tblQueue.queueType = 1");
                }
                else
                {
                    workQueues.Append(" (");
                    int counter = 1;
                    foreach (int queue in ReportDS.WorkQueueID)
                    {
                        if (queue > 0)
                        {
                            workQueues.AppendFormat("tblRequest.queueID = {0} ", queue);
                            if (counter < ReportDS.WorkQueueID.Count) workQueues.Append(" OR ");
                        }
                        counter++;
                    }
                    workQueues.AppendFormat(")");
                }

                // These three cases add the queue filter, the work queue filter, or both ORed in
                // one parenthesised group, so the OR cannot escape the preceding ANDs. With both
                // lists empty, no queue filter is added.
                if (ReportDS.QueueID.Count > 0 && ReportDS.WorkQueueID.Count == 0)
                {
                    sql.Append(" AND ");
                    sql.Append(queues);
                }

                if (ReportDS.QueueID.Count == 0 && ReportDS.WorkQueueID.Count > 0)
                {
                    sql.Append(" AND ");
                    sql.Append(workQueues);
                }

                if (ReportDS.QueueID.Count > 0 && ReportDS.WorkQueueID.Count > 0)
                {                    
                    sql.Append(" AND (");
                    sql.Append(queues);
                    sql.Append(" OR ");
                    sql.Append(workQueues);
                    sql.Append(")");
                }

                // Rows are grouped by location first. The second key is the SQLFieldName of a
                // ReportField stored as JSON in SortByField, or timeIn when SortByField is empty.
                sql.Append(" ORDER BY tblLocation.locationName");
                if (!string.IsNullOrEmpty(ReportDS.SortByField))
                {
                    System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    reports.ReportField field = ser.Deserialize<reports.ReportField>(ReportDS.SortByField);
                    sql.AppendFormat(", {0}", field.SQLFieldName);
                }
                else
                {
                    sql.Append(", tblRequest.timeIn");
                }

                localLog.Debug(sql.ToString());

                this.PrimaryConnect = this.DBConnector.GetConnectionString();
                ParamHash ph = new ParamHash();
                ph.Add("@startDate", ReportDS.StartDate, System.Data.DbType.Date);
                ph.Add("@endDate", ReportDS.EndDate, System.Data.DbType.Date);
                ph.Add("@locationID", ReportDS.LocationID, System.Data.DbType.Int32);
                System.Data.DataSet ds = this.GetRows(ph, sql.ToString());

                // The header row holds quoted column names, comma separated, with a newline after
                // the last.
                StringBuilder sbCSV = new StringBuilder();
                System.Data.DataTable dt = ds.Tables[0];
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    sbCSV.AppendFormat("\"{0}\"", dt.Columns[i].ColumnName);
                    if (i < dt.Columns.Count - 1)
                    {
                        sbCSV.Append(",");
                    }
                    else
                    {
                        sbCSV.Append(Environment.NewLine);
                    }
                }

                // Each value is converted with ToString, stripped of double quotes and wrapped in
                // quotes, so He said "hi" becomes "He said hi"; DBNull becomes an empty quoted
                // field.
                foreach (System.Data.DataRowView row in dt.DefaultView)
                {
                    for (int i = 0; i <= dt.Columns.Count - 1; i++)
                    {
                        string s = row[i].ToString();
                        s = s.Replace("\"", "");
                        sbCSV.AppendFormat("\"{0}\"", s);
                        if (i < dt.Columns.Count - 1)
                        {
                            sbCSV.Append(",");
                        }
                        else
                        {
                            sbCSV.Append(Environment.NewLine);
                        }
                    }
                }

                localLog.Debug(sbCSV.ToString());

                GalsaRel.Utils.Security.PassGen pg = new GalsaRel.Utils.Security.PassGen();
                string attachmentStorage = Common.GetConfigValue(Common.ConfigFileType.Application, "attachmentStorage");                
                // The file is named by GenPassLowercase(12) plus .csv inside attachmentStorage,
                // and the folder is created when absent.
                string filePath = System.IO.Path.Combine(attachmentStorage, string.Format("{0}.csv", pg.GenPassLowercase(12)));
                if (!System.IO.Directory.Exists(attachmentStorage))
                {
                    System.IO.Directory.CreateDirectory(attachmentStorage);
                }
                System.IO.File.WriteAllText(filePath, sbCSV.ToString());

                AsyncMailManager mMan = new AsyncMailManager();
                mMan.Recipients = new ArrayList();
                mMan.Recipients.Add(ReportDS.EmailTo);
                mMan.FileAttachments.Add(filePath);
                mMan.FriendlyName = "LobbyCentral";
                mMan.SendAsHTML = true;
                mMan.CurrentContext = Context;
                mMan.Subject = "CSV report attached";
                // The body comes from the CSVReportReady template, with [requested-by],
                // [request-time] and [request-date] filled in from the report request. The
                // attachment is deleted after sending.
                string body = HTMLTemplate.GetHTMLFile(HTMLFileType.CSVReportReady, Context);
                body = body.Replace("[requested-by]", ReportDS.RequestedBy);
                body = body.Replace("[request-time]", ReportDS.RequestDateTime.ToShortTimeString());
                body = body.Replace("[request-date]", ReportDS.RequestDateTime.ToShortDateString());                
                mMan.Body = body;
                mMan.DeleteAttachmentsAfterSend = true;
                mMan.DBConnector = this.DBConnector;
                mMan.SendMail();


                //Kill thread
                ProcessingThread.Abort();
            }
            catch (ThreadAbortException)
            {
                //do nothing;
            }
            catch (Exception exc)
            {
                // Any failure other than the abort sends a plain-text notice with no attachment,
                // naming the report and using the reportSender config value as sender, and then
                // logs the error.
                AsyncMailManager mMan = new AsyncMailManager();
                mMan.Recipients = new ArrayList();
                mMan.Recipients.Add(ReportDS.EmailTo);                
                mMan.FriendlyName = "LobbyCentral";
                mMan.SendAsHTML = false;
                mMan.Subject = "CSV report generation failed";                
                mMan.Body = string.Format("CSV report {0} did not complete due to a system error.\n\nPlease run the report again or contact your system administrator for assistance.", ReportDS.ReportName);
                mMan.DeleteAttachmentsAfterSend = false;
                mMan.SMTPSender = Common.GetConfigValue("reportSender");
                mMan.DBConnector = this.DBConnector;
                mMan.SendMail();

                localLog.Error(exc);
            }
        }
    }
}
