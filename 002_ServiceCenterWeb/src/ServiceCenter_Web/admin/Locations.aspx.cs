/*
 * Lists locations with an active or inactive filter, edits them in a dialog and keeps the number
 * of active locations within a limit taken from the license keys. On the first request
 * ValidateLicenseLimit totals the seat limit or finds an Enterprise key and stores both in
 * ViewState, and Page_Load copies them back into fields on every request so the handlers can use
 * them. LoadLocations binds the grid and saves the active count in ViewState, then compares that
 * count with the limit to set the create button and the availability label.
 * ViewState["locationDS"] holds the location being edited; when it is null, cmdSubmit_Click
 * creates a new location instead.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Collections.ObjectModel;

namespace ServiceCenter_Web.admin
{
    public class Locations : PageBase_Admin
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList lstStatus;
        protected global::System.Web.UI.WebControls.GridView lstLocations;
        protected global::System.Web.UI.WebControls.Label lblLocationCount;
        protected global::System.Web.UI.WebControls.Button cmdCreate;

        protected global::System.Web.UI.UpdatePanel UpdatePanelLocation;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox locationName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.DropDownList waitTime;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.DropDownList offset;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.DropDownList status;
        protected global::System.Web.UI.WebControls.Button cmdSubmit;
        protected global::System.Web.UI.WebControls.LinkButton cmdCancelLink;

        /// <summary>
        /// Number of active locations the licenses allow; it has no effect when hasEnterprise is
        /// true.
        /// </summary>
        private int licenseLimit = 0;
        private bool hasEnterprise = false;

        protected void Page_Load(object sender, EventArgs e) {
            if (!IsPostBack) {
                ViewState["locationDS"] = null;

                // This must run before LoadLocations, which compares the active count with
                // licenseLimit and hasEnterprise.
                ValidateLicenseLimit();
                LoadLocations(0);

                LoadTime();
                LoadOffset();

                // Index 1 of the status list is the default selection for the dialog.
                status.SelectedIndex = 1;
            }

            // These fields begin at their defaults on every request. Page_Load runs before
            // postback event handlers, so restoring them here gives cmdSubmit_Click and the grid
            // handlers the values found on the first load.
            licenseLimit = Convert.ToInt32(ViewState["licenseLimit"]);
            hasEnterprise = Convert.ToBoolean(ViewState["hasEnterprise"]);
        }

        private void ValidateLicenseLimit() {
            try {
                // For non-reseller users the limit is added up from every stored key; for
                // resellers it comes from the feature set held in the session.
                if (Session["reseller"] == null) {
                    RSystemData o = new RSystemData();
                    o.PrimaryConnect = dbConnector.GetConnectionString();

                    DataTable keys = o.GetKeys();

                    // get license limits

                    int seed = 0;

                    foreach (DataRow row in keys.Select()) {
                        string serialNumber = row["serialNumber"].ToString();
                        string regname = row["regname"].ToString();

                        SysFeatureDS feature;
                        bool eval = false;
                        int licenseCount = 0;
                        DateTime exp = new DateTime(1900, 1, 1);
                        bool valid = o.ValidateLicense(serialNumber, "", Common.key1, Common.key2, Common.key3, out seed, out eval, out licenseCount, out feature, out exp);

                        if (valid) {
                            // Core, Site and Enterprise keys count first: Enterprise only sets
                            // hasEnterprise, and the others add their seats. For example, Core
                            // keys with 3 and 2 seats give a limit of 5.
                            if ((feature.Core || feature.Enterprise) || feature.Site) {
                                if (feature.Enterprise) {
                                    hasEnterprise = true;
                                } else {
                                    licenseLimit += licenseCount;
                                }
                            } else if (valid && eval) {
                                if (seed > 0) {
                                    licenseLimit += licenseCount;
                                }
                            } else if (valid && feature.Subscription)
							{
								if (seed > 0)
								{
									licenseLimit += licenseCount;
								}
							}
                        }
                    }
                } else {
                    SysFeatureDS feature = (SysFeatureDS)Session["sysFeaturesDS"];
                    if (feature != null) {
                        hasEnterprise = feature.Enterprise;
                        licenseLimit = feature.LicenseCount;
                    }
                }

                // for persitence
                ViewState["hasEnterprise"] = hasEnterprise;
                ViewState["licenseLimit"] = licenseLimit;

            } catch (Exception ex) {
                throw new Exception("Locations.validateLicenseLimit:  " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the dialog from the stored location and keeps it in ViewState, which puts
        /// cmdSubmit_Click in edit mode and gives it the original Status to compare against.
        /// </summary>
        private void LoadLocation(int locationID) {
            try {
                RLocation o = new RLocation();
                o.PrimaryConnect = dbConnector.GetConnectionString();

                LocationDS loc = o.GetLocation(locationID);

                locationName.Text = loc.LocationName;
                SetDropDownListSelection(loc.MaxWaitTime.ToString(), waitTime);
                SetDropDownListSelection(loc.Status.ToString(), status);
                SetDropDownListSelection(loc.TimezoneID, offset);

                UpdatePanelLocation.Update();
                SetAjaxFocus(locationName);

                ViewState["locationDS"] = loc;
            } catch (Exception ex) {
                throw new Exception("LoadLocation:  " + ex.Message);
            }
        }

        private void LoadTime() {
            // Adds 56 entries from 5 to 60; each value is the plain minute count, which
            // cmdSubmit_Click parses as MaxWaitTime.
            for (int h = 5; h <= 60; h++) {
                waitTime.Items.Add(new ListItem(h.ToString() + " minutes", h.ToString()));
            }

            waitTime.SelectedIndex = 0;
        }

        private void LoadOffset() {
            ReadOnlyCollection<TimeZoneInfo> all = TimeZoneInfo.GetSystemTimeZones();
            foreach (TimeZoneInfo tzone in all) {
                // The Id is stored as the value and saved as TimezoneID; the display name is only
                // shown.
                offset.Items.Add(new ListItem(tzone.DisplayName, tzone.Id));
            }

            offset.SelectedIndex = 0;
        }

        private void LoadLocations(int pageIndex) {
            try {
                RLocation o = new RLocation();
                o.PrimaryConnect = dbConnector.GetConnectionString();

                DataView loc = o.GetLocations().DefaultView;

                // Index 2 of the status filter shows every location. The other entries have a
                // value that is used directly as the status in the filter.
                if (lstStatus.SelectedIndex != 2) {
                    loc.RowFilter = "status = " + lstStatus.SelectedItem.Value;
                }

                lstLocations.DataSource = loc;
                lstLocations.PageIndex = pageIndex;
                lstLocations.DataBind();

                // put a check to see if we are still within our license limit
                // active locations only
                loc.RowFilter = "status = 1";

                // cmdSubmit_Click reads this saved count when a location is switched to active.
                ViewState["activecount"] = loc.Count;

                // With a limit of 5, six active locations disable creation and show the exceeded
                // dialog, five show "Available:  0", and three show "Available:  2".
                if (loc.Count > licenseLimit && !hasEnterprise) {
                    cmdCreate.Enabled = false;

                    ShowDialogBox("License Exceeded", "Your configuration contains more locations than allowed.  You may only have " + licenseLimit.ToString() + " active locations in use.");

                    lblLocationCount.Text = "Available:  License Limit Exceeded";
                    lblLocationCount.ForeColor = Color.Red;
                } else {
                    if (loc.Count == licenseLimit && !hasEnterprise) {
                        cmdCreate.Enabled = false;
                        lblLocationCount.Text = "Available:  0";
                        lblLocationCount.ForeColor = Color.Red;
                    } else {
                        cmdCreate.Enabled = true;

                        if (hasEnterprise) {
                            lblLocationCount.Text = "Available:  Unlimited";
                        } else {
                            lblLocationCount.Text = "Available:  " + (licenseLimit - loc.Count).ToString();
                        }

                        lblLocationCount.ForeColor = Color.Green;
                    }
                }
            } catch (Exception ex) {
                throw new Exception("LoadLocations:  " + ex.Message);
            }
        }

        protected void cmdCreate_Click(object sender, EventArgs e) {
            ResetForm();
            RunJQueryScript("showLocationDialog");

            SetAjaxFocus(locationName);
        }
        protected void lstLocations_PageIndexChanging(object sender, GridViewPageEventArgs e) {
            LoadLocations(e.NewPageIndex);
        }

        protected void lstLocations_RowCommand(object sender, GridViewCommandEventArgs e) {
            try {
                if (!e.CommandName.Equals("Page")) {
                    int index = Convert.ToInt32(e.CommandArgument);
                    int locationID = Convert.ToInt32(lstLocations.DataKeys[index].Value);

                    switch (e.CommandName) {
                        case "cmdModifyLocation":
                            // ResetForm clears ViewState["locationDS"], so it must come before
                            // LoadLocation; the other order would save the edit as a new location.
                            ResetForm();
                            LoadLocation(locationID);
                            RunJQueryScript("showLocationDialog");
                            break;
                        case "cmdDeleteLocation":
                            DeleteLocation(locationID);
                            break;
                    }
                }
            } catch (Exception ex) {
                ThrowException(ex);
            }
        }

        private void DeleteLocation(int locationID) {
            try {
                RLocation o = new RLocation();
                o.PrimaryConnect = dbConnector.GetConnectionString();

                // Locations still referenced elsewhere are not deleted; the message suggests
                // setting them inactive instead.
                if (!o.IsLocationInUse(locationID)) {
                    if (o.DeleteLocation(locationID)) {
                        ShowDialogBox("Delete Location", "Location has been removed.");
                        LoadLocations(lstLocations.PageIndex);
                    } else {
                        ShowDialogBox("Failed", "Location could not be removed.  Please try again.");
                    }
                } else {
                    ShowDialogBox("Location In-Use", "This location is referenced by one or more records and cannot be removed.  You can deactivate the location to prevent it from being used.", 450);
                }
            } catch (Exception ex) {
                throw new Exception("DeleteLocation:  " + ex.Message);
            }
        }

        protected void lstLocations_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int st = Convert.ToInt32(GetGridDataValue(e, "status"));
                // Status 0 reads Inactive, and any other value reads Active.
                if (st == 0)
                {
                    e.Row.Cells[1].Text = "Inactive";
                }
                else
                {
                    e.Row.Cells[1].Text = "Active";
                }

                // add confirmation javascript
                LinkButton lb = (LinkButton)e.Row.Cells[3].Controls[0];
                // Cancelling the browser confirm stops the postback, so the delete command is
                // never sent.
                lb.Attributes.Add("onclick", "return confirm('CAUTION!  Are you sure you want to delete this location?');");
            }
        }

        private void ResetForm() {
            ViewState["locationDS"] = null;

            locationName.Text = "";
            waitTime.ClearSelection();
            status.ClearSelection();
            offset.ClearSelection();

            waitTime.SelectedIndex = 0;
            status.SelectedIndex = 1;

			int gmtOffset = GetServerGMTOffset();

			// Prefers the zone whose Id matches the server's local zone. Otherwise it takes the
			// first zone whose current whole-hour offset equals the server's, and if neither is
			// found an empty value is passed to SetDropDownListSelection.
			TimeZoneInfo serverZone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(z => z.Id == TimeZoneInfo.Local.Id)
				?? TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(z => z.GetUtcOffset(GetLocalDateTime()).Hours == gmtOffset);
			SetDropDownListSelection(serverZone == null ? "" : serverZone.Id, offset);

            UpdatePanelLocation.Update();
        }

        protected void cmdSubmit_Click(object sender, EventArgs e) {
            try {
                LocationDS loc;
                bool write = true;
                if (ViewState["locationDS"] != null) {
                    loc = (LocationDS)ViewState["locationDS"];

                    // if we are activating a location, make sure we want to
                    int selected = Convert.ToInt32(status.SelectedItem.Value);
                    // The limit is checked only when an edited location changes from another
                    // status to active; new locations rely on the create button being disabled at
                    // the limit.
                    if (loc.Status != selected) {
                        if (selected == 1) {
                            // check to see if we are still within out available license count
                            if (!hasEnterprise) {
                                int activeCount = Convert.ToInt32(ViewState["activecount"]);
                                // With a limit of 5, an active count of 4 allows the change (4 + 1
                                // is not over 5), and a count of 5 blocks it.
                                if (activeCount + 1 > licenseLimit) {
                                    write = false;
                                    ShowDialogBox("License Exceeded", "This location cannot be activated because it exceeds the maximum allowed by your license.");
                                }
                            }
                        }
                    }
                } else {
                    loc = new LocationDS();
                }

                if (write) {
                    loc.LocationName = locationName.Text;
                    loc.MaxWaitTime = Convert.ToInt32(waitTime.SelectedItem.Value);
                    loc.Status = Convert.ToInt32(status.SelectedItem.Value);
                    // The numeric Timezone is always set to 0, and the zone is carried by
                    // TimezoneID.
                    loc.Timezone = 0;
                    loc.TimezoneID = offset.SelectedItem.Value;

                    RLocation o = new RLocation();
                    o.PrimaryConnect = dbConnector.GetConnectionString();

                    bool success = o.WriteLocation(loc);
                    if (success) {
                        ScriptManager.RegisterStartupScript(this, typeof(Page), "closeLocationDialog", "closeLocationDialog()", true);
                        ShowDialogBox("Save Location", "Location settings have been saved.");

                        // Resetting after the save clears the edit state, so the next submit
                        // starts a new location unless a row is edited again.
                        ResetForm();
                        LoadLocations(lstLocations.PageIndex);
                    } else {
                        ShowDialogBox("Failed", "Could not save location.");
                    }
                }
            } catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            // Also clears ViewState["locationDS"], so a cancelled edit does not carry over into
            // the next create.
            ResetForm();

            RunJQueryScript("closeLocationDialog");
        }

        private int GetServerGMTOffset()
        {
            // Hours drops any minutes, so an offset of +5:30 gives 5; ResetForm matches zones on
            // this whole-hour value.
            int offset = TimeZone.CurrentTimeZone.GetUtcOffset(GetLocalDateTime()).Hours;

            return offset;
        }

        protected void lstStatus_SelectedIndexChanged(object sender, EventArgs e) {
            // Returns to the first page because the filtered list may have fewer pages than the
            // current page index.
            LoadLocations(0);
        }

    }
}
