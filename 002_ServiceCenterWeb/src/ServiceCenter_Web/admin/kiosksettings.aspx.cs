/*
 * Edits the global kiosk options that are kept as rows in lookup table 10. The page reads those
 * rows into a checkbox list, two dropdowns, two text boxes and a wallpaper preview, and writes
 * each one back by name through SetSystemOption. The checkbox list is positional, so the order of
 * the Add calls in Page_Load must match the indexes used in LoadSettings and saveKiosk_Click.
 * Wallpaper bytes travel through Session["imageData"]. ViewState flags set by updateImage_Click
 * and cmdRemoveWallpaper_Click tell the save whether to store new bytes or clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Collections;

namespace ServiceCenter_Web.admin
{

    /// <summary>
    /// Kiosk is the global settings for all regular kiosk that do not match to a Kiosk Profile.
    /// </summary>
    public partial class kiosksettings : PageBase_Admin
    {
        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // List items are built only on the first request. LoadSettings selects among them,
                // so it must run after the Add calls.
                if (!IsPostBack)
                {
                    // Every option has the value "1", so items are told apart only by position.
                    // Index 0 is the check-in type screen and index 9 is appointment check-in,
                    // matching the indexes in LoadSettings and saveKiosk_Click.
                    lstOptions.Items.Add(new ListItem("Disable check-in type screen", "1"));
                    lstOptions.Items.Add(new ListItem("Disable Account Number field", "1"));
                    lstOptions.Items.Add(new ListItem("Separate Queue from Services", "1"));
                    lstOptions.Items.Add(new ListItem("Disable Requested Employee list", "1"));
                    lstOptions.Items.Add(new ListItem("Disable 'Other' visit reason", "1"));
                    lstOptions.Items.Add(new ListItem("Generate and Present Call-Out Number", "1"));
                    lstOptions.Items.Add(new ListItem("Show Internal Customer ID", "1"));
                    lstOptions.Items.Add(new ListItem("Allow check-in if Internal Customer ID is not found", "1"));
                    lstOptions.Items.Add(new ListItem("Disable 'First Available' option", "1"));
                    lstOptions.Items.Add(new ListItem("Disable Appointment Check-In", "1"));

                    idleMinutes.Items.Add(new ListItem("1 minute", "1"));
                    // Idle timeout choices run from 1 to 59, and each value is the minute count as
                    // a string.
                    for (int i = 2; i <= 59; i++)
                    {
                        idleMinutes.Items.Add(new ListItem(String.Format("{0} minutes", i), i.ToString()));
                    }

                    // Confirmation delay choices run from 3 to 59, and each value is the second
                    // count as a string.
                    for (int i = 3; i <= 59; i++)
                    {
                        confirmationDisplay.Items.Add(new ListItem(String.Format("{0} seconds", i), i.ToString()));
                    }

                    //OPTIONS
                    LoadSettings();
                }
                   
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        private void LoadSettings()
        {
            try
            {
                LookupTable logic = new LookupTable();
                logic.PrimaryConnect = dbConnector.GetConnectionString();

                // Reads lookup table 10, the same table SetSystemOption writes. Only rows with
                // itemTypeID 0 are kept, which matches the langID 0 that every save here passes.
                DataSet ds = logic.GetItems(10);
                DataView dv = ds.Tables[0].DefaultView;
                dv.RowFilter = string.Format("itemTypeID={0}", (int)0); 

                // These defaults are shown until a wallpaper row with data is found: the stock
                // image and no remove link.
                wallpaper.ImageUrl = "~/mobile/default-wallpaper.jpg";
                lnkRemove.Visible = false;

                foreach(DataRowView row in dv)
                {
                    // itemValue holds the flag or number for most options, while the language
                    // title and subtitle come from extDesc, the column SetSystemOption fills from
                    // its extDesc argument.
                    string val = row["itemValue"].ToString();
                    string ext = row["extDesc"].ToString();

                    switch(row["itemName"].ToString())
                    {
                        case "wallpaper":
                            // Only a row with non-null data counts as a wallpaper. Its bytes go
                            // into Session["imageData"] for ImageRender.ashx, and this preview URL
                            // alone carries destroy=true.
                            if (row["data"] != System.DBNull.Value)
                            {
                                Session["imageData"] = row["data"];
                                lnkRemove.Visible = true;
                                wallpaper.ImageUrl = "~/handlers/ImageRender.ashx?src=session&size=3&width=400&height=300&destroy=true";
                                UpdatePanel1.Update();
                            }
                            break;

                        case "hideCheckInOptionScreen":
                            lstOptions.Items[0].Selected = Convert.ToBoolean(val);
                            break;

                        case "hideAccountID":
                            lstOptions.Items[1].Selected = Convert.ToBoolean(val);
                            break;

                        case "confirmationDelay":
                            // Selected by the stored value; for example, "5" picks the 5 seconds
                            // entry built in Page_Load.
                            SetDropDownListSelection(val, confirmationDisplay);
                            break;

                        case "splitQueueService":
                            lstOptions.Items[2].Selected = Convert.ToBoolean(val);
                            break;

                        case "hideMeetWith":
                            lstOptions.Items[3].Selected = Convert.ToBoolean(val);
                            break;

                        case "idleTimeout":
                            SetDropDownListSelection(val, idleMinutes);
                            break;

                        case "hideOtherService":
                            lstOptions.Items[4].Selected = Convert.ToBoolean(val);
                            break;

                        case "generateCallout":
                            lstOptions.Items[5].Selected = Convert.ToBoolean(val);
                            break;

                        case "kioskAppointmentOption":
                            // Stored inverted relative to the checkbox. True leaves Disable
                            // Appointment Check-In unchecked and false checks it, mirroring the
                            // inversion in saveKiosk_Click.
                            bool showAppointmentOption = Convert.ToBoolean(val);
                            if (showAppointmentOption)
                            {
                                lstOptions.Items[9].Selected = false;
                            }
                            else
                            {
                                lstOptions.Items[9].Selected = true;
                            }
                            break;

                        case "showInternalID":
                            lstOptions.Items[6].Selected = Convert.ToBoolean(val);
                            break;

                        case "allowInvalidInternalID":
                            lstOptions.Items[7].Selected = Convert.ToBoolean(val);
                            break;

                        case "hideFirstAvailable":
                            lstOptions.Items[8].Selected = Convert.ToBoolean(val);
                            break;

                        case "languageTitle":
                            langTitle.Text = ext;
                            break;

                        case "languageSubTitle":
                            langSubtitle.Text = ext;
                            break;
                    }
                }

                UpdatePanel1.Update();

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Save the kiosk settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void saveKiosk_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Show / Hide Kiosk Feature
                    // Start
                    bool showAppointmentOption = lstOptions.Items[9].Selected;
                    // Saves the negation of checkbox 9. For example, a checked Disable Appointment
                    // Check-In stores "False", which LoadSettings turns back into a checked box.
                    bool shouldHideAppointmentOption = true;
                    if (showAppointmentOption)
                    {
                        shouldHideAppointmentOption = false;
                    }
                    else
                    {
                        shouldHideAppointmentOption = true;
                    }
                    SetSystemOption("kioskAppointmentOption", 1, shouldHideAppointmentOption.ToString(), "", null, 0);
                    // End

                    SetSystemOption("hideCheckInOptionScreen", 1, lstOptions.Items[0].Selected.ToString(), "", null, 0);
                    SetSystemOption("hideAccountID", 1, lstOptions.Items[1].Selected.ToString(), "", null, 0);
                    SetSystemOption("splitQueueService", 1, lstOptions.Items[2].Selected.ToString(), "", null, 0);
                    SetSystemOption("hideMeetWith", 1, lstOptions.Items[3].Selected.ToString(), "", null, 0);
                    SetSystemOption("hideOtherService", 1, lstOptions.Items[4].Selected.ToString(), "", null, 0);
                    SetSystemOption("generateCallout", 1, lstOptions.Items[5].Selected.ToString(), "", null, 0);
                    SetSystemOption("showInternalID", 1, lstOptions.Items[6].Selected.ToString(), "", null, 0);
                    SetSystemOption("allowInvalidInternalID", 1, lstOptions.Items[7].Selected.ToString(), "", null, 0);
                    SetSystemOption("hideFirstAvailable", 1, lstOptions.Items[8].Selected.ToString(), "", null, 0);
                    // The dropdown values are saved as the plain numbers built in Page_Load:
                    // minutes for the idle timeout and seconds for the confirmation delay.
                    SetSystemOption("idleTimeout", 1, idleMinutes.SelectedItem.Value, "", null, 0);
                    SetSystemOption("confirmationDelay", 1, confirmationDisplay.SelectedItem.Value, "", null, 0);
                    // Text options go in extDesc with an empty itemValue, which is where
                    // LoadSettings reads them from.
                    SetSystemOption("languageTitle", 1, "", langTitle.Text, null, 0);
                    SetSystemOption("languageSubTitle", 1, "", langSubtitle.Text, null, 0);

                    // New bytes are saved only when the session holds image data and
                    // updateImage_Click has flagged an upload. Bytes put in the session by
                    // LoadSettings alone are not rewritten.
                    if (Session["imageData"] != null)
                    {
                        if (ViewState["didUpload"] != null)
                        {
                            SetSystemOption("wallpaper", 1, "", "", (byte[])Session["imageData"], 0);
                        }
                    }

                    // Writing the wallpaper row with null data clears it. cmdRemoveWallpaper_Click
                    // also empties the session, so the upload branch above is skipped in the same
                    // save.
                    if (ViewState["removeWallpaper"] != null)
                    {
                        SetSystemOption("wallpaper", 1, "", "", null, 0);
                    }

                    ShowDialogBox("Save Complete", "Changes have been saved");
                    // The session data and flags are cleared only after every write has run, so a
                    // save that throws leaves the pending wallpaper change in place.
                    Session["imageData"] = null;
                    ViewState["didUpload"] = null;
                    ViewState["removeWallpaper"] = null;
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
            }
            finally
            {
                // Runs whether the save finished or went through the catch, so the UI is released
                // either way.
                UnblockUI();
            }
        }


        /// <summary>
        /// Helper method to write to new lut name in table 10 (kiosk).
        /// </summary>
        /// <param name="optionName"></param>
        /// <param name="itemStatus"></param>
        /// <param name="itemValue"></param>
        /// <param name="data"></param>
        private void SetSystemOption(string optionName, int itemStatus, string itemValue, string extDesc, byte[] data, int langID)
        {
            try
            {
                LookupTable logic = new LookupTable();
                logic.PrimaryConnect = dbConnector.GetConnectionString();

                // Looks up the option by table 10, name and language; a LutItemID of 0 is taken to
                // mean no row exists yet.
                LookupTableModel lute = logic.GetItem(10, optionName, langID);

                if (lute.LutItemID == 0)
                {
                    // Table, name and status are set only for a new row, so an existing row keeps
                    // its status whatever itemStatus is passed.
                    lute.LutTableID = 10;
                    lute.ItemName = optionName;
                    lute.ItemStatus = itemStatus;
                }
                // Value, description, data and language are overwritten on every call. Callers
                // pass null data for options other than the wallpaper, so those rows get null data
                // written.
                lute.ItemValue = itemValue;
                lute.ExtDesc = extDesc;
                lute.Data = data;
                lute.ItemTypeID = langID;
                logic.WriteLUTItem(lute, 0);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }


        /// <summary>
        /// Remove Wallpaper click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void cmdRemoveWallpaper_Click(object sender, EventArgs e)
        {
            try
            {
                // Clearing the session keeps saveKiosk_Click from storing old bytes, and the
                // ViewState flag tells it to write the wallpaper row with null data.
                Session["imageData"] = null;
                ViewState["removeWallpaper"] = true;
                lnkRemove.Visible = false;
                wallpaper.ImageUrl = "~/apps/default-wallpaper.jpg";
                UpdatePanelWP.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }


        /// <summary>
        /// File upload handler.
        /// </summary>
        /// <returns></returns>
        public string FileUploadHandler()
        {
            try
            {
                // Returns the upload handler's address, built by Common.GetQualifiedServerPath
                // from the relative path.
                return Common.GetQualifiedServerPath("admin/ws/FileUploader.ashx");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// File upload complete, update image preview.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void updateImage_Click(object sender, EventArgs e)
        {
            try
            {
                // Marks an upload so the next save stores Session["imageData"], and cancels any
                // pending removal. This preview URL leaves out destroy=true, unlike the one set in
                // LoadSettings.
                ViewState["didUpload"] = true;
                ViewState["removeWallpaper"] = null;
                lnkRemove.Visible = true;
                wallpaper.ImageUrl = "~/handlers/ImageRender.ashx?src=session&size=3&width=400&height=300";
                UpdatePanelWP.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
    }
}
