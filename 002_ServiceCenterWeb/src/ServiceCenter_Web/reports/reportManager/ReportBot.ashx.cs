/*
 * HTTP handler that runs each scheduled report listed in AutoReports.txt, one serialized entry per
 * line, and mails the result as a PDF. For each entry it works out a date range from the pull type
 * and loads the Stimulsoft report file. It then points the report's first database at the
 * session's connection, fills the date and custom parameters, hides dialog forms, renders, exports
 * to ~/reports/autoReports and sends one message per address. A single try wraps the whole loop,
 * so the first failing entry stops the remaining ones, writes its message to the response and logs
 * it.
 */
using GalsaRel.LobbyCentral;
using GalsaRel.Utils.Mail;
using log4net;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Dialogs;
using Stimulsoft.Report.Dictionary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;

namespace ServiceCenter_Web.reports.reportManager
{
    /// <summary>
    /// IReadOnlySessionState gives the handler session access without taking the session's write
    /// lock.
    /// </summary>
    public class ReportBot : IHttpHandler, IReadOnlySessionState
    {
        protected static readonly ILog log = LogManager.GetLogger("PrimaryLog");
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Null if the session holds no connector. The cast still succeeds in that case,
                // but the first report that reaches the connection step throws.
                DBConnector dbc = ((DBConnector)context.Session["dbConnector"]);

