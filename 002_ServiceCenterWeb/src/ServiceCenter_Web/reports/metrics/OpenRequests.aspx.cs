/*
 * Code-behind for a page listing today's open requests in two grids, one for waiting requests and
 * one for requests in service, filtered by a location drop-down. On first load it fills the
 * location list and then binds both grids, because each grid's query reads the selected location.
 * Each bind reruns the same SQL query and then filters the rows in memory by request status, so
 * paging or refreshing queries the database again. Row commands on the waiting grid send users at
 * permitted levels to the lobby editor for the clicked request.
 */
using System;
using GalsaRel.DatabaseManager;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web.reports.metrics
{
    public partial class OpenRequests : BaseControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first request; on postbacks the event handlers below rebind the
            // grids as needed.
            if (!IsPostBack)
            {
                try
                {
                    // Must come before LoadData, which reads lstLocation.SelectedItem when it
                    // builds the query parameters.
                    LoadLocations();
                    LoadData();
                    //hide the fifth column unless agent, admin or local user
                    if (sessionUser.UserDS.UserLevel != UserLevelType.Agent && sessionUser.UserDS.UserLevel != UserLevelType.Admin && sessionUser.UserDS.UserLevel != UserLevelType.Local)
                    {
                        // Column indexes are zero-based, so index 4 is the fifth column declared
                        // in the markup.
                        lstWaiting.Columns[4].Visible = false;
                    }

                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
            }
        }
        /// <summary>
        /// Rebinds both grids at page 0, then calls Update so the update panel sends the new rows
        /// back in the partial-page response.
        /// </summary>
        private void LoadData()
        {
            try
            {

                LoadServiceHistory(lstWaiting, true, 0);
                LoadServiceHistory(lstInService, false, 0);
                UpdatePanel1.Update();

            }
            catch (Exception ex)
            {
                // Wraps the failure with the declaring type's full name, this method's name, the
                // original message and its stack trace, e.g.
                // "ServiceCenter_Web.reports.metrics.OpenRequests.LoadData:message trace". The
                // original exception is not kept as InnerException.
                throw new Exception(
                        string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Loads a drop down list with the locations the user has access
        /// </summary>
        private void LoadLocations()
        {
       
            try
            {
                RLocation locs = new RLocation();
                locs.PrimaryConnect = GetConnectionString();                

                DataTable dt = locs.GetLocations();

                lstLocation.Items.Clear();
                DataView dv = dt.DefaultView;
                // DataView filter syntax keeps only rows whose status column equals 1; the
                // underlying table is left unchanged.
                dv.RowFilter = "status=1"; // if inactive then don't show it.

                foreach (DataRowView item in dv)
                {
                    lstLocation.Items.Add(new ListItem(item["locationName"].ToString(), item["locationID"].ToString()));
                }

                // Inserted after the loop so it sits at index 0. Its value "0" matches the
                // "@locationID=0" branch of the query, which turns off the location filter.
                lstLocation.Items.Insert(0, new ListItem("All locations", "0"));
                // Preselects the user's own location in the list.
                SetDropDownListSelection(sessionUser.LocationID.ToString(), lstLocation);
            }
            catch (Exception ex)
            {
                throw new Exception(
                    string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }      
        /// <summary>
        /// Runs today's open-request query for the selected location, narrows the result to one
        /// status with a DataView filter, and binds it to the given grid at the given page. A
        /// waitList of true keeps status 0 rows, and false keeps status 1 rows.
        /// </summary>
        private void LoadServiceHistory(GridView list, bool waitList, int pageIndex)
        {
            try
            {
                // Both timeIn comparisons truncate the value to the day, so with start and end
                // both set to today, only requests that came in today match. Status 1 rows are
                // kept only when their ticket's ticketAction is 0. Only the service with ordinal 0
                // is joined. A serviceID of -1 shows serviceDescOvrd instead of the catalog name,
                // and a requestedUserID of 0 shows 'First Available'.
                string query = @"SELECT CONCAT(U.firstName, ' ', U.lastName) AS userName, 
	                        CONCAT(C.firstName, ' ', C.lastName) as custName, R.requestID, R.timeIn,RT.timeSeen, RT.timeOut, L.locationID, L.locationName, 
	                        CASE RS.serviceID WHEN -1 THEN RS.serviceDescOvrd ELSE S.serviceName END AS serviceName ,  Q.queueName, R.status,
                            CASE R.requestedUserID WHEN 0 THEN 'First Available' ELSE CONCAT(UR.firstName, ' ', UR.lastName) END AS requestedUser
	                        FROM tblRequest_Queue AS RQ
	                        LEFT JOIN tblRequest AS R ON R.requestID=RQ.requestID
	                        LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID				
	                        LEFT JOIN tblRequest_Service AS RS ON (RS.requestID = R.requestID AND RS.ordinal = 0)
	                        LEFT JOIN tblUser AS U ON U.userID= RT.userID
LEFT JOIN tblUser AS UR ON UR.userID = R.requestedUserID
	                        LEFT JOIN tblCustomer AS C ON C.customerID=R.customerID
	                        LEFT JOIN tblQueue AS Q ON Q.queueID=R.queueID
	                        LEFT JOIN tblLocation AS L on L.locationID = Q.locationID
	                        LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID	
	                        WHERE cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) >= @startDate 
	                        AND cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) <= @endDate 
	                        AND	(R.status = 0 OR (R.status = 1 AND RT.ticketAction = 0))	                        
	                        AND (Q.locationID = @locationID OR @locationID=0)	                        
	                        ORDER BY L.locationName, R.timeIn";

                ParamHash param = new ParamHash();
 
                // Both bounds are the same local day from GetLocalDateTime, so the window is a
                // single day.
                param.Add("@startDate", GetLocalDateTime().ToShortDateString(),System.Data.DbType.Date); //Only data from Today will show
                param.Add("@endDate", GetLocalDateTime().ToShortDateString(),System.Data.DbType.Date);	// Only data from Today will show
                // Throws if the list has no selected item or its value is not an integer; the
                // outer catch wraps that failure.
                param.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value),DbType.Int32);


                DataSet ds = DataHelper.GetRows(param, query);
                DataView dv = ds.Tables[0].DefaultView;

                if (waitList)
                {
                    dv.RowFilter = "status=0";
                }
                else
                {
                    dv.RowFilter = "status=1";
                }

                list.DataSource = dv;
                // Set before DataBind so the grid renders the requested page of the filtered view.
                list.PageIndex = pageIndex;
                list.DataBind();

            }
            catch (Exception ex)
            {
                throw new Exception(
                        string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Pages the in-service grid only; the waiting grid keeps the rows it already shows.
        /// </summary>
        protected void lstService_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadServiceHistory(lstInService, false, e.NewPageIndex);
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Pages the waiting grid only. Unlike the other handlers, this one wraps and rethrows a
        /// failure instead of passing it to ThrowException.
        /// </summary>
        protected void lstWaiting_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                LoadServiceHistory(lstWaiting, true, e.NewPageIndex);
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(
                        string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Reloads both grids for the current location selection, and both return to page 0.
        /// </summary>
        protected void cmdRefresh_Click(object sender, EventArgs e)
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

        protected void lstWaiting_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {

                PageBase pb = new PageBase();
                // Paging clicks also raise RowCommand with CommandName "Page". They are skipped
                // here and handled by lstWaiting_PageIndexChanging.
                if (!e.CommandName.ToUpper().Equals("PAGE"))
                {
                    // The double negative makes this true for Agent, Admin or Local users, the
                    // same levels that keep the fifth column visible.
                    if (!(sessionUser.UserDS.UserLevel != UserLevelType.Agent && sessionUser.UserDS.UserLevel != UserLevelType.Admin)
                        || sessionUser.UserDS.UserLevel == UserLevelType.Local)
                    {
                        // A new PageBase is created only to use its GetDataKeyValue helper.
                        int keyValue = pb.GetDataKeyValue(lstWaiting, e); // get the datakeys from the control
                        // Non-positive keys cause no redirect. Passing false to Response.Redirect
                        // skips Response.End, so the request finishes normally instead of aborting
                        // the thread into the catch below.
                        if (keyValue > 0)
                        {
                            // call open
                            Response.Redirect(string.Format("~/Lobby.aspx?action=edit&id={0}", keyValue), false);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }
    }
}
