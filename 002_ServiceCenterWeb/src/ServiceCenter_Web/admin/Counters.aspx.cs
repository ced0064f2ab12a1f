/*
 * Lets an administrator list, filter, page, create, edit and delete counters, each tied to a
 * location and optionally assigned to a user. The grid is bound by LoadCounters from the location
 * and status drop-downs, while one modal form inside UpdatePanelCounter serves both create and
 * edit. Editing keeps the fetched CounterDS in ViewState under "counterDS". cmdSubmit_Click writes
 * the form into that object when it is present and into a new one otherwise, and ResetForm clears
 * it so the next submit creates. Each database call uses a new remoting object given the
 * connection string from dbConnector.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral;
using System.Data;

namespace ServiceCenter_Web.admin
{
    public partial class Counters : PageBase_Admin
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Lists are filled only on the first request; on postbacks their items and selections
            // come back from view state, and rebinding here would discard the user's choices.
            if (!IsPostBack)
            {
                // Locations must be bound first, because LoadCounters reads lstLocation's
                // selection and LoadUsers reads counterLocation's, and LoadLocations fills both;
                // these calls rely on at least one location existing.
                LoadLocations();
                LoadCounters(0);
                LoadUsers(Convert.ToInt32(counterLocation.SelectedItem.Value));
            }
        }

        #region Counters
        /// <summary>
        /// Rebinds the grid to the counters of the location chosen in lstLocation, narrowed by
        /// lstStatus, and shows page pageIndex. Filter changes pass 0, while saves and deletes pass
        /// the current PageIndex so the user stays on the same page.
        /// </summary>
        private void LoadCounters(int pageIndex)
        {
            try
            {
                RCounter remote = new RCounter();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                DataView data = remote.GetCounters(Convert.ToInt32(lstLocation.SelectedItem.Value));

                // A negative status value means no status filter; otherwise a value such as 1
                // becomes the filter "status=1", applied in memory to all of the location's
                // fetched counters.
                if (Convert.ToInt32(lstStatus.SelectedItem.Value ) >= 0)
                {
                    data.RowFilter = String.Format("status={0}", lstStatus.SelectedItem.Value);
                }

                lstCounters.DataSource = data;
                // PageIndex is set before DataBind so the requested page is the one rendered.
                lstCounters.PageIndex = pageIndex;
                lstCounters.DataBind();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Binds the same locationName-sorted view to both the filter list and the edit form's
        /// location list, with locationID as each item's value.
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                RLocation remote = new RLocation();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable locations = remote.GetLocations();
                DataView view = locations.DefaultView;
                view.Sort = "locationName";

                // Load into main list
                lstLocation.DataSource = view;
                lstLocation.DataTextField = "locationName";
                lstLocation.DataValueField = "locationID";
                lstLocation.DataBind();
                // The first sorted location becomes the default filter read by the first
                // LoadCounters call.
                lstLocation.SelectedIndex = 0;

                // Load up edit area
                counterLocation.DataSource = view;
                counterLocation.DataTextField = "locationName";
                counterLocation.DataValueField = "locationID";
                counterLocation.DataBind();

                // Re-renders the panel holding the edit form so the new counterLocation items
                // reach the browser.
                UpdatePanelCounter.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        #endregion

        protected void cmdCreate_Click(object sender, EventArgs e)
        {
            OpenModal("counter");
        }

        protected void lstLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadCounters(0);
        }

        protected void lstStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadCounters(0);
        }

        protected void lstCounters_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            LoadCounters(e.NewPageIndex);
        }

        protected void lstCounters_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // Pager clicks also arrive here with CommandName "Page", and their argument is a
                // page rather than a row index, so they are left to lstCounters_PageIndexChanging.
                if (!e.CommandName.Equals("Page"))
                {
                    int index = Convert.ToInt32(e.CommandArgument);
                    // CommandArgument is the row's index within the current page, which is also
                    // how DataKeys is indexed, so this yields that row's counter ID.
                    int primaryKeyValue = Convert.ToInt32(lstCounters.DataKeys[index].Value);

                    switch (e.CommandName)
                    {
                        case "modifyCounter":
                            LoadCounter(primaryKeyValue);
                            break;

                        case "deleteCounter":
                            DeleteCounter(primaryKeyValue);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        private void LoadCounter(int counterID)
        {
            try
            {
                RCounter remote = new RCounter();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                CounterDS dataStruct = remote.GetCounter(counterID);

                if (dataStruct != null)
                {
                    // Stored so cmdSubmit_Click updates this counter instead of creating one;
                    // keeping it in view state requires CounterDS to be serializable.
                    ViewState["counterDS"] = dataStruct;

                    counterName.Text = dataStruct.CounterName;
                    SetDropDownListSelection(dataStruct.LocationID.ToString(), counterLocation);
                    // Users are reloaded for the counter's own location before AssignedTo is
                    // selected, because assignedTo holds only that location's users plus
                    // Unassigned.
                    LoadUsers(dataStruct.LocationID);
                    SetDropDownListSelection(dataStruct.AssignedTo.ToString(), assignedTo);
                    SetDropDownListSelection(string.Format("{0}", (int)dataStruct.Status), status);

                    UpdatePanelCounter.Update();
                    OpenModal("counter");
                }
                else
                {
                    ShowDialogBox("Error", "Could not retreive counter information");
                }
            }
            catch (Exception ex)
            {
                // Rewraps the failure with this class and method name, the message and the stack
                // trace; lstCounters_RowCommand catches it and passes it to ThrowException.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Rebuilds assignedTo from the users of locationID, sorted by first and then last name,
        /// each shown as "first last" with userID as its value.
        /// </summary>
        private void LoadUsers(int locationID)
        {
            try
            {
                RUser remote = new RUser();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                DataTable locations = remote.GetUsers(locationID);
                DataView view = locations.DefaultView;
                view.Sort = "firstName, lastName";

                // Load up edit area
                assignedTo.Items.Clear();
                foreach (DataRowView rowView in view)
                {
                    assignedTo.Items.Add(new ListItem(string.Format("{0} {1}", rowView["firstName"], rowView["lastName"]), rowView["userID"].ToString()));
                }
                // Unassigned, with value 0, goes first and is preselected. An AssignedTo of 0
                // therefore means no user, which matches the grid printing Unassigned for any
                // assignedTo not above 0.
                assignedTo.Items.Insert(0, new ListItem("Unassigned", "0"));
                assignedTo.SelectedIndex = 0;

                UpdatePanelCounter.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        private void DeleteCounter(int counterID)
        {
            try
            {
                RCounter remote = new RCounter();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                // A result of 0 rows means nothing was removed and is shown as an error; on
                // success the grid reloads at the current page.
                int numRowsProcessed = remote.DeleteCounter(counterID);
                if (numRowsProcessed > 0)
                {
                    ShowActionMessage("Counter has been removed");
                    LoadCounters(lstCounters.PageIndex);
                }
                else
                {
                    ShowDialogBox("Error", "Counter could not be removed");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        protected void lstCounters_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Header, footer and pager rows carry no data item, so only data rows are
                // formatted.
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Column 2 shows Inactive only for the Inactive status value; any other status
                    // reads as Active.
                    int statusID = Convert.ToInt32(GetGridDataValue(e, "status"));

                    if (statusID == (int)GeneralStatusType.Inactive)
                    {
                        e.Row.Cells[2].Text = "Inactive";
                    }
                    else
                    {
                        e.Row.Cells[2].Text = "Active";
                    }

                    if (Convert.ToInt32(GetGridDataValue(e, "assignedTo")) > 0)
                    {
                        e.Row.Cells[1].Text = GetGridDataValue(e, "assignedToName").ToString();
                    }
                    else
                    {
                        e.Row.Cells[1].Text = "Unassigned";
                    }

                    // The first control in column 4 is the delete button. If the browser confirm
                    // returns false the postback is cancelled, so DeleteCounter runs only after
                    // the user agrees.
                    WebControl deleteButton = (WebControl)e.Row.Cells[4].Controls[0];
                    deleteButton.Attributes.Add("onclick", "return confirm('CAUTION!  Are you sure you want to delete this counter?');");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            ResetForm();
            CloseModal("counter");
        }

        protected void cmdSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // A stored CounterDS from LoadCounter means an edit, and null means a new counter.
                CounterDS dataStruct = (CounterDS)ViewState["counterDS"];

                if (dataStruct == null)
                {
                    dataStruct = new CounterDS();
                }

                dataStruct.CounterName = counterName.Text;
                dataStruct.LocationID = Convert.ToInt32(counterLocation.SelectedItem.Value);
                dataStruct.AssignedTo = Convert.ToInt32(assignedTo.SelectedItem.Value);
                // status item values are numeric GeneralStatusType values, the same form
                // LoadCounter selects by with (int)Status, which is why Enum.Parse accepts them.
                dataStruct.Status = (GeneralStatusType)Enum.Parse(typeof(GeneralStatusType), status.SelectedItem.Value);

                RCounter remote = new RCounter();
                remote.PrimaryConnect = dbConnector.GetConnectionString();

                int numRowsProcessed = remote.WriteCounter(dataStruct);
                if (numRowsProcessed > 0)
                {
                    ShowActionMessage("Information saved");
                    // The grid reloads first, then ResetForm clears the stored counter so the next
                    // time the modal opens it starts a new one.
                    LoadCounters(lstCounters.PageIndex);
                    ResetForm();
                    CloseModal("counter");
                }
                else
                {
                    ShowDialogBox("Error", "Could not save information.  Please try again.");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        private void ResetForm()
        {
            counterName.Text = "";
            counterLocation.ClearSelection();
            counterLocation.SelectedIndex = 0;

            // assignedTo is rebuilt for the first location so it no longer holds users of the last
            // edited counter's location.
            LoadUsers(Convert.ToInt32(counterLocation.SelectedItem.Value));
            status.ClearSelection();
            // Index 1 is the status preselected for a new counter.
            status.SelectedIndex = 1;

            ViewState["counterDS"] = null;
            UpdatePanelCounter.Update();
        }

        /// <summary>
        /// Changing location in the form refreshes the user list, and any earlier assignment is
        /// dropped because LoadUsers preselects Unassigned.
        /// </summary>
        protected void counterLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadUsers(Convert.ToInt32(counterLocation.SelectedItem.Value));
        }
    }
}
