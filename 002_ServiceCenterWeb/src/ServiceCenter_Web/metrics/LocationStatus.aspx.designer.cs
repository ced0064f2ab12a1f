namespace ServiceCenter_Web.metrics
{
    public partial class LocationStatus
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList lstLocation;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.Timer refreshTimer;
        protected global::System.Web.UI.WebControls.DropDownList autoRefresh;
        protected global::System.Web.UI.WebControls.Label assisting;
        protected global::System.Web.UI.WebControls.Label available;
        protected global::System.Web.UI.WebControls.Label notAvailable;
        protected global::System.Web.UI.WebControls.Label lunch;
        protected global::System.Web.UI.WebControls.Label waiting;
        protected global::System.Web.UI.WebControls.Label inService;
        protected global::System.Web.UI.WebControls.Label abandoned;
        protected global::System.Web.UI.WebControls.Label closed;
        protected global::System.Web.UI.WebControls.Label avgWait;
        protected global::System.Web.UI.WebControls.Label avgService;
        protected global::System.Web.UI.WebControls.Label wait0;
        protected global::System.Web.UI.WebControls.Label wait11;
        protected global::System.Web.UI.WebControls.Label wait16;
        protected global::System.Web.UI.DataVisualization.Charting.Chart hourlyActivity;
        protected global::System.Web.UI.DataVisualization.Charting.Chart servicesProvided;
        protected global::System.Web.UI.DataVisualization.Charting.Chart queueActivity;
    }
}
