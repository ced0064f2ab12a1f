/*
 * Lists services in a paged grid, filtered by the status dropdown and sorted by category then
 * service name, and edits one service at a time in a modal form. The form's editing state is kept
 * in ViewState across postbacks. "serviceDS" holds the ServiceDS being edited, or null for a new
 * one. "queueHash" holds the List<Queue> of attached queues. LoadService fills both, DoAddQueue
 * and queueList_RowCommand change the list, and LoadServiceQueues rebinds it. SaveRecord writes
 * the service, replaces its queue links and calls ResetForm, which clears both keys so the next
 * save starts a new record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Reflection;
using GalsaRel.LobbyCentral;
using System.Web.Script.Serialization;

namespace ServiceCenter_Web.admin
{
    public partial class Services : PageBase_Admin
    {       
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Clearing the stored record on first load makes SaveRecord treat the form as
                    // a new service until LoadService stores one.
                    ViewState["serviceDS"] = null;
                    LoadServices(0);
                    LoadQueues();

                    // Categories come from LookupTable.GetItems(5), sorted by itemName.
                    // "Uncategorized" with value 0 is put first, and SaveRecord stores that 0 as
                    // CategoryID.
                    LookupTable lt = new LookupTable();
                    lt.PrimaryConnect = dbConnector.GetConnectionString();
                    DataSet lstPriorities = lt.GetItems(5);
                    DataView dv = lstPriorities.Tables[0].DefaultView;
                    dv.Sort = "itemName";
                    lstCategory.DataSource = dv;
                    lstCategory.DataTextField = "itemName";
                    lstCategory.DataValueField = "lutID";
                    lstCategory.DataBind();
                    lstCategory.Items.Insert(0, new ListItem("Uncategorized", "0"));

                    //load service status
                    status.Items.Add(new ListItem("Inactive", ((int)GeneralStatusType.Inactive).ToString()));
                    status.Items.Add(new ListItem("Active", ((int)GeneralStatusType.Active).ToString()));
                    // Index 1 is "Active", which matches the default that ResetForm restores.
                    status.SelectedIndex = 1;

                    // Builds 101 priority choices from 0 to 100. The "----" entry inserted below
                    // has an empty value, which SaveRecord saves as priority 0.
                    for (int i = 0; i <= 100; i++)
                    {
                        priority.Items.Add(new ListItem(i.ToString()));
                    }
                    priority.Items.Insert(0, new ListItem("----", ""));
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        private void LoadServices(int pageIndex)
        {
            try
            {
                RService rs = new RService();
                rs.PrimaryConnect = dbConnector.GetConnectionString();
                DataTable dt = rs.GetServices();
                DataView dv = dt.DefaultView;

                // Any lstStatus index other than 2 filters on the status column by the selected
                // value, and index 2 leaves every row in the view.
                if (lstStatus.SelectedIndex != 2)
                {
                    dv.RowFilter = "status = " + lstStatus.SelectedItem.Value;
                }
                
                dv.Sort = "itemName, serviceName";

                lstServices.DataSource = dv;
                // The page index is set before DataBind so the grid renders the requested page of
                // the filtered, sorted view.
                lstServices.PageIndex = pageIndex;
                lstServices.DataBind();
            }
            catch (Exception ex)
            {
                throw new Exception("LoadServices:  " + ex.Message);
            }
        }

        private void ResetForm(bool resetCategory)
        {
            ViewState["serviceDS"] = null;
            ViewState["queueHash"] = null;
            lblQueueNeeded.Visible = false;
            serviceName.Text = "";

            // SaveRecord passes false when the form stays open after a save, so the chosen
            // category carries over to the next entry.
            if (resetCategory)
            {
                lstCategory.ClearSelection();
                lstCategory.SelectedIndex = 0;
            }

            status.ClearSelection();
            status.SelectedIndex = 1;
            // Priority returns to the empty "----" entry and duration to 30.
            SetDropDownListSelection("", priority);
            SetDropDownListSelection(30, duration);
            notes.Text = "";
            colorCode.Text = "";
            emailList.Text = "";
            kioskDescription.Text = "";
            SetDropDownListSelection("true", showInKiosk);
            defaultDescription.Checked = false;

            // Runs after colorCode is cleared, so the swatch goes back to white.
            SetBackgroundSwatch();
            
            lstQueue.ClearSelection();            
            lstQueue.SelectedIndex = 0;

            // Binding null empties the attached-queue grid to match the cleared "queueHash".
            queueList.DataSource = null;
            queueList.DataBind();

            UpdatePanelService.Update();
        }

        protected void cmdCreate_Click(object sender, EventArgs e)
        {
            OpenModal("service");
            SetAjaxFocus(serviceName);
        }

        protected void cmdSubmit_Click(object sender, EventArgs e)
        {
            SaveRecord(false);
        }

        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            ResetForm(true);
            CloseModal("service");
        }

        protected void lstServices_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            LoadServices(e.NewPageIndex);
        }

        protected void lstServices_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Only data rows carry a status value and a delete button, so header, footer and
                // pager rows are left alone.
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    int status = Convert.ToInt32(GetGridDataValue(e, "status"));

                    // Cell 4 shows the status as text instead of the raw numeric value.
                    if (status == (int)GeneralStatusType.Inactive)
                    {
                        e.Row.Cells[4].Text = "Inactive";
                    }
                    else
                    {
                        e.Row.Cells[4].Text = "Active";
                    }

                    bool isDefaultDesc = false;
                    // Notes can hold JSON with KioskDescription and IsDefaultKioskDesc. When they
                    // do, a non-empty kiosk description replaces the text in cell 1, HTML-encoded,
                    // and the flag drives the "Yes" in cell 2. Notes that are not JSON leave both
                    // cells as bound.
                    var note = GetGridDataValue(e, "notes").ToString();
                    if (!string.IsNullOrEmpty(note))
                    {
                        if (RBase.IsJSON(note))
                        {
                            var ser = new JavaScriptSerializer();
                            NoteJSON deserializedNote = ser.Deserialize<NoteJSON>(note);
                            if (!string.IsNullOrEmpty(deserializedNote.KioskDescription))
                            {
                                e.Row.Cells[1].Text = HttpUtility.HtmlEncode(deserializedNote.KioskDescription);
                            }
                            isDefaultDesc = deserializedNote.IsDefaultKioskDesc;
                        }
                    }

                    if (isDefaultDesc)
                    {
                        e.Row.Cells[2].Text = "Yes";
                    }

                    // The first control in cell 6 is taken to be the delete LinkButton. The
                    // confirm() result cancels the postback when the user declines.
                    LinkButton button = (LinkButton)e.Row.Cells[6].Controls[0];
                    button.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this service?');");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        protected void lstServices_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // For "Page" commands the argument is a page number, not a row index, so they are
                // left to lstServices_PageIndexChanging.
                if (!e.CommandName.Equals("Page"))
                {
                    int index = Convert.ToInt32(e.CommandArgument);
                    // The argument is the row's index on the current page, and DataKeys is indexed
                    // the same way, so it yields that row's service ID.
                    int serviceID = Convert.ToInt32(lstServices.DataKeys[index].Value);

                    switch (e.CommandName)
                    {
                        case "cmdModifyService":
                            // The form is reset before loading so that no queues or fields from an
                            // earlier edit remain.
                            ResetForm(true);
                            LoadService(serviceID);
                            OpenModal("service");
                            SetAjaxFocus(serviceName);
                            break;

                        case "cmdDeleteService":
                            DeleteService(serviceID);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        private void LoadService(int serviceID)
        {
            try
            {
                RService rs = new RService();
                rs.PrimaryConnect = dbConnector.GetConnectionString();
                ServiceDS result = rs.GetService(serviceID);
                // The stored ServiceDS keeps its ServiceID, so SaveRecord updates this record
                // instead of creating one, and its queue-count check is skipped.
                ViewState["serviceDS"] = result;
                serviceName.Text = result.ServiceName;


                SetDropDownListSelection(result.CategoryID, lstCategory);
                SetDropDownListSelection(result.Priority, priority);
                SetDropDownListSelection(result.Duration, duration);
                notes.Text = result.Notes;
                colorCode.Text = result.ColorCode;
                kioskDescription.Text = result.KioskDescription;
                SetDropDownListSelection(result.ShowInKiosk.ToString(), showInKiosk);
                defaultDescription.Checked = result.IsDefaultKioskDesc;
                SetBackgroundSwatch();

                SetDropDownListSelection(((int)result.Status).ToString(), status);

                if (result.EmailList != null)
                {
                    // Addresses are shown one per line. SaveRecord splits them back on '\r' and
                    // '\n'.
                    emailList.Text = string.Join("\n", result.EmailList);
                }

                RLMQueue rq = new RLMQueue();
                rq.PrimaryConnect = dbConnector.GetConnectionString();
                DataView dvQueues = rq.GetQueuesByServiceID(serviceID);

                // Current queue links are copied into Queue objects so the user can add or remove
                // them in ViewState before saving.
                List<Queue> queueHash = new List<Queue>();
                foreach (DataRowView drv in dvQueues)
                {
                    Queue q = new Queue();
                    q.QueueID = Convert.ToInt32(drv["queueID"]);
                    q.QueueName = drv["queueName"].ToString();
                    queueHash.Add(q);
                }

                ViewState["queueHash"] = queueHash;
                LoadServiceQueues();

                UpdatePanelService.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        private void DeleteService(int serviceID)
        {
            try
            {
                RService rs = new RService();
                rs.PrimaryConnect = dbConnector.GetConnectionString();

                // A service that is in use is never deleted. The user is pointed to the Inactive
                // status instead.
                if (!rs.IsServiceInUse(serviceID))
                {
                    if (rs.DeleteService(serviceID))
                    {
                        ShowDialogBox("Delete Service", "Service has been deleted.");
                        // Reloads the page the user was on so the grid reflects the removal.
                        LoadServices(lstServices.PageIndex);
                    }
                    else
                    {
                        ShowDialogBox("Failed", "Service could not be deleted.  Please try again");
                    }
                }
                else
                {
                    ShowDialogBox("Service In-Use", "This service is in-use and cannot be deleted.  You can change the status to Inactive to prevent it from being used.", 450);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("DeleteService:  " + ex.Message);
            }
        }
       
        protected void cmdSaveNew_Click(object sender, EventArgs e)
        {
            SaveRecord(true);
        }

        /// <summary>
        /// keepOpen is true for "save and new". The form is then cleared, except for the category,
        /// and stays open. Otherwise a confirmation is shown and the modal closes.
        /// </summary>
        private void SaveRecord(bool keepOpen)
        {
            try
            {
                ServiceDS item;
                bool isValid = true;
                List<Queue> tmpHash = (List<Queue>)ViewState["queueHash"];

                if (ViewState["serviceDS"] != null)
                {
                    item = (ServiceDS)ViewState["serviceDS"];
                }
                else
                {
                    item = new ServiceDS();
                }

                //check queue count
                if (item.ServiceID == 0)
                {
                    if (tmpHash == null)
                    {
                        isValid = false;
                    }
                    else
                    {
                        if (tmpHash.Count == 0)
                        {
                            isValid = false;
                        }
                    }

                    if (!isValid)
                    {
                        lblQueueNeeded.Visible = true;
                        UpdatePanelService.Update();
                    }
                }

                if (isValid)
                {
                    item.ServiceName = serviceName.Text;
                    item.CategoryID = Convert.ToInt32(lstCategory.SelectedItem.Value);
                    // The empty "----" priority is saved as 0.
                    if (!string.IsNullOrEmpty(priority.SelectedItem.Value))
                    {
                        item.Priority = Convert.ToInt32(priority.SelectedItem.Value);
                    }
                    else
                    {
                        item.Priority = 0;
                    }
                    item.Status = (GeneralStatusType)Enum.Parse(typeof(GeneralStatusType), status.SelectedItem.Value);
                    item.Notes = notes.Text;
                    item.ShowInKiosk = Convert.ToBoolean(showInKiosk.SelectedItem.Value);
                    item.KioskDescription = kioskDescription.Text;
                    item.IsDefaultKioskDesc = defaultDescription.Checked;
                    item.Duration = Convert.ToInt32(duration.SelectedItem.Value);
                    // A color without a leading "#" gets one added, so "ff0000" becomes "#ff0000".
                    // An empty box is saved as an empty string.
                    string color = "";
                    if (!colorCode.Text.Equals(""))
                    {
                        if (colorCode.Text.StartsWith("#"))
                        {
                            color = colorCode.Text;
                        }
                        else
                        {
                            color = "#" + colorCode.Text;
                        }
                    }
                    item.ColorCode = color;
                    
                    // Lines are split on both '\r' and '\n' with empty entries removed, so
                    // "a@x\r\nb@x" gives two addresses. An empty box saves null.
                    if (!emailList.Text.Equals(""))
                    {
                        item.EmailList = emailList.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        item.EmailList = null;
                    }

                    RService rs = new RService();
                    rs.PrimaryConnect = dbConnector.GetConnectionString();
                    // A positive return is read as the saved service's ID. Anything else reports
                    // failure and leaves the form open.
                    int serviceID = rs.WriteService(item);

                    if (serviceID > 0)
                    {
                        // Queue links are replaced as a whole: all links for the service are
                        // deleted, then each queue in the list is written. A null list leaves
                        // existing links untouched. An empty list, possible only for an existing
                        // service, removes them all.
                        if (tmpHash != null)
                        {
                            RLMQueue rq = new RLMQueue();
                            rq.PrimaryConnect = dbConnector.GetConnectionString();
                            rq.DeleteServiceQueueRelationship(serviceID);

                            foreach (Queue q in tmpHash)
                            {
                                rq.WriteQueueServices(q.QueueID, serviceID);
                            }
                        }

                        LoadServices(lstServices.PageIndex);

                        if (!keepOpen)
                        {
                            ShowDialogBox("Save Service", "Settings have been saved.");
                            ResetForm(true);
                            CloseModal("service");
                        }
                        else
                        {
                            // ResetForm clears "serviceDS", so the next save creates a new service
                            // even if this one was an edit.
                            ResetForm(false);
                            SetAjaxFocus(serviceName);
                        }
                    }
                    else
                    {
                        ShowDialogBox("Failed", "Could not save service.  Please try again.");
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadServices(0);
        }

        protected void colorCode_TextChanged(object sender, EventArgs e)
        {
            SetBackgroundSwatch();
        }

        /// <summary>
        /// Previews the color box using the same "#" prefix rule as SaveRecord. Text that
        /// ColorTranslator.FromHtml cannot parse leaves the preview white.
        /// </summary>
        private void SetBackgroundSwatch()
        {
            bgColorTester.BackColor = System.Drawing.Color.White;

            if (!colorCode.Text.Equals(""))
            {
                string color = "";
                if (colorCode.Text.StartsWith("#"))
                {
                    color = colorCode.Text;
                }
                else
                {
                    color = "#" + colorCode.Text;
                }

                try
                {
                    bgColorTester.BackColor = System.Drawing.ColorTranslator.FromHtml(color);
                }
                catch (Exception)
                {
                    bgColorTester.BackColor = System.Drawing.Color.White;
                }

            }

            UpdatePanelService.Update();
        }
      
        private void LoadQueues()
        {
            try
            {
                lstQueue.ClearSelection();
                lstQueue.Items.Clear();

                RLMQueue rq = new RLMQueue();
                rq.PrimaryConnect = dbConnector.GetConnectionString();
                DataTable dtQueues = rq.GetQueues();
                DataView dv = dtQueues.DefaultView;
                // Only rows with queueStatus 1 are offered, sorted by location then queue name so
                // each location's queues are listed together.
                dv.RowFilter = "queueStatus = 1";
                dv.Sort = "locationName, queueName";

                // tmpLocation starts at 0, so the first row opens a location group unless its
                // locationID is 0. Each later change of locationID opens a new group.
                int tmpLocation = 0;

                foreach (DataRowView drv in dv)
                {
                    ListItem item = null;

                    // With a single queue, no groups are added and the queue is the only item.
                    if (dv.Count > 1)
                    {
                        int locationID = Convert.ToInt32(drv["locationID"]);
                        if (locationID != tmpLocation)
                        {
                            lstQueue.AddItemGroup(drv["locationName"].ToString());
                            item = new ListItem(drv["queueName"].ToString(), drv["queueID"].ToString());
                            tmpLocation = locationID;
                        }
                        else
                        {
                            item = new ListItem(drv["queueName"].ToString(), drv["queueID"].ToString());
                        }
                    }
                    else
                    {
                        item = new ListItem(drv["queueName"].ToString(), drv["queueID"].ToString());
                    }
                    lstQueue.Items.Add(item);
                }

                // With more than one queue, a "---" entry with an empty value is placed first so
                // nothing is selected. With one queue, that queue is preselected.
                if (dv.Count > 1)
                {
                    lstQueue.Items.Insert(0, new ListItem("---", ""));
                }
                else
                {
                    lstQueue.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("LoadQueues:  " + ex.Message);
            }
        }

        private void DoAddQueue()
        {
            try
            {
                List<Queue> tmpHash = (List<Queue>)ViewState["queueHash"];
                if (tmpHash == null)
                    tmpHash = new List<Queue>();

                Queue queueItem = new Queue();
                queueItem.QueueID = Convert.ToInt32(lstQueue.SelectedItem.Value);
                queueItem.QueueName = lstQueue.SelectedItem.Text;

                // Queues are matched by QueueID, so picking a queue that is already attached
                // changes nothing.
                bool isFound = tmpHash.Any(item => item.QueueID == queueItem.QueueID);

                if (!isFound)
                {
                    tmpHash.Add(queueItem);
                    ViewState["queueHash"] = tmpHash;

                    LoadServiceQueues();                   
                }

                UpdatePanelService.Update();
            }
            catch (Exception ex)
            {
                ThrowException(new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        protected void queueList_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                List<Queue> tmpHash = (List<Queue>)ViewState["queueHash"];

                // The row index is used as the list position because queueList is bound directly
                // to this list in the same order.
                int index = Convert.ToInt32(e.CommandArgument);
                tmpHash.RemoveAt(index);
                ViewState["queueHash"] = tmpHash;

                LoadServiceQueues();
            }
            catch (Exception ex)
            {
                ThrowException(new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        protected void lstQueue_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the "---" entry when there are several queues. When the list has exactly
            // one item, that item is the single queue and is added.
            if (lstQueue.SelectedIndex > 0 || lstQueue.Items.Count == 1)
            {
                DoAddQueue();
            }

        }

        private void LoadServiceQueues()
        {
            try
            {                
                // The list may be null. In that case the grid is bound to nothing and shows no
                // rows.
                List<Queue> tmpHash = (List<Queue>)ViewState["queueHash"];
                queueList.DataSource = tmpHash;
                queueList.DataBind();

                UpdatePanelService.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace }));
            }
        }
    }

    /// <summary>
    /// Marked serializable because lists of Queue are stored in ViewState.
    /// </summary>
    [Serializable]
    public class Queue
    {
        public int QueueID { get; set; }
        public string QueueName { get; set; }
    }
}
