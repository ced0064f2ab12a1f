/*
 * HTTP handler that returns a named ad image as Base64 text. It reads the adname query value,
 * fetches the bytes through FSQMonitorDSAd, and answers 200 with the text, or 404 when no image
 * comes back.
 */
using System;
using System.Web;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using log4net;

namespace QMonitor_Cloud
{
	public class DSAdLoader : IHttpHandler
	{        
		public void ProcessRequest(HttpContext context)
		{
			try
			{
				string adName = context.Request.QueryString["adname"];
			    // Without adname, nothing is written and the response keeps its default status.
			    if (!string.IsNullOrEmpty(adName))
			    {
					FSQMonitorDSAd ds = new FSQMonitorDSAd();
				    byte[] img = ds.DownloadAdImage(adName);
				    if (img != null)
				    {
					    string base64 = Convert.ToBase64String(img);
					    context.Response.ContentType = "text/plain";
     				    context.Response.StatusCode = 200;                
					    context.Response.Write(base64);
				    }
				    else
				    {
					    context.Response.StatusCode = 404;
				    }
			    }
			}
			catch (Exception exc) 
			{
                // Errors are logged to the Primary logger and not rethrown, so the client gets
                // whatever had already been written.
                log.Error(new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, exc.Message, exc.StackTrace)));
            }
        }

		public bool IsReusable
		{
			get
			{
				return false;
			}
		}

		private log4net.ILog log = log4net.LogManager.GetLogger("Primary");
	}
}
