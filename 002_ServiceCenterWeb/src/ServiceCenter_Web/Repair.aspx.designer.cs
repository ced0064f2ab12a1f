namespace ServiceCenter_Web
{
    public partial class Repair
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList lstLocations;
        protected global::System.Web.UI.WebControls.HiddenField tab1Count;
        protected global::System.Web.UI.WebControls.HiddenField tab2Count;
        protected global::System.Web.UI.WebControls.HiddenField tab3Count;
        protected global::System.Web.UI.WebControls.HiddenField tab4Count;
        protected global::System.Web.UI.WebControls.HiddenField tab5Count;
        protected global::System.Web.UI.WebControls.HiddenField tab6Count;
        protected global::System.Web.UI.WebControls.GridView lstResults;
        protected global::System.Web.UI.WebControls.GridView lstInService;
        protected global::System.Web.UI.WebControls.GridView lstBroken;
        protected global::System.Web.UI.WebControls.Button deleteAllCorrupted;
        protected global::System.Web.UI.WebControls.GridView lstEdit;
        protected global::System.Web.UI.WebControls.Button deleteAllInEdit;
        protected global::System.Web.UI.WebControls.GridView lstMismatch;
        protected global::System.Web.UI.WebControls.Button deleteAllMismatch;
        protected global::System.Web.UI.WebControls.GridView lstClosed;
        protected global::System.Web.UI.WebControls.Button deleteAllInvalidClose;
        protected global::System.Web.UI.UpdatePanel UpdatePanelRequest;
        protected global::System.Web.UI.WebControls.TextBox dateIn;
        protected global::System.Web.UI.WebControls.TextBox timeIn;
        protected global::System.Web.UI.WebControls.DropDownList lstStatus;
        protected global::System.Web.UI.WebControls.TextBox timeSeen;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valTimeSeen;
        protected global::System.Web.UI.WebControls.TextBox timeCompleted;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valTimeCompleted;
        protected global::System.Web.UI.WebControls.DropDownList lstUser;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valCompletedBy;
    }
}
