/*
 * Loads, searches, writes and deletes the flagged-individual rows of tblRestrictedAccess with the
 * SQL helpers inherited from RBase. Every read goes through ToRecord, so string fields come back
 * as empty strings rather than null, and writes also turn null strings into empty ones.
 * WriteRestrictedAccess picks insert or update from the record's UID. SearchForName filters a list
 * the caller has already loaded instead of querying again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Restricted-access (flagged) individuals (tblRestrictedAccess).
    /// </summary>
    public partial class FSRestrictedAccess : RBase
    {
        /// <summary>
        /// Maps one row to a record. A NULL uid column gives 0 and a NULL text column gives an
        /// empty string, so callers can compare names without null checks.
        /// </summary>
        static RestrictedAccessDS ToRecord(DataRow row)
        {
            RestrictedAccessDS rec = new RestrictedAccessDS();
            rec.UID = GetDataRowForType<int>(row, "uid");
            rec.FirstName = GetDataRowForType<string>(row, "firstName") ?? "";
            rec.LastName = GetDataRowForType<string>(row, "lastName") ?? "";
            rec.Instructions = GetDataRowForType<string>(row, "instructions") ?? "";
            rec.Comments = GetDataRowForType<string>(row, "comments") ?? "";
            rec.ImageFilename = GetDataRowForType<string>(row, "imageFilename") ?? "";
            return rec;
        }

        public List<RestrictedAccessDS> GetRestrictedList()
        {
            try
            {
                // Each row is mapped with ToRecord, and the list keeps the SQL order: last name
                // first, then first name within the same last name.
                return GetTable(new ParamHash(), "SELECT * FROM tblRestrictedAccess ORDER BY lastName, firstName").Rows.Cast<DataRow>().Select(ToRecord).ToList();
            }
            catch (Exception e)
            {
                // Wraps any failure in a new exception whose message is the class's full name, the
                // method name and the original message, such as
                // "GalsaRel.LobbyCentral.AppServer.Remoting.FSRestrictedAccess.GetRestrictedList:
                // ...". The other try blocks of these classes follow the same pattern.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A restricted individual, or null when there is none.
        /// </summary>
        public RestrictedAccessDS GetRestrictedIndividual(int uid)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@uid", uid, DbType.Int32);
                // GetSingleRow gives the first row or null, so a uid with no row returns null
                // rather than an empty record.
                DataRow row = GetSingleRow(p, "SELECT * FROM tblRestrictedAccess WHERE uid = @uid");
                return row == null ? null : ToRecord(row);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The records of the list with that first and last name (case ignored).
        /// </summary>
        public List<RestrictedAccessDS> SearchForName(string firstName, string lastName, List<RestrictedAccessDS> list)
        {
            // A null list gives an empty result instead of an exception.
            if (list == null)
            {
                return new List<RestrictedAccessDS>();
            }
            // Matches whole names only, with no trimming. Records built by ToRecord hold empty
            // strings, so a null name argument matches none of them.
            return list.Where(o => string.Equals(o.FirstName, firstName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(o.LastName, lastName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Inserts (UID 0) or updates the record; returns its UID
        /// </summary>
        public int WriteRestrictedAccess(RestrictedAccessDS record)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@uid", record.UID, DbType.Int32);
                ph.Add("@firstName", record.FirstName ?? "", DbType.String);
                ph.Add("@lastName", record.LastName ?? "", DbType.String);
                ph.Add("@instructions", record.Instructions ?? "", DbType.String);
                ph.Add("@comments", record.Comments ?? "", DbType.String);
                ph.Add("@imageFilename", record.ImageFilename ?? "", DbType.String);
                // UID 0 means a new row. The insert leaves uid to the database, and the id that
                // WriteSingleRow returns is stored back into the caller's record.
                if (record.UID == 0)
                {
                    record.UID = WriteSingleRow(ph, INSERT_RESTRICTED_ACCESS);
                }
                else
                {
                    // An update returns the UID it was given, even when no row has that uid.
                    WriteSingleRow(ph, UPDATE_RESTRICTED_ACCESS);
                }
                return record.UID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public bool DeleteRestrictedAccessRecord(int uid)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@uid", uid, DbType.Int32);
                // False when no row had that uid.
                return DeleteSingleRow(ph, "DELETE FROM tblRestrictedAccess WHERE uid = @uid") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Lists no uid column, so the database assigns the id that WriteSingleRow hands back.
        /// </summary>
        private static readonly string INSERT_RESTRICTED_ACCESS = "INSERT INTO tblRestrictedAccess (firstName, lastName, instructions, comments, imageFilename) VALUES (@firstName, @lastName, @instructions, @comments, @imageFilename)";
        private static readonly string UPDATE_RESTRICTED_ACCESS = "UPDATE tblRestrictedAccess SET firstName = @firstName, lastName = @lastName, instructions = @instructions, comments = @comments, imageFilename = @imageFilename WHERE uid = @uid";
    }
}
