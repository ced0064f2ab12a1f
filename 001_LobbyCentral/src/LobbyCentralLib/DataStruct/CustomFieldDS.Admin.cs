using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The field's id, so that an edited field (CustomFields) is written back to its own row.
    /// </summary>
    public partial class CustomFieldDS
    {
        public int FieldID { get; set; }
    }
}
