using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The user lists of the administration pages (tblUser).
    /// </summary>
    public partial class RUser : RBase
    {
        /// <summary>
        /// The users assigned to a location (their home location or one of tblUserLocation); inactive ones only when includeInactive.
        /// </summary>
        public DataTable GetUsers(int locationID, bool includeInactive)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@locationID", locationID, DbType.Int32);
                p.Add("@includeInactive", includeInactive, DbType.Boolean);
                return GetTable(p, @"SELECT * FROM tblUser AS U
                    WHERE (U.locationID = @locationID OR EXISTS (SELECT 1 FROM tblUserLocation AS UL WHERE UL.userID = U.userID AND UL.locationID = @locationID))
                    AND (@includeInactive OR U.status = 1) ORDER BY U.firstName, U.lastName");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }
    }
}
