/*
 * Describes one custom field: its ID, name, type, the screen it belongs to, whether it is required
 * and enabled, and a nested options object.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// A custom field (tblCustomField).
    /// </summary>
    [Serializable]
    public partial class CustomFieldDS
    {
        public int FieldID { get; set; }
        public string FieldName { get; set; }
        public CustomFieldType FieldType { get; set; }
        public ScreenTypeID ScreenID { get; set; }
        public bool IsRequired { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Null until set, so readers of FieldValue must check before using it.
        /// </summary>
        public CustomFieldValue FieldValue { get; set; }
    }

    /// <summary>
    /// A custom field's options, kept as JSON (tblCustomField.fieldValues).
    /// </summary>
    [Serializable]
    public partial class CustomFieldValue
    {
        /// <summary>
        /// Kept as raw text; nothing in this class parses or checks its content.
        /// </summary>
        public string FieldValues { get; set; }
        public bool ShowInPendingList { get; set; }
        public bool ShowInService { get; set; }
        public bool ShowInQMonitor { get; set; }
    }
}
