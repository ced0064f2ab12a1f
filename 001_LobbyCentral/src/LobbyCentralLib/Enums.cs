// The enums the code names. Spellings of one meaning share one value; the numbers are the ones the
// database holds and the first commit's SQL, row filters and literal ids use.
namespace GalsaRel.LobbyCentral
{
    /// <summary>
    /// Values run from 0 to 26 with no gaps. Administrator and ADMINISTRATOR are both 2, the SUPER_
    /// names are 13 and SYSTEM_ADMIN is 14. A switch can therefore hold only one case label per
    /// value, and ToString on such a value may return any of the names that share it.
    /// </summary>
    public enum UserLevelType
    {
        User = 0,
        Agent = 1,
        Admin = 2,
        Administrator = Admin,
        ADMINISTRATOR = Admin,
        SuperUser = 3,
        Supervisor = 4,
        Manager = 5,
        Owner = 6,
        Provider = 7,
        Local = 8,
        Regional = 9,
        RegionalManager = 10,
        Utilities = 11,
        CheckInStaff = 12,
        SuperAdministrator = 13,
        SUPER_ADMINISTRATOR = SuperAdministrator,
        SUPER_ADMIN = SuperAdministrator,
        System = 14,
        SYSTEM_ADMIN = System,
        SITE_ADMIN = 15,
        GlobalAdministrator = 16,
        LocationManager = 17,
        PrimaryAdministrator = 18,
        ClientAdmin = 19,
        _SystemDeveloper = 20,
        GroupAdmin = 21,
        Secretary = 22,
        MSKAdmin = 23,
        ParkAdmin = 24,
        SitePreferenceAdmin = 25,
        ProjectManager = 26
    }

    /// <summary>
    /// Inactive is 0, so default(UserStatusType) and any field left unset read as Inactive.
    /// </summary>
    public enum UserStatusType
    {
        Inactive = 0,
        Active = 1,
        ACTIVE = Active,
        Current = Active
    }

    public enum GeneralStatusType
    {
        /// <summary>
        /// All (-1) is not a member of CustomerStatus or LUTItemStatus, which stop at 0 and 1, so
        /// casting it across gives an unnamed value.
        /// </summary>
        All = -1,
        Inactive = 0,
        Active = 1,
        GST_ACTIVE = Active
    }

    public enum CustomerStatus
    {
        Inactive = 0,
        Active = 1
    }

