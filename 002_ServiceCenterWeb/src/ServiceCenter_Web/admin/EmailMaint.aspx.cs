/*
 * Edits two email subject texts, stored as lookup-table items named "checkin" and "visitor" under
 * MessageExtDescr. On first load, each item that exists is shown and its model is cached in view
 * state. The save handler reuses those cached models, so it updates existing rows instead of
 * adding new ones. Saving writes each non-empty text as the item's extended description and
 * deletes an existing item whose box was cleared. It then brings the view-state copies in line
 * with what was stored.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.Common;

namespace ServiceCenter_Web.admin
{
    public partial class EmailMaint : PageBase_Admin
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Loading runs only on the first request; on postbacks the text boxes keep what
                // the user typed and view state keeps the models.
                if (!IsPostBack)
                {
                    LoadEmailSubject();
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        void LoadEmailSubject()
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = dbConnector.GetConnectionString();

                LookupTableModel checkInSubjectModel = lut.GetItem(LUTTableID.MessageExtDescr, "checkin");
                LookupTableModel visitorSubjectModel = lut.GetItem(LUTTableID.MessageExtDescr, "visitor");

                // A LutItemID above zero marks an item that already exists; otherwise nothing is
                // cached, so cmdSave_Click treats that subject as new.
                if (checkInSubjectModel.LutItemID > 0) {
                    this.ViewState["checkin"] = checkInSubjectModel;
                    checkInSubject.Text = checkInSubjectModel.ExtDesc;
                }
                if (visitorSubjectModel.LutItemID > 0) {
                    this.ViewState["visitor"] = visitorSubjectModel;
                    visitorSubject.Text = visitorSubjectModel.ExtDesc;
                }
               
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception whose message holds the class name, method name,
                // original message and stack trace.
                throw new Exception(string.Format("{0}.{1}: {2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void cmdSave_Click(object sender, EventArgs e)
        {
            try {

                LookupTableModel checkInSubjectModel = (LookupTableModel)this.ViewState["checkin"];
                LookupTableModel visitorSubjectModel = (LookupTableModel)this.ViewState["visitor"];

                // A missing view-state entry means no item was found at load or it was deleted
                // earlier; a new model is built with the same item name the load looks up, status
                // 1, an empty value and table id 23.
                if (checkInSubjectModel == null)
                {
                    checkInSubjectModel = new LookupTableModel();
                    checkInSubjectModel.ItemName = "checkin";
                    checkInSubjectModel.ItemStatus = 1;
                    checkInSubjectModel.ItemValue = "";
                    checkInSubjectModel.LutTableID = 23;
                }
                if (visitorSubjectModel == null)
                {
                    visitorSubjectModel = new LookupTableModel();
                    visitorSubjectModel.ItemName = "visitor";
                    visitorSubjectModel.ItemStatus = 1;
                    visitorSubjectModel.ItemValue = "";
                    visitorSubjectModel.LutTableID = 23;
                }

                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = dbConnector.GetConnectionString();

                // A cleared box deletes the row only if one is stored; for example, a subject
                // never saved and left blank causes no database call. Clearing the view-state
                // entry makes the next save build a fresh model.
                if (string.IsNullOrEmpty(checkInSubject.Text)) {
                    if (checkInSubjectModel.LutItemID > 0) {
                        lut.DeleteLUTItem(checkInSubjectModel.LutItemID);
                        this.ViewState["checkin"] = null;
                    }
                }
                else {
                    // Keeping the written model in view state lets a later save on this page reuse
                    // it rather than rebuild it.
                    checkInSubjectModel.ExtDesc = checkInSubject.Text;
                    lut.WriteLUTItem(checkInSubjectModel);
                    this.ViewState["checkin"] = checkInSubjectModel;
                }

                if (string.IsNullOrEmpty(visitorSubject.Text)) {
                    if (visitorSubjectModel.LutItemID > 0) {
                        lut.DeleteLUTItem(visitorSubjectModel.LutItemID);
                        this.ViewState["visitor"] = null;
                    }

                }
                else {
                    visitorSubjectModel.ExtDesc = visitorSubject.Text;
                    lut.WriteLUTItem(visitorSubjectModel);
                    this.ViewState["visitor"] = visitorSubjectModel;
                }

                ShowActionMessage("Changes have been saved");
                
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
    }
}
