/*
 * Builds a per-user productivity report from completed requests filtered by date range, location
 * and user. On the first request it fills both date boxes with today's local date and fills the
 * location and user lists, then runs one grouped SQL query. It binds the resulting DataSet to two
 * charts and a grid. Refresh re-runs the query with whatever filters are currently selected. Both
 * lists must be filled before LoadData runs, because LoadUserChart reads each list's SelectedItem.
 */
using System;
using System.Data;
using GalsaRel.LobbyCentral;
using GalsaRel.DatabaseManager;

namespace ServiceCenter_Web.metrics
{
    public partial class UserProductivity : BaseControl
    {
        #region Properties

        /// <summary>
        /// Returns the rendered client id of the start-date box rather than its text, so page
        /// markup or script can reach the input element.
        /// </summary>
        public string StartDate
        {
            get { return startDate.ClientID; }
        }
        public string EndDate
        {
            get { return endDate.ClientID; }
        }

        #endregion

        #region "Event Handlers"

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Only the first request seeds defaults and lists; on postbacks, view state keeps
                // the user's chosen filters instead of resetting them.
                if (!IsPostBack)
                {
                    startDate.Text = GetLocalDateTime().ToShortDateString();
                    endDate.Text = GetLocalDateTime().ToShortDateString();

                    LoadLocations();
                    LoadUsers();
                    LoadData();

                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }

        protected void cmdRefresh_Click(object sender, System.EventArgs e)
        {
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }

