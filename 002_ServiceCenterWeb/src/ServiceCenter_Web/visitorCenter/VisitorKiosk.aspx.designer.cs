namespace ServiceCenter_Web.visitorCenter
{
    public partial class VisitorKiosk
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.WebControls.PlaceHolder CSS;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Panel NamePanel;
        protected global::System.Web.UI.UpdatePanel UpdatePanelCheckIn;
        protected global::System.Web.UI.WebControls.Label greeting;
        protected global::System.Web.UI.WebControls.Label subtitle;
        protected global::System.Web.UI.WebControls.TextBox firstName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox lastName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.TextBox company;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.DropDownList meetingWith;
        protected global::System.Web.UI.WebControls.TextBox meetingWithFF;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator requireMeetingWith;
        protected global::System.Web.UI.WebControls.TextBox visitReason;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
        protected global::System.Web.UI.WebControls.Button cmdCancel;
        protected global::System.Web.UI.WebControls.Button cmdSubmit;
        protected global::System.Web.UI.WebControls.Button doCheckIn;
        protected global::System.Web.UI.UpdatePanel UpdatePanelLocation;
        protected global::System.Web.UI.WebControls.DropDownList lstLocations;
        protected global::System.Web.UI.WebControls.Button selectLocation;
    }
}
