/*
 * Shows completed and abandoned counts per service and location for a date range, a location and a
 * queue type. The first request sets both dates to today, fills the location list and loads the
 * data. The button reloads through LoadData, which also asks UpdatePanel1 to re-render. One query
 * result feeds both the chart and the grid.
 */
using System;
using System.Data;
using GalsaRel.DatabaseManager;

namespace ServiceCenter_Web.metrics
{
    public partial class ServicesProvided : BaseControl
    {

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    startDate.Text = GetLocalDateTime().ToShortDateString();
                    endDate.Text = GetLocalDateTime().ToShortDateString();

                    LoadLocations();

                    // Called directly rather than through LoadData, so no UpdatePanel1.Update call
                    // is made on the first request.
                    LoadServicesChart();

                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }

        /// <summary>
        /// Lists locations with status 1 under an "All" entry of value 0, then selects the session
        /// user's location.
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                GalsaRel.LobbyCentral.AppServer.Remoting.RLocation r = new GalsaRel.LobbyCentral.AppServer.Remoting.RLocation();
                r.PrimaryConnect = this.GetConnectionString();
                DataTable dt = r.GetLocations();

                lstLocation.Items.Clear();

                DataView dv = dt.DefaultView;
                dv.RowFilter = "status=1";

                foreach (DataRowView item in dv)
                {
                    lstLocation.Items.Add(new System.Web.UI.WebControls.ListItem(item["locationName"].ToString(), item["locationID"].ToString()));
                }
                lstLocation.Items.Insert(0, new System.Web.UI.WebControls.ListItem("All", "0"));
                SetDropDownListSelection(this.sessionUser.LocationID.ToString(), lstLocation);

            }
            catch (Exception ex)
            {
                // The wrapped text carries the type, method, message and the original stack trace.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Has no catch of its own; exceptions go up to Button1_Click, which hands them to
        /// ThrowException.
        /// </summary>
        private void LoadData()
        {
            LoadServicesChart();

            UpdatePanel1.Update();
        }

        private void LoadServicesChart()
        {
            try
            {
                // Status 2 adds to completed and status 3 to abandoned, so one service and
                // location row can show both. timeIn is compared by date only, with the end date
                // inclusive. Because the queueType test is in the WHERE clause, requests with no
                // matching queue are dropped despite the LEFT JOIN.
                string query = @"SELECT 
                            IFNULL(SUM(CASE WHEN R.status=2 THEN 1 ELSE 0 END),0) AS completed,
                            IFNULL(SUM(CASE WHEN R.status=3 THEN 1 ELSE 0 END),0) AS abandoned,
                            ifnull(S.serviceName, 'Other') as serviceName,
                            L.locationName
                            FROM tblRequest_Service AS RS 
                            LEFT JOIN tblService AS S ON S.serviceID=RS.serviceID
                            LEFT JOIN tblRequest AS R ON R.requestID = RS.requestID
                            LEFT JOIN tblQueue AS Q ON (Q.queueID = R.queueID)
                            LEFT JOIN tblLocation AS L ON L.locationID = Q.locationID                     
                            WHERE cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) >= @startDate 
                            AND cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) <= @endDate
                            AND (Q.locationID=@locationID OR @locationID=0)
                            AND Q.queueType=@queueType
                            AND (R.status = 2 OR R.status = 3)
                            GROUP BY RS.serviceID, serviceName, L.locationName
                            ORDER BY serviceName";

                ParamHash ph = new ParamHash();
                ph.Add("@startDate", Convert.ToDateTime(startDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@endDate", Convert.ToDateTime(endDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);
                // The queue type is lstQueueType's selected value, which must parse as an integer.
                ph.Add("@queueType", Convert.ToInt32(lstQueueType.SelectedItem.Value), DbType.Int32);

                // One DataSet feeds both the chart and the grid, so both read the same columns.
                DataSet ds = DataHelper.GetRows(ph, query);
                Chart1.DataSource = ds;
                Chart1.DataBind();

                lstLevels.DataSource = ds;
                lstLevels.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void Button1_Click(object sender, System.EventArgs e)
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

        public string StartDate
        {
            get { return startDate.ClientID; }
        }
        public string EndDate
        {
            get { return endDate.ClientID; }
        }

    }
}
