/*
 * Loads and saves one QMonitor text setting, stored as a row of lookup table 16. On the first
 * request LoadSettings scans every item in table 16 and copies the extDesc of the item named
 * reportToMsg into the text box. Saving goes through SetSystemOption, which fetches the item by
 * table, name and language, fills in identity fields only for a new row, then overwrites the value
 * fields and writes the item back. Errors are rewrapped with the class and method name and handed
 * to ThrowException.
 */
using System;
using System.Data;
using System.Reflection;
using System.Web.UI;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web.admin {
    public class QMonitorMaint : PageBase_Admin {
        /// <summary>
        /// UpdatePanel1 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected UpdatePanel UpdatePanel1;

        /// <summary>
        /// reportToMsg control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TextBox reportToMsg;

        /// <summary>
        /// save control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Button save;

        protected void Page_Load(object sender, EventArgs e) {
            try {
                // Loading only on the first request keeps a postback from overwriting the edited
                // text before save_Click reads it.
                if (!IsPostBack) LoadSettings();
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        private void LoadSettings() {
            try {
                var lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                var items = lookupTable.GetItems(16);
                var defaultView = items.Tables[0].DefaultView;
                foreach (DataRowView dataRowView in defaultView) {
                    var extDesc = dataRowView["extDesc"].ToString();
                    // If several rows share this name, the last one in the view wins; if none
                    // matches, the box keeps its markup value.
                    if (dataRowView["itemName"].ToString() == "reportToMsg") reportToMsg.Text = extDesc;
                }
            }
            catch (Exception ex) {
                // The new exception keeps only the inner message, not its stack trace or the inner
                // exception object.
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name,
                    ex.Message));
            }
        }

        protected void save_Click(object sender, EventArgs e) {
            try {
                // The text is stored in ExtDesc, where LoadSettings reads it back, and ItemValue
                // is blanked.
                SetSystemOption("reportToMsg", 1, "", reportToMsg.Text, null, 0);
                ShowActionMessage("QMonitor settings have been saved");
            }
            catch (Exception ex) {
                ThrowException(ex);
            }
        }

        private void SetSystemOption(string optionName, int itemStatus, string itemValue, string extDesc, byte[] data,
            int langID) {
            try {
                var lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = dbConnector.GetConnectionString();
                var item = lookupTable.GetItem(16, optionName, langID);
                // A LutItemID of 0 is taken to mean no stored row was found, so the table, name
                // and status are set only then; an existing row keeps its status.
                if (item.LutItemID == 0) {
                    item.LutTableID = 16;
                    item.ItemName = optionName;
                    item.ItemStatus = itemStatus;
                }

                // These fields are replaced on every save, so any earlier ItemValue or Data on the
                // row is overwritten, and langID 0 becomes ItemTypeID.
                item.ItemValue = itemValue;
                item.ExtDesc = extDesc;
                item.Data = data;
                item.ItemTypeID = langID;
                lookupTable.WriteLUTItem(item, 0);
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name,
                    ex.Message));
            }
        }
    }
}
