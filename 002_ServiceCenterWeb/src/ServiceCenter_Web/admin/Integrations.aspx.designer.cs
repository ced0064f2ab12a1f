namespace ServiceCenter_Web.admin
{
    public partial class Integrations
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Label productName;
        protected global::System.Web.UI.WebControls.HyperLink supportURL;
        protected global::System.Web.UI.WebControls.Panel OutlookPanel;
        protected global::System.Web.UI.WebControls.TextBox exchangeServer;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.TextBox exchangeUser;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valExUser;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected global::System.Web.UI.WebControls.TextBox exchangePassword;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valExPass;
        protected global::System.Web.UI.WebControls.Button saveOutlook;
        protected global::System.Web.UI.WebControls.Label outlookUnavail;
        protected global::System.Web.UI.UpdatePanel UpdatePanelAutoDiscover;
        protected global::System.Web.UI.WebControls.Panel DiscoveryPanel;
        protected global::System.Web.UI.WebControls.TextBox autodiscovermeail;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
        protected global::System.Web.UI.WebControls.TextBox autodiscoverPassword;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
        protected global::System.Web.UI.WebControls.Button submitAutoDiscover;
        protected global::System.Web.UI.WebControls.LinkButton cancelautodiscover;
    }
}
