namespace ServiceCenter_Web.admin
{
    public partial class Counters
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Label lblLocation;
        protected global::System.Web.UI.WebControls.DropDownList lstLocation;
        protected global::System.Web.UI.WebControls.DropDownList lstStatus;
        protected global::System.Web.UI.WebControls.GridView lstCounters;
        protected global::System.Web.UI.WebControls.Button cmdCreate;
        protected global::System.Web.UI.UpdatePanel UpdatePanelCounter;
        protected global::System.Web.UI.WebControls.TextBox counterName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.Label Label5;
        protected global::System.Web.UI.WebControls.DropDownList counterLocation;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.DropDownList assignedTo;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.DropDownList status;
        protected global::System.Web.UI.WebControls.Button cmdSubmit;
        protected global::System.Web.UI.WebControls.LinkButton cmdCancelLink;
    }
}
