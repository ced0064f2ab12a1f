/*
 * Lets an administrator list, create, edit and delete custom fields, each with a name, a target
 * screen, a type, required and enabled flags, and display options. Page_Load fills the screen and
 * type choices once and binds the grid through LoadFields, and one modal form inside
 * UpdatePanelField serves both create and edit. LoadField copies a stored CustomFieldDS into the
 * form and keeps it in ViewState under "fieldDS". cmdSubmit_Click writes the form back into that
 * object, or into a new one when none is stored, and ResetFields clears it. Drop-down choices are
 * edited one per line and stored joined by pipes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web.admin
{
    public partial class CustomFields : PageBase_Admin
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The option lists are added only on the first request; on postbacks their items come
            // back from view state, so adding them again would duplicate them.
            if (!IsPostBack)
            {
                LoadFields(0);

                // The placeholder has an empty value, which lstScreenChoice_SelectedIndexChanged
                // treats as no screen chosen.
                lstScreenChoice.Items.Add(new ListItem("---", ""));
                lstScreenChoice.Items.Add(new ListItem("Customer", ((int)ScreenTypeID.Customer).ToString()));
                // The form's "Kiosk and Web UI" choice stores the CheckIn value, which the grid
                // shows as All Check-In Screens.
                lstScreenChoice.Items.Add(new ListItem("Kiosk and Web UI", ((int)ScreenTypeID.CheckIn).ToString()));
                lstScreenChoice.Items.Add(new ListItem("Kiosk Only", ((int)ScreenTypeID.Kiosk).ToString()));
                lstScreenChoice.Items.Add(new ListItem("Web UI Only", ((int)ScreenTypeID.WebUI).ToString()));
                lstScreenChoice.SelectedIndex = 0;

                // Text Field is added first, so it is the type ResetFields selects by default.
                fieldType.Items.Add(new ListItem("Text Field", ((int)CustomFieldType.TextField).ToString()));
                fieldType.Items.Add(new ListItem("Email Field", ((int)CustomFieldType.EmailField).ToString()));
                fieldType.Items.Add(new ListItem("URL Field", ((int)CustomFieldType.URLField).ToString()));
                fieldType.Items.Add(new ListItem("U.S. Phone Number", ((int)CustomFieldType.PhoneNumberField).ToString()));
                fieldType.Items.Add(new ListItem("Drop-down List", ((int)CustomFieldType.DropDown).ToString()));
            }
        }

        /// <summary>
        /// Binds every field from the first table returned by GetFields(null), sorted by fieldName,
        /// at page pageIndex; failures propagate to the caller.
        /// </summary>
        private void LoadFields(int pageIndex)
        {
            RCustomField remote = new RCustomField();
            remote.PrimaryConnect = dbConnector.GetConnectionString();

            DataView data = remote.GetFields(null).Tables[0].DefaultView;
            data.Sort = "fieldName";
            
            lstFields.DataSource = data;
            lstFields.PageIndex = pageIndex;
            lstFields.DataBind();
        }

        protected void lstFields_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            LoadFields(e.NewPageIndex);
        }
        
        protected void lstFields_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // The comparison is upper-cased, so any casing of the pager's Page command is skipped;
            // that command's argument is not a row index.
            if (!e.CommandName.ToUpper().Equals("PAGE"))
            {
                int index = Convert.ToInt32(e.CommandArgument);
                // CommandArgument is the row's index on the current page, which maps through
                // DataKeys to the field's ID.
                int primaryKeyValue = Convert.ToInt32(lstFields.DataKeys[index].Value);

                switch (e.CommandName)
                {
                    case "editField":
                        LoadField(primaryKeyValue);
                        break;

                    case "deleteField":
                        DeleteField(primaryKeyValue);
                        break;
                }
            }

        }

        /// <summary>
        /// Success is announced once DeleteCustomField returns, and the grid then reloads at the
        /// current page; an exception from either step goes to ThrowException instead.
        /// </summary>
        private void DeleteField(int fieldID)
        {
            try
            {
                RCustomField remote = new RCustomField();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                remote.DeleteCustomField(fieldID);
                ShowActionMessage("Field removed");

                LoadFields(lstFields.PageIndex);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }
        
        protected void lstFields_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Since we now have an enum, this is used for displayable names
                // use a switch statement
                ScreenTypeID screenType = (ScreenTypeID)Enum.Parse(typeof(ScreenTypeID), GetGridDataValue(e, "screenID").ToString());
                string screenName = "";
                switch (screenType)
                {
                    case ScreenTypeID.CheckIn:
                        screenName = "All Check-In Screens";
                        break;
                    case ScreenTypeID.Kiosk:
                        screenName = "Kiosk";
                        break;
                    case ScreenTypeID.Mobile:
                        screenName = "Mobile";
                        break;
                    case ScreenTypeID.WebUI:
                        screenName = "Web UI";
                        break;
                    case ScreenTypeID.WorkRecord:
                        screenName = "Work Record";
                        break;
                    case ScreenTypeID.Customer:
                        screenName = "Customer";
                        break;
                    // Screen values outside the cases above leave column 1 blank.
                    default:
                        screenName = "";
                        break;
                }
                // Column 1 shows the display name in place of the raw screenID; for example, a
                // stored Kiosk value shows "Kiosk".
                e.Row.Cells[1].Text = screenName;

                // The first control in column 3 is the delete button. The confirm warns that saved
                // data for the field is removed too, and cancelling it stops the postback.
                WebControl deleteButton = (WebControl)e.Row.Cells[3].Controls[0];
                deleteButton.Attributes.Add("onclick", "return confirm('Removing this field will also remove its data associated with previous requests.  THIS DATA IS NOT RECOVERABLE!  Are you sure you want to do this?');");

                PageMaster master = (PageMaster)Master;
            }
        }

        #region Create/Edit Fields

        /// <summary>
        /// Returns the modal to its create defaults: empty name, placeholder screen, not required,
        /// enabled, Text Field type with the choices box hidden, and no display options checked.
        /// </summary>
        private void ResetFields()
        {
            fieldName.Text = "";
            lstScreenChoice.ClearSelection();
            lstScreenChoice.SelectedIndex = 0;
            isRequired.Checked = false;
            enabled.Checked = true;
            ddList.Text = "";
            Label3.Visible = false;
            ddList.Visible = false;
            fieldType.ClearSelection();
            fieldType.SelectedIndex = 0;
            showIn.ClearSelection();

            UpdatePanelField.Update();

            // Clearing the stored field makes the next submit create a new one.
            ViewState["fieldDS"] = null;
        }

        protected void lnkCancel_Click(object sender, EventArgs e)
        {
            ResetFields();
            CloseModal("custom-field");
        }

        protected void cmdCreate_Click(object sender, EventArgs e)
        {
            OpenModal("custom-field");
            SetAjaxFocus(fieldName);
        }

        private void LoadField(int fieldID)
        {
            try
            {
                RCustomField remote = new RCustomField();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                CustomFieldDS dataStruct = remote.GetField(fieldID);

                fieldName.Text = dataStruct.FieldName;
                SetDropDownListSelection(((int)dataStruct.ScreenID).ToString(), lstScreenChoice);
                isRequired.Checked = dataStruct.IsRequired;
                enabled.Checked = dataStruct.Enabled;

                if (dataStruct.FieldType == CustomFieldType.DropDown)
                {
                    // Stored choices are joined by pipes, and replacing each pipe with a newline
                    // puts one choice per line; for example, "Red|Blue" becomes two lines.
                    ddList.Text = dataStruct.FieldValue.FieldValues.Replace("|", "\n");
                    Label3.Visible = true;
                    ddList.Visible = true;
                }

                // ChangeFieldType then shows or hides the choices box, its label and
                // RequiredFieldValidator2 based on the selected type.
                SetDropDownListSelection((int)dataStruct.FieldType, fieldType);
                ChangeFieldType();

                // showIn items are positional: 0 is the pending list, 1 is service and 2 is
                // QMonitor, the same order cmdSubmit_Click reads back. Items are only checked
                // here, never unchecked, so the list relies on ResetFields having cleared it.
                if (dataStruct.FieldValue.ShowInPendingList) showIn.Items[0].Selected = true;
                if (dataStruct.FieldValue.ShowInService) showIn.Items[1].Selected = true;
                if (dataStruct.FieldValue.ShowInQMonitor) showIn.Items[2].Selected = true;

                SetAjaxFocus(fieldName);
                OpenModal("custom-field");

                // Kept so cmdSubmit_Click updates this field; storing it in view state requires
                // CustomFieldDS to be serializable.
                ViewState["fieldDS"] = dataStruct;

                UpdatePanelField.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void cmdSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                CustomFieldDS dataStruct;

                if (ViewState["fieldDS"] != null)
                {
                    dataStruct = (CustomFieldDS)ViewState["fieldDS"];
                }
                else
                {
                    dataStruct = new CustomFieldDS();
                }

                RCustomField remote = new RCustomField();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                dataStruct.FieldName = fieldName.Text;
                dataStruct.ScreenID = (ScreenTypeID)Enum.Parse(typeof(ScreenTypeID), lstScreenChoice.SelectedItem.Value);
                dataStruct.IsRequired = isRequired.Checked;
                dataStruct.Enabled = enabled.Checked; 
                dataStruct.FieldType = (CustomFieldType)Enum.Parse(typeof(CustomFieldType), fieldType.SelectedItem.Value);

                // A fresh CustomFieldValue replaces the stored one, so its flags come only from
                // the current checkboxes and FieldValues stays empty for any type other than
                // drop-down.
                CustomFieldValue fieldValue = new CustomFieldValue();
                fieldValue.FieldValues = "";
                if (dataStruct.FieldType == CustomFieldType.DropDown)
                {
                    string ddField = ddList.Text.Trim();
                    if (!String.IsNullOrEmpty(ddField))
                    {
                        // Carriage returns are dropped before newlines become pipes, so
                        // "Red\r\nBlue" is stored as "Red|Blue"; an empty line between choices
                        // gives an empty entry, as in "Red||Blue".
                        fieldValue.FieldValues = ddField.Replace("\r", "").Replace("\n", "|");
                    }
                }

                if (showIn.Items[0].Selected) fieldValue.ShowInPendingList = true;
                if (showIn.Items[1].Selected) fieldValue.ShowInService = true;
                if (showIn.Items[2].Selected) fieldValue.ShowInQMonitor = true;
                dataStruct.FieldValue = fieldValue; 


                // When the write returns false the form stays open with its values so the user can
                // try again.
                bool retVal = remote.WriteCustomField(dataStruct);
                if (retVal)
                {
                    ShowActionMessage("Custom field saved");
                    ResetFields();
                    CloseModal("custom-field");
                    LoadFields(lstFields.PageIndex);
                }
                else
                {
                    ShowDialogBox("Error", "Could not save custom field.");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

        }

        protected void fieldType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                ChangeFieldType();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Shows the choices box, its label and its required validator only for the Drop-down List
        /// type, and hides them for every other type.
        /// </summary>
        private void ChangeFieldType()
        {
            try
            {
                CustomFieldType ddType = (CustomFieldType)Enum.Parse(typeof(CustomFieldType), fieldType.SelectedItem.Value);
                if (ddType == CustomFieldType.DropDown)
                {
                    Label3.Visible = true;
                    ddList.Visible = true;
                    RequiredFieldValidator2.Visible = true;
                }
                else
                {
                    Label3.Visible = false;
                    ddList.Visible = false;
                    RequiredFieldValidator2.Visible = false;
                }

                UpdatePanelField.Update();
            }
            catch (Exception ex)
            {
                // Rewraps the failure with the class and method names and the message, without the
                // stack trace; fieldType_SelectedIndexChanged and LoadField pass the result on to
                // ThrowException.
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
            System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }

        }

        /// <summary>
        /// Display options are disabled and unchecked for the Customer screen; any other choice,
        /// including the empty placeholder, enables them again.
        /// </summary>
        protected void lstScreenChoice_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string choice = lstScreenChoice.SelectedItem.Value;
                showIn.Enabled = true;
                if (!String.IsNullOrEmpty(choice))
                {
                    ScreenTypeID screenID = (ScreenTypeID)Enum.Parse(typeof(ScreenTypeID), choice);
                    if (screenID == ScreenTypeID.Customer)
                    {
                        showIn.Enabled = false;
                        showIn.ClearSelection();
                    }
                }

                UpdatePanelField.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
        #endregion

    }
}
