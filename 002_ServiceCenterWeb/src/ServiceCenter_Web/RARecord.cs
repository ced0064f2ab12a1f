/*
 * Serializable record of a request id, first and last name, a hit count and UID.
 */
using System;

namespace ServiceCenter_Web
{
    [Serializable()]
    public class RARecord
    {
        public int RequestID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Hits { get; set; }
        public int UID { get; set; }
    }
}
