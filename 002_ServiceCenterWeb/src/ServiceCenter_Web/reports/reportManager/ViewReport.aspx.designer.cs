namespace ServiceCenter_Web.reports.reportManager
{
    public partial class ViewReport
    {
        protected global::System.Web.UI.WebControls.Label reportTitle;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink1;
        protected global::System.Web.UI.WebControls.LinkButton refresh;
        protected global::Stimulsoft.Report.Web.StiWebViewer webViewer;
    }
}