                string filePath =  context.Server.MapPath("~/reports/reportManager/AutoReports.txt");
                if (File.Exists(filePath))
                {
                    string[] rows = File.ReadAllLines(filePath);
                    foreach (string row in rows)
                    {
                        // Each line becomes one report request, carrying a file path, pull type,
                        // day count, extra parameters and recipients.
                        AutoReportDS rds = FSAutoReport.Deserialize(row);

                        //check to see if the person has permission for this report.
                        bool hasPermission = false;

                        //Testing if has role performed on navigation
                        hasPermission = true;

                        // A report file that does not exist is logged and skipped, and the loop
                        // moves on to the next line.
                        if (File.Exists(rds.ReportName) && hasPermission)
                        {
                            // Placeholder bounds that stay unchanged if PullType matches none of
                            // the cases below.
                            DateTime startDate = new DateTime(1900, 1, 1);
                            DateTime endDate = new DateTime(1900, 1, 1);
                            switch (rds.PullType)
                            {
                                case FSAutoReport.PullType.DaysBack:
                                    // DaysBack: with a DaysToPull of 7, start is now minus 7 days
                                    // and end is yesterday, and both keep the current time of day.
                                    startDate = DateTime.Now.AddDays(rds.DaysToPull * -1);
                                    endDate = DateTime.Now.AddDays(-1);
                                    break;
                                case FSAutoReport.PullType.MonthToDate:
                                    // MonthToDate: end is the first of this month plus one month
                                    // minus one day, which is the last day of the current month,
                                    // not today.
                                    startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                    endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                    endDate = endDate.AddMonths(1);
                                    endDate = endDate.AddDays(-1);
                                    break;
                                case FSAutoReport.PullType.PreviousMonth:
                                    // PreviousMonth: when run in March, start becomes February 1
                                    // and end is March 1 minus one day, the last day of February,
                                    // so leap years come out right.
                                    startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                    startDate = startDate.AddMonths(-1);
                                    endDate = startDate;
                                    endDate = endDate.AddMonths(1);
                                    endDate = endDate.AddDays(-1);
                                    break;
                                case FSAutoReport.PullType.PreviousYear:
                                    // PreviousYear: start is January 1 of last year and end is
                                    // December 31 of last year, reached as December 1 plus one
                                    // month minus one day.
                                    startDate = new DateTime(DateTime.Now.Year, 1, 1);
                                    startDate = startDate.AddYears(-1);
                                    endDate = new DateTime(DateTime.Now.Year, 12, 1);
                                    endDate = endDate.AddYears(-1);
                                    endDate = endDate.AddMonths(1);
                                    endDate = endDate.AddDays(-1);
                                    break;
                                case FSAutoReport.PullType.YearToDate:
                                    startDate = new DateTime(DateTime.Now.Year, 1, 1);
                                    // YearToDate ends at the current moment, including the time of
                                    // day.
                                    endDate = DateTime.Now;
                                    break;
                            }

                            StiReport rpt = new StiReport();
                            rpt.Load(rds.ReportName);

                            if (rpt != null)
                            {
                                // Casts the report's first database to StiSqlDatabase, so any
                                // other type throws here. The database is then cleared and
                                // re-added with the session's connection string.
                                StiSqlDatabase connection = (StiSqlDatabase)rpt.Dictionary.Databases[0];
                                connection.ConnectionString = dbc.GetConnectionString();
                                rpt.Dictionary.Databases.Clear();
                                rpt.Dictionary.Databases.Add(connection);

                                // Only the first data source is checked for the date parameters.
                                // When a date parameter is present, both the SQL parameter and the
                                // report variable of the same name get the short date string.
                                if (rpt.Dictionary.DataSources[0].Parameters["@startDate"] != null)
                                {
                                    rpt.Dictionary.DataSources[0].Parameters["@startDate"].ParameterValue = startDate.ToShortDateString();
                                    rpt["@startDate"] = startDate.ToShortDateString();
                                }

                                if (rpt.Dictionary.DataSources[0].Parameters["@endDate"] != null)
                                {
                                    rpt.Dictionary.DataSources[0].Parameters["@endDate"].ParameterValue = endDate.ToShortDateString();
                                    rpt["@endDate"] = endDate.ToShortDateString();
                                }

                                // Each saved parameter is set as a report variable when any data
                                // source declares it; with several matching sources, the same
                                // value is assigned again for each one.
                                foreach (ParameterDS parm in rds.Parameters)
                                {
                                    foreach (StiDataSource datasource in rpt.Dictionary.DataSources)
                                    {
                                        if (datasource.Parameters[parm.Name] != null)
                                        {
                                            rpt[parm.Name] = parm.Value;
                                        }
                                    }
                                }

                                StiComponentsCollection components = rpt.GetComponents();
                                foreach (StiComponent co in components)
                                {
                                    // Uses an exact type match, so subclasses of StiForm are not
                                    // hidden.
                                    if (co.GetType() == typeof(StiForm))
                                    {
                                        StiForm form = co as StiForm;
                                        form.Visible = false;
                                    }

                                }

                                rpt.Render(false);


                                // Spaces are stripped from the report name, so entries with the
                                // same report name share one PDF path.
                                string filename = context.Server.MapPath(string.Format("~/reports/autoReports/{0}.pdf", rpt.ReportName.Replace(" ", "")));
                                rpt.ExportDocument(StiExportFormat.Pdf, filename);


                                MailManager mm = ServiceCenter_Web.Common.GetMailManager();

                                //Simply attachments
                                mm.Attachments = new List<System.Net.Mail.Attachment>();
                                // The exported PDF is attached by its path to every message.
                                mm.FileAttachments = new List<string>();
                                mm.FileAttachments.Add(filename);
                                foreach (string email in rds.EmailList)
                                {
                                    // Sends a separate message to each address, with the report
                                    // name in the subject.
                                    mm.SendMessage(email, string.Format("Your LobbyCentral report [{0}]", rpt.ReportName), string.Format("Your LobbyCentral report is attached"), true);
                                }
                               

                                
                            }
                        }
                        else
                        {
                            log.ErrorFormat("Report file '{0}' was not found", rds.ReportName);
                        }
                    }

                }
                else
                {
                    log.ErrorFormat("ReportBot could not find '{0}'", filePath);
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is written back to the caller.
                context.Response.Write(ex.Message);
                log.Error(new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
