/*
 * Lets the user edit database connection settings, save them to the config file and retry
 * initialization. Page_Load shows and clears any message in Session["initFailure"], and on first
 * load fills the form from config. Save writes every field, commits, then calls DoRestart. Restart
 * calls DoRestart only while Application["initialized"] is not true; otherwise it abandons the
 * session and redirects to the site root.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ServiceCenter_Web
{
    public class NotReady : System.Web.UI.Page
    {
        protected Label lblError;
        protected TextBox servername;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected TextBox database;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected TextBox username;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected TextBox password;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected TextBox addtlCon;
        protected CheckBox useTrustedConnection;
        protected Button cmdSave;
        protected Button cmdRestart;
        protected Label restartFailed;

        protected void Page_Load(object sender, EventArgs e)
        {
            if(Session["initFailure"] != null)
            {
                lblError.Text = Session["initFailure"].ToString();
            }

            // Cleared after display, so the message appears once and a refresh shows no error.
            Session["initFailure"] = null;

            if(!IsPostBack)
            {
                servername.Text = Common.GetConfigValue("dbServer");
                database.Text = Common.GetConfigValue("dbName");
                username.Text = Common.GetConfigValue("dbUsername");
                // The password box gets no value from config, and any value attribute is removed
                // before rendering.
                password.Attributes.Remove("value");
                addtlCon.Text = Common.GetConfigValue("adtlConnParam");
                string trustedConn = Common.GetConfigValue("trustedConnection");
                // An empty setting leaves the checkbox unchanged; any other value must parse as a
                // boolean, or Convert.ToBoolean throws.
                if(!trustedConn.Equals(""))
                {
                    useTrustedConnection.Checked = Convert.ToBoolean(trustedConn);
                }
            }
        }

        protected void cmdRestart_Click(object sender, EventArgs e)
        {
            //first check initflag for active status
            bool init = false;
            // A missing flag counts as not initialized.
            if(Application["initialized"] != null)
            {
                init = Convert.ToBoolean(Application["initialized"]);
            }
            if(!init)
            {
                DoRestart();
            }
            else
            {
                Session.Abandon();
                Response.Redirect("~", true);
            }
        }

        protected void cmdSave_Click(object sender, EventArgs e)
        {
            try
            {
                ConfigFileFactory configInstance = new ConfigFileFactory();

                configInstance.UpdateParameterValue("dbServer", servername.Text.Trim());
                configInstance.UpdateParameterValue("dbName", database.Text.Trim());
                configInstance.UpdateParameterValue("dbUsername", username.Text.Trim());
                // The password is written exactly as trimmed. A blank box therefore saves a blank
                // password, since the form is never prefilled with the stored one.
                configInstance.UpdateParameterValue("dbPassword", password.Text.Trim());
                configInstance.UpdateParameterValue("trustedConnection", useTrustedConnection.Checked.ToString());
                configInstance.UpdateParameterValue("adtlConnParam", addtlCon.Text.Trim());

                //Now that we're set to write the params in
                configInstance.CommitChanges();

                //try to auto restart w/new changes:
                DoRestart();
            }
            catch (Exception ex)
            {
                // Keeps only the message, prefixed "Save Failed: ". A DoRestart failure arrives as
                // "Save Failed: DoRestart:  " followed by its message.
                throw new Exception("Save Failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Both init steps always run, even when the first fails, and lblError gets the database
        /// step's text either way. Only when both succeed is the application flag set and the
        /// browser redirected to the root without ending the response. Otherwise the restart-failed
        /// label is shown.
        /// </summary>
        private void DoRestart()
        {
            try
            {
                string txtResult = "";
                bool result = SystemInit.InitApplication();
                bool resultDB = SystemInit.InitPremiseDatabase(out txtResult);
                lblError.Text = txtResult;
                if(result && resultDB)
                {
                    Application["initialized"] = true;
                    Response.Redirect("~", false);
                }
                else
                {
                    restartFailed.Visible = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("DoRestart:  " + ex.Message);
            }
        }
    }
}
