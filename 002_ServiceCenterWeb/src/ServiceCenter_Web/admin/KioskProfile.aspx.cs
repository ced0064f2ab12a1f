/*
 * Provides the admin page for listing, creating, editing and deleting kiosk profiles. Each profile
 * ties a location, an optional set of that location's queues and several kiosk display options
 * together. On first load the location list, card capture profiles and profile grid are filled.
 * Grid row commands route to ModifyProfile or DeleteProfile. ModifyProfile parks the loaded
 * profile in ViewState["profile"] so that submit_Click updates it rather than building a new one.
 * The queue checkboxes and the displayAllQueues box are kept in step by three handlers, and an
 * empty queue list is what a checked displayAllQueues box saves and loads as.
 */
using System;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Web.Script.Serialization;
using GalsaRel.Utils.Security;
using ServiceCenter_Web.appCode;

namespace ServiceCenter_Web.admin
{
    /// <summary>
    /// Marked serializable because submit_Click and ModifyProfile keep an instance in ViewState
    /// across postbacks, and ViewState only holds serializable objects.
    /// </summary>
    [Serializable]
    public class KioskProfileExt
    {
        /// <summary>
        /// Lookup row ID handed to WriteProfile. It stays 0 for a profile built in submit_Click and
        /// holds the grid's data key when the profile came from ModifyProfile.
        /// </summary>
        public int LutItemID { get; set; } 
        public GalsaRel.LobbyCentral.AppServer.Remoting.KioskProfile Profile { get; set; }
    }

    /// <summary>
    /// Kiosk profile is a special profile that can be assigned to a single kiosk and change information being presented on the kiosk.
    /// E.g. List Only Services assigned to the Primary location.  This profile is good for labelling what this is specific to.
    /// </summary>
    public partial class KioskProfile : PageBase_Admin
    {
        /// <summary>
        /// Page load.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Lists and the grid are filled only on the first request. LoadCardProfiles
                // appends items without clearing the list first, so it relies on running only once
                // per page.
                if (!IsPostBack)
                {
                    LoadLocations();
                    LoadCardProfiles();
                    LoadProfiles(0);

                    var resellerModel = GetReseller();
                    // The support link is set only when a reseller model comes back; otherwise it
                    // keeps whatever URL it already had.
                    if (resellerModel != null) supportURL.NavigateUrl = resellerModel.SupportURL;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }


