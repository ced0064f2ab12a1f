/*
 * Lets an admin edit check-in kiosk settings, which are stored as lookup-table rows under
 * CheckInKiosk and keyed by item name. LoadSettings copies those rows into the controls on first
 * load and again after each save, and saveKiosk_Click writes each option back through
 * SetSystemOption. The wallpaper image moves through Session["imageData"]. The upload handler
 * fills it, updateImage_Click marks the upload in ViewState, cmdRemoveWallpaper_Click marks a
 * removal instead, and the save writes either the bytes or a null image depending on which flag is
 * set.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;

namespace ServiceCenter_Web.admin
{
    public partial class VisitorKioskSettings : PageBase_Admin
    {
        /// <summary>
        /// Settings load only on the first request, so on postbacks the controls keep what the
        /// admin typed for the save handler to read.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    LoadSettings();
                }
            }
            catch (Exception ex)
            {
                // Rewraps the error with this type's full name and the method name in front of the
                // message, e.g. "ServiceCenter_Web.admin.VisitorKioskSettings.Page_Load: ...".
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }

        private void LoadSettings()
        {
            try
            {
                LookupTable rem = new LookupTable();
                rem.PrimaryConnect = dbConnector.GetConnectionString();
                DataSet ds = rem.GetItems(LUTTableID.CheckInKiosk);

                // Only the first table of the returned set is read.
                DataView view = ds.Tables[0].DefaultView;
                foreach (DataRowView row in view)
                {
                    var itemValue = row["itemValue"].ToString();
                    var extDesc = row["extDesc"].ToString();
                    var name = row["itemName"].ToString();
                    // Text options keep their content in extDesc and flags keep theirs in
                    // itemValue, matching how saveKiosk_Click writes them; any other item name is
                    // ignored.
                    switch(name)
                    {
                        case "greeting":
                            greeting.Text = extDesc;
                            break;
                        case "subtitle":
                            subtitle.Text = extDesc;
                            break;
                        case "wallpaper":
                            // A null data column means there is no custom wallpaper, so the
                            // default image is shown and the remove link is hidden.
                            if (row["data"] == DBNull.Value)
                            {
                                lnkRemove.Visible = false;
                                wallpaper.ImageUrl = "~/apps/gradient-retina-ipad.jpg";
                            }
                            else
                            {
                                // Puts the stored bytes into the session under the key the
                                // uploader also uses; the preview URL below asks for its image
                                // with src=session.
                                Session.Add("imageData", row["data"]);
                                lnkRemove.Visible = true;
                                wallpaper.ImageUrl = "~/handlers/ImageRender.ashx?src=session&size=3&width=400&height=300";
                            }
                            break;
                        case "showCamera":
                            // Convert.ToBoolean parses the "True"/"False" text that
                            // Checked.ToString() produced on save; any other text throws and is
                            // rewrapped below.
                            captureImage.Checked = Convert.ToBoolean(itemValue);
                            break;
                        case "employeeList":
                            employeeList.Checked = Convert.ToBoolean(itemValue);
                            break;
                        default:
                            break;
                    }

                    UpdatePanel1.Update();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void saveKiosk_Click(object sender, EventArgs e)
        {
            try
            {
                // Greeting and subtitle go into extDesc with an empty itemValue, while the two
                // checkboxes go in as "True" or "False" with an empty extDesc.
                SetSystemOption("greeting", 1, "", greeting.Text, null);
                SetSystemOption("subtitle", 1, "", subtitle.Text, null);
                SetSystemOption("showCamera", 1, captureImage.Checked.ToString(), "", null);
                SetSystemOption("employeeList", 1, employeeList.Checked.ToString(), "", null);
                // Bytes are written only when an upload was confirmed on this page and they are
                // still in session; a removal nulls the session bytes, so a remove that follows an
                // upload wins.
                if (Session["imageData"] != null && ViewState["didUpload"] != null)
                {
                    SetSystemOption("wallpaper", 1, "", "", (Byte[])Session["imageData"]);
                }
                // updateImage_Click clears this flag, so an upload made after a removal is not
                // overwritten with a null image.
                if (ViewState["removeWallpaper"] != null)
                {
                    SetSystemOption("wallpaper", 1, "", "", null);
                }
                ShowActionMessage("Mobile Kiosk Settings have been saved");
                // Drops the pending bytes before reloading; LoadSettings puts the stored wallpaper
                // back into the session if one exists.
                Session.Remove("imageData");
                LoadSettings();
            }
            catch (Exception ex)
            {
                ThrowException(new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message)));
            }
        }

        /// <summary>
        /// A LutItemID of 0 from GetItem means no row exists, so a new row gets its table ID, name
        /// and status here, while an existing row keeps its status. Value, extDesc and data are
        /// always overwritten, so passing null data clears any stored bytes.
        /// </summary>
        private void SetSystemOption(string optionName, int itemStatus, string itemValue, string extDesc, Byte[] data)
        {
            try
            {
                LookupTable rem = new LookupTable();
                rem.PrimaryConnect = dbConnector.GetConnectionString();
                GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.LookupTableModel item = rem.GetItem(LUTTableID.CheckInKiosk, optionName);
                if (item.LutItemID == 0)
                {
                    item.LutTableID = (int)LUTTableID.CheckInKiosk;
                    item.ItemName = optionName;
                    item.ItemStatus = itemStatus;
                }
                item.ItemValue = itemValue;
                item.ExtDesc = extDesc;
                item.Data = data;
                rem.WriteLUTItem(item, 0);


            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Only marks the removal and shows the default image; nothing is written until the save.
        /// </summary>
        protected void cmdRemoveWallpaper_Click(object sender, EventArgs e)
        {
            try
            {
                Session["imageData"] = null;
                ViewState["removeWallpaper"] = true;
                lnkRemove.Visible = false;
                wallpaper.ImageUrl = "~/apps/gradient-retina-ipad.jpg";
                UpdatePanel1.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Returns the full server URL of the FileUploader handler, which is where the wallpaper
        /// bytes are put into Session["imageData"].
        /// </summary>
        public string FileUploadHandler()
        {
            try
            {
                return Common.GetQualifiedServerPath("admin/ws/FileUploader.ashx");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs after the upload handler has stored the bytes in session: it flags the upload for
        /// the save, cancels any pending removal and previews the image.
        /// </summary>
        protected void updateImage_Click(object sender, EventArgs e)
        {
            try
            {
                ViewState["didUpload"] = true;
                ViewState["removeWallpaper"] = null;
                lnkRemove.Visible = true;
                wallpaper.ImageUrl = "~/handlers/ImageRender.ashx?src=session&size=3&width=400&height=300";
                UpdatePanel1.Update();

            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void employeeList_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // The dialog appears only when the box becomes checked, not when it is cleared.
                if (employeeList.Checked)
                {
                    ShowDialogBox("Free-Form Option", "Please note that notifications are not sent when using the Free-Form text field for employee name.");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex); 
            }
        }
    }
}
