/*
 * Sends scheduled activity e-mails. On each request it reads daily and monthly task settings,
 * stored as JSON in two lookup-table entries, and for each active setting with recipients calls
 * GenerateReport with that setting's date range. GenerateReport counts check-ins, completions,
 * abandons and wait and service minutes for each active location and each active queue from one
 * data view, fills an HTML template and hands the result to a mail sender on a background thread.
 * The database connector comes from the session's dbConnector entry through the context field,
 * which ProcessRequest sets before anything else reads it.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Web;
using FSLib;
using log4net;
using GalsaRel.DatabaseManager;
using System.Data;
using System.Threading;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Web.Script.Serialization;
using ServiceCenter_Web.appCode;

namespace ServiceCenter_Web.tasks
{
    /// <summary>
    /// Implements the session interfaces so the handler can read the session, which is where
    /// GetDBConnector finds its connector.
    /// </summary>
    public class TaskProcessor : IHttpHandler, System.Web.SessionState.IRequiresSessionState, System.Web.SessionState.IReadOnlySessionState
    {
        private ILog log = LogManager.GetLogger("PrimaryLog");
        /// <summary>
        /// Holds the current request's context for the helper methods; because IsReusable returns
        /// false, each request gets a new instance and this field is never shared between requests.
        /// </summary>
        HttpContext context = null;
        

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Stays 200 unless an exception jumps to the catch, which sets 400 instead.
                int contextCode = 200;
                this.context = context;
                JavaScriptSerializer jss = new JavaScriptSerializer();
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = GetDBConnector().GetConnectionString();
                // Both settings are read from the lookup table on every call, each keyed by the
                // enum value's own name.
                LookupTableModel dailyReport = lut.GetItem(LUTTableID.ReportDownloadTask, LUTTableID.ReportDownloadTask.ToString());
                LookupTableModel monthlyReport = lut.GetItem(LUTTableID.SummaryReportTask, LUTTableID.SummaryReportTask.ToString());
                TaskDS taskSettingsDaily = null;
                TaskDS taskSettingsMonthly = null;

                // An ExtDesc that is not JSON leaves the setting null, and that report is skipped
                // entirely.
                if (RBase.IsJSON(dailyReport.ExtDesc))
                    taskSettingsDaily = jss.Deserialize<TaskDS>(dailyReport.ExtDesc);

                if (RBase.IsJSON(monthlyReport.ExtDesc))
                    taskSettingsMonthly = jss.Deserialize<TaskDS>(monthlyReport.ExtDesc);

                //Daily Report & check if any task setting are defined and active & there is a destination email
                if (taskSettingsDaily != null && taskSettingsDaily.IsActive && taskSettingsDaily.Email.Count > 0)
                {
                    //daily report
                    DateTime dt = DateTime.Now.Date.AddDays(-1);
                    // The daily report covers yesterday: run on 5 May, dt is 4 May and serves as
                    // both start and end. It is sent on every call, and the date text follows the
                    // server culture's short date format.
                    string title = string.Format("LobbyCentral Daily Report {0}", dt.ToShortDateString());
                    string subject = string.Format("Service Activity {0}", dt.ToShortDateString());
                    //send email - for daily reports same date for start and end
                    GenerateReport(dt, dt, taskSettingsDaily.Email, title, subject);
                }
                //Monthly Report & check if any task setting are defined and active & there is a destination email
                if (taskSettingsMonthly != null)
                {
                    // The monthly report is sent only when the handler runs on the first day of a
                    // month, and only if the setting is active and has recipients.
                    DateTime dateToday = DateTime.Now;
                    //generate monthly report on the first day of the month
                    if (dateToday.Day == 1 && taskSettingsMonthly.IsActive && taskSettingsMonthly.Email.Count > 0)
                    {
                        //figure out for which month to run the report for - use previous month
                        DateTime dtStart = dateToday.Date.AddMonths(-1);
                        // Run on 1 March, dtStart is 1 February and dtEnd is the last day of
                        // February, so the report covers the whole previous month.
                        DateTime dtEnd = DateTime.Now.Date.AddDays(-1);
                        string title = string.Format("LobbyCentral Monthly Report {0}-{1}", dtStart.ToShortDateString(), dtEnd.ToShortDateString());
                        string subject = string.Format("Service Activity {0} - {1}", dtStart.ToShortDateString(), dtEnd.ToShortDateString());
                        //send email
                        GenerateReport(dtStart, dtEnd, taskSettingsMonthly.Email, title, subject);
                    }
                }
                context.Response.StatusCode = contextCode;
            }
            catch (Exception ex)
            {
                // Any exception ends processing here, including one rethrown by GenerateReport
                // during the daily report, so the monthly report is not attempted after a daily
                // failure.
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = "TaskProcessor failed with an Exception error.  Check the LobbyCentral WebApp log in Administration->System Logs for more information";
                log.ErrorFormat("{0}.{1}:{2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName,MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds and mails one report for the startDate to endDate range. Nothing is sent when the
        /// HTML template comes back null or empty.
        /// </summary>
        private void GenerateReport(DateTime startDate, DateTime endDate, List<string> emails, string title, string subject)
        {
            try
            {
                //get data
                FSTask rd = new FSTask();
                rd.PrimaryConnect = GetDBConnector().GetConnectionString();

                //get report template
                string html = HTMLTemplate.GetHTMLFile(HTMLFileType.DailyReport, context);
                
                //make sure we found the html template
                if (!string.IsNullOrEmpty(html))
                {
                    //get all locations that are active
                    RLocation loc = new RLocation();
                    loc.PrimaryConnect = GetDBConnector().GetConnectionString();
                    // Only locations with status 1 are reported, in location-name order, and that
                    // order carries into both HTML sections.
                    DataView locations = loc.GetLocations().DefaultView;
                    locations.RowFilter = "status = 1";
                    locations.Sort = "locationName";

                    // One view holds every row for the range; the loops below reuse it by changing
                    // RowFilter and Sort rather than querying again.
                    DataView overall = rd.GetDailyReportData(startDate, endDate);
                    List<LCDataSet> locationData = new List<LCDataSet>();

                    //iterate through locations, counter has to be at location level
                    foreach (DataRowView drvLoc in locations)
                    {
                        int location = rd.GetDataRowViewForType<int>(drvLoc, "locationID");
                        // Location totals use only this location's rows with queueType 0.
                        overall.RowFilter = string.Format("queueType = 0 AND locationID={0}", location);

                        LCDataSet lcData = new LCDataSet();
                        lcData.LocationName = rd.GetDataRowViewForType<string>(drvLoc, "locationName");
                        lcData.LocationData = new TimeSet();
                        lcData.QueueData = new List<QueueData>();

                        //iterate through location metrics
                        //The in and out counts have to be at the location level to be accurate
                        int lastRequestID = 0;
                        // Rows of the same request must sit next to each other. Each request
                        // counts once toward TotalIn, completed and abandoned, using the status on
                        // its first row, but every row adds its own wait and service minutes. The
                        // view has no Sort until the first queue loop runs; from then on the
                        // requestID sort set there also applies here.
                        foreach (DataRowView drvOverall in overall)
                        {
                            int requestID = rd.GetDataRowViewForType<int>(drvOverall, "requestID");
                            //if new request, then increment the "In" count, otherwise skip for multiple services on a request.
                            if (requestID != lastRequestID)
                            {
                                lcData.LocationData.TotalIn++;
                                RequestStatusType status = rd.GetDataRowViewForType<RequestStatusType>(drvOverall, "status");
                                //completed count
                                if (status == RequestStatusType.Completed)
                                    lcData.LocationData.TotalCompleted++;
                                //abandoned count
                                else if (status == RequestStatusType.Abandoned)
                                    lcData.LocationData.TotalAbandoned++;
                            }
                            //figure out avg wait and service times.
                            DateTime dtIn = rd.GetDataRowViewForType<DateTime>(drvOverall, "timeIn");
                            DateTime dtSeen = rd.GetDataRowViewForType<DateTime>(drvOverall, "timeSeen");
                            DateTime dtOut = rd.GetDataRowViewForType<DateTime>(drvOverall, "timeOut");
                            // A timestamp at or before 1900-01-01 is treated as unset, so a row
                            // missing any of the three times is left out of the time totals but
                            // still counted above.
                            if (dtIn > new DateTime(1900, 01, 01) && dtSeen > new DateTime(1900, 01, 01) && dtOut > new DateTime(1900, 01, 01))
                            {
                                double waitTime = dtSeen.Subtract(dtIn).TotalMinutes;
                                double svcTime = dtOut.Subtract(dtSeen).TotalMinutes;
                                // Convert.ToInt32 rounds to the nearest whole minute, with halves
                                // going to the even number: a 12.5-minute wait adds 12 and a
                                // 17.5-minute service adds 18.
                                lcData.LocationData.TotalWaitTimeInMin += Convert.ToInt32(waitTime);
                                lcData.LocationData.TotalSvcTimeInMin += Convert.ToInt32(svcTime);
                            }
                            lastRequestID = requestID;
                        }

                        //add queue level data
                        //get queues for that location that are active
                        RLMQueue lmq = new RLMQueue();
                        lmq.PrimaryConnect = GetDBConnector().GetConnectionString();
                        // Only the location's active queues get a row, and they are sorted by
                        // queue name.
                        DataView dv2 = lmq.GetQueues(location, GeneralStatusType.Active).DefaultView;
                        dv2.Sort = "queueName";
                        //iterate through queues
                        foreach (DataRowView queue in dv2)
                        {
                            int queueID = rd.GetDataRowViewForType<int>(queue, "queueID");
                            // This filter replaces the location filter and keys on queueID alone;
                            // sorting by requestID puts each request's rows together for the
                            // counting below.
                            overall.RowFilter = string.Format("queueID = {0}", queueID);
                            overall.Sort = "requestID";
                            //create structure to hold queue metrics
                            QueueData qd = new QueueData();
                            qd.TimeSet = new TimeSet();
                            qd.Name = rd.GetDataRowViewForType<string>(queue, "queueName");
                            // Reset for each queue so that a request seen in the previous queue is
                            // counted again here.
                            lastRequestID = 0;
                            //iterate through queue requests
                            foreach (DataRowView drvOverall in overall)
                            {
                                int requestID = rd.GetDataRowViewForType<int>(drvOverall, "requestID");
                                if (requestID != lastRequestID)
                                {
                                    qd.TimeSet.TotalIn++;
                                    RequestStatusType status = rd.GetDataRowViewForType<RequestStatusType>(drvOverall, "status");
                                    if (status == RequestStatusType.Completed)
                                        qd.TimeSet.TotalCompleted++;
                                    else if (status == RequestStatusType.Abandoned)
                                        qd.TimeSet.TotalAbandoned++;
                                }
                                DateTime dtIn = rd.GetDataRowViewForType<DateTime>(drvOverall, "timeIn");
                                DateTime dtSeen = rd.GetDataRowViewForType<DateTime>(drvOverall, "timeSeen");
                                DateTime dtOut = rd.GetDataRowViewForType<DateTime>(drvOverall, "timeOut");
                                if (dtIn > new DateTime(1900, 01, 01) && dtSeen > new DateTime(1900, 01, 01) && dtOut > new DateTime(1900, 01, 01))
                                {
                                    double waitTime = dtSeen.Subtract(dtIn).TotalMinutes;
                                    double svcTime = dtOut.Subtract(dtSeen).TotalMinutes;
                                    qd.TimeSet.TotalWaitTimeInMin += Convert.ToInt32(waitTime);
                                    qd.TimeSet.TotalSvcTimeInMin += Convert.ToInt32(svcTime);
                                }
                                lastRequestID = requestID;
                            }
                            lcData.QueueData.Add(qd);
                        }
                        locationData.Add(lcData);
                    }

                    //parse html to generate all-locations section
                    StringBuilder sbAllLocations = new StringBuilder();
                    // iCounter tracks the row position so the final location's row gets the
                    // lastRow class.
                    int iCounter = 1;
                    //iterate through location data
                    foreach (LCDataSet lcData in locationData)
                    {
                        if (iCounter < locationData.Count)
                            sbAllLocations.Append("<tr>");
                        else
                            sbAllLocations.Append("<tr class=\"lastRow\">");

                        sbAllLocations.AppendFormat("<td>{0}</td>", lcData.LocationName);
                        sbAllLocations.AppendFormat("<td class=\"alignRight\">{0}</td>", lcData.LocationData.TotalIn);
                        sbAllLocations.AppendFormat("<td class=\"alignRight\">{0}</td>", lcData.LocationData.TotalCompleted);
                        sbAllLocations.AppendFormat("<td class=\"alignRight\">{0}</td>", lcData.LocationData.TotalAbandoned);
                        int waitTime = 0;
                        int svcTime = 0;
                        // Averages use integer division, so 50 wait minutes over 3 check-ins shows
                        // 16. The wait average divides by all check-ins and the service average
                        // only by completed requests, and a zero count shows 0 instead of
                        // dividing.
                        if (lcData.LocationData.TotalIn > 0)
                            waitTime = lcData.LocationData.TotalWaitTimeInMin / lcData.LocationData.TotalIn;
                        if (lcData.LocationData.TotalCompleted > 0)
                            svcTime = lcData.LocationData.TotalSvcTimeInMin / lcData.LocationData.TotalCompleted;
                        sbAllLocations.AppendFormat("<td class=\"alignRight\">{0}</td>", waitTime);
                        sbAllLocations.AppendFormat("<td class=\"alignRight\" style=\"border-right:  1px solid #cccccc;\">{0}</td>", svcTime);
                        sbAllLocations.Append("</tr>");
                        iCounter++;
                    }

                    //parse html to generate queue-by-location
                    StringBuilder sbQueueByLocationRows = new StringBuilder();
                    //iterate through locations, then internal location queue data
                    foreach (LCDataSet lcData in locationData)
                    {
                        // Reset for each location because lastRow marks the final queue within
                        // that location's own table.
                        iCounter = 1;
                        sbQueueByLocationRows.AppendFormat("<h3>Location: {0}</h3>", lcData.LocationName);
                        sbQueueByLocationRows.Append("<table style=\"width: 100%;\" border=\"0\" cellspacing=\"0\">");
                        sbQueueByLocationRows.Append("<tr style=\"background-color: #eeeeee; padding-right: 15px; vertical-align: top; font-weight: 600;\">");
                        sbQueueByLocationRows.Append("<td>Queue</td>");
                        sbQueueByLocationRows.Append("<td class=\"alignCenter\" style=\"width: 15%;\">Checked-In</td>");
                        sbQueueByLocationRows.Append("<td class=\"alignCenter\" style=\"width: 15%;\">Completed</td>");
                        sbQueueByLocationRows.Append("<td class=\"alignCenter\" style=\"width: 15%;\">Abandoned</td>");
                        sbQueueByLocationRows.Append("<td class=\"alignCenter\" style=\"width: 15%;\">Avg Wait (m)</td>");
                        sbQueueByLocationRows.Append("<td class=\"alignCenter\" style=\"width: 15%;border-right:  1px solid #cccccc;\">Avg Service (m)</td></tr>");
                        foreach (QueueData qd in lcData.QueueData)
                        {
                            // The lastRow test compares against this location's queue count, and a
                            // location with no active queues gets a table with only the header
                            // row.
                            if (iCounter < lcData.QueueData.Count)
                                sbQueueByLocationRows.Append("<tr>");
                            else
                                sbQueueByLocationRows.Append("<tr class=\"lastRow\">");

                            sbQueueByLocationRows.AppendFormat("<td>{0}</td>", qd.Name);
                            sbQueueByLocationRows.AppendFormat("<td class=\"alignRight\">{0}</td>", qd.TimeSet.TotalIn);
                            sbQueueByLocationRows.AppendFormat("<td class=\"alignRight\">{0}</td>", qd.TimeSet.TotalCompleted);
                            sbQueueByLocationRows.AppendFormat("<td class=\"alignRight\">{0}</td>", qd.TimeSet.TotalAbandoned);
                            int waitTime = 0;
                            int svcTime = 0;
                            if (qd.TimeSet.TotalIn > 0)
                                waitTime = qd.TimeSet.TotalWaitTimeInMin / qd.TimeSet.TotalIn;
                            if (qd.TimeSet.TotalCompleted > 0)
                                svcTime = qd.TimeSet.TotalSvcTimeInMin / qd.TimeSet.TotalCompleted;
                            sbQueueByLocationRows.AppendFormat("<td class=\"alignRight\">{0}</td>", waitTime);
                            sbQueueByLocationRows.AppendFormat("<td class=\"alignRight\" style=\"border-right:  1px solid #cccccc;\">{0}</td>", svcTime);
                            sbQueueByLocationRows.Append("</tr>");
                            iCounter++;
                        }
                        sbQueueByLocationRows.Append("</table>");
                    }

                    // The template is expected to contain the [all-locations-body],
                    // [queue-by-location] and [title] placeholders; Replace leaves the text
                    // unchanged if one is missing.
                    html = html.Replace("[all-locations-body]", sbAllLocations.ToString());
                    html = html.Replace("[queue-by-location]", sbQueueByLocationRows.ToString());
                    html = html.Replace("[title]", title);

                    //send emails
                    AsyncMailManager mail = new AsyncMailManager();
                    mail.Subject = subject;
                    mail.FriendlyName = "LobbyCentral";
                    mail.SendAsHTML = true;
                    mail.SMTPSender = Common.GetConfigValue("mailSender");
                    mail.CurrentContext = context;
                    mail.Body = html;
                    mail.DBConnector = GetDBConnector();
                    mail.CurrentContext = this.context;
                    foreach (string recipient in emails)
                        mail.Recipients.Add(recipient);
                    //start the processing thread - not adding a Join anywhere so this won't delay waiting for it to be complete.
                    Thread processingThread = new Thread(mail.SendMail);
                    mail.ProcessingThread = processingThread;
                    // The thread is never joined, so the request returns before the mail is
                    // delivered, and a failure inside SendMail reaches neither this method's catch
                    // nor ProcessRequest.
                    processingThread.Start();
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the method name, message and stack trace in one message so that
                // ProcessRequest's log entry shows where the failure occurred.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName,MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
     
       
        public bool IsReusable
        {
            get { return false; }
        }

        private DBConnector GetDBConnector()
        {
            // Reads the connector the session holds under dbConnector; it depends on the context
            // field, so it works only after ProcessRequest has set that field.
            return (DBConnector)this.context.Session["dbConnector"];
        }

    }
    /// <summary>
    /// Holds one location's results: its location totals plus one QueueData per active queue, in
    /// queue-name order.
    /// </summary>
    public class LCDataSet
    {
        public string LocationName { get; set; }
        public TimeSet LocationData { get; set; }
        public List<QueueData> QueueData { get; set; }

    }
    public class QueueData
    {
        public string Name { get; set; }
        public TimeSet TimeSet { get; set; }
    }
    /// <summary>
    /// Holds the running totals for one location or queue; the averages are computed from these
    /// only when the HTML is built.
    /// </summary>
    public class TimeSet
    {
        public int TotalIn { get; set; }
        public int TotalCompleted { get; set; }
        public int TotalAbandoned { get; set; }
        public int TotalWaitTimeInMin { get; set; }
        public int TotalSvcTimeInMin { get; set; }
    }
}
