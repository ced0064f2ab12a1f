namespace ServiceCenter_Web.reportManager
{
    public partial class UploadReport
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;

        protected global::System.Web.UI.WebControls.RadioButtonList directory;

        protected global::System.Web.UI.WebControls.Button cmdUpload;

        protected global::System.Web.UI.WebControls.LinkButton cmdCancel;
    }
}
