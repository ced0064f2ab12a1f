namespace ServiceCenter_Web.admin
{
    public partial class KioskProfile
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.GridView lstProfiles;

        protected global::System.Web.UI.WebControls.Button cmdCreate;

        protected global::System.Web.UI.UpdatePanel UpdatePanelProfile;

        protected global::System.Web.UI.WebControls.TextBox profileName;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;

        protected global::System.Web.UI.WebControls.DropDownList location;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;

        protected global::System.Web.UI.WebControls.CheckBox displayAllQueues;

        protected global::System.Web.UI.WebControls.CheckBoxList queueList;

        protected global::System.Web.UI.WebControls.CheckBox hideServices;

        protected global::System.Web.UI.WebControls.CheckBox limitLastName;

        protected global::System.Web.UI.WebControls.DropDownList keyboardOption;

        protected global::System.Web.UI.WebControls.DropDownList oskBtn;

        protected global::System.Web.UI.WebControls.DropDownList cardSwipe;

        protected global::System.Web.UI.WebControls.DropDownList emailNotification;

        protected global::System.Web.UI.WebControls.DropDownList phoneCheckin;

        protected global::System.Web.UI.WebControls.DropDownList background;

        protected global::System.Web.UI.WebControls.CheckBox useLandingPage;

        protected global::System.Web.UI.WebControls.HyperLink supportURL;

        protected global::System.Web.UI.WebControls.Button submit;

        protected global::System.Web.UI.WebControls.LinkButton cancel;
    }
}
