/*
 * Admin page whose empty load handler adds no behavior of its own.
 */
using System;

namespace ServiceCenter_Web.admin
{
    public class Default : PageBase_Admin
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
