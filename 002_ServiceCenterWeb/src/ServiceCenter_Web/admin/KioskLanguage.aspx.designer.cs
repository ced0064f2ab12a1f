namespace ServiceCenter_Web.admin
{
    public partial class KioskLanguage
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanelSet;
        protected global::System.Web.UI.WebControls.DropDownList kioskLanguages;
        protected global::System.Web.UI.WebControls.Button cmdAddOption;
        protected global::System.Web.UI.UpdatePanel UpdatePanelLanguage;
        protected global::System.Web.UI.WebControls.TextBox setName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator24;
        protected global::System.Web.UI.WebControls.TextBox kioskHeader;
        protected global::System.Web.UI.WebControls.TextBox kioskTitle;
        protected global::System.Web.UI.WebControls.TextBox nameHeader;
        protected global::System.Web.UI.WebControls.TextBox nameSub;
        protected global::System.Web.UI.WebControls.TextBox customHeader;
        protected global::System.Web.UI.WebControls.TextBox customSub;
        protected global::System.Web.UI.WebControls.TextBox serviceHeader;
        protected global::System.Web.UI.WebControls.TextBox serviceSub;
        protected global::System.Web.UI.WebControls.TextBox confirmationTitle;
        protected global::System.Web.UI.WebControls.TextBox confirmationSubtitle;
        protected global::System.Web.UI.WebControls.TextBox completeHeader;
        protected global::System.Web.UI.WebControls.TextBox completeSub;
        protected global::System.Web.UI.WebControls.TextBox meetWithTitle;
        protected global::System.Web.UI.WebControls.TextBox meetWithSub;
        protected global::System.Web.UI.WebControls.TextBox apptTitle;
        protected global::System.Web.UI.WebControls.TextBox apptSubtitle;
        protected global::System.Web.UI.WebControls.TextBox apptTimeTitle;
        protected global::System.Web.UI.WebControls.TextBox apptTimeSubtitle;
        protected global::System.Web.UI.WebControls.TextBox checkInButton;
        protected global::System.Web.UI.WebControls.TextBox checkInButtonAppt;
        protected global::System.Web.UI.WebControls.TextBox continueButton;
        protected global::System.Web.UI.WebControls.TextBox backButton;
        protected global::System.Web.UI.WebControls.TextBox cancelButton;
        protected global::System.Web.UI.WebControls.TextBox confirmCheckIn;
        protected global::System.Web.UI.WebControls.TextBox completeButton;
        protected global::System.Web.UI.WebControls.TextBox internalCustIDLabel;
        protected global::System.Web.UI.WebControls.TextBox textNotifyLabel;
        protected global::System.Web.UI.WebControls.TextBox reviewName;
        protected global::System.Web.UI.WebControls.TextBox reviewService;
        protected global::System.Web.UI.WebControls.TextBox confirmMeetLabel;
        protected global::System.Web.UI.WebControls.TextBox phFirstName;
        protected global::System.Web.UI.WebControls.TextBox phLastName;
        protected global::System.Web.UI.WebControls.TextBox phAccountID;
        protected global::System.Web.UI.WebControls.TextBox phQueueSelect;
        protected global::System.Web.UI.WebControls.TextBox phServiceSelect;
        protected global::System.Web.UI.WebControls.TextBox phOtherService;
        protected global::System.Web.UI.WebControls.TextBox phMobileNumber;
        protected global::System.Web.UI.WebControls.TextBox phMobileProvider;
        protected global::System.Web.UI.WebControls.TextBox disclaimer;
        protected global::System.Web.UI.WebControls.DropDownList ackDays;
        protected global::System.Web.UI.WebControls.TextBox ackMessage;
        protected global::System.Web.UI.WebControls.TextBox disclosure;
        protected global::System.Web.UI.WebControls.DropDownList langStatus;
        protected global::System.Web.UI.WebControls.Button deleteLanguage;
        protected global::System.Web.UI.WebControls.Button saveChanges;
    }
}
