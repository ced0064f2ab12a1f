namespace ServiceCenter_Web.visitorCenter
{
    public partial class Search
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanelScheduled;
        protected global::System.Web.UI.WebControls.DropDownList location;
        protected global::System.Web.UI.WebControls.TextBox startDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox endDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.Button cmdSearch;
        protected global::System.Web.UI.WebControls.GridView lstHistory;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.UpdatePanel UpdatePanelImage;
        protected global::System.Web.UI.WebControls.Image visitorImage;
    }
}
