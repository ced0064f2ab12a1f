/*
 * Loads white-label reseller settings and applies them to the web session. GetResellerModel reads
 * the branding JSON file under the site's includes folder into a ResellerModel. InitiateCustomer
 * takes that model and a company ID, finds the matching instance and initialises its private-label
 * database through SystemInit. HasActiveLicense decrypts a license with a reseller key, validates
 * it, reduces the result to an expired or evaluation status, and stores a LicenseKey and a feature
 * set in the current session. All three methods wrap any failure in an Exception that carries the
 * declaring type, the method name, the message and the stack trace.
 */
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ServiceCenter_Web.appCode
{
    public class FSBranding
    {
       

        public ResellerModel GetResellerModel()
        {
            try
            {
                // Needs a live HttpContext, because the virtual path is mapped to a disk path
                // through the current request's Server object.
                var filePath = System.Web.HttpContext.Current.Server.MapPath("~/includes/whitelabel/branding.json");
                if (File.Exists(filePath))
                {
                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    var reseller = serializer.Deserialize<ResellerModel>(File.ReadAllText(filePath));

                    return reseller;
                }

                // A missing file is not an error here: the caller gets null. InitiateCustomer
                // reads reseller.Instances, so passing it a null model ends in its wrapped
                // exception.
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns false with an empty errorMessage and a null instance when companyID is null or
        /// empty, or when no instance matches. Otherwise it returns what InitPrivateLabelDatabase
        /// reports, and instance holds the matched entry even when that initialisation fails.
        /// </summary>
        public static bool InitiateCustomer(ResellerModel reseller, string companyID, out string errorMessage, out InstanceModel instance)
        {
            try
            {
                var result = false;

                errorMessage = "";
                instance = null;

                if (!string.IsNullOrEmpty(companyID))
                {
                    // Identify  Company
                    foreach (var item in reseller.Instances)
                    {
                        if (!string.IsNullOrEmpty(item.CompanyID))
                        {
                            // The comparison ignores case and surrounding spaces, so " co1 "
                            // matches "CO1", and the first matching instance wins.
                            if (companyID.ToLower().Trim().Equals(item.CompanyID.ToLower().Trim()))
                            {
                                instance = item;
                                break;
                            }
                        }
                    }

                    // initiate company
                    if (instance != null)
                    {
                        result = SystemInit.InitPrivateLabelDatabase(instance, out errorMessage);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }


        /// <summary>
        /// The out values keep the defaults set below (that date, 0 seats, an empty SysFeatureDS)
        /// unless validation returns Success, Error_Expired or EvalLicense.
        /// </summary>
        public static Utils.RedQueen.LicenseStatus HasActiveLicense(string resellerKey, string license, out DateTime expireDate,out int seats, out SysFeatureDS sysFeatures)
        {

            try
            {
                //Check for expiration or missing stuff

                expireDate = new DateTime(1900, 1, 1);
                seats = 0;
                sysFeatures = new SysFeatureDS();
                Utils.RedQueen.LicenseStatus status = Utils.RedQueen.LicenseStatus.Error_UnknownError;

                //decrypt the license key

                
            

                string litRVal = GalsaRel.Utils.Security.Crypto.Decrypt(resellerKey, license, false);

                SysFeatureDS fullFeatureDS = new SysFeatureDS();
                Utils.RedQueen rq = new Utils.RedQueen(15, //Private Lable
                                    "LobbyCentral Private Label",
                                     1, //QMonitor
                                     0,
                                     "YOUR_PRODUCT_KEY",
                                     "{00000000-0000-0000-0000-000000000000}",
                                     "5.0.0");



                // Validation runs on the decrypted text, not on the raw license string.
                status = rq.ValidateLicense(litRVal);

                // These three statuses all count as a usable license and are remapped below; any
                // other status becomes Error_UnknownError.
                if (status == Utils.RedQueen.LicenseStatus.Success || status == Utils.RedQueen.LicenseStatus.Error_Expired ||
                        status == Utils.RedQueen.LicenseStatus.EvalLicense)
                {

                    //Pull back from Red Queen some values full stuff that we need.
                    seats = rq.Seats;

                    expireDate = rq.ExpireDate;

                    //make sure the status signifies an expired
                    // but active license
                    status = Utils.RedQueen.LicenseStatus.EvalLicense;
                    if (expireDate.Date < DateTime.Now.Date)
                        status = Utils.RedQueen.LicenseStatus.Error_Expired;

                    //Set some default items
                    sysFeatures.Kiosk           = true;
                    sysFeatures.LcResv          = true;
                    sysFeatures.LcWeb           = true;
                    sysFeatures.QMonitor        = true;
                    sysFeatures.VisitorKiosk    = true;
                    sysFeatures.VisitorKioskTrialExpire = new DateTime(1900, 1,1);

                    LicenseKey newKey = new LicenseKey();
                    newKey.IsSubscription = true;
                    newKey.IsTrial = false;
                    newKey.ExpireDate = expireDate;
                    // The serial number stored in the session is the decrypted license text.
                    newKey.SerialNumber = litRVal;


                    // Feature value 2 enables Enterprise, and 1 enables Core with LicenseCount set
                    // to the seat count; any other value sets neither.
                    switch (rq.Features)
                    {
                        case 2:
                            //Enterprise
                            sysFeatures.Enterprise = true;
                            break;
                        case 1:
                            //Cores
                            sysFeatures.Core   = true;
                            sysFeatures.LicenseCount = seats;
                            break;
                    }

                    //
                    //Set Session Values
                    //
                    System.Web.HttpContext.Current.Session["key"]               = newKey;
                    System.Web.HttpContext.Current.Session["sysFeaturesDS"]     = sysFeatures;

                }
                else
                {
                    //Error with license no license key
                    status = Utils.RedQueen.LicenseStatus.Error_UnknownError;
                }


                    return status;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }


    }
}
