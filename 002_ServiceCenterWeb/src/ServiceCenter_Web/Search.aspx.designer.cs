namespace ServiceCenter_Web
{
    public partial class Search
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Label searchTitle;
        protected global::System.Web.UI.WebControls.TextBox requestID;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator3;
        protected global::System.Web.UI.WebControls.DropDownList lstLocations;
        protected global::System.Web.UI.WebControls.TextBox startDate;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator1;
        protected global::System.Web.UI.WebControls.DropDownList lstUsers;
        protected global::System.Web.UI.WebControls.TextBox endDate;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator2;
        protected global::System.Web.UI.WebControls.DropDownList queueType;
        protected global::System.Web.UI.WebControls.TextBox firstName;
        protected global::System.Web.UI.WebControls.TextBox lastName;
        protected global::System.Web.UI.WebControls.Button cmdSubmit;
        protected global::System.Web.UI.WebControls.Panel searchResults;
        protected global::System.Web.UI.WebControls.GridView lstResults;
        protected global::System.Web.UI.WebControls.GridView lstAppointments;
        protected global::System.Web.UI.UpdatePanel UpdatePanelRequest;
        protected global::System.Web.UI.WebControls.Label name;
        protected global::System.Web.UI.WebControls.Label serviceQueue;
        protected global::System.Web.UI.WebControls.Label requestDate;
        protected global::System.Web.UI.WebControls.Label timeOut;
        protected global::System.Web.UI.WebControls.Label timeIn;
        protected global::System.Web.UI.WebControls.Label completedBy;
        protected global::System.Web.UI.WebControls.Label timeSeen;
        protected global::System.Web.UI.WebControls.Label comments;
        protected global::System.Web.UI.WebControls.Label services;
        protected global::System.Web.UI.WebControls.Label lblReferredBy;
        protected global::System.Web.UI.WebControls.Label reqID;
        protected global::System.Web.UI.WebControls.Label status;
        protected global::System.Web.UI.WebControls.Button cmdClose;
        protected global::System.Web.UI.WebControls.LinkButton lnkMore;
    }
}
