using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public partial class RCustomer : RBase
    {
        /// <summary>
        /// Active customers of that first and last name at that company (by its name; no company when it is empty).
        /// </summary>
        public DataSet FindCustomersByCompany(string firstName, string lastName, string companyName)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@firstName", (firstName ?? "").Trim(), DbType.String);
                p.Add("@lastName", (lastName ?? "").Trim(), DbType.String);
                p.Add("@companyName", (companyName ?? "").Trim(), DbType.String);
                p.Add("@status", (int)CustomerStatus.Active, DbType.Int32);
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
