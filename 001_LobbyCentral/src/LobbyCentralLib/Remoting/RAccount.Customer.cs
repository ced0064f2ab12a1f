using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public partial class RAccount : RBase
    {
        /// <summary>
        /// An account by its id; AccountID is 0 when there is none.
        /// </summary>
        public AccountDS GetAccount(int accountID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@accountID", accountID, DbType.Int32);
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
                DeleteSingleRow(p, "DELETE FROM tblCustomerAccount WHERE customerID = @customerID AND accountID = @accountID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
