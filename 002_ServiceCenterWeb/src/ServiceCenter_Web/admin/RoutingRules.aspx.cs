using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using AS = GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.Utils;
using System.Reflection;

namespace ServiceCenter_Web.admin
{
    public partial class RoutingRules : PageBase_Admin
    {
        /// <summary>
        /// EVENT:  PAGE LOAD
        /// 
        /// Occurs when the page is loaded.  It will then initialize all
        /// the items that need to be defaulted when the page first
        /// loads.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // List items are added only on the first request. On postbacks the drop-downs come
                // back from ViewState, so adding them again would duplicate every entry.
                if (!IsPostBack)
                {

                    // The grid is bound only on the first request. Later postbacks rebind it
                    // through LoadRules after a save, a delete or a page change.
                    this.LoadRules(0);


                    //Populate the Rule Type Drop Down list
                    ruleType.Items.Add(new ListItem("Customer's first name", ((int)RuleType.FIRST_NAME).ToString()));
                    ruleType.Items.Add(new ListItem("Customer's last name", ((int)RuleType.LAST_NAME).ToString()));
                    ruleType.Items.Add(new ListItem("Service selected", ((int)RuleType.SERVICE).ToString()));

                    //Populate the Condition Drop Down list
                    condition.Items.Add(new ListItem("Equal to Condition 1", ((int)RuleCondition.EQUALTO).ToString()));
                    condition.Items.Add(new ListItem("Is between Condition 1 and Condition 2", ((int)RuleCondition.BETWEEN).ToString()));

                    // LoadLocations must run before LoadServices and LoadEmployees. Both read
                    // lstLocation.SelectedItem, which is the first location until the user picks
                    // another.
                    this.LoadLocations();
                    this.LoadServices(conditionService);
                    this.LoadEmployees();
                }

            }
            catch (Exception ex)
            {
                // Event handlers report failures through ThrowException, while helper methods only
                // wrap and rethrow to their caller.
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// HELPER METHOD:  LOAD LOCATIONS
        /// 
        /// </summary>
        private void LoadLocations()
        {
            try
            {
                RLocation locAPI;
                DataView dv;

                //Get the locations that are active
                locAPI = new RLocation();
                locAPI.PrimaryConnect = this.dbConnector.GetConnectionString();

                dv = locAPI.GetLocations().DefaultView;
                dv.Sort = "locationName";

                //Add the locations to the drop down list
                foreach (DataRowView drv in dv)
                {
                    this.lstLocation.Items.Add(new ListItem(drv["locationName"].ToString(), drv["locationID"].ToString()));
                }

                //Check if no locations were found
                if (dv.Count == 0)
                    this.lstLocation.Items.Add(new ListItem("NO ACTIVE LOCATIONS FOUND", ""));
            }
            catch (Exception ex)
            {
                // The exception is rethrown with the class and method name in front, and the inner
                // message and stack trace are kept as text. The page handler's ThrowException then
                // reports where it failed.
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// HELPER METHOD:  LOAD EMPLOYEES
        /// 
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                RUser userAPI;
                DataView dv;

                //Get the employees that are active
                userAPI = new RUser();
                userAPI.PrimaryConnect = this.dbConnector.GetConnectionString();

                // This needs a selected location with a numeric value. The placeholder that
                // LoadLocations adds when there are no locations has an empty value, and
                // Convert.ToInt32 rejects that.
                dv = userAPI.GetUsers(System.Convert.ToInt32(lstLocation.SelectedItem.Value), false).DefaultView;
                dv.Sort = "firstName, lastName";

                //Add the employees to the drop down lists
                foreach (DataRowView drv in dv)
                {
                    // The two lists get the same employees, keyed by userID. LoadEmployees only
                    // appends, so callers clear both lists first.
                    actionOptions.Items.Add(new ListItem(String.Format("{0} {1}", drv["firstName"], drv["lastName"]), drv["userID"].ToString()));
                    actionOptions2.Items.Add(new ListItem(String.Format("{0} {1}", drv["firstName"], drv["lastName"]), drv["userID"].ToString()));
                }

                //Check if no employees were found
                if (dv.Count == 0)
                    this.actionOptions.Items.Add(new ListItem("--- No active user accounts ---", ""));

                // "First Available" is inserted after the loop so it is always the top entry. Its
                // value 0 is what RouteToSecondary stores for it.
                actionOptions2.Items.Insert(0, new ListItem("First Available", "0"));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// HELPER METHOD:  LOAD SERVICES
        /// 
        /// Loads the services for the selected location and slots
        /// them into drop down list.  Only active services are loaded.
        /// 
        /// </summary>
        /// <param name="list"></param>
        private void LoadServices(DropDownList list)
        {
            try
            {
                RService serviceAPI;
                DataView dv;

                //Get the services for the selected location
                serviceAPI = new RService();
                serviceAPI.PrimaryConnect = this.dbConnector.GetConnectionString();
                dv = serviceAPI.GetServicesByLocation(System.Convert.ToInt32(lstLocation.SelectedItem.Value), false).DefaultView;
                // Only status 1 services pass the filter, so dv.Count below counts only active
                // services. The placeholder appears when a location has only inactive services.
                dv.RowFilter = "status = 1";
                dv.Sort = "serviceName";


                //Load the services into the control
                foreach (DataRowView drv in dv)
                {
                    string name = drv["serviceName"].ToString();
                    int status = System.Convert.ToInt32(drv["status"]);
                    string queueName = drv["queueName"].ToString();

                    //Load the active service only
                    if (status == 1)
                    {
                        // The text shows the service with its queue, for example "Billing
                        // [Front]". The value is serviceID, which a SERVICE rule stores as
                        // Condition1.
                        list.Items.Add(new ListItem(String.Format("{0} [{1}]", name, queueName), drv["serviceID"].ToString()));
                    }
                }

                if (dv.Count == 0)
                    list.Items.Add(new ListItem("--- No active services ----", ""));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// HELPER METHOD:  LOAD RULES
        /// 
        /// Loads the rules into the grid
        /// 
        /// </summary>
        /// <param name="pageIndex"></param>
        private void LoadRules(int pageIndex)
        {
            try
            {
                FSRoutingRule API = new FSRoutingRule();
                API.PrimaryConnect = this.dbConnector.GetConnectionString();

                List<RuleDS> rules = API.GetRules(false);

                lstRules.DataSource = rules;
                lstRules.PageIndex = pageIndex;
                lstRules.DataBind();

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// EVENT:  CMD CREATE CLICK
        /// 
        /// Occurs when the user clicks the button to create a new
        /// rule.  It will then open the modal window.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void cmdCreate_Click(object sender, EventArgs e)
        {
            try
            {
                this.OpenModal("rule");
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// EVENT:  LIST RULES ROW DATA BOUND
        /// 
        /// Occurs when GridView binds the data to the row.  We need
        /// to check if the row is active or deactive and change the
        /// status text in the grid.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstRules_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    Boolean isActive = System.Convert.ToBoolean(this.GetGridDataValue(e, "IsActive"));

                    if (isActive)
                    {
                        // Cell 2 is the status column, so this depends on the column order in the
                        // grid markup.
                        e.Row.Cells[2].Text = "Active";
                    }
                    else
                    {
                        e.Row.Cells[2].Text = "Inactive";
                    }
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// EVENT:  ROW COMMAND
        /// 
        /// Occurs when the user clicks a command button in the 
        /// grid.  We need to perform some action based on
        /// the command name issued by the grid.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstRules_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                //If we are not paging issue the command
                if (!this.IsPaging(e))
                {
                    int itemID = GetDataKeyValue(this.lstRules, e);

                    switch (e.CommandName)
                    {
                        case "modifyRule":             //Modify the rule
                            this.ModifyRule(itemID);
                            break;

                        case "deleteRule":             //Delete the rule
                            this.DeleteRule(itemID);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// EVENT:  CMD CANCEL CLICK
        /// 
        /// Occurs when the user clicks the cancel button in the rule
        /// window.  It will then close the window.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            try
            {
                this.ResetForm();
                // This drops the rule held for editing so the next Save cannot write to it.
                this.ViewState["ruleDS"] = null;
                this.CloseModal("rule");
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// HELPER METHOD:  MODIFY RULE
        /// 
        /// Loads the specified rule into the control for modification.
        /// 
        /// </summary>
        /// <param name="itemID"></param>
        private void ModifyRule(int itemID)
        {
            try
            {
                // ResetForm selects the first location and reloads the lists. The rule's own
                // values below then overwrite those defaults.
                this.ResetForm();

                FSRoutingRule API = new FSRoutingRule();
                API.PrimaryConnect = this.dbConnector.GetConnectionString();

                RuleDS rule = API.GetRule(itemID);

                if (rule != null)
                {
                    // cmdSave_Click reads this object back and updates it rather than creating a
                    // new RuleDS. Storing it in ViewState requires RuleDS to be serializable.
                    this.ViewState["ruleDS"] = rule;

                    this.ruleName.Text = rule.RuleName;
                    this.SetDropDownListSelection(rule.LocationID.ToString(), lstLocation);
                    // The location is selected before the service list is rebuilt, because
                    // LoadServices reads lstLocation. The rule's service must then be picked from
                    // this rebuilt list.
                    this.conditionService.Items.Clear();
                    this.LoadServices(this.conditionService);
                    // ruleType must be selected before ResetRuleType, which parses the selected
                    // value to decide which condition controls to show.
                    this.SetDropDownListSelection(((int)rule.Qualifier).ToString(), this.ruleType);
                    this.ResetRuleType();
                    this.SetDropDownListSelection(((int)rule.RuleCondition).ToString(), this.condition);

                    if (rule.Qualifier == RuleType.SERVICE)
                    {
                        this.SetDropDownListSelection(rule.Condition1.ToString(), this.conditionService);
                    }
                    else
                    {
                        this.condition1.Text = rule.Condition1.ToString();
                        this.condition2.Text = rule.Condition2.ToString();
                    }



                    // Employees are reloaded for the rule's location before RouteToID and
                    // RouteToSecondary are matched against userID values.
                    ResetActionOptions();

                    this.SetDropDownListSelection(rule.RouteToID.ToString(), this.actionOptions);
                    // A RouteToSecondary of 0 selects the "First Available" entry.
                    this.SetDropDownListSelection(rule.RouteToSecondary.ToString(), this.actionOptions2);

                    this.status.ClearSelection();
                    if (rule.IsActive)
                    {
                        // Index 0 means active and 1 means inactive. cmdSave_Click reads the same
                        // mapping back.
                        this.status.SelectedIndex = 0;
                    }
                    else
                    {
                        this.status.SelectedIndex = 1;
                    }



                    //Update the controls
                    this.UpdatePanelRule.Update();

                    //Show the window
                    this.OpenModal("rule");
                }
                else
                {
                    this.ShowDialogBox("Error", "Could not load the selected rule.  Please try again.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// EVENT:  CMD SAVE CLICK
        /// 
        /// Occurs when the user clicks the save button in the rule
        /// window.  It will then save the rule and hide
        /// the rule window.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void cmdSave_Click(object sender, EventArgs e)
        {
            try
            {
                // A null value means Create was clicked, so a new rule is built. Otherwise the
                // rule loaded by ModifyRule is updated.
                RuleDS rule = (RuleDS)this.ViewState["ruleDS"];

                if (rule == null)
                    rule = new RuleDS();

                //Init the rule data structure
                rule.RuleName = this.ruleName.Text;
                rule.LocationName = lstLocation.SelectedItem.Text;
                rule.LocationID = System.Convert.ToInt32(lstLocation.SelectedItem.Value);
                // This parses the numeric string put into the list item in Page_Load.
                rule.Qualifier = (RuleType)Enum.Parse(typeof(RuleType), this.ruleType.SelectedItem.Value);
                rule.RuleCondition = (RuleCondition)Enum.Parse(typeof(RuleCondition), this.condition.SelectedItem.Value);
                if (rule.Qualifier == RuleType.SERVICE)
                {
                    // For service rules only the selected serviceID is used. Condition2 is blanked
                    // because its box is disabled for this type.
                    rule.Condition1 = this.conditionService.SelectedItem.Value;
                    rule.Condition2 = "";
                }
                else
                {
                    // Text conditions are trimmed so stray spaces are not stored as part of a
                    // name.
                    rule.Condition1 = this.condition1.Text.Trim();
                    rule.Condition2 = this.condition2.Text.Trim();
                }
                rule.Action = RuleAction.ROUTE_TO;
                rule.RouteToID = System.Convert.ToInt32(this.actionOptions.SelectedItem.Value);
                rule.RouteToSecondary = System.Convert.ToInt32(this.actionOptions2.SelectedItem.Value);
                // Index 0 is "Active", matching ModifyRule.
                rule.IsActive = (this.status.SelectedIndex == 0) ? true : false;

                //Save the rule
                FSRoutingRule API = new FSRoutingRule();
                API.PrimaryConnect = this.dbConnector.GetConnectionString();
                API.WriteRule(rule);

                //Clear the view state, reset the form, and close the modal
                this.ResetForm();
                // Clearing this ensures the next Create starts from a new RuleDS instead of
                // overwriting the rule just saved.
                this.ViewState["ruleDS"] = null;
                
                this.CloseModal("rule");

                //Reload the rules in the grid
                this.LoadRules(this.lstRules.PageIndex);

                //Show message to the user indicating rule saved successfully
                this.ShowActionMessage("Rule saved");

            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// EVENT:  RULE TYPE SELECTED VALUE CHANGED
        /// 
        /// Occurs when the user chooses a selection from the rule
        /// type drop down list.  We need to change the layout of the
        /// controls depending on what they selected.
        /// </summary>
        protected void ruleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                //Reset the rule type and update the controls
                ResetRuleType();
                this.UpdatePanelRule.Update();
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// HELPER METHOD:  RESET RULE TYPE
        /// 
        /// Resets the rule type based on the selection that the user has
        /// made.  We need to enable/disable various controls based on
        /// what the user chooses for the rule type.
        /// </summary>
        private void ResetRuleType()
        {
            try
            {
                RuleType type = (RuleType)Enum.Parse(typeof(RuleType), this.ruleType.SelectedItem.Value);

                if (type == RuleType.SERVICE)
                {
                    // Service rules pick from a list, while name rules type a value. Only the
                    // visible control's validator is enabled, so the hidden one cannot block a
                    // save.
                    this.condition1.Visible = false;
                    this.conditionService.Visible = true;
                    // Service rules compare against one service only, so the second condition box
                    // is disabled.
                    this.condition2.Enabled = false;
                    this.requireCondition1.Enabled = false;
                    this.requireServiceCondition.Enabled = true;

                }
                else
                {
                    this.condition1.Visible = true;
                    this.conditionService.Visible = false;
                    this.condition2.Enabled = true;
                    this.requireCondition1.Enabled = true;
                    this.requireServiceCondition.Enabled = false;
                }

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// HELPER METHOD:  RESET ACTION OPTIONS
        /// 
        /// Resets the drop down lists with the users.
        /// 
        /// </summary>
        private void ResetActionOptions()
        {
            try
            {
                // Both lists are emptied before LoadEmployees appends. Without this, every reload
                // would duplicate employees and the "First Available" entry.
                this.actionOptions.ClearSelection();
                this.actionOptions.Items.Clear();
                this.actionOptions2.ClearSelection();
                this.actionOptions2.Items.Clear();

                this.LoadEmployees();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// EVENT:  LOCATION SELECTED INDEX CHANGED
        /// 
        /// Occurs when the user selects a location in the location drop
        /// down list.  We need to repopulate the service and employee
        /// options based on the location selected on the page.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Services depend on the location, so the list is emptied and rebuilt for the new
                // one.
                this.conditionService.ClearSelection();
                this.conditionService.Items.Clear();

                this.LoadServices(this.conditionService);

                // This reapplies the visibility and validators for the selected rule type after
                // the service list is rebuilt.
                this.ResetRuleType();
                // Employees are also per location, so both routing lists are rebuilt.
                this.ResetActionOptions();
                this.UpdatePanelRule.Update();

            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// HELPER METHOD:  RESET FORM
        /// 
        /// Resets the controls and displays on the modal screen.
        /// 
        /// </summary>
        private void ResetForm()
        {
            try
            {
                this.ruleName.Text = "";
                this.lstLocation.ClearSelection();
                // The form always falls back to the first location, and the service and employee
                // lists below are loaded for it.
                this.lstLocation.SelectedIndex = 0;
                this.conditionService.ClearSelection();
                this.conditionService.Items.Clear();
                this.LoadServices(this.conditionService);
                this.condition.ClearSelection();
                this.condition.SelectedIndex = 0;
                this.condition1.Text = "";
                this.condition2.Text = "";

                // This runs after the lists are reloaded, so visibility matches whatever rule type
                // is still selected.
                this.ResetRuleType();
                this.ResetActionOptions();

                this.status.ClearSelection();
                // New rules default to active.
                this.status.SelectedIndex = 0;


                this.UpdatePanelRule.Update();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// HELPER METHOD:  DELETE RULE
        /// 
        /// Deletes the rule from the system.
        /// 
        /// </summary>
        /// <param name="itemID"></param>
        private void DeleteRule(int itemID)
        {
            try
            {
                LookupTable API = new LookupTable();
                API.PrimaryConnect = this.dbConnector.GetConnectionString();
                API.DeleteLUTItem(itemID);

                // The grid is rebound on the same page after the delete.
                this.LoadRules(this.lstRules.PageIndex);

                this.ShowDialogBox("Rule Deleted", "The rule has been deleted but all users must log out and back in to clear the rule effect.");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// EVENT:  LIST RULE PAGE INDEX CHANGING
        /// 
        /// Occurs when the user changes the page of the list.  We
        /// need to properly change the page to the new index
        /// that is specified.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lstRules_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // The grid is bound in code, so the new page only shows after PageIndex is set and
                // the grid is rebound.
                this.LoadRules(e.NewPageIndex);
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }

        }
    }
}
