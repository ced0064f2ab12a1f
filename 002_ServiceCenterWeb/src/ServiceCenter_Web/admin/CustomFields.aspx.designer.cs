namespace ServiceCenter_Web.admin
{
    public partial class CustomFields
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.GridView lstFields;
        protected global::System.Web.UI.WebControls.Button cmdCreate;
        protected global::System.Web.UI.UpdatePanel UpdatePanelField;
        protected global::System.Web.UI.WebControls.TextBox fieldName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.DropDownList lstScreenChoice;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.CheckBox isRequired;
        protected global::System.Web.UI.WebControls.DropDownList fieldType;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.TextBox ddList;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.CheckBox enabled;
        protected global::System.Web.UI.WebControls.CheckBoxList showIn;
        protected global::System.Web.UI.WebControls.Button cmdSubmit;
        protected global::System.Web.UI.WebControls.LinkButton lnkCancel;
    }
}