    /// <summary>
    /// tblUserStatus.statusID: 0 logged out, 1 available, 2 assisting, 3/6 not available, 4 lunch.
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// Empty (-1) lies outside the statusID values in the summary, and so do 5, 7 and 8.
        /// </summary>
        Empty = -1,
        Off = 0,
        OFF = Off,
        LoggedOut = Off,
        SIGNED_OUT = Off,
        Available = 1,
        AVAILABLE = Available,
        LoggedIn = Available,
        Ready = Available,
        InService = 2,
        In_Service = InService,
        Away = 3,
        Lunch = 4,
        NO_TICKETS_AVAILABLE = 5,
        Break = 6,
        ON_A_BREAK = Break,
        Meeting = 7,
        OnCall = 8
    }

    /// <summary>
    /// tblQueue.queueType: 0 customer, 1 work, 2 global.
    /// </summary>
    public enum QueueType
    {
        /// <summary>
        /// Customer is 0 and so is the default. No member has the value 3, so
        /// Enum.IsDefined(typeof(QueueType), 3) is false.
        /// </summary>
        Customer = 0,
        CustomerQueue = Customer,
        Lobby = Customer,
        Queue = Customer,
        Primary = Customer,
        MasterNumberedQueue = Customer,
        Pending = Customer,
        Counter = Customer,
        Work = 1,
        WorkQueue = Work,
        Workstation = Work,
        PrivateAccessQueue = Work,
        INDIVIDUAL = Work,
        LineManager = Work,
        Global = 2,
        GLOBAL = Global,
        GlobalQueue = Global,
        global = Global,
        Generic = Global,
        /// <summary>
        /// CALL is defined as Work, so PhoneCallQueue and PriorityQueue are also 1 and compare
        /// equal to Workstation and INDIVIDUAL.
        /// </summary>
        CALL = Work,
        PhoneCallQueue = CALL,
        PriorityQueue = CALL,
        External = 4,
        Scheduled = 5,
        Visitor = 6
    }

    /// <summary>
    /// tblRequest.status: 0 waiting, 1 in service, 2 completed, 3 abandoned, 5 confirmed appointment.
    /// </summary>
    public enum RequestStatusType
    {
        /// <summary>
        /// All and istAll are -1, a value no row status in the summary uses.
        /// </summary>
        All = -1,
        istAll = All,
        Waiting = 0,
        Open = Waiting,
        InQueue = Waiting,
        Pending = Waiting,
        Lobby = Waiting,
        WaitingOnUserLobby = Waiting,
        @new = Waiting,
        InService = 1,
        Working = InService,
        Serving = InService,
        Called = InService,
        istActive = InService,
        Completed = 2,
        Abandoned = 3,
        Void = 4,
        New = 5,
        Appointment = New,
        Early = New,
        AwaitingApproval = 6,
        Editing = 7,
        /// <summary>
        /// CalledForService is 8 here, while Called above is InService (1). The two names are not
        /// interchangeable.
        /// </summary>
        CallReturn = 8,
        CalledForService = CallReturn,
        Fetched = 9
    }

    /// <summary>
    /// tblRequestTicket.ticketAction: 0 open (in service), 1 completed, 4 abandoned.
    /// </summary>
    public enum TicketActionType
    {
        /// <summary>
        /// Waiting is the same value as Working (0), so a test against Waiting also matches an open
        /// ticket. Zero is also the default.
        /// </summary>
        Working = 0,
        Start = Working,
        Standard = Working,
        Waiting = Working,
        NoAction = Working,
        Complete = 1,
        Completed = Complete,
        End = Complete,
        Serviced = Complete,
        SignOut = Complete,
        TransferredToUser = 2,
        Transfer = TransferredToUser,
        ReturnedToQueue = 3,
        ReturnToQueue = ReturnedToQueue,
        Abandoned = 4,
        ManualAbandoned = Abandoned,
        Comment = 5,
        AgentTransfer = 6,
        CalledBack = 7
    }

    public enum CrossSellStatus
    {
        /// <summary>
        /// Numbering starts at 1, so default(CrossSellStatus) (0) has no name. Completed equals
        /// Considering (2), not Purchased (4).
        /// </summary>
        AlreadyHasInterest = 1,
        Answered = AlreadyHasInterest,
        Considering = 2,
        Completed = Considering,
        NotInterested = 3,
        Declined = NotInterested,
        Purchased = 4,
        Sale = Purchased
    }

    /// <summary>
    /// tblLUT.lutTableID. Literal ids in the code: 3 account types, 5 service categories, 10 system (kiosk)
    /// settings, 11 cross-sell reasons, 15 Excel reports, 16 QMonitor settings, 20 QMonitor messages,
    /// 23 e-mail subjects.
    /// </summary>
    public enum LUTTableID
    {
        /// <summary>
        /// No member has 21 or 22. The kiosk and card profile table ids are kept as the constants
        /// FSKioskProfile.KioskProfileTableID and FSCardCapture.CardProfileTableID instead.
        /// </summary>
        Mobile = 1,
        SYSTEM_SETTINGS = 10,
        ExcelReportGenerator = 15,
        QMonitor_Messages = 20,
        MessageExtDescr = 23,
        EmailNotifyType = MessageExtDescr,
        CustomEventNotificationMessage = MessageExtDescr,
        TABLET_LANG_SET = 24,
        FieldRequirements = 25,
        CustomerFields = FieldRequirements,
        QueuePartySummary = FieldRequirements,
        CheckInKiosk = 26,
        VisitorKioskSettings = CheckInKiosk,
        ReportDownloadTask = 27,
        SummaryReportTask = 28
    }

    public enum LookupTableType
    {
        /// <summary>
        /// Its value is the same number the LUTTableID summary gives for service categories, but it
        /// belongs to a separate enum, so passing it where LUTTableID is expected needs a cast.
        /// </summary>
        ServiceCategory = 5
    }

    public enum LookupTableList
    {
        SystemOptions = 29
    }

    public enum LutType
    {
        SpecialNeeds = 30
    }

    public enum LUTItemStatus
    {
        Inactive = 0,
        Active = 1
    }

    /// <summary>
    /// tblCustomField.screenID.
    /// </summary>
    public enum ScreenTypeID
    {
        /// <summary>
        /// All is 0 and so is the default screen of an unset field.
        /// </summary>
        All = 0,
        CheckIn = 1,
        Kiosk = 2,
        WebUI = 3,
        Mobile = 4,
        WorkRecord = 5,
        Customer = 6,
        customer = Customer,
        Customers = Customer,
        CustomerProfile = Customer,
        CustomerRecord = Customer,
        RequestWindow = 7,
        ServiceWindow = 8,
        Service = ServiceWindow
    }

    public enum CustomFieldScreenType
    {
        /// <summary>
        /// These values are taken from ScreenTypeID: Request is 1, RequestAndReport 3 and
        /// PostRequest 5. Renumbering ScreenTypeID renumbers this enum and the two below it.
        /// </summary>
        Request = ScreenTypeID.CheckIn,
        VisitorScreen = Request,
        RequestAndReport = ScreenTypeID.WebUI,
        Both = RequestAndReport,
        PostRequest = ScreenTypeID.WorkRecord,
        VisitorViewPanel = PostRequest
    }

    public enum CustomFieldScreen
    {
        NewRequest = ScreenTypeID.CheckIn,
        Lobby = ScreenTypeID.WebUI,
        LobbyEditOnly = ScreenTypeID.WorkRecord
    }

    public enum ScreenIdentifier
    {
        all = ScreenTypeID.All,
        modViewRequest = ScreenTypeID.RequestWindow,
        detailView = ScreenTypeID.ServiceWindow
    }

    /// <summary>
    /// tblCustomField.fieldType.
    /// </summary>
    public enum CustomFieldType
    {
        /// <summary>
        /// TextField is 0, so a field type that was never set reads as free text.
        /// </summary>
        TextField = 0,
        TextInput = TextField,
        PlainText = TextField,
        TextEntry = TextField,
        FreeText = TextField,
        FreeformAlphanumeric = TextField,
        EmailField = 1,
        Email = EmailField,
        URLField = 2,
        URL = URLField,
        Url = URLField,
        Website = URLField,
        PhoneNumberField = 3,
        PhoneNumber = PhoneNumberField,
        Phone = PhoneNumberField,
        DropDown = 4,
        Dropdown = DropDown,
        DropdownList = DropDown,
        SelectList = DropDown,
        List = DropDown,
        Date = 5,
        Time = 6
    }

    public enum FieldRequirementType
    {
        /// <summary>
        /// These numbers differ from Common.FieldType (Phone is 9 here and 7 there), so map between
        /// the two enums by name, not by casting the number.
        /// </summary>
        InternalCustomerID = 0,
        InternalCustomerNumber = InternalCustomerID,
        MiddleName = 1,
        DOB = 2,
        Dob = DOB,
        DateOfBirth = DOB,
        SSN = 3,
        Ssn = SSN,
        Address = 4,
        Address1 = Address,
        City = 5,
        State = 6,
        Zip = 7,
        Postal = Zip,
        Mobile = 8,
        MobilePhone = Mobile,
        Phone = 9,
        HomePhone = Phone,
        Email = 10,
        ScanID = 11,
        LicensePlate = 12
    }

    public enum FieldRequirementCondition
    {
        // 0 is "not required" (RequiredFields writes the literal "0" for a field that is not required)
        Entering = 1
    }

    public enum OperationMode
    {
        /// <summary>
        /// Numbering starts at 2, so default(OperationMode) and any cast of 0 or 1 has no name.
        /// </summary>
        Off = 2,
        Router = 3,
        Active = Router,
        ClientManagerView = 4,
        Passive = ClientManagerView
    }

    /// <summary>
    /// This enum has no members: every value it holds is a cast number, and ToString returns its
    /// digits.
    /// </summary>
    public enum CardreaderType
    {
    }

    /// <summary>
    /// It has no members either, so the same holds for its values.
    /// </summary>
    public enum NotifyType
    {
    }

    public enum AlertType
    {
        NEW = 0
    }

    public enum VisitStatus
    {
        Created = 0,
        CheckedIn = 1
    }

    public enum SystemTransactionAuditType
    {
        SERVICE_CENTER = 1,
        UserTran = 2,
        SystemUpdate = 3
    }

    /// <summary>
    /// tblUserPermission.permissionID. The permission enums below are all tested against the same table.
    /// </summary>
    public enum UserPermissionType
    {
        /// <summary>
        /// Permission ids 1 to 11 are spread over these four enums and ToolTabPermissionBitValue
        /// without overlap, except Can_View_Service_Name, which is ViewServices (6). A new id must
        /// not take one already used.
        /// </summary>
        CanViewMetricsPage = 1,
        CanAccessReports_Location = 2,
        CanAdministerReports = 3,
        CanUploadReports = 4,
        EditStatusReason = 5,
        ViewServices = 6
    }

    public enum UserPermissionsType
    {
        Can_Edit_All_Requests = 7,
        Can_Remove_People_From_Queue = 8,
        Can_View_Service_Name = UserPermissionType.ViewServices
    }

    public enum UserPermissionTableType
    {
        SUPERVISOR_USER_PERMISSION = 9
    }

    public enum UserPermType
    {
        UnrestrictedView = 10
    }

    /// <summary>
    /// Permission ids, compared with the boxed ints of SessionUser.UserPermissionTable.
    /// </summary>
    public static class ToolTabPermissionBitValue
    {
        /// <summary>
        /// Because this is an int and not an enum member, a boxed int equals it under Equals,
        /// whereas a boxed enum value never equals a boxed int.
        /// </summary>
        public const int PrimaryAdmin = 11;
    }

    public enum RuleType
    {
        FIRST_NAME = 0,
        LAST_NAME = 1,
        SERVICE = 2
    }

    public enum RuleCondition
    {
        EQUALTO = 0,
        BETWEEN = 1
    }

    public enum RuleAction
    {
        ROUTE_TO = 0
    }

    public enum LobbyCentralTask
    {
        AppDownload = 0
    }

    public enum LobbyCentralTaskPeriod
    {
        Day = 0
    }
}

namespace GalsaRel.LobbyCentral.Common
{
    /// <summary>
    /// The customer field a card field fills.
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// Address2 and AccountNumber have no counterpart in FieldRequirementType, which is
        /// numbered differently.
        /// </summary>
        FirstName = 0,
        LastName = 1,
        Address = 2,
        Address2 = 3,
        City = 4,
        State = 5,
        Zip = 6,
        Phone = 7,
        Internal = 8,
        AccountNumber = 9
    }
}
