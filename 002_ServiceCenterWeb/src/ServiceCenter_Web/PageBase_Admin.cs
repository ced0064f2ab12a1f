/*
 * Limits pages to administrators. Before the normal load runs, a request with no sessionUser in
 * session goes to the home page. A signed-in user whose level is neither Admin nor Owner goes to
 * NoAccess.aspx. OnInit in PageBase_LoggedIn has already run by this point.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Twilio;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

using FM.WebSync;


namespace ServiceCenter_Web
{
    public class PageBase_Admin : PageBase_LoggedIn
    {

        protected override void OnLoad(EventArgs e)
        {
            if (Session["sessionUser"] == null)
            {
                // Passing true ends the response, so a rejected request never reaches base.OnLoad.
                Response.Redirect("~/Default.aspx", true);
            }
            else
            {

                SessionUser sessionUser = (SessionUser)Session["sessionUser"];
                if (sessionUser.UserDS.UserLevel != UserLevelType.Admin && sessionUser.UserDS.UserLevel != UserLevelType.Owner)
                {
                    Response.Redirect("~/NoAccess.aspx", true);
                }
            }
            
            base.OnLoad(e);
        }

    }
}
