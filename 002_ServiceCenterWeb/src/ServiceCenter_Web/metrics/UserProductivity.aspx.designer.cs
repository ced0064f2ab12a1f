namespace ServiceCenter_Web.metrics
{
    public partial class UserProductivity
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList lstLocation;
        protected global::System.Web.UI.WebControls.TextBox startDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox endDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.DropDownList lstUser;
        protected global::System.Web.UI.WebControls.Button cmdRefresh;
        protected global::System.Web.UI.DataVisualization.Charting.Chart userChart;
        protected global::System.Web.UI.DataVisualization.Charting.Chart userHours;
        protected global::System.Web.UI.WebControls.GridView lstUsers;
    }
}
