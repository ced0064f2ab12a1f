/*
 * Serves an image as PNG, scaled down to fit an optional width and height. The bytes come either
 * from the session (the src=session case) or from the file store, and the file store is used only
 * when a user is signed in. Missing or empty data gives 404. The image is decoded with
 * System.Drawing, redrawn at the scaled size, and written out uncached. Any failure, such as bytes
 * that are not an image, is logged and answered with 500.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;

using GalsaRel.LobbyCentral.AppServer.Remoting;

namespace ServiceCenter_Web.handlers
{
    /// <summary>
    /// Shows an image: src=session the uploaded image in Session["imageData"] (destroy=true removes it afterwards),
    /// src=filesystem the file named by filename. width and height, when given, are the largest size shown.
    /// </summary>
    public class ImageRender : IHttpHandler, IRequiresSessionState
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("PrimaryLog");

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                byte[] imageData = null;
                string src = context.Request.QueryString["src"];
                if ("session".Equals(src))
                {
                    imageData = (byte[])context.Session["imageData"];
                    // The session copy is cleared after it has been read, so this request still
                    // shows it but later requests get 404.
                    if ("true".Equals(context.Request.QueryString["destroy"]))
                    {
                        context.Session["imageData"] = null;
                    }
                }
                else if ("filesystem".Equals(src) && context.Session["sessionUser"] != null)
                {
                    FSFileSystemFactory fileFactory = new FSFileSystemFactory();
                    imageData = fileFactory.DownloadFile(context.Request.QueryString["filename"]);
                }

                // Any other src value, a missing src, or a filesystem request with no signed-in
                // user ends here as 404.
                if (imageData == null || imageData.Length == 0)
                {
                    context.Response.StatusCode = 404;
                    return;
                }

                int width, height;
                // TryParse leaves 0 for a missing or invalid value, and 0 means no limit on that
                // side.
                int.TryParse(context.Request.QueryString["width"], out width);
                int.TryParse(context.Request.QueryString["height"], out height);

                using (MemoryStream input = new MemoryStream(imageData))
                using (Image image = Image.FromStream(input))
                {
                    double scale = 1;
                    if (width > 0 && image.Width > width)
                    {
                        // The scale only ever shrinks. For an 800x600 image with width=400 and
                        // height=200, width gives 0.5; the scaled height of 300 is still above
                        // 200, so the scale becomes 200/600 ≈ 0.333, giving 266x200.
                        scale = (double)width / image.Width;
                    }
                    if (height > 0 && image.Height * scale > height)
                    {
                        scale = (double)height / image.Height;
                    }
                    // The output is always PNG, whatever the input format.
                    context.Response.ContentType = "image/png";
                    context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    // Math.Max keeps at least one pixel, so a 1000x2 image limited to width 100
                    // comes out 100x1.
                    using (Bitmap shown = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                    using (MemoryStream output = new MemoryStream())
                    {
                        // GDI+ needs a seekable stream to write PNG, and the response stream is
                        // not one, so the image is saved to memory first.
                        shown.Save(output, ImageFormat.Png);
                        output.WriteTo(context.Response.OutputStream);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                context.Response.StatusCode = 500;
            }
        }

        public bool IsReusable
        {
            get { return false; }
        }
    }
}
