namespace ServiceCenter_Web.admin
{
    public partial class kiosksettings
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.CheckBoxList lstOptions;

        protected global::System.Web.UI.WebControls.DropDownList idleMinutes;

        protected global::System.Web.UI.WebControls.DropDownList confirmationDisplay;

        protected global::System.Web.UI.UpdatePanel UpdatePanelWP;

        protected global::System.Web.UI.WebControls.Image wallpaper;

        protected global::System.Web.UI.WebControls.LinkButton lnkRemove;

        protected global::System.Web.UI.WebControls.TextBox langTitle;

        protected global::System.Web.UI.WebControls.TextBox langSubtitle;

        protected global::System.Web.UI.WebControls.Button saveKiosk;

        protected global::System.Web.UI.WebControls.Button updateImage;
    }
}
