using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Customer search, deletion and merging (CustomerSearch, CustomerMerge).
    /// </summary>
    public partial class RCustomer : RBase
    {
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
                p.Add("@customerScreen", (int)ScreenTypeID.CustomerProfile, DbType.Int32);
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
                p.Add("@customerScreen", (int)ScreenTypeID.CustomerProfile, DbType.Int32);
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
    }
}
