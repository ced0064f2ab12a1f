namespace ServiceCenter_Web
{
    public partial class UserPref
    {
        protected global::System.Web.UI.WebControls.Label expired;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Label userID;
        protected global::System.Web.UI.WebControls.TextBox username;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator requirePasswordChange2;
        protected global::System.Web.UI.WebControls.TextBox firstName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator requirePasswordChange0;
        protected global::System.Web.UI.WebControls.TextBox lastName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator requirePasswordChange1;
        protected global::System.Web.UI.WebControls.TextBox email;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected global::System.Web.UI.WebControls.TextBox mobilePhone;
        protected global::System.Web.UI.WebControls.DropDownList mobileCarrier;
        protected global::System.Web.UI.WebControls.Label valProvider;
        protected global::System.Web.UI.WebControls.DropDownList notificationPlugin;
        protected global::System.Web.UI.WebControls.DropDownList checkInAlert;
        protected global::System.Web.UI.WebControls.DropDownList overdueAlert;
        protected global::System.Web.UI.WebControls.DropDownList hideShowWQ;
        protected global::System.Web.UI.WebControls.DropDownList inServiceList;
        protected global::System.Web.UI.WebControls.DropDownList notificationMethod;
        protected global::System.Web.UI.WebControls.DropDownList pullInterval;
        protected global::System.Web.UI.WebControls.Label noQuestion;
        protected global::System.Web.UI.WebControls.DropDownList securityQuestion;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.TextBox customSecurityQuestion;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valCustomQuestion;
        protected global::System.Web.UI.WebControls.TextBox securityAnswer;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valSecurityAnswer;
        protected global::System.Web.UI.WebControls.Label hiddenAnswer;
        protected global::System.Web.UI.WebControls.Label pwdChangeDate;
        protected global::System.Web.UI.WebControls.Label pwdExpireDate;
        protected global::System.Web.UI.WebControls.TextBox password;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator requirePasswordChange;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator2;
        protected global::System.Web.UI.WebControls.Label lblInvalidPass;
        protected global::System.Web.UI.WebControls.TextBox confirmPassword;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator1;
        protected global::System.Web.UI.WebControls.Button cmdSave;
        protected global::System.Web.UI.WebControls.LinkButton cmdCancel;
    }
}
