/*
 * Shows a paged grid of finished service requests, filtered by a date range, a location and a
 * queue. On first load it sets both date boxes to today's local date, fills the location list with
 * active locations plus an "All locations" entry, fills the queue list for the selected location
 * and binds page 0. Refresh, paging and location changes then either re-run the SQL query or
 * rebuild the queue list, and UpdatePanel1 is refreshed after each. Private loaders wrap failures
 * in a new Exception, and event handlers pass what they catch to ThrowException.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using System.Data;
using GalsaRel.DatabaseManager;
using System.Data.SqlClient; 
using GalsaRel.LobbyCentral;
using GalsaRel.Utils;


namespace ServiceCenter_Web.metrics 
{
    public partial class ServiceHistory : BaseControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Both boxes get the same date, so the first view covers one whole day, since
                    // the query compares dates at day precision.
                    startDateSH.Text = GetLocalDateTime().ToShortDateString();
                    endDateSH.Text = GetLocalDateTime().ToShortDateString();

                    LoadLocations();
                    // Must run after LoadLocations, because it reads the location that
                    // LoadLocations selected; a value of 0 ("All locations") gives a queue list
                    // holding only "All".
                    LoadQueues(Convert.ToInt32(lstLocation.SelectedItem.Value));
                    LoadData(0);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex); 
            }
        }

        /// <summary>
        /// Loads the list of locations. 
        /// </summary>
        /// <remarks>Only locations that are marked as active.</remarks>

        private void LoadLocations()
        {
            try
            {
                RLocation svc = new RLocation();
                svc.PrimaryConnect = GetConnectionString();
                DataTable iLocations = svc.GetLocations();

                lstLocation.Items.Clear();
                DataView dv = iLocations.DefaultView;
                dv.RowFilter = "status=1";
                foreach (DataRowView drv in dv)
                {
                    lstLocation.Items.Add(new ListItem(drv["locationName"].ToString(), drv["locationID"].ToString())); 
                }

                //add the all locations option
                lstLocation.Items.Insert(0, new ListItem("All locations", "0"));

                // Runs after the "All locations" entry is inserted, so the session user's location
                // is matched against the complete list.
                SetDropDownListSelection(sessionUser.LocationID.ToString(), lstLocation); 
            }
            catch (Exception ex)
            {
                // The caller gets one message text made of the declaring type's full name, the
                // method name, the original message and the stack trace.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }


        /// <summary>
        /// Loads the list of queues.
        /// </summary>
        /// <param name="locationID">Location the queue belongs to.</param>
        private void LoadQueues(int locationID)
        {
            try
            {

                lstQueue.Items.Clear();
                // "All locations" has value 0, so no queue service call is made and only the "All"
                // entry is added below.
                if (locationID > 0)
                {
                    RLMQueue svc = new RLMQueue();
                    svc.PrimaryConnect = GetConnectionString();
                    DataTable queues = svc.GetQueues(locationID, GeneralStatusType.GST_ACTIVE);
                    foreach (DataRow row in queues.Select())
                    {
                        lstQueue.Items.Add(new ListItem(row["queueName"].ToString(), row["queueID"].ToString()));
                    }
                }
                // Inserted at index 0 and selected, so every location change resets the queue
                // filter to 0, meaning all queues.
                lstQueue.Items.Insert(0, new ListItem("All", "0"));
                lstQueue.SelectedIndex = 0;

                //refresh the ajax panel
                UpdatePanel1.Update();
                
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        protected void cmdRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                LoadData(0); 
            }
            catch (Exception ex)
            {
                ThrowException(ex); 
            }
        }

        /// <summary>
        /// Shared by the first load, Refresh (always page 0) and paging (the requested page); it
        /// binds the grid and then pushes the partial update.
        /// </summary>
        private void LoadData(int pageIndex)
        {
            try
            {
                LoadServiceHistory(pageIndex);
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        private void LoadServiceHistory(int pageIndex)
        {
            try
            {
                // Keeps requests with status 2 or 3 and ticket rows with action 1 or 4, and shows
                // only the first service (ordinal 0), using the override text when serviceID is
                // -1. timeIn is cut to its day before comparing, so start = end = today matches a
                // request at 17:45 today. A parameter of 0 turns off the location or queue filter.
                string sqlText = @"SELECT CONCAT(U.firstName, ' ', U.lastName) AS userName, 
	                        CONCAT(C.firstName, ' ', C.lastName) as custName,  R.timeIn,RT.timeSeen, RT.timeOut, L.locationID, L.locationName, 
	                        CASE RS.serviceID WHEN -1 THEN RS.serviceDescOvrd ELSE S.serviceName END AS serviceName ,  Q.queueName, R.status
	                        FROM tblRequest AS R
	                        LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID				
	                        LEFT JOIN tblRequest_Service AS RS ON (RS.requestID = R.requestID AND RS.ordinal = 0)
	                        LEFT JOIN tblUser AS U ON U.userID= RT.userID
	                        LEFT JOIN tblCustomer AS C ON C.customerID=R.customerID
	                        LEFT JOIN tblQueue AS Q ON (Q.queueID=R.queueID AND Q.queueType = 0)
	                        LEFT JOIN tblLocation AS L on L.locationID = Q.locationID
	                        LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID	
	                        WHERE cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) >= @startDate 
	                        AND cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) <= @endDate 
	                        AND	(R.status =2 OR R.status = 3)
	                        AND (RT.ticketAction = 1 OR RT.ticketAction = 4)
	                        AND (Q.locationID = @locationID OR @locationID=0)
	                        AND (Q.queueID = @queueID OR @queueID=0)	
	                        ORDER BY L.locationName, R.timeIn";

                ParamHash iParams = new ParamHash();
                // Each box is parsed with the server culture and sent as a date; text that is not
                // a date throws here and reaches the caller wrapped.
                iParams.Add("@startDate", Convert.ToDateTime(startDateSH.Text).ToShortDateString(), DbType.Date);
                iParams.Add("@endDate", Convert.ToDateTime(endDateSH.Text).ToShortDateString(), DbType.Date);
                iParams.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);
                iParams.Add("@queueID", Convert.ToInt32(lstQueue.SelectedItem.Value), DbType.Int32);

                lstService.DataSource = DataHelper.GetRows(iParams, sqlText);
                // The whole result set is queried again for every page, and PageIndex chooses
                // which slice DataBind shows.
                lstService.PageIndex = pageIndex; 
                lstService.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// The grid keeps no data between postbacks, so a page change re-runs the query for
        /// e.NewPageIndex.
        /// </summary>
        protected void lstService_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadData(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex); 
            }
        }
        protected void lstService_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // The numeric status is turned into its RequestStatusType name. Enum.Parse
                    // also accepts numbers that no member defines, and those are shown as the
                    // number itself.
                    RequestStatusType rst = (RequestStatusType)Enum.Parse(typeof(RequestStatusType), DataBinder.Eval(e.Row.DataItem, "status").ToString());
                    // Index 7 is tied to the grid's column order, so moving columns would put the
                    // status name in a different column.
                    e.Row.Cells[7].Text = rst.ToString(); 
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex); 
            }
        }
        protected void lstLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Only the queue list is rebuilt; the grid keeps its old rows until Refresh or
                // paging reloads them.
                LoadQueues(Convert.ToInt32(lstLocation.SelectedItem.Value));
            }
            catch (Exception ex)
            {
                ThrowException(ex); 
            }
        }

        /// <summary>
        /// Start date client id
        /// </summary>
        public string StartDate
        {
            // Returns the rendered client ID so page markup or script can find the start date box.
            get { return this.startDateSH.ClientID; }
        }
        /// <summary>
        /// End date client id
        /// </summary>
        public string EndDate
        {
            // Same as StartDate, for the end date box.
            get { return this.endDateSH.ClientID; }
        }
    }

}
