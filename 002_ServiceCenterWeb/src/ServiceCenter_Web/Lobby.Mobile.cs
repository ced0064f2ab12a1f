/*
 * Code-behind for the Lobby page that hides customer form fields, fills the mobile carrier list,
 * toggles the carrier validator and sends a customer SMS alert. HideCustomerFields reads the field
 * requirements and hides the label, input and validators of each field flagged as hidden.
 * LoadMobileCarriers fills the provider dropdown with a prompt item and then one item per carrier.
 * SendCustomerSMSAlert resolves a provider ID to a gateway value through LookupTable, then sends
 * through Twilio when all three Twilio settings are present, or otherwise by email on a background
 * thread. The two loaders rethrow errors tagged with the method name, while the alert only logs
 * them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Utils;
using System.Threading;
using GalsaRel.LobbyCentral;
using System.Collections;
using GalsaRel.LobbyCentral.Common;
using Twilio;


namespace ServiceCenter_Web
{
    public partial class Lobby : PageBase_LoggedIn
    {
        #region Private methods

       
        /// <summary>
        /// Only ever sets Visible to false, so fields not flagged keep whatever visibility the
        /// markup or earlier code gave them. A null list leaves the form unchanged.
        /// </summary>
        private void HideCustomerFields()
        {
            try
            {
                List<FieldRequirement> list = GetRequiredFormFields();
                if (list != null)
                {
                    // hide form fields....
                    foreach (FieldRequirement f in list)
                    {
                        if (f.HideField == true)
                        {
                            // Field types without a case here are ignored even when HideField is
                            // true.
                            switch (f.Field)
                            {
                                case FieldRequirementType.InternalCustomerID:
                                    this.lblInternalCustomer.Visible = false;
                                    this.internalCustomerNumber.Visible = false;
                                    this.requireInternalCustIDNew.Visible = false;
                                    break;

                                case FieldRequirementType.MiddleName:
                                    this.lblMiddle.Visible = false;
                                    this.update_middle.Visible = false;
                                    this.requireMiddleName.Visible = false;
                                    this.lblNewMiddleName.Visible = false;
                                    this.middleName.Visible = false;

                                    break;

                                case FieldRequirementType.Dob:
                                    this.lblDOB.Visible = false;
                                    this.update_dob.Visible = false;
                                    this.dobTip.Visible = false;
                                    this.requireDOB.Visible = false;
                                    break;

                                case FieldRequirementType.Ssn:
                                    this.lblSSN.Visible = false;
                                    this.update_ssn.Visible = false;
                                    this.valSSN.Visible = false;
                                    this.ssnTip.Visible = false;
                                    this.requireSSN.Visible = false;
                                    break;

                                // Address hides only its label and input, because this form has no
                                // required validator for it to hide.
                                case FieldRequirementType.Address:
                                    this.lblAddress.Visible = false;
                                    this.update_address.Visible = false;
                                    break;

                                case FieldRequirementType.City:
                                    this.lblCity.Visible = false;
                                    this.update_city.Visible = false;
                                    this.requireCity.Visible = false;
                                    break;

                                case FieldRequirementType.State:
                                    this.lblState.Visible = false;
                                    this.update_state.Visible = false;
                                    this.requireState.Visible = false;
                                    break;

                                case FieldRequirementType.Zip:
                                    this.lblZip.Visible = false;
                                    this.update_zip.Visible = false;
                                    this.requireZip.Visible = false;
                                    break;

                                case FieldRequirementType.Mobile:
                                    this.lblMobile.Visible = false;
                                    this.update_mobile.Visible = false;
                                    this.valMobile.Visible = false;
                                    this.mobileTip.Visible = false;
                                    this.requireMobile.Visible = false;
                                    break;

                                case FieldRequirementType.Phone:
                                    this.lblPhone.Visible = false;
                                    this.update_phone.Visible = false;
                                    this.phoneTip.Visible = false;
                                    this.valPhone.Visible = false;
                                   this.requirePhone.Visible = false;
                                    break;

                                case FieldRequirementType.Email:
                                    this.lblEmail.Visible = false;
                                    this.update_email.Visible = false;
                                    this.valUpdateemail.Visible = false;
                                    this.requireEmail.Visible = false;
                                    break;

                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Rethrows as a new exception whose message starts with the declaring type and
                // method name, as in "ServiceCenter_Web.Lobby.HideCustomerFields: ". The original
                // exception is not attached as InnerException.
                string err = string.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, e.Message);
                throw new Exception(err);
            }
        }

        #endregion Private methods

        protected void close_mod_view_Click(object sender, EventArgs e)
        {
            // Clears the abandonID entry kept in ViewState, so later postbacks of this page read
            // null for it.
            this.ViewState["abandonID"] = null;
        }

        private void LoadMobileCarriers()
        {
            try
            {
                // The prompt has an empty value, which sets it apart from carrier items whose
                // values are numeric provider IDs. Items are appended, so a second call would add
                // duplicate entries.
                this.mobileProvider.Items.Add(new ListItem("--- select provider ---", ""));
                List<MobileProviderDS> list = Common.GetMobileCarriers();
                foreach (MobileProviderDS m in list)
                {
                    this.mobileProvider.Items.Add(new ListItem(m.ProviderName, m.ProviderID.ToString()));
                }
            }
            catch (Exception e)
            {
                // Unlike HideCustomerFields, this message also includes the original stack trace
                // text.
                string err = string.Format("{0}.{1}:{2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, e.Message, e.StackTrace);
                throw new Exception(err);
            }
        }

        protected void mobileNumber_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // The carrier validator is enabled only while a mobile number is entered, so
                // leaving the number blank lets the form pass without a provider.
                if (String.IsNullOrEmpty(this.mobileNumber.Text))
                {
                    this.valMobileProvider.Enabled = false;
                }
                else
                {
                    this.valMobileProvider.Enabled = true;
                }
                // Update() is called so the panel re-renders with the new validator state.
                this.PanelNewRec.Update();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Sends nothing unless customer notification is allowed. All failures are logged, not
        /// thrown, so a failed alert never stops the caller.
        /// </summary>
        private void SendCustomerSMSAlert(string mobileNumber, int providerID, string workingAgentName, int requestID)
        {
            try
            {
                if (systemData.AllowCustomerNotification == true)
                {
                    // The text uses only placeholder {1}, so it names the working agent. For
                    // example, agent "Desk 3" gives "We are ready to assist you! Please report to
                    // Desk 3."
                    string msg = string.Format("We are ready to assist you! Please report to {1}.", systemData.CompanyName, workingAgentName);
                    string to = "";
                    LookupTable lu = new LookupTable();
                    lu.PrimaryConnect = dbConnector.GetConnectionString();
                    // If no item exists for providerID, reading ItemValue fails and the outer
                    // catch logs it.
                    LookupTableModel item = lu.GetItem(providerID);
                    to = item.ItemValue;
                    // Strips every "@" and trims the gateway value, so a stored " @domain "
                    // becomes "domain", ready to be joined as number@domain.
                    to = to.Replace("@", "");
                    to = to.Trim();
                    // An empty gateway value ends the method silently. This check comes before the
                    // Twilio branch, so even Twilio sending needs a carrier with a gateway value.
                    if (!String.IsNullOrEmpty(to))
                    {
                        ArrayList recipients = new ArrayList();
                        // The recipients list is used only by the email path. Twilio is given the
                        // bare mobile number instead.
                        recipients.Add(string.Format("{0}@{1}", mobileNumber, to));
                        try
                        {
                            // Twilio is chosen only when the phone number, account SID and token
                            // are all non-empty. If any one is missing, the message goes by email
                            // to the carrier gateway.
                            if (!String.IsNullOrEmpty(systemData.TwilioPhoneNumber) && !String.IsNullOrEmpty(systemData.TwilioAccountSID) && !String.IsNullOrEmpty(systemData.TwilioToken))
                            {
                                SendTwilioSMS(msg, mobileNumber, systemData.TwilioPhoneNumber, systemData.TwilioAccountSID, systemData.TwilioToken);
                            }
                            else
                            {
                                AsyncMailManager manager = new AsyncMailManager();
                                manager.Recipients = recipients;
                                manager.Subject = "";
                                manager.Body = msg;
                                manager.FriendlyName = systemData.CompanyName;
                                manager.SendAsHTML = false;
                                manager.DBConnector = this.dbConnector;

                                // Mail is sent on a new thread so the page request does not wait
                                // for it. The manager is given a reference to its own thread.
                                // Exceptions raised on that thread are not caught by the catch
                                // blocks here.
                                Thread workerThread = new Thread(manager.SendMail);
                                manager.ProcessingThread = workerThread;
                                workerThread.Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Sending errors are only logged, so a Twilio or mail failure does not
                            // affect the rest of the request.
                            log.Error(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the failure tagged with the type and method name and never rethrows.
                log.Error(new Exception(string.Format("{0}.{1}: {2}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name, ex.Message)));
            }
        }


    }
}
