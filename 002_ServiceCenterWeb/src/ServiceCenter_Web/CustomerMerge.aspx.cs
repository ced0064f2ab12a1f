using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using log4net;
using log4net.Config;
using GalsaRel.LobbyCentral;
using DataStruct = GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using System.Net.Mail;
using System.Web.Security;

namespace ServiceCenter_Web
{
    public partial class CustomerMerge : PageBase_LoggedIn
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // If this is an initial load of the page
            if (!IsPostBack)
            {
                // Assign the proper personDescriptor texts to the filterLabel controls
                searchLabel.Text = String.Format("Name, Phone, Account Number, or {0} Number:", systemData.PersonDescriptor);
                searchLabel2.Text = String.Format("Name, Phone, Account Number, or {0} Number:", systemData.PersonDescriptor);
                // Confirm the Cancel action
                cmdCancel.Attributes.Add("onclick", "return confirm('Cancel this operation?');");
                // Confirm the Merge action
                cmdMerge.Attributes.Add("onclick", "return confirm('Merge selected records into the primary customer record?  This action CANNOT be undone.');");
               
            }
        }

        /// <summary>
        /// Clears the pending selection and reloads the page from its first step.
        /// </summary>
        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            ViewState["mergeList"] = null;

            // Passing false lets the request finish instead of aborting the thread; the redirect
            // still happens.
            Response.Redirect("CustomerMerge.aspx", false);
        }

        /// <summary>
        /// The primary id was stored as the raw form string; Convert.ToInt32 gives 0 when it is
        /// absent and throws when it is not numeric.
        /// </summary>
        protected void cmdMerge_Click(object sender, EventArgs e)
        {
            try
            {
                // Get the info from the ViewState
                int primaryCustomerID = Convert.ToInt32(ViewState["primaryCustomerID"]);
                int mergeCount = 0;
                // Ids ticked on the merge grid, kept across postbacks and grid pages; null until a
                // box has first been changed.
                List<int> mergeList = (List<int>)ViewState["mergeList"];
                if (mergeList != null)
                {
                    mergeCount = mergeList.Count;
                }

                // If they have selected a record...
                if (mergeCount > 0)
                {
                    // Runs only with at least one id; an empty or absent list never reaches the
                    // database.
                    int merged = DoMerge(primaryCustomerID, mergeList);
                   

                    // Cleared after a successful merge, so a second click cannot resubmit ids that
                    // were already deleted.
                    ViewState["mergeList"] = null;

                    ShowDialogBox("Merge Complete", String.Format("Merge completed.  {0} records were merged and deleted.", merged), "CustomerMerge.aspx");
                }
                else
                {
                    ShowDialogBox("No Records Selected", "You must select at least one record to merge with the primary customer record.");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

            finally
            {
                // In case we ended up here as a result of an exception, we have to Display the UI after raising a dialog box, otherwise, the dialog box will NEVER appear
                UnblockUI();
            }
        }

        /// <summary>
        /// Searches for active customers by name, phone, or account number
        /// </summary>
        /// <param name="targetGrid">The grid to put the results into</param>
        /// <param name="searchString">The search string</param>
        /// <param name="pageIndex">Grid paging index</param>
        /// <returns>The number of records found</returns>
        private int SearchCustomers(GridView targetGrid, String searchString, int pageIndex)
        {
            DataSet dSet;
            DataView dView;

            try
            {
                RCustomer customer = new RCustomer();
                customer.PrimaryConnect = dbConnector.GetConnectionString();
                dSet = customer.FindCustomers(searchString, CustomerStatus.Active);
                dView = dSet.Tables[0].DefaultView;
                dView.Sort = "lastName, firstName, middleName";
                // The merge grid never lists the primary customer, e.g. "customerID <> 42";
                // converting to int keeps the filter text a plain number.
                if (targetGrid == lstMergingCustomers) dView.RowFilter = String.Format("customerID <> {0}", Convert.ToInt32(ViewState["primaryCustomerID"]));
                targetGrid.DataSource = dView;
                targetGrid.PageIndex = pageIndex;
                targetGrid.DataBind();

                // Change the column headers to match the system's person descriptor values
                if (dView.Count > 0)
                {
                    // HeaderRow exists only when rows were bound, hence the count check; column 5
                    // is assumed to hold the person number.
                    targetGrid.HeaderRow.Cells[5].Text = String.Format("{0} Number", systemData.PersonDescriptor);
                }

                // The count is taken after the row filter, so for the merge grid it excludes the
                // primary customer.
                return dView.Count;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Moves from picking the primary record to picking the records merged into it.
        /// </summary>
        protected void cmdPrimaryContinue_Click(object sender, EventArgs e)
        {
            try
            {
                // Find out which record they chose as the primary record
                if (!String.IsNullOrEmpty(Request.Form["RadioButton"]))
                {
                    // Save the ID of the primary customer in the ViewState
                    ViewState["primaryCustomerID"] = Request.Form["RadioButton"];

                    // Show who the selected primary customer is
                    selectedCustomerLabel.Text = String.Format("Selected Customer ID {0}", HttpUtility.HtmlEncode(Request.Form["RadioButton"]));
                    selectedCustomerLabel.Visible = true;

                    // Hide the selection panel and show the merge panel
                    PanelPrimaryCustomer.Visible = false;
                    PanelMergeCustomer.Visible = true;

                    // The panels are updated explicitly, so a partial postback refreshes only what
                    // is listed here.
                    UpdatePanel1.Update();
                }
                else
                {
                    ShowDialogBox("Selection Required", "Please select the primary customer record to keep");
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstPrimaryCustomer_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // The search runs again using the current text box contents, so text edited since
                // the last search changes which rows the new page shows.
                int recordCount = SearchCustomers(lstPrimaryCustomer, searchString.Text, e.NewPageIndex);

                PanelPrimaryCustomer.Visible = true;
                if (recordCount > 0)
                {
                    cmdPrimaryContinue.Visible = true;
                }
                else
                {
                    cmdPrimaryContinue.Visible = false;
                }

                UpdatePanelPrimaryCustomer.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void cmdSearch_Click(object sender, EventArgs e)
        {
            try
            {
                // If the search string is not empty...
                if (!String.IsNullOrEmpty(searchString.Text))
                {
                    selectedCustomerLabel.Visible = false;
                    UpdatePanel1.Update();
                    // A new search always starts on the first grid page.
                    int recordCount = SearchCustomers(lstPrimaryCustomer, searchString.Text, 0);

                    PanelPrimaryCustomer.Visible = true;
                    if (recordCount > 0)
                    {
                        cmdPrimaryContinue.Visible = true;
                    }
                    else
                    {
                        cmdPrimaryContinue.Visible = false;
                    }

                    UpdatePanelPrimaryCustomer.Update();
                }
                else
                {
                    ShowDialogBox("Error", String.Format("Enter customer's name, phone, account number, or {0} number:", systemData.PersonDescriptor.ToLower()));
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

            finally
            {
                // In case we ended up here as a result of an exception, we have to Display the UI after raising a dialog box, otherwise, the dialog box will NEVER appear
                UnblockUI();
            }
        }

        protected void cmdSearchMerge_Click(object sender, EventArgs e)
        {
            try
            {
                // If the search string is not empty...
                if (!String.IsNullOrEmpty(searchStringMerge.Text))
                {
                    int recordCount = SearchCustomers(lstMergingCustomers, searchStringMerge.Text, 0);

                    PanelMergeCustomerList.Visible = true;
                    if (recordCount > 0)
                    {
                        cmdMerge.Enabled = true;
                    }
                    else
                    {
                        cmdMerge.Enabled = false;
                    }

                    UpdatePanelMergeCustomers.Update();
                }
                else
                {
                    ShowDialogBox("Error", String.Format("Enter customer's name, phone, account number, or {0} number:", systemData.PersonDescriptor.ToLower()));
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

            finally
            {
                // In case we ended up here as a result of an exception, we have to Display the UI after raising a dialog box, otherwise, the dialog box will NEVER appear
                UnblockUI();
            }
        }

        protected void lstMergingCustomers_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                int recordCount = SearchCustomers(lstMergingCustomers, searchStringMerge.Text, e.NewPageIndex);

                PanelMergeCustomerList.Visible = true;
                if (recordCount > 0)
                {
                    cmdMerge.Enabled = true;
                }
                else
                {
                    cmdMerge.Enabled = false;
                }

                UpdatePanelMergeCustomers.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        private int DoMerge(int primaryCustomerID, List<int> mergeList)
        {
            try
            {
                int mergedCount = 0;
                RCustomer customer = new RCustomer();
                customer.PrimaryConnect = dbConnector.GetConnectionString();
                RAccount accountData = new RAccount();
                accountData.PrimaryConnect = dbConnector.GetConnectionString();

                // Loop through each item in the mergelist and move data/delete the customer
                foreach (int id in mergeList)
                {
                    // Merge the customer's data into the primary customer
                    customer.MergeCustomer(id, primaryCustomerID);

                    // Then delete the customer
                    customer.DeleteCustomer(id);
          
                    RCustomField custom = new RCustomField();
                    custom.PrimaryConnect = dbConnector.GetConnectionString();
            
                    mergedCount++;
                }

                // Return the number of merged customers
                return mergedCount;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        protected void mergeCustomerCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                CheckBox selectBox = (CheckBox)sender;
                // The checkbox carries its customer id in data-value; a missing attribute converts
                // to 0.
                int id = Convert.ToInt32(selectBox.Attributes["data-value"]);   // Get the ID stored in the checkbox

                // Get the current object form the ViewState
                List<int> mergeList = (List<int>)ViewState["mergeList"];
                if (mergeList == null) mergeList = new List<int>();

                // See if this value is in the list already
                int idIndex = -1;
                // Because an id is added only when absent, it appears at most once, and this finds
                // its single position.
                int counter = 0;
                foreach (int listID in mergeList)
                {
                    if (listID == id) idIndex = counter;
                    counter++;
                }

                // If it was found, see if it has been removed
                if (idIndex >= 0)
                {
                    // A listed id is removed only when its box is now unchecked.
                    if (!selectBox.Checked) mergeList.RemoveAt(idIndex);
                }
                // If it was not found, add it
                else
                {
                    // An id not yet in the list is appended.
                    mergeList.Add(id);
                }

                // Store it back in the ViewState
                ViewState["mergeList"] = mergeList;
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void lstMergingCustomers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // When a new row is being databound...
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Get the current object form the ViewState
                    List<int> mergeList = (List<int>)ViewState["mergeList"];
                    int primaryCustomerID = Convert.ToInt32(ViewState["primaryCustomerID"]);

                    // Get the customer ID for this row
                    int customerID = Convert.ToInt32(GetGridDataValue(e, "customerID"));

                    // The row filter already removes the primary record; disabling its box keeps
                    // it from being selected as well.
                    if (customerID == primaryCustomerID)
                    {
                        ((CheckBox)e.Row.Cells[0].Controls[1]).Enabled = false;
                    }

                    // Ticks are restored from the list on every bind, so selections survive paging
                    // and searching again.
                    if (mergeList == null) mergeList = new List<int>();
                    ((CheckBox)e.Row.Cells[0].Controls[1]).Checked = mergeList.Contains(customerID);

                   string extDatas = GetGridDataStringValue(e, "extData");
                    // Only extData that parses as JSON is read; otherwise the cell keeps its bound
                    // value.
                    if (RBase.IsJSON(extDatas))
                    {
                        System.Web.Script.Serialization.JavaScriptSerializer javaScriptSerializer =

                        new System.Web.Script.Serialization.JavaScriptSerializer();
                        DataStruct.ExtendedCustData extendedCustData;
                        extendedCustData = javaScriptSerializer.Deserialize<DataStruct.ExtendedCustData>(extDatas);

                        // Cell Text is written as raw HTML, so the message is encoded first.
                        e.Row.Cells[9].Text = HttpUtility.HtmlEncode(extendedCustData.TicklerMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        protected void lstPrimaryCustomer_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // When a new row is being databound...
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    string extDatas = GetGridDataStringValue(e, "extData");
                    if (RBase.IsJSON(extDatas))
                    {
                        System.Web.Script.Serialization.JavaScriptSerializer javaScriptSerializer =

                        new System.Web.Script.Serialization.JavaScriptSerializer();
                        DataStruct.ExtendedCustData extendedCustData = javaScriptSerializer.Deserialize<DataStruct.ExtendedCustData>(extDatas);

                        e.Row.Cells[9].Text = HttpUtility.HtmlEncode(extendedCustData.TicklerMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this message also carries the stack trace.
                throw new Exception(string.Format("{0}.{1}:{2} {3}",
                       MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        protected void selectAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Toggle each row's checkbox and update the merge list
                foreach (GridViewRow row in lstMergingCustomers.Rows)
                {
                    // Rows holds only the grid's current page, so boxes on other pages and their
                    // ids stay as they were.
                    CheckBox cb = (CheckBox)row.Cells[0].FindControl("mergeCustomerCheckbox");
                    if (cb.Checked)
                        cb.Checked = false;
                    else
                        cb.Checked = true;

                    int id = Convert.ToInt32(cb.Attributes["data-value"]);   // Get the ID stored in the checkbox

                    // Get the current object form the ViewState
                    List<int> mergeList = (List<int>)ViewState["mergeList"];
                    if (mergeList == null) mergeList = new List<int>();

                    // See if this value is in the list already
                    int idIndex = -1;
                    int counter = 0;
                    foreach (int listID in mergeList)
                    {
                        if (listID == id) idIndex = counter;
                        counter++;
                    }

                    // If it was found, see if it has been removed
                    if (idIndex >= 0)
                    {
                        // The same list rules as mergeCustomerCheckbox_CheckedChanged apply to
                        // each row in turn.
                        if (!cb.Checked) mergeList.RemoveAt(idIndex);
                    }
                    // If it was not found, add it
                    else
                    {
                        mergeList.Add(id);
                    }

                    // Store it back in the ViewState
                    ViewState["mergeList"] = mergeList;

                    
                }

            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }
    }
}
