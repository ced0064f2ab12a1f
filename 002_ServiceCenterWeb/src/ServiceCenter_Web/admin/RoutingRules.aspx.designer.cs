namespace ServiceCenter_Web.admin
{
    public partial class RoutingRules
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.GridView lstRules;

        protected global::System.Web.UI.WebControls.Button cmdCreate;

        protected global::System.Web.UI.UpdatePanel UpdatePanelRule;

        protected global::System.Web.UI.WebControls.TextBox ruleName;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;

        protected global::System.Web.UI.WebControls.DropDownList lstLocation;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;

        protected global::System.Web.UI.WebControls.DropDownList ruleType;

        protected global::System.Web.UI.WebControls.DropDownList condition;

        protected global::System.Web.UI.WebControls.TextBox condition1;

        protected global::System.Web.UI.WebControls.DropDownList conditionService;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator requireCondition1;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator requireServiceCondition;

        protected global::System.Web.UI.WebControls.TextBox condition2;

        protected global::System.Web.UI.WebControls.DropDownList actionOptions;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;

        protected global::System.Web.UI.WebControls.DropDownList actionOptions2;

        protected global::System.Web.UI.WebControls.DropDownList status;

        protected global::System.Web.UI.WebControls.Button cmdSave;

        protected global::System.Web.UI.WebControls.LinkButton cmdCancelLink;
    }
}
