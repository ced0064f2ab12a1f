/*
 * Holds one location: its ID, name, status, time zone given both as a string ID and an int, and a
 * maximum wait time.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A location (tblLocation).
    /// </summary>
    [Serializable]
    public partial class LocationDS
    {
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// TimezoneID and Timezone are separate fields; nothing here keeps them consistent.
        /// </summary>
        public string TimezoneID { get; set; }
        public int Timezone { get; set; }
        public int MaxWaitTime { get; set; }
    }
}
