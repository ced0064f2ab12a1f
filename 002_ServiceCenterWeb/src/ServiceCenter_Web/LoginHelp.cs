/*
 * Shows in a label the identity name the current request is authenticated as, set on every load,
 * postbacks included.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using GalsaRel;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web
{
    public class LoginHelp : System.Web.UI.Page
    {
        protected Label lblWindowsLogin;

        protected void Page_Load(object sender, EventArgs e)
        {
            lblWindowsLogin.Text = System.Web.HttpContext.Current.User.Identity.Name;
        }
    }
}
