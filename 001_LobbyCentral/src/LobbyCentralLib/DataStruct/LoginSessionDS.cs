using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// A client's login session heartbeat (tblLoginSession).
    /// </summary>
    [Serializable]
    public partial class LoginSessionDS
    {
        public string ClientID { get; set; }
        public int UserID { get; set; }
        public int LocationID { get; set; }
        public DateTime LoginDateTime { get; set; }
    }
}
