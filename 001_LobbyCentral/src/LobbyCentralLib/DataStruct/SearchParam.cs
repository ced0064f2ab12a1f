/*
 * Holds the criteria of a request search: a date range, four free-text buckets, and location and
 * user IDs.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// The criteria of a request search.
    /// </summary>
    [Serializable]
    public partial class SearchParam
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// The four buckets are plain strings with no fixed meaning set here; null and empty are
        /// both possible.
        /// </summary>
        public string SearchBucket1 { get; set; }
        public string SearchBucket2 { get; set; }
        public string SearchBucket3 { get; set; }
        public string SearchBucket4 { get; set; }
        public int LocationID { get; set; }
        public int UserID { get; set; }
    }
}
