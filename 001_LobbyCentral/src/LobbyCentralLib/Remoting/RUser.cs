/*
 * Reads and writes users in tblUser and the tables around them: status per location
 * (tblUserStatus), its history (tblUserActivity), permissions, assigned locations and queue
 * membership. Every single-user lookup passes its row through ToUser. A missing row becomes an
 * empty UserModel with UserID 0 and "" strings, so callers test UserID rather than null. Writes
 * fill a ParamHash and run the INSERT_USER, UPDATE_USER or UPDATE_USER_STATUS text. The
 * login-status lists share userStatusSelect, and each caller formats in the SQL that names the
 * location. Each failure is rethrown as a new Exception prefixed with the type and method name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Utils.Security;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Users (tblUser), their permissions, locations and login status.
    /// </summary>
    public partial class RUser : RBase
    {
        /// <summary>
        /// The user with this name and password, or an empty user (UserID 0)
        /// </summary>
        public UserModel GetUser(string userName, string password)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userName", userName, DbType.String);
                // The given password goes through Crypto.EncryptPassword before the comparison.
                // The lookup succeeds only when tblUser.password already holds that encrypted
                // form, while WriteUser stores Password as it receives it.
                ph.Add("@password", Crypto.EncryptPassword(password), DbType.String);
                // No match gives ToUser's empty user with UserID 0.
                return ToUser(GetSingleRow(ph, "SELECT * FROM tblUser WHERE userName = @userName AND password = @password"));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public UserModel GetUser(string userName)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userName", userName, DbType.String);
                // Looks up by name alone, with no password check.
                return ToUser(GetSingleRow(ph, "SELECT * FROM tblUser WHERE userName = @userName"));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public UserModel GetUser(int userID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userID", userID, DbType.Int32);
                // An unknown id gives the empty user rather than null.
                return ToUser(GetSingleRow(ph, "SELECT * FROM tblUser WHERE userID = @userID"));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public UserModel GetUserByWindowsLogin(string windowsLogin)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@windowsLogin", windowsLogin, DbType.String);
                // The <> '' test stops an empty windowsLogin from matching users who have none
                // set.
                return ToUser(GetSingleRow(ph, "SELECT * FROM tblUser WHERE windowsLogin <> '' AND windowsLogin = @windowsLogin"));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Users with this status (a negative status: all users)
        /// </summary>
        public DataTable GetUsers(UserStatusType status)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@status", (int)status, DbType.Int32);
                // A negative status turns the filter off. fullName joins the first and last names
                // with a space.
                return GetTable(ph, "SELECT *, CONCAT(firstName, ' ', lastName) AS fullName FROM tblUser WHERE (@status < 0 OR status = @status) ORDER BY lastName, firstName");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Inserts (UserID 0) or updates the user; returns its id
        /// </summary>
        public int WriteUser(UserModel user)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userID", user.UserID, DbType.Int32);
                ph.Add("@userName", user.UserName ?? "", DbType.String);
                // The password is written exactly as given, with no encryption in this method.
                ph.Add("@password", user.Password ?? "", DbType.String);
                ph.Add("@firstName", user.FirstName ?? "", DbType.String);
                ph.Add("@lastName", user.LastName ?? "", DbType.String);
                ph.Add("@email", user.Email ?? "", DbType.String);
                ph.Add("@mobileNumber", user.MobileNumber ?? "", DbType.String);
                ph.Add("@mobileCarrier", user.MobileCarrier ?? "", DbType.String);
                ph.Add("@windowsLogin", user.WindowsLogin ?? "", DbType.String);
                ph.Add("@securityQuestion", user.SecurityQuestion ?? "", DbType.String);
                ph.Add("@securityAnswer", user.SecurityAnswer ?? "", DbType.String);
                ph.Add("@locationID", user.LocationID, DbType.Int32);
                ph.Add("@userLevel", (int)user.UserLevel, DbType.Int32);
                ph.Add("@status", (int)user.Status, DbType.Int32);
                // Dates before 1900-01-01, such as an unset DateTime.MinValue, are stored as
                // 1900-01-01, the same default ToUser gives.
                ph.Add("@pwdChangeDate", user.PwdChangeDate < new DateTime(1900, 1, 1) ? new DateTime(1900, 1, 1) : user.PwdChangeDate, DbType.DateTime);
                ph.Add("@notificationMethod", user.NotificationMethod, DbType.Int32);
                ph.Add("@notificationPlugIn", user.NotificationPlugIn, DbType.Int32);
                ph.Add("@pullIntervalInMS", user.PullIntervalInMS, DbType.Int32);
                ph.Add("@checkInSoundFile", user.CheckInSoundFile ?? "", DbType.String);
                ph.Add("@overdueSoundFile", user.OverdueSoundFile ?? "", DbType.String);
                ph.Add("@expandWaitingList", user.ExpandWaitingList, DbType.Boolean);
                ph.Add("@showAllInServiceRequests", user.ShowAllInServiceRequests, DbType.Boolean);
                // UserID 0 inserts and stores the new id back into the caller's model. Any other
                // id updates that row, and all columns are overwritten.
                if (user.UserID == 0)
                {
                    user.UserID = WriteSingleRow(ph, INSERT_USER);
                }
                else
                {
                    WriteSingleRow(ph, UPDATE_USER);
                }
                return user.UserID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The user's permissions (column permissionID)
        /// </summary>
        public DataTable GetUserPermissions(int userID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userID", userID, DbType.Int32);
                // Returns one row per permission the user holds, and an empty table when the user
                // holds none.
                return GetTable(ph, "SELECT permissionID FROM tblUserPermission WHERE userID = @userID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The locations the user is assigned to (locationID, locationName, status)
        /// </summary>
        public DataTable GetAssignedLocations(int userID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userID", userID, DbType.Int32);
                // The inner join drops assignments whose location row no longer exists. Results
                // are sorted by location name.
                return GetTable(ph, "SELECT L.locationID, L.locationName, L.status FROM tblUserLocation UL INNER JOIN tblLocation L ON L.locationID = UL.locationID WHERE UL.userID = @userID ORDER BY L.locationName");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The user's current status at the location (statusID, customStatus, activityTimestamp)
        /// </summary>
        public DataTable GetUserStatus(int userID, int locationID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userID", userID, DbType.Int32);
                ph.Add("@locationID", locationID, DbType.Int32);
                // UpdateUserStatus replaces this row on each call, so at most one row is expected
                // per user and location.
                return GetTable(ph, "SELECT statusID, customStatus, activityTimestamp FROM tblUserStatus WHERE userID = @userID AND locationID = @locationID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public void UpdateUserStatus(int userID, int locationID, LoginStatus status, int activityToRetain)
        {
            // Uses no custom status and the current local time as the timestamp.
            UpdateUserStatus(userID, locationID, status, "", DateTime.Now, activityToRetain);
        }

        public void UpdateUserStatus(int userID, int locationID, LoginStatus status, DateTime timestamp, int activityToRetain)
        {
            // Uses no custom status with the caller's timestamp, which also sets the cutoff for
            // pruning the user's activity.
            UpdateUserStatus(userID, locationID, status, "", timestamp, activityToRetain);
        }

        /// <summary>
        /// Sets the user's status at the location (one row per user and location), logs it in the user's activity
        /// and drops the user's activity older than activityToRetain days (when > 0)
        /// </summary>
        public void UpdateUserStatus(int userID, int locationID, LoginStatus status, string customStatus, DateTime timestamp, int activityToRetain)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@userID", userID, DbType.Int32);
                ph.Add("@locationID", locationID, DbType.Int32);
                ph.Add("@statusID", (int)status, DbType.Int32);
                ph.Add("@customStatus", customStatus ?? "", DbType.String);
                ph.Add("@activityTimestamp", timestamp, DbType.DateTime);
                ph.Add("@retain", activityToRetain, DbType.Int32);
                // DeleteSingleRow runs the whole UPDATE_USER_STATUS batch with one parameter set,
                // so all four statements see the same values.
                DeleteSingleRow(ph, UPDATE_USER_STATUS);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        static UserModel ToUser(DataRow row)
        {
            // Strings start as "" and PwdChangeDate as 1900-01-01, so a missing row yields
            // predictable values and UserID stays 0.
            UserModel user = new UserModel()
            {
                UserName = "", Password = "", FirstName = "", LastName = "", Email = "", MobileNumber = "", MobileCarrier = "",
                WindowsLogin = "", SecurityQuestion = "", SecurityAnswer = "", CheckInSoundFile = "", OverdueSoundFile = "",
                PwdChangeDate = new DateTime(1900, 1, 1)
            };
            if (row == null)
            {
                return user;
            }
            user.UserID = GetDataRowForType<int>(row, "userID");
            user.UserName = GetDataRowForType<string>(row, "userName");
            user.Password = GetDataRowForType<string>(row, "password");
            user.FirstName = GetDataRowForType<string>(row, "firstName");
            user.LastName = GetDataRowForType<string>(row, "lastName");
            user.Email = GetDataRowForType<string>(row, "email");
            user.MobileNumber = GetDataRowForType<string>(row, "mobileNumber");
            user.MobileCarrier = GetDataRowForType<string>(row, "mobileCarrier");
            user.WindowsLogin = GetDataRowForType<string>(row, "windowsLogin");
            user.SecurityQuestion = GetDataRowForType<string>(row, "securityQuestion");
            user.SecurityAnswer = GetDataRowForType<string>(row, "securityAnswer");
            user.LocationID = GetDataRowForType<int>(row, "locationID");
            // userLevel and status are stored as ints and cast to their enums here, matching the
            // casts in WriteUser.
            user.UserLevel = GetDataRowForType<UserLevelType>(row, "userLevel");
            user.Status = GetDataRowForType<UserStatusType>(row, "status");
            user.PwdChangeDate = GetDataRowForType<DateTime>(row, "pwdChangeDate");
            user.NotificationMethod = GetDataRowForType<int>(row, "notificationMethod");
            user.NotificationPlugIn = GetDataRowForType<int>(row, "notificationPlugIn");
            user.PullIntervalInMS = GetDataRowForType<int>(row, "pullIntervalInMS");
            user.CheckInSoundFile = GetDataRowForType<string>(row, "checkInSoundFile");
            user.OverdueSoundFile = GetDataRowForType<string>(row, "overdueSoundFile");
            user.ExpandWaitingList = GetDataRowForType<bool>(row, "expandWaitingList");
            user.ShowAllInServiceRequests = GetDataRowForType<bool>(row, "showAllInServiceRequests");
            // WorkingHours comes only from the workingHours JSON column. WriteUser does not write
            // that column.
            user.WorkingHours = ReadWorkingHours(row);
            return user;
        }

        /// <summary>
        /// The column list and the VALUES list must stay in the same order, 21 entries each. userID
        /// is left out, so the database assigns it and WriteSingleRow returns it.
        /// </summary>
        private static readonly string INSERT_USER =
            "INSERT INTO tblUser (userName, password, firstName, lastName, email, mobileNumber, mobileCarrier, windowsLogin, securityQuestion, securityAnswer, " +
            "locationID, userLevel, status, pwdChangeDate, notificationMethod, notificationPlugIn, pullIntervalInMS, checkInSoundFile, overdueSoundFile, expandWaitingList, showAllInServiceRequests) " +
            "VALUES (@userName, @password, @firstName, @lastName, @email, @mobileNumber, @mobileCarrier, @windowsLogin, @securityQuestion, @securityAnswer, " +
            "@locationID, @userLevel, @status, @pwdChangeDate, @notificationMethod, @notificationPlugIn, @pullIntervalInMS, @checkInSoundFile, @overdueSoundFile, @expandWaitingList, @showAllInServiceRequests)";

        /// <summary>
        /// Every column except userID is overwritten, so a caller changing one field must pass a
        /// complete model, such as one read with GetUser.
        /// </summary>
        private static readonly string UPDATE_USER =
            "UPDATE tblUser SET userName = @userName, password = @password, firstName = @firstName, lastName = @lastName, email = @email, " +
            "mobileNumber = @mobileNumber, mobileCarrier = @mobileCarrier, windowsLogin = @windowsLogin, securityQuestion = @securityQuestion, " +
            "securityAnswer = @securityAnswer, locationID = @locationID, userLevel = @userLevel, status = @status, pwdChangeDate = @pwdChangeDate, " +
            "notificationMethod = @notificationMethod, notificationPlugIn = @notificationPlugIn, pullIntervalInMS = @pullIntervalInMS, " +
            "checkInSoundFile = @checkInSoundFile, overdueSoundFile = @overdueSoundFile, expandWaitingList = @expandWaitingList, " +
            "showAllInServiceRequests = @showAllInServiceRequests WHERE userID = @userID";

        /// <summary>
        /// Delete-then-insert keeps one tblUserStatus row per user and location, while
        /// tblUserActivity gains a row on every call. The last statement prunes that user's
        /// activity at every location. With a timestamp on day 10 and retain 7, rows before day 3
        /// are removed. A retain of 0 or less keeps everything.
        /// </summary>
        private static readonly string UPDATE_USER_STATUS =
            "DELETE FROM tblUserStatus WHERE userID = @userID AND locationID = @locationID; " +
            "INSERT INTO tblUserStatus (userID, locationID, statusID, customStatus, activityTimestamp) VALUES (@userID, @locationID, @statusID, @customStatus, @activityTimestamp); " +
            "INSERT INTO tblUserActivity (userID, locationID, statusID, customStatus, activityTimestamp) VALUES (@userID, @locationID, @statusID, @customStatus, @activityTimestamp); " +
            "DELETE FROM tblUserActivity WHERE userID = @userID AND @retain > 0 AND activityTimestamp < DATE_SUB(@activityTimestamp, INTERVAL @retain DAY)";

        /// <summary>
        /// The users assigned to a location (their home location or one of tblUserLocation); inactive ones only when includeInactive.
        /// </summary>
        public DataTable GetUsers(int locationID, bool includeInactive)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                p.Add("@includeInactive", includeInactive, DbType.Boolean);
                // A user matching both the home location and tblUserLocation still appears once,
                // since EXISTS does not multiply rows. Only status 1 is kept unless
                // includeInactive is true. Results are sorted by first name, then last name.
                return GetTable(p, @"SELECT * FROM tblUser AS U
                    WHERE (U.locationID = @locationID OR EXISTS (SELECT 1 FROM tblUserLocation AS UL WHERE UL.userID = U.userID AND UL.locationID = @locationID))
                    AND (@includeInactive OR U.status = 1) ORDER BY U.firstName, U.lastName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The user's first and last name ("" when there is no such user)
        /// </summary>
        public string GetUserName(int userID)
        {
            // Returns GetUserFullname's result unchanged.
            return GetUserFullname(userID);
        }

        /// <summary>
        /// The working hours kept in tblUser.workingHours: a JSON list of WorkingScheduleModel
        /// (e.g. [{"Day":1,"StarTime":"09:00","EndTime":"17:00"}]); none when it is empty
        /// </summary>
        static List<WorkingScheduleModel> ReadWorkingHours(DataRow row)
        {
            // The raw column text is checked with IsJSON before deserializing, so a blank or
            // non-JSON value gives an empty list instead of throwing.
            string json = GetDataRowForType<string>(row, "workingHours");
            if (!IsJSON(json))
            {
                return new List<WorkingScheduleModel>();
            }
            // JavaScriptSerializer matches JSON keys to WorkingScheduleModel's property names, and
            // keys with no matching property are not set.
            return new JavaScriptSerializer().Deserialize<List<WorkingScheduleModel>>(json);
        }

        // a user with the status of his last activity at the location (LoginStatus 0 = logged out when there is none)
        const string userStatusSelect = @"SELECT U.userID, U.firstName, U.lastName, U.status, U.userLevel,
                IFNULL(US.statusID, 0) AS loginStatus, IFNULL(US.statusID, 0) AS statusID, IFNULL(US.customStatus, '') AS customStatus
            FROM tblUser AS U
            LEFT JOIN tblUserStatus AS US ON US.userID = U.userID AND US.locationID = {0} ";

        /// <summary>
        /// The users assigned to a location.
        /// </summary>
        public DataTable GetUsers(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                // Matches the home locationID column only, unlike the two-argument overload, which
                // also checks tblUserLocation. Inactive users are included.
                return GetTable(p, "SELECT * FROM tblUser WHERE locationID = @locationID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The members of a queue with their login status at the queue's location.
        /// </summary>
        public DataTable GetQueueUserWithLoginStatus(int queueID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                // The {0} slot receives a subquery that resolves the queue's location, so the
                // status join uses that location. Only active users (status 1) who are members in
                // tblUserQueue are kept.
                return GetTable(p, string.Format(userStatusSelect, "(SELECT locationID FROM tblQueue WHERE queueID = @queueID)") +
                    "WHERE U.status = 1 AND U.userID IN (SELECT userID FROM tblUserQueue WHERE queueID = @queueID)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The active users of a location with their login status there.
        /// </summary>
        public DataView GetLocationUsersWithLoginStatus(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                // Active users whose home location is this one, returned as the table's
                // DefaultView. Users with no status row show loginStatus 0.
                return GetTable(p, string.Format(userStatusSelect, "@locationID") + "WHERE U.status = 1 AND U.locationID = @locationID").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The status of the queue's members at the location.
        /// </summary>
        public DataTable GetUserStatusByQueue(int queueID, int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@queueID", queueID, DbType.Int32);
                p.Add("@locationID", locationID, DbType.Int32);
                // Unlike GetQueueUserWithLoginStatus, the location comes from the caller rather
                // than from the queue.
                return GetTable(p, string.Format(userStatusSelect, "@locationID") + "WHERE U.status = 1 AND U.userID IN (SELECT userID FROM tblUserQueue WHERE queueID = @queueID)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The status of the users at the location.
        /// </summary>
        public DataTable GetUserStatuses(int locationID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                // US.userID IS NOT NULL drops users with no status row at the location, so the
                // LEFT JOIN's 0 defaults do not appear in this result.
                return GetTable(p, string.Format(userStatusSelect, "@locationID") + "WHERE U.status = 1 AND US.userID IS NOT NULL");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public string GetUserFullname(int userID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@userID", userID, DbType.Int32);
                object name = GetSingleValue(p, "SELECT CONCAT(firstName, ' ', lastName) AS fullName FROM tblUser WHERE userID = @userID", "fullName");
                // A missing user gives null, and a NULL first or last name makes MySQL's CONCAT
                // return NULL, which arrives as DBNull. Both cases become "".
                return name == null || name == DBNull.Value ? "" : name.ToString();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
