-- LobbyCentral database schema (MariaDB, loaded by scripts/start-db.sh).
-- Only the tables and columns the code reads or writes, and the seed rows a fresh install needs.
-- Conventions: INT AUTO_INCREMENT ids; flags BOOLEAN; strings NOT NULL DEFAULT '' (the code calls string methods on them);
-- dates NOT NULL DEFAULT '1900-01-01' (the code's "no date" value, e.g. an open ticket's timeOut).

-- ---------------------------------------------------------------- system and licence
CREATE TABLE tblSystemData (
    systemDataID INT AUTO_INCREMENT PRIMARY KEY,
    dbSubVersion VARCHAR(20) NOT NULL DEFAULT '',
    companyName VARCHAR(200) NOT NULL DEFAULT '',
    personDescriptor VARCHAR(50) NOT NULL DEFAULT '',
    operationMode INT NOT NULL DEFAULT 0,
    cardReaderOption INT NOT NULL DEFAULT 0,
    callQueueReminder INT NOT NULL DEFAULT 0,
    smtpServer VARCHAR(200) NOT NULL DEFAULT '',
    smtpUser VARCHAR(200) NOT NULL DEFAULT '',
    smtpPass VARCHAR(200) NOT NULL DEFAULT '',
    smtpSender VARCHAR(200) NOT NULL DEFAULT '',
    smtpPort INT NOT NULL DEFAULT 25,
    smtpAuth BOOLEAN NOT NULL DEFAULT 0,
    enableTLS BOOLEAN NOT NULL DEFAULT 0,
    twilioPhoneNumber VARCHAR(50) NOT NULL DEFAULT '',
    twilioAccountSID VARCHAR(100) NOT NULL DEFAULT '',
    twilioToken VARCHAR(100) NOT NULL DEFAULT '',
    exchangeServerURL VARCHAR(500) NOT NULL DEFAULT '',
    impersonateUser VARCHAR(200) NOT NULL DEFAULT '',
    impersonatePassword VARCHAR(200) NOT NULL DEFAULT '',
    olsSubscriberID VARCHAR(100) NOT NULL DEFAULT '',
    olsToken VARCHAR(200) NOT NULL DEFAULT '',
    qMonitorAdFolder VARCHAR(500) NOT NULL DEFAULT '',
    imageCaptureFolder VARCHAR(500) NOT NULL DEFAULT '',
    interestSectionTitle VARCHAR(200) NOT NULL DEFAULT '',
    interestColHeader1 VARCHAR(100) NOT NULL DEFAULT '',
    interestColHeader2 VARCHAR(100) NOT NULL DEFAULT '',
    interestColHeader3 VARCHAR(100) NOT NULL DEFAULT '',
    interestColHeader4 VARCHAR(100) NOT NULL DEFAULT '',
    passwordExpireDays INT NOT NULL DEFAULT 90,
    userActivityToRetain INT NOT NULL DEFAULT 30,
    notificationCountSupervisor INT NOT NULL DEFAULT 0,
    notificationCountUser INT NOT NULL DEFAULT 0,
    notificationMethod INT NOT NULL DEFAULT 0,
    repeatODAlert INT NOT NULL DEFAULT 0,
    maxAppointmentPerSlot INT NOT NULL DEFAULT 1,
    apptSlotInterval INT NOT NULL DEFAULT 15,
    queueRefreshInterval INT NOT NULL DEFAULT 0,
    useSingleSignon BOOLEAN NOT NULL DEFAULT 0,
    allowIM BOOLEAN NOT NULL DEFAULT 0,
    showAdminWorkTimer BOOLEAN NOT NULL DEFAULT 0,
    requireCrossSellSelection BOOLEAN NOT NULL DEFAULT 0,
    useCPGuard BOOLEAN NOT NULL DEFAULT 0,
    breakDownServices BOOLEAN NOT NULL DEFAULT 0,
    showHelpOnOpen BOOLEAN NOT NULL DEFAULT 0,
    useMultiCustomerTicketHandling BOOLEAN NOT NULL DEFAULT 0,
    internalCustomerNumberRequired BOOLEAN NOT NULL DEFAULT 0,
    usersJoinQueue BOOLEAN NOT NULL DEFAULT 0,
    showAllUsersAtLocation BOOLEAN NOT NULL DEFAULT 0,
    hideLoggedOutUsers BOOLEAN NOT NULL DEFAULT 0,
    disableCFValidationEdit BOOLEAN NOT NULL DEFAULT 0,
    sortByOriginalTimeIn BOOLEAN NOT NULL DEFAULT 0,
    assignKioskCustomer BOOLEAN NOT NULL DEFAULT 0,
    disableHelpCard BOOLEAN NOT NULL DEFAULT 0,
    useLastNameFirst BOOLEAN NOT NULL DEFAULT 0,
    combineQueues BOOLEAN NOT NULL DEFAULT 0,
    sendQueueUpdateEmail BOOLEAN NOT NULL DEFAULT 0,
    sendWorkTicketNotification BOOLEAN NOT NULL DEFAULT 0,
    maskCustNameEmails BOOLEAN NOT NULL DEFAULT 0,
    sendSMSToUsers BOOLEAN NOT NULL DEFAULT 0,
    includeCustomFieldsInEmail BOOLEAN NOT NULL DEFAULT 0,
    allowCustomerNotification BOOLEAN NOT NULL DEFAULT 0,
    notifyOnDelete BOOLEAN NOT NULL DEFAULT 0,
    hideOtherService BOOLEAN NOT NULL DEFAULT 0,
    hideReferrer BOOLEAN NOT NULL DEFAULT 0,
    hideAccountNumberField BOOLEAN NOT NULL DEFAULT 0,
    hideInternalCustomerNumberField BOOLEAN NOT NULL DEFAULT 0,
    disableAppointmentCheckIn BOOLEAN NOT NULL DEFAULT 0,
    disableVisitorCenter BOOLEAN NOT NULL DEFAULT 0,
    hideCrossSell BOOLEAN NOT NULL DEFAULT 0,
    closeAfterCheckIn BOOLEAN NOT NULL DEFAULT 0,
    showVisitorByQueue BOOLEAN NOT NULL DEFAULT 0,
    listAlertColors TEXT NOT NULL DEFAULT ''
);

