/*
 * Builds a service-level metrics page from a date range, a location and a service chosen in
 * drop-down lists. On the first request the location list is filled first, then the service list
 * for the chosen location, and only then the data, because each loader reads the selections made
 * before it. LoadData fills an hourly chart, a services chart and a per-location grid from three
 * SQL queries that share four parameters, where a location or service id of 0 means no filter. The
 * grid's row-bound handler turns summed minutes into averages, and a location change only rebuilds
 * the service list.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using GalsaRel.DatabaseManager;

namespace ServiceCenter_Web.metrics
{
    public partial class ServiceLevels : BaseControl
    {

        /// <summary>
        /// The initial fill runs only on the first request; later postbacks are handled by the
        /// button and location-change handlers.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Both date boxes start at the base class's GetLocalDateTime date, so the
                    // first view covers a single day.
                    startDate.Text = GetLocalDateTime().ToShortDateString();
                    endDate.Text = GetLocalDateTime().ToShortDateString();

                    LoadLocations();
                    LoadServices();
                    // Starts on the "All" service, value 0, which all three queries read as no
                    // service filter.
                    SetDropDownListSelection("0", lstService);
                    // Must follow both list loads, since all three queries read the lstLocation
                    // and lstService selections.
                    LoadData();

                }
            }
            catch (Exception ex)
            {
                // Errors are handed to the base class's ThrowException instead of escaping the
                // handler.
                ThrowException(ex);
            }

        }

        /// <summary>
        /// Fills the location list with rows whose status is 1, puts "All" with value 0 on top,
        /// then selects the session user's location.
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
                    lstLocation.Items.Add(new ListItem(item["locationName"].ToString(), item["locationID"].ToString()));
                }
                // Inserted after the loop, so "All" is at index 0 however many locations came
                // back; its value 0 turns off the location filter in the queries.
                lstLocation.Items.Insert(0, new ListItem("All", "0"));
                SetDropDownListSelection(this.sessionUser.LocationID.ToString(), lstLocation);

            }
            catch (Exception ex)
            {
                // Rethrows with only the message, prefixed by the declaring type and method name,
                // so the caller can see which loader failed.
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

        }

        /// <summary>
        /// Load the services at a location
        /// </summary>
        private void LoadServices()
        {
            try
            {
                // Clears both the selection and the items so nothing from the previous location's
                // list carries over.
                lstService.ClearSelection();
                lstService.Items.Clear();
                GalsaRel.LobbyCentral.AppServer.Remoting.RService r = new GalsaRel.LobbyCentral.AppServer.Remoting.RService();
                r.PrimaryConnect = GetConnectionString();
                // Reads the current location selection, so lstLocation must already be filled;
                // with "All" selected the id passed is 0. Rows are then filtered to status 1 and
                // sorted by name.
                DataView dv = r.GetServicesByLocation(Convert.ToInt32(lstLocation.SelectedItem.Value), true).DefaultView;
                dv.RowFilter = "status=1";
                dv.Sort = "serviceName";

                foreach (DataRowView item in dv)
                {
                    lstService.Items.Add(new ListItem(item["serviceName"].ToString(), item["serviceID"].ToString()));
                }

                // Inserted after sorting, so "All" stays first and is not sorted among the service
                // names.
                lstService.Items.Insert(0, new ListItem("All", "0"));


            }
            catch (Exception ex)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

        }

        /// <summary>
        /// Runs the three loaders in order, then asks UpdatePanel1 to re-render; if one loader
        /// throws, the later loaders and the panel update are skipped.
        /// </summary>
        private void LoadData()
        {
            try
            {
                LoadHourlyChart();
                LoadServicesChart();
                LoadBranchStats();

                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

        }

        /// <summary>
        /// Reloads all three views from the current dates and list selections.
        /// </summary>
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

        /// <summary>
        /// Loads the hourly chart showing the numbers of customers
        /// per half hour.  The time slots are always displayed, even empty ones.
        /// </summary>
        private void LoadHourlyChart()
        {
            try
            {
                // Hrs, with 24 zero-padded hours, cross joined with the two half-hour ranges gives
                // 48 slots on the left of every LEFT JOIN. A slot with no requests therefore still
                // appears, with member_count 0 because COUNT skips nulls. A request lands in a
                // slot by comparing its 'HH:mm' text with the slot bounds as strings, which works
                // because both sides are zero-padded. For example, 09:47 lies between '09:30' and
                // '09:59', so it counts in slot 09:30. waitTime sums the minutes from timeIn to
                // the timeSeen of joined tickets with ticketAction 1, or is 0 when there are none.
                string query =
                    @"SELECT CONCAT(Hrs.h, Sep.s, Mins.begin_min) AS start_time, COUNT(R.requestID) AS member_count,	
                IFNULL(SUM(TIMESTAMPDIFF(MINUTE, R.timeIn, RT.timeSeen)),0) as waitTime FROM (SELECT '00' AS h UNION ALL SELECT '01' AS h UNION ALL SELECT '02' AS h UNION ALL SELECT '03' AS h 
                UNION ALL SELECT '04' AS h UNION ALL SELECT '05' AS h UNION ALL SELECT '06' AS h UNION ALL SELECT '07' AS h UNION ALL SELECT '08' AS h UNION ALL SELECT '09' AS h 
                UNION ALL SELECT '10' AS h UNION ALL SELECT '11' AS h UNION ALL SELECT '12' AS h UNION ALL SELECT '13' AS h UNION ALL SELECT '14' AS h UNION ALL SELECT '15' AS h 
                UNION ALL SELECT '16' AS h UNION ALL SELECT '17' AS h UNION ALL SELECT '18' AS h UNION ALL SELECT '19' AS h UNION ALL SELECT '20' AS h UNION ALL SELECT '21' AS h 
                UNION ALL SELECT '22' AS h UNION ALL SELECT '23' AS h) AS Hrs CROSS JOIN (SELECT ':' AS s) AS Sep 
                CROSS JOIN (SELECT '00' AS begin_min, '29' AS end_min UNION ALL SELECT '30' AS begin_min, '59' AS end_min) AS Mins 
                LEFT JOIN tblRequest AS R ON DATE_FORMAT(R.timeIn, '%H:%i') BETWEEN CONCAT(Hrs.h, Sep.s, Mins.begin_min) AND CONCAT(Hrs.h, Sep.s, Mins.end_min) and  R.timeIn >= @startDate 
                AND R.timeIn < DATE_ADD(@endDate, INTERVAL 1 DAY) AND
                (R.status = 2 OR R.status = 3 )
                AND (@locationID=0 OR R.queueID IN (SELECT queueID FROM tblQueue WHERE queueType = 0 AND locationID=@locationID))
                AND (@serviceID=0 OR @serviceID IN (SELECT serviceID FROM tblRequest_Service WHERE requestID=R.requestID AND serviceID=@serviceID))
                LEFT JOIN tblRequestTicket AS RT ON (RT.requestID = R.requestID AND rt.timeSeen > '1900-01-01' AND RT.ticketAction=1)
                LEFT JOIN tblQueue AS Q ON (Q.queueID = R.queueID AND Q.queueType = 0) 
                LEFT JOIN tblLocation AS L on L.locationID = Q.locationID 
                GROUP BY  CONCAT(Hrs.h, Sep.s, Mins.begin_min) 
                ORDER BY CONCAT(Hrs.h, Sep.s, Mins.begin_min)";

                // Dates are parsed from the text boxes with Convert.ToDateTime and sent as
                // DbType.Date; unparsable text throws and is wrapped by the catch. The query
                // compares timeIn against endDate plus one day, so equal start and end dates cover
                // that whole day.
                ParamHash ph = new ParamHash();
                ph.Add("@startDate", Convert.ToDateTime(startDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@endDate", Convert.ToDateTime(endDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);
                ph.Add("@serviceID", Convert.ToInt32(lstService.SelectedItem.Value), DbType.Int32);

                // Turns the x-axis slot labels to vertical.
                hourlyActivity.ChartAreas[0].AxisX.LabelStyle.Angle = -90;

                hourlyActivity.DataSource = DataHelper.GetRows(ph, query).Tables[0].DefaultView;
                hourlyActivity.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Counts joined service rows per service for the chosen range, location and service,
        /// naming services with no tblService match 'Other'.
        /// </summary>
        private void LoadServicesChart()
        {
            try
            {
                // timeIn is cut to its date by formatting it as yyyymmdd and casting it back, so
                // both bounds compare whole days and the end date is inclusive. The location comes
                // from the request's queue, with no queueType condition.
                string query = @"select COUNT(RS.serviceID) as serviceCount, ifnull(S.serviceName, 'Other') as serviceName
                            FROM tblRequest_Service AS RS 
                            LEFT JOIN tblService AS S ON S.serviceID=RS.serviceID
                            LEFT JOIN tblRequest AS R ON R.requestID = RS.requestID
                            LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID                            
                            WHERE cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) >= @startDate 
                            AND cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) <= @endDate AND
                            (Q.locationID=@locationID OR @locationID=0) AND (@serviceID=0 OR RS.serviceID=@serviceID) 
                            AND (R.status = 2  OR R.status = 3 )
                            GROUP BY RS.serviceID, serviceName";

                ParamHash ph = new ParamHash();
                ph.Add("@startDate", Convert.ToDateTime(startDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@endDate", Convert.ToDateTime(endDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);
                ph.Add("@serviceID", Convert.ToInt32(lstService.SelectedItem.Value), DbType.Int32);

                servicesProvided.DataSource = DataHelper.GetRows(ph, query).Tables[0].DefaultView;
                servicesProvided.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Produces one grid row per location name, with summed wait and service minutes, wait-time
        /// buckets and completed and abandoned counts.
        /// </summary>
        private void LoadBranchStats()
        {
            try
            {
                // Every sum except serviceCount adds only rows whose RS.ordinal is 0, so the extra
                // service rows from the tblRequest_Service join do not feed them. serviceCount has
                // no ordinal condition and counts each joined row with status 2 and ticketAction
                // 1. The wait buckets are 0–10, 11–15 and 16 or more minutes from timeIn to
                // timeSeen, so a negative difference lands in none of them.
                string query = @"select L.locationName,
                            IFNULL(sum( case when RS.ordinal = 0 AND rt.timeSeen > '1900-01-01' then TIMESTAMPDIFF(MINUTE, rt.timeSeen,rt.timeOut) else 0 end), 0) as serviceTimeMin,
                            IFNULL(sum( case when RS.ordinal = 0 AND (RT.ticketAction = 1 OR (RT.ticketAction = 4 and rt.timeSeen > '1900-01-01')) then TIMESTAMPDIFF(MINUTE, r.timeIn,rt.timeSeen) else 0 end), 0) as waitTimeMin,
                            IFNULL(sum( case when RS.ordinal = 0 AND (rt.ticketAction = 1 or (rt.ticketAction = 4 and rt.timeSeen > '1900-01-01')) and TIMESTAMPDIFF(MINUTE, r.timeIn,rt.timeSeen) between 0 and 10 then 1 else 0 end), 0) as wait0,
                            IFNULL(sum( case when RS.ordinal = 0 AND (rt.ticketAction = 1 or (rt.ticketAction = 4 and rt.timeSeen > '1900-01-01')) and TIMESTAMPDIFF(MINUTE, r.timeIn,rt.timeSeen) between 11 and 15 then 1 else 0 end), 0) as wait11,
                            IFNULL(SUM( case when RS.ordinal = 0 AND (rt.ticketAction = 1 or (rt.ticketAction = 4 and rt.timeSeen > '1900-01-01')) and TIMESTAMPDIFF(MINUTE, r.timeIn,rt.timeSeen) >= 16 then 1 else 0 end), 0) as wait16,

                            IFNULL(SUM(case WHEN RS.ordinal = 0 AND rt.ticketAction = 4 and R.status = 3 then 1 else 0 end),0) as abandoned,
                            IFNULL(SUM(case WHEN RS.ordinal = 0 AND rt.ticketAction = 1 and R.status = 2 then 1 else 0 end),0) as completed,
                            IFNULL(SUM(case WHEN R.status=2 AND RT.ticketAction = 1   THEN 1 ELSE 0 END),0) AS serviceCount

                            FROM tblRequest as r
                            LEFT JOIN tblRequestTicket as rt on rt.requestID=r.requestID
                            LEFT JOIN tblQueue as q on q.queueID = r.queueID
                            LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID
                            LEFT JOIN tblRequest_Service AS RS ON RS.requestID = R.requestID
                            WHERE R.timeIn >= @startDate 
                            AND R.timeIn < DATE_ADD(@endDate, INTERVAL 1 DAY) 
                            AND (q.locationID=@locationID OR @locationID=0)
                            AND (R.status = 2 OR R.status =3)
                            AND (@serviceID=0 OR @serviceID IN (SELECT serviceID FROM tblRequest_Service WHERE requestID=R.requestID AND serviceID=@serviceID))
                            GROUP BY L.locationName";

                ParamHash ph = new ParamHash();
                ph.Add("@startDate", Convert.ToDateTime(startDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@endDate", Convert.ToDateTime(endDate.Text).ToShortDateString(), DbType.Date);
                ph.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);
                ph.Add("@serviceID", Convert.ToInt32(lstService.SelectedItem.Value), DbType.Int32);

                // The RowDataBound handler reads waitTimeMin, serviceTimeMin, completed and
                // abandoned from each row of this view.
                DataView dv = DataHelper.GetRows(ph, query).Tables[0].DefaultView;
                lstLevels.DataSource = dv;
                lstLevels.DataBind();

            }
            catch (Exception ex)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

        }

        /// <summary>
        /// Replaces two cells of each data row with the average wait and service times; header and
        /// footer rows are left untouched.
        /// </summary>
        protected void lstLevels_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    int completed = Convert.ToInt32(System.Web.UI.DataBinder.Eval(e.Row.DataItem, "completed"));
                    int abandoned = Convert.ToInt32(System.Web.UI.DataBinder.Eval(e.Row.DataItem, "abandoned"));

                    string tWait = "";
                    string tServe = "";
                    TimeSpan waitTime = TimeSpan.FromMinutes(Convert.ToInt32(System.Web.UI.DataBinder.Eval(e.Row.DataItem, "waitTimeMin")));
                    TimeSpan serviceTime = TimeSpan.FromMinutes(Convert.ToInt32(System.Web.UI.DataBinder.Eval(e.Row.DataItem, "serviceTimeMin")));

                    // Average wait divides by completed plus abandoned, and average service by
                    // completed alone, with both guarded against zero. For example, waitTimeMin 90
                    // with 2 completed and 1 abandoned gives 30, shown as "00h 30m".
                    // serviceTimeMin 150 over 2 completed gives 75, shown as "01h 15m".
                    if ((completed + abandoned) > 0)
                    {
                        double avgTime = (double)waitTime.TotalMinutes / (completed + abandoned);
                        double avgService = completed > 0 ? (double)serviceTime.TotalMinutes / completed : 0;

                        TimeSpan tWaitTime = TimeSpan.FromMinutes(avgTime);
                        TimeSpan tServiceTime = TimeSpan.FromMinutes(avgService);

                        // Hours are TotalHours truncated to an int, and minutes are the TimeSpan's
                        // whole-minute part, so seconds are dropped; 75.6 minutes prints "01h
                        // 15m".
                        tWait = string.Format("{0:00}h {1:00}m", (int)tWaitTime.TotalHours, tWaitTime.Minutes);
                        tServe = string.Format("{0:00}h {1:00}m", (int)tServiceTime.TotalHours, tServiceTime.Minutes);
                    }
                    else
                    {
                        tWait = "00h 00m";
                        tServe = "00h 00m";
                    }

                    // Cell indices 3 and 4 are fixed here, so the GridView must keep the wait and
                    // service columns in those positions.
                    e.Row.Cells[3].Text = tWait;
                    e.Row.Cells[4].Text = tServe;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

        }



        /// <summary>
        /// Returns the rendered client ID of the start-date box; EndDate does the same for the
        /// end-date box.
        /// </summary>
        public string StartDate
        {
            get { return startDate.ClientID; }
        }
        public string EndDate
        {
            get { return endDate.ClientID; }
        }

        /// <summary>
        /// Rebuilds the service list for the new location and resets it to "All", but leaves the
        /// charts and grid as they were until the button is clicked.
        /// </summary>
        protected void lstLocation_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                LoadServices();
                SetDropDownListSelection("0", lstService);
                UpdatePanel1.Update();

            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }

    }
}
