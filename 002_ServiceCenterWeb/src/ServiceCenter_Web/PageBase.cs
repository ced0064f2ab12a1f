/*
 * Gives every page its session state and a set of helpers that turn server-side calls into client
 * script. OnInit picks up the page's ScriptManager and, when the session holds one, the
 * DBConnector. The dialog, message, modal and unblock helpers all go through RunJQueryScript,
 * which writes a "function(args)" call and registers it either as a script block that waits for
 * jQuery's document-ready or as a startup script. String arguments become JavaScript string
 * literals through JsString. The grid and list helpers wrap GridView event arguments and DataKeys
 * lookups, and turn null or DBNull into "" or 0.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

using log4net;

using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
    /// <summary>
    /// Base of the site's pages: the session's database connector and system data, the log, and the helpers the
    /// pages call for dialogs, modals, client scripts, grids and lists (client functions in scripts/site.js).
    /// </summary>
    public class PageBase : System.Web.UI.Page
    {
        /// <summary>
        /// Static, so one logger is shared by every page instance; the handlers log under the same
        /// "PrimaryLog" name.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger("PrimaryLog");

        public SystemDataModel systemData;

        /// <summary>
        /// OnInit fills this from Session["dbConnector"] only while it is still null, so a value
        /// set earlier is kept; it stays null when the session holds none.
        /// </summary>
        public DBConnector dbConnector;

        /// <summary>
        /// True where Windows sign-on (LogonUser, ADVAPI32) cannot be had: on any host that is not Windows.
        /// </summary>
        protected bool isHosted = Environment.OSVersion.Platform != PlatformID.Win32NT;

        /// <summary>
        /// The page's ScriptManager (in the master page)
        /// </summary>
        protected ScriptManager sm;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Null when the page has no ScriptManager, in which case SetAjaxFocus falls back to
            // Control.Focus.
            sm = ScriptManager.GetCurrent(this);
            if (Context.Session != null && Context.Session["dbConnector"] != null && dbConnector == null)
            {
                dbConnector = (DBConnector)Context.Session["dbConnector"];
            }
        }

        /// <summary>
        /// Logs the exception and shows its message in the error dialog
        /// </summary>
        public void ThrowException(Exception ex)
        {
            // Response.Redirect and Response.End stop the page by throwing ThreadAbortException,
            // so it is ignored here and a redirect made inside a try block is neither logged nor
            // shown as an error.
            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }
            log.Error(string.Format("Page:  {0}", HttpContext.Current.Request.Url), ex);
            // Both calls register startup scripts, which render in the order they are registered,
            // so the unblock call comes before the dialog call.
            UnblockUI();
            ShowDialogBox("Error", "An error has occurred:  " + ex.Message);
        }

        public void ShowDialogBox(string title, string message)
        {
            ShowDialogBox(title, message, "", 0, "");
        }

        public void ShowDialogBox(string title, string message, string redirectUrl)
        {
            ShowDialogBox(title, message, "", 0, redirectUrl);
        }

        public void ShowDialogBox(string title, string message, int width)
        {
            ShowDialogBox(title, message, "", width, "");
        }

        /// <summary>
        /// Shows the site's dialog box; OK goes to redirectUrl when one is given
        /// </summary>
        public void ShowDialogBox(string title, string message, string icon, int width, string redirectUrl)
        {
            // Only app-relative paths are resolved, so "~/Repair.aspx" becomes a path under the
            // application root; absolute and page-relative URLs pass through unchanged.
            if (!string.IsNullOrEmpty(redirectUrl) && redirectUrl.StartsWith("~"))
            {
                redirectUrl = ResolveUrl(redirectUrl);
            }
            RunJQueryScript("showDialogBox", string.Format("{0},{1},{2},{3},{4}", JsString(title), JsString(message),
                JsString(icon), width, JsString(redirectUrl)), true);
        }

        public void ShowActionMessage(string message)
        {
            RunJQueryScript("showActionMessage", JsString(message), true);
        }

        public void ShowActionMessage(string message, QueueType queueType)
        {
            // The queue type is sent as its integer enum value.
            RunJQueryScript("showActionMessage", string.Format("{0},{1}", JsString(message), (int)queueType), true);
        }

        public void ShowHelpBox(string message)
        {
            RunJQueryScript("showHelpBox", JsString(message), true);
        }

        public void RunJQueryScript(string function)
        {
            RunJQueryScript(function, "", false);
        }

        public void RunJQueryScript(string function, string args)
        {
            RunJQueryScript(function, args, false);
        }

        public void RunJQueryScript(string function, bool runAsStartup)
        {
            RunJQueryScript(function, "", runAsStartup);
        }

        /// <summary>
        /// Calls a client function once the page (or the partial postback) has loaded
        /// </summary>
        public void RunJQueryScript(string function, string args, bool runAsStartup)
        {
            string arguments = "(" + args + ")";
            // The whole call text is the registration key, so the same function with the same
            // arguments is emitted once per request, while a different argument produces a second
            // script.
            string key = function + arguments;
            if (!runAsStartup)
            {
                // Without runAsStartup the call is wrapped in $(document).ready so it waits for
                // the DOM, and it depends on jQuery being on the page.
                ScriptManager.RegisterClientScriptBlock(this, typeof(Page), key, "$(document).ready(function() {" + function + arguments + "});", true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(this, typeof(Page), key, function + arguments + ";", true);
            }
        }

        public void OpenModal(string divName)
        {
            // divName must be the element's client-side id; it is written straight into the
            // selector string '#divName' without going through JsString.
            RunJQueryScript("showModal", string.Format("'#{0}'", divName), false);
        }

        public void CloseModal(string divName)
        {
            RunJQueryScript("closeModal", string.Format("'#{0}'", divName), false);
        }

        public void UnblockUI()
        {
            RunJQueryScript("unblockUI", true);
        }

        public void MenuControl(bool hide)
        {
            PageMaster master = Master as PageMaster;
            // Nothing happens when the master page is not a PageMaster.
            if (master != null)
            {
                master.MenuControl(hide);
            }
        }

        public void SetAjaxFocus(Control control)
        {
            if (sm != null)
            {
                // ScriptManager.SetFocus also works during partial postbacks, which Control.Focus
                // does not.
                sm.SetFocus(control);
            }
            else
            {
                control.Focus();
            }
        }

        /// <summary>
        /// Tells the user list of the chat (instant messages) that a user logged in or out
        /// </summary>
        public void UpdateChatList(string action, int userID)
        {
            try
            {
                // The published message is JSON such as {"action":"...","userID":12}.
                string data = new JavaScriptSerializer().Serialize(new { action = action, userID = userID });
                FM.WebSync.Server.WebSyncServer.Publish("/chat", data);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception that carries only the message,
                // prefixed "ServiceCenter_Web.PageBase.UpdateChatList: ", so the inner exception
                // and its stack trace are not kept.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The value of a query string parameter, "" when it is absent
        /// </summary>
        public string GetQueryStringValue(string name)
        {
            string value = Request.QueryString[name];
            // A parameter that is present but empty also gives "".
            return value == null ? "" : value;
        }

        public string GetTextFieldValue(TextBox textBox)
        {
            return textBox.Text.Trim();
        }

        /// <summary>
        /// The current date and time at the session's location (its time zone), else the server's
        /// </summary>
        public DateTime GetLocalDateTime()
        {
            try
            {
                DateTime datetime = DateTime.Now;
                SessionUser sessionUser = HttpContext.Current.Session == null ? null : HttpContext.Current.Session["sessionUser"] as SessionUser;
                if (sessionUser != null && sessionUser.LocationDS != null && !string.IsNullOrEmpty(sessionUser.LocationDS.TimezoneID))
                {
                    // Server local time is used when there is no session, no user, no location or
                    // an empty TimezoneID. FindSystemTimeZoneById throws for an unknown id, and
                    // that error is rethrown with the "GetLocalDateTime:  " prefix.
                    datetime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(sessionUser.LocationDS.TimezoneID));
                }
                return datetime;
            }
            catch (Exception ex)
            {
                throw new Exception("GetLocalDateTime:  " + ex.Message);
            }
        }

        public void SetDropDownListSelection(string value, DropDownList list)
        {
            // Clearing first means at most the matching item ends up selected; when no item
            // matches, no item carries the selected flag.
            list.ClearSelection();
            ListItem item = list.Items.FindByValue(value);
            if (item != null)
            {
                item.Selected = true;
            }
        }

        public void SetDropDownListSelection(int value, DropDownList list)
        {
            // The int and long overloads match on ToString, so 7 finds the value "7" but not "07".
            SetDropDownListSelection(value.ToString(), list);
        }

        public void SetDropDownListSelection(long value, DropDownList list)
        {
            SetDropDownListSelection(value.ToString(), list);
        }

        /// <summary>
        /// Checks the item with this value (others keep their state)
        /// </summary>
        public void SetCheckBoxSelection(string value, ListControl list)
        {
            ListItem item = list.Items.FindByValue(value);
            if (item != null)
            {
                item.Selected = true;
            }
        }

        public void SetRadioListOption(int value, RadioButtonList list)
        {
            // Same clear-then-select rule as SetDropDownListSelection, so a value that is missing
            // leaves no option chosen.
            list.ClearSelection();
            ListItem item = list.Items.FindByValue(value.ToString());
            if (item != null)
            {
                item.Selected = true;
            }
        }

        /// <summary>
        /// A table with the columns key and value
        /// </summary>
        public DataTable ConvertHashtableToDataTable(Hashtable table)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("key", typeof(string));
            dt.Columns.Add("value", typeof(string));
            // A null table gives an empty DataTable that still has both columns. Rows follow
            // Hashtable enumeration order, not insertion order.
            if (table != null)
            {
                foreach (DictionaryEntry entry in table)
                {
                    dt.Rows.Add(Convert.ToString(entry.Key), Convert.ToString(entry.Value));
                }
            }
            return dt;
        }

        public bool IsGridDataRow(GridViewRowEventArgs e)
        {
            return e.Row.RowType == DataControlRowType.DataRow;
        }

        public bool IsPaging(GridViewCommandEventArgs e)
        {
            // A case-sensitive match on "Page", the command name that GridView pager buttons
            // raise.
            return e.CommandName.Equals("Page");
        }

        public object GetGridDataValue(GridViewRowEventArgs e, string columnName)
        {
            // DataItem is set only while a row is being data-bound, and it is null for header,
            // footer and pager rows. Call this from RowDataBound, after IsGridDataRow.
            return DataBinder.Eval(e.Row.DataItem, columnName);
        }

        public string GetGridDataStringValue(GridViewRowEventArgs e, string columnName)
        {
            object value = GetGridDataValue(e, columnName);
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        public int GetGridDataIntValue(GridViewRowEventArgs e, string columnName)
        {
            object value = GetGridDataValue(e, columnName);
            // Convert.ToInt32 parses a string such as "12" and throws FormatException on
            // non-numeric text.
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// The data key of the grid row named by the command's argument (the row index)
        /// </summary>
        public int GetDataKeyValue(GridView grid, GridViewCommandEventArgs e)
        {
            // CommandArgument must hold the row index, as button fields set it, and the grid needs
            // DataKeyNames. Pager commands carry arguments such as "Next", which make
            // Convert.ToInt32 throw, so check IsPaging first.
            return Convert.ToInt32(grid.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
        }

        public string GetDataKeyValueString(GridView grid, GridViewCommandEventArgs e)
        {
            return GetDataKeyValueString(grid, e.CommandArgument);
        }

        public string GetDataKeyValueString(GridView grid, object commandArgument)
        {
            return Convert.ToString(grid.DataKeys[Convert.ToInt32(commandArgument)].Value);
        }

        static string JsString(string value)
        {
            // Null is treated as "", and the true argument adds the surrounding double quotes.
            return HttpUtility.JavaScriptStringEncode(value ?? "", true);
        }
    }
}
