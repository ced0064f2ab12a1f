namespace ServiceCenter_Web.metrics
{
    public partial class ServicesProvided
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList lstLocation;
        protected global::System.Web.UI.WebControls.TextBox startDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.DropDownList lstQueueType;
        protected global::System.Web.UI.WebControls.TextBox endDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.DataVisualization.Charting.Chart Chart1;
        protected global::System.Web.UI.WebControls.GridView lstLevels;
    }
}
