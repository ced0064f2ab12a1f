/*
 * Holds one user row, a list of that user's working hours, and ExtendedUserDataModel, the JSON
 * shape kept in the mobileCarrier column. UserModel carries identity, credentials, location,
 * level, status, notification options and sound files. Each WorkingScheduleModel entry gives one
 * weekday with start and end times as strings.
 */
using System;
using System.Collections.Generic;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A LobbyCentral user (tblUser).
    /// </summary>
    [Serializable]
    public partial class UserModel
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The password and the security answer are plain strings; nothing here transforms them.
        /// </summary>
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string MobileNumber { get; set; }
        public string MobileCarrier { get; set; }
        public string WindowsLogin { get; set; }
        public string SecurityQuestion { get; set; }
        public string SecurityAnswer { get; set; }
        public int LocationID { get; set; }
        public UserLevelType UserLevel { get; set; }
        public UserStatusType Status { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime PwdChangeDate { get; set; }
        public int NotificationMethod { get; set; }
        public int NotificationPlugIn { get; set; }
        /// <summary>
        /// A plain int; zero or negative values are not rejected here.
        /// </summary>
        public int PullIntervalInMS { get; set; }
        public string CheckInSoundFile { get; set; }
        public string OverdueSoundFile { get; set; }
        public bool ExpandWaitingList { get; set; }
        public bool ShowAllInServiceRequests { get; set; }
        /// <summary>
        /// Null until assigned; nothing here stops two entries for the same day.
        /// </summary>
        public List<WorkingScheduleModel> WorkingHours { get; set; }
    }

    /// <summary>
    /// One day of a user's working hours.
    /// </summary>
    [Serializable]
    public partial class WorkingScheduleModel
    {
        public DayOfWeek Day { get; set; }
        /// <summary>
        /// The property is spelled StarTime; its name is part of any serialized form, so renaming
        /// it changes that form.
        /// </summary>
        public string StarTime { get; set; }
        /// <summary>
        /// Start and end are strings, so no parsing or order check happens in this class.
        /// </summary>
        public string EndTime { get; set; }
    }

    /// <summary>
    /// Extra user data kept as JSON (mobileCarrier column).
    /// </summary>
    [Serializable]
    public partial class ExtendedUserDataModel
    {
        /// <summary>
        /// Shares its name with UserModel.MobileCarrier; this type is the JSON form kept in that
        /// column.
        /// </summary>
        public string MobileCarrier { get; set; }
    }
}
