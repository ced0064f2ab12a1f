/*
 * Runs the application's startup, per-request, error and session-start events, and gates each new
 * session on startup having succeeded, on a usable database, on a license and on the database
 * version. Startup stores its result in Application["initialized"], and Session_Start reads it
 * before doing anything else. Session_Start then branches on whether FSBranding returns a reseller
 * model. With no model it initializes the premise database and checks the license, caching the
 * result in Application["hasLicense"]. With a model it picks the customer instance from the
 * request host and redirects according to the license status.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using log4net;
using System.Configuration;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
  public class Global : System.Web.HttpApplication
  {

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger("PrimaryLog");

    protected void Application_Start(object sender, EventArgs e)
    {
      try
      {
        // The boolean result is what Session_Start later reads; if this call throws, the key is
        // never set and Session_Start treats the application as not initialized.
        Application["initialized"] = SystemInit.InitApplication();
        FM.WebSync.Server.WebSyncServer.DisableSecurityExtension = true;

      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
      {
        log.ErrorFormat("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
        Response.Write("A system error has occured - contact LobbyCentral support.");
      }
    }

    /// <summary>
    /// Logs the last server error, with the request URL when a context exists, and sends the
    /// browser to the failure page.
    /// </summary>
    protected void Application_Error(Object sender, EventArgs e)
    {
      // Fires when an error occurs 

      try
      {
        Exception ex = Server.GetLastError();
        // There is no exception to report, so no redirect is made.
        if (ex == null)
        {
          return;
        }
        HttpContext c = HttpContext.Current;
        if (c != null)
        {
          if (c.Session != null)
          {
            log.Error(string.Format("Page:  {0}", c.Request.Url.ToString()), ex);
          }
          else
          {
            log.Error(string.Format("Page:  {0}", c.Request.Url.ToString()), ex);
          }

        }
        else
        {
          log.Error(ex);
        }

        // Passing true ends the response at once, so nothing after this runs for the failed
        // request.
        Response.Redirect("~/SystemFailure.aspx", true);
      }
      catch (Exception ex2)
      {
        log.Error(ex2);
        Response.Redirect("~/SystemFailure.aspx", true);
      }

       

    }

    /// <summary>
    /// When the useSSL setting is true, plain-HTTP requests are redirected to the HTTPS form of the
    /// same host and raw URL.
    /// </summary>
    protected void Application_BeginRequest(Object sender, EventArgs e)
    {

      // Fires at the beginning of each request

      try
      {
        //redirect to secure version

        if (Convert.ToBoolean(ConfigurationManager.AppSettings["useSSL"]))
        {         
          // Local requests stay on HTTP, so the site can still be reached on the server itself
          // without a certificate.
          if (HttpContext.Current.Request.IsSecureConnection.Equals(false) && HttpContext.Current.Request.IsLocal.Equals(false))
          {
            Response.Redirect("https://" + Request.ServerVariables["HTTP_HOST"] + HttpContext.Current.Request.RawUrl);
          }
        }
      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
      {
        log.ErrorFormat("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
      }

    }


    /// <summary>
    /// The ThreadAbortException catch at the end lets Response.Redirect(..., true) and Response.End
    /// stop the request without it being logged as an error.
    /// </summary>
    protected void Session_Start(Object sender, EventArgs e)
    {
      try
      {

      
        // Fires when the session is started

        bool appInit = false;
        bool dbOK = false;
        string msg = "";      //if not ok status, msg contains reason
        // A missing key counts as not initialized, the same as false.
        if (Application["initialized"] != null)
        {
          appInit = Convert.ToBoolean(Application["initialized"]);
        }
        if (!appInit)
        {
          // Passing false does not end the response, but the rest of the method sits in the else
          // branch and is skipped.
          Response.Redirect("~/NotReady.aspx?msg=appNotInit", false);
          //REDIRECT TO NOT-READY PAGE.  Page should auto-reload 
          //and check for app ready.  Once ready, redirect to actual 
          //URL.  That should trigger the intialization.
        }
        else
        {

          ////////
          //create fs branding object
          ////////          
          appCode.FSBranding fs = new ServiceCenter_Web.appCode.FSBranding();

          ResellerModel reseller = fs.GetResellerModel();
          // The model is stored even when it is null.
          Session["reseller"] = reseller;
          if (reseller == null)
          {
            //No reseller database exists.  Must be premise or startup situation
            dbOK = SystemInit.InitPremiseDatabase(out msg);
            if (dbOK)
            {
              //dbOK at this point means DB connection is functional.
              bool hasLicense = false;
              try
              {
                ArrayList serialNumbers;
                //subscription and trial licenses are checked again on every new session
                bool mustCheckLicense = false;
                // The check is skipped only when the cached flag is true and the cached key is
                // neither a subscription nor a trial. Otherwise it runs again on each new session.
                if (Application["hasLicense"] == null || !Convert.ToBoolean(Application["hasLicense"]))
                {
                  mustCheckLicense = true;
                }
                else
                {
                  LicenseKey licenseKey = (LicenseKey)Application["key"];
                  if (licenseKey.IsSubscription || licenseKey.IsTrial)
                  {
                    mustCheckLicense = true;
                  }
                }

                if (mustCheckLicense)
                {
                  log.Debug("Checking for system license...");
                  bool licenseExists = SystemInit.CheckForLicense(out hasLicense, out serialNumbers);
                  log.DebugFormat("Check process returned hasLicense={1} isInvalid= {0}", hasLicense, licenseExists);
                  // The redirect does not end the response, so the flag below is still written.
                  if (!licenseExists && !hasLicense)
                  {
                    log.Debug("Valid license was not found, redirecting to License page");
                    Response.Redirect("~/License.aspx", false);
                  }

                  Application["hasLicense"] = licenseExists;
                }
              }
              catch (Exception ex)
              {
                log.Error(ex);
                Response.Write("<h2>Application Initialization Failure</h2>");
                Response.Write("<p>Reason:</p>");

                Response.Write(string.Format("<code>{0}</code>", ex.Message));
                Response.Write("<p>Contact support for assistance</p>");
                // Response.End raises ThreadAbortException, which the outer catch swallows, so the
                // error page is the whole response.
                Response.End();


              }
            }
            else
            {
              Session["initFailure"] = msg;
              // The failure reason travels to NotReady.aspx through the session, and the query
              // string carries only the kind of failure.
              Response.Redirect("~/NotReady.aspx?msg=initFailure", true);
            }

          }
          else
          {
            //Situation where customer URL will connect to correct customer database
            //Strip the first piece of the host name - that is the key
            string cc = "";           
            string host = HttpContext.Current.Request.Url.Host;
            string[] ss = host.Split('.');
            // The first label of the host is the customer code. For example, site1.example.com
            // gives site1. A host with no dot is used whole.
            cc = ss[0];
      
            InstanceModel instance = null;
            dbOK = appCode.FSBranding.InitiateCustomer(reseller, cc, out msg, out instance);
            if (dbOK)
            {
              Session["instance"] = instance;
              DateTime licenseExpires = DateTime.MinValue;
              int nQualified = 0;
              SysFeatureDS sysFeature = new SysFeatureDS();
              Utils.RedQueen.LicenseStatus licStatus = appCode.FSBranding.HasActiveLicense(reseller.PrivateKey, instance.License, out licenseExpires, out nQualified, out sysFeature);
              bool businessLicense;
              // Only a Core status grants the license. Expired, duplicate and every other status
              // redirect to Default.aspx with a reason in the query string.
              switch (licStatus)
              {
                case Utils.RedQueen.LicenseStatus.Core:
                  businessLicense = true;
                  break;

                case Utils.RedQueen.LicenseStatus.trialErrorExpired:
                  businessLicense = false;
                  Response.Redirect("~/Default.aspx?reason=expired", false);
                  break;

                case Utils.RedQueen.LicenseStatus.CheckDuplicateLicense:
                  businessLicense = false;
                  Response.Redirect("~/Default.aspx?reason=duplicate", false);
                  break;

                default:
                  businessLicense = false;
                  Response.Redirect("~/Default.aspx?reason=invalid", false);
                  break;
              }
              Session["hasLicense"] = businessLicense;
              if (businessLicense)
                Response.Redirect("~/Login.aspx", false);

            }
            else
            {
              Response.Redirect("~/Default.aspx", false);
            }

          }

        
          /////////////
          //check for correct database version
          /////////////

          if (dbOK)
          {
            // Runs whenever dbOK is true, even if a non-ending redirect was issued above. The
            // versions must match as exact strings, and a mismatch writes the message and ends the
            // response.
            string currentDB_Version = SystemInit.GetDBVersion();
            string requiredDB_Version = Common.GetConfigValue(Common.ConfigFileType.Application, "compatibleDB");
            if (!currentDB_Version.Equals(requiredDB_Version))
            {
              Response.Write("Required database version not found: " + requiredDB_Version + ".  Please verify that the application server has been updated. Version found:  " + currentDB_Version);
              Response.End();
            }
          }


        }



      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
      {
        log.Error( string.Format("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
      }



    }


  }
}
