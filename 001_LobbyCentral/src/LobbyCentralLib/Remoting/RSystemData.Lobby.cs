using System.Web;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The constructors of the system data: AsyncMailManager's mail thread creates it with the request's context
    /// and then sets PrimaryConnect.
    /// </summary>
    public partial class RSystemData : RBase
    {
        public RSystemData()
        {
        }

        public RSystemData(HttpContext context)
        {
        }
    }
}
