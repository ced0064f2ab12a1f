/*
 * Drives an admin form that turns one raw card string (the wedge input) into a stored card
 * profile. FSCardCapture.InitProfile splits the string into card fields using the delimiter and
 * field-join lines. Each of nine targets (first name through internal) gets its own source list,
 * position and length lists, match checkbox, pad-ignore box and highlight label. The handlers use
 * the sending control's ID to find that target's companion controls, then redraw the highlight. An
 * edited profile is kept in ViewState["cardProfile"] between LoadProfile and saveProfile_Click,
 * and each source list keeps an "Ignore" item at index 0, which every "SelectedIndex > 0" test
 * relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.Common;

namespace ServiceCenter_Web.admin
{
	public partial class CardCaptureProfile : PageBase_Admin
	{
		/// <summary>
		/// Loads an existing profile only on the first request; postbacks keep the control state
		/// and ViewState that LoadProfile set up.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				if (!IsPostBack)
				{
					//check to see if there is a profile id in the query string
					string qsID = GetQueryStringValue("id");
					// With no id the form stays blank, so a save creates a new CardProfile instead
					// of updating a loaded one.
					if (!string.IsNullOrEmpty(qsID))
					{
						// A non-numeric id makes Convert.ToInt32 throw, and the catch below passes
						// that to ThrowException.
						LoadProfile(Convert.ToInt32(qsID));
					}
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}
		
		/// <summary>
		/// Fills the whole form from a stored profile: the text boxes first, then the parsed card
		/// fields, then each saved mapping. The mapping lists can only be selected after
		/// LoadCardFields has rebuilt them from the template.
		/// </summary>
		private void LoadProfile(int id)
		{
			try
			{
				FSCardCapture fsc = new FSCardCapture();
				fsc.PrimaryConnect = dbConnector.GetConnectionString();
				// The connection string has to be set before GetProfile, because this object reads
				// from the database.
				CardProfile cp = fsc.GetProfile(id);
				if (cp != null)
				{
					// Kept in ViewState so saveProfile_Click changes this same object and keeps
					// whatever else it carries, instead of building a new one.
					this.ViewState["cardProfile"] = cp;
					//load profile info
					name.Text = cp.Name;
					delim.Text = cp.Delimiter;
					wedgeInput.Text = cp.CardTemplate;

					StringBuilder joins = new StringBuilder();
					// Empty join lines are dropped, and each kept line goes on its own row in the
					// multi-line box.
					foreach (var line in cp.FieldJoins)
					{
						if (!string.IsNullOrEmpty(line))
						{
							joins.AppendLine(line);
						}
					}
					// Trims the line break that AppendLine adds after the last entry, so the box
					// does not end with a blank row that would be saved again.
					fieldJoins.Text = joins.ToString().TrimEnd('\r', '\n');
					//break out the wedge data to show the card fields
					FSCardCapture fscc = new FSCardCapture();
					// This second instance gets no connection string. It only parses the stored
					// template with the stored delimiter and joins, the same way
					// doWedgeCapture_Click parses new input.
					fscc.Profile = new CardProfile();
					fscc.Profile.Delimiter = cp.Delimiter;
					fscc.Profile.FieldJoins = cp.FieldJoins;
					// If the template no longer parses, the text fields stay filled but the
					// mapping panel is not shown and Save is not enabled.
					bool init = fscc.InitProfile(cp.CardTemplate);
					if (init)
					{
						DataMappingPanel.Visible = true;
						saveProfile.Enabled = true;
						LoadCardFields(fscc);
						// Restores each saved mapping onto the controls of its field type.
						foreach (var field in cp.CardFields)
						{
							int p = field.Position;
							int l = field.Length;
							DropDownList ddlFrom = null;
							DropDownList ddlPos = null;
							DropDownList ddlLen = null;
							Label lblView = null;
							CheckBox matchOn = null;
							TextBox ignoreChar = null;
							switch (field.Type)
							{
								case FieldType.FirstName:
									ddlFrom = mapFN;
									ddlPos = FNPos;
									ddlLen = FNLength;
									lblView = FNVisualMap;
									matchOn = matchFN;
									ignoreChar = fnIgnore;
									break;
								case FieldType.LastName:
									ddlFrom = mapLN;
									ddlPos = LNPos;
									ddlLen = LNLen;
									lblView = LNVisualMap;
									matchOn = matchLN;
									ignoreChar = lnIgnore;
									break;
								case FieldType.Address:
									ddlFrom = mapAddress1;
									ddlPos = Address1Pos;
									ddlLen = Address1Len;
									lblView = Address1Visual;
									matchOn = matchAddress1;
									ignoreChar = address1Ignore;
									break;
								// Address2 has no controls on this form, so all references stay
								// null and the check below skips the field. Any type not listed
								// here is skipped the same way.
								case FieldType.Address2:
									break;
								case FieldType.City:
									ddlFrom = mapCity;
									ddlPos = CityPos;
									ddlLen = CityLen;
									lblView = CityVisual;
									matchOn = matchCity;
									ignoreChar = cityIgnore;
									break;
								case FieldType.State:
									ddlFrom = mapState;
									ddlPos = StatePos;
									ddlLen = StateLen;
									lblView = StateVisual;
									matchOn = matchState;
									ignoreChar = ignoreState;
									break;
								case FieldType.Zip:
									ddlFrom = mapZip;
									ddlPos = ZipPos;
									ddlLen = ZipLen;
									lblView = ZipVisual;
									matchOn = matchZip;
									ignoreChar = ignoreZip;
									break;
								case FieldType.Phone:
									ddlFrom = mapPhone;
									ddlPos = PhonePos;
									ddlLen = PhoneLen;
									lblView = PhoneVisual;
									matchOn = matchPhone;
									ignoreChar = ignorePhone;
									break;
								case FieldType.Internal:
									ddlFrom = mapInternal;
									ddlPos = InternalPos;
									ddlLen = InternalLen;
									lblView = InternalVisual;
									matchOn = matchInternal;
									ignoreChar = ignoreUnique;
									break;
								case FieldType.AccountNumber:
									ddlFrom = mapAccountNumber;
									ddlPos = AccountPos;
									ddlLen = AccountLen;
									lblView = AccountVisual;
									matchOn = matchAccount;
									ignoreChar = ignoreAcct;
									break;
							}
							if (ddlFrom != null && ddlPos != null && ddlLen != null && lblView != null)
							{
								// The order matters: selecting the source item supplies the text
								// whose length LoadPosAndLength needs, and only then do the
								// position and length lists contain p and l to select.
								SetDropDownListSelection(field.Index, ddlFrom);
								LoadPosAndLength(ddlFrom.SelectedItem.Text, ddlPos, ddlLen);
								SetDropDownListSelection(p, ddlPos);
								SetDropDownListSelection(l, ddlLen);
								matchOn.Checked = field.MatchOn;
								ignoreChar.Text = field.IgnorePaddedChar;
								// The highlight uses the restored ignore text, so leading pad
								// characters are trimmed exactly as they were when the profile was
								// saved.
								HighlightView(lblView, ddlFrom.SelectedItem.Text, p, l, ignoreChar.Text);
							}
						}
					}
				}
				else
				{
					// Passes CardCapture.aspx to the dialog along with the message when no profile
					// is found for the id.
					ShowDialogBox("Error", "Could not load card profile", "CardCapture.aspx");
				}
			}
			catch (Exception ex)
			{
				// Rethrows with the declaring type, the method name, the original message and the
				// stack trace folded into a single message string.
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		//capture wedge data and start setting up profile
		protected void doWedgeCapture_Click(object sender, EventArgs e)
		{
			try
			{
				// An empty box means nothing was read, so no parse is attempted.
				if (!string.IsNullOrEmpty(wedgeInput.Text))
				{
					FSCardCapture fscc = new FSCardCapture();
					fscc.Profile = new CardProfile();
					fscc.Profile.Delimiter = delim.Text;
					// Splits on '\n' only, so a line ending in "\r\n" keeps its '\r' and empty
					// lines stay in the list. saveProfile_Click instead splits on both characters
					// and drops empty entries.
					fscc.Profile.FieldJoins = fieldJoins.Text.Split('\n').ToList();
					log.Debug(fieldJoins.Text.Split('\n'));
					// InitProfile fills fscc.Profile.CardFields from the raw string, and
					// LoadCardFields reads that list below.
					bool init = fscc.InitProfile(wedgeInput.Text);
					if (init)
					{
						DataMappingPanel.Visible = true;
						// The profile panel is refreshed before the mapping lists are filled, and
						// the mapping panel after, so both partial regions redraw with the new
						// state.
						UpdateProfile.Update();
						LoadCardFields(fscc);
						UpdatePanelMap.Update();
						saveProfile.Enabled = true;
					}
					else
					{
						ShowDialogBox("Parse Error", "Could not parse the card input.  Please try again.");
					}
				}
				else
				{
					ShowDialogBox("No Data", "Card could not be read or no data was contained on the card");
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// Empties a list completely, selection and items both, so reloaded card fields never mix
		/// with those from an earlier parse.
		/// </summary>
		private void ResetCardField(DropDownList list)
		{
			try
			{
				list.ClearSelection();
				list.Items.Clear();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Rebuilds all nine source lists from the parsed fields. Every list gets the same items in
		/// the same order, so a field index means the same item in each list.
		/// </summary>
		private void LoadCardFields(FSCardCapture cc)
		{
			try
			{
				int itemCount = cc.Profile.CardFields.Count;
				ResetCardField(mapFN);
				ResetCardField(mapLN);
				ResetCardField(mapAddress1);
				ResetCardField(mapCity);
				ResetCardField(mapState);
				ResetCardField(mapZip);
				ResetCardField(mapPhone);
				ResetCardField(mapAccountNumber);
				ResetCardField(mapInternal);

				// "Ignore" must stay at index 0. MapFieldChanged and saveProfile_Click treat
				// SelectedIndex 0 as unmapped and anything above it as a real field.
				mapFN.Items.Add(new ListItem("Ignore", "-1"));
				mapLN.Items.Add(new ListItem("Ignore", "-1"));
				mapAddress1.Items.Add(new ListItem("Ignore", "-1"));
				mapCity.Items.Add(new ListItem("Ignore", "-1"));
				mapState.Items.Add(new ListItem("Ignore", "-1"));
				mapZip.Items.Add(new ListItem("Ignore", "-1"));
				mapPhone.Items.Add(new ListItem("Ignore", "-1"));
				mapAccountNumber.Items.Add(new ListItem("Ignore", "-1"));
				mapInternal.Items.Add(new ListItem("Ignore", "-1"));
				// Each item shows the field's data and carries its Index as a string. AddCardField
				// later reads that value back as CardField.Index.
				foreach (var cardField in cc.Profile.CardFields)
				{
					log.DebugFormat("Index {0} Data {1}", cardField.Index, cardField.Data);
					mapFN.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
					mapLN.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
					mapAddress1.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
					mapCity.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
					mapState.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
					mapZip.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
					mapPhone.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
					mapAccountNumber.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
					mapInternal.Items.Add(Common.GenerateListItem(cardField.Data, cardField.Index.ToString()));
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Handles a change of source list: it finds that target's controls, rebuilds the position
		/// and length lists, and highlights the whole chosen value.
		/// </summary>
		protected void MapFieldChanged(object sender, EventArgs e)
		{
			try
			{
				DropDownList ddl = (DropDownList)sender;
				DropDownList ddlPos = null;
				DropDownList ddlLen = null;
				Label lblView = null;
				TextBox ignoreChar = null;
				// Only the listed IDs set the companion controls. "mapAddress2" leaves them all
				// null.
				switch (ddl.ID)
				{
					case "mapFN":
						ddlPos = FNPos;
						ddlLen = FNLength;
						lblView = FNVisualMap;
						ignoreChar = fnIgnore;
						break;
					case "mapLN":
						ddlPos = LNPos;
						ddlLen = LNLen;
						lblView = LNVisualMap;
						ignoreChar = lnIgnore;
						break;
					case "mapAddress1":
						ddlPos = Address1Pos;
						ddlLen = Address1Len;
						lblView = Address1Visual;
						ignoreChar = address1Ignore;
						break;
					case "mapAddress2":
						break;
					case "mapCity":
						ddlPos = CityPos;
						ddlLen = CityLen;
						lblView = CityVisual;
						ignoreChar = cityIgnore;
						break;
					case "mapState":
						ddlPos = StatePos;
						ddlLen = StateLen;
						lblView = StateVisual;
						ignoreChar = ignoreState;
						break;
					case "mapZip":
						ddlPos = ZipPos;
						ddlLen = ZipLen;
						lblView = ZipVisual;
						ignoreChar = ignoreZip;
						break;
					case "mapPhone":
						ddlPos = PhonePos;
						ddlLen = PhoneLen;
						lblView = PhoneVisual;
						ignoreChar = ignorePhone;
						break;
					case "mapAccountNumber":
						ddlPos = AccountPos;
						ddlLen = AccountLen;
						lblView = AccountVisual;
						ignoreChar = ignoreAcct;
						break;
					case "mapInternal":
						ddlPos = InternalPos;
						ddlLen = InternalLen;
						lblView = InternalVisual;
						ignoreChar = ignoreUnique;
						break;
				}

				// SelectedIndex 0 is the "Ignore" item added by LoadCardFields.
				if (ddl.SelectedIndex > 0)
				{
					//selected index is not "Ignore"
					//show the selected text and populate Pos and Len drop downs
					lblView.Text = HttpUtility.HtmlEncode(ddl.SelectedItem.Text);
					LoadPosAndLength(ddl.SelectedItem.Text, ddlPos, ddlLen);
					// Position 0 with length 0 highlights the whole value. For "SMITH", no
					// character meets crLen - 0 == 0, so the span opens at 'S' and closes at the
					// last character through the crLen == arr.Count test.
					HighlightView(lblView, ddl.SelectedItem.Text, 0, 0, ignoreChar.Text);
				}
				else
				{
					//selected index is "Ignore"
					lblView.Text = "";
					ddlPos.Items.Clear();
					ddlPos.ClearSelection();
					ddlLen.Items.Clear();
					ddlLen.ClearSelection();
					// Single placeholder items keep both lists selectable. Length value 0 is the
					// same "to the end" value that LoadPosAndLength labels "EOL".
					ddlPos.Items.Add(new ListItem("0", "0"));
					ddlLen.Items.Add(new ListItem("All", "0"));
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// Redraws the highlight after the start position changes, using the length currently
		/// selected in the paired list.
		/// </summary>
		protected void PositionChange(object sender, EventArgs e)
		{
			try
			{
				DropDownList ddl = (DropDownList)sender;
				DropDownList ddlLen = null;
				Label lblView = null;
				DropDownList ddlFrom = null;
				TextBox ignoreChar = null;
				switch (ddl.ID)
				{
					case "FNPos":
						lblView = FNVisualMap;
						ddlLen = FNLength;
						ddlFrom = mapFN;
						ignoreChar = fnIgnore;
						break;
					case "LNPos":
						lblView = LNVisualMap;
						ddlLen = LNLen;
						ddlFrom = mapLN;
						ignoreChar = lnIgnore;
						break;
					case "Address1Pos":
						lblView = Address1Visual;
						ddlLen = Address1Len;
						ddlFrom = mapAddress1;
						ignoreChar = address1Ignore;
						break;
					case "Address2Pos":
						break;
					case "CityPos":
						lblView = CityVisual;
						ddlLen = CityLen;
						ddlFrom = mapCity;
						ignoreChar = cityIgnore;
						break;
					case "StatePos":
						lblView = StateVisual;
						ddlLen = StateLen;
						ddlFrom = mapState;
						ignoreChar = ignoreState;
						break;
					case "ZipPos":
						lblView = ZipVisual;
						ddlLen = ZipLen;
						ddlFrom = mapZip;
						ignoreChar = ignoreZip;
						break;
					case "PhonePos":
						lblView = PhoneVisual;
						ddlLen = PhoneLen;
						ddlFrom = mapPhone;
						ignoreChar = ignorePhone;
						break;
					case "AccountPos":
						lblView = AccountVisual;
						ddlLen = AccountLen;
						ddlFrom = mapAccountNumber;
						ignoreChar = ignoreAcct;
						break;
					case "InternalPos":
						lblView = InternalVisual;
						ddlLen = InternalLen;
						ddlFrom = mapInternal;
						ignoreChar = ignoreUnique;
						break;

				}
				// "Address2Pos" matches no controls, so it leaves these null and nothing is
				// redrawn.
				if (lblView != null && ddlLen != null)
				{
					HighlightView(lblView, ddlFrom.SelectedItem.Text, Convert.ToInt32(ddl.SelectedItem.Value), Convert.ToInt32(ddlLen.SelectedItem.Value), ignoreChar.Text);
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// The same as PositionChange with the roles reversed: the new length is read from the
		/// sender and the position from the paired list.
		/// </summary>
		protected void LengthChange(object sender, EventArgs e)
		{
			try
			{
				DropDownList ddl = (DropDownList)sender;
				DropDownList ddlPos = null;
				Label lblView = null;
				DropDownList ddlFrom = null;
				TextBox ignoreChar = null;

				switch (ddl.ID)
				{
					case "FNLength":
						lblView = FNVisualMap;
						ddlPos = FNPos;
						ddlFrom = mapFN;
						ignoreChar = fnIgnore;
						break;
					case "LNLen":
						lblView = LNVisualMap;
						ddlPos = LNPos;
						ddlFrom = mapLN;
						ignoreChar = lnIgnore;
						break;
					case "Address1Len":
						lblView = Address1Visual;
						ddlPos = Address1Pos;
						ddlFrom = mapAddress1;
						ignoreChar = address1Ignore;
						break;
					case "Address2Len":
						break;
					case "CityLen":
						lblView = CityVisual;
						ddlPos = CityPos;
						ddlFrom = mapCity;
						ignoreChar = cityIgnore;
						break;
					case "StateLen":
						lblView = StateVisual;
						ddlPos = StatePos;
						ddlFrom = mapState;
						ignoreChar = ignoreState;
						break;
					case "ZipLen":
						lblView = ZipVisual;
						ddlPos = ZipPos;
						ddlFrom = mapZip;
						ignoreChar = ignoreZip;
						break;
					case "PhoneLen":
						lblView = PhoneVisual;
						ddlPos = PhonePos;
						ddlFrom = mapPhone;
						ignoreChar = ignorePhone;
						break;
					case "AccountLen":
						lblView = AccountVisual;
						ddlPos = AccountPos;
						ddlFrom = mapAccountNumber;
						ignoreChar = ignoreAcct;
						break;
					case "InternalLen":
						lblView = InternalVisual;
						ddlPos = InternalPos;
						ddlFrom = mapInternal;
						ignoreChar = ignoreUnique;
						break;
				}
				if (lblView != null && ddlPos != null)
				{
					// Both values are parsed from item values, so "EOL"/"All" arrive as 0 and mean
					// "to the end".
					HighlightView(lblView, ddlFrom.SelectedItem.Text, Convert.ToInt32(ddlPos.SelectedItem.Value), Convert.ToInt32(ddl.SelectedItem.Value), ignoreChar.Text);
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// Renders the value into the label as HTML, with the chosen run wrapped in a red-on-yellow
		/// span. Position counts from the start of the text after leading pad characters are
		/// trimmed, and length 0 runs to the last character.
		/// </summary>
		private void HighlightView(Label view, string text, int position, int length, string ignoreChar)
		{
			try
			{
				log.DebugFormat("Text: {0}, position:  {1},  length {2}", text, position, length);
				//also trim the ignore chars before processing
				if (!string.IsNullOrEmpty(ignoreChar))
				{
					// Only the first character of the ignore box counts, and only leading copies
					// of it are removed.
					char cIgnore = ignoreChar.ToCharArray()[0];
					text = text.TrimStart(cIgnore);
					// Length is clamped to the trimmed text. For example, "00123" with ignore "0"
					// becomes "123", and a length of 5 becomes 3.
					if (length > text.Length) length = text.Length;
				}
				//spit out text into array for walking the string
				var arr = text.Select(c => c.ToString()).ToList();
				//modify string for the desired index
				StringBuilder markup = new StringBuilder();
				int curPos = 0;
				int crLen = 1;
				bool start = false;
				bool end = false;
				foreach (var s in arr)
				{
					// If position is at or past the end of the text, this never matches and no
					// span is written.
					if (curPos == position)
					{
						start = true;
						markup.Append("<span style=\"color:red;background-color:yellow\">");
					}
					// Each character is encoded on its own, while the span tags are appended raw,
					// so the label renders the highlight but not any markup read from the card.
					markup.Append(HttpUtility.HtmlEncode(s));
					// crLen is the 1-based count of characters written so far, so crLen - position
					// == length marks the run's last character. For "JOHN" with position 2 and
					// length 2, the span opens before 'H', and at 'N' crLen is 4, 4 - 2 == 2, so
					// it closes to give JO<span>HN</span>.
					if ((crLen - position == length || crLen == arr.Count) && start)
					{
						end = true;
						markup.Append("</span>");
					}
					curPos++;
					crLen++;
				}
				// Guarantees a closing tag for any span that was opened but not yet closed.
				if (start && !end)
					markup.Append("</span>");
				log.Debug(markup.ToString());
				view.Text = markup.ToString();
				UpdatePanelMap.Update(); //must do this after view has been set or else view wont be updated in the screen
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Builds positions 0..n-1 and lengths 1..n from the chosen value, with "EOL" (value 0)
		/// first in the length list. For "SMITH" that gives positions 0–4 and lengths EOL, 1–5.
		/// </summary>
		private void LoadPosAndLength(string value, DropDownList position, DropDownList length)
		{
			try
			{
				position.Items.Clear();
				position.ClearSelection();
				length.Items.Clear();
				length.ClearSelection();
				length.Items.Add(new ListItem("EOL", "0"));
				for (int i = 0; i < value.Length; i++)
				{
					// A ListItem built from text alone uses that text as its value, so the value
					// parses back to the number i.
					position.Items.Add(new ListItem(i.ToString()));
				}
				for (int i = 1; i <= value.Length; i++)
				{
					length.Items.Add(new ListItem(i.ToString()));
				}
				UpdatePanelMap.Update();//update panel anytime the positions and lengths are loaded
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		//save the profile to db
		protected void saveProfile_Click(object sender, EventArgs e)
		{
			try
			{
				//gather profile stuff
				CardProfile cp = (CardProfile)this.ViewState["cardProfile"];
				// Editing keeps the object stored by LoadProfile. With no id, a new profile is
				// built from the form alone.
				if (cp == null) cp = new CardProfile();
				cp.Name = name.Text;
				cp.Delimiter = delim.Text;
				List<string> joins = new List<string>();
				// Splitting on both '\r' and '\n' and then dropping empty entries stores each join
				// once, with no blank entries from "\r\n" endings.
				string[] lines = fieldJoins.Text.Split(new char[] { '\r', '\n' });
				foreach (var line in lines)
				{
					if (!string.IsNullOrEmpty(line))
					{
						joins.Add(line);
					}
				}
				cp.FieldJoins = joins;
				cp.CardTemplate = wedgeInput.Text;
				// The field list is always rebuilt from the current controls, so any mapping now
				// set to "Ignore" is removed from the saved profile.
				cp.CardFields = new List<CardField>();
				// Only targets whose source is not "Ignore" (index 0) are saved.
				if (mapFN.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.FirstName, mapFN, FNPos, FNLength, matchFN, fnIgnore));
				if (mapLN.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.LastName, mapLN, LNPos, LNLen, matchLN, lnIgnore));
				if (mapAddress1.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.Address, mapAddress1, Address1Pos, Address1Len, matchAddress1, address1Ignore));
				if (mapCity.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.City, mapCity, CityPos, CityLen, matchCity, cityIgnore));
				if (mapState.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.State, mapState, StatePos, StateLen, matchState, ignoreState));
				if (mapZip.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.Zip, mapZip, ZipPos, ZipLen, matchZip, ignoreZip));
				if (mapPhone.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.Phone, mapPhone, PhonePos, PhoneLen, matchPhone, ignorePhone));
				if (mapAccountNumber.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.AccountNumber, mapAccountNumber, AccountPos, AccountLen, matchAccount, ignoreAcct));
				if (mapInternal.SelectedIndex > 0) cp.CardFields.Add(AddCardField(FieldType.Internal, mapInternal, InternalPos, InternalLen, matchInternal, ignoreUnique));

				FSCardCapture fscc = new FSCardCapture();
				fscc.PrimaryConnect = dbConnector.GetConnectionString();
				// Success is judged only by WriteProfile returning a number above zero.
				int x = fscc.WriteProfile(cp);
				if (x > 0)
				{
					ShowDialogBox("Card Profile Saved", "Data has been saved.", "CardCapture.aspx");
				}
				else
				{
					ShowDialogBox("Error", "Could not save data.  Please try again.");
				}

			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}


		/// <summary>
		/// Copies one target's current selections into a CardField. Index is the card field's index
		/// from the list value, Data is the sample text shown, and Length 0 means "to the end".
		/// </summary>
		private CardField AddCardField(FieldType fieldType, DropDownList mapList, DropDownList posList, DropDownList lenList, CheckBox matchOn, TextBox ignoreChar)
		{
			try
			{
				CardField cf = new CardField();
				cf.Type = fieldType;
				cf.Index = Convert.ToInt32(mapList.SelectedItem.Value);
				cf.Data = mapList.SelectedItem.Text;
				cf.Position = Convert.ToInt32(posList.SelectedItem.Value);
				cf.Length = Convert.ToInt32(lenList.SelectedItem.Value);
				cf.MatchOn = matchOn.Checked;
				cf.IgnorePaddedChar = ignoreChar.Text;
				return cf;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace)); 
			}
		}

		//fires when the ignore text boxes change for removing ignored characters
		protected void Ignore_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// The handler is shared by every ignore box, and the sender's ID picks which
				// target to redraw.
				TextBox txt = (TextBox)sender;
				if (txt != null)
				{
					DropDownList ddlPos = null;
					Label lblVisual = null;
					DropDownList ddlFrom = null;
					DropDownList ddlLen = null;
					// "address2Ignore" matches no controls, so it leaves these references null.
					switch (txt.ID)
					{
						case "fnIgnore":
							lblVisual = FNVisualMap;
							ddlPos = FNPos;
							ddlFrom = mapFN;
							ddlLen = FNLength;
							break;
						case "lnIgnore":
							lblVisual = LNVisualMap;
							ddlPos = LNPos;
							ddlFrom = mapLN;
							ddlLen = LNLen;
							break;
						case "address1Ignore":
							lblVisual = Address1Visual;
							ddlPos = Address1Pos;
							ddlFrom = mapAddress1;
							ddlLen = Address1Len;
							break;
						case "address2Ignore":
							break;
						case "cityIgnore":
							lblVisual = CityVisual;
							ddlPos = CityPos;
							ddlFrom = mapCity;
							ddlLen = CityLen;
							break;
						case "ignoreState":
							lblVisual = StateVisual;
							ddlPos = StatePos;
							ddlFrom = mapState;
							ddlLen = StateLen;
							break;
						case "ignoreZip":
							lblVisual = ZipVisual;
							ddlPos = ZipPos;
							ddlFrom = mapZip;
							ddlLen = ZipLen;
							break;
						case "ignorePhone":
							lblVisual = PhoneVisual;
							ddlPos = PhonePos;
							ddlFrom = mapPhone;
							ddlLen = PhoneLen;
							break;
						case "ignoreAcct":
							lblVisual = AccountVisual;
							ddlPos = AccountPos;
							ddlFrom = mapAccountNumber;
							ddlLen = AccountLen;
							break;
						case "ignoreUnique":
							lblVisual = InternalVisual;
							ddlPos = InternalPos;
							ddlFrom = mapInternal;
							ddlLen = InternalLen;
							break;
					}

					// The position and length lists are not rebuilt for the trimmed text.
					// HighlightView clamps the length, but the position is used as it stands.
					int position = Convert.ToInt32(ddlPos.SelectedItem.Value);
					int length = Convert.ToInt32(ddlLen.SelectedItem.Value);
					HighlightView(lblVisual, ddlFrom.SelectedItem.Text, position, length, txt.Text);
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}
	}
}
