/*
 * Reads and writes tblCompany rows as CompanyDS values. Name lookups and writes both trim the
 * name, so a name saved through WriteCompany is found again even when the search text has extra
 * spaces. Nothing here keeps names unique: FindCompanies returns every match, and
 * GetCompany(string) takes the one with the lowest companyID.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Companies (tblCompany) of visitors and customers.
    /// </summary>
    public partial class RCompany : RBase
    {
        /// <summary>
        /// A null row gives a company with its id at the default and an empty name, which is how
        /// the getters signal no match.
        /// </summary>
        static CompanyDS ToCompany(DataRow row)
        {
            CompanyDS ds = new CompanyDS();
            ds.CompanyName = "";
            if (row != null)
            {
                ds.CompanyID = GetDataRowForType<int>(row, "companyID");
                ds.CompanyName = GetDataRowForType<string>(row, "companyName") ?? "";
            }
            return ds;
        }

        /// <summary>
        /// A company; CompanyID is 0 when there is none.
        /// </summary>
        public CompanyDS GetCompany(int companyID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@companyID", companyID, DbType.Int32);
                return ToCompany(GetSingleRow(p, "SELECT * FROM tblCompany WHERE companyID = @companyID"));
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// The company of that name (case ignored); CompanyID is 0 when there is none.
        /// </summary>
        public CompanyDS GetCompany(string companyName)
        {
            DataTable companies = FindCompanies(companyName);
            // FindCompanies orders by companyID, so the first row has the lowest id. Failures
            // arrive here already wrapped by FindCompanies.
            return ToCompany(companies.Rows.Count > 0 ? companies.Rows[0] : null);
        }

        /// <summary>
        /// The companies of that name (case ignored), oldest first.
        /// </summary>
        public DataTable FindCompanies(string companyName)
        {
            try
            {
                ParamHash p = new ParamHash();
                // A null name becomes an empty string, so it finds companies stored with an empty
                // name.
                p.Add("@companyName", (companyName ?? "").Trim(), DbType.String);
                return GetTable(p, "SELECT companyID, companyName FROM tblCompany WHERE companyName = @companyName ORDER BY companyID");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Writes a company (a new one when CompanyID is 0).
        /// </summary>
        /// <returns>The companyID.</returns>
        public int WriteCompany(CompanyDS companyDS)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@companyID", companyDS.CompanyID, DbType.Int32);
                // Trimmed the same way as the search parameter, so " North Depot " is stored as
                // "North Depot".
                p.Add("@companyName", (companyDS.CompanyName ?? "").Trim(), DbType.String);
                if (companyDS.CompanyID == 0)
                {
                    // The new id is returned but not stored in companyDS.
                    return WriteSingleRow(p, "INSERT INTO tblCompany (companyName) VALUES (@companyName)");
                }
                // No duplicate-name check is made on insert or update. An update returns the id
                // passed in, even when no row has it.
                DeleteSingleRow(p, "UPDATE tblCompany SET companyName = @companyName WHERE companyID = @companyID");
                return companyDS.CompanyID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
