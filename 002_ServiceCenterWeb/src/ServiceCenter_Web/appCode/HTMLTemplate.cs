/*
 * Loads an HTML template from the site's ~/html folder, picks the file by the integer value of
 * fileType, and replaces its product name and support URL placeholders. Any failure is rethrown
 * with the class and method name added to the message.
 */
using System;
using System.Web;
using System.IO;

namespace ServiceCenter_Web.appCode
{
    public class HTMLTemplate
    {
        public static string GetHTMLFile(HTMLFileType fileType, System.Web.HttpContext context)
        {
            try
            {
                string[] fileNames = new string[] {
                                            "CheckInNotification.html"
                                            ,"CheckInNotificationVisitor.html"
                                            ,"ImportCompleted.html"
                                            ,"SubscriptionUpdate.html"
                                            ,"WorkRequestNotify.html"
                                            ,"CSVReportReady.html"
                                            ,"DailyReport.html"};
                // The integer value of fileType is the array index, so value 0 selects
                // CheckInNotification.html and the file order must match fileType's values;
                // anything outside 0 to 6 throws, and the catch below wraps it.
                string fileName = fileNames[Convert.ToInt32(fileType)];

                string msg = File.ReadAllText(context.Server.MapPath(string.Format("~/html/{0}", fileName)));

                // Replace the variable placeholders in the html with actual values
                string productName = "LobbyCentral";
                string productURL = "http://support.helpdesk.example";

                // Replace swaps every occurrence of the placeholder, not just the first.
                msg = msg.Replace("[support_url]", productURL);
                msg = msg.Replace("[product_name]", productName);

                return msg;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message), ex);
            }


        }
    }
}
