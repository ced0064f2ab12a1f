/*
 * Script-callable web service that returns the active users whose first name starts with a given
 * filter. It needs a DBConnector stored in the session under "dbConnector"; without one it returns
 * an empty list. The filter is escaped by EscapeLikeValue before it is placed in a DataView
 * RowFilter LIKE pattern.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;
using ServiceCenter_Web.appCode.types;

namespace ServiceCenter_Web.admin.ws
{
    [WebService(Namespace = "http://com.galsarel.ServiceCenterWeb/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class User : System.Web.Services.WebService
    {

        [WebMethod(EnableSession = true)]        
        public List<UserType> LookupUsers(string filter)
        {
            try
            {
                List<UserType> users = new List<UserType>();

                // With no connector in the session no query runs, and the caller gets an empty
                // list rather than an error.
                if (HttpContext.Current.Session["dbConnector"] != null)
                {
                    RUser rem = new RUser();
                    DBConnector conn = (DBConnector)HttpContext.Current.Session["dbConnector"];
                    rem.PrimaryConnect = conn.GetConnectionString();

                    DataTable dt = rem.GetUsers(UserStatusType.Active);
                    DataView dv = dt.DefaultView;
                    // Example: the filter "O'Br" becomes firstName LIKE 'O''Br%'. An empty or null
                    // filter gives LIKE '%', which matches every active user.
                    dv.RowFilter = "firstName LIKE '" + EscapeLikeValue(filter) + "%'";
                    foreach (DataRowView row in dv)
                    {
                        users.Add(new UserType
                        {
                            userID = Convert.ToInt32(row["userID"]),
                            firstName = row["firstName"].ToString(),
                            lastName = row["lastName"].ToString(),
                            fullName = row["firstName"].ToString() + " " + row["lastName"].ToString()
                        });
                    }


                }

                return users;
            }
            catch (Exception ex)
            {
                // Only the message is passed on, with the service and method name in front of it.
                throw new Exception("[WebService]User.LookupUsers:  " + ex.Message);
            }
        }

        /// <summary>
        /// Wraps [, ], % and * in brackets so RowFilter treats them as literal characters, and
        /// doubles single quotes so the value stays inside the quoted literal; e.g. "50%" becomes
        /// "50[%]".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '[':
                    case ']':
                    case '%':
                    case '*':
                        escaped.Append('[').Append(c).Append(']');
                        break;
                    case '\'':
                        escaped.Append("''");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

    }
}
