namespace ServiceCenter_Web.progs
{
    public partial class Install
    {
        protected global::System.Web.UI.WebControls.Label servername;
    }
}
