using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public partial class RCustomer : RBase
    {
        /// <summary>
        /// Imports a customer: an existing one (same internal customer ID, or else same name and date of birth) is kept
        /// unless allowDuplicate.
        /// </summary>
        /// <returns>{"1", customerID} when created, {"-1", customerID} when it exists, {"0", reason} when refused.</returns>
        public string[] ImportCustomer(CustomerDS customerDS, bool allowDuplicate)
        {
            try
            {
                if (string.IsNullOrEmpty(customerDS.LastName))
                {
                    return new string[] { "0", "last name missing" };
                }

                if (!allowDuplicate)
                {
                    ParamHash p = new ParamHash();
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
                        return new string[] { "-1", existing.ToString() };
                    }
                }

                customerDS.CustomerID = 0;
                return new string[] { "1", WriteCustomer(customerDS).ToString() };
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