CREATE TABLE tblLicense (
    licenseID INT AUTO_INCREMENT PRIMARY KEY,
    serialNumber VARCHAR(200) NOT NULL,
    regname VARCHAR(200) NOT NULL DEFAULT '',
    date DATETIME NOT NULL DEFAULT '1900-01-01'
);

-- lookup table items; lutTableID values are LUTTableID (and the literal ids the code uses)
CREATE TABLE tblLUT (
    lutID INT AUTO_INCREMENT PRIMARY KEY,
    lutTableID BIGINT NOT NULL,
    itemName VARCHAR(200) NOT NULL DEFAULT '',
    itemValue TEXT NOT NULL DEFAULT '',
    itemStatus BIGINT NOT NULL DEFAULT 1,
    itemTypeID INT NOT NULL DEFAULT 0,
    extDesc TEXT NOT NULL DEFAULT '',
    data LONGBLOB NULL,
    INDEX ixLUTTable (lutTableID, itemName)
);

CREATE TABLE tblSystemTransaction (
    transactionID INT AUTO_INCREMENT PRIMARY KEY,
    logType INT NOT NULL DEFAULT 0,
    tranDateTime DATETIME NOT NULL DEFAULT '1900-01-01',
    userID INT NOT NULL DEFAULT 0,
    activity TEXT NOT NULL DEFAULT ''
);

-- ---------------------------------------------------------------- locations, users
CREATE TABLE tblLocation (
    locationID INT AUTO_INCREMENT PRIMARY KEY,
    locationName VARCHAR(200) NOT NULL DEFAULT '',
    status INT NOT NULL DEFAULT 1,
    timezoneID VARCHAR(100) NOT NULL DEFAULT '',
    timezone INT NOT NULL DEFAULT 0,
    maxWaitTime INT NOT NULL DEFAULT 0
);

