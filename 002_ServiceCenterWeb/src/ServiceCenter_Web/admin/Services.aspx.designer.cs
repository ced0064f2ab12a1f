namespace ServiceCenter_Web.admin
{
    public partial class Services
    {
        protected global::System.Web.UI.WebControls.DropDownList lstStatus;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.GridView lstServices;
        protected global::System.Web.UI.WebControls.Button cmdCreate;
        protected global::System.Web.UI.UpdatePanel UpdatePanelService;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox serviceName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox kioskDescription;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.DropDownList lstCategory;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.DropDownList priority;
        protected global::System.Web.UI.WebControls.DropDownList duration;
        protected global::System.Web.UI.WebControls.Label Label6;
        protected global::System.Web.UI.WebControls.TextBox colorCode;
        protected global::System.Web.UI.WebControls.Panel bgColorTester;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.DropDownList status;
        protected global::System.Web.UI.WebControls.Label Label5;
        protected global::System.Web.UI.WebControls.TextBox notes;
        protected global::System.Web.UI.WebControls.TextBox emailList;
        protected global::ServiceCenter_Web.customControls.OptGroupControl lstQueue;
        protected global::System.Web.UI.WebControls.Label lblQueueList;
        protected global::System.Web.UI.WebControls.GridView queueList;
        protected global::System.Web.UI.WebControls.Label lblQueueNeeded;
        protected global::System.Web.UI.WebControls.CheckBox defaultDescription;
        protected global::System.Web.UI.WebControls.DropDownList showInKiosk;
        protected global::System.Web.UI.WebControls.Button cmdSubmit;
        protected global::System.Web.UI.WebControls.Button cmdSaveNew;
        protected global::System.Web.UI.WebControls.LinkButton cmdCancelLink;
    }
}
