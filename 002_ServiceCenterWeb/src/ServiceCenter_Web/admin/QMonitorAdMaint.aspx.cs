using System;
using System.Data;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Web.UI;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web.admin {
    /// <summary>
    /// Admin page for QMonitor ads, ad sets, the adRotation option and QMonitor messages. Handlers
    /// depend on the fixed leading entries that LoadAdSets puts in the set dropdowns.
    /// </summary>
    public class QMonitorAdMaint : PageBase_Admin {
        /// <summary>
        /// UpdatePanel1 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected UpdatePanel UpdatePanel1;

        /// <summary>
        /// adRotation control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected DropDownList adRotation;

        /// <summary>
        /// saveChanges control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Button saveChanges;

        /// <summary>
        /// lstAds control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected GridView lstAds;

        /// <summary>
        /// newAd control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Button newAd;

        /// <summary>
        /// lstMessages control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected GridView lstMessages;

        /// <summary>
        /// message control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected TextBox message;

        /// <summary>
        /// RequiredFieldValidator4 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected RequiredFieldValidator RequiredFieldValidator4;

        /// <summary>
        /// addMessage control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Button addMessage;

        /// <summary>
        /// UpdatePanelAd control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected UpdatePanel UpdatePanelAd;

        /// <summary>
        /// adFilename control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Label adFilename;

        /// <summary>
        /// adDesc control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected TextBox adDesc;

        /// <summary>
        /// RequiredFieldValidator5 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected RequiredFieldValidator RequiredFieldValidator5;

        /// <summary>
        /// adSetAssigned control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected DropDownList adSetAssigned;

        /// <summary>
        /// RequiredFieldValidator6 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected RequiredFieldValidator RequiredFieldValidator6;

        /// <summary>
        /// submitAdChange control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Button submitAdChange;

        /// <summary>
        /// cancel control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected LinkButton cancel;

        /// <summary>
        /// desc control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected TextBox desc;

        /// <summary>
        /// RequiredFieldValidator3 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected RequiredFieldValidator RequiredFieldValidator3;

        /// <summary>
        /// UpdatePanelNewAd control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected UpdatePanel UpdatePanelNewAd;

        /// <summary>
        /// adSets control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected DropDownList adSets;

        /// <summary>
        /// RequiredFieldValidator2 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected RequiredFieldValidator RequiredFieldValidator2;

        /// <summary>
        /// deleteAdSet control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected LinkButton deleteAdSet;

        /// <summary>
        /// NewAdSetPanel control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Panel NewAdSetPanel;

        /// <summary>
        /// adSetName control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected TextBox adSetName;

        /// <summary>
        /// RequiredFieldValidator1 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected RequiredFieldValidator RequiredFieldValidator1;

        /// <summary>
        /// uploadAd control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Button uploadAd;

        /// <summary>
        /// cancelUpload control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Button cancelUpload;

        /// <summary>
        /// uploadCompleted control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected Button uploadCompleted;

        /// <summary>
        /// Data is loaded only on the first request; postbacks rely on view state for the grids and
        /// dropdowns.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e) {
            try {
                if (!IsPostBack) {
                    LoadKioskSettings();
                    LoadAds(0);
                    LoadAdSets();
                    LoadMessages(0);
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Reads table 16 and applies only the "adRotation" row. If that row is absent, the
        /// dropdown keeps its markup default.
        /// </summary>
        private void LoadKioskSettings() {
            try {
                var lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                var items = lookupTable.GetItems(16);
                var defaultView = items.Tables[0].DefaultView;
                foreach (DataRowView dataRowView in defaultView) {
                    var itemValue = dataRowView["itemValue"].ToString();
                    if (dataRowView["itemName"].ToString() == "adRotation")
                        SetDropDownListSelection(itemValue, adRotation);
                }
            }
            catch (Exception ex) {
                // Rewraps the error as "Type.Method: message stacktrace". The original exception
                // is not kept as InnerException, so its type is lost to callers.
                throw new Exception(string.Format("{0}.{1}: {2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public string FileUploadHandler() {
            return Common.GetQualifiedServerPath("admin/ws/FileUploader.ashx");
        }

        /// <summary>
        /// Rebuilds both set dropdowns. In adSets, index 0 is the placeholder (""), 1 is "New Set"
        /// ("new"), 2 is "Unassigned" ("0"), and real sets start at index 3. adSetAssigned has no
        /// "New Set" entry, so its real sets start at index 2. adSets_SelectedIndexChanged,
        /// uploadAd_Click and deleteAdSet_Click test these indices, so keep this order.
        /// </summary>
        private void LoadAdSets() {
            try {
                this.adSets.ClearSelection();
                this.adSets.Items.Clear();
                adSetAssigned.ClearSelection();
                adSetAssigned.Items.Clear();
                var fsqmonitorDSAd = new FSQMonitorDSAd();
                fsqmonitorDSAd.PrimaryConnect = dbConnector.GetConnectionString();
                // This local shadows the adSets field, so the dropdown is reached through
                // "this.adSets" from here on.
                var adSets = fsqmonitorDSAd.GetAdSets();
                this.adSets.Items.Add(new ListItem("--- select set---", ""));
                this.adSets.Items.Add(new ListItem("--- New Set ---", "new"));
                this.adSets.Items.Add(new ListItem("Unassigned", "0"));
                adSetAssigned.Items.Add(new ListItem("--- select set---", ""));
                adSetAssigned.Items.Add(new ListItem("Unassigned", "0"));
                foreach (DataRowView dataRowView in adSets) {
                    this.adSets.Items.Add(new ListItem(dataRowView["itemName"].ToString(),
                        dataRowView["lutID"].ToString()));
                    adSetAssigned.Items.Add(new ListItem(dataRowView["itemName"].ToString(),
                        dataRowView["lutID"].ToString()));
                }

                // Leaves adSets on the placeholder after every rebuild, so any earlier selection
                // is lost.
                SetDropDownListSelection("", this.adSets);
                UpdatePanel1.Update();
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        private void LoadAds(int index) {
            try {
                var fsqmonitorDSAd = new FSQMonitorDSAd();
                fsqmonitorDSAd.PrimaryConnect = dbConnector.GetConnectionString();
                var ads = fsqmonitorDSAd.GetAds();
                lstAds.DataSource = ads;
                lstAds.PageIndex = index;
                lstAds.DataBind();
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Index 1 ("New Set") shows the panel for naming a new set. Only real sets (index above 2)
        /// show the delete link, so the placeholder and Unassigned are never offered for deletion.
        /// </summary>
        protected void adSets_SelectedIndexChanged(object sender, EventArgs e) {
            try {
                deleteAdSet.Visible = false;
                if (adSets.SelectedIndex == 1)
                    NewAdSetPanel.Visible = true;
                else {
                    NewAdSetPanel.Visible = false;
                    if (adSets.SelectedIndex > 2) deleteAdSet.Visible = true;
                }

                UpdatePanel1.Update();
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// The image bytes and file name come from Session. If either is missing, the upload is
        /// reported as timed out. The outer finally unblocks the UI even when ThrowException
        /// rethrows.
        /// </summary>
        protected void uploadAd_Click(object sender, EventArgs e) {
            try {
                try {
                    if (Session["imageData"] != null && Session["filename"] != null) {
                        var imageData = (byte[]) Session["imageData"];
                        var fileName = Session["filename"].ToString();
                        var fsqmonitorDSAd = new FSQMonitorDSAd();
                        fsqmonitorDSAd.PrimaryConnect = dbConnector.GetConnectionString();
                        var adSetID = 0;
                        // The new set's ID is captured before LoadAdSets runs, because the rebuild
                        // resets adSets to the placeholder.
                        if (adSets.SelectedIndex == 1) {
                            adSetID = fsqmonitorDSAd.WriteAdSet(0, adSetName.Text.Trim());
                            LoadAdSets();
                            UpdatePanel1.Update();
                        }
                        else
                            adSetID = Convert.ToInt32(adSets.SelectedItem.Value);

                        // Joins the folder and the session file name with a backslash. For
                        // example, folder "D" and file "a.png" give "D\a.png".
                        var path = string.Format("{0}\\{1}", systemData.QMonitorAdFolder, fileName);
                        var savedFile = fsqmonitorDSAd.UploadAdImage(imageData, path);
                        // A null or empty result means the image was not stored. No ad row is
                        // written then, and the session data is kept, so the user can retry
                        // without uploading again.
                        if (!string.IsNullOrEmpty(savedFile)) {
                            fsqmonitorDSAd.WriteAd(0, adSetID, savedFile, desc.Text.Trim());
                            ShowDialogBox("File Saved", "Ad file has been saved");
                            LoadAds(0);
                            // Session data is cleared only after the ad row is written.
                            Session.Remove("imageData");
                            Session.Remove("filename");
                            resetAdUpload();
                            CloseModal("new-ad");
                            UpdatePanel1.Update();
                        }
                        else
                            ShowDialogBox("Upload Failed",
                                "Could not save file to server.  Please try again or contact support for assistance.");
                    }
                    else
                        ShowDialogBox("Upload Failed",
                       "Upload session timed-out.  Please click Browse to upload your file again.  Please try again.");
                }
                catch (Exception ex) {
                    ThrowException(ex);
                }
            }
            finally {
                UnblockUI();
            }
        }

        /// <summary>
        /// Enabling the upload button is this postback's only effect; resetAdUpload disables it
        /// again.
        /// </summary>
        protected void uploadCompleted_Click(object sender, EventArgs e) {
            uploadAd.Enabled = true;
            UpdatePanelNewAd.Update();
        }

        protected void lstAds_PageIndexChanging(object sender, GridViewPageEventArgs e) {
            try {
                LoadAds(e.NewPageIndex);
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void lstAds_RowCommand(object sender, GridViewCommandEventArgs e) {
            try {
                // Paging is handled by lstAds_PageIndexChanging. The "Page" test ignores case, but
                // the commands below must match exactly.
                if (!e.CommandName.ToUpper().Equals("PAGE")) {
                    var dataKeyValue = GetDataKeyValue(lstAds, e);
                    if (e.CommandName.Equals("deleteAd"))
                        DeleteAd(dataKeyValue);
                    else if (e.CommandName.Equals("reassignAd")) ReassignAd(dataKeyValue);
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void saveChanges_Click(object sender, EventArgs e) {
            try {
                // adRotation is saved in ItemValue with status 1, an empty ExtDesc, no data and
                // language 0.
                SetSystemOption("adRotation", 1, adRotation.SelectedItem.Value, "", null, 0);
                ShowActionMessage("QMonitor options have been updated");
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Upserts an option in lookup table 16, keyed by name and language. LutItemID 0 means no
        /// row exists yet, so only then are the table, name and status set. An existing row keeps
        /// its status. ItemValue, ExtDesc, Data and ItemTypeID are always overwritten, so passing
        /// "" clears the stored value.
        /// </summary>
        private void SetSystemOption(string optionName, int itemStatus, string itemValue, string extDesc, byte[] data,
            int langID) {
            try {
                var lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                var item = lookupTable.GetItem(16, optionName, langID);
                if (item.LutItemID == 0) {
                    item.LutTableID = 16;
                    item.ItemName = optionName;
                    item.ItemStatus = itemStatus;
                }

                item.ItemValue = itemValue;
                item.ExtDesc = extDesc;
                item.Data = data;
                item.ItemTypeID = langID;
                lookupTable.WriteLUTItem(item, 0);
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Afterwards the grid returns to page 0 whatever page the user was on.
        /// </summary>
        private void DeleteAd(int adID) {
            try {
                var fsqmonitorDSAd = new FSQMonitorDSAd();
                fsqmonitorDSAd.PrimaryConnect = dbConnector.GetConnectionString();
                var removed = fsqmonitorDSAd.DeleteAd(adID);
                if (removed) {
                    ShowActionMessage("Ad file has been removed.  QMonitor DS restart required for this change to take effect.");
                    LoadAds(0);
                    UpdatePanel1.Update();
                }
                else
                    ShowDialogBox("Error", "Ad file was not removed.  Please try again.");
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Repeats the index check server-side, so the placeholder, "New Set" and Unassigned can
        /// never be sent to DeleteAdSet.
        /// </summary>
        protected void deleteAdSet_Click(object sender, EventArgs e) {
            try {
                if (adSets.SelectedIndex > 2) {
                    var fsqmonitorDSAd = new FSQMonitorDSAd();
                    fsqmonitorDSAd.PrimaryConnect = dbConnector.GetConnectionString();
                    if (fsqmonitorDSAd.DeleteAdSet(Convert.ToInt32(adSets.SelectedItem.Value))) {
                        ShowActionMessage("Ad set removed");
                        LoadAdSets();
                        LoadAds(0);
                        UpdatePanel1.Update();
                        // Hidden because LoadAdSets has just reset adSets to the placeholder.
                        deleteAdSet.Visible = false;
                    }
                    else
                        ShowDialogBox("Error", "Ad set was not removed.  Please try again.");
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void addMessage_Click(object sender, EventArgs e) {
            try {
                // Blank or whitespace-only input is ignored without any message.
                if (!string.IsNullOrEmpty(message.Text.Trim())) {
                    var lookupTable = new LookupTable();
                    lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                    var lookupTableModel = new LookupTableModel();
                    // The message text goes in ExtDesc; ItemName and ItemValue stay empty.
                    lookupTableModel.LutTableID = 20;
                    lookupTableModel.ItemValue = "";
                    lookupTableModel.ExtDesc = message.Text.Trim();
                    lookupTableModel.ItemName = "";
                    lookupTableModel.ItemStatus = 1;
                    lookupTable.WriteLUTItem(lookupTableModel);
                    LoadMessages(0);
                    ShowDialogBox("Ad Message Created", "Message has been saved");
                    message.Text = "";
                    UpdatePanel1.Update();
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        private void LoadMessages(int pageIndex) {
            try {
                var lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                var items = lookupTable.GetItems(LUTTableID.QMonitor_Messages);
                lstMessages.DataSource = items;
                lstMessages.PageIndex = pageIndex;
                lstMessages.DataBind();
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void lstMessages_PageIndexChanging(object sender, GridViewPageEventArgs e) {
            try {
                LoadMessages(e.NewPageIndex);
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void lstMessages_RowCommand(object sender, GridViewCommandEventArgs e) {
            try {
                if (!e.CommandName.ToUpper().Equals("PAGE")) {
                    var dataKeyValue = GetDataKeyValue(lstMessages, e);
                    if (e.CommandName.Equals("deleteMsg")) DeleteMessage(dataKeyValue);
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        private void DeleteMessage(int msgID) {
            try {
                var lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                lookupTable.DeleteLUTItem(msgID);
                // Reloads the current page rather than page 0, so the user stays where they were.
                LoadMessages(lstMessages.PageIndex);
                ShowActionMessage("Message removed");
                UpdatePanel1.Update();
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Reads the ad as a lookup item. ExtDesc holds the file name, ItemValue the description,
        /// and ItemTypeID the set ID. The item is kept in ViewState so submitAdChange_Click can
        /// write it back, so LookupTableModel must remain serializable.
        /// </summary>
        private void ReassignAd(int adID) {
            try {
                var lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                var item = lookupTable.GetItem(adID);
                adFilename.Text = item.ExtDesc;
                adDesc.Text = item.ItemValue;
                SetDropDownListSelection(item.ItemTypeID, adSetAssigned);
                UpdatePanelAd.Update();
                OpenModal("adprops");
                ViewState["adprops"] = item;
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// The ViewState entry is null after cancel or a prior submit, and that case shows the
        /// error instead of saving.
        /// </summary>
        protected void submitAdChange_Click(object sender, EventArgs e) {
            try {
                var lookupTableModel = (LookupTableModel) ViewState["adprops"];
                if (lookupTableModel != null) {
                    lookupTableModel.ItemValue = adDesc.Text.Trim();
                    // Only the description and set change; every other field is written back as
                    // loaded in ReassignAd.
                    lookupTableModel.ItemTypeID = Convert.ToInt32(adSetAssigned.SelectedItem.Value);
                    var lookupTable = new LookupTable();
                    lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                    lookupTable.WriteLUTItem(lookupTableModel);
                    ShowDialogBox("Changes Saved", "Ad changes have been saved");
                    CloseModal("adprops");
                    // Cleared so a repeated submit cannot rewrite the same item.
                    ViewState["adprops"] = null;
                    // Keeps the grid on the page the user was viewing.
                    LoadAds(lstAds.PageIndex);
                    UpdatePanel1.Update();
                }
                else {
                    ShowDialogBox("Error", "Could not save changes to the ad.  Please try again.");
                    CloseModal("adprops");
                }
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void cancel_Click(object sender, EventArgs e) {
            try {
                ViewState["adprops"] = null;
                CloseModal("adprops");
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        protected void cmdNewAd_Click(object sender, EventArgs e) {
            OpenModal("new-ad");
        }

        /// <summary>
        /// Drops the uploaded bytes, so a later upload cannot reuse a stale image.
        /// </summary>
        protected void cancelUpload_Click(object sender, EventArgs e) {
            try {
                CloseModal("new-ad");
				Session.Remove("imageData");
				Session.Remove("filename");
				resetAdUpload();
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Returns the new-ad dialog to its starting state. The upload button stays disabled until
        /// uploadCompleted_Click enables it.
        /// </summary>
        private void resetAdUpload() {
            try {
                NewAdSetPanel.Visible = false;
                SetDropDownListSelection("", adSets);
                adSetName.Text = "";
                deleteAdSet.Visible = false;
				desc.Text = "";
				uploadAd.Enabled = false;
				UpdatePanelNewAd.Update();
			} catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", 
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

    }
}
