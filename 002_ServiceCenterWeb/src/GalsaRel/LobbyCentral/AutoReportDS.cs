/*
 * Describes a scheduled report (recipients, when it runs, which date range it pulls and named
 * parameters) and converts that description to and from JSON with JavaScriptSerializer. Serialize
 * and Deserialize rewrap any error with the declaring type, method name, message and stack trace.
 */
using System;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Net.Mail;
using log4net;
using System.Reflection;

namespace GalsaRel.LobbyCentral
{
    [Serializable]
    public class AutoReportDS
    {
        public string ReportName { get; set; }
        public List<string> EmailList { get; set; }
        public FSAutoReport.RunOnType RunOn { get; set; }
        public int DaysToPull { get; set; }
        public FSAutoReport.PullType PullType { get; set; }
        public List<ParameterDS> Parameters { get; set; }
    }

    [Serializable]
    public class ParameterDS
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class FSAutoReport
    {
        /// <summary>
        /// JavaScriptSerializer writes enum values as numbers, so stored JSON depends on this
        /// order: Sunday is 0 and EndOfMonth is 9. Inserting or reordering members changes the
        /// meaning of saved reports.
        /// </summary>
        public enum RunOnType
        {
            Sunday, 
            Monday, 
            Tuesday, 
            Wednesday, 
            Thursday, 
            Friday, 
            Saturday, 
            Daily,
            FirstOfMonth,
            EndOfMonth
        }

        /// <summary>
        /// These values are also stored by number, from DaysBack as 0 to PreviousYear as 4.
        /// </summary>
        public enum PullType
        {
            DaysBack,
            PreviousMonth,
            MonthToDate,
            YearToDate,
            PreviousYear
        }

        public static string Serialize(AutoReportDS ds)
        {
            try
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();                  
                return ser.Serialize(ds);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static AutoReportDS Deserialize(string json)
        {
            try
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();
                // Members missing from the JSON keep their defaults, so EmailList or Parameters
                // can come back null.
                AutoReportDS items = ser.Deserialize<AutoReportDS>(json);
                return items;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
