/*
 * Reads and writes queue rows in tblQueue, user memberships in tblUserQueue and queue-to-service
 * links in tblQueueService, using the inherited GetTable, GetSingleRow, GetSingleValue,
 * WriteSingleRow and DeleteSingleRow helpers with ParamHash parameters. The queue list queries
 * share the queueSelect prefix, which left-joins tblLocation for the location name, and each
 * appends its own WHERE, JOIN and ORDER BY text. Writes choose insert or update from the id
 * carried in LMQueueDS. DeleteQueue clears memberships and service links before it removes the
 * queue row. Methods with a try block rethrow any failure as a new Exception whose message names
 * the class and method.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Queues (tblQueue) and their members (tblUserQueue).
    /// </summary>
    public partial class RLMQueue : RBase
    {
        /// <summary>
        /// The queues the user is a member of (queueID, queueName, queueType, queueStatus, locationID...)
        /// </summary>
        public DataView GetUserQueues(int userID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userID", userID, DbType.Int32);
                // The inner join keeps only queues that have a membership row for this user,
                // sorted by queue name. No status filter is applied. DefaultView has no RowFilter
                // or Sort of its own, so it shows the rows in the SQL order.
                return GetTable(ph, "SELECT Q.* FROM tblUserQueue UQ INNER JOIN tblQueue Q ON Q.queueID = UQ.queueID WHERE UQ.userID = @userID ORDER BY Q.queueName").DefaultView;
            }
            catch (Exception ex)
            {
                // Example message:
                // "GalsaRel.LobbyCentral.AppServer.Remoting.RLMQueue.GetUserQueues: <original
                // text>". Only the caught exception's Message is carried into the new exception,
                // not its type or stack trace; every other catch block below follows this same
                // pattern.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The queues the user is a member of, whatever their status.
        /// </summary>
        public DataTable GetAllUserQueues(int userID)
        {
            // A DataView's Table is the whole DataTable behind it, so this returns the same rows
            // as GetUserQueues without the view wrapper.
            return GetUserQueues(userID).Table;
        }

        /// <summary>
        /// The trailing space lets callers append "WHERE", "JOIN" or "ORDER BY" directly. The LEFT
        /// JOIN keeps queues whose locationID has no tblLocation row, and IFNULL gives those queues
        /// an empty locationName.
        /// </summary>
        const string queueSelect = @"SELECT Q.*, IFNULL(L.locationName, '') AS locationName
            FROM tblQueue AS Q LEFT JOIN tblLocation AS L ON L.locationID = Q.locationID ";

        /// <summary>
        /// Every queue, with its location's name.
        /// </summary>
        public DataTable GetQueues()
        {
            try
            {
                // The sort uses the raw L.locationName, not the IFNULL alias. Queues without a
                // matching location therefore sort on NULL, which MySQL places first in ascending
                // order.
                return GetTable(new ParamHash(), queueSelect + "ORDER BY L.locationName, Q.queueName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The queues of a location (-1 = every location) with the given status (GeneralStatusType.All = any).
        /// </summary>
        public DataTable GetQueues(int locationID, GeneralStatusType status)
        {
            try
            {
                // -1 disables each filter inside the SQL. For example, locationID -1 with a status
                // cast to 1 returns queues with queueStatus 1 at every location, while locationID
                // 4 with status -1 returns every queue at location 4.
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                p.Add("@status", (int)status, DbType.Int32);
                return GetTable(p, queueSelect + @"WHERE (@locationID = -1 OR Q.locationID = @locationID)
                    AND (@status = -1 OR Q.queueStatus = @status) ORDER BY L.locationName, Q.queueName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The queues of a type at every location, with their location's name.
        /// </summary>
        public DataTable GetQueues(QueueType queueType)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueType", (int)queueType, DbType.Int32);
                // Unlike the other overloads, this sorts only by queue name, so queues from
                // different locations are interleaved alphabetically.
                return GetTable(p, queueSelect + "WHERE Q.queueType = @queueType ORDER BY Q.queueName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A queue; QueueID is 0 and QueueName "" when there is none.
        /// </summary>
        public LMQueueDS GetQueue(int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                // The row != null check below handles the case where no queue has this id.
                DataRow row = GetSingleRow(p, "SELECT * FROM tblQueue WHERE queueID = @queueID");
                LMQueueDS ds = new LMQueueDS();
                // Only QueueName gets an explicit default. The other fields keep their type
                // defaults when no row is found, so QueueID stays 0, which tells callers that the
                // queue was not found.
                ds.QueueName = "";
                if (row != null)
                {
                    ds.QueueID = GetDataRowForType<int>(row, "queueID");
                    ds.QueueName = GetDataRowForType<string>(row, "queueName") ?? "";
                    // The integer columns queueType and queueStatus are read through
                    // GetDataRowForType as the QueueType and GeneralStatusType enums.
                    ds.QueueType = GetDataRowForType<QueueType>(row, "queueType");
                    ds.QueueStatus = GetDataRowForType<GeneralStatusType>(row, "queueStatus");
                    ds.LocationID = GetDataRowForType<int>(row, "locationID");
                    ds.MaxWaitTime = GetDataRowForType<int>(row, "maxWaitTime");
                    ds.HideFromQMonitor = GetDataRowForType<bool>(row, "hideFromQMonitor");
                }
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The queue's name ("" when there is no such queue)
        /// </summary>
        public string GetQueueName(int queueID)
        {
            return GetQueue(queueID).QueueName;
        }

        /// <summary>
        /// Inserts the queue (QueueID 0) or updates it; returns its id.
        /// </summary>
        public int WriteQueue(LMQueueDS queue)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queue.QueueID, DbType.Int32);
                // A null name is stored as an empty string.
                p.Add("@queueName", queue.QueueName ?? "", DbType.String);
                p.Add("@queueType", (int)queue.QueueType, DbType.Int32);
                p.Add("@queueStatus", (int)queue.QueueStatus, DbType.Int32);
                p.Add("@locationID", queue.LocationID, DbType.Int32);
                p.Add("@maxWaitTime", queue.MaxWaitTime, DbType.Int32);
                p.Add("@hideFromQMonitor", queue.HideFromQMonitor, DbType.Boolean);

                // Only a positive QueueID is treated as an existing row. An id of 0 or a negative
                // id takes the insert path.
                if (queue.QueueID > 0)
                {
                    // The UPDATE is run through DeleteSingleRow. Its result is ignored, so this
                    // path returns the caller's QueueID whether or not a row matched.
                    DeleteSingleRow(p, @"UPDATE tblQueue SET queueName = @queueName, queueType = @queueType, queueStatus = @queueStatus,
                        locationID = @locationID, maxWaitTime = @maxWaitTime, hideFromQMonitor = @hideFromQMonitor WHERE queueID = @queueID");
                }
                else
                {
                    // The int returned by WriteSingleRow is stored back into the caller's
                    // LMQueueDS as well as being returned.
                    queue.QueueID = WriteSingleRow(p, @"INSERT INTO tblQueue (queueName, queueType, queueStatus, locationID, maxWaitTime, hideFromQMonitor)
                        VALUES (@queueName, @queueType, @queueStatus, @locationID, @maxWaitTime, @hideFromQMonitor)");
                }
                return queue.QueueID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Removes every tblUserQueue row for the queue. The tblUser rows themselves are not
        /// touched.
        /// </summary>
        public void DeleteQueueMembers(int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                DeleteSingleRow(p, "DELETE FROM tblUserQueue WHERE queueID = @queueID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Links a service to a queue. Calling it again with the same pair adds nothing, so it can
        /// be repeated safely.
        /// </summary>
        public void WriteQueueServices(int queueID, int serviceID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                p.Add("@serviceID", serviceID, DbType.Int32);
                // SELECT ... FROM DUAL yields one row to insert only when the NOT EXISTS test
                // passes. For example, a second call with queueID 3 and serviceID 8 selects zero
                // rows and inserts nothing.
                DeleteSingleRow(p, @"INSERT INTO tblQueueService (queueID, serviceID) SELECT @queueID, @serviceID FROM DUAL
                    WHERE NOT EXISTS (SELECT 1 FROM tblQueueService WHERE queueID = @queueID AND serviceID = @serviceID)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Removes every service from the queue.
        /// </summary>
        public void DeleteQueueServices(int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                DeleteSingleRow(p, "DELETE FROM tblQueueService WHERE queueID = @queueID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Removes the service from every queue.
        /// </summary>
        public void DeleteServiceQueueRelationship(int serviceID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@serviceID", serviceID, DbType.Int32);
                // Counterpart of DeleteQueueServices keyed on the service. Queue rows are left in
                // place.
                DeleteSingleRow(p, "DELETE FROM tblQueueService WHERE serviceID = @serviceID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The queues offering the service (queueID, queueName, locationName).
        /// </summary>
        public DataView GetQueuesByServiceID(int serviceID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@serviceID", serviceID, DbType.Int32);
                // The inner JOIN on tblQueueService follows the LEFT JOIN from queueSelect, so
                // only queues linked to the service are returned.
                return GetTable(p, queueSelect + @"JOIN tblQueueService AS QS ON QS.queueID = Q.queueID
                    WHERE QS.serviceID = @serviceID ORDER BY Q.queueName").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// True when a request was made in the queue.
        /// </summary>
        public bool IsQueueInUse(int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                // In MySQL each EXISTS evaluates to 1 or 0, and OR combines them into a single 1
                // or 0. The result is read back from the column aliased inUse. A reference from
                // any one of the three request tables is enough to return true.
                object inUse = GetSingleValue(p, @"SELECT (EXISTS (SELECT 1 FROM tblRequest WHERE queueID = @queueID)
                    OR EXISTS (SELECT 1 FROM tblRequest_Queue WHERE queueID = @queueID)
                    OR EXISTS (SELECT 1 FROM tblRequestTicket WHERE queueID = @queueID)) AS inUse", "inUse");
                // Convert.ToInt32 accepts whichever numeric type the provider returns for the 0/1
                // value.
                return Convert.ToInt32(inUse) != 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Deletes the queue with its members and services.
        /// </summary>
        public bool DeleteQueue(int queueID)
        {
            try
            {
                // Memberships and service links are removed first, so no tblUserQueue or
                // tblQueueService row is left pointing at a deleted queue. These deletes run even
                // when no tblQueue row has this id. IsQueueInUse is not consulted here.
                DeleteQueueMembers(queueID);
                DeleteQueueServices(queueID);
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                // Returns true only when DeleteSingleRow reports a result above zero for the
                // tblQueue row.
                return DeleteSingleRow(p, "DELETE FROM tblQueue WHERE queueID = @queueID") > 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Adds the user to the queue, using the same insert-if-absent pattern as
        /// WriteQueueServices, so repeating a pair adds no second row.
        /// </summary>
        public void WriteUserQueue(int userID, int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@userID", userID, DbType.Int32);
                p.Add("@queueID", queueID, DbType.Int32);
                DeleteSingleRow(p, @"INSERT INTO tblUserQueue (userID, queueID) SELECT @userID, @queueID FROM DUAL
                    WHERE NOT EXISTS (SELECT 1 FROM tblUserQueue WHERE userID = @userID AND queueID = @queueID)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Removes the single membership that matches both the user and the queue.
        /// </summary>
        public void DeleteUserQueues(int userID, int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@userID", userID, DbType.Int32);
                p.Add("@queueID", queueID, DbType.Int32);
                DeleteSingleRow(p, "DELETE FROM tblUserQueue WHERE userID = @userID AND queueID = @queueID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The queue's members.
        /// </summary>
        public DataTable GetQueueMembers(int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                // The inner join skips membership rows that have no matching tblUser row. There is
                // no ORDER BY, so row order is whatever the database returns.
                return GetTable(p, @"SELECT U.userID, U.firstName, U.lastName, U.email, U.mobileNumber, U.mobileCarrier, U.userLevel, U.status
                    FROM tblUserQueue AS UQ JOIN tblUser AS U ON U.userID = UQ.userID WHERE UQ.queueID = @queueID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
