/*
 * Lists service queues in a paged grid, filtered by queue type, location and status, and turns row
 * commands into copy, modify or delete actions. On first load it fills the type list and the
 * active-location list before binding the grid, because LoadQueues reads the selected values of
 * those lists. Every filter change and page change rebuilds the grid through LoadQueues, which
 * fetches the queues for the chosen location and narrows them with a DataView row filter. A delete
 * goes ahead only when the queue is not in use, and then the current page is rebound.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Collections;

using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web.admin
{
	public class Queues : PageBase_Admin
	{
		protected System.Web.UI.UpdatePanel UpdatePanel1;
		protected System.Web.UI.WebControls.DropDownList queueTypeSel;
		protected System.Web.UI.WebControls.Label lblLocation;
		protected System.Web.UI.WebControls.DropDownList lstLocation;
		protected System.Web.UI.WebControls.DropDownList lstStatus;
		protected System.Web.UI.WebControls.GridView lstQueues;
		protected System.Web.UI.WebControls.Button cmdCreate;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				queueTypeSel.Items.Add(new ListItem("Customer Queue", ((int)QueueType.CustomerQueue).ToString()));
				queueTypeSel.Items.Add(new ListItem("Work Queue", ((int)QueueType.WorkQueue).ToString()));
				queueTypeSel.SelectedIndex = 0;

				// LoadLocations has to run before LoadQueues, because LoadQueues converts
				// lstLocation's selected value, which is the "All Locations" entry with value -1
				// at this point.
				LoadLocations();
				LoadQueues(0);
			}
		}

		private void LoadQueues(int pageIndex)
		{
			try
			{
				RLMQueue l_Queue = new RLMQueue();
				l_Queue.PrimaryConnect = this.dbConnector.GetConnectionString();

				int locationID = Convert.ToInt32(lstLocation.SelectedItem.Value);
				DataTable dt = l_Queue.GetQueues(locationID, GeneralStatusType.All);

				DataView dv = dt.DefaultView;

				string filter = "";

				filter = "queueType = " + queueTypeSel.SelectedItem.Value;
				
				dv.Sort = "locationName, queueName";
				
				// Index 2 of lstStatus is treated as the no-status-filter choice. For type value T
				// and status value S, the other indexes give the filter "queueType = T AND
				// queueStatus = S".
				if (lstStatus.SelectedIndex != 2)
				{
					filter = filter + " AND queueStatus = " + lstStatus.SelectedItem.Value;
				}

				dv.RowFilter = filter;

				lstQueues.DataSource = dv;
				// Filter changes pass 0 here, so a smaller result set does not leave the grid on a
				// page past its end.
				lstQueues.PageIndex = pageIndex;
				lstQueues.DataBind();
				UpdatePanel1.Update();

			}
			catch (Exception ex)
			{
				throw new Exception("LoadQueues:  " + ex.Message);
			}
		}

		private void LoadLocations()
		{
			try
			{
				RLocation l_Locations = new RLocation();
				l_Locations.PrimaryConnect = this.dbConnector.GetConnectionString();

				DataTable dt = l_Locations.GetLocations();

				DataView dv = dt.DefaultView;
				dv.Sort = "locationName";
				// Only locations whose status equals GeneralStatusType.Active are offered.
				dv.RowFilter = "status = " + ((int)GeneralStatusType.Active).ToString();

				lstLocation.DataSource = dv;
				lstLocation.DataTextField = "locationName";
				lstLocation.DataValueField = "locationID";
				lstLocation.DataBind();

				// The entry is inserted after DataBind so that binding does not remove it, and it
				// becomes index 0, the default selection.
				lstLocation.Items.Insert(0, new ListItem("All Locations", "-1"));
				lstLocation.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		protected void cmdCreate_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("QueueMaint.aspx", false);
		}

		protected void lstQueues_PageIndexChanging(object sender, GridViewPageEventArgs e)
		{
			LoadQueues(e.NewPageIndex);
		}

		protected void lstQueues_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			try
			{
				// Pager clicks also raise RowCommand with the name "Page", and their argument is
				// not a row index. They are left to PageIndexChanging.
				if (!e.CommandName.Equals("Page"))
				{
					int index = Convert.ToInt32(e.CommandArgument);
					// CommandArgument is taken as the row's position, and DataKeys is looked up at
					// that same position to get the queue ID.
					int queueID = Convert.ToInt32(lstQueues.DataKeys[index].Value);

					switch (e.CommandName)
					{
						case "cmdCopy":
							Response.Redirect("QueueMaint.aspx?id=" + queueID.ToString() + "&action=copy", false);
							break;

						case "cmdModifyQueue":
							Response.Redirect("QueueMaint.aspx?id=" + queueID.ToString(), false);
							break;

						case "cmdDeleteQueue":
							DeleteQueue(queueID);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				ThrowException(ex);
			}
		}

		private void DeleteQueue(int queueID)
		{
			try
			{
				RLMQueue l_Queue = new RLMQueue();
				l_Queue.PrimaryConnect = this.dbConnector.GetConnectionString();

				// A queue that IsQueueInUse reports as referenced is never deleted. The user is
				// pointed to deactivation instead.
				if (!l_Queue.IsQueueInUse(queueID))
				{
					if (l_Queue.DeleteQueue(queueID))
					{
						ShowDialogBox("Delete Queue", "Queue has been removed");
						// Rebinding at the current page index makes the removed row disappear
						// without changing pages.
						LoadQueues(lstQueues.PageIndex);
					}
					else
					{
						ShowDialogBox("Failed", "Could not delete service queue.  Please try again.");
					}
				}
				else
				{
					ShowDialogBox("Queue In-Use", "This queue is referenced by one or more records and cannot be removed.  You can deactivate this queue to prevent it from being used.", 450);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DeleteQueue:  " + ex.Message);
			}
		}

		protected void lstQueues_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			// Demonstrates how to embed jscript into gridview rows
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				// The cell positions are fixed: cell 3 shows the status, cell 1 the type, cell 2
				// is blanked for work and global queues, and cell 6 holds the delete link.
				int status = Convert.ToInt32(GetGridDataValue(e, "queueStatus"));

				if (status == (int)GeneralStatusType.Inactive)
				{
					e.Row.Cells[3].Text = "Inactive";
				}
				else
				{
					e.Row.Cells[3].Text = "Active";
				}

				// A numeric queueType with no named member still parses, matches no case, and
				// leaves those cells as bound.
				QueueType qType = (QueueType)Enum.Parse(typeof(QueueType), GetGridDataValue(e, "queueType").ToString());

				switch (qType)
				{
					case QueueType.CustomerQueue:
						e.Row.Cells[1].Text = "Customer";
						break;
					case QueueType.WorkQueue:
						e.Row.Cells[1].Text = "Work";
						e.Row.Cells[2].Text = "----";
						break;
					case QueueType.GlobalQueue:
						e.Row.Cells[1].Text = "Global";
						e.Row.Cells[2].Text = "----";
						break;
				}

				
				((LinkButton)e.Row.Cells[6].Controls[0]).Attributes.Add("onclick", "return confirm('CAUTION!  Are you sure you want to delete this queue?');");
			}
		}

		protected void lstLocation_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			LoadQueues(0);
		}

		protected void lstStatus_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			LoadQueues(0);
		}

		protected void queueTypeSel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 0 is Customer Queue. For other types the location filter is hidden and reset
			// to "All Locations", so a hidden choice cannot keep filtering.
			if (queueTypeSel.SelectedIndex == 0)
			{
				lblLocation.Visible = true;
				lstLocation.Visible = true;
			}
			else
			{
				lblLocation.Visible = false;
				lstLocation.Visible = false;
				lstLocation.SelectedIndex = 0;
			}

			LoadQueues(0);
		}
	}
}
