namespace ServiceCenter_Web.reports.metrics
{
    public partial class OpenRequests
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList lstLocation;
        protected global::System.Web.UI.WebControls.Button cmdRefresh;
        protected global::System.Web.UI.WebControls.GridView lstWaiting;
        protected global::System.Web.UI.WebControls.GridView lstInService;
    }
}
