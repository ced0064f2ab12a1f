using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Restricted-access individuals (tblRestrictedAccess): writing and deleting records.
    /// </summary>
    public partial class FSRestrictedAccess : RBase
    {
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
                if (record.UID == 0)
                {
                    record.UID = WriteSingleRow(ph, INSERT_RESTRICTED_ACCESS);
                }
                else
                {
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
                return DeleteSingleRow(ph, "DELETE FROM tblRestrictedAccess WHERE uid = @uid") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        private static readonly string INSERT_RESTRICTED_ACCESS = "INSERT INTO tblRestrictedAccess (firstName, lastName, instructions, comments, imageFilename) VALUES (@firstName, @lastName, @instructions, @comments, @imageFilename)";
        private static readonly string UPDATE_RESTRICTED_ACCESS = "UPDATE tblRestrictedAccess SET firstName = @firstName, lastName = @lastName, instructions = @instructions, comments = @comments, imageFilename = @imageFilename WHERE uid = @uid";
    }
}
