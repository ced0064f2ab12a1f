/*
 * Edits kiosk language sets. Each set is a row in the TABLET_LANG_SET lookup table, and its screen
 * texts are SYSTEM_SETTINGS rows whose itemTypeID holds the set's ID; ID 0 is the built-in Default
 * set. LoadLanguage fills the editors for one ID and keeps that set's LookupTableModel in
 * ViewState under "languageDS". saveChanges_Click reads that entry back: null means a new set row
 * is inserted first, and each field is then upserted through SetSystemOption. cmdAddOption_Click
 * clears the entry to start a new set, and deleteLanguage_Click removes a set together with its
 * settings rows.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web.admin
{
    public partial class KioskLanguage : PageBase_Admin
    {
        /// <summary>
        /// Setup runs only on the first request; on postbacks the list items and field texts come
        /// back from control view state, so rebuilding them here would add duplicate entries.
        /// Failures are rethrown as a new Exception whose message holds the type name, method name,
        /// original message and stack trace.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    internalCustIDLabel.Text = String.Format("{0} Number", systemData.PersonDescriptor);
                    // A false return from the client-side confirm cancels the postback, so
                    // deleteLanguage_Click runs only after the user accepts.
                    deleteLanguage.Attributes.Add("onclick", "return confirm('Delete this language file?');");

                    // Value "0" is labelled Always, and the loop adds 2 through 365, so there is
                    // no 1-day entry: 364 day entries plus Always gives 365 items. The selected
                    // value is saved as the disclaimerDays itemValue.
                    ackDays.Items.Add(new ListItem("Always", "0"));
                    for (int i = 2; i <= 365; i++)
                    {
                        ackDays.Items.Add(new ListItem(String.Format("{0} days", i), i.ToString()));
                    }

                    // The list is bound first, and its index-0 "Default" entry (value "0") is
                    // selected after binding. This matches the set that LoadLanguage(0) shows.
                    LoadLanguages();
                    LoadLanguage(0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// Blanks every editor, loads the set's own row (only when languageID is not 0), then
        /// copies the matching SYSTEM_SETTINGS rows into the controls by itemName. It finishes by
        /// refreshing the panel and storing the set model for the save handler.
        /// </summary>
        private void LoadLanguage(int languageID)
        {
            try
            {
                // Fields are cleared first so that a setting row missing from this set shows as
                // empty instead of keeping text from the previously shown set.
                kioskHeader.Text = "";
                kioskTitle.Text = "";
                nameHeader.Text = "";
                nameSub.Text = "";
                customHeader.Text = "";
                customSub.Text = "";
                serviceHeader.Text = "";
                serviceSub.Text = "";
                completeHeader.Text = "";
                completeSub.Text = "";
                confirmationTitle.Text = "";
                confirmationSubtitle.Text = "";
                confirmMeetLabel.Text = "";
                checkInButton.Text = "";
                checkInButtonAppt.Text = "";
                internalCustIDLabel.Text = "";
                phFirstName.Text = "";
                phLastName.Text = "";
                phOtherService.Text = "";
                phAccountID.Text = "";
                continueButton.Text = "";
                backButton.Text = "";
                cancelButton.Text = "";
                disclaimer.Text = "";
                // 0 is the value of the "Always" entry, the default when the set has no
                // disclaimerDays row.
                SetDropDownListSelection(0, ackDays);
                ackMessage.Text = "";
                disclosure.Text = "";
                meetWithTitle.Text = "";
                meetWithSub.Text = "";
                reviewName.Text = "";
                reviewService.Text = "";
                confirmCheckIn.Text = "";
                apptTitle.Text = "";
                apptSubtitle.Text = "";
                apptTimeTitle.Text = "";
                apptTimeSubtitle.Text = "";
                textNotifyLabel.Text = "";
                phMobileNumber.Text = "";
                phMobileProvider.Text = "";
                phQueueSelect.Text = "";
                phServiceSelect.Text = "";
                completeButton.Text = "";

                // Status starts at 1 and stays locked. It is unlocked only below, for a stored
                // set.
                SetDropDownListSelection(1, langStatus);
                langStatus.Enabled = false;
                LookupTable systemConfig = new LookupTable();
                systemConfig.PrimaryConnect = dbConnector.GetConnectionString();

                LookupTableModel langDS;
                // The Default set has no row of its own, so an empty model is kept and its name is
                // fixed and read-only.
                if (languageID == 0)
                {
                    langDS = new LookupTableModel();
                    setName.Text = "Default";
                    setName.Enabled = false;
                    langStatus.Enabled = false;
                }
                else
                {
                    // GetItem(languageID) returns the set's own row; its name and status fill the
                    // name box and status list.
                    langDS = systemConfig.GetItem(languageID);
                    setName.Text = langDS.ItemName;
                    setName.Enabled = true;
                    langStatus.Enabled = true;
                    SetDropDownListSelection(langDS.ItemStatus, langStatus);
                }

                // All settings rows are read and then filtered in memory by itemTypeID. For
                // example, languageID 5 gives the filter "itemTypeID=5", and 0 selects the Default
                // rows. languageID is an int, so the filter text contains only digits.
                DataSet optionSet = systemConfig.GetItems((int)LUTTableID.SYSTEM_SETTINGS);
                DataView optionView = optionSet.Tables[0].DefaultView;
                optionView.RowFilter = String.Format("itemTypeID={0}", languageID);

                foreach (DataRowView option in optionView)
                {
                    // extDesc carries the text for almost every key. itemValue is read only for
                    // disclaimerDays. Both are trimmed.
                    string itemValue = option["itemValue"].ToString().Trim();
                    string extDesc = option["extDesc"].ToString().Trim();
                    // Matching on itemName is exact and case-sensitive, and names not listed are
                    // ignored. Some keys differ from their control names: greeting goes to
                    // kioskTitle, confirmationMeetWith to confirmMeetLabel, disclosureData to
                    // disclosure, and completedCheckIn to completeButton.
                    switch (option["itemName"].ToString())
                    {
                        case "header":
                            kioskHeader.Text = extDesc;
                            break;
                        case "greeting":
                            kioskTitle.Text = extDesc;
                            break;
                        case "checkInButton":
                            checkInButton.Text = extDesc;
                            break;
                        case "checkInButtonAppt":
                            checkInButtonAppt.Text = extDesc;
                            break;
                        case "nameHeader":
                            nameHeader.Text = extDesc;
                            break;
                        case "nameSub":
                            nameSub.Text = extDesc;
                            break;
                        case "customHeader":
                            customHeader.Text = extDesc;
                            break;
                        case "customSub":
                            customSub.Text = extDesc;
                            break;
                        case "serviceHeader":
                            serviceHeader.Text = extDesc;
                            break;
                        case "serviceSub":
                            serviceSub.Text = extDesc;
                            break;
                        case "completeHeader":
                            completeHeader.Text = extDesc;
                            break;
                        case "completeSub":
                            completeSub.Text = extDesc;
                            break;
                        case "confirmationTitle":
                            confirmationTitle.Text = extDesc;
                            break;
                        case "confirmationSubtitle":
                            confirmationSubtitle.Text = extDesc;
                            break;
                        case "confirmationMeetWith":
                            confirmMeetLabel.Text = extDesc;
                            break;
                        case "reviewName":
                            reviewName.Text = extDesc;
                            break;
                        case "reviewService":
                            reviewService.Text = extDesc;
                            break;
                        case "internalCustomerIDLabel":
                            internalCustIDLabel.Text = extDesc;
                            break;
                        case "meetWithTitle":
                            meetWithTitle.Text = extDesc;
                            break;
                        case "meetWithSubTitle":
                            meetWithSub.Text = extDesc;
                            break;
                        case "disclaimer":
                            disclaimer.Text = extDesc;
                            break;
                        // disclaimerVideo and checkOutButton rows are matched but not shown in any
                        // editor on this page.
                        case "disclaimerVideo":
                            break;
                        case "ackMessage":
                            ackMessage.Text = extDesc;
                            break;
                        case "disclaimerDays":
                            // The day count comes from itemValue rather than extDesc. For example,
                            // "30" selects the "30 days" entry.
                            SetDropDownListSelection(itemValue, ackDays);
                            break;
                        case "checkOutButton":
                            break;
                        case "continueButton":
                            continueButton.Text = extDesc;
                            break;
                        case "backButton":
                            backButton.Text = extDesc;
                            break;
                        case "cancelButton":
                            cancelButton.Text = extDesc;
                            break;
                        case "phFirstName":
                            phFirstName.Text = extDesc;
                            break;
                        case "phLastName":
                            phLastName.Text = extDesc;
                            break;
                        case "phAccountID":
                            phAccountID.Text = extDesc;
                            break;
                        case "phOtherService":
                            phOtherService.Text = extDesc;
                            break;
                        case "disclosureData":
                            disclosure.Text = extDesc;
                            break;
                        case "confirmCheckInBtn":
                            confirmCheckIn.Text = extDesc;
                            break;
                        case "apptTitle":
                            apptTitle.Text = extDesc;
                            break;
                        case "apptSubtitle":
                            apptSubtitle.Text = extDesc;
                            break;
                        case "apptTimeTitle":
                            apptTimeTitle.Text = extDesc;
                            break;
                        case "apptTimeSubtitle":
                            apptTimeSubtitle.Text = extDesc;
                            break;
                        case "textNotifyLabel":
                            textNotifyLabel.Text = extDesc;
                            break;
                        case "phMobileNumber":
                            phMobileNumber.Text = extDesc;
                            break;
                        case "phMobileProvider":
                            phMobileProvider.Text = extDesc;
                            break;
                        case "phQueueSelect":
                            phQueueSelect.Text = extDesc;
                            break;
                        case "phServiceSelect":
                            phServiceSelect.Text = extDesc;
                            break;
                        case "completedCheckIn":
                            completeButton.Text = extDesc;
                            break;
                    }
                }

                // Pushes the refilled fields to the browser in a partial postback. It is needed
                // because every change above is made to controls inside UpdatePanelLanguage.
                UpdatePanelLanguage.Update();

                // The model must survive the postback so saveChanges_Click knows which set it is
                // saving. A null entry instead tells it to insert a new set.
                ViewState["languageDS"] = langDS;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// Saves the set row if needed, then writes every editor value as a SYSTEM_SETTINGS row
        /// keyed by the set's ID, shows the result, and always unblocks the UI.
        /// </summary>
        protected void saveChanges_Click(object sender, EventArgs e)
        {
            try
            {
                LookupTable languageData = new LookupTable();
                languageData.PrimaryConnect = dbConnector.GetConnectionString();
                bool addedNewLang = false;
                bool success = true;

                // The entry is null after cmdAddOption_Click; a new set row must then be written
                // before any setting can reference its ID.
                LookupTableModel langDS = (LookupTableModel)ViewState["languageDS"];

                if (langDS == null)
                {
                    langDS = new LookupTableModel();
                    langDS.LutTableID = (int)LUTTableID.TABLET_LANG_SET;
                    langDS.ItemName = setName.Text;
                    langDS.ItemValue = "";
                    langDS.ItemStatus = Convert.ToInt32(langStatus.SelectedItem.Value);

                    int languageID = 0;
                    // The out parameter returns the new set's ID. A value of 0 means the insert
                    // failed, so no settings are written and the error dialog is shown.
                    languageData.WriteLUTItem(langDS, out languageID);

                    langDS.LutItemID = languageID;

                    if (languageID == 0)
                        success = false;

                    addedNewLang = true;
                }
                else
                {
                    // Only a stored set, with a positive ID, has its name and status rewritten.
                    // The Default model skips this step, and its settings are written under its
                    // own LutItemID.
                    if (langDS.LutItemID > 0)
                    {
                        langDS.ItemName = setName.Text;
                        langDS.ItemStatus = Convert.ToInt32(langStatus.SelectedItem.Value);
                        languageData.WriteLUTItem(langDS);
                    }
                }

                // Each field below is its own lookup and write through SetSystemOption, so a save
                // makes one round of database calls per key.
                if (success == true)
                {
                    int languageID = langDS.LutItemID;

                    SetSystemOption("header", 1, "", kioskHeader.Text, null, languageID);
                    SetSystemOption("greeting", 1, "", kioskTitle.Text, null, languageID);
                    SetSystemOption("nameHeader", 1, "", nameHeader.Text, null, languageID);
                    SetSystemOption("nameSub", 1, "", nameSub.Text, null, languageID);
                    SetSystemOption("customHeader", 1, "", customHeader.Text, null, languageID);
                    SetSystemOption("customSub", 1, "", customSub.Text, null, languageID);
                    SetSystemOption("serviceHeader", 1, "", serviceHeader.Text, null, languageID);
                    SetSystemOption("serviceSub", 1, "", serviceSub.Text, null, languageID);
                    SetSystemOption("completeHeader", 1, "", completeHeader.Text, null, languageID);
                    SetSystemOption("completeSub", 1, "", completeSub.Text, null, languageID);
                    SetSystemOption("confirmationTitle", 1, "", confirmationTitle.Text, null, languageID);
                    SetSystemOption("confirmationSubtitle", 1, "", confirmationSubtitle.Text, null, languageID);
                    SetSystemOption("confirmationMeetWith", 1, "", confirmMeetLabel.Text, null, languageID);
                    SetSystemOption("textNotifyLabel", 1, "", textNotifyLabel.Text, null, languageID);
                    SetSystemOption("reviewName", 1, "", reviewName.Text, null, languageID);
                    SetSystemOption("reviewService", 1, "", reviewService.Text, null, languageID);
                    SetSystemOption("meetWithTitle", 1, "", meetWithTitle.Text, null, languageID);
                    SetSystemOption("meetWithSubTitle", 1, "", meetWithSub.Text, null, languageID);
                    // reviewTitle and reviewSubTitle have no editors of their own; they receive
                    // the same texts as confirmationTitle and confirmationSubtitle.
                    SetSystemOption("reviewTitle", 1, "", confirmationTitle.Text, null, languageID);
                    SetSystemOption("reviewSubTitle", 1, "", confirmationSubtitle.Text, null, languageID);
                    SetSystemOption("checkInButton", 1, "", checkInButton.Text, null, languageID);
                    SetSystemOption("checkInButtonAppt", 1, "", checkInButtonAppt.Text, null, languageID);
                    SetSystemOption("internalCustomerIDLabel", 1, "", internalCustIDLabel.Text, null, languageID);
                    SetSystemOption("phFirstName", 1, "", phFirstName.Text, null, languageID);
                    SetSystemOption("phLastName", 1, "", phLastName.Text, null, languageID);
                    SetSystemOption("phOtherService", 1, "", phOtherService.Text, null, languageID);
                    SetSystemOption("phAccountID", 1, "", phAccountID.Text, null, languageID);
                    SetSystemOption("phMobileNumber", 1, "", phMobileNumber.Text, null, languageID);
                    SetSystemOption("phMobileProvider", 1, "", phMobileProvider.Text, null, languageID);
                    SetSystemOption("phQueueSelect", 1, "", phQueueSelect.Text, null, languageID);
                    SetSystemOption("phServiceSelect", 1, "", phServiceSelect.Text, null, languageID);
                    SetSystemOption("completedCheckIn", 1, "", completeButton.Text, null, languageID);
                    SetSystemOption("continueButton", 1, "", continueButton.Text, null, languageID);
                    SetSystemOption("backButton", 1, "", backButton.Text, null, languageID);
                    SetSystemOption("cancelButton", 1, "", cancelButton.Text, null, languageID);
                    SetSystemOption("disclaimer", 1, "", disclaimer.Text, null, languageID);
                    // The day count goes into itemValue with an empty extDesc, the reverse of
                    // every other key; LoadLanguage reads it back from itemValue.
                    SetSystemOption("disclaimerDays", 1, ackDays.SelectedItem.Value, "", null, languageID);
                    SetSystemOption("ackMessage", 1, "", ackMessage.Text, null, languageID);
                    SetSystemOption("disclosureData", 1, "", disclosure.Text.Trim(), null, languageID);
                    SetSystemOption("confirmCheckInBtn", 1, "", confirmCheckIn.Text, null, languageID);
                    SetSystemOption("apptTitle", 1, "", apptTitle.Text, null, languageID);
                    SetSystemOption("apptSubtitle", 1, "", apptSubtitle.Text, null, languageID);
                    SetSystemOption("apptTimeTitle", 1, "", apptTimeTitle.Text, null, languageID);
                    SetSystemOption("apptTimeSubtitle", 1, "", apptTimeSubtitle.Text, null, languageID);

                    ShowDialogBox("Save Complete", "Changes have been saved");

                    // Storing the model with its new LutItemID makes a second save on the same set
                    // update it instead of inserting another set.
                    ViewState["languageDS"] = langDS;

                    // A new set is not yet in the selector, so the list is rebound, the new ID is
                    // selected, and the selector's panel is refreshed.
                    if (addedNewLang)
                    {
                        LoadLanguages();
                        SetDropDownListSelection(languageID, kioskLanguages);
                        UpdatePanelSet.Update();
                    }
                }
                else
                {
                    ShowDialogBox("Error", "Could not create language set.  Please try again.");
                }
            }
            catch (Exception ex)
            {
                // Any error is passed to ThrowException. The finally block still unblocks the UI
                // after both success and failure.
                ThrowException(ex);
            }
            finally
            {
                UnblockUI();
            }

        }

        /// <summary>
        /// Upserts one setting. It looks up the row by table, option name and language ID, and
        /// treats a LutItemID of 0 as not found, filling in the table, name and status. Status is
        /// therefore applied only to new rows; existing rows keep theirs. itemValue and extDesc
        /// must not be null because both are trimmed. Failures are rethrown with the method's name
        /// prepended.
        /// </summary>
        private void SetSystemOption(string optionName, int itemStatus, string itemValue, string extDesc, byte[] data, int langID)
        {
            try
            {
                LookupTable systemConfig = new LookupTable();
                systemConfig.PrimaryConnect = dbConnector.GetConnectionString();

                LookupTableModel configDS = systemConfig.GetItem((int)LUTTableID.SYSTEM_SETTINGS, optionName, langID);

                if (configDS.LutItemID == 0)
                {
                    configDS.LutTableID = (int)LUTTableID.SYSTEM_SETTINGS;
                    configDS.ItemName = optionName;
                    configDS.ItemStatus = itemStatus;
                }

                configDS.ItemValue = itemValue.Trim();
                configDS.ExtDesc = extDesc.Trim();
                configDS.Data = data;
                // ItemTypeID ties the row to its language set. This is the value that LoadLanguage
                // filters on and that deleteLanguage_Click deletes by.
                configDS.ItemTypeID = langID;
                systemConfig.WriteLUTItem(configDS, 0);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// The selected value is the set's lutID from the list binding, or "0" for Default.
        /// </summary>
        protected void kioskLanguages_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                LoadLanguage(Convert.ToInt32(kioskLanguages.SelectedItem.Value));
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }

        /// <summary>
        /// LoadLanguage(0) blanks every editor, and the name and status are then unlocked for a new
        /// set. ViewState is cleared after that call, because LoadLanguage stores the Default
        /// model; reversing the order would make the next save overwrite Default.
        /// </summary>
        protected void cmdAddOption_Click(object sender, EventArgs e)
        {
            try
            {
                LoadLanguage(0);
                setName.Text = "";
                setName.Enabled = true;
                SetDropDownListSelection(1, langStatus);
                langStatus.Enabled = true;
                UpdatePanelLanguage.Update();
                ViewState["languageDS"] = null;
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Binds the selector to all TABLET_LANG_SET rows sorted by itemName, showing itemName with
        /// lutID as the value.
        /// </summary>
        private void LoadLanguages()
        {
            try
            {
                LookupTable systemConfig = new LookupTable();
                systemConfig.PrimaryConnect = dbConnector.GetConnectionString();
                DataSet langSet = systemConfig.GetItems(LUTTableID.TABLET_LANG_SET);
                DataView langView = langSet.Tables[0].DefaultView;
                langView.Sort = "itemName";
                kioskLanguages.DataSource = langView;
                kioskLanguages.DataTextField = "itemName";
                kioskLanguages.DataValueField = "lutID";
                kioskLanguages.DataBind();

                // Inserted after DataBind, since binding replaces the item list. This keeps
                // "Default" at index 0 ahead of the sorted sets.
                kioskLanguages.Items.Insert(0, new ListItem("Default", "0"));
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// Deletes the selected set and then its settings rows. The Default set (value "0") is
        /// refused with a dialog.
        /// </summary>
        protected void deleteLanguage_Click(object sender, EventArgs e)
        {
            try
            {
                if (!kioskLanguages.SelectedItem.Value.Equals("0"))
                {
                    LookupTable systemData = new LookupTable();
                    systemData.PrimaryConnect = dbConnector.GetConnectionString();
                    int lutitemid = Convert.ToInt32(kioskLanguages.SelectedItem.Value);
                    // Settings rows with this itemTypeID are removed only when the set row was
                    // deleted. On a false result nothing else happens and no dialog is shown.
                    if (systemData.DeleteLUTItem(lutitemid))
                    {
                        systemData.DeleteByItemTypeID(lutitemid, LUTTableID.SYSTEM_SETTINGS);
                        ViewState["languageDS"] = null;
                        ShowDialogBox("Language Deleted", "Language set has been deleted.  Kiosks will need to be restarted.");
                        LoadLanguages();
                        // The view then returns to the Default set. Because LoadLanguage(0) stores
                        // the Default model in ViewState after the clear at the step above, a
                        // following save writes to Default.
                        LoadLanguage(0);
                        UpdatePanelLanguage.Update();

                    }
                }
                else
                {
                    ShowDialogBox("Error", "You can not delete the default language set");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

    }
}
