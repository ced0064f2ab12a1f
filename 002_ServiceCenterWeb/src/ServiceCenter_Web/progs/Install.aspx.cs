/*
 * On the first request, shows the configured lobbyCentralServer value in the servername label.
 */
using System;

namespace ServiceCenter_Web.progs
{
    public partial class Install : PageBase_LoggedIn
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                servername.Text = Common.GetConfigValue("lobbyCentralServer");
            }
        }

    }
}
