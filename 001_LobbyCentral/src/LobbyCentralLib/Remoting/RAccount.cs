/*
 * Keeps accounts in tblAccount and the many-to-many links between customers and accounts in
 * tblCustomerAccount. Reads return an AccountDS through ToAccount, which gives an AccountID of 0
 * rather than null when no row matches, and writes pick insert or update from AccountID.
 * ImportAccount combines these steps: it looks an account up by number, creates it when missing,
 * then adds the customer link, which WriteCustomerAccount never duplicates.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Accounts (tblAccount) and the customers holding them (tblCustomerAccount).
    /// </summary>
    public partial class RAccount : RBase
    {
        /// <summary>
        /// A null row gives an account with an empty number and the remaining fields at their
        /// defaults. A NULL accountNumber column, by contrast, comes through as null, because no
        /// empty-string fallback is applied here.
        /// </summary>
        static AccountDS ToAccount(DataRow row)
        {
            AccountDS ds = new AccountDS();
            ds.AccountNumber = "";
            if (row != null)
            {
                ds.AccountID = GetDataRowForType<int>(row, "accountID");
                ds.AccountNumber = GetDataRowForType<string>(row, "accountNumber");
                ds.AccountType = GetDataRowForType<int>(row, "accountType");
            }
            return ds;
        }

        /// <summary>
        /// The account with that number; AccountID is 0 when there is none.
        /// </summary>
        public AccountDS GetAccount(string accountNumber)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@accountNumber", accountNumber, DbType.String);
                // LIMIT 1 keeps only one row when several accounts share a number, and no ORDER BY
                // fixes which one that is.
                return ToAccount(GetSingleRow(p, "SELECT * FROM tblAccount WHERE accountNumber = @accountNumber LIMIT 1"));
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public DataSet GetCustomerAccounts(int customerID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerID, DbType.Int32);
                // Returns only the accounts linked to the customer, in no set order. A customer
                // with no links gets no rows.
                return GetRows(p, @"SELECT A.accountID, A.accountNumber, A.accountType
                    FROM tblCustomerAccount AS CA
                    JOIN tblAccount AS A ON A.accountID = CA.accountID
                    WHERE CA.customerID = @customerID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Writes an account (a new one when AccountID is 0).
        /// </summary>
        /// <returns>The accountID.</returns>
        public int WriteAccount(AccountDS accountDS)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@accountID", accountDS.AccountID, DbType.Int32);
                p.Add("@accountNumber", accountDS.AccountNumber ?? "", DbType.String);
                p.Add("@accountType", accountDS.AccountType, DbType.Int32);
                if (accountDS.AccountID == 0)
                {
                    // Returns the new id without storing it in accountDS, so callers must use the
                    // return value, as ImportAccount does.
                    return WriteSingleRow(p, "INSERT INTO tblAccount (accountNumber, accountType) VALUES (@accountNumber, @accountType)");
                }
                // Returns the id passed in, even when no row with that accountID exists.
                DeleteSingleRow(p, "UPDATE tblAccount SET accountNumber = @accountNumber, accountType = @accountType WHERE accountID = @accountID");
                return accountDS.AccountID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        public void WriteCustomerAccount(int customerID, int accountID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerID, DbType.Int32);
                p.Add("@accountID", accountID, DbType.Int32);
                // Inserts only when the pair is not already present, so calling this twice with
                // the same ids leaves a single link.
                DeleteSingleRow(p, @"INSERT INTO tblCustomerAccount (customerID, accountID)
                    SELECT @customerID, @accountID FROM DUAL
                    WHERE NOT EXISTS (SELECT 1 FROM tblCustomerAccount WHERE customerID = @customerID AND accountID = @accountID)");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// An account by its id; AccountID is 0 when there is none.
        /// </summary>
        public AccountDS GetAccount(int accountID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@accountID", accountID, DbType.Int32);
                // Same mapping as the lookup by number, so a missing id gives AccountID 0.
                return ToAccount(GetSingleRow(p, "SELECT * FROM tblAccount WHERE accountID = @accountID"));
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Removes the link between a customer and an account (the account stays).
        /// </summary>
        public void DeleteCustomerAccount(int customerID, int accountID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@customerID", customerID, DbType.Int32);
                p.Add("@accountID", accountID, DbType.Int32);
                // Removes no account row, and deleting a link that does not exist simply affects
                // no rows.
                DeleteSingleRow(p, "DELETE FROM tblCustomerAccount WHERE customerID = @customerID AND accountID = @accountID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Imports an account of a customer: creates it when no account has that number, and links it to the customer.
        /// </summary>
        /// <returns>The new accountID, or 0 when the account already existed (or there is no customer).</returns>
        public int ImportAccount(int customerID, string accountNumber, int accountType)
        {
            try
            {
                // A customerID of 0 or less returns 0 before any query, so nothing is created or
                // linked.
                if (customerID <= 0)
                {
                    return 0;
                }

                int created = 0;
                AccountDS account = GetAccount(accountNumber);
                // Example: if no account has number "A1", it is inserted with the given type, say
                // as id 57, then linked, and 57 is returned. If "A1" already exists as id 12, only
                // the link is added, the stored type stays unchanged and 0 is returned.
                if (account.AccountID == 0)
                {
                    account.AccountNumber = accountNumber;
                    account.AccountType = accountType;
                    account.AccountID = WriteAccount(account);
                    created = account.AccountID;
                }
                // The link is added in both cases, so importing an existing account for another
                // customer still connects them.
                WriteCustomerAccount(customerID, account.AccountID);
                return created;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
