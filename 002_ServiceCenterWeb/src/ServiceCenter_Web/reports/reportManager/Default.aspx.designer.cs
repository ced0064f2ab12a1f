namespace ServiceCenter_Web.reportManager
{
    public partial class user_reportManager_Default
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.Panel UploadReportPanel;

        protected global::System.Web.UI.WebControls.Button cmdUpload;

        protected global::System.Web.UI.WebControls.GridView lstReports;
    }
}
