using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A file attached to a request.
    /// </summary>
    [Serializable]
    public partial class AttachmentDS
    {
        public string Filename { get; set; }
    }
}
