/*
 * Shows the stored license keys in a grid, checks each key as its row is bound and lets an admin
 * add or delete keys from a dialog. LoadLicenses binds the key table, which raises
 * lstKeys_RowDataBound once per row to fill the name, type, expiry and count cells and to keep a
 * list of evaluation serials in ViewState. cmdSubmit_Click validates a new key, writes it, deletes
 * every serial held in that ViewState list, then refreshes Application["hasLicense"] and rebinds.
 * Deleting through the grid also refreshes Application["hasLicense"] and rebinds.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web.admin {
    public class Licenses : PageBase_Admin
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.GridView lstLicenses;
        protected global::System.Web.UI.WebControls.Button cmdCreate;
        protected global::System.Web.UI.UpdatePanel UpdatePanelLicense;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox serialNumber;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.Button cmdSubmit;
        protected global::System.Web.UI.WebControls.LinkButton cmdCancelAdd;

        /// <summary>
        /// Running total of seats from valid Core or Site keys, added to as each grid row is bound;
        /// the local of the same name in lstKeys_RowDataBound is a different variable.
        /// </summary>
        private int licenseCount = 0;

        protected void Page_Load(object sender, EventArgs e) {
            try {
                if (!IsPostBack) {
                    // Reseller sessions are sent to the lobby, and only on the first request, so
                    // this page never binds the grid for them.
                    if (Session["reseller"] != null) {
                        Response.Redirect("~/Lobby.aspx", false);
                    } else {
                        LoadLicenses(0);
                    }
                }
            } catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void cmdCreate_Click(object sender, EventArgs e) {
            ResetForm();
            RunJQueryScript("showLicenseDialog");
        }
        protected void lstKeys_PageIndexChanging(object sender, GridViewPageEventArgs e) {
            LoadLicenses(e.NewPageIndex);
        }

        protected void lstKeys_RowCommand(object sender, GridViewCommandEventArgs e) {
            try {
                // Pager clicks also arrive here, but their CommandArgument is a page number rather
                // than a row index, so they are left to lstKeys_PageIndexChanging.
                if (!e.CommandName.Equals("Page")) {
                    int index = Convert.ToInt32(e.CommandArgument);
					// The grid's data key holds the serial number, which is what DeleteKey needs.
					string serialNumber = lstLicenses.DataKeys[index].Value.ToString();

                    switch (e.CommandName) {
                        case "cmdDeleteLicense":
                            DeleteLicense(serialNumber, false);
                            break;
                    }
                }
            } catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void lstKeys_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // A new list is made for every data row, and the same ViewState slot receives it
                // at the end of the row.
                ArrayList evalKeys = new ArrayList();

                string serialNumber = GetGridDataValue(e, "serialNumber").ToString();
                SysFeatureDS feature;
                bool eval = false;
                int seed = 0;
                int licenseCount = 0;
                DateTime exp = new DateTime(1900, 1, 1);
                RSystemData o = new RSystemData();
                o.PrimaryConnect = dbConnector.GetConnectionString();

                bool valid = o.ValidateLicense(serialNumber, Common.url, Common.key1, Common.key2, Common.key3, out seed, out eval, out licenseCount, out feature, out exp);

                string licenseType = "License";
                string licenseName = "";
                if (valid)
                {
                    // Only Core and Site keys add their seats to the page total.
                    if (feature.Core || feature.Site)
                    {
                        this.licenseCount += licenseCount;
                    }
                                        
                    // Each later match overwrites the name, so the last true flag wins: a key
                    // flagged both Core and Enterprise shows "Enterprise", and Visitor Kiosk
                    // outranks all the others. Subscription changes the type and leaves the name
                    // alone.
                    if (feature.Core) { licenseName = "Core"; }
                    if (feature.Site) { licenseName = "Site"; }
                    if (feature.Kiosk) { licenseName = "Customer Kiosk"; }
                    if (feature.LcResv) { licenseName = "LC Reservation"; }
                    if (feature.LcWeb) { licenseName = "Report Writer"; }
                    if (feature.QMonitor) { licenseName = "QMonitor"; }
                    if (feature.ServiceCenterWeb) { licenseName = "ServiceCenter Web"; }
                    if (feature.Enterprise) { licenseName = "Enterprise"; }
                    if (feature.Subscription) { licenseType = "Subscription"; }
                    if (feature.VisitorKiosk) { licenseName = "Visitor Kiosk"; }


                    // A key is called Evaluation only if it is also Core or Site. Its serial is
                    // queued so that saving a full key can remove it.
                    if (eval && (feature.Core || feature.Site))
                    {
                        licenseType = "Evaluation";
                        evalKeys.Add(GetGridDataValue(e, "serialNumber").ToString());
                    }

                    // set expiration date.
                    if (eval || feature.Subscription)
                    {
						// Only a date strictly after today counts as current, so a key whose
						// expiry is today's date shows "Expired on" in red.
						if (exp > DateTime.Now.Date)
						{
							e.Row.Cells[3].Text = exp.ToShortDateString();
						} else
						{
							e.Row.Cells[3].Text = String.Format("Expired on {0}", exp.ToShortDateString());
							e.Row.Cells[3].ForeColor = Color.Red;
                        }
                    } else
					{
						e.Row.Cells[3].Text = "Never";
					}
                } else
                {
                    licenseType = "Invalid";
                }

                // Grid columns used: 0 name, 1 type, 3 expiry, 4 seat count, 5 delete link; column
                // 2 keeps its bound value.
                e.Row.Cells[0].Text = licenseName;
                e.Row.Cells[1].Text = licenseType;
                // Enterprise keys show "--" instead of a seat count.
                e.Row.Cells[4].Text = (feature.Enterprise == true) ? "--" : licenseCount.ToString();

                // add confirmation javascript
                LinkButton lb = (LinkButton)e.Row.Cells[5].Controls[0];
                // Returning false from confirm stops the postback, so cancelling in the browser
                // never reaches lstKeys_RowCommand.
                lb.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this license?');");

                // cmdSubmit_Click reads this list back after a successful save and deletes each
                // serial in it.
                ViewState["evalKeys"] = evalKeys;
            }

        }

        protected void cmdSubmit_Click(object sender, EventArgs e) {
            try {
                SysFeatureDS feature;
                bool eval = false;
                int seed = 0;
                int licenseCount = 0;

                RSystemData o = new RSystemData();
                o.PrimaryConnect = dbConnector.GetConnectionString();

                // The trimmed text is used for validation, the duplicate check and the write, so
                // stray spaces never form a separate key.
                bool valid = o.ValidateLicense(serialNumber.Text.Trim(), Common.url, Common.key1, Common.key2, Common.key3, out seed, out eval, out licenseCount, out feature);
                if (valid) {
                    DataTable keys = o.GetKeys();
                    DataView keySerch = keys.DefaultView;
                    // Single quotes are doubled because the serial is placed inside a quoted
                    // DataView filter expression; a serial such as ab'c becomes 'ab''c'.
                    keySerch.RowFilter = "serialNumber = '" + serialNumber.Text.Trim().Replace("'", "''") + "'";

                    if (keySerch.Count == 0) {
                        if (o.WriteKey(serialNumber.Text.Trim(), "", GetLocalDateTime())) {
                            ArrayList evalKeys = ViewState["evalKeys"] as ArrayList;

                            if (evalKeys != null) {
                                foreach (string sn in evalKeys) {
                                    // hidealert is true, so each delete runs without its own
                                    // message, license recheck or rebind; those happen once below.
                                    DeleteLicense(sn, true);
                                }
                            }

                            // close dialog box
                            RunJQueryScript("closeLicenseDialog", true);

                            ResetForm();

                            ShowDialogBox("Save License", "License has been saved.");

                            // recheck license
                            bool isEvaluation = false;
                            ArrayList evalKeys2 = null;
                            // The license state is recomputed after the write and the queued
                            // deletes so that Application["hasLicense"] matches the stored keys.
                            bool hasLicense = SystemInit.CheckForLicense(out isEvaluation, out evalKeys2);

                            Application["hasLicense"] = (bool)hasLicense;

                            // Rebinding at the current page reruns lstKeys_RowDataBound, so the
                            // grid shows the new key's name, type and expiry.
                            LoadLicenses(lstLicenses.PageIndex);
                        } else {
                            ShowDialogBox("Failed", "Could not save license.  Please try again.");
                        }
                    } else {
                        ShowDialogBox("License Exists", "The license number you entered is already in the system.  Please try again.");
                    }


                } else {
                    ShowDialogBox("Invalid Key", "The product key entered is invalid.  Please try again.");
                }
            } catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void cmdCancel_Click(object sender, EventArgs e) {
            RunJQueryScript("closeLicenseDialog");
        }

        /// <summary>
        /// Clears the serial box and refreshes only the dialog's update panel, so the dialog opens
        /// empty.
        /// </summary>
        private void ResetForm() {
            serialNumber.Text = "";
            UpdatePanelLicense.Update();
        }

        /// <summary>
        /// With hidealert false, a successful delete shows a message, refreshes
        /// Application["hasLicense"] and rebinds. With true, all three are left to the caller. A
        /// failed delete shows its dialog either way.
        /// </summary>
        private void DeleteLicense(string serialNumber, bool hidealert) {
            try {
                RSystemData o = new RSystemData();
                o.PrimaryConnect = dbConnector.GetConnectionString();

                if (o.DeleteKey(serialNumber)) {
                    if (!hidealert) {
                        ShowDialogBox("Delete License", "License has been deleted.");

                        bool isEvaluation = false;
                        ArrayList evalKeys = null;
						bool hasLicense = SystemInit.CheckForLicense(out isEvaluation, out evalKeys);

						Application["hasLicense"] = (bool)hasLicense;
                        LoadLicenses(lstLicenses.PageIndex);
                    }
                } else {
                    ShowDialogBox("Faile", "License could not be deleted.");
                }
            } catch (Exception ex) {
                // Rethrows with the method name prefixed to the message; the original exception
                // object is not passed on.
                throw new Exception("DeleteLicense:  " + ex.Message);
            }
        }

        /// <summary>
        /// Binding the table raises lstKeys_RowDataBound for every row on the requested page.
        /// </summary>
        private void LoadLicenses(int pageIndex) {
            try
            {
                RSystemData o = new RSystemData();
                o.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable keys = o.GetKeys();
                lstLicenses.DataSource = keys;
                lstLicenses.PageIndex = pageIndex;
                lstLicenses.DataBind();

                bool isEvaluation;
                ArrayList evalKeys;
                // The results of this license check are discarded here.
                SystemInit.CheckForLicense(out isEvaluation, out evalKeys);
            } catch (Exception ex) {
                throw new Exception("LoadLicenses:  " + ex.Message);
            }
        }
    }
}