CREATE TABLE tblUser (
    userID INT AUTO_INCREMENT PRIMARY KEY,
    userName VARCHAR(100) NOT NULL,
    password VARCHAR(200) NOT NULL DEFAULT '',
    firstName VARCHAR(100) NOT NULL DEFAULT '',
    lastName VARCHAR(100) NOT NULL DEFAULT '',
    email VARCHAR(200) NOT NULL DEFAULT '',
    mobileNumber VARCHAR(50) NOT NULL DEFAULT '',
    mobileCarrier VARCHAR(500) NOT NULL DEFAULT '',
    windowsLogin VARCHAR(200) NOT NULL DEFAULT '',
    securityQuestion VARCHAR(500) NOT NULL DEFAULT '',
    securityAnswer VARCHAR(500) NOT NULL DEFAULT '',
    locationID INT NOT NULL DEFAULT 0,
    userLevel INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 1,
    pwdChangeDate DATETIME NOT NULL DEFAULT '1900-01-01',
    notificationMethod INT NOT NULL DEFAULT 0,
    notificationPlugIn INT NOT NULL DEFAULT 0,
    pullIntervalInMS INT NOT NULL DEFAULT 0,
    checkInSoundFile VARCHAR(200) NOT NULL DEFAULT '',
    overdueSoundFile VARCHAR(200) NOT NULL DEFAULT '',
    expandWaitingList BOOLEAN NOT NULL DEFAULT 0,
    showAllInServiceRequests BOOLEAN NOT NULL DEFAULT 0,
    workingHours TEXT NOT NULL DEFAULT '',
    UNIQUE KEY uxUserName (userName)
);

CREATE TABLE tblUserPermission (
    userPermissionID INT AUTO_INCREMENT PRIMARY KEY,
    userID INT NOT NULL,
    permissionID INT NOT NULL,
    INDEX ixUserPermission (userID)
);

CREATE TABLE tblUserLocation (
    userLocationID INT AUTO_INCREMENT PRIMARY KEY,
    userID INT NOT NULL,
    locationID INT NOT NULL,
    INDEX ixUserLocation (userID)
);

-- statusID is a LoginStatus value
CREATE TABLE tblUserStatus (
    userStatusID INT AUTO_INCREMENT PRIMARY KEY,
    userID INT NOT NULL,
    locationID INT NOT NULL DEFAULT 0,
    statusID INT NOT NULL DEFAULT 0,
    customStatus VARCHAR(500) NOT NULL DEFAULT '',
    activityTimestamp DATETIME NOT NULL DEFAULT '1900-01-01',
    INDEX ixUserStatus (userID, locationID)
);

CREATE TABLE tblUserActivity (
    userActivityID INT AUTO_INCREMENT PRIMARY KEY,
    userID INT NOT NULL,
    locationID INT NOT NULL DEFAULT 0,
    statusID INT NOT NULL DEFAULT 0,
    customStatus VARCHAR(500) NOT NULL DEFAULT '',
    activityTimestamp DATETIME NOT NULL DEFAULT '1900-01-01',
    INDEX ixUserActivity (activityTimestamp)
);

CREATE TABLE tblLoginSession (
    loginSessionID INT AUTO_INCREMENT PRIMARY KEY,
    clientID VARCHAR(200) NOT NULL,
    userID INT NOT NULL DEFAULT 0,
    locationID INT NOT NULL DEFAULT 0,
    loginDateTime DATETIME NOT NULL DEFAULT '1900-01-01',
    INDEX ixLoginSession (clientID)
);

-- ---------------------------------------------------------------- counters, queues, services
CREATE TABLE tblCounter (
    counterID INT AUTO_INCREMENT PRIMARY KEY,
    counterName VARCHAR(100) NOT NULL DEFAULT '',
    locationID INT NOT NULL DEFAULT 0,
    assignedTo INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 1
);

