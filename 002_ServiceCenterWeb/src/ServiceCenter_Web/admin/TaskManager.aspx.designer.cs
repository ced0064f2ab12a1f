namespace ServiceCenter_Web.admin
{
    public partial class TaskManager
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.CheckBox dailyReport;

        protected global::System.Web.UI.WebControls.TextBox dailyReportEmail;

        protected global::System.Web.UI.WebControls.CheckBox monthlyReport;

        protected global::System.Web.UI.WebControls.TextBox monthlyReportEmail;

        protected global::System.Web.UI.WebControls.Button saveChanges;
    }
}
