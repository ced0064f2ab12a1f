/*
 * Holds one service row together with NoteJSON, the shape of the JSON kept in the service's notes
 * column. ServiceDS holds the notes, kiosk description and default-description flag as separate
 * properties. The same three values appear in NoteJSON, so a change to one type's members needs
 * the matching change in the other.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A service (tblService).
    /// </summary>
    [Serializable]
    public partial class ServiceDS
    {
        public int ServiceID { get; set; }
        public string ServiceName { get; set; }
        public int CategoryID { get; set; }
        public int Priority { get; set; }
        public int Duration { get; set; }
        /// <summary>
        /// Notes, KioskDescription and IsDefaultKioskDesc mirror the three NoteJSON members.
        /// </summary>
        public string Notes { get; set; }
        public string ColorCode { get; set; }
        public string KioskDescription { get; set; }
        public bool ShowInKiosk { get; set; }
        public bool IsDefaultKioskDesc { get; set; }
        public GeneralStatusType Status { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public string[] EmailList { get; set; }
    }

    /// <summary>
    /// The service's notes and kiosk description, kept as JSON in tblService.notes.
    /// </summary>
    [Serializable]
    public partial class NoteJSON
    {
        public string Notes { get; set; }
        public string KioskDescription { get; set; }
        public bool IsDefaultKioskDesc { get; set; }
    }
}
