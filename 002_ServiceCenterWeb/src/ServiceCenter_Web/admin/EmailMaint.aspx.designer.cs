namespace ServiceCenter_Web.admin
{
    public partial class EmailMaint
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.TextBox checkInSubject;
        protected global::System.Web.UI.WebControls.TextBox visitorSubject;
        protected global::System.Web.UI.WebControls.Button cmdSave;
    }
}
