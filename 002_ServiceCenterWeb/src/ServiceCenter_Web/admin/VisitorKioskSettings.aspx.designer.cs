namespace ServiceCenter_Web.admin {
    
    
    public partial class VisitorKioskSettings {
        
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        
        protected global::System.Web.UI.WebControls.TextBox greeting;
        
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator7;
        
        protected global::System.Web.UI.WebControls.TextBox subtitle;
        
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator8;
        
        protected global::System.Web.UI.WebControls.CheckBox captureImage;
        
        protected global::System.Web.UI.WebControls.CheckBox employeeList;
        
        protected global::System.Web.UI.WebControls.Image wallpaper;
        
        protected global::System.Web.UI.WebControls.LinkButton lnkRemove;
        
        protected global::System.Web.UI.WebControls.Button saveKiosk;
        
        protected global::System.Web.UI.WebControls.Button updateImage;
    }
}
