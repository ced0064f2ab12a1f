namespace ServiceCenter_Web.metrics
{
    public partial class ServiceHistory
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList lstLocation;
        protected global::System.Web.UI.WebControls.TextBox startDateSH;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox endDateSH;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.DropDownList lstQueue;
        protected global::System.Web.UI.WebControls.Button cmdRefresh;
        protected global::System.Web.UI.WebControls.GridView lstService;
    }
}
