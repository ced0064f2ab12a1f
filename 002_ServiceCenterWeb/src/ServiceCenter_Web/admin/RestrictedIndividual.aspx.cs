/*
 * Edits one restricted-access person: name, instructions, comments and an optional photo. With an
 * id in the query string, the first request loads the record into ViewState["recordDS"] and its
 * image bytes into Session["imageData"]. Without an id, saving builds a new record object. Two
 * ViewState flags carry photo state between postbacks: updateImage_Click sets didUpload, and
 * lnkRemove_Click sets removePhoto and clears the session bytes. saveChange_Click copies the text
 * boxes onto the record, stores any uploaded image as a new GUID-named .jpg, applies removal last,
 * writes the record and sends the user back to the list page on success.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;

namespace ServiceCenter_Web.admin
{
	public partial class RestrictedIndividual : PageBase_Admin
	{
		protected UpdatePanel UpdatePanelPerson;
		protected TextBox firstName, lastName, instructions, comments;
		protected RequiredFieldValidator requiredField;
		protected RequiredFieldValidator RequiredFieldValidator1;
		protected Image photo;
		protected LinkButton lnkRemove;
		protected Button saveChange,cancelChange,deleteRecord,updateImage;

		#region Event Handlers
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				if (!IsPostBack)
				{
					string id = GetQueryStringValue("id");
					if (!String.IsNullOrEmpty(id))
					{
						// A non-numeric id makes Convert.ToInt32 throw, and Page_Load's handler
						// passes that exception to ThrowException.
						LoadRecord(Convert.ToInt32(id));
					}
				}
			}
			catch(Exception ex) { ThrowException(ex); }
		}

		/// <summary>
		/// Clears the held record and the text fields, so a later save builds a new record object,
		/// then refreshes the update panel.
		/// </summary>
		private void ResetForm()
		{
			try
			{
				this.ViewState["recordDS"] = null;
				firstName.Text = "";
				lastName.Text = "";
				instructions.Text = "";
				comments.Text = "";
				UpdatePanelPerson.Update();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
					System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		protected void saveChange_Click(object sender, EventArgs e)
		{
			try
			{
				FSRestrictedAccess fsRestrictedAccess = new FSRestrictedAccess();
				fsRestrictedAccess.PrimaryConnect = this.dbConnector.GetConnectionString();

				// The record is held in ViewState between postbacks, so RestrictedAccessDS must be
				// serializable; null means no record was loaded.
				RestrictedAccessDS currentDS = (RestrictedAccessDS)this.ViewState["recordDS"];
				if (currentDS == null)
				{
					currentDS = new RestrictedAccessDS();

				}
				currentDS.FirstName = firstName.Text;
				currentDS.LastName = lastName.Text;
				currentDS.Instructions = instructions.Text;
				currentDS.Comments = comments.Text;

				// Session bytes alone are not enough, because LoadRecord also puts the existing
				// image there; didUpload marks that a new image was chosen on this page.
				if (Session["imageData"] != null && ViewState["didUpload"] != null)
				{
					string dataPath = Common.GetDataFolderLocation();
					// A failure to create the folder is only logged, and the upload below is still
					// attempted.
					try
					{
						if (!Directory.Exists(dataPath))
							Directory.CreateDirectory(dataPath);
					}
					catch (Exception ex)
					{
						PageBase.log.Error(ex);
					}
					// Argument {1} is the folder and {0} the GUID, giving a path such as
					// folder\<guid>.jpg.
					string filePath = string.Format(@"{1}\{0}.jpg", Guid.NewGuid().ToString(), dataPath);
					FSFileSystemFactory fileFactory = new FSFileSystemFactory();
					// ImageFilename changes only when UploadFile returns true; otherwise the
					// record keeps its earlier filename.
					if (fileFactory.UploadFile((byte[])Session["imageData"], filePath))
					{
						currentDS.ImageFilename = filePath;
					}
				}
				// Removal is applied after the upload step, so it wins when both flags are set;
				// updateImage_Click clears this flag, so whichever action the user took last is
				// the one that is saved.
				if (this.ViewState["removePhoto"] != null)
				{
					currentDS.ImageData = null;
					currentDS.ImageFilename = null;
				}

				// Only a result greater than zero counts as saved; the success dialog then leads
				// back to the list page.
				int result = fsRestrictedAccess.WriteRestrictedAccess(currentDS);
				if (result > 0)
				{
					ShowDialogBox("Action Completed", "Record changes saved", "RestrictedIndividuals.aspx");
				}
				else
					ShowDialogBox("Error", "Could not save changes");
			}
			catch (Exception ex) { ThrowException(ex); }
		}

		protected void deleteRecord_Click(object sender, EventArgs e)
		{
			try
			{
				FSRestrictedAccess fsRestrictedAccess = new FSRestrictedAccess();
				fsRestrictedAccess.PrimaryConnect = this.dbConnector.GetConnectionString();

				RestrictedAccessDS currentDS = (RestrictedAccessDS)this.ViewState["recordDS"];
				if (currentDS != null)
				{
					// Deletes by the UID of the record that LoadRecord placed in ViewState.
					fsRestrictedAccess.DeleteRestrictedAccessRecord(currentDS.UID);
				}
				
				ShowDialogBox("Action Completed", "The record has been removed", "RestrictedIndividuals.aspx");
			}
			catch (Exception ex) { ThrowException(ex); }
		}

		protected void cancelChange_Click(object sender, EventArgs e)
		{
			try
			{
				// Passing false to Redirect lets the response finish normally instead of ending
				// the request with a thread abort.
				Response.Redirect("RestrictedIndividuals.aspx", false);
			}
			catch (Exception ex) { ThrowException(ex); }
		}

		private void LoadRecord(int recordID)
		{
			try
			{
				FSRestrictedAccess fsRestrictedAccess = new FSRestrictedAccess();
				fsRestrictedAccess.PrimaryConnect = this.dbConnector.GetConnectionString();

				RestrictedAccessDS recordDS = fsRestrictedAccess.GetRestrictedIndividual(recordID);
				if (recordDS != null)
				{
					this.ViewState["recordDS"] = recordDS;
					firstName.Text = recordDS.FirstName;
					lastName.Text = recordDS.LastName;
					instructions.Text = recordDS.Instructions;
					comments.Text = recordDS.Comments;
					// The image load has its own try, so a missing or unreadable file shows a
					// dialog while the text fields stay filled and the panel still refreshes.
					try
					{
						// load image if it exists
						if (!string.IsNullOrEmpty(recordDS.ImageFilename))
						{
							FSFileSystemFactory fileFactory = new FSFileSystemFactory();
							byte[] imageData = fileFactory.DownloadFile(recordDS.ImageFilename);
							Session["imageData"] = imageData;
							lnkRemove.Visible = true;
							// The photo is rendered by the image handler from the bytes just
							// stored in the session.
							photo.ImageUrl = "~/handlers/ImageRender.ashx?src=session&size=3&width=200&height=200&destroy=true";
						}
					}
					catch (Exception)
					{
						ShowDialogBox("Error loading image", "The image file could not be loaded.   Please try reloading the page again.  If the error persists, try uploading your image again.");
					}
					UpdatePanelPerson.Update();
				}
				else
				{
					ShowDialogBox("Error", "Could not load selected record.  Please try again.");
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
					System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}
		/// <summary>
		/// Returns the fully qualified URL of admin/ws/FileUploader.ashx; any failure is rethrown
		/// with the type, method, message and stack trace.
		/// </summary>
		public string FileUploadHandler()
		{
			try
			{
				return Common.GetQualifiedServerPath("admin/ws/FileUploader.ashx");
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
					System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}


		protected void updateImage_Click(object sender, EventArgs e)
		{
			try
			{
				// Setting didUpload lets saveChange_Click persist the session image. Clearing
				// removePhoto means an upload made after a removal is kept.
				this.ViewState["didUpload"] = true;
				this.ViewState["removePhoto"] = null;
				lnkRemove.Visible = true;
				photo.ImageUrl = "~/handlers/ImageRender.ashx?src=session&size=3&width=400&height=400";
				UpdatePanelPerson.Update();
			}
			catch (Exception ex) { ThrowException(ex); }
		}

		protected void lnkRemove_Click(object sender, EventArgs e)
		{
			try
			{
				// didUpload may still be set, but with the session bytes cleared the upload branch
				// in save is skipped and only the removal is applied.
				Session["imageData"] = null;
				this.ViewState["removePhoto"] = true;
				lnkRemove.Visible = false;
				photo.ImageUrl = "~/images/visitor.gif";
				UpdatePanelPerson.Update();
			}
			catch (Exception ex) { ThrowException(ex); }
		}

		#endregion
	}
}
