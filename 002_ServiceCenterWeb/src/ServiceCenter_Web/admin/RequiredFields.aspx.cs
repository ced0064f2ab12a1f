/*
 * Edits the per-field requirement settings for customer records, which are kept as one JSON list
 * in the ExtDesc of a single FieldRequirements lookup-table row. On the first request,
 * LoadRequiredFields deserializes that list and pushes each entry's condition, allow-NA flag and
 * hide flag into the drop-down and checkboxes matched to its field type. On save, cmdSave_Click
 * reads the controls back through AddRF, which parses each drop-down value into a condition enum.
 * It then serializes the whole list into ExtDesc and writes the row. The two sides share only the
 * serialized list, and load matches entries by their Field value, so the order of entries does not
 * matter.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Collections.Generic;

using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web.admin
{
	public partial class RequiredFields : PageBase_Admin
	{
		protected UpdatePanel UpdatePanel1;
		protected Label lblInternalCustomerID;
		/// <summary>
		/// Save parses these values with Enum.Parse, and load selects the item whose value is the
		/// condition's integer text, so each item's value has to be the integer of a
		/// FieldRequirementCondition member.
		/// </summary>
		protected DropDownList internalID, middleName, dob, ssn, address, city, state, zip;
		protected DropDownList phone, mobile, email;
		/// <summary>
		/// Scan ID has only a hide checkbox: it has no drop-down and no allow-NA box.
		/// </summary>
		protected CheckBox hideInternalCust, hideMiddle, hideDOB, hideSSN, hideAddress, hideCity, hideState, hideZip, hidePhone, hideMobile, hideEmail, hideScanID;
		/// <summary>
		/// These checkboxes carry each field's AllowNA flag; dboOO is the one paired with dob.
		/// </summary>
		protected CheckBox internalOO, middleNameOO, dboOO, ssnOO, addressOO, cityOO, stateOO, zipOO, phoneOO, mobileOO, emailOO;
		protected Button cmdSave;

		#region EventHandlers
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// Saved values are loaded only on the first request, so a postback keeps the
				// user's edits for cmdSave_Click to read instead of overwriting them with stored
				// values.
				if (!IsPostBack)
				{
					lblInternalCustomerID.Text = string.Format("{0} Number:", systemData.PersonDescriptor);
					LoadRequiredFields();
				}
			}
			catch(Exception ex) { ThrowException(ex); }
		}
		#endregion

		#region Page Methods
		private void LoadRequiredFields()
		{
			try
			{
				LookupTable objLUT = new LookupTable();
				objLUT.PrimaryConnect = this.dbConnector.GetConnectionString();

				// The settings live in one row fetched with an empty key; save reads the same row
				// before overwriting it.
				LookupTableModel savedFieldConfigs = objLUT.GetItem(LUTTableID.FieldRequirements, "");
				// When nothing has been saved, the controls keep the defaults from the page
				// markup.
				if(!string.IsNullOrEmpty(savedFieldConfigs.ExtDesc))
				{
					JavaScriptSerializer serializer = new JavaScriptSerializer();
					List<FieldRequirement> oo = serializer.Deserialize<List<FieldRequirement>>(savedFieldConfigs.ExtDesc);
					foreach (FieldRequirement fr in oo)
					{
						// These start as null so that an entry with no matching case, such as the
						// LicensePlate entry that save always writes, changes no control.
						DropDownList ctlConfig = null;
						CheckBox cbAllowNA = null;
						CheckBox cbHideField = null;

						switch (fr.Field)
						{
							case FieldRequirementType.InternalCustomerID:
								ctlConfig = internalID;
								cbAllowNA = internalOO;
								cbHideField = hideInternalCust;
								break;
							case FieldRequirementType.MiddleName:
								ctlConfig = middleName;
								cbAllowNA = middleNameOO;
								cbHideField = hideMiddle;
								break;
							case FieldRequirementType.DOB:
								ctlConfig = dob;
								cbAllowNA = dboOO;
								cbHideField = hideDOB;
								break;
							case FieldRequirementType.SSN:
								ctlConfig = ssn;
								cbAllowNA = ssnOO;
								cbHideField = hideSSN;
								break;
							case FieldRequirementType.Address:
								ctlConfig = address;
								cbAllowNA = addressOO;
								cbHideField = hideAddress;
								break;
							case FieldRequirementType.City:
								ctlConfig = city;
								cbAllowNA = cityOO;
								cbHideField = hideCity;
								break;
							case FieldRequirementType.State:
								ctlConfig = state;
								cbAllowNA = stateOO;
								cbHideField = hideState;
								break;
							case FieldRequirementType.Zip:
								ctlConfig = zip;
								cbAllowNA = zipOO;
								cbHideField = hideZip;
								break;
							case FieldRequirementType.Mobile:
								ctlConfig = mobile;
								cbAllowNA = mobileOO;
								cbHideField = hideMobile;
								break;
							case FieldRequirementType.Phone:
								ctlConfig = phone;
								cbAllowNA = phoneOO;
								cbHideField = hidePhone;
								break;
							case FieldRequirementType.Email:
								ctlConfig = email;
								cbAllowNA = emailOO;
								cbHideField = hideEmail;
								break;
							// Scan ID sets only its hide checkbox, so the two null checks below
							// skip its drop-down and allow-NA updates.
							case FieldRequirementType.ScanID:
								cbHideField = hideScanID;
								break;
						}

						// Make changes to the UI
						if (ctlConfig != null)
							SetDropDownListSelection(((int)fr.Condition).ToString(), ctlConfig);

						if (cbAllowNA != null)
							cbAllowNA.Checked = fr.AllowNA;

						if (cbHideField != null)
							cbHideField.Checked = fr.HideField;
					}
				}
			}
			catch(Exception ex)
			{
				// The failure is rethrown with a "Type.Method: message" prefix, for example
				// "ServiceCenter_Web.admin.RequiredFields.LoadRequiredFields: ..."; Page_Load then
				// hands it to ThrowException.
				throw new Exception(string.Format("{0}.{1}: {2}",
					System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
					System.Reflection.MethodBase.GetCurrentMethod().Name,
					ex.Message));
			}
		}

		protected void cmdSave_Click(object sender, EventArgs e)
		{
			try
			{
				LookupTable objLUT = new LookupTable();
				objLUT.PrimaryConnect = this.dbConnector.GetConnectionString();

				LookupTableModel ltm = objLUT.GetItem(LUTTableID.FieldRequirements, "");
				// A LutItemID of 0 is treated as no stored row, so a fresh model is built for the
				// FieldRequirements table with empty name and value and status 1.
				if (ltm.LutItemID == 0)
				{
					ltm = new LookupTableModel();
					ltm.LutTableID = (int)LUTTableID.FieldRequirements;
					ltm.ItemName = "";
					ltm.ItemValue = "";
					ltm.ItemStatus = 1;
				}

				// Thirteen entries are built in a fixed order that differs from the load switch;
				// that is harmless because load matches entries by field.
				List<FieldRequirement> oFieldRequirement = new List<FieldRequirement>();
				oFieldRequirement.Add(AddRF(FieldRequirementType.InternalCustomerID, internalID.SelectedItem.Value, internalOO.Checked, hideInternalCust.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.MiddleName, middleName.SelectedItem.Value, middleNameOO.Checked, hideMiddle.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.DOB, dob.SelectedItem.Value, dboOO.Checked, hideDOB.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.Address, address.SelectedItem.Value, addressOO.Checked, hideAddress.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.City, city.SelectedItem.Value, cityOO.Checked, hideCity.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.State, state.SelectedItem.Value, stateOO.Checked, hideState.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.Zip, zip.SelectedItem.Value, zipOO.Checked, hideZip.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.Email, email.SelectedItem.Value, emailOO.Checked, hideEmail.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.Phone, phone.SelectedItem.Value, phoneOO.Checked, hidePhone.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.Mobile, mobile.SelectedItem.Value, mobileOO.Checked, hideMobile.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.SSN, ssn.SelectedItem.Value, ssnOO.Checked, hideSSN.Checked));
				// The page has no condition or allow-NA control for Scan ID, so fixed values are
				// written for those.
				oFieldRequirement.Add(AddRF(FieldRequirementType.ScanID, "0", false, hideScanID.Checked));
				oFieldRequirement.Add(AddRF(FieldRequirementType.LicensePlate, "0", false, false)); // Default to not required, no allow NA, and does show

				JavaScriptSerializer serializer = new JavaScriptSerializer();
				// The entire list replaces ExtDesc, so any entry not built above is dropped from
				// the stored settings.
				ltm.ExtDesc = serializer.Serialize(oFieldRequirement);
				objLUT.WriteLUTItem(ltm, 0);

				ShowDialogBox("Changes Saved", "Field requirement changes have been saved.  All users must log out and back in for changes to take effect.");
			}
			catch(Exception ex) { ThrowException(ex); }       
		}

		/// <summary>
		/// Builds one FieldRequirement. Enum.Parse accepts a member name or numeric text such as
		/// "2", and it accepts a number that matches no member. Any other text throws; that error
		/// is rewrapped with this method's name and passed to cmdSave_Click's handler.
		/// </summary>
		private FieldRequirement AddRF(FieldRequirementType field, string condition, bool allowNA, bool hideField)
		{
			try
			{
				FieldRequirement fr = new FieldRequirement();
				fr.Field = field;
				fr.Condition = (FieldRequirementCondition)Enum.Parse(typeof(FieldRequirementCondition), condition);
				fr.AllowNA = allowNA;
				fr.HideField = hideField;
				return fr;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}: {2}",
					System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
					System.Reflection.MethodBase.GetCurrentMethod().Name,
					ex.Message));
			}
		}
		#endregion
	}
}
