namespace ServiceCenter_Web.reports
{
    public partial class ExcelReportGenerator
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList reportList;
        protected global::System.Web.UI.WebControls.TextBox startDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox endDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.DropDownList dateMatch;
        protected global::System.Web.UI.WebControls.DropDownList location;
        protected global::System.Web.UI.WebControls.DropDownList lstQueue;
        protected global::System.Web.UI.WebControls.DropDownList lstWorkQueues;
        protected global::System.Web.UI.WebControls.DropDownList field;
        protected global::System.Web.UI.WebControls.Button addField;
        protected global::System.Web.UI.WebControls.DropDownList lstCustomFields;
        protected global::System.Web.UI.WebControls.Button addCustomField;
        protected global::System.Web.UI.UpdatePanel UpdatePanelFields;
        protected global::System.Web.UI.WebControls.Table tblFields;
        protected global::System.Web.UI.WebControls.Label lblNoFields;
        protected global::System.Web.UI.WebControls.DropDownList sortBy;
        protected global::System.Web.UI.WebControls.TextBox email;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected global::System.Web.UI.WebControls.Label lblSave;
        protected global::System.Web.UI.WebControls.TextBox reportName;
        protected global::System.Web.UI.WebControls.Button runReport;
        protected global::System.Web.UI.WebControls.Button deleteReport;
        protected global::System.Web.UI.UpdatePanel UpdatePanelChanges;
        protected global::System.Web.UI.WebControls.Button cmdSave;
        protected global::System.Web.UI.WebControls.Button cmdCancel;
    }
}
