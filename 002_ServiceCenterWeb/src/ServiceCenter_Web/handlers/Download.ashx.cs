/*
 * Sends a file as a download attachment, reading the session without locking it. In attachment
 * mode the path comes from the attachment record and the folder prefix is dropped; in filename
 * mode the path is normalized and must sit inside the report files folder. Either way the user
 * must be signed in and the file must exist, otherwise the answer is 404. Any exception is logged
 * and answered with 500.
 */
using GalsaRel.LobbyCentral.AppServer.Remoting;
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;

namespace ServiceCenter_Web.handlers
{
    /// <summary>
    /// Sends a report file of the report manager (~/reports/reportManager/files) to a logged-in user:
    /// ?filename=full path, as the report manager links to it; or a request's attachment: ?attachmentID=id (RequestDetail).
    /// </summary>
    public class Download : IHttpHandler, IReadOnlySessionState
    {
        protected static readonly ILog log = LogManager.GetLogger("PrimaryLog");

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                SessionUser su = (SessionUser)context.Session["sessionUser"];
                // The trailing separator stops a sibling folder such as "files-old" from passing
                // the StartsWith check.
                string filesPath = Path.GetFullPath(context.Server.MapPath("~/reports/reportManager/files")) + Path.DirectorySeparatorChar;
                string filename;
                if (su != null && context.Request.QueryString["attachmentID"] != null)
                {
                    FSAttachment attachment = new FSAttachment();
                    attachment.PrimaryConnect = ((DBConnector)context.Session["dbConnector"]).GetConnectionString();
                    // An empty prefix lets StartsWith pass for any path, so an attachment's file
                    // can live outside the report folder.
                    filesPath = "";
                    // A non-numeric attachmentID throws in Convert.ToInt32 and ends in a 500.
                    filename = attachment.GetAttachment(Convert.ToInt32(context.Request.QueryString["attachmentID"])).Filename;
                }
                else
                {
                    // GetFullPath resolves "..", so a path like files\..\web.config lands outside
                    // the folder and fails the prefix check. A missing parameter gives "", on
                    // which GetFullPath throws, giving a 500.
                    filename = Path.GetFullPath(context.Request.QueryString["filename"] ?? "");
                }

                if (su != null && filename.StartsWith(filesPath) && File.Exists(filename))
                {
                    context.Response.ContentType = "application/octet-stream";
                    // Only the file name is put in the header, never the server folder.
                    context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", Path.GetFileName(filename)));
                    context.Response.TransmitFile(filename);
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Write("File not found");
                }
            }
            catch (Exception ex)
            {
                log.Error(new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
                context.Response.StatusCode = 500;
            }
        }

        public bool IsReusable
        {
            get
            {
                // False, so ASP.NET creates a new handler instance for each request.
                return false;
            }
        }
    }
}