-- queueType is a QueueType value (0 customer, 1 work, 2 global)
CREATE TABLE tblQueue (
    queueID INT AUTO_INCREMENT PRIMARY KEY,
    queueName VARCHAR(200) NOT NULL DEFAULT '',
    queueType INT NOT NULL DEFAULT 0,
    queueStatus INT NOT NULL DEFAULT 1,
    locationID INT NOT NULL DEFAULT 0,
    maxWaitTime INT NOT NULL DEFAULT 0,
    hideFromQMonitor BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE tblUserQueue (
    userQueueID INT AUTO_INCREMENT PRIMARY KEY,
    userID INT NOT NULL,
    queueID INT NOT NULL,
    INDEX ixUserQueue (userID),
    INDEX ixQueueUser (queueID)
);

CREATE TABLE tblService (
    serviceID INT AUTO_INCREMENT PRIMARY KEY,
    serviceName VARCHAR(200) NOT NULL DEFAULT '',
    categoryID INT NOT NULL DEFAULT 0,
    priority INT NOT NULL DEFAULT 0,
    duration INT NOT NULL DEFAULT 0,
    notes TEXT NOT NULL DEFAULT '',
    colorCode VARCHAR(20) NOT NULL DEFAULT '',
    kioskDescription TEXT NOT NULL DEFAULT '',
    showInKiosk BOOLEAN NOT NULL DEFAULT 1,
    isDefaultKioskDesc BOOLEAN NOT NULL DEFAULT 1,
    status INT NOT NULL DEFAULT 1,
    emailList TEXT NOT NULL DEFAULT ''
);

CREATE TABLE tblQueueService (
    queueServiceID INT AUTO_INCREMENT PRIMARY KEY,
    queueID INT NOT NULL,
    serviceID INT NOT NULL,
    INDEX ixQueueService (queueID),
    INDEX ixServiceQueue (serviceID)
);

-- ---------------------------------------------------------------- requests
-- status is a RequestStatusType value (0 waiting, 1 in service, 2 completed, 3 abandoned, 5 appointment)
CREATE TABLE tblRequest (
    requestID INT AUTO_INCREMENT PRIMARY KEY,
    customerID INT NOT NULL DEFAULT 0,
    queueID INT NOT NULL DEFAULT 0,
    locationID INT NOT NULL DEFAULT 0,
    requestedUserID INT NOT NULL DEFAULT 0,
    referredBy INT NOT NULL DEFAULT 0,
    createdBy INT NOT NULL DEFAULT 0,
    ticketNumber INT NOT NULL DEFAULT 0,
    counterID INT NOT NULL DEFAULT 0,
    counterName VARCHAR(100) NOT NULL DEFAULT '',
    accountID INT NOT NULL DEFAULT 0,
    originatingRequestID INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 0,
    timeIn DATETIME NOT NULL DEFAULT '1900-01-01',
    dateCreated DATETIME NOT NULL DEFAULT '1900-01-01',
    scheduledDate DATETIME NOT NULL DEFAULT '1900-01-01',
    note TEXT NOT NULL DEFAULT '',
    specialReq VARCHAR(500) NOT NULL DEFAULT '',
    notifyBySMS BOOLEAN NOT NULL DEFAULT 0,
    imageFilename VARCHAR(500) NOT NULL DEFAULT '',
    exchangeAppointmentID VARCHAR(500) NOT NULL DEFAULT '',
    INDEX ixRequestTimeIn (timeIn),
    INDEX ixRequestCustomer (customerID)
);

-- status: 0 waiting, 1 in service
CREATE TABLE tblRequest_Queue (
    requestQueueID INT AUTO_INCREMENT PRIMARY KEY,
    requestID INT NOT NULL,
    queueID INT NOT NULL DEFAULT 0,
    locationID INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 0,
    dateIn DATETIME NOT NULL DEFAULT '1900-01-01',
    INDEX ixRequestQueue (requestID)
);

CREATE TABLE tblRequest_Service (
    reqServID INT AUTO_INCREMENT PRIMARY KEY,
    requestID INT NOT NULL,
    serviceID INT NOT NULL DEFAULT 0,
    ordinal INT NOT NULL DEFAULT 0,
    serviceDescOvrd VARCHAR(500) NOT NULL DEFAULT '',
    timeStart DATETIME NOT NULL DEFAULT '1900-01-01',
    timeEnd DATETIME NOT NULL DEFAULT '1900-01-01',
    INDEX ixRequestService (requestID)
);

-- ticketAction is a TicketActionType value (0 open, 1 completed, 4 abandoned, 5 comment)
CREATE TABLE tblRequestTicket (
    ticketID INT AUTO_INCREMENT PRIMARY KEY,
    requestID INT NOT NULL,
    queueID INT NOT NULL DEFAULT 0,
    userID INT NOT NULL DEFAULT 0,
    timeSeen DATETIME NOT NULL DEFAULT '1900-01-01',
    timeOut DATETIME NOT NULL DEFAULT '1900-01-01',
    comments TEXT NOT NULL DEFAULT '',
    ticketAction INT NOT NULL DEFAULT 0,
    INDEX ixRequestTicket (requestID)
);

-- ---------------------------------------------------------------- customers, accounts, companies
CREATE TABLE tblCustomer (
    customerID INT AUTO_INCREMENT PRIMARY KEY,
    companyID INT NOT NULL DEFAULT 0,
    firstName VARCHAR(100) NOT NULL DEFAULT '',
    middleName VARCHAR(100) NOT NULL DEFAULT '',
    lastName VARCHAR(100) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    city VARCHAR(100) NOT NULL DEFAULT '',
    state VARCHAR(50) NOT NULL DEFAULT '',
    postal VARCHAR(20) NOT NULL DEFAULT '',
    country VARCHAR(100) NOT NULL DEFAULT '',
    dateOfBirth DATETIME NOT NULL DEFAULT '1900-01-01',
    socialSecurityNumber VARCHAR(50) NOT NULL DEFAULT '',
    phone VARCHAR(50) NOT NULL DEFAULT '',
    email VARCHAR(200) NOT NULL DEFAULT '',
    mobile VARCHAR(50) NOT NULL DEFAULT '',
    mobileProviderID INT NOT NULL DEFAULT 0,
    scanID VARCHAR(200) NOT NULL DEFAULT '',
    internalCustomerID VARCHAR(100) NOT NULL DEFAULT '',
    status INT NOT NULL DEFAULT 1,
    naInternalCustomerID BOOLEAN NOT NULL DEFAULT 0,
    naMiddleName BOOLEAN NOT NULL DEFAULT 0,
    naDOB BOOLEAN NOT NULL DEFAULT 0,
    naSSN BOOLEAN NOT NULL DEFAULT 0,
    naAddress BOOLEAN NOT NULL DEFAULT 0,
    naCity BOOLEAN NOT NULL DEFAULT 0,
    naState BOOLEAN NOT NULL DEFAULT 0,
    naZip BOOLEAN NOT NULL DEFAULT 0,
    naPhone BOOLEAN NOT NULL DEFAULT 0,
    naMobile BOOLEAN NOT NULL DEFAULT 0,
    naEmail BOOLEAN NOT NULL DEFAULT 0,
    extData TEXT NOT NULL DEFAULT '',
    INDEX ixCustomerName (lastName, firstName)
);

CREATE TABLE tblAccount (
    accountID INT AUTO_INCREMENT PRIMARY KEY,
    accountNumber VARCHAR(100) NOT NULL DEFAULT '',
    accountType INT NOT NULL DEFAULT 0
);

CREATE TABLE tblCustomerAccount (
    customerAccountID INT AUTO_INCREMENT PRIMARY KEY,
    customerID INT NOT NULL,
    accountID INT NOT NULL,
    INDEX ixCustomerAccount (customerID)
);

CREATE TABLE tblCompany (
    companyID INT AUTO_INCREMENT PRIMARY KEY,
    companyName VARCHAR(200) NOT NULL DEFAULT ''
);

-- ---------------------------------------------------------------- custom fields
-- fieldType is a CustomFieldType value, screenID a ScreenTypeID value, fieldValues the CustomFieldValue JSON
CREATE TABLE tblCustomField (
    fieldID INT AUTO_INCREMENT PRIMARY KEY,
    fieldName VARCHAR(200) NOT NULL DEFAULT '',
    fieldType INT NOT NULL DEFAULT 0,
    screenID INT NOT NULL DEFAULT 0,
    isRequired BOOLEAN NOT NULL DEFAULT 0,
    enabled BOOLEAN NOT NULL DEFAULT 1,
    fieldValues TEXT NOT NULL DEFAULT ''
);

-- relationID: the request (or customer, for customer-screen fields) the value belongs to
CREATE TABLE tblCustomField_Value (
    valueID INT AUTO_INCREMENT PRIMARY KEY,
    fieldID INT NOT NULL,
    relationID INT NOT NULL,
    fieldValue TEXT NOT NULL DEFAULT '',
    INDEX ixCustomFieldValue (fieldID, relationID)
);

-- ---------------------------------------------------------------- lobby: cross-sell answers, restricted individuals
-- status is a CrossSellStatus value, itemID a tblLUT item (LookupTable.LookupType.MobileCrossSell)
CREATE TABLE tblCrossSell (
    crossSellID INT AUTO_INCREMENT PRIMARY KEY,
    requestID INT NOT NULL,
    sellDate DATETIME NOT NULL DEFAULT '1900-01-01',
    userID INT NOT NULL DEFAULT 0,
    itemID INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 0,
    comments VARCHAR(500) NOT NULL DEFAULT '',
    INDEX ixCrossSellRequest (requestID)
);

CREATE TABLE tblRestrictedAccess (
    uid INT AUTO_INCREMENT PRIMARY KEY,
    firstName VARCHAR(100) NOT NULL DEFAULT '',
    lastName VARCHAR(100) NOT NULL DEFAULT '',
    instructions TEXT NOT NULL DEFAULT '',
    comments TEXT NOT NULL DEFAULT '',
    imageFilename VARCHAR(500) NOT NULL DEFAULT '',
    INDEX ixRestrictedName (lastName, firstName)
);

-- ---------------------------------------------------------------- visitor center
-- status is a Common.VisitorStatusType value (0 pending/scheduled, 1 checked in, 2 checked out);
-- hostEmployee a userID (0 none, -1 another employee named in visitReason as "name|reason")
CREATE TABLE tblVisitor (
    visitorID INT AUTO_INCREMENT PRIMARY KEY,
    customerID INT NOT NULL DEFAULT 0,
    locationID INT NOT NULL DEFAULT 0,
    createdBy INT NOT NULL DEFAULT 0,
    hostEmployee INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 0,
    badgeNumber VARCHAR(50) NOT NULL DEFAULT '',
    visitReason TEXT NOT NULL DEFAULT '',
    scheduledDateTime DATETIME NOT NULL DEFAULT '1900-01-01',
    visitDate DATETIME NOT NULL DEFAULT '1900-01-01',
    timeIn DATETIME NOT NULL DEFAULT '1900-01-01',
    timeSeen DATETIME NOT NULL DEFAULT '1900-01-01',
    timeOut DATETIME NOT NULL DEFAULT '1900-01-01',
    imageData LONGBLOB NULL,
    INDEX ixVisitorLocation (locationID, visitDate)
);

-- ---------------------------------------------------------------- appointments: slot reservations, request attachments
-- status is a RequestStatusType value; slotTime the appointment's date and time
CREATE TABLE tblReservation (
    reservationID INT AUTO_INCREMENT PRIMARY KEY,
    requestID INT NOT NULL,
    locationID INT NOT NULL DEFAULT 0,
    custID INT NOT NULL DEFAULT 0,
    queueID INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 0,
    slotDate DATETIME NOT NULL DEFAULT '1900-01-01',
    slotTime DATETIME NOT NULL DEFAULT '1900-01-01',
    INDEX ixReservationRequest (requestID)
);

-- filename: the full path of a file attached to a request (e-mailed in)
CREATE TABLE tblAttachment (
    attachmentID INT AUTO_INCREMENT PRIMARY KEY,
    requestID INT NOT NULL,
    filename VARCHAR(1000) NOT NULL DEFAULT '',
    INDEX ixAttachmentRequest (requestID)
);

-- ---------------------------------------------------------------- seed rows of a fresh install
-- operationMode 3 = OperationMode.Router = Active (System Options: capture time in, seen and out): the lobby, where Login sends every user, opens only in that mode
-- the product-interest titles and the folders are required settings of System Options
INSERT INTO tblSystemData (dbSubVersion, companyName, personDescriptor, operationMode, interestSectionTitle, interestColHeader1,
    interestColHeader2, interestColHeader3, interestColHeader4, qMonitorAdFolder, imageCaptureFolder)
    VALUES ('8.4', 'LobbyCentral', 'Customer', 3, 'Product Interest', 'Already Has', 'Considering', 'Not Interested', 'Purchased',
    '/tmp/lobbycentral-data/qmonitor', '/tmp/lobbycentral-data/imageCap');

INSERT INTO tblLocation (locationID, locationName, status, timezoneID) VALUES (1, 'Main Branch', 1, 'UTC');

-- administrator: userLevel 2 = UserLevelType.Admin/Administrator/ADMINISTRATOR, status 1 = UserStatusType.Active,
-- password = Crypto.EncryptPassword("admin") (SHA-256, lowercase hex)
INSERT INTO tblUser (userID, userName, password, firstName, lastName, locationID, userLevel, status, pwdChangeDate)
    VALUES (1, 'admin', SHA2('admin', 256), 'System', 'Administrator', 1, 2, 1, NOW());

INSERT INTO tblUserLocation (userID, locationID) VALUES (1, 1);
-- the administrator may view metrics and access, administer and upload reports (UserPermissionType 1-4)
INSERT INTO tblUserPermission (userID, permissionID) VALUES (1, 1), (1, 2), (1, 3), (1, 4);

-- ---------------------------------------------------------------- chat (the messenger's sessions and messages; FSChat clears them)
CREATE TABLE Session (
    sessionID INT AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE Message (
    messageID INT AUTO_INCREMENT PRIMARY KEY
);
