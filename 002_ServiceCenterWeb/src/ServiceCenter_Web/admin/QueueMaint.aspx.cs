/*
 * Serves an admin page that creates, edits or copies a queue record along with its member users
 * and attached services. Members and services are edited in memory as Hashtables held in
 * ViewState, keyed by ID string with a display name as value, under "userQueue" and
 * "queueServices". When an existing queue is edited, the loaded record sits under "queueDS". Add
 * and remove handlers only change those tables and rebind a grid; nothing reaches the database
 * until cmdSubmit_Click writes the queue and then deletes and rewrites all of its member and
 * service links from the tables.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web.admin
{
	public class QueueMaint : PageBase_Admin
	{
		protected System.Web.UI.UpdatePanel UpdatePanelQueue;
		protected System.Web.UI.WebControls.TextBox queueName;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.DropDownList queueType;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.DropDownList lstLocation;
		/// <summary>
		/// Shown in place of the location list when the selected queue type is not Customer Queue.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblNotUsed;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.DropDownList lstStatus;
		protected System.Web.UI.WebControls.TextBox maxWaitTime;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
		protected System.Web.UI.WebControls.CheckBox disableWaitTime;
		protected System.Web.UI.WebControls.CheckBox hideFromQMonitor;
		protected System.Web.UI.UpdatePanel UpdatePanelMembers;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.GridView lstMembers;
		/// <summary>
		/// Made visible whenever the in-memory member table changes, signalling that the change
		/// still needs a submit.
		/// </summary>
		protected System.Web.UI.WebControls.Label pendingChangesUser;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.DropDownList lstUsers;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		/// <summary>
		/// Made visible when the chosen user is already a member; hidden again when the user
		/// selection changes.
		/// </summary>
		protected System.Web.UI.WebControls.Panel lblQueueExists;
		protected System.Web.UI.WebControls.Button cmdAddMember;
		protected System.Web.UI.UpdatePanel UpdatePanelServices;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.GridView lstQueueService;
		protected System.Web.UI.WebControls.LinkButton lnkRemoveAll;
		protected System.Web.UI.WebControls.Label pendingChangesServices;
		protected System.Web.UI.WebControls.DropDownList lstCategory;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.ListBox lstServices;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.Panel lblServiceExists;
		protected System.Web.UI.WebControls.Button cmdAddService;
		protected System.Web.UI.UpdatePanel UpdatePanel1;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.Button cmdSubmit;
		protected System.Web.UI.WebControls.LinkButton cmdCancelLink;

		/// <summary>
		/// Runs setup only on the first request; postbacks rely on the ViewState tables and on
		/// control state.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				if (!IsPostBack)
				{
					ViewState["queueUsers"] = null;
					ViewState["queueDS"] = null;
					ViewState["queueServices"] = null;

					// The lists are filled before LoadQueue runs, because it selects values in
					// them and, for a copy, removes an entry from the location list.
					LoadLocations();
					LoadUsers();
					LoadCategories();
					// Category 0 applies no category filter, which matches the "All" entry that
					// LoadCategories puts first.
					LoadServices(0);

					lstStatus.Items.Add(new ListItem("Inactive", ((int)GeneralStatusType.Inactive).ToString()));
					lstStatus.Items.Add(new ListItem("Active", ((int)GeneralStatusType.Active).ToString()));
					lstStatus.SelectedIndex = 1;

					queueType.Items.Add(new ListItem("Customer Queue", ((int)QueueType.CustomerQueue).ToString()));
					queueType.Items.Add(new ListItem("Work Queue", ((int)QueueType.WorkQueue).ToString()));
					queueType.SelectedIndex = 0;

					bool isCopy = false;

					if (GetQueryStringValue("action").Equals("copy"))
						isCopy = true;

					if (!GetQueryStringValue("id").Equals(""))
					{
						// A non-numeric id makes Convert.ToInt32 throw, and the exception is
						// routed to ThrowException.
						int queueID = Convert.ToInt32(GetQueryStringValue("id"));

						if (isCopy)
						{
							LoadQueue(queueID, true);
							// A copy starts with an empty member table. Because LoadQueue does not
							// store "queueDS" in copy mode, submit inserts a new record, while the
							// source queue's services are kept.
							ViewState["userQueue"] = new Hashtable();
						}
						else
							LoadQueue(queueID, false);
					}
					else
					{
						// A new queue gets empty tables, so the add handlers and submit find
						// non-null Hashtables.
						GetQueueUsers(0);
						GetQueueServices(0);
					}

					// In copy mode the member grid is not bound here.
					if (!isCopy)
						LoadQueueUsers();

					LoadQueueServices(0);

					SetAjaxFocus(queueName);
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		private void LoadCategories()
		{
			try
			{
				LookupTable l_Item = new LookupTable();
				l_Item.PrimaryConnect = this.dbConnector.GetConnectionString();

				DataView dv = l_Item.GetItems((int)LookupTableType.ServiceCategory).Tables[0].DefaultView;

				dv.Sort = "itemName";
				dv.RowFilter = "itemStatus=1";
				lstCategory.DataSource = dv;

				lstCategory.DataTextField = "itemName";
				lstCategory.DataValueField = "lutID";
				lstCategory.DataBind();
				// The "All" entry is inserted after DataBind so the binding does not wipe it; its
				// value "0" makes LoadServices skip the category filter.
				lstCategory.Items.Insert(0, new ListItem("All", "0"));
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// Stores a map of userID to "first last" name under "userQueue". A queueID of 0 or less
		/// stores an empty map. Rows with a blank userID are skipped, and a repeated userID makes
		/// Hashtable.Add throw; the error is rethrown with the method name prefix, keeping only the
		/// message.
		/// </summary>
		private void GetQueueUsers(int queueID)
		{
			try
			{
				Hashtable queueUsers = new Hashtable();

				if (queueID > 0)
				{
					RLMQueue l_Queue = new RLMQueue();
					l_Queue.PrimaryConnect = this.dbConnector.GetConnectionString();

					DataTable dt = l_Queue.GetQueueMembers(queueID);

					DataView dv = dt.DefaultView;

					// A Hashtable does not keep insertion order, so the displayed order comes from
					// the sort in LoadQueueUsers.
					dv.Sort = "firstName, lastName";

					foreach (DataRowView drv in dv)
					{
						string val = drv["userID"].ToString();

						if (!string.IsNullOrEmpty(val))
							queueUsers.Add(drv["userID"].ToString(), drv["firstName"].ToString() + " " + drv["lastName"].ToString());
					}

				}

				ViewState["userQueue"] = queueUsers;
			}
			catch (Exception ex)
			{
				throw new Exception("GetQueueUsers:  " + ex.Message);
			}
		}

		private void GetQueueServices(int queueID)
		{
			try
			{
				Hashtable queueServices = new Hashtable();

				if (queueID > 0)
				{
					RService services = new RService();
					services.PrimaryConnect = this.dbConnector.GetConnectionString();

					// GeneralStatusType.All keeps inactive services already linked to the queue,
					// so submit writes them back too.
					DataTable dt = services.GetServicesByQueue(queueID, GeneralStatusType.All);

					DataView dv = dt.DefaultView;

					dv.Sort = "serviceName";

					foreach (DataRowView drv in dv)
						queueServices.Add(drv["serviceID"].ToString(), drv["serviceName"].ToString());
				}

				ViewState["queueServices"] = queueServices;
			}
			catch (Exception ex)
			{
				throw new Exception("GetQueueServices:  " + ex.Message);
			}
		}

		/// <summary>
		/// Expects "userQueue" to hold a Hashtable; the grid is sorted by the "value" column, which
		/// holds the display name.
		/// </summary>
		private void LoadQueueUsers()
		{
			try
			{
				Hashtable queueUsers = (Hashtable)ViewState["userQueue"];
				DataView dv = ConvertHashtableToDataTable(queueUsers).DefaultView;
				dv.Sort = "value";
				lstMembers.DataSource = dv;
				lstMembers.DataBind();
			}
			catch (Exception ex)
			{
				throw new Exception("LoadQueueUsers:  " + ex.Message);
			}
		}

		private void LoadQueueServices(int pageIndex)
		{
			try
			{
				Hashtable queueServices = (Hashtable)ViewState["queueServices"];
				DataView dv = ConvertHashtableToDataTable(queueServices).DefaultView;
				dv.Sort = "value";
				lstQueueService.DataSource = dv;
				// The page index is set before DataBind so the grid shows the requested page of
				// the sorted list.
				lstQueueService.PageIndex = pageIndex;
				lstQueueService.DataBind();

				// Hides "remove all" when the queue has no services.
				if (dv.Count == 0)
					lnkRemoveAll.Visible = false;
			}
			catch (Exception ex)
			{
				throw new Exception("LoadQueueServices:  " + ex.Message);
			}
		}

		/// <summary>
		/// Fills the form from a stored queue; in copy mode it leaves out the location, members and
		/// the stored record.
		/// </summary>
		private void LoadQueue(int queueID, bool isCopy)
		{
			try
			{
				RLMQueue l_Queue = new RLMQueue();
				l_Queue.PrimaryConnect = this.dbConnector.GetConnectionString();

				LMQueueDS l_DS = l_Queue.GetQueue(queueID);

				queueName.Text = l_DS.QueueName;
				SetDropDownListSelection(((int)l_DS.QueueStatus).ToString(), lstStatus);

				// The indexes match the order in which Page_Load adds the types. The Global Queue
				// option is added only when the loaded queue already has that type, landing at
				// index 2.
				switch (l_DS.QueueType)
				{
					case QueueType.CustomerQueue:
						queueType.SelectedIndex = 0;
						break;
					case QueueType.WorkQueue:
						queueType.SelectedIndex = 1;
						break;
					case QueueType.GlobalQueue:
						queueType.Items.Add(new ListItem("Global Queue", ((int)QueueType.GlobalQueue).ToString()));
						queueType.SelectedIndex = 2;
						break;
				}

				// Runs after the type is selected so the location list's visibility matches. For a
				// non-customer type this also resets the location to the first item.
				ChangeQueueType();

				if (!isCopy)
				{
					SetDropDownListSelection(l_DS.LocationID.ToString(), lstLocation);
					GetQueueUsers(queueID);
					// Keeping the loaded record makes cmdSubmit_Click update this queue instead of
					// inserting a new one.
					ViewState["queueDS"] = l_DS;
				}
				else
				{
					// The source queue's location is removed from the list, so the copy is saved
					// with a different location and the first remaining one is selected.
					ListItem li = lstLocation.Items.FindByValue(l_DS.LocationID.ToString());
					if (li != null)
						lstLocation.Items.Remove(li);

					lstLocation.SelectedIndex = 0;
				}

				// Stored values map as follows: 15 shows "15", -1 ticks disableWaitTime, and 0
				// leaves both controls untouched.
				if (l_DS.MaxWaitTime > 0)
				{
					maxWaitTime.Text = l_DS.MaxWaitTime.ToString();
				}
				if (l_DS.MaxWaitTime == -1)
				{
					disableWaitTime.Checked = true;
				}

				hideFromQMonitor.Checked = l_DS.HideFromQMonitor;

				// Runs in both modes, so a copy starts with the source queue's services.
				GetQueueServices(queueID);

			}
			catch (Exception ex)
			{
				throw new Exception("LoadQueue:  " + ex.Message);
			}
		}

		private void LoadUsers()
		{
			try
			{
				RUser l_User = new RUser();
				l_User.PrimaryConnect = this.dbConnector.GetConnectionString();

				DataTable dt = l_User.GetUsers(UserStatusType.Active);

				DataView dv = dt.DefaultView;
				dv.Sort = "firstName, lastName";

				foreach (DataRowView drv in dv)
					lstUsers.Items.Add(new ListItem(drv["firstName"].ToString() + " " + drv["lastName"].ToString(), drv["userID"].ToString()));

				lstUsers.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				throw new Exception("LoadUsers:  " + ex.Message);
			}
		}

		/// <summary>
		/// Lists active services, optionally narrowed to one category. For example, categoryID 5
		/// gives the filter "status = 1 AND categoryID = 5".
		/// </summary>
		private void LoadServices(int categoryID)
		{
			try
			{
				RService l_Services = new RService();
				l_Services.PrimaryConnect = this.dbConnector.GetConnectionString();

				DataTable dt = l_Services.GetServices();

				DataView dv = dt.DefaultView;
				dv.Sort = "serviceName";
				dv.RowFilter = "status = 1";

				if (categoryID > 0)
				{
					dv.RowFilter += " AND categoryID = " + categoryID.ToString();
				}

				lstServices.DataSource = dv;
				lstServices.DataTextField = "serviceName";
				lstServices.DataValueField = "serviceID";
				lstServices.DataBind();

			}
			catch (Exception ex)
			{
				throw new Exception("LoadServices:  " + ex.Message);
			}
		}

		private void LoadLocations()
		{
			try
			{
				RLocation l_Locations = new RLocation();
				l_Locations.PrimaryConnect = this.dbConnector.GetConnectionString();

				lstLocation.DataSource = l_Locations.GetLocations();
				lstLocation.DataTextField = "locationName";
				lstLocation.DataValueField = "locationID";
				lstLocation.DataBind();
			}
			catch (Exception ex)
			{
				throw new Exception("LoadLocations:  " + ex.Message);
			}
		}

		/// <summary>
		/// Adds the selected user to the in-memory member table. A duplicate only shows
		/// lblQueueExists and leaves the table unchanged.
		/// </summary>
		protected void cmdAddMember_Click(object sender, System.EventArgs e)
		{
			try
			{
				Hashtable queueUsers;

				// Covers a missing table as well as one that ResetForm has nulled.
				if (ViewState["userQueue"] != null)
				{
					queueUsers = (Hashtable)ViewState["userQueue"];
				}
				else
				{
					queueUsers = new Hashtable();
				}

				string userID = lstUsers.SelectedItem.Value;

				if (queueUsers.ContainsKey(userID))
				{
					lblQueueExists.Visible = true;
				}
				else
				{
					queueUsers.Add(userID, lstUsers.SelectedItem.Text);
					ViewState["userQueue"] = queueUsers;

					LoadQueueUsers();
					pendingChangesUser.Visible = true;
				}

			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		/// <summary>
		/// Clears the form and sets all three ViewState keys to null, so callers must recreate the
		/// Hashtables before any Load method casts them.
		/// </summary>
		private void ResetForm()
		{
			ViewState["queueDS"] = null;
			ViewState["userQueue"] = null;
			ViewState["queueServices"] = null;

			queueName.Text = "";
			lstLocation.ClearSelection();
			lstStatus.ClearSelection();
			lstUsers.ClearSelection();
			lstServices.ClearSelection();

			lstLocation.SelectedIndex = 0;
			lstStatus.SelectedIndex = 1;
			lstUsers.SelectedIndex = 0;
			lstServices.SelectedIndex = 0;

			lblQueueExists.Visible = false;
			lblServiceExists.Visible = false;

			// Update() is needed so these panels refresh during a partial postback.
			UpdatePanelQueue.Update();
			UpdatePanelServices.Update();
			UpdatePanelMembers.Update();

			RunJQueryScript("resetTabHome");
		}

		/// <summary>
		/// Saves the form to the database, updating when "queueDS" is present and inserting
		/// otherwise, and then replaces the queue's member and service links.
		/// </summary>
		protected void cmdSubmit_Click(object sender, System.EventArgs e)
		{
			try
			{	
				bool isAdd;
				LMQueueDS l_DS;

				if (ViewState["queueDS"] != null)
				{
					l_DS = (LMQueueDS)ViewState["queueDS"];
					isAdd = false;
				}
				else
				{
					l_DS = new LMQueueDS();
					isAdd = true;
				}

				l_DS.QueueName = queueName.Text;
				// The list values are numeric strings, which Enum.Parse accepts and converts to
				// the matching member.
				l_DS.QueueStatus = (GeneralStatusType)Enum.Parse(typeof(GeneralStatusType), lstStatus.SelectedItem.Value);
				l_DS.QueueType = (QueueType)Enum.Parse(typeof(QueueType), queueType.SelectedItem.Value);
				l_DS.LocationID = Convert.ToInt32(lstLocation.SelectedItem.Value);
				// The wait time is set as follows: a ticked disable box gives -1, an empty box
				// gives 0, and otherwise the text is parsed, so "abc" throws and goes to
				// ThrowException.
				if (!disableWaitTime.Checked)
				{
					if (!maxWaitTime.Text.Equals(""))
					{
						l_DS.MaxWaitTime = Convert.ToInt32(maxWaitTime.Text); 
					}
					else
					{
						l_DS.MaxWaitTime = 0;
					}
				}
				else
				{
					l_DS.MaxWaitTime = -1;
				}

				l_DS.HideFromQMonitor = hideFromQMonitor.Checked;

				RLMQueue l_Queue = new RLMQueue();
				l_Queue.PrimaryConnect = this.dbConnector.GetConnectionString();

				// WriteQueue returns the queue's ID. A value of 0 or less is treated as failure,
				// and no links are written.
				int queueID = l_Queue.WriteQueue(l_DS);

				if (queueID > 0)
				{
					// The links are deleted and then rewritten from the tables, so removals made
					// on the page take effect along with additions.
					l_Queue.DeleteQueueMembers(queueID);

					Hashtable queueUsers = (Hashtable)ViewState["userQueue"];

					foreach (string userID in queueUsers.Keys)
						l_Queue.WriteUserQueue(Convert.ToInt32(userID), queueID);

					l_Queue.DeleteQueueServices(queueID);

					Hashtable queueServices = (Hashtable)ViewState["queueServices"];

					foreach (string serviceID in queueServices.Keys)
						l_Queue.WriteQueueServices(queueID, Convert.ToInt32(serviceID));


					ShowDialogBox("Queue Saved", "Queue record has been saved.", "Queues.aspx");

					// After an insert the form is cleared for another entry. GetQueueUsers and
					// GetQueueServices must run before the Load calls, because ResetForm has set
					// the tables to null.
					if (isAdd)
					{
						ResetForm();
						GetQueueUsers(0);
						GetQueueServices(0);
						LoadQueueUsers();
						LoadQueueServices(0);
					}
				}
				else
				{
					ShowDialogBox("Failed", "Queue record was not saved.  Please try again.");
				}

			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		protected void cmdCancel_Click(object sender, System.EventArgs e)
		{
			// Passing false skips ending the response, so the rest of the page lifecycle still
			// runs.
			Response.Redirect("Queues.aspx", false);
		}

		protected void lstUsers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			lblQueueExists.Visible = false;
		}

		/// <summary>
		/// Any command other than paging is treated as a removal. CommandArgument is the row index
		/// within the current page, which is used to read that row's data key as the userID.
		/// </summary>
		protected void lstMembers_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			try
			{
				if (!e.CommandName.Equals("Page"))
				{
					int index = Convert.ToInt32(e.CommandArgument);
					int userID = Convert.ToInt32(lstMembers.DataKeys[index].Value);

					DeleteQueueMember(userID);
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}

		}

		/// <summary>
		/// Returning false from the browser confirm cancels the remove postback. The code assumes
		/// the link button is the first control in the second cell.
		/// </summary>
		protected void lstMembers_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			// Demonstrates how to embed jscript into gridview rows
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				((LinkButton)e.Row.Cells[1].Controls[0]).Attributes.Add("onclick", "return confirm('Are you sure you want to remove this user?');");
			}
		}

		/// <summary>
		/// Removes by the string form of the ID because the table is keyed by strings; a missing
		/// key leaves the table unchanged.
		/// </summary>
		private void DeleteQueueMember(int userID)
		{
			try
			{
				Hashtable queueUsers = (Hashtable)ViewState["userQueue"];
				queueUsers.Remove(userID.ToString());
				ViewState["userQueue"] = queueUsers;
				pendingChangesUser.Visible = true;
				LoadQueueUsers();
			}
			catch (Exception ex)
			{
				throw new Exception("DeleteQueueMember:  " + ex.Message);
			}
		}

		/// <summary>
		/// Adds every selected service that is not yet in the table. Duplicates are skipped
		/// silently, and the pending label appears only if something was added.
		/// </summary>
		protected void cmdAddService_Click(object sender, System.EventArgs e)
		{
			try
			{
				Hashtable queueServices;

				if (ViewState["queueServices"] != null)
				{
					queueServices = (Hashtable)ViewState["queueServices"];
				}
				else
				{
					queueServices = new Hashtable();
				}

				int[] serviceIDs = lstServices.GetSelectedIndices();

				foreach (int i in serviceIDs)
				{
					string serviceID = lstServices.Items[i].Value;

					if (!queueServices.ContainsKey(serviceID))
					{
						queueServices.Add(serviceID, lstServices.Items[i].Text);
						pendingChangesServices.Visible = true;
					}
				}

				ViewState["queueServices"] = queueServices;
				// Rebinds at the current page and then clears the selection so the same services
				// are not added again by accident.
				LoadQueueServices(lstQueueService.PageIndex);
				lstServices.ClearSelection();
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		protected void lstQueueService_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			try
			{
				// Other commands, including paging, are left to the grid.
				if (e.CommandName.Equals("cmdRemoveService"))
				{
					int index = Convert.ToInt32(e.CommandArgument);
					int serviceID = Convert.ToInt32(lstQueueService.DataKeys[index].Value);

					DeleteQueueService(serviceID);
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		protected void lstQueueService_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			// Demonstrates how to embed jscript into gridview rows
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				((LinkButton)e.Row.Cells[1].Controls[0]).Attributes.Add("onclick", "return confirm('Are you sure you want to remove this service?');");
			}
		}

		/// <summary>
		/// Paging rebinds from the ViewState table instead of reloading from the database.
		/// </summary>
		protected void lstQueueService_PageIndexChanging(object sender, GridViewPageEventArgs e)
		{
			LoadQueueServices(e.NewPageIndex);
			UpdatePanelServices.Update();
		}

		private void DeleteQueueService(int serviceID)
		{
			try
			{
				Hashtable queueServices = (Hashtable)ViewState["queueServices"];
				queueServices.Remove(serviceID.ToString());
				ViewState["queueServices"] = queueServices;
				pendingChangesServices.Visible = true;
				LoadQueueServices(lstQueueService.PageIndex);
			}
			catch (Exception ex)
			{
				throw new Exception("DeleteQueueService:  " + ex.Message);
			}
		}

		protected void lstServices_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			lblServiceExists.Visible = false;
		}

		/// <summary>
		/// Index 0 is Customer Queue, the only type whose location is shown and chosen by the user.
		/// </summary>
		private void ChangeQueueType()
		{
			if (queueType.SelectedIndex == 0)
			{
				lstLocation.Visible = true;
				lblNotUsed.Visible = false;
			}
			else
			{
				lstLocation.SelectedIndex = 0;
				lstLocation.Visible = false;
				lblNotUsed.Visible = true;
			}

			UpdatePanelQueue.Update();
		}

		protected void lstCategory_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The "All" entry's value is 0, so choosing it lists every active service.
			LoadServices(Convert.ToInt32(lstCategory.SelectedItem.Value));
			UpdatePanelServices.Update();
		}

		protected void queueType_SelectedIndexChanged1(object sender, System.EventArgs e)
		{
			ChangeQueueType();
		}

		/// <summary>
		/// Replaces the service table with an empty one; the links are deleted from the database
		/// only when the form is submitted.
		/// </summary>
		protected void lnkRemoveAll_Click(object sender, System.EventArgs e)
		{
			try
			{
				Hashtable queueServices = (Hashtable)ViewState["queueServices"];
				queueServices = new Hashtable();
				ViewState["queueServices"] = queueServices;
				pendingChangesServices.Visible = true;
				LoadQueueServices(lstQueueService.PageIndex);
			}
			catch (Exception ex)
			{
				throw new Exception("DeleteQueueService:  " + ex.Message);
			}
		}
	}
}
