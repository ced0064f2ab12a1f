/*
 * Housekeeping tasks for the app server database, each returning a count.
 * CheckForExpiredUserLogins finds users not marked Off whose last activity and latest session are
 * older than LoginTimeoutMinutes. It sets those users Off through RUser and clears their
 * tblLoginSession rows. DeleteUserActivity trims tblUserActivity to the retention days read from
 * RSystemData. EmailPendingCallbackQueueRequests mails the members of each active call queue a
 * list of that queue's waiting requests. Helper objects are given this instance's PrimaryConnect,
 * so they use the same connection settings.
 */
using System;
using System.Data;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using GalsaRel.DatabaseManager;
using GalsaRel.Utils.Mail;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The app server's housekeeping: lapsed logins, old user activity and the callback queue reminders.
    /// </summary>
    public partial class WatchDog : RBase
    {
        /// <summary>
        /// Minutes without a status change or a heartbeat (handlers/UserCheckIn.ashx) after which a login has lapsed:
        /// the site's session timeout.
        /// </summary>
        public const int LoginTimeoutMinutes = 20;

        /// <summary>
        /// Logs off the users whose login has lapsed; returns how many.
        /// </summary>
        public int CheckForExpiredUserLogins()
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@off", (int)LoginStatus.Off, DbType.Int32);
                // The cutoff is DateTime.Now, the server's local clock, minus 20 minutes, so the
                // stored timestamps are compared against that clock.
                ph.Add("@expire", DateTime.Now.AddMinutes(-LoginTimeoutMinutes), DbType.DateTime);
                // lastSeen is each user's latest loginDateTime in tblLoginSession, and GREATEST
                // takes the later of it and the activityTimestamp from the status row. IFNULL
                // gives users without sessions 1900-01-01, because GREATEST with a NULL yields
                // NULL in MySQL and the row would never match. Example: activity at 10:00 and a
                // latest session at 10:15, checked at 10:40, give a 10:20 cutoff, so the user has
                // lapsed; a session at 10:30 would keep them.
                DataTable expired = GetTable(ph, @"SELECT S.userID, S.locationID FROM tblUserStatus S
                    LEFT JOIN (SELECT userID, MAX(loginDateTime) AS lastSeen FROM tblLoginSession GROUP BY userID) L ON L.userID = S.userID
                    WHERE S.statusID <> @off AND GREATEST(S.activityTimestamp, IFNULL(L.lastSeen, '1900-01-01')) < @expire");

                // RUser shares this instance's PrimaryConnect, so the status change goes to the
                // same database.
                RUser users = new RUser() { PrimaryConnect = PrimaryConnect };
                foreach (DataRow row in expired.Rows)
                {
                    // The status is set to Off first, and then all of the user's session rows are
                    // deleted, so no stale session remains for that user.
                    users.UpdateUserStatus(Convert.ToInt32(row["userID"]), Convert.ToInt32(row["locationID"]), LoginStatus.Off, 0);
                    ParamHash user = new ParamHash();
                    user.Add("@userID", row["userID"], DbType.Int32);
                    DeleteSingleRow(user, "DELETE FROM tblLoginSession WHERE userID = @userID");
                }
                // The count is the number of lapsed users selected; a failure partway through
                // throws, and the users already handled stay logged off.
                return expired.Rows.Count;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Deletes the user activity older than the system data's retention (days; 0 keeps all).
        /// </summary>
        public int DeleteUserActivity()
        {
            try
            {
                // The retention is read from the system data on each call.
                SystemDataModel data = new RSystemData() { PrimaryConnect = PrimaryConnect }.GetSystemData();
                // Missing system data, or a retention of 0 or less, deletes nothing and returns 0.
                if (data == null || data.UserActivityToRetain <= 0)
                {
                    return 0;
                }
                ParamHash ph = new ParamHash();
                // With a retention of 30 days, rows whose activityTimestamp is earlier than now
                // minus 30 days are removed; the value DeleteSingleRow returns is passed back.
                ph.Add("@before", DateTime.Now.AddDays(-data.UserActivityToRetain), DbType.DateTime);
                return DeleteSingleRow(ph, "DELETE FROM tblUserActivity WHERE activityTimestamp < @before");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Mails each member of a callback (contact) queue the requests still pending in it; returns the mails sent.
        /// </summary>
        public int EmailPendingCallbackQueueRequests()
        {
            try
            {
                int sent = 0;
                ParamHash ph = new ParamHash();
                ph.Add("@call", (int)QueueType.CALL, DbType.Int32);
                // Only queues of type CALL with queueStatus 1 get mail.
                DataTable queues = GetTable(ph, "SELECT queueID, queueName FROM tblQueue WHERE queueType = @call AND queueStatus = 1");

                foreach (DataRow queue in queues.Rows)
                {
                    ParamHash qp = new ParamHash();
                    qp.Add("@queueID", queue["queueID"], DbType.Int32);
                    qp.Add("@waiting", (int)RequestStatusType.Waiting, DbType.Int32);
                    // Waiting requests are listed oldest first; the left join keeps requests with
                    // no customer row, and their name and phone print blank.
                    DataTable pending = GetTable(qp, @"SELECT R.requestID, R.timeIn, R.note, C.firstName, C.lastName, C.phone FROM tblRequest R
                        LEFT JOIN tblCustomer C ON C.customerID = R.customerID
                        WHERE R.queueID = @queueID AND R.status = @waiting ORDER BY R.timeIn");
                    // A queue with nothing waiting sends no mail.
                    if (pending.Rows.Count == 0)
                    {
                        continue;
                    }

                    // The body is built once per queue, and every member of that queue gets the
                    // same text; {1:g} prints timeIn as the current culture's short date and time.
                    StringBuilder body = new StringBuilder();
                    body.AppendFormat("Pending requests in {0}:\n\n", queue["queueName"]);
                    foreach (DataRow request in pending.Rows)
                    {
                        body.AppendFormat("#{0}  {1:g}  {2} {3}  {4}  {5}\n", request["requestID"], request["timeIn"], request["firstName"], request["lastName"], request["phone"], request["note"]);
                    }

                    // qp is reused here and this query uses only @queueID; members need user
                    // status 1 and a non-empty email.
                    DataTable members = GetTable(qp, @"SELECT U.email FROM tblUserQueue UQ JOIN tblUser U ON U.userID = UQ.userID
                        WHERE UQ.queueID = @queueID AND U.status = 1 AND U.email <> ''");
                    foreach (DataRow member in members.Rows)
                    {
                        // Each mail gets its own client, configured by SmtpSettings.Apply and
                        // disposed after sending.
                        using (SmtpClient client = SmtpSettings.Apply(new SmtpClient()))
                        {
                            MailMessage message = new MailMessage();
                            message.To.Add(member["email"].ToString());
                            message.Subject = string.Format("LobbyCentral: {0} pending request(s) in {1}", pending.Rows.Count, queue["queueName"]);
                            message.Body = body.ToString();
                            // A send failure ends the whole run through the catch, so mails
                            // already sent are not reflected in any returned count.
                            client.Send(message);
                            sent++;
                        }
                    }
                }
                return sent;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
