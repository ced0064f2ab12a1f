namespace ServiceCenter_Web
{
    public partial class Default
    {
        protected global::System.Web.UI.WebControls.Panel ResellerLogin;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.Panel CompanyIDPanel;

        protected global::System.Web.UI.WebControls.Label productName;

        protected global::System.Web.UI.WebControls.TextBox companyID;

        protected global::System.Web.UI.WebControls.Button submit;

        protected global::System.Web.UI.WebControls.HyperLink supportEmail;

        protected global::System.Web.UI.WebControls.Panel LicenseIssuePanel;

        protected global::System.Web.UI.WebControls.Label licenseNotice;

        protected global::System.Web.UI.WebControls.Label supportPhone;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
