/*
 * Receives uploads in two modes chosen by the "type" query value. With type=attachment, files go
 * to disk in a subfolder, named by the "storage" query value, of the configured attachment folder.
 * They arrive either as a raw request body described by Wijmo headers or as posted form files.
 * With no type, the first posted file is read into the session as image bytes, which the kiosk
 * settings page later saves. The response body is one string: "0" by default, the saved file name
 * for attachments, or "1" for a session image.
 */
using System;
using System.Web;
using System.IO;
using System.Drawing.Imaging;
using System.Web.UI;
using System.Web.SessionState;

namespace ServiceCenter_Web.admin.ws
{
    public class FileUploader : IHttpHandler, IRequiresSessionState
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("PrimaryLog");

        /// <summary>
        /// Both paths are made full and given one trailing backslash, so the prefix test stops at
        /// folder boundaries. For example, base C:\a gives root C:\a\, and C:\ab becomes C:\ab\ and
        /// fails, while C:\a\17 passes.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd('\\') + "\\";
            return (Path.GetFullPath(path).TrimEnd('\\') + "\\").StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public void ProcessRequest(HttpContext context)
        {
            // Stays "0" unless a branch below completes; exceptions are logged and the current
            // value is still written.
            var ret = "0";
            try
            { 
                HttpPostedFile file = context.Request.Files.Count > 0 ? context.Request.Files[0] : null;
                // Goes on only with a posted file or a Wijmo raw-upload header; any other request
                // gets "0".
                if (file != null || context.Request.Headers["Wijmo-RequestType"] == "XMLHttpRequest")
                {
                    string fileType = context.Request.QueryString["type"];

                    if (!string.IsNullOrEmpty(fileType))
                    {
                        // A type other than "attachment" does nothing, and the response stays "0".
                        if (fileType.Equals("attachment"))
                        {
                            string storageFolder = Common.GetConfigValue(Common.ConfigFileType.Application, "attachmentStorage");
                            string workOrderId = context.Request.QueryString["storage"];
                            string baseFolder = storageFolder;
                            storageFolder = string.Format("{0}\\{1}", storageFolder, workOrderId);
                            // Rejects a storage value whose full path resolves outside the
                            // configured folder, such as one with ..\ segments.
                            if (!IsUnderFolder(baseFolder, storageFolder))
                            {
                                throw new ArgumentException("storage");
                            }
                            if (!Directory.Exists(storageFolder))
                            {
                                Directory.CreateDirectory(storageFolder);
                            }
                            HttpRequest cf_request = context.Request;
                            string requestType = cf_request.Headers["Wijmo-RequestType"];

                            if (!string.IsNullOrEmpty(requestType) && requestType == "XMLHttpRequest")
                            {
                                // Path.GetFileName keeps only the last segment of the name
                                // supplied in the header, so the file is saved directly in the
                                // storage folder.
                                string filename = Path.GetFileName(cf_request.Headers["Wijmo-FileName"]);
                                string savepath = string.Format("{0}\\{1}", storageFolder, filename);
                                if (File.Exists(savepath))
                                {
                                    File.Delete(savepath);
                                }
                                // In this mode the whole request body is the file content, and a
                                // file with the same name is replaced.
                                using (FileStream fileStream = new FileStream(savepath, FileMode.Create))
                                {
                                    Stream data = context.Request.InputStream;
                                    byte[] buffer = new byte[(int)data.Length];
                                    data.Read(buffer, 0, (int)data.Length);
                                    fileStream.Write(buffer, 0, buffer.Length);
                                    fileStream.Close();
                                }
                                ret = filename;
                            }
                            else
                            {
                                HttpFileCollection fileCollection = context.Request.Files;
                                string filename = "";
                                if (fileCollection != null && fileCollection.Count > 0)
                                {
                                    for (int i = 0; i < fileCollection.Count; i++)
                                    {
                                        filename = Path.GetFileName(fileCollection[i].FileName);
                                        var slashLocation = filename.LastIndexOf("\\");
                                        if (slashLocation > -1) {
                                            filename = filename.Substring(slashLocation);
                                        }
                                        string savepath = string.Format("{0}\\{1}", storageFolder, filename);
                                        if (File.Exists(savepath))
                                        {
                                            File.Delete(savepath);
                                        }
                                        fileCollection[i].SaveAs(savepath);
                                    }
                                }
                                // Holds the last saved file name, or an empty string when the
                                // collection held no files.
                                ret = filename;
                            }
                        }
                    }
                    else
                    {
                        if (file != null)
                        {
                            // Image bytes are kept only when the session holds a "sessionUser";
                            // otherwise the response stays "0".
                            SessionUser user = (SessionUser)context.Session["sessionUser"];
                            if (user != null)
                            {
                                string fileName = Path.GetFileName(file.FileName);
                                Byte[] fileData = new Byte[file.ContentLength];
                                file.InputStream.Read(fileData, 0, file.ContentLength);
                                // VisitorKioskSettings reads this session key when saving the
                                // wallpaper; the file name is stored alongside it.
                                context.Session["imageData"] = fileData;
                                context.Session["filename"] = fileName;
                                ret = "1";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            context.Response.Write(ret);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
