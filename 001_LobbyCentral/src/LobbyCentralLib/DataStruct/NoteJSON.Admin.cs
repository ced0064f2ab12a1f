using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// The service's own notes, kept in the same JSON as its kiosk description (tblService.notes).
    /// </summary>
    public partial class NoteJSON
    {
        public string Notes { get; set; }
    }
}
