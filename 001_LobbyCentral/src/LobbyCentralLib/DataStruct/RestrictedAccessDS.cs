/*
 * Holds one restricted individual: an ID, the name, instructions, comments, and an image given
 * both as a filename and as raw bytes.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// A restricted individual.
    /// </summary>
    [Serializable]
    public partial class RestrictedAccessDS
    {
        public int UID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Instructions { get; set; }
        public string Comments { get; set; }
        public string ImageFilename { get; set; }
        /// <summary>
        /// Null when no image bytes are loaded; the filename may still be set.
        /// </summary>
        public byte[] ImageData { get; set; }
    }
}
