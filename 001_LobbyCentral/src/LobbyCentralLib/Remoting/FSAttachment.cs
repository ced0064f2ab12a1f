/*
 * Reads and deletes the rows of tblAttachment through RBase's query helpers. Each method builds a
 * ParamHash for its query. It turns any failure into a new Exception whose message is the class's
 * full name, the method name and the original message only. Deleting rows does not remove the
 * files that their filename paths point to.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Files attached to requests (tblAttachment; filename is the file's full path).
    /// </summary>
    public partial class FSAttachment : RBase
    {
        public DataView GetAttachmentsForRequest(int requestID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", requestID, DbType.Int32);
                return GetTable(ph, "SELECT attachmentID, requestID, filename FROM tblAttachment WHERE requestID = @requestID ORDER BY attachmentID").DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The attachment, or an empty one (Filename "")
        /// </summary>
        public AttachmentDS GetAttachment(int attachmentID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@attachmentID", attachmentID, DbType.Int32);
                // A missing id gives a null row, which produces an AttachmentDS with Filename ""
                // instead of an exception.
                DataRow row = GetSingleRow(ph, "SELECT filename FROM tblAttachment WHERE attachmentID = @attachmentID");
                AttachmentDS ds = new AttachmentDS();
                ds.Filename = row != null ? GetDataRowForType<string>(row, "filename") : "";
                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public void DeleteAllAttachments(int requestID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", requestID, DbType.Int32);
                // The WHERE clause matches every attachment of the request, so all of its rows go
                // in one statement even though the helper is called DeleteSingleRow.
                DeleteSingleRow(ph, "DELETE FROM tblAttachment WHERE requestID = @requestID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
