using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using log4net;
using System.Reflection;

namespace ServiceCenter_Web
{
    public class BaseControl : System.Web.UI.UserControl
    {
        //Used for logging errors to file.
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        //used to handle exceptions.  The masterpage (MasterPageBase) will capture this reference.
        public delegate void DoException(Exception e);
        public event DoException exceptionHandler;

        protected SessionUser sessionUser;

        /// <summary>
        /// Copies session information when the user control is loaded.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // Without a "sessionUser" entry the field stays null, so derived controls must check
            // it before use.
            if (Session["sessionUser"] != null)
            {
                sessionUser = (SessionUser)Session["sessionUser"];
            }
            // The base call raises the Load event, so derived Page_Load handlers already see
            // sessionUser assigned.
            base.OnLoad(e);
        }

        /// <summary>
        /// This essentially sends an exception to the main page for presentation.
        /// </summary>
        /// <param name="error"></param>
        public void ThrowException(string error)
        {
            var e = new Exception(error);
            ThrowException(e);
        }

        /// <summary>
        /// This essentially sends an exception to the main page for presentation.
        /// </summary>
        /// <param name="e"></param>
        public void ThrowException(Exception e)
        {
            // With no subscriber the exception is silently dropped; nothing is actually thrown
            // here.
            if (exceptionHandler != null)
            {
                exceptionHandler(e);
            }
        }

        /// <summary>
        /// This set the select property of a drop down list.
        /// </summary>
        protected void SetDropDownListSelection(string value, DropDownList dropdownList)
        {
            // Clearing first stops two items being flagged selected, which DropDownList rejects at
            // render; an unmatched value leaves nothing selected.
            dropdownList.ClearSelection();
            ListItem item = dropdownList.Items.FindByValue(value);
            if (item != null)
            {
                item.Selected = true;
            }
        }

        /// <summary>
        /// Returns the session's db connection string
        /// </summary>
        /// <returns>string</returns>
        protected string GetConnectionString()
        {
            // Throws NullReferenceException if "dbConnector" is absent from the session, or
            // InvalidCastException if it holds another type.
            return ((DBConnector)HttpContext.Current.Session["dbConnector"]).GetConnectionString();
        }

        /// <summary>
        /// Returns the local datetime of the center using a utc offset from the database and local webserver.
        /// </summary>
        /// <returns></returns>
        public DateTime GetLocalDateTime()
        {
            var p = new PageBase();
            return p.GetLocalDateTime();
        }
    }
}
