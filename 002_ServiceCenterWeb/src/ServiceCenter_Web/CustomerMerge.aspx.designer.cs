namespace ServiceCenter_Web
{
    public partial class CustomerMerge
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.UpdatePanel UpdatePanelPrimaryCustomer;
        protected global::System.Web.UI.WebControls.Panel searchPrimary;
        protected global::System.Web.UI.WebControls.Label searchLabel;
        protected global::System.Web.UI.WebControls.TextBox searchString;
        protected global::System.Web.UI.WebControls.Button cmdSearch;
        protected global::System.Web.UI.WebControls.Panel PanelPrimaryCustomer;
        protected global::System.Web.UI.WebControls.GridView lstPrimaryCustomer;
        protected global::System.Web.UI.WebControls.Button cmdPrimaryContinue;
        protected global::System.Web.UI.WebControls.Label selectedCustomerLabel;
        protected global::System.Web.UI.WebControls.Panel PanelMergeCustomer;
        protected global::System.Web.UI.UpdatePanel UpdatePanelMergeCustomers;
        protected global::System.Web.UI.WebControls.Panel mergeSearch;
        protected global::System.Web.UI.WebControls.Label searchLabel2;
        protected global::System.Web.UI.WebControls.TextBox searchStringMerge;
        protected global::System.Web.UI.WebControls.Button cmdSearchMerge;
        protected global::System.Web.UI.WebControls.Panel PanelMergeCustomerList;
        protected global::System.Web.UI.WebControls.LinkButton selectList;
        protected global::System.Web.UI.WebControls.GridView lstMergingCustomers;
        protected global::System.Web.UI.WebControls.Button cmdMerge;
        protected global::System.Web.UI.WebControls.Button cmdCancel;
    }
}
