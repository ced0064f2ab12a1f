/*
 * Stores kiosk profiles as rows of tblLUT under table id 21. Name, token and location go into
 * their own columns, so GetProfiles can list them with SQL, and the whole object is also
 * serialized to extDesc. GetProfile reads only the JSON. WriteProfile writes the columns and the
 * JSON from the same object, so both agree after each write.
 */
using System;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Kiosk profiles: lookup items (tblLUT) with itemName = the profile's name, itemValue = its token,
    /// itemTypeID = its location and extDesc = the profile as JSON.
    /// </summary>
    public partial class FSKioskProfile : RBase
    {
        /// <summary>
        /// Every query filters on this id as well as on lutID, so ids belonging to other lookup
        /// tables are neither read, changed nor deleted here.
        /// </summary>
        public const int KioskProfileTableID = 21;

        public DataView GetProfiles()
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", KioskProfileTableID, DbType.Int32);
                // The LEFT JOIN keeps profiles whose itemTypeID matches no location, with
                // locationName "".
                return GetTable(p, @"SELECT P.lutID, P.itemName AS profileName, P.itemValue AS token, IFNULL(L.locationName, '') AS locationName
                    FROM tblLUT AS P
                    LEFT JOIN tblLocation AS L ON L.locationID = P.itemTypeID
                    WHERE P.lutTableID = @lutTableID
                    ORDER BY P.itemName").DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public KioskProfile GetProfile(int lutItemID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", lutItemID, DbType.Int32);
                p.Add("@lutTableID", KioskProfileTableID, DbType.Int32);
                object json = GetSingleValue(p, "SELECT extDesc FROM tblLUT WHERE lutID = @lutID AND lutTableID = @lutTableID", "extDesc");
                // No matching row, or a row from another table, gives null rather than an
                // exception.
                if (json == null)
                {
                    return null;
                }
                // The itemName, itemValue and itemTypeID columns are not read back, so the caller
                // gets only what the JSON holds.
                return new JavaScriptSerializer().Deserialize<KioskProfile>(json.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Adds (lutItemID 0) or changes a profile; returns its id.
        /// </summary>
        public int WriteProfile(KioskProfile profile, int lutItemID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", lutItemID, DbType.Int32);
                p.Add("@lutTableID", KioskProfileTableID, DbType.Int32);
                p.Add("@itemName", profile.ProfileName, DbType.String);
                p.Add("@itemValue", profile.Token, DbType.String);
                p.Add("@itemTypeID", profile.LocationID, DbType.Int32);
                p.Add("@extDesc", new JavaScriptSerializer().Serialize(profile), DbType.String);
                if (lutItemID == 0)
                {
                    // The value WriteSingleRow returns for the INSERT is passed back as the new
                    // profile's id.
                    return WriteSingleRow(p, @"INSERT INTO tblLUT (lutTableID, itemName, itemValue, itemStatus, itemTypeID, extDesc)
                        VALUES (@lutTableID, @itemName, @itemValue, 1, @itemTypeID, @extDesc)");
                }
                // The update's result is not used, and the id that was passed in is returned.
                WriteSingleRow(p, @"UPDATE tblLUT SET itemName = @itemName, itemValue = @itemValue, itemTypeID = @itemTypeID, extDesc = @extDesc
                    WHERE lutID = @lutID AND lutTableID = @lutTableID");
                return lutItemID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public bool DeleteProfile(int lutItemID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", lutItemID, DbType.Int32);
                p.Add("@lutTableID", KioskProfileTableID, DbType.Int32);
                // The result is true only when at least one row was removed, so an unknown id, or
                // one from another table, gives false.
                return DeleteSingleRow(p, "DELETE FROM tblLUT WHERE lutID = @lutID AND lutTableID = @lutTableID") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
