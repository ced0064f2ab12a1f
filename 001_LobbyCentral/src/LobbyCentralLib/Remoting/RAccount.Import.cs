using System;
using System.Reflection;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public partial class RAccount : RBase
    {
        /// <summary>
        /// Imports an account of a customer: creates it when no account has that number, and links it to the customer.
        /// </summary>
        /// <returns>The new accountID, or 0 when the account already existed (or there is no customer).</returns>
        public int ImportAccount(int customerID, string accountNumber, int accountType)
        {
            try
            {
                if (customerID <= 0)
                {
                    return 0;
                }

                int created = 0;
                AccountDS account = GetAccount(accountNumber);
                if (account.AccountID == 0)
                {
                    account.AccountNumber = accountNumber;
                    account.AccountType = accountType;
                    account.AccountID = WriteAccount(account);
                    created = account.AccountID;
                }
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
