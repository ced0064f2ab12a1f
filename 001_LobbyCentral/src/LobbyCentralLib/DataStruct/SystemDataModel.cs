/*
 * Holds the system settings. SystemDataDS carries only the call-queue reminder value, and
 * SystemDataModel extends it with all other settings. Any SystemDataModel can therefore be passed
 * where a SystemDataDS is expected. Both are plain auto-properties with no defaults or checks, so
 * ints start at 0, bools at false, and strings and the colour list at null until filled.
 */
using System;
using System.Collections.Generic;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// System settings the app server reads (tblSystemData).
    /// </summary>
    [Serializable]
    public partial class SystemDataDS
    {
        /// <summary>
        /// The only member of the base type, so code that takes a SystemDataDS sees this value and
        /// nothing else.
        /// </summary>
        public int CallQueueReminder { get; set; }
    }

    /// <summary>
    /// All system settings (tblSystemData).
    /// </summary>
    [Serializable]
    public partial class SystemDataModel : SystemDataDS
    {
        /// <summary>
        /// Derived members below are only reachable through SystemDataModel or a cast to it.
        /// </summary>
        public string CompanyName { get; set; }
        public string DBSubVersion { get; set; }
        /// <summary>
        /// Enum-typed, so an int with no named member can still be stored here.
        /// </summary>
        public OperationMode OperationMode { get; set; }
        public CardreaderType CardReaderOption { get; set; }
        public string PersonDescriptor { get; set; }
        /// <summary>
        /// Mail settings: server, user, password, sender, port, and auth and TLS flags; a port of 0
        /// is stored as is, with no fallback here.
        /// </summary>
        public string SmtpServer { get; set; }
        public string SmtpUser { get; set; }
        public string SmtpPass { get; set; }
        public string SMTPSender { get; set; }
        public int SMTPPort { get; set; }
        public bool SmtpAuth { get; set; }
        public bool EnableTLS { get; set; }
        /// <summary>
        /// The three SMS account settings are plain strings; an empty value is not rejected here.
        /// </summary>
        public string TwilioPhoneNumber { get; set; }
        public string TwilioAccountSID { get; set; }
        public string TwilioToken { get; set; }
        /// <summary>
        /// Exchange server URL and the account used for impersonation, kept as plain strings.
        /// </summary>
        public string ExchangeServerURL { get; set; }
        public string ImpersonateUser { get; set; }
        public string ImpersonatePassword { get; set; }
        public string OLSSubscriberID { get; set; }
        public string OLSToken { get; set; }
        public string QMonitorAdFolder { get; set; }
        public string ImageCaptureFolder { get; set; }
        /// <summary>
        /// The section title and the four column headers are free text shown as set.
        /// </summary>
        public string InterestSectionTitle { get; set; }
        public string InterestColHeader1 { get; set; }
        public string InterestColHeader2 { get; set; }
        public string InterestColHeader3 { get; set; }
        public string InterestColHeader4 { get; set; }
        /// <summary>
        /// Count and interval settings are plain ints; this class defines neither their units nor
        /// their ranges.
        /// </summary>
        public int PasswordExpireDays { get; set; }
        public int UserActivityToRetain { get; set; }
        public int NotificationCountSupervisor { get; set; }
        public int NotificationCountUser { get; set; }
        public int NotificationMethod { get; set; }
        public int RepeatODAlert { get; set; }
        /// <summary>
        /// MaxAppointmentPerSlot and ApptSlotInterval are set independently; nothing here checks
        /// that they agree.
        /// </summary>
        public int MaxAppointmentPerSlot { get; set; }
        public int ApptSlotInterval { get; set; }
        public int QueueRefreshInterval { get; set; }
        /// <summary>
        /// The bools below are independent switches that default to false, so a setting never
        /// stored reads as off.
        /// </summary>
        public bool UseSingleSignon { get; set; }
        public bool AllowIM { get; set; }
        public bool ShowAdminWorkTimer { get; set; }
        public bool RequireCrossSellSelection { get; set; }
        public bool UseCPGuard { get; set; }
        public bool BreakDownServices { get; set; }
        public bool ShowHelpOnOpen { get; set; }
        public bool UseMultiCustomerTicketHandling { get; set; }
        public bool InternalCustomerNumberRequired { get; set; }
        public bool UsersJoinQueue { get; set; }
        public bool ShowAllUsersAtLocation { get; set; }
        public bool HideLoggedOutUsers { get; set; }
        public bool DisableCFValidationEdit { get; set; }
        public bool SortByOriginalTimeIn { get; set; }
        public bool AssignKioskCustomer { get; set; }
        public bool DisableHelpCard { get; set; }
        public bool UseLastNameFirst { get; set; }
        public bool CombineQueues { get; set; }
        public bool SendQueueUpdateEmail { get; set; }
        public bool SendWorkTicketNotification { get; set; }
        public bool MaskCustNameEmails { get; set; }
        public bool SendSMSToUsers { get; set; }
        public bool IncludeCustomFieldsInEmail { get; set; }
        public bool AllowCustomerNotification { get; set; }
        public bool NotifyOnDelete { get; set; }
        public bool HideOtherService { get; set; }
        public bool HideReferrer { get; set; }
        public bool HideAccountNumberField { get; set; }
        public bool HideInternalCustomerNumberField { get; set; }
        public bool DisableAppointmentCheckIn { get; set; }
        public bool DisableVisitorCenter { get; set; }
        public bool HideCrossSell { get; set; }
        public bool CloseAfterCheckIn { get; set; }
        public bool ShowVisitorByQueue { get; set; }
        /// <summary>
        /// Null until assigned; each entry pairs a colour with a minute count.
        /// </summary>
        public List<ListAlertColorModel> ListAlertColors { get; set; }
    }

    /// <summary>
    /// A waiting-list colour after a number of minutes.
    /// </summary>
    [Serializable]
    public partial class ListAlertColorModel
    {
        public int Id { get; set; }
        public string ColorCode { get; set; }
        /// <summary>
        /// A plain int; entries are not sorted or checked for duplicates here.
        /// </summary>
        public int Minutes { get; set; }
    }
}
