namespace ServiceCenter_Web
{
    public partial class License
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.Label title;

        protected global::System.Web.UI.WebControls.Panel noLicenses;

        protected global::System.Web.UI.WebControls.Panel mainView;

        protected global::System.Web.UI.WebControls.Panel expired;

        protected global::System.Web.UI.WebControls.Panel LicenseList;

        protected global::System.Web.UI.WebControls.GridView lstLicenses;

        protected global::System.Web.UI.WebControls.Button restart;

        protected global::System.Web.UI.WebControls.Button returnToLogin;

        protected global::System.Web.UI.WebControls.Label msg;

        protected global::System.Web.UI.WebControls.TextBox txtLicense;

        protected global::System.Web.UI.WebControls.Button cmdSubmit;

        protected global::System.Web.UI.WebControls.Button cmdTrial;
    }
}
