/*
 * Master page base that lets content pages run client-side functions by registering script through
 * ScriptManager, which also covers partial-page updates. RunJQueryScript builds a call such as
 * showModal('#dlg'). It either wraps that call in a document-ready handler or registers it as
 * startup script. OpenModal and CloseModal are thin wrappers over it. MenuControl and
 * InjectJavascript are empty virtual members that derived masters can override.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ServiceCenter_Web
{
    public class PageMaster : System.Web.UI.MasterPage
    {
        /// <summary>
        /// set to true to hide the <div class="sidebar"> in the menu.ascx
        /// default is not to hide
        /// </summary>
        public virtual void MenuControl(Boolean hide)
        {

        }

        protected void RunJQueryScript(string function)
        {
            RunJQueryScript(function, "", false);
        }

        protected void RunJQueryScript(string function, bool runAsStartup)
        {
            RunJQueryScript(function, "", runAsStartup);
        }

        /// <summary>
        /// The function name is also the registration key, so when one request registers the same
        /// function twice, only the first call is emitted. For example, "showModal" with args
        /// "'#dlg'" becomes "$(document).ready(function() {showModal('#dlg')});".
        /// </summary>
        protected void RunJQueryScript(string function, string args, bool runAsStartup)
        {
            string arguments = "(" + args + ")";

            if (!runAsStartup)
            {
                ScriptManager.RegisterClientScriptBlock(this.Page, typeof(Page), function, "$(document).ready(function() {" + function + arguments + "});", true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, typeof(Page), function, function + arguments, true);
            }
        }

        /// <summary>
        /// Injects updated javascript methods or new methods via jquery
        /// </summary>
        /// <param name="javascript"></param>
        public virtual void InjectJavascript(string javascript)
        {

        }

        public void OpenModal(string divName)
        {
            // divName gets a # prefix and quotes, so "editDlg" yields showModal('#editDlg').
            RunJQueryScript("showModal", string.Format("'#{0}'", divName), false);
        }

        public void CloseModal(string divName)
        {
            RunJQueryScript("closeModal", string.Format("'#{0}'", divName), false);
        }
    }
}