        /// <summary>
        /// Get reseller model using the logged in user.
        /// </summary>
        /// <returns></returns>
        private ResellerModel GetReseller()
        {
            try
            {
                var resellerLogic = new FSBranding();
                var reseller = resellerLogic.GetResellerModel();
                return reseller;
            }
            catch (Exception ex)
            {
                // Rethrows with the declaring type, method name, original message and stack trace
                // folded into the message. The other private loaders here use the same wrapping,
                // so the page-level catch can tell where the failure happened.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Load kiosk profiles.
        /// </summary>
        private void LoadProfiles(int pageIndex)
        {
            try
            {
                // All profiles are fetched and bound on each call. The grid pages over the full
                // list, so pageIndex only picks which page is shown.
                var logic = new FSKioskProfile { PrimaryConnect = dbConnector.GetConnectionString() };
                var profiles = logic.GetProfiles();
                lstProfiles.DataSource = profiles;
                // Set before DataBind so the bound grid renders that page. Callers pass 0 after a
                // delete, the current index after a save and the new index when paging.
                lstProfiles.PageIndex = pageIndex;
                lstProfiles.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Load locations.
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                var locationLogic = new RLocation {PrimaryConnect = dbConnector.GetConnectionString()};
                location.ClearSelection();
                // Cleared first so a reload does not stack new items on top of earlier ones.
                location.Items.Clear();
                location.DataSource = locationLogic.GetLocations();
                location.DataTextField = "locationName";
                location.DataValueField = "locationID";
                location.DataBind();
                // The placeholder is inserted after DataBind, because binding rebuilds the item
                // list and would discard it. Its empty value is what location_SelectedIndexChanged
                // and ResetForm treat as no location.
                location.Items.Insert(0, new ListItem("--- select location ---", ""));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Load the queues.
        /// </summary>
        /// <param name="locationID"></param>
        private void LoadLocationQueues(int locationID)
        {
            try
            {
                // Old checkboxes are removed so switching locations does not mix queues from two
                // locations.
                queueList.Items.Clear();
                queueList.ClearSelection();

                var logic = new RLMQueue { PrimaryConnect = dbConnector.GetConnectionString() };
                var dv = logic.GetQueues(locationID, GalsaRel.LobbyCentral.GeneralStatusType.Active).DefaultView;
                // Only active queues with queueType 0 are listed, sorted by name; queues of other
                // types are not offered as choices.
                dv.RowFilter = "queueType = 0";
                dv.Sort = "queueName";

                // add queue entries
                foreach (DataRowView row in dv)
                {
                    // Each checkbox value is the queueID as a string. submit_Click parses it back
                    // with Convert.ToInt32, and ModifyProfile matches it with num.ToString().
                    queueList.Items.Add(new ListItem(row["queueName"].ToString(), row["queueID"].ToString()));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }


        /// <summary>
        /// Load card capture profiles.
        /// </summary>
        private void LoadCardProfiles()
        {
            try
            {
                var cardLogic = new FSCardCapture { PrimaryConnect = dbConnector.GetConnectionString() };
                var profiles = cardLogic.GetProfiles();

                // The first entry, None, has an empty value. submit_Click reads an empty value as
                // card swipe off with CardProfileId 0, and ResetForm selects this entry by that
                // empty value.
                cardSwipe.Items.Add(Common.GenerateListItem("None", ""));
                foreach (var profile in profiles)
                {
                    cardSwipe.Items.Add(Common.GenerateListItem(profile.Name, profile.ID));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        #region Event

        /// <summary>
        /// Create a new kiosk profile.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void cmdCreate_Click(object sender, EventArgs e)
        {
            try
            {
                // Clears the form fields before showing the modal. It does not touch
                // ViewState["profile"], which only cancel and a successful save reset.
                ResetForm();
                OpenModal("profile");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Enable or disable the queue list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void displayAllQueues_CheckedChanged(object sender, EventArgs e)
        {
            // When checked, submit_Click saves no specific queues, so the individual checkboxes
            // are disabled. Unchecking it lets the user pick queues.
            if (displayAllQueues.Checked)
            {
                queueList.Enabled = false;
            }
            else
            {
                queueList.Enabled = true;
            }
                
            // Refreshes the modal's update panel so the new enabled state reaches the browser on a
            // partial postback.
            UpdatePanelProfile.Update();
        }


        /// <summary>
        /// Submit the changes to the kiosk profile.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void submit_Click(object sender, EventArgs e)
        {
            try
            {
                // A profile loaded by ModifyProfile comes back from ViewState and is updated in
                // place, keeping its Token and LutItemID. A null entry means a new profile.
                var kioskTypeItem = (KioskProfileExt)ViewState["profile"];
                if (kioskTypeItem == null)
                {
                    kioskTypeItem = new KioskProfileExt();
                    kioskTypeItem.Profile = new GalsaRel.LobbyCentral.AppServer.Remoting.KioskProfile();
                    var pass = new PassGen();
                    // New profiles get a 12-character lowercase token from PassGen; edited
                    // profiles keep the token they already had.
                    kioskTypeItem.Profile.Token = pass.GenPassLowercase(12);
                }

                kioskTypeItem.Profile.ProfileName = profileName.Text.Trim();
                kioskTypeItem.Profile.LocationID = Convert.ToInt32(location.SelectedItem.Value);
                // The queue list is rebuilt on every save, so queues unchecked since the last save
                // are dropped.
                kioskTypeItem.Profile.Queues = new List<int>();

                // Start FS-8812
                if (limitLastName.Checked)
                {
                    // The checkbox is stored as a limit of 1 or 0; ModifyProfile treats any value
                    // above 0 as checked.
                    kioskTypeItem.Profile.LastNameCharLimit = 1;
                }
                else
                {
                    kioskTypeItem.Profile.LastNameCharLimit = 0;
                }
                // End FS-8812

                if (!displayAllQueues.Checked)
                {
                    // collect queue ids and add to profile, but only if displayAllQueues is false
                    foreach (ListItem cb in queueList.Items)
                    {
                        // Only ticked boxes are collected. With displayAllQueues checked, this
                        // loop is skipped and the list stays empty, which ModifyProfile reads back
                        // as displayAllQueues checked.
                        if (cb.Selected)
                        {
                            int id = Convert.ToInt32(cb.Value);
                            kioskTypeItem.Profile.Queues.Add(id);
                        }
                    }
                }


                kioskTypeItem.Profile.HideServices = hideServices.Checked;
                // Parsed with Convert.ToBoolean, so the option values must be bool strings like
                // the false.ToString() that ResetForm selects.
                kioskTypeItem.Profile.OnScreenKeyboard = Convert.ToBoolean(keyboardOption.SelectedItem.Value);

                // fs-7300 backwards compat - older clients would send 0 for size or 0 for rows, resulting in a bad keyboard looking like the 1.2 keyboard with no buttons.
                // This removes the risk that we get some other bad value.
                double size = 0;
                double rows = 0;
                // Maps the chosen option to a width and a row count; for example, "3.2" gives
                // width 3.2 and height 3. Any other value leaves both at 0.
                switch (oskBtn.SelectedItem.Value)
                {
                    case "1.2":
                        size = 1.2;
                        rows = 1;
                        break;

                    case "3.2":
                        size = 3.2;
                        rows = 3;
                        break;

                    case "4.2":
                        size = 4.2;
                        rows = 4;
                        break;

                    case "5.2":
                        size = 5.2;
                        rows = 5;
                        break;
                }
                // ModifyProfile reselects oskBtn from KeyboardButtonWidth.ToString(), so the
                // widths stored here must match the option values once turned back into text.
                kioskTypeItem.Profile.KeyboardButtonWidth = size;
                kioskTypeItem.Profile.KeyboardButtonHeight = rows;

                if (!String.IsNullOrEmpty(cardSwipe.SelectedItem.Value))
                {
                    kioskTypeItem.Profile.CardSwipe = true;
                    kioskTypeItem.Profile.CardProfileId = Convert.ToInt32(cardSwipe.SelectedItem.Value);
                }
                else
                {
                    kioskTypeItem.Profile.CardSwipe = false;
                    kioskTypeItem.Profile.CardProfileId = 0;
                }
                kioskTypeItem.Profile.EmailNotification = Convert.ToBoolean(emailNotification.SelectedItem.Value);
                kioskTypeItem.Profile.PhoneNumCheckIn = Convert.ToBoolean(phoneCheckin.SelectedItem.Value);
                kioskTypeItem.Profile.BackgroundOption = background.SelectedItem.Value;
                kioskTypeItem.Profile.UseContentPages = useLandingPage.Checked;

                var logic = new FSKioskProfile { PrimaryConnect = dbConnector.GetConnectionString() };
                // LutItemID is 0 for a new profile and the grid key for an edit. A result above 0
                // is taken as success.
                var result = logic.WriteProfile(kioskTypeItem.Profile, kioskTypeItem.LutItemID);

                if (result > 0)
                {
                    ShowDialogBox("Kiosk Profile", "Profile changes have been saved");
                    // The grid is rebound at its current page. ViewState is cleared before the
                    // form reset so the next submit starts from a fresh profile.
                    LoadProfiles(lstProfiles.PageIndex);
                     ViewState["profile"] = null;
                    ResetForm();
                    CloseModal("profile");
                }
                else
                {
                    // On failure the modal stays open with the user's entries and
                    // ViewState["profile"] is kept, so a retry writes to the same record.
                    ShowDialogBox("Error", "An error occured while saving the profile.  Please try again.");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Load the queues of the selected location.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void location_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string locationID = location.SelectedItem.Value;

                // The placeholder has an empty value; choosing it empties the queue list and
                // checks displayAllQueues.
                if (!string.IsNullOrEmpty(locationID))
                {
                    LoadLocationQueues(Convert.ToInt32(locationID));
                }
                else
                {
                    queueList.Items.Clear();
                    displayAllQueues.Checked = true;
                }
                
                UpdatePanelProfile.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }



        /// <summary>
        /// List profiles row commands.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstProfiles_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // Pager commands also arrive here; IsPaging screens them out before a row data key
                // is read.
                if (!IsPaging(e))
                {
                    // The clicked row's data key is the profile ID that is passed on to
                    // ModifyProfile or DeleteProfile.
                    int profileID = GetDataKeyValue(lstProfiles, e);

                    switch (e.CommandName)
                    {
                        case "modifyProfile":
                            ModifyProfile(profileID);
                            break;

                        case "deleteProfile":
                            DeleteProfile(profileID);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }


        /// <summary>
        /// Modify the selected profile.
        /// </summary>
        /// <param name="profileID"></param>
        private void ModifyProfile(int profileID)
        {
            try
            {
                var logic = new FSKioskProfile { PrimaryConnect = dbConnector.GetConnectionString() };


                var ktitem = new KioskProfileExt();
                ktitem.LutItemID = profileID;
                // LutItemID is set to the grid key so submit_Click writes back to the same row.
                ktitem.Profile = logic.GetProfile(profileID);
                
                //save this profile to the viewstate for submit
                ViewState["profile"] = ktitem;

                //load profile, location queues
                profileName.Text = ktitem.Profile.ProfileName;
                // Queues are loaded before the checkboxes are ticked below, because the items must
                // exist for SetCheckBoxSelection to tick them.
                LoadLocationQueues(ktitem.Profile.LocationID);
                SetDropDownListSelection(ktitem.Profile.LocationID, location);

                JavaScriptSerializer serializing = new JavaScriptSerializer();

                // set selected queues
                if (ktitem.Profile.Queues.Count > 0)
                {
                    // A non-empty queue list means specific queues were chosen, so the list is
                    // enabled and each stored ID is ticked by its string value.
                    displayAllQueues.Checked = false;
                    queueList.Enabled = true;

                    foreach (int num in ktitem.Profile.Queues)
                    {
                        SetCheckBoxSelection(num.ToString(), queueList);
                        
                    }
                }
                else
                {
                    displayAllQueues.Checked = true;
                }

                //panel configuration
                hideServices.Checked = ktitem.Profile.HideServices;
                SetDropDownListSelection(ktitem.Profile.OnScreenKeyboard.ToString(), keyboardOption);
                // Selected by width alone; the height follows from the option. For example, width
                // 4.2 selects "4.2", which submit_Click saves again with height 4.
                SetDropDownListSelection(ktitem.Profile.KeyboardButtonWidth.ToString(), oskBtn);
                SetDropDownListSelection(ktitem.Profile.EmailNotification.ToString(), emailNotification);
                SetDropDownListSelection(ktitem.Profile.PhoneNumCheckIn.ToString(), phoneCheckin);
                SetDropDownListSelection(ktitem.Profile.BackgroundOption.ToString(), background);
                SetDropDownListSelection(ktitem.Profile.CardProfileId, cardSwipe);

                // Start FS-8812
                if (ktitem.Profile.LastNameCharLimit > 0)
                {
                    limitLastName.Checked = true;
                }
                else
                {
                    limitLastName.Checked = false;
                }
                // End FS-8812

                useLandingPage.Checked = ktitem.Profile.UseContentPages;
                    

                // The panel is refreshed before opening so the modal shows the loaded values.
                UpdatePanelProfile.Update();
                OpenModal("profile");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Delete the selected profile.
        /// </summary>
        /// <param name="profileID"></param>
        private void DeleteProfile(int profileID)
        {
            try
            {
                var logic = new FSKioskProfile { PrimaryConnect = dbConnector.GetConnectionString() };
                var result = logic.DeleteProfile(profileID);

                // Both outcomes rebind the grid at page 0, so the list shows whatever the store
                // now holds.
                if (result)
                {
                    ShowDialogBox("Delete Profile", "The profile has been deleted.  You must restart all kiosk that were using this profile to select a new profile.");
                    LoadProfiles(0);
                }
                else
                {
                    ShowDialogBox("Error", "Could not remove the kiosk profile.  Please try again.");
                    LoadProfiles(0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }


        /// <summary>
        /// Cancel to close the modal window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void cancel_Click(object sender, EventArgs e)
        {
            // Dropping ViewState["profile"] makes the next submit create a new profile instead of
            // editing the one just cancelled.
            ViewState["profile"] = null;
            ResetForm();
            CloseModal("profile");
        }


        /// <summary>
        /// Reset the form to default settings.
        /// </summary>
        private void ResetForm()
        {
            profileName.Text = "";
            // Selects the empty-value placeholder entries, matching the empty values inserted by
            // LoadLocations and LoadCardProfiles.
            SetDropDownListSelection("", location);
            queueList.Items.Clear();
            // The queue list is emptied and disabled with displayAllQueues checked, the same state
            // an empty stored queue list loads as.
            queueList.Enabled = false;
            displayAllQueues.Checked = true;
            hideServices.Checked = false;
            // Defaults are passed as bool strings so they match the values Convert.ToBoolean
            // parses in submit_Click.
            SetDropDownListSelection(false.ToString(), keyboardOption);
            SetDropDownListSelection(true.ToString(), emailNotification);
            SetDropDownListSelection(false.ToString(), phoneCheckin);
            SetDropDownListSelection(true.ToString(), background);
            SetDropDownListSelection("", cardSwipe);
            limitLastName.Checked = false;

            UpdatePanelProfile.Update();
        }

        /// <summary>
        /// Queue list selection changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void queueList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any tick unchecks displayAllQueues. No ticks re-checks it and disables the list, so
            // the form falls back to displaying all queues when nothing is chosen.
            bool hasChecks = false;
            foreach (ListItem item in queueList.Items)
            {
                if (item.Selected) hasChecks = true;
            }

            if (hasChecks)
            {
                displayAllQueues.Checked = false;
            }
            else
            {
                displayAllQueues.Checked = true;
                queueList.Enabled = false;
            }

            UpdatePanelProfile.Update();
        }

        /// <summary>
        /// Page changed, ensure we always display the correct page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstProfiles_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // LoadProfiles sets a fresh data source each time, so every page change refetches
                // the profiles and rebinds at the new index.
                LoadProfiles(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        #endregion
    }
}
