/*
 * Declares one hyperlink field and an empty Page_Load, adding no server-side behaviour.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ServiceCenter_Web
{
    public class NoAccess : System.Web.UI.Page
    {
        protected HyperLink lnkHome;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
