namespace ServiceCenter_Web.metrics
{
    public partial class ServiceLevels
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList lstLocation;
        protected global::System.Web.UI.WebControls.DropDownList lstService;
        protected global::System.Web.UI.WebControls.TextBox startDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox endDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.DataVisualization.Charting.Chart hourlyActivity;
        protected global::System.Web.UI.DataVisualization.Charting.Chart servicesProvided;
        protected global::System.Web.UI.WebControls.GridView lstLevels;
    }
}
