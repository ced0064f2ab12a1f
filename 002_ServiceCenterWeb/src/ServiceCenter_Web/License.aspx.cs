/*
 * Manages stored license keys: it lists them in a paged grid, adds a typed key, deletes a key,
 * starts an evaluation and restarts the application. Page_Load takes the database connector from
 * the session and binds the grid through LoadLicenses. Each bound row is then validated in
 * lstKeys_RowDataBound, which fills in the type, name, expiry and count columns. That handler also
 * adds Core/Site totals to licenseCount and saves expired Core/Site keys in ViewState["evalKeys"].
 * cmdSubmit_Click saves a new key only if it is valid and not already stored, then deletes the
 * saved evaluation keys and sets Application["hasLicense"], the flag Global's Session_Start
 * consults.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;

using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ServiceCenter_Web
{
    public partial class License : PageBase
    {
        /// <summary>
        /// Running total of seats from valid Core or Site keys, added to row by row during one grid
        /// bind.
        /// </summary>
        private int licenseCount = 0;
        /// <summary>
        /// Set by LoadLicenses when the query string has action=expired; it picks the expired view.
        /// </summary>
        private bool isExpired = false;

        ////////////
        //Events
        ////////////
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {

                // Set on every load, including postbacks, because the grid, delete and load
                // helpers connect through it and postback handlers run after Page_Load.
                dbConnector = (DBConnector)Session["dbConnector"];
                if (!IsPostBack)
                {
                  LoadLicenses(0);
                  SetAjaxFocus(txtLicense);

                  
                  appCode.FSBranding fs = new ServiceCenter_Web.appCode.FSBranding();
                  ResellerModel reseller = fs.GetResellerModel();
                  // Runs after LoadLicenses, so with a reseller model the trial button stays
                  // hidden even when no keys exist.
                  if (reseller != null)
                    cmdTrial.Visible = false;

                  ViewState["reseller"] = reseller;

                }

            }
            catch (Exception ex)
            {
              ThrowException(ex);
            }

        }

        protected void lstKeys_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {

              LoadLicenses(e.NewPageIndex);

            }
            catch (Exception ex)
            {
              ThrowException(ex);
            }

        }

        protected void lstKeys_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {

              // Paging is handled by lstKeys_PageIndexChanging. For other commands the argument is
              // the row index within the current page, which indexes DataKeys to get the serial
              // number.
              if (!e.CommandName.Equals("Page"))
              {
                int rowIndex = Convert.ToInt32(e.CommandArgument);
                string serialNumber = lstLicenses.DataKeys[rowIndex].Value.ToString();

                switch (e.CommandName)
                {

                  case "cmdDeleteLicense":
                    DeleteLicense(serialNumber, false);
                    break;

                }

              }

            }
            catch (Exception ex)
            {
              ThrowException(ex);
            }
          
        }

        protected void lstKeys_RowDataBound(object sender, GridViewRowEventArgs e)
        {
          try
          {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
              ArrayList evalKeys = new ArrayList();


              string serial = GetGridDataValue(e, "serialNumber").ToString();
              RSystemData rs = new RSystemData();
              rs.PrimaryConnect = dbConnector.GetConnectionString();
              int qualified = 0;
              int total = 0;
              bool isExpired = false;
              SysFeatureDS featureRow;
              DateTime expires = new DateTime(1900, 1, 1);
              // Each row is validated again on every bind, so the columns show the key's current
              // state rather than stored text.
              bool isValid = rs.ValidateLicense(serial, Common.url, Common.key1, Common.key2, Common.key3, out qualified, out isExpired, out total, out featureRow, out expires);
              //Evaluate the result.
              string licenseType = "License";
              string licenseTypeName = "";
              if (isValid)
              {

                // A Core or Site key adds its total to licenseCount.
                if (featureRow.Core || featureRow.Site)
                {
                  licenseCount += total;
                }

                //select license type name
                if (featureRow.Core)
                  licenseTypeName = "Core";

                if (featureRow.Site)
                  licenseTypeName = "Site";

                if (featureRow.Kiosk)
                  licenseTypeName = "Customer Kiosk";


                if (featureRow.LcResv)
                  licenseTypeName = "LC Reservation";
                if (featureRow.LcWeb)
                  licenseTypeName = "Report Writer";
                if (featureRow.QMonitor)
                  licenseTypeName = "QMonitor";
                if (featureRow.ServiceCenterWeb)
                  licenseTypeName = "ServiceCenter Web";

                if (featureRow.Enterprise)
                  licenseTypeName = "Enterprise";

                // Subscription changes the type column, not the name.
                if (featureRow.Subscription)
                  licenseType = "Subscription";

                if (featureRow.VisitorKiosk)
                {
                  licenseTypeName = "Visitor Kiosk";
                }

                // An expired Core or Site key is shown as Evaluation and saved so a real key can
                // replace it.
                if (isExpired && (featureRow.Core || featureRow.Site) )
                {
                    licenseType = "Evaluation";
                    evalKeys.Add(GetGridDataValue(e, "serialNumber").ToString());
                    
                  
                }

                if (isExpired || featureRow.Subscription)
                {
                    // Only expiring or subscription keys show a date. A date after today shows
                    // plainly; today or earlier shows as Expired on that date, in red.
                    if (expires > DateTime.Now.Date)
                    {
                        e.Row.Cells[3].Text = expires.ToShortDateString();
                    }
                    else
                    {
                        //set text to show expiration, in red.
                        e.Row.Cells[3].Text = string.Format("Expired on {0}", expires.ToShortDateString());
                        e.Row.Cells[3].ForeColor = System.Drawing.Color.Red;
                    }
                }
                else
                  e.Row.Cells[3].Text = "Never";
              }
              else
              {
                licenseType = "Invalid";

              }
              e.Row.Cells[0].Text = licenseTypeName;
              e.Row.Cells[1].Text = licenseType;
              
              // Enterprise keys show -- instead of a seat count.
              e.Row.Cells[4].Text = (featureRow.Enterprise) ? "--" : total.ToString() ;
              ((LinkButton)e.Row.Cells[5].Controls[0]).Attributes.Add("onclick", "return confirm('Are you sure you want to delete this license?');");
              // Saved for cmdSubmit_Click, which deletes the keys in this list after a valid key
              // is added.
              ViewState["evalKeys"] = evalKeys;


            }


          }
          catch (Exception ex)
          {
            // Rethrows with the class and method names prefixed to the message.
            throw new Exception(string.Format("{0}.{1}: {2}",
                          MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
          }

        }

        protected void cmdSubmit_Click(object sender, EventArgs e)
        {
            try
            {
              log.Debug("Validating license in License.aspx");
              //Validate the license through the API.
              RSystemData rs = new RSystemData();
              DBConnector dbConnector = (DBConnector)Session["dbConnector"];
              rs.PrimaryConnect = dbConnector.GetConnectionString();
              //Check if license already exists.  If so, do not need to validate again.
              DataView dv = rs.GetKeys().DefaultView;
              bool found = false;
              foreach (DataRowView row in dv)
              {
                if (row["serialNumber"].ToString().Equals(txtLicense.Text.Trim()))
                {
                  found = true;
                }
              }

              if ( !found )
              { 
                bool hasLicense = false;
                //If key is new, go ahead and validate and add it.
                int qualified = 0;
                bool isExpired = false;
                int total = 0;
                SysFeatureDS featureRow;
                bool isValid = rs.ValidateLicense(txtLicense.Text.Trim(), "", Common.key1, Common.key2, Common.key3, out qualified, out isExpired, out total, out featureRow);
                //Evaluate the result.

                if (isValid)
                {

                    //Core, Enterprise, Subscription or evaluation licenses are accepted here.
                    //A license is either a core: bool
                    //                    a subscription: bool  (has subscription property)
                    //                    a premise-based core or subscription : enterprise bool
                    if ( !(featureRow.Core || featureRow.Enterprise || featureRow.Subscription || isExpired))
                    {
                      msg.Text = "Invalid.  Please enter a LobbyCentral Core License ending with G0 or G1.";
                      hasLicense = false;
                    }
                    else
                    {

                      hasLicense = true;
                      rs.WriteKey(txtLicense.Text.Trim(), "", GetLocalDateTime());
                      bool hasSubscriptionLicense;
                      ArrayList serialNumbers;
                      // Run again after the write. Its outputs are not used here.
                      SystemInit.CheckForLicense(out hasSubscriptionLicense, out serialNumbers);

                      ArrayList evalKeys = ViewState["evalKeys"] as ArrayList;
                      if ( evalKeys != null)
                      {


                        foreach (string key in evalKeys)
                        {
                          // hidealert is true, so no dialog appears and the grid is not reloaded
                          // for each removed evaluation key.
                          DeleteLicense(key, true);
                        }
                      }
                    }
                }
                else
                {
                  msg.Text = "Invalid.  Please check the license that was entered and try again.";

                }

                if (hasLicense)
                {
                  // Set in application state, so later sessions that skip the license check use
                  // this flag.
                  Application["hasLicense"] = true; ;
                  Response.Redirect("~/Default.aspx", false);
                }
              }
              else
              {
                msg.Text = "This license already exists";
              }


            }
            catch (Exception ex)
            {
              ThrowException(ex);
            }
        }

        /// <summary>
        /// If startup has not succeeded yet, it retries the application and premise database
        /// initialization. Otherwise it ends the session so the next request starts a new one and
        /// Session_Start runs its checks again.
        /// </summary>
        protected void restart_Click(object sender, EventArgs e)
        {
            bool appInit = false;
            if (Application["initialized"] != null)
            {
                appInit = Convert.ToBoolean(Application["initialized"]);
            }
            if (!appInit)
            {
                string msg = "";
                bool ok = SystemInit.InitApplication();
                bool dbOK = SystemInit.InitPremiseDatabase(out msg);

                if (ok && dbOK)
                {
                    Application["initialized"] = true;
                    // Both steps must succeed before the initialized flag is set; a failure in
                    // either goes to NotReady.aspx.
                    Response.Redirect("~", false);
                }
                else
                {
                    Response.Redirect("~/NotReady.aspx", false);
                }

            }
            else
            {
                Session.Abandon();
                Response.Redirect("~", true);
            }
        }


        ///////////////
        // Subroutines
        //////////////
        private void DeleteLicense(string serialNumber, bool hidealert)
        {
            try
            {
                RSystemData rs = new RSystemData();
                rs.PrimaryConnect = dbConnector.GetConnectionString();
                if (rs.DeleteKey(serialNumber))
                {
                  if (!hidealert)
                  {
                    ShowDialogBox("Delete License", "License has been deleted.");
                    LoadLicenses(lstLicenses.PageIndex);
                  }
                }
                else
                {
                    ShowDialogBox("Failed", "License could not be deleted.");

                }
            }
            catch (Exception ex)
            {
              throw new Exception(string.Format("{0}.{1}: {2}",
                              MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }

        }

        /// <summary>
        /// Binds every stored key to the grid at the given page, then picks which panels show. The
        /// expired panel shows when action=expired. Otherwise the list shows when keys exist, and
        /// the welcome panel with the trial button shows when none do.
        /// </summary>
        private void LoadLicenses(int pageIndex)
        {
            try
            {
                isExpired = GetQueryStringValue("action").Equals("expired");
                RSystemData rs = new RSystemData();
                rs.PrimaryConnect = dbConnector.GetConnectionString();
                DataTable dt =  rs.GetKeys();
                lstLicenses.DataSource = dt;
                lstLicenses.PageIndex = pageIndex;
                lstLicenses.DataBind();

                title.Text = "License Manager";
                mainView.Visible = true;
                expired.Visible = false;
                noLicenses.Visible = false;
                LicenseList.Visible = true;

                if (isExpired)
                {
                    mainView.Visible = false;
                    expired.Visible = true;
                    cmdTrial.Visible = false;
                    

                }
                else
                {


                    mainView.Visible = true;
                    expired.Visible = false;
                    // An empty table replaces the list with the welcome view and hides restart,
                    // since there is no license to restart with.
                    if (dt.Rows.Count > 0)
                    {
                        cmdTrial.Visible = false;
                        restart.Visible = true;

                    }
                    else
                    {
                        cmdTrial.Visible = true;
                        restart.Visible = false;
                        mainView.Visible = false;
                        noLicenses.Visible = true;
                        LicenseList.Visible = false;
                        title.Text = "Welcome to LobbyCentral!";
                    }

                }



            }
            catch (Exception ex)
            {
              throw new Exception(string.Format("{0}.{1}: {2}",
                              MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }

        }

        /// <summary>
        /// Marks the application licensed right after starting the evaluation and goes straight to
        /// login.
        /// </summary>
        protected void cmdTrial_Click(object sender, EventArgs e)
        {
            SystemInit.StartEvaluation();
            Application["hasLicense"] = true;
            Response.Redirect("~/Login.aspx", false);
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Default.aspx", false);
        }

    }
}
