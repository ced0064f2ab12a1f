/*
 * Reads and writes services in tblService and their links to queues in tblQueueService. It returns
 * DataTables for lists and a ServiceDS for one service. The notes column holds a NoteJSON that
 * WriteService serializes. GetService keeps only that JSON's Notes text, so the two methods must
 * agree on the NoteJSON shape. The list queries switch their filters on and off through SQL
 * parameters (@all, @includeInactive, queueID -1) instead of building different statements. Each
 * method rethrows a failure as a new Exception prefixed with the type and method name.
 */
using System;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Services (tblService) and the queues offering them (tblQueueService).
    /// </summary>
    public partial class RService : RBase
    {
        /// <summary>
        /// The services of a queue (queueID -1 = every service) with the given status (GeneralStatusType.All = any).
        /// </summary>
        public DataTable GetServicesByQueue(int queueID, GeneralStatusType status)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                p.Add("@status", (int)status, DbType.Int32);
                // @all is true only for GeneralStatusType.All, which turns the status test off.
                // Otherwise S.status must equal the enum's int value.
                p.Add("@all", status == GeneralStatusType.All, DbType.Boolean);
                // With queueID -1, the LEFT JOIN keeps services that belong to no queue, and
                // DISTINCT folds a service linked to several queues into one row. With a real
                // queueID, rows whose QS.queueID is NULL fail the equality, so only that queue's
                // services remain.
                return GetTable(p, @"SELECT DISTINCT S.serviceID, S.serviceName, S.status
                    FROM tblService AS S
                    LEFT JOIN tblQueueService AS QS ON QS.serviceID = S.serviceID
                    WHERE (@queueID = -1 OR QS.queueID = @queueID) AND (@all OR S.status = @status)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        // The notes column holds the NoteJSON of the service: its notes, kiosk description and whether that description
        // is the default.

        /// <summary>
        /// Every service with its category's name (itemName, "" when uncategorized).
        /// </summary>
        public DataTable GetServices()
        {
            try
            {
                ParamHash p = new ParamHash();
                // The join also matches lutTableID, so a lutID that belongs to another lookup
                // table is not taken as a category.
                p.Add("@categoryTable", (int)LookupTableType.ServiceCategory, DbType.Int32);
                // IFNULL turns a missing category into '', so uncategorized services sort ahead of
                // every named category, and then by serviceName.
                return GetTable(p, @"SELECT S.*, IFNULL(C.itemName, '') AS itemName FROM tblService AS S
                    LEFT JOIN tblLUT AS C ON C.lutID = S.categoryID AND C.lutTableID = @categoryTable
                    ORDER BY itemName, S.serviceName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The services offered by the queues of a location, one row per queue (serviceID, serviceName, status, queueID, queueName);
        /// inactive services only when includeInactive.
        /// </summary>
        public DataTable GetServicesByLocation(int locationID, bool includeInactive)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                // When includeInactive is false, only status 1 passes the filter in the query
                // below.
                p.Add("@includeInactive", includeInactive, DbType.Boolean);
                // The inner joins drop services linked to no queue at the location. A service
                // linked to two queues there comes back twice, once per queue, sorted by service
                // name and then queue name.
                return GetTable(p, @"SELECT S.serviceID, S.serviceName, S.status, Q.queueID, Q.queueName
                    FROM tblService AS S
                    JOIN tblQueueService AS QS ON QS.serviceID = S.serviceID
                    JOIN tblQueue AS Q ON Q.queueID = QS.queueID
                    WHERE Q.locationID = @locationID AND (@includeInactive OR S.status = 1)
                    ORDER BY S.serviceName, Q.queueName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A service; ServiceID is 0 when there is none.
        /// </summary>
        public ServiceDS GetService(int serviceID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@serviceID", serviceID, DbType.Int32);
                DataRow row = GetSingleRow(p, "SELECT * FROM tblService WHERE serviceID = @serviceID");
                // A ServiceDS is returned even when no row matches. ServiceName and Notes are ""
                // and every other member keeps its default, which leaves ServiceID at 0.
                ServiceDS ds = new ServiceDS();
                ds.ServiceName = "";
                ds.Notes = "";
                if (row != null)
                {
                    ds.ServiceID = GetDataRowForType<int>(row, "serviceID");
                    ds.ServiceName = GetDataRowForType<string>(row, "serviceName") ?? "";
                    ds.CategoryID = GetDataRowForType<int>(row, "categoryID");
                    ds.Priority = GetDataRowForType<int>(row, "priority");
                    ds.Duration = GetDataRowForType<int>(row, "duration");
                    ds.ColorCode = GetDataRowForType<string>(row, "colorCode") ?? "";
                    // The kiosk description is read from its own column. The copy that
                    // WriteService also packs into the notes JSON is not used here.
                    ds.KioskDescription = GetDataRowForType<string>(row, "kioskDescription") ?? "";
                    ds.ShowInKiosk = GetDataRowForType<bool>(row, "showInKiosk");
                    ds.IsDefaultKioskDesc = GetDataRowForType<bool>(row, "isDefaultKioskDesc");
                    ds.Status = GetDataRowForType<GeneralStatusType>(row, "status");
                    ds.Notes = GetDataRowForType<string>(row, "notes") ?? "";
                    // Plain-text notes are kept as they are. JSON written by WriteService is
                    // reduced to its Notes member, so {"Notes":"Bring
                    // ID","KioskDescription":"...","IsDefaultKioskDesc":false} becomes "Bring ID".
                    if (IsJSON(ds.Notes))
                    {
                        NoteJSON note = new JavaScriptSerializer().Deserialize<NoteJSON>(ds.Notes);
                        ds.Notes = note.Notes ?? "";
                    }
                    string emailList = GetDataRowForType<string>(row, "emailList") ?? "";
                    // Splits on commas or semicolons and drops empty pieces, so "a;;b" gives two
                    // entries. An empty column gives null rather than an empty array.
                    ds.EmailList = emailList.Length > 0 ? emailList.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries) : null;
                }
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Inserts the service (ServiceID 0) or updates it; returns its id.
        /// </summary>
        public int WriteService(ServiceDS service)
        {
            try
            {
                // The notes column receives the notes, the kiosk description and the default flag
                // together as one JSON object, the form GetService's IsJSON branch unpacks.
                NoteJSON note = new NoteJSON();
                note.Notes = service.Notes ?? "";
                note.KioskDescription = service.KioskDescription ?? "";
                note.IsDefaultKioskDesc = service.IsDefaultKioskDesc;

                ParamHash p = new ParamHash();
                p.Add("@serviceID", service.ServiceID, DbType.Int32);
                p.Add("@serviceName", service.ServiceName ?? "", DbType.String);
                p.Add("@categoryID", service.CategoryID, DbType.Int32);
                p.Add("@priority", service.Priority, DbType.Int32);
                p.Add("@duration", service.Duration, DbType.Int32);
                p.Add("@notes", new JavaScriptSerializer().Serialize(note), DbType.String);
                p.Add("@colorCode", service.ColorCode ?? "", DbType.String);
                p.Add("@kioskDescription", service.KioskDescription ?? "", DbType.String);
                p.Add("@showInKiosk", service.ShowInKiosk, DbType.Boolean);
                p.Add("@isDefaultKioskDesc", service.IsDefaultKioskDesc, DbType.Boolean);
                p.Add("@status", (int)service.Status, DbType.Int32);
                // Entries are joined with commas only, whichever separators they were read with,
                // and a null list is stored as "".
                p.Add("@emailList", service.EmailList == null ? "" : string.Join(",", service.EmailList), DbType.String);

                // Any id above 0 is treated as an existing service. If that id has no row, the
                // update changes nothing and no insert follows.
                if (service.ServiceID > 0)
                {
                    DeleteSingleRow(p, @"UPDATE tblService SET serviceName = @serviceName, categoryID = @categoryID, priority = @priority,
                        duration = @duration, notes = @notes, colorCode = @colorCode, kioskDescription = @kioskDescription, showInKiosk = @showInKiosk,
                        isDefaultKioskDesc = @isDefaultKioskDesc, status = @status, emailList = @emailList WHERE serviceID = @serviceID");
                }
                else
                {
                    // The new id from WriteSingleRow is stored back into the caller's ServiceDS as
                    // well as returned.
                    service.ServiceID = WriteSingleRow(p, @"INSERT INTO tblService (serviceName, categoryID, priority, duration, notes, colorCode,
                        kioskDescription, showInKiosk, isDefaultKioskDesc, status, emailList)
                        VALUES (@serviceName, @categoryID, @priority, @duration, @notes, @colorCode,
                        @kioskDescription, @showInKiosk, @isDefaultKioskDesc, @status, @emailList)");
                }
                return service.ServiceID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// True when a request asked for the service.
        /// </summary>
        public bool IsServiceInUse(int serviceID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@serviceID", serviceID, DbType.Int32);
                // EXISTS yields 0 or 1, and Convert.ToInt32 turns that into the bool result.
                object inUse = GetSingleValue(p, "SELECT EXISTS (SELECT 1 FROM tblRequest_Service WHERE serviceID = @serviceID) AS inUse", "inUse");
                return Convert.ToInt32(inUse) != 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Deletes the service and removes it from its queues.
        /// </summary>
        public bool DeleteService(int serviceID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@serviceID", serviceID, DbType.Int32);
                // The queue links are deleted before the service, so no tblQueueService row is
                // left pointing at it. tblRequest_Service rows are not touched; IsServiceInUse is
                // how a caller sees whether any exist.
                DeleteSingleRow(p, "DELETE FROM tblQueueService WHERE serviceID = @serviceID");
                // Returns true only when the service row itself was removed. An unknown id clears
                // any stray queue links and returns false.
                return DeleteSingleRow(p, "DELETE FROM tblService WHERE serviceID = @serviceID") > 0;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
