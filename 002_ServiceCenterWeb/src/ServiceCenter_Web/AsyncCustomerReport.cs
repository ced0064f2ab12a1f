/*
 * Imports customers from a delimited file on a background thread, optionally adding each
 * customer's account and a queued service request, and records progress in
 * reports/importResults.txt. A caller sets the file path, delimiter code, queue, service,
 * connection string and HttpContext, then runs ExecuteAsyncTask directly or through OnBegin and
 * OnEnd. ExecuteAsyncTask maps the delimiter code, calls DoImport, and turns the resulting counts
 * or error into a status line. DoImport builds a CustomerDS from each row and imports it, then
 * adds the account and calls CreateTicket when asked. CreateTicket stamps the request in the
 * location's time zone via GetLocalDateTime.
 */
using GalsaRel.Utils.Data;
using System;
using System.Text;
using System.Data;
using log4net;
using System.Threading;
using System.Web;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web
{
    public class AsyncImportCustomers
    {
        protected static readonly ILog log = LogManager.GetLogger("PrimaryLog");
        /// <summary>
        /// Column names handed to DeliminToDataset.Convert. DoImport reads row fields by these
        /// names, so renaming one here breaks the matching dr[...] lookup.
        /// </summary>
        private string[] columns = { "firstName", "middleName", "lastName", "accountNumber", "accountType", "address", "city", "state", "postal", "country", "company", "DOB", "SSN", "phone", "email", "scanID", "mobilePhone", "shouldDelete", "internalCustID" };

        /// <summary>
        /// The captured request context. The worker thread uses it for Server.MapPath and for the
        /// session user in CreateTicket, so it must be set before the task starts.
        /// </summary>
        public HttpContext Context { get; set; }

        public string Filepath { get; set; }
        public string DelimType { get; set; }
        public int QueueID { get; set; }
        public int ServiceID { get; set; }
        public string ServiceDesc { get; set; }
        public string ConnectionString { get; set; }
        /// <summary>
        /// When set, ExecuteAsyncTask aborts this thread after writing the final status.
        /// </summary>
        public Thread ProcessingThread { get; set; }

        public void ExecuteAsyncTask()
        {
            // Overwrites the status file with "time,-,-,Running" before any work starts, so a
            // reader can tell an import is in progress; the final write replaces this line.
            System.IO.File.WriteAllText(Context.Server.MapPath("~/reports/importResults.txt"), string.Format("{0},{1},{2},{3}", System.DateTime.Now.ToString(), "-", "-", "Running"));
            ImportResponse resp = new ImportResponse();
            try
            {
                char delim;
                // Maps the delimiter code: "0" is comma, "1" is tab and "2" is pipe. Any other
                // value, null included, falls back to comma.
                switch (DelimType)
                {
                    case "0": delim = ','; break;
                    case "1": delim = '\t'; break;
                    case "2": delim = '|'; break;
                    default: delim = ',';
                        break;
                }                
                resp = DoImport(Filepath, delim.ToString(), QueueID, ServiceID, ServiceDesc);
                // DoImport leaves Error null, so it is set to empty here to mark success for the
                // check below.
                resp.Error = "";
            }
            catch (Exception exc)
            {
                log.Error(exc);
                // resp is still the fresh ImportResponse here, so the status line shows zero
                // counts next to the message, which DoImport prefixes with
                // "CustomerImport.DoImport:".
                resp.Error = exc.Message;
            }

            string result = "";
            if (resp.Error.Equals(""))
            {
                result = "Success";
            }
            else
            {
                result = "Failed - " + resp.Error;
            }
            // The final status, e.g. "<time>,12,5,Success" for 12 new customers and 5 new
            // accounts, or "<time>,0,0,Failed - <message>".
            System.IO.File.WriteAllText(Context.Server.MapPath("~/reports/importResults.txt"), string.Format("{0},{1},{2},{3}", System.DateTime.Now.ToString(), resp.CustomersCreated, resp.AccountsCreated, result));
            // Runs after the status write, so the file is complete before the thread held in
            // ProcessingThread is aborted.
            if (ProcessingThread != null) ProcessingThread.Abort();
        }

        protected delegate void AsyncTaskDelegate();
        private AsyncTaskDelegate _dlgt;

        /// <summary>
        /// Has the begin-handler shape used by ASP.NET page async tasks. It starts ExecuteAsyncTask
        /// through the delegate's BeginInvoke and keeps the delegate in _dlgt for OnEnd.
        /// </summary>
        public IAsyncResult OnBegin(object sender, EventArgs e, AsyncCallback cb, object extraData)
        {
            _dlgt = new AsyncTaskDelegate(ExecuteAsyncTask);
            IAsyncResult ar = _dlgt.BeginInvoke(cb, extraData);
            return ar;
        }
        
        /// <summary>
        /// OnBegin must have run first, because this ends the call through the stored _dlgt.
        /// EndInvoke rethrows any exception that ExecuteAsyncTask let escape.
        /// </summary>
        public void OnEnd(IAsyncResult ar)
        {
            _dlgt.EndInvoke(ar);
        }
        
        public void OnTimeout(IAsyncResult ar)
        {
            //do nothing
        }

        /// <summary>
        /// Throws on an empty file path or delimiter, on a file that Convert rejects (with the
        /// prefix "Import validation failed") or on a null DataSet. Each such error is logged and
        /// rethrown with the "CustomerImport.DoImport:" prefix. The counts cover only new customers
        /// and new accounts, not rows read.
        /// </summary>
        public ImportResponse DoImport(string filepath, string delim, int queueID, int serviceID, string overrideServiceDesc)
        {
            ImportResponse resp = new ImportResponse();
            try
            {
                if (!filepath.Equals(""))
                {
                    if (!delim.Equals(""))
                    {
                        int totalRecords = 0;
                        int custCreated = 0;
                        int acctCreated = 0;
                        
                        DeliminToDataset delimToDs = new DeliminToDataset();
                        DataSet ds = null;
                        try
                        {
                            ds = delimToDs.Convert(filepath, delim, columns);
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Import validation failed:  " + e.Message);
                        }

                        if (ds != null)
                        {
                            totalRecords = ds.Tables[0].Rows.Count;
                            RCustomer rCustomer = new RCustomer();
                            rCustomer.PrimaryConnect = ConnectionString;

                            RAccount rAccount = new RAccount();
                            rAccount.PrimaryConnect = ConnectionString;

                            // Each row is imported on its own. A row whose customer import is
                            // rejected is skipped entirely, with no account and no ticket.
                            foreach (DataRow dr in ds.Tables[0].Select())
                            {
                                CustomerDS custDS = new CustomerDS();
                                custDS.FirstName = dr["firstName"].ToString();
                                custDS.LastName = dr["lastName"].ToString();
                                custDS.MiddleName = dr["middleName"].ToString();
                                custDS.Address = dr["address"].ToString();
                                custDS.City = dr["city"].ToString();
                                custDS.State = dr["state"].ToString();
                                custDS.Postal = dr["postal"].ToString();
                                custDS.Country = dr["country"].ToString();
                                // A missing or empty DOB becomes 1900-01-01, the same placeholder
                                // used for other unset dates in this class. A non-empty value that
                                // Convert.ToDateTime cannot parse throws and stops the whole
                                // import.
                                if (dr["DOB"] != DBNull.Value && !dr["DOB"].ToString().Equals(""))
                                {
                                    custDS.DateOfBirth = Convert.ToDateTime(dr["DOB"]);
                                }
                                else
                                {
                                    custDS.DateOfBirth = new DateTime(1900, 1, 1);
                                }
                                custDS.SocialSecurityNumber = dr["SSN"].ToString();
                                custDS.Phone = dr["phone"].ToString();
                                custDS.Email = dr["email"].ToString();
                                custDS.ScanID = dr["scanID"].ToString();
                                custDS.Mobile = dr["mobilePhone"].ToString();
                                custDS.MobileProviderID = 0;
                                custDS.InternalCustomerID = dr["internalCustID"].ToString();
                                string[] result = rCustomer.ImportCustomer(custDS, false);
                                int customerID = 0;
                                // ImportCustomer answers with a status and an ID. "1" means a new
                                // customer and is counted, "-1" gives an existing customer's ID
                                // without counting it, and anything else skips the row; e.g.
                                // {"1","42"} gives customerID 42 and adds one to custCreated.
                                if (result[0].Equals("1"))
                                {
                                    customerID = Convert.ToInt32(result[1]);
                                    custCreated++;                                    
                                }
                                else if (result[0].Equals("-1"))
                                {
                                    customerID = Convert.ToInt32(result[1]);
                                }
                                else
                                {
                                    continue;
                                }

                                // The account number is trimmed, so a blank-padded value counts as
                                // missing. accountType defaults to 0 when empty, and only a
                                // positive ImportAccount result is counted as created.
                                string accountNumber = dr["accountNumber"].ToString().Trim();
                                if (!accountNumber.Equals(""))
                                {
                                    int accountType = 0;
                                    if (dr["accountType"] != DBNull.Value && !dr["accountType"].ToString().Equals(""))
                                    {
                                        accountType = Convert.ToInt32(dr["accountType"]);
                                    }
                                    int result2 = rAccount.ImportAccount(customerID, accountNumber, accountType);
                                    if (result2 > 0)
                                    {
                                        acctCreated++;
                                    }
                                }

                                // A ticket is opened for each imported or matched customer only
                                // when a queue was chosen; a queueID of 0 creates no tickets.
                                if (queueID > 0)
                                {
                                    CreateTicket(customerID, queueID, serviceID, overrideServiceDesc);
                                }
                            }

                            StringBuilder sbRejects = new StringBuilder();

                            resp.CustomersCreated = custCreated;
                            resp.AccountsCreated = acctCreated;
                        }
                        else
                        {
                            throw new Exception("Import failed:  Dataset is null");
                        }
                    }
                    else
                    {
                        throw new Exception("Delimiter was not passed");
                    }
                }
                else
                {
                    throw new Exception("Filepath was not passed");
                }
            }
            catch (Exception exc)
            {
                log.Error(exc);
                throw new Exception("CustomerImport.DoImport:  " + exc.Message);
            }
            return resp;
        }

        /// <summary>
        /// Opens a new request in queueID for the customer, plus one service line for serviceID.
        /// Failures are only logged, so one bad ticket does not stop the import loop. It reads
        /// sessionUser from Context.Session on every call.
        /// </summary>
        private void CreateTicket(int custID, int queueID, int serviceID, string serviceDesc)
        {
            try
            {
                SessionUser sessionUser = (SessionUser)Context.Session["sessionUser"];

                RServiceRequest rServe = new RServiceRequest();
                rServe.PrimaryConnect = ConnectionString;

                ServiceRequestDS reqDS = new ServiceRequestDS();

                DateTime localTime = GetLocalDateTime(sessionUser);
                // TimeIn is the local time truncated to the minute, so 14:37:52 becomes 14:37:00;
                // DateCreated takes a second, untruncated reading.
                DateTime ctimeIn = new DateTime(localTime.Year, localTime.Month, localTime.Day, localTime.Hour, localTime.Minute, 0, 0);

                reqDS.CustomerID = custID;
                reqDS.DateCreated = GetLocalDateTime(sessionUser);
                reqDS.CreatedBy = sessionUser.UserDS.UserID;
                reqDS.TimeIn = ctimeIn;
                reqDS.OriginatingRequestID = 0;
                reqDS.CounterID = 0;
                reqDS.TicketNumber = 0;
                reqDS.AccountID = 0;
                reqDS.Status = RequestStatusType.@new;
                reqDS.QueueID = queueID;
                RLMQueue rQueue = new RLMQueue();
                rQueue.PrimaryConnect = ConnectionString;
                // LocationID comes from the queue record, which is looked up again for every row.
                reqDS.LocationID = rQueue.GetQueue(queueID).LocationID;
                reqDS.Note = "";
                reqDS.ScheduledDate = new DateTime(1900, 1, 1);
                reqDS.RequestedUserID = 0;
                reqDS.NotifyBySMS = false;
                reqDS.ReferredBy = 0;
                reqDS.SpecialNeeds = null;
                // WriteRequest returns the new request ID, and only a positive ID gets the service
                // line below.
                reqDS.RequestID = rServe.WriteRequest(reqDS, QueueType.global);

                if (reqDS.RequestID > 0)
                {
                    ServiceTicketDS tkDS = new ServiceTicketDS();
                    tkDS.ReqServID = 0;
                    tkDS.RequestID = reqDS.RequestID;
                    // Ordinal 0 makes this the request's first service line, and start and end
                    // hold the 1900-01-01 placeholder.
                    tkDS.Ordinal = 0;
                    tkDS.TimeStart = new DateTime(1900, 1, 1, 0, 0, 0);
                    tkDS.TimeEnd = new DateTime(1900, 1, 1, 0, 0, 0);                    
                    tkDS.ServiceID = serviceID;
                    tkDS.ServiceDescOvrd = serviceDesc;
                    rServe.WriteRequestService(tkDS);
                }
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }
        }

        /// <summary>
        /// Returns the current time in the session location's time zone. An unknown zone ID or a
        /// missing location throws, and the error is rewrapped with a "GetLocalDateTime:" prefix.
        /// </summary>
        private DateTime GetLocalDateTime(SessionUser sessionUser)
        {
            try
            {
                //get current utc
                DateTime utcNow = DateTime.UtcNow;

                //get default local date time
                DateTime localTime = DateTime.Now;

                //get location's timezone id (defaults to Eastern time when none is selected)
                string tzID = "";
                if (sessionUser.LocationDS.TimezoneID.Equals(""))
                {
                    tzID = "Eastern Standard Time";
                }
                else
                {
                    tzID = sessionUser.LocationDS.TimezoneID;
                }
                localTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(tzID));

                return localTime;
            }
            catch (Exception exc)
            {
                throw new Exception("GetLocalDateTime:  " + exc.Message);
            }
        }
    }
}