        protected void lstUsers_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == System.Web.UI.WebControls.DataControlRowType.DataRow)
                {
                    // serviceTimeMin arrives in minutes. For example, 135 becomes a TimeSpan of
                    // 2:15 and is shown as "02h 15m".
                    TimeSpan serviceTime = TimeSpan.FromMinutes(Convert.ToDouble(System.Web.UI.DataBinder.Eval(e.Row.DataItem, "serviceTimeMin")));
                    // TotalHours is truncated rather than using Hours, so 1500 minutes shows as
                    // "25h 00m" instead of wrapping at a day. The cell index depends on the grid's
                    // column order.
                    e.Row.Cells[2].Text = string.Format("{0:00}h {1:00}m", (int)serviceTime.TotalHours, serviceTime.Minutes);
                }
            }
            catch (Exception ex)
            {
                // Folds the declaring type, method name, message and stack trace into the text of
                // a new exception. The same pattern is repeated in each helper below.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        #endregion

        #region "Methods"

        private void LoadData()
        {
            try
            {
                LoadUserChart();

                // Asks the update panel to re-render, so the rebound charts and grid are sent back
                // on an asynchronous postback.
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        private void LoadLocations()
        {
            try
            {
                //Get the location object
                GalsaRel.LobbyCentral.AppServer.Remoting.RLocation lc = new GalsaRel.LobbyCentral.AppServer.Remoting.RLocation();
                lc.PrimaryConnect = this.GetConnectionString();
                DataTable dt = lc.GetLocations();

                lstLocation.Items.Clear();

                DataView dv = dt.DefaultView;
                // Lists only locations whose status column is 1; all other rows are skipped.
                dv.RowFilter = "status=1";

                foreach (DataRowView item in dv)
                {
                    lstLocation.Items.Add(new System.Web.UI.WebControls.ListItem(item["locationName"].ToString(), item["locationID"].ToString()));
                }
                // Value 0 matches the query's "@locationID=0" branch, which turns the location
                // filter off.
                lstLocation.Items.Insert(0, new System.Web.UI.WebControls.ListItem("All locations", "0"));
                // Preselects the signed-in user's own location when building the list.
                SetDropDownListSelection(this.sessionUser.LocationID.ToString(), lstLocation);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        private void LoadUsers()
        {
            try
            {
                GalsaRel.LobbyCentral.AppServer.Remoting.RUser r = new GalsaRel.LobbyCentral.AppServer.Remoting.RUser();
                r.PrimaryConnect = this.GetConnectionString();
                DataTable dt = r.GetUsers(UserStatusType.Active);

                lstUser.Items.Clear();
                // Value 0 matches "@userID=0" in the query, which disables the user filter. It is
                // added first so it stays at index 0 above the sorted names.
                lstUser.Items.Add(new System.Web.UI.WebControls.ListItem("All", "0"));
                DataView dv = dt.DefaultView;
                // Sorts by first name, then last name, so the display names appear in alphabetical
                // order.
                dv.Sort = "firstName, lastName";

                foreach (DataRowView item in dv)
                {
                    lstUser.Items.Add(new System.Web.UI.WebControls.ListItem(item["firstName"].ToString() + " " + item["lastName"].ToString(), item["userID"].ToString()));
                }
                lstUser.SelectedIndex = 0;


            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        private void LoadUserChart()
        {
            try
            {
                // Only requests with status 2 and a timeIn date inside the range are counted.
                // Dates are truncated to the day, so the whole end date is included. Service
                // minutes and the completed count come only from the service row with ordinal 0,
                // which keeps requests with several services from adding their time more than
                // once. serviceCount counts every joined service row. Rows are grouped by the user
                // linked through a ticket with TicketAction 1.
                string query = @"SELECT CONCAT(U.firstName, ' ', U.lastName) AS userName,
                IFNULL(sum(case when rs.ordinal = 0 then TIMESTAMPDIFF(MINUTE, rt.timeSeen,rt.timeOut) else 0 end), 0) as serviceTimeMin,
                IFNULL(SUM(case WHEN R.status = 2 and RS.ordinal =0 then 1 else 0 end),0) as completed,
                DATE_FORMAT(DATE_ADD('1900-01-01 00:00:00', INTERVAL IFNULL(sum(case when rs.ordinal =0 then TIMESTAMPDIFF(MINUTE, rt.timeSeen,rt.timeOut) else 0 end), 0) MINUTE), '%H:%i:%s') as serviceTime,
                IFNULL(COUNT(RS.serviceID),0) as serviceCount
                FROM tblRequest AS R 
                LEFT JOIN tblRequestTicket AS RT ON (RT.requestID = R.requestID AND RT.timeSeen > '1900-01-01' AND RT.TicketAction = 1)		
                LEFT JOIN tblRequest_Service AS RS ON (RS.requestID = R.requestID )
                LEFT JOIN tblUser AS U ON U.userID= RT.userID
                LEFT JOIN tblCustomer AS C ON C.customerID=R.customerID
                LEFT JOIN tblQueue AS Q ON (Q.queueID=R.queueID AND Q.queueType = 0)
                LEFT JOIN tblLocation AS L on L.locationID = Q.locationID
                LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID	
                WHERE cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) >= @startDate 
                AND cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) <= @endDate 
                AND	(R.status = 2)
                AND (Q.locationID = @locationID OR @locationID=0) 
                AND (RT.userID = @userID or @userID=0)                         
                GROUP BY U.firstName, U.lastName
                ORDER BY userName";

                ParamHash ph = new ParamHash();
                // Convert.ToDateTime parses the box text with the current culture. Unparseable
                // text throws here and is wrapped by the catch below.
                ph.Add("@startDate", Convert.ToDateTime(startDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@endDate", Convert.ToDateTime(endDate.Text).ToShortDateString(), DbType.Date);
                // A selected value of "0" means "all", as set up by LoadLocations and LoadUsers.
                ph.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);
                ph.Add("@userID", Convert.ToInt32(lstUser.SelectedItem.Value), DbType.Int32);

                DataSet ds = DataHelper.GetRows(ph, query);

                // Rotates the x-axis labels to -45 degrees so long user names on the axis don't
                // overlap.
                userChart.ChartAreas[0].AxisX.LabelStyle.Angle = -45;
                userChart.DataSource = ds;
                userChart.DataBind();

                userHours.ChartAreas[0].AxisX.LabelStyle.Angle = -45;
                userHours.DataSource = ds;
                userHours.DataBind();

                // Binding the grid raises lstUsers_RowDataBound once per data row, which rewrites
                // the service-time cell.
                lstUsers.DataSource = ds;
                lstUsers.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        #endregion

    }
}
