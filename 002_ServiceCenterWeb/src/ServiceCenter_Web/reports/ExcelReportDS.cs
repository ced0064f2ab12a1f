using System;
using System.Collections.Generic;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web.reports
{
    /// <summary>
    /// An Excel (CSV) report definition, saved as JSON in tblLUT.extDesc (LUTTableID.ExcelReportGenerator).
    /// </summary>
    [Serializable]
    public class ExcelReportDS
    {
        public string ReportName { get; set; }
        public List<ReportField> ReportFields { get; set; }
        /// <summary>
        /// Saved definitions keep StartDate and EndDate at DateTime.MinValue; real dates are set
        /// only on the copy that is run.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string SortByField { get; set; }
        public string MatchOn { get; set; }
        public string EmailTo { get; set; }
        public DateTime RequestDateTime { get; set; }
        public string RequestedBy { get; set; }
        public int LocationID { get; set; }
        /// <summary>
        /// This page stores at most one id: 0 for all queues, or an empty list when none is chosen.
        /// </summary>
        public List<int> QueueID { get; set; }
        /// <summary>
        /// Saved JSON may lack this list, so it can deserialize as null; the loader checks for
        /// that.
        /// </summary>
        public List<int> WorkQueueID { get; set; }
    }

    /// <summary>
    /// A column of an Excel report: its SQL expression (or custom field) and its column name.
    /// </summary>
    [Serializable]
    public class ReportField
    {
        public string FriendlyName { get; set; }
        public string SQLFieldName { get; set; }
        /// <summary>
        /// Derived from FriendlyName by SQLCleaner, e.g. "Date In" becomes "Date_In".
        /// </summary>
        public string SQLColumnName { get; set; }
        /// <summary>
        /// 0 for built-in fields, which carry SQLFieldName; custom fields carry their field id and
        /// an empty SQLFieldName.
        /// </summary>
        public int CustomFieldID { get; set; }
        public ScreenTypeID CFScreenType { get; set; }
    }
}
