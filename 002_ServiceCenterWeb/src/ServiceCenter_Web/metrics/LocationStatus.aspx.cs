/*
 * Shows today's counts of staff status, queued and finished requests, average times and three
 * charts for one active location or for all of them. On first load the location list is filled
 * before LoadData runs, because every loader reads lstLocation.SelectedItem to build its
 * @locationID parameter. The Button1 click, the refresh timer tick and the first load all funnel
 * into LoadData, which runs the four loaders and then updates UpdatePanel1. Each loader builds the
 * same three parameters: start and end are both the local date from GetLocalDateTime, so every
 * query covers a single day. A location value of 0 disables the location filter in every query.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using System.Data;
using GalsaRel.DatabaseManager; 


namespace ServiceCenter_Web.metrics
{
    public partial class LocationStatus : BaseControl
    {
        /// <summary>
        /// Runs the setup only on the first request; on postbacks the two drop-down lists keep
        /// their items through view state, so filling them again would duplicate entries.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Must run before LoadData, since the loaders read the selected location and
                    // lstLocation has no items until this call fills it.
                    LoadLocations();                   

                    LoadData();
                    // Values are minutes as strings; autoRefresh_SelectedIndexChanged parses them
                    // and treats "0" as switching the timer off.
                    autoRefresh.Items.Add(new ListItem("Off", "0"));
                    autoRefresh.Items.Add(new ListItem("5 minutes", "5"));
                    autoRefresh.Items.Add(new ListItem("10 minutes", "10"));
                    autoRefresh.Items.Add(new ListItem("15 minutes", "15"));
                    //set to off as the default setting
                    autoRefresh.SelectedIndex=0;
                }
            }
            catch (Exception ex)
            {
                // Loader failures reach here already wrapped with the failing method's type and
                // name.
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
                // Keeps only rows whose status column equals 1; the other rows stay in the table
                // but are skipped by the loop.
                dv.RowFilter = "status=1";
                foreach (DataRowView drv in dv)
                {
                    // Text is the location name and value is its ID, so the loaders can convert
                    // SelectedItem.Value straight to an int.
                    lstLocation.Items.Add(new ListItem(drv["locationName"].ToString(), drv["locationID"].ToString())); 
                }

                //add the all locations option
                lstLocation.Items.Insert(0, new ListItem("All locations", "0"));

                // Passes the session user's LocationID as text together with the list, after all
                // items, including the "All locations" entry, are in place.
                SetDropDownListSelection(sessionUser.LocationID.ToString(), lstLocation); 
            }
            catch (Exception ex)
            {
                // Rebuilds the error as a new Exception whose message holds the declaring type,
                // method name, original message and stack trace; the original exception object is
                // not attached.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Fills the status labels from three single-row queries that share one parameter set;
        /// every SUM is wrapped in IFNULL because SUM over no matching rows gives NULL, so an empty
        /// day shows "0" rather than a blank.
        /// </summary>
        private void LoadBranchStats()
        {
            try
            {
                //user status
                string sqlText = @"SELECT 
                                IFNULL(SUM(case statusID when 1 then 1 else 0 end),0) as available,
                                IFNULL(SUM(case statusID when 2 then 1 else 0 end),0) as assisting,
                                IFNULL(SUM(case when statusID in (3,6) then 1 else 0 end),0) as notAvailable,
                                IFNULL(SUM(case statusID when 4 then 1 else 0 end),0) as lunch
                                FROM tblUserStatus
                                WHERE cast(DATE_FORMAT(activityTimestamp, '%Y%m%d') AS datetime) >= @startDate 
                                AND cast(DATE_FORMAT(activityTimestamp, '%Y%m%d') AS datetime) <= @endDate 
                                AND (locationID=@locationID OR @locationID=0)";

                ParamHash iParams = new ParamHash(); 
                iParams.Add("@startDate", GetLocalDateTime().ToShortDateString(), DbType.Date);
                iParams.Add("@endDate", GetLocalDateTime().ToShortDateString(), DbType.Date);
                // Throws if lstLocation has no selected item, so LoadLocations must have run
                // first.
                iParams.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);

                DataRow drow = DataHelper.GetSingleRow(iParams, sqlText); 

                assisting.Text = drow["assisting"].ToString(); 
                available.Text = drow["available"].ToString();
                notAvailable.Text = drow["notAvailable"].ToString(); 
                lunch.Text = drow["lunch"].ToString(); 

                //request queue status
                sqlText = @"SELECT 
                        ifnull(SUM(case RQ.status when 0 then 1 else 0 end),0) as waiting,
                        ifnull(SUM(case RQ.status when 1 then 1 else 0 end),0) as in_service
                        FROM tblRequest_Queue AS RQ
                        WHERE cast(DATE_FORMAT(RQ.dateIn, '%Y%m%d') AS datetime) >= @startDate 
                        AND cast(DATE_FORMAT(RQ.dateIn, '%Y%m%d') AS datetime) <= @endDate 
                        AND (RQ.locationID=@locationID OR @locationID=0)";

                // Reuses iParams from the user status query; the date and location values are the
                // same for all three queries.
                drow = DataHelper.GetSingleRow(iParams, sqlText);

                waiting.Text = drow["waiting"].ToString();
                inService.Text = drow["in_service"].ToString(); 

                ////request stats
                sqlText = @"select 
                        IFNULL(sum( case when rt.timeSeen > '1900-01-01' then TIMESTAMPDIFF(MINUTE, rt.timeSeen,rt.timeOut) else 0 end), 0) as serviceTimeMin,
                        IFNULL(sum( case when (rt.ticketAction = 1 OR (rt.ticketAction = 4 and rt.timeSeen > '1900-01-01')) then TIMESTAMPDIFF(MINUTE, r.timeIn,rt.timeSeen) else 0 end), 0) as waitTimeMin,
                        IFNULL(sum( case when (rt.ticketAction = 1 or (rt.ticketAction = 4 and rt.timeSeen > '1900-01-01')) and TIMESTAMPDIFF(MINUTE, r.timeIn,rt.timeSeen) between 0 and 10 then 1 else 0 end), 0) as wait0,
                        IFNULL(sum( case when (rt.ticketAction = 1 or (rt.ticketAction = 4 and rt.timeSeen > '1900-01-01')) and TIMESTAMPDIFF(MINUTE, r.timeIn,rt.timeSeen) between 11 and 15 then 1 else 0 end), 0) as wait11,
                        IFNULL(SUM( case when (rt.ticketAction = 1 or (rt.ticketAction = 4 and rt.timeSeen > '1900-01-01')) and TIMESTAMPDIFF(MINUTE, r.timeIn,rt.timeSeen) >= 16 then 1 else 0 end), 0) as wait16,

                        IFNULL(SUM(case WHEN rt.ticketAction = 4 and R.status = 3 then 1 else 0 end),0) as abandoned,
                        IFNULL(SUM(case WHEN rt.ticketAction = 1 and R.status = 2 then 1 else 0 end),0) as completed

                        from tblRequest as r
                        LEFT join tblRequestTicket as rt on rt.requestID=r.requestID
                        LEFT join tblQueue as q on (q.queueID = r.queueID AND q.queueType = 0)
                        WHERE cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) >= @startDate 
                        AND cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) <= @endDate 
                        AND (q.locationID=@locationID OR @locationID=0) 
                        and (R.status = 2 OR R.status = 3)
                        ";
                drow = DataHelper.GetSingleRow(iParams, sqlText);

                abandoned.Text = drow["abandoned"].ToString();
                closed.Text = drow["completed"].ToString(); 
                wait0.Text = drow["wait0"].ToString(); 
                wait11.Text = drow["wait11"].ToString();
                wait16.Text = drow["wait16"].ToString();

                // completed counts ticket rows with action 1 on status-2 requests and abandoned
                // counts action 4 on status-3 requests; both feed the averages below.
                int  totServices = Convert.ToInt32(drow["completed"]); 
                int totAbandon = Convert.ToInt32(drow["abandoned"]);
                TimeSpan waitTimeSpan = TimeSpan.FromMinutes(Convert.ToInt32(drow["waitTimeMin"]));
                TimeSpan serviceTimeSpan = TimeSpan.FromMinutes(Convert.ToInt32(drow["serviceTimeMin"])); 

                // Guards both divisions; with no finished or abandoned tickets both averages show
                // zero instead of dividing by zero.
                if (totServices + totAbandon > 0)
                {
                    // Wait time is averaged over completed plus abandoned; for example 90 wait
                    // minutes over 4 completed and 2 abandoned gives 15 minutes, shown as "00 hr
                    // 15 min".
                    TimeSpan averageWaitTimeSpan = TimeSpan.FromMinutes(waitTimeSpan.TotalMinutes / (totServices + totAbandon));

                    // Hours come from the truncated TotalHours and minutes from the Minutes part,
                    // so 125.6 minutes shows "02 hr 05 min" and seconds are dropped.
                    avgWait.Text = string.Format("{0:00} hr {1:00} min", (int)averageWaitTimeSpan.TotalHours, averageWaitTimeSpan.Minutes);
                    // Service time is averaged over completed tickets only, so it needs its own
                    // zero check even when abandoned tickets exist.
                    if (totServices > 0)
                    {
                        TimeSpan averageServiceTimeSpan = TimeSpan.FromMinutes(serviceTimeSpan.TotalMinutes / totServices);
                        avgService.Text = string.Format("{0:00} hr {1:00} min", (int)averageServiceTimeSpan.TotalHours, averageServiceTimeSpan.Minutes);
                    }
                    else
                    {
                        avgService.Text = "00 hr 00 min";
                    }
                }
                else
                {
                    avgWait.Text = "00 hr 00 min";
                    avgService.Text = "00 hr 00 min"; 
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Binds hourlyActivity to one row per half-hour slot of the day, each with its request
        /// count and summed wait minutes.
        /// </summary>
        private void LoadHourlyChart()
        {
            try
            {
                // The 24 hours cross-joined with two half-hour ranges give 48 slot labels from
                // "00:00" to "23:30". A request's "HH:mm" time is compared as text between the
                // slot's begin and end strings, so 08:47 falls between "08:30" and "08:59". The
                // time range runs from the start date up to, but not including, the day after the
                // end date, covering the whole day without casting timeIn.
                string sqlText = @"SELECT CONCAT(Hrs.h, Sep.s, Mins.begin_min) AS start_time, COUNT(R.requestID) AS member_count,	
                SUM(TIMESTAMPDIFF(MINUTE, R.timeIn, RT.timeSeen)) as waitTime FROM (SELECT '00' AS h UNION ALL SELECT '01' AS h UNION ALL SELECT '02' AS h UNION ALL SELECT '03' AS h 
                UNION ALL SELECT '04' AS h UNION ALL SELECT '05' AS h UNION ALL SELECT '06' AS h UNION ALL SELECT '07' AS h UNION ALL SELECT '08' AS h UNION ALL SELECT '09' AS h 
                UNION ALL SELECT '10' AS h UNION ALL SELECT '11' AS h UNION ALL SELECT '12' AS h UNION ALL SELECT '13' AS h UNION ALL SELECT '14' AS h UNION ALL SELECT '15' AS h 
                UNION ALL SELECT '16' AS h UNION ALL SELECT '17' AS h UNION ALL SELECT '18' AS h UNION ALL SELECT '19' AS h UNION ALL SELECT '20' AS h UNION ALL SELECT '21' AS h 
                UNION ALL SELECT '22' AS h UNION ALL SELECT '23' AS h) AS Hrs CROSS JOIN (SELECT ':' AS s) AS Sep 
                CROSS JOIN (SELECT '00' AS begin_min, '29' AS end_min UNION ALL SELECT '30' AS begin_min, '59' AS end_min) AS Mins 
                LEFT JOIN tblRequest AS R ON DATE_FORMAT(R.timeIn, '%H:%i') BETWEEN CONCAT(Hrs.h, Sep.s, Mins.begin_min) AND CONCAT(Hrs.h, Sep.s, Mins.end_min) and R.timeIn >= @startDate 
                AND R.timeIn <  DATE_ADD(@endDate, INTERVAL 1 DAY) AND
                (R.status = 2 OR R.status = 3 )
                LEFT JOIN tblRequestTicket AS RT ON (RT.requestID = R.requestID AND RT.timeSeen > '1900-01-01')
                LEFT JOIN tblQueue AS Q ON (Q.queueID = R.queueID  AND Q.queueType = 0)
                LEFT JOIN tblLocation AS L on L.locationID = Q.locationID 
                WHERE  (L.locationID=@locationID OR @locationID=0) 
                GROUP BY  CONCAT(Hrs.h, Sep.s, Mins.begin_min) 
                ORDER BY CONCAT(Hrs.h, Sep.s, Mins.begin_min)";

                ParamHash iParams = new ParamHash();
                iParams.Add("@startDate", GetLocalDateTime().ToShortDateString(), DbType.Date);
                iParams.Add("@endDate", GetLocalDateTime().ToShortDateString(), DbType.Date);
                iParams.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);

                // Turns the X-axis labels vertical so the 48 slot labels can sit side by side.
                hourlyActivity.ChartAreas[0].AxisX.LabelStyle.Angle = -90;

                hourlyActivity.DataSource = DataHelper.GetRows(iParams, sqlText);
                hourlyActivity.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Binds servicesProvided to one row per service with the number of request-service links
        /// for the day; a serviceID with no match in tblService is labelled 'Other'.
        /// </summary>
        private void LoadServicesChart()
        {
            try
            {
                string sqlText = @"select COUNT(RS.serviceID) as serviceCount, ifnull(S.serviceName, 'Other') as serviceName
                            FROM tblRequest_Service AS RS 
                            LEFT JOIN tblService AS S ON S.serviceID=RS.serviceID
                            LEFT JOIN tblRequest AS R ON R.requestID = RS.requestID
                            LEFT JOIN tblQueue AS Q ON (Q.queueID = R.queueID AND Q.queueType = 0)
                            WHERE cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) >= @startDate 
                            AND cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) <= @endDate AND
                            (Q.locationID=@locationID OR @locationID=0) 
                            GROUP BY RS.serviceID, serviceName";

                ParamHash iParams = new ParamHash();
                iParams.Add("@startDate", GetLocalDateTime().ToShortDateString(), DbType.Date);
                iParams.Add("@endDate", GetLocalDateTime().ToShortDateString(), DbType.Date);
                iParams.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);

                servicesProvided.DataSource =DataHelper.GetRows(iParams, sqlText);
                servicesProvided.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Binds queueActivity to a count of finished (status 2 or 3) requests per queue for the
        /// day.
        /// </summary>
        private void LoadQueueActivity()
        {
            try
            {
                // The queueType = 0 test sits in the WHERE clause, so requests whose queue is of
                // another type, or has no matching queue, are dropped.
                string sqlText = @"select COUNT(R.requestID) as queueCount, Q.queueName
                            FROM tblRequest AS R
                            LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID
                            WHERE cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) >= @startDate 
                            AND cast(DATE_FORMAT(R.timeIn, '%Y%m%d') AS datetime) <= @endDate AND
                            (Q.locationID=@locationID OR @locationID=0)
                            AND Q.queueType = 0
                            AND (R.status = 2 OR R.status = 3)
                            GROUP BY queueName";

                ParamHash iParams = new ParamHash();
                iParams.Add("@startDate", GetLocalDateTime().ToShortDateString(), DbType.Date);
                iParams.Add("@endDate", GetLocalDateTime().ToShortDateString(), DbType.Date);
                iParams.Add("@locationID", Convert.ToInt32(lstLocation.SelectedItem.Value), DbType.Int32);

                queueActivity.DataSource = DataHelper.GetRows(iParams, sqlText);
                queueActivity.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Manual refresh: reloads all metrics for the currently selected location.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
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
        /// Runs all four loaders in turn; if one throws, the later ones are skipped and the panel
        /// is not updated.
        /// </summary>
        private void LoadData()
        {
            try
            {
                LoadHourlyChart();
                LoadBranchStats();
                LoadServicesChart();
                LoadQueueActivity();
                // Asks UpdatePanel1 to re-render so the new labels and charts reach the browser on
                // a partial postback.
                this.UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Turns the selected refresh interval into the timer's settings; the choice lasts only as
        /// long as the timer's state does across postbacks.
        /// </summary>
        protected void autoRefresh_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Parses the item value, which is a count of minutes; for example 5 gives an
                // interval of 60 * 5 * 1000 = 300000 ms and 15 gives 900000 ms.
                int minVal = Convert.ToInt32(autoRefresh.SelectedItem.Value); 
                //check for non 0 value.  0 = off manually set by user
                if (minVal> 0)
                {
                    //change from minutes to milliseconds
                    refreshTimer.Interval = 60 * minVal * 1000;
                    //enable the refresh timer
                    refreshTimer.Enabled = true; 
                }
                else
                {
                    //disable the refresh timer
                    refreshTimer.Enabled = false; 

                }

            }
            catch (Exception ex)
            {
                ThrowException(ex); 
            }
        }
        /// <summary>
        /// Each tick reloads every metric exactly as the refresh button does, using whatever
        /// location is selected at that moment.
        /// </summary>
        protected void refreshTimer_Tick(object sender, EventArgs e)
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


    }
}
