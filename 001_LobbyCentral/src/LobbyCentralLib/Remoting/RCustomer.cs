/*
 * Reads, searches, writes, merges, imports and deletes customers in tblCustomer, together with the
 * rows tied to them through requests, account links and custom field values. A single customer
 * loads into CustomerDS with empty-string and 1900-01-01 defaults. WriteCustomer raises dates to
 * the same 1900-01-01 floor, so ImportCustomer's date comparison matches what was stored. The
 * search methods share the customerListSelect prefix and append their own JOIN or WHERE text.
 * Custom field values keyed by relationID may belong to a customer or to a request, so merge and
 * delete use customerFieldIDs to tell them apart.
 */
using System;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Customers (tblCustomer), their closing comments and their custom field values.
    /// </summary>
    public partial class RCustomer : RBase
    {
        /// <summary>
        /// The shared column list for search results. companyName is looked up per row and is empty
        /// when no company matches. The text ends right after the FROM alias with a trailing space,
        /// so callers can append a JOIN or a WHERE clause directly.
        /// </summary>
        const string customerListSelect = @"SELECT C.customerID, C.companyID, C.firstName, C.middleName, C.lastName, C.internalCustomerID, C.phone, C.mobile, C.email, C.extData,
                IFNULL((SELECT companyName FROM tblCompany WHERE companyID = C.companyID), '') AS companyName
            FROM tblCustomer AS C ";

        /// <summary>
        /// A customer; CustomerID is 0 when there is none.
        /// </summary>
        public CustomerDS GetCustomer(int customerID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerID, DbType.Int32);
                // SELECT * lets each column below be read by name. When no customer has the ID the
                // row is null and the defaults set below are returned unchanged.
                DataRow row = GetSingleRow(p, "SELECT * FROM tblCustomer WHERE customerID = @customerID");

                // Every string and the extended data are preset so a missing customer comes back
                // with CustomerID 0 and no null members. 1900-01-01 stands for "no date of birth",
                // the same floor WriteCustomer stores.
                CustomerDS ds = new CustomerDS();
                ds.FirstName = "";
                ds.MiddleName = "";
                ds.LastName = "";
                ds.Address = "";
                ds.City = "";
                ds.State = "";
                ds.Postal = "";
                ds.Country = "";
                ds.SocialSecurityNumber = "";
                ds.Phone = "";
                ds.Email = "";
                ds.Mobile = "";
                ds.ScanID = "";
                ds.InternalCustomerID = "";
                ds.DateOfBirth = new DateTime(1900, 1, 1);
                ds.ExtendedData = new ExtendedCustData() { TicklerMessage = "" };
                if (row != null)
                {
                    ds.CustomerID = GetDataRowForType<int>(row, "customerID");
                    ds.CompanyID = GetDataRowForType<int>(row, "companyID");
                    ds.FirstName = GetDataRowForType<string>(row, "firstName") ?? "";
                    ds.MiddleName = GetDataRowForType<string>(row, "middleName") ?? "";
                    ds.LastName = GetDataRowForType<string>(row, "lastName") ?? "";
                    ds.Address = GetDataRowForType<string>(row, "address") ?? "";
                    ds.City = GetDataRowForType<string>(row, "city") ?? "";
                    ds.State = GetDataRowForType<string>(row, "state") ?? "";
                    ds.Postal = GetDataRowForType<string>(row, "postal") ?? "";
                    ds.Country = GetDataRowForType<string>(row, "country") ?? "";
                    ds.SocialSecurityNumber = GetDataRowForType<string>(row, "socialSecurityNumber") ?? "";
                    ds.Phone = GetDataRowForType<string>(row, "phone") ?? "";
                    ds.Email = GetDataRowForType<string>(row, "email") ?? "";
                    ds.Mobile = GetDataRowForType<string>(row, "mobile") ?? "";
                    ds.MobileProviderID = GetDataRowForType<int>(row, "mobileProviderID");
                    ds.ScanID = GetDataRowForType<string>(row, "scanID") ?? "";
                    ds.InternalCustomerID = GetDataRowForType<string>(row, "internalCustomerID") ?? "";
                    // A NULL dateOfBirth keeps the 1900-01-01 default instead of being converted.
                    if (row["dateOfBirth"] != DBNull.Value)
                    {
                        ds.DateOfBirth = GetDataRowForType<DateTime>(row, "dateOfBirth");
                    }
                    ds.Status = GetDataRowForType<CustomerStatus>(row, "status");
                    ds.NAInternalCustomerID = GetDataRowForType<bool>(row, "naInternalCustomerID");
                    ds.NAMiddleName = GetDataRowForType<bool>(row, "naMiddleName");
                    ds.NADOB = GetDataRowForType<bool>(row, "naDOB");
                    ds.NASSN = GetDataRowForType<bool>(row, "naSSN");
                    ds.NAAddress = GetDataRowForType<bool>(row, "naAddress");
                    ds.NACity = GetDataRowForType<bool>(row, "naCity");
                    ds.NAState = GetDataRowForType<bool>(row, "naState");
                    ds.NAZip = GetDataRowForType<bool>(row, "naZip");
                    ds.NAPhone = GetDataRowForType<bool>(row, "naPhone");
                    ds.NAMobile = GetDataRowForType<bool>(row, "naMobile");
                    ds.NAEmail = GetDataRowForType<bool>(row, "naEmail");
                    // extData holds JSON written by WriteCustomer. Text that IsJSON rejects leaves
                    // the default ExtendedData in place. A deserialized object without
                    // TicklerMessage gets an empty one, so callers never see null there.
                    string extData = GetDataRowForType<string>(row, "extData");
                    if (IsJSON(extData))
                    {
                        ds.ExtendedData = new JavaScriptSerializer().Deserialize<ExtendedCustData>(extData);
                        ds.ExtendedData.TicklerMessage = ds.ExtendedData.TicklerMessage ?? "";
                    }
                }
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Writes a customer (a new, active one when CustomerID is 0).
        /// </summary>
        /// <returns>The customerID.</returns>
        public int WriteCustomer(CustomerDS customerDS)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerDS.CustomerID, DbType.Int32);
                p.Add("@companyID", customerDS.CompanyID, DbType.Int32);
                p.Add("@firstName", customerDS.FirstName ?? "", DbType.String);
                p.Add("@middleName", customerDS.MiddleName ?? "", DbType.String);
                p.Add("@lastName", customerDS.LastName ?? "", DbType.String);
                p.Add("@address", customerDS.Address ?? "", DbType.String);
                p.Add("@city", customerDS.City ?? "", DbType.String);
                p.Add("@state", customerDS.State ?? "", DbType.String);
                p.Add("@postal", customerDS.Postal ?? "", DbType.String);
                p.Add("@country", customerDS.Country ?? "", DbType.String);
                p.Add("@socialSecurityNumber", customerDS.SocialSecurityNumber ?? "", DbType.String);
                p.Add("@phone", customerDS.Phone ?? "", DbType.String);
                p.Add("@email", customerDS.Email ?? "", DbType.String);
                p.Add("@mobile", customerDS.Mobile ?? "", DbType.String);
                p.Add("@mobileProviderID", customerDS.MobileProviderID, DbType.Int32);
                p.Add("@scanID", customerDS.ScanID ?? "", DbType.String);
                p.Add("@internalCustomerID", customerDS.InternalCustomerID ?? "", DbType.String);
                // Dates before 1900-01-01 are raised to it, so an unset DateTime.MinValue is
                // stored as 1900-01-01. That is the value GetCustomer uses as its default and
                // ImportCustomer compares against.
                p.Add("@dateOfBirth", customerDS.DateOfBirth < new DateTime(1900, 1, 1) ? new DateTime(1900, 1, 1) : customerDS.DateOfBirth, DbType.DateTime);
                // A new customer is always written as Active, whatever Status holds; an existing
                // customer keeps the status passed in.
                p.Add("@status", customerDS.CustomerID == 0 ? (int)CustomerStatus.Active : (int)customerDS.Status, DbType.Int32);
                p.Add("@naInternalCustomerID", customerDS.NAInternalCustomerID, DbType.Boolean);
                p.Add("@naMiddleName", customerDS.NAMiddleName, DbType.Boolean);
                p.Add("@naDOB", customerDS.NADOB, DbType.Boolean);
                p.Add("@naSSN", customerDS.NASSN, DbType.Boolean);
                p.Add("@naAddress", customerDS.NAAddress, DbType.Boolean);
                p.Add("@naCity", customerDS.NACity, DbType.Boolean);
                p.Add("@naState", customerDS.NAState, DbType.Boolean);
                p.Add("@naZip", customerDS.NAZip, DbType.Boolean);
                p.Add("@naPhone", customerDS.NAPhone, DbType.Boolean);
                p.Add("@naMobile", customerDS.NAMobile, DbType.Boolean);
                p.Add("@naEmail", customerDS.NAEmail, DbType.Boolean);
                // A null ExtendedData is written as one with an empty TicklerMessage, so this
                // method always stores JSON in extData.
                p.Add("@extData", new JavaScriptSerializer().Serialize(customerDS.ExtendedData ?? new ExtendedCustData() { TicklerMessage = "" }), DbType.String);

                // Only CustomerID 0 inserts. The result of WriteSingleRow is returned as the new
                // ID but is not copied into customerDS, so callers that need the ID must take it
                // from the return value.
                if (customerDS.CustomerID == 0)
                {
                    return WriteSingleRow(p, @"INSERT INTO tblCustomer (companyID, firstName, middleName, lastName, address, city, state, postal, country, socialSecurityNumber,
                            phone, email, mobile, mobileProviderID, scanID, internalCustomerID, dateOfBirth, status, naInternalCustomerID, naMiddleName, naDOB, naSSN,
                            naAddress, naCity, naState, naZip, naPhone, naMobile, naEmail, extData)
                        VALUES (@companyID, @firstName, @middleName, @lastName, @address, @city, @state, @postal, @country, @socialSecurityNumber,
                            @phone, @email, @mobile, @mobileProviderID, @scanID, @internalCustomerID, @dateOfBirth, @status, @naInternalCustomerID, @naMiddleName, @naDOB, @naSSN,
                            @naAddress, @naCity, @naState, @naZip, @naPhone, @naMobile, @naEmail, @extData)");
                }
                // Every column of the row is overwritten from customerDS. The affected-row count
                // is discarded, and the passed CustomerID is returned whether or not a row had
                // that ID.
                DeleteSingleRow(p, @"UPDATE tblCustomer SET companyID = @companyID, firstName = @firstName, middleName = @middleName, lastName = @lastName,
                        address = @address, city = @city, state = @state, postal = @postal, country = @country, socialSecurityNumber = @socialSecurityNumber, phone = @phone, email = @email,
                        mobile = @mobile, mobileProviderID = @mobileProviderID, scanID = @scanID, internalCustomerID = @internalCustomerID, dateOfBirth = @dateOfBirth,
                        status = @status, naInternalCustomerID = @naInternalCustomerID, naMiddleName = @naMiddleName, naDOB = @naDOB, naSSN = @naSSN,
                        naAddress = @naAddress, naCity = @naCity, naState = @naState, naZip = @naZip, naPhone = @naPhone, naMobile = @naMobile,
                        naEmail = @naEmail, extData = @extData
                    WHERE customerID = @customerID");
                return customerDS.CustomerID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Customers with the given status whose name contains the text, or whose customer number, phone, mobile or account number is the text.
        /// </summary>
        public DataSet FindCustomers(string text, CustomerStatus status)
        {
            try
            {
                ParamHash p = new ParamHash();
                // text must not be null, because it is trimmed. The trimmed text is compared
                // exactly and is also wrapped as %text% for the name patterns: " Lee " becomes
                // @text "Lee" and @like "%Lee%". An empty text gives @like "%%", which matches
                // every name that CONCAT does not turn into NULL.
                p.Add("@text", text.Trim(), DbType.String);
                p.Add("@like", string.Format("%{0}%", text.Trim()), DbType.String);
                p.Add("@status", (int)status, DbType.Int32);
                // The three name forms let "Ann Lee", "Ann M Lee" and "Lee, Ann" all match. Phone
                // and mobile are compared only when the text is not empty. An account number
                // matches through the customer's tblCustomerAccount links.
                return GetRows(p, customerListSelect + @"WHERE C.status = @status AND (
                        CONCAT(C.firstName, ' ', C.lastName) LIKE @like
                        OR CONCAT(C.firstName, ' ', C.middleName, ' ', C.lastName) LIKE @like
                        OR CONCAT(C.lastName, ', ', C.firstName) LIKE @like
                        OR C.internalCustomerID = @text
                        OR (@text <> '' AND (C.phone = @text OR C.mobile = @text))
                        OR C.customerID IN (SELECT CA.customerID FROM tblCustomerAccount AS CA JOIN tblAccount AS A ON A.accountID = CA.accountID
                            WHERE A.accountNumber = @text))");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Active customers matching a card: its number (PAN) as the customer number, or the name on it.
        /// </summary>
        public DataView FindCustomersByCardSwipe(string pan, string firstName, string lastName)
        {
            try
            {
                ParamHash p = new ParamHash();
                // Null inputs become empty strings, and each branch of the WHERE needs its key to
                // be non-empty. The PAN is compared only with internalCustomerID. The name branch
                // needs a last name and an exact match on both names, so an empty first name
                // matches only customers stored with an empty first name.
                p.Add("@pan", pan ?? "", DbType.String);
                p.Add("@firstName", firstName ?? "", DbType.String);
                p.Add("@lastName", lastName ?? "", DbType.String);
                p.Add("@status", (int)CustomerStatus.Active, DbType.Int32);
                return GetTable(p, customerListSelect + @"WHERE C.status = @status AND ((@pan <> '' AND C.internalCustomerID = @pan)
                        OR (@lastName <> '' AND C.firstName = @firstName AND C.lastName = @lastName))").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The closing comments of the customer's closed tickets (closingComments), with the request's time in and note.
        /// </summary>
        public DataView GetCommentHistory(int customerID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerID, DbType.Int32);
                // Tickets whose timeOut is at or before 1900-01-01 are left out, as are tickets
                // with empty comments. The ticket comments appear twice, as comments and as
                // closingComments.
                return GetTable(p, @"SELECT RT.ticketID, RT.requestID, RT.timeOut, RT.comments, RT.userID, R.timeIn, R.note, RT.comments AS closingComments
                    FROM tblRequestTicket AS RT
                    JOIN tblRequest AS R ON R.requestID = RT.requestID
                    WHERE R.customerID = @customerID AND RT.timeOut > '1900-01-01' AND RT.comments <> ''").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Other customers with the same first and last name.
        /// </summary>
        public DataView GetDuplicateRecords(string firstName, string lastName, int excludeCustomerID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@firstName", firstName ?? "", DbType.String);
                p.Add("@lastName", lastName ?? "", DbType.String);
                p.Add("@customerID", excludeCustomerID, DbType.Int32);
                // excludeCustomerID keeps the customer being edited out of its own result; an ID
                // with no row excludes nothing. Matching is on the exact first and last name,
                // across every status.
                return GetTable(p, customerListSelect + @"WHERE C.firstName = @firstName AND C.lastName = @lastName AND C.customerID <> @customerID").DefaultView;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Returns the customer's full name, or an empty string when no row or a NULL name comes
        /// back.
        /// </summary>
        public string GetCustomerName(int customerID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerID, DbType.Int32);
                // CONCAT_WS skips NULLs, and NULLIF turns an empty middle name into NULL. So
                // "Ann", "", "Lee" gives "Ann Lee" without a double space.
                object name = GetSingleValue(p, @"SELECT CONCAT_WS(' ', firstName, NULLIF(middleName, ''), lastName) AS customerName
                    FROM tblCustomer WHERE customerID = @customerID", "customerName");
                return name == null || name == DBNull.Value ? "" : name.ToString();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        // the customer-screen custom fields, whose values belong to the customer (relationID = customerID)
        const string customerFieldIDs = "SELECT fieldID FROM tblCustomField WHERE screenID = @customerScreen";

        /// <summary>
        /// Customers of any status whose name contains the text, or whose customer number, scan ID, phone, mobile,
        /// e-mail or account number is the text.
        /// </summary>
        public DataSet FindCustomers(string text)
        {
            try
            {
                ParamHash p = new ParamHash();
                // Unlike the status overload, this one has no status filter and adds scan ID and
                // e-mail to the exact matches, all of them checked only for non-empty text. text
                // must not be null, because it is trimmed.
                p.Add("@text", text.Trim(), DbType.String);
                p.Add("@like", string.Format("%{0}%", text.Trim()), DbType.String);
                return GetRows(p, customerListSelect + @"WHERE CONCAT(C.firstName, ' ', C.lastName) LIKE @like
                        OR CONCAT(C.firstName, ' ', C.middleName, ' ', C.lastName) LIKE @like
                        OR CONCAT(C.lastName, ', ', C.firstName) LIKE @like
                        OR (@text <> '' AND (C.internalCustomerID = @text OR C.scanID = @text OR C.phone = @text OR C.mobile = @text OR C.email = @text))
                        OR C.customerID IN (SELECT CA.customerID FROM tblCustomerAccount AS CA JOIN tblAccount AS A ON A.accountID = CA.accountID
                            WHERE A.accountNumber = @text)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Deletes a customer with its service requests (their queue places, services, tickets and cross-sell answers),
        /// its links to accounts and its custom field values.
        /// </summary>
        public void DeleteCustomer(int customerID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerID, DbType.Int32);
                // @customerScreen must be set, because customerFieldIDs, embedded twice in the
                // batch below, refers to it.
                p.Add("@customerScreen", (int)ScreenTypeID.CustomerProfile, DbType.Int32);
                // The children of the customer's requests are deleted first, because each of those
                // DELETEs finds them through tblRequest and would match nothing once the requests
                // were gone. Because relationID is shared by customer and request values, request
                // values skip customer-screen fields and the customer's own values take only
                // customer-screen fields. A request and a customer with the same number therefore
                // keep each other's values. The customer row goes last.
                DeleteSingleRow(p, @"DELETE FROM tblRequest_Queue WHERE requestID IN (SELECT requestID FROM tblRequest WHERE customerID = @customerID);
                    DELETE FROM tblRequest_Service WHERE requestID IN (SELECT requestID FROM tblRequest WHERE customerID = @customerID);
                    DELETE FROM tblRequestTicket WHERE requestID IN (SELECT requestID FROM tblRequest WHERE customerID = @customerID);
                    DELETE FROM tblCrossSell WHERE requestID IN (SELECT requestID FROM tblRequest WHERE customerID = @customerID);
                    DELETE FROM tblCustomField_Value WHERE fieldID NOT IN (" + customerFieldIDs + @")
                        AND relationID IN (SELECT requestID FROM tblRequest WHERE customerID = @customerID);
                    DELETE FROM tblRequest WHERE customerID = @customerID;
                    DELETE FROM tblCustomerAccount WHERE customerID = @customerID;
                    DELETE FROM tblCustomField_Value WHERE relationID = @customerID AND fieldID IN (" + customerFieldIDs + @");
                    DELETE FROM tblCustomer WHERE customerID = @customerID;");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Moves a customer's requests (with their reservations), visits and accounts to another customer, and the custom
        /// field values the other one lacks.
        /// The customer itself stays (DeleteCustomer removes it).
        /// </summary>
        public void MergeCustomer(int fromCustomerID, int intoCustomerID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@fromID", fromCustomerID, DbType.Int32);
                p.Add("@intoID", intoCustomerID, DbType.Int32);
                // customerFieldIDs in the batch below reads this parameter to limit which values
                // move.
                p.Add("@customerScreen", (int)ScreenTypeID.CustomerProfile, DbType.Int32);
                // Requests, reservations and visits move without conditions. An account link moves
                // only when the target has no link to that account, found by the LEFT JOIN with
                // HAS.customerAccountID IS NULL. For example, with accounts 5 and 7 on the source
                // and 7 on the target, only the link to 5 moves; the other stays with the source
                // until DeleteCustomer removes it. Custom field values follow the same per-field
                // rule and are limited to customer-screen fields, so request values whose
                // relationID equals fromCustomerID stay put.
                DeleteSingleRow(p, @"UPDATE tblRequest SET customerID = @intoID WHERE customerID = @fromID;
                    UPDATE tblReservation SET custID = @intoID WHERE custID = @fromID;
                    UPDATE tblVisitor SET customerID = @intoID WHERE customerID = @fromID;
                    UPDATE tblCustomerAccount AS CA
                        LEFT JOIN tblCustomerAccount AS HAS ON HAS.customerID = @intoID AND HAS.accountID = CA.accountID
                        SET CA.customerID = @intoID
                        WHERE CA.customerID = @fromID AND HAS.customerAccountID IS NULL;
                    UPDATE tblCustomField_Value AS V
                        LEFT JOIN tblCustomField_Value AS HAS ON HAS.relationID = @intoID AND HAS.fieldID = V.fieldID
                        SET V.relationID = @intoID
                        WHERE V.relationID = @fromID AND HAS.valueID IS NULL AND V.fieldID IN (" + customerFieldIDs + ");");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Imports a customer: an existing one (same internal customer ID, or else same name and date of birth) is kept
        /// unless allowDuplicate.
        /// </summary>
        /// <returns>{"1", customerID} when created, {"-1", customerID} when it exists, {"0", reason} when refused.</returns>
        public string[] ImportCustomer(CustomerDS customerDS, bool allowDuplicate)
        {
            try
            {
                // A missing or empty last name is refused before any lookup or write.
                if (string.IsNullOrEmpty(customerDS.LastName))
                {
                    return new string[] { "0", "last name missing" };
                }

                if (!allowDuplicate)
                {
                    ParamHash p = new ParamHash();
                    // With a non-empty internal customer ID, the match is on that ID alone. Only
                    // when it is empty are first name, last name and date of birth compared. The
                    // date is raised to 1900-01-01 exactly as WriteCustomer stores it, so an unset
                    // date matches customers stored without one. The lowest matching customerID
                    // wins.
                    p.Add("@internalCustomerID", customerDS.InternalCustomerID ?? "", DbType.String);
                    p.Add("@firstName", customerDS.FirstName ?? "", DbType.String);
                    p.Add("@lastName", customerDS.LastName, DbType.String);
                    p.Add("@dateOfBirth", customerDS.DateOfBirth < new DateTime(1900, 1, 1) ? new DateTime(1900, 1, 1) : customerDS.DateOfBirth, DbType.DateTime);
                    object existing = GetSingleValue(p, @"SELECT customerID FROM tblCustomer
                        WHERE (@internalCustomerID <> '' AND internalCustomerID = @internalCustomerID)
                            OR (@internalCustomerID = '' AND firstName = @firstName AND lastName = @lastName AND dateOfBirth = @dateOfBirth)
                        ORDER BY customerID LIMIT 1", "customerID");
                    if (existing != null)
                    {
                        // The existing customer is reported and left unchanged; nothing is
                        // written.
                        return new string[] { "-1", existing.ToString() };
                    }
                }

                // Clearing CustomerID forces WriteCustomer to insert, which also sets the status
                // to Active. The new ID is returned as the second element next to "1".
                customerDS.CustomerID = 0;
                return new string[] { "1", WriteCustomer(customerDS).ToString() };
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Active customers of that first and last name at that company (by its name; no company when it is empty).
        /// </summary>
        public DataSet FindCustomersByCompany(string firstName, string lastName, string companyName)
        {
            try
            {
                ParamHash p = new ParamHash();
                // All three inputs are trimmed, and null becomes empty. Through IFNULL, an empty
                // companyName matches customers whose companyID has no tblCompany row. Results
                // come back lowest customerID first.
                p.Add("@firstName", (firstName ?? "").Trim(), DbType.String);
                p.Add("@lastName", (lastName ?? "").Trim(), DbType.String);
                p.Add("@companyName", (companyName ?? "").Trim(), DbType.String);
                p.Add("@status", (int)CustomerStatus.Active, DbType.Int32);
                // The LEFT JOIN is appended right after the prefix's FROM alias, which is why
                // customerListSelect ends there. companyName is still filled by the prefix's own
                // subquery.
                return GetRows(p, customerListSelect + @"LEFT JOIN tblCompany AS CO ON CO.companyID = C.companyID
                    WHERE C.status = @status AND C.firstName = @firstName AND C.lastName = @lastName AND IFNULL(CO.companyName, '') = @companyName
                    ORDER BY C.customerID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
