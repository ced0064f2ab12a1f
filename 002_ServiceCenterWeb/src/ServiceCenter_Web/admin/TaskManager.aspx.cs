/*
 * Admin page for two scheduled-report settings, each stored as a lookup-table item whose ExtDesc
 * holds a TaskDS serialized as JSON. On first load, LoadSettings fills a checkbox from IsActive
 * and a multi-line textbox with the stored addresses, one per line. The checkbox handlers enable
 * or disable the matching textbox. Saving rebuilds both TaskDS objects from the controls and
 * writes the two items back, daily first, then the summary item.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web.admin
{
    public partial class TaskManager : PageBase_Admin
    {
        /// <summary>
        /// Settings are read only on the first request; postbacks keep whatever the user has typed,
        /// since it is not reloaded from the database.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    LoadSettings();
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Errors are wrapped and rethrown so that Page_Load's handler reports them.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                LookupTable lut = new LookupTable();
                // Each request builds its own LookupTable and points it at the current connection
                // string before any read.
                lut.PrimaryConnect = dbConnector.GetConnectionString();

                // Both items are looked up by table ID, with the enum name as the item name, which
                // is the same name the save path gives to a new item.
                LookupTableModel dailyReportItem = lut.GetItem(LUTTableID.ReportDownloadTask, LUTTableID.ReportDownloadTask.ToString());
                LookupTableModel monthlyReportItem = lut.GetItem(LUTTableID.SummaryReportTask, LUTTableID.SummaryReportTask.ToString());

                JavaScriptSerializer js = new JavaScriptSerializer();

                // An empty ExtDesc leaves the controls at their markup defaults.
                if (!string.IsNullOrEmpty(dailyReportItem.ExtDesc))
                {
                    #region Daily Report item
                    TaskDS task = js.Deserialize<TaskDS>(dailyReportItem.ExtDesc);

                    StringBuilder emailSb = new StringBuilder();
                    dailyReport.Checked = task.IsActive;

                    bool isFirst = false;
                    foreach (string email in task.Email)
                    {
                        if (!string.IsNullOrEmpty(email))
                        {
                            if (isFirst)
                                emailSb.Append(Environment.NewLine);

                            emailSb.Append(email);

                            isFirst = true;
                        }
                    }

                    dailyReportEmail.Text = emailSb.ToString();
                    #endregion
                }

                if (!string.IsNullOrEmpty(monthlyReportItem.ExtDesc))
                {
                    #region Monthly Report item
                    TaskDS task = js.Deserialize<TaskDS>(monthlyReportItem.ExtDesc);

                    StringBuilder emailSb = new StringBuilder();
                    monthlyReport.Checked = task.IsActive;

                    bool isFirst = false;
                    foreach (string email in task.Email)
                    {
                        if (!string.IsNullOrEmpty(email))
                        {
                            if (isFirst)
                                emailSb.Append(Environment.NewLine);

                            emailSb.Append(email);

                            isFirst = true;
                        }
                    }

                    monthlyReportEmail.Text = emailSb.ToString();
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The original exception survives only as text in the new message, after the
                // declaring type and method name.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// This handler and the next only toggle whether the address box can be edited; the
        /// checkbox value itself is what gets saved as IsActive.
        /// </summary>
        protected void dailyReport_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (dailyReport.Checked)
                {
                    dailyReportEmail.Enabled = true;
                }
                else
                {
                    dailyReportEmail.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        protected void monthlyReport_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (monthlyReport.Checked)
                {
                    monthlyReportEmail.Enabled = true;
                }
                else
                {
                    monthlyReportEmail.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }

        /// <summary>
        /// Two separate writes follow; if the second fails, the first item has already been stored,
        /// and the success dialog is not shown.
        /// </summary>
        protected void saveChanges_Click(object sender, EventArgs e)
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = dbConnector.GetConnectionString();

                LookupTableModel dailyReportItem = lut.GetItem(LUTTableID.ReportDownloadTask, LUTTableID.ReportDownloadTask.ToString());

                // An ID of 0 is treated as an item not yet stored, so its name, table and active
                // status are filled in before it is written.
                if (dailyReportItem.LutItemID == 0)
                {
                    dailyReportItem.ItemName = LUTTableID.ReportDownloadTask.ToString();
                    dailyReportItem.LutTableID = (long)LUTTableID.ReportDownloadTask;
                    dailyReportItem.ItemStatus = (long)LUTItemStatus.Active;
                }

                JavaScriptSerializer js = new JavaScriptSerializer();
                // The TaskDS is built from scratch, so any fields not set here are not carried
                // over from what was stored.
                TaskDS task = new TaskDS();
                task.Task = LobbyCentralTask.AppDownload;
                task.Period = 1;
                task.PeriodType = LobbyCentralTaskPeriod.Day;
                task.IsActive = dailyReport.Checked;
                task.Email = new List<string>();

                #region Email
                if (!string.IsNullOrEmpty(dailyReportEmail.Text))
                {
                    string[] emails = dailyReportEmail.Text.Trim().Split(new char[] { '\n' });
                    foreach (var email in emails)
                    {
                        if (Common.IsValidEmail(email))
                        {
                            task.Email.Add(email.Trim());
                        }
                    }
                }
                #endregion

                // The JSON replaces the whole ExtDesc, so the saved address list is exactly the
                // lines that passed validation.
                dailyReportItem.ExtDesc = js.Serialize(task);

                lut.WriteLUTItem(dailyReportItem);



                // This lookup is repeated through the same LookupTable, with the same fill-in rule
                // for an item whose ID is 0.
                LookupTableModel monthlyReportItem = lut.GetItem(LUTTableID.SummaryReportTask, LUTTableID.SummaryReportTask.ToString());

                if (monthlyReportItem.LutItemID == 0)
                {
                    monthlyReportItem.ItemName = LUTTableID.SummaryReportTask.ToString();
                    monthlyReportItem.LutTableID = (long)LUTTableID.SummaryReportTask;
                    monthlyReportItem.ItemStatus = (long)LUTItemStatus.Active;
                }

                // A fresh TaskDS is used so nothing from the daily task leaks into this item;
                // apart from IsActive and the addresses, its fields are set to the same values as
                // the daily one.
                task = new TaskDS();
                task.Task = LobbyCentralTask.AppDownload;
                task.Period = 1;
                task.PeriodType = LobbyCentralTaskPeriod.Day;
                task.IsActive = monthlyReport.Checked;
                task.Email = new List<string>();

                #region Email
                if (!string.IsNullOrEmpty(monthlyReportEmail.Text))
                {
                    // This text is split without the outer Trim applied on the daily path, so
                    // blank leading or trailing lines go straight to the validity check.
                    string[] emails = monthlyReportEmail.Text.Split(new char[] { '\n' });
                    foreach (var email in emails)
                    {
                        if (Common.IsValidEmail(email))
                        {
                            task.Email.Add(email.Trim());
                        }
                    }
                }
                #endregion

                monthlyReportItem.ExtDesc = js.Serialize(task);

                lut.WriteLUTItem(monthlyReportItem);

                // The dialog appears only when both writes have finished without throwing.
                ShowDialogBox("Save Changes", "Changes have been saved");
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            finally
            {
                // UnblockUI runs in finally, so the page is released whether the save succeeds or
                // fails.
                UnblockUI();
            }
        }
    }
}
