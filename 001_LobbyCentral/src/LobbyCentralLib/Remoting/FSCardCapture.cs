/*
 * Stores card profiles as rows of tblLUT under table id 22 and splits swiped card data into
 * numbered fields. The read methods deserialize the extDesc JSON through ReadProfile, which takes
 * the ID from lutID and puts empty lists in place of missing ones. WriteProfile serializes the
 * whole object back. InitProfile works on the Profile property, so set Profile (usually from
 * GetProfile) before calling it; otherwise it creates a blank profile with no delimiter and
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.Common;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Card capture (card reader) profiles: lookup items (tblLUT) with itemName = the profile's name and
    /// extDesc = the profile as JSON; and the parsing of a swiped card into its fields.
    /// </summary>
    public partial class FSCardCapture : RBase
    {
        /// <summary>
        /// Every query filters on this id as well as on lutID, so an id from another lookup table
        /// reads as not found and updates nothing.
        /// </summary>
        public const int CardProfileTableID = 22;

        /// <summary>
        /// The profile whose delimiter and field joins InitProfile uses; InitProfile fills its CardFields.
        /// </summary>
        public CardProfile Profile { get; set; }

        public CardProfile GetProfile(int id)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", id, DbType.Int32);
                p.Add("@lutTableID", CardProfileTableID, DbType.Int32);
                DataRow row = GetSingleRow(p, "SELECT lutID, extDesc FROM tblLUT WHERE lutID = @lutID AND lutTableID = @lutTableID");
                return row == null ? null : ReadProfile(row);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public IEnumerable<CardProfile> GetProfiles()
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", CardProfileTableID, DbType.Int32);
                List<CardProfile> profiles = new List<CardProfile>();
                // A single row whose JSON fails to deserialize makes the whole list fail with the
                // wrapped exception.
                foreach (DataRow row in GetTable(p, "SELECT lutID, extDesc FROM tblLUT WHERE lutTableID = @lutTableID ORDER BY itemName").Rows)
                {
                    profiles.Add(ReadProfile(row));
                }
                return profiles;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Adds (ID 0) or changes a profile; returns its id.
        /// </summary>
        public int WriteProfile(CardProfile profile)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", profile.ID, DbType.Int32);
                p.Add("@lutTableID", CardProfileTableID, DbType.Int32);
                p.Add("@itemName", profile.Name, DbType.String);
                // The JSON holds the profile as it stands. For a new profile its ID is still 0,
                // which is harmless because ReadProfile replaces the ID with lutID.
                p.Add("@extDesc", new JavaScriptSerializer().Serialize(profile), DbType.String);
                if (profile.ID == 0)
                {
                    // The value WriteSingleRow returns for the INSERT becomes the profile's ID and
                    // is set on the caller's object.
                    profile.ID = WriteSingleRow(p, "INSERT INTO tblLUT (lutTableID, itemName, itemStatus, extDesc) VALUES (@lutTableID, @itemName, 1, @extDesc)");
                }
                else
                {
                    // The update's result is not used, and the method returns the ID that was
                    // passed in.
                    WriteSingleRow(p, "UPDATE tblLUT SET itemName = @itemName, extDesc = @extDesc WHERE lutID = @lutID AND lutTableID = @lutTableID");
                }
                return profile.ID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Splits the swiped card data into Profile.CardFields: at the profile's delimiter and at line breaks (a card's
        /// tracks), numbered from 0. Each line of the profile's FieldJoins names fields by number ("2,3") and adds one
        /// more field holding them joined by a space. False when the delimiter does not split the data.
        /// </summary>
        public bool InitProfile(string cardData)
        {
            try
            {
                if (Profile == null)
                {
                    Profile = new CardProfile();
                }
                // The list is reset before the checks, so a false return leaves CardFields empty
                // and fields from an earlier swipe never carry over.
                Profile.CardFields = new List<CardField>();
                if (string.IsNullOrEmpty(cardData) || string.IsNullOrEmpty(Profile.Delimiter))
                {
                    return false;
                }

                // "\r\n" is listed before "\n", so a CRLF counts as one break and leaves no stray
                // "\r". StringSplitOptions.None keeps empty parts so that indices stay fixed:
                // "A^B^^C" with "^" gives four parts, and part 2 is "".
                string[] parts = cardData.Trim().Split(new string[] { Profile.Delimiter, "\r\n", "\n" }, StringSplitOptions.None);
                // One part means neither the delimiter nor a line break occurred. For example,
                // "12345" with "^" returns false with no fields.
                if (parts.Length < 2)
                {
                    return false;
                }
                for (int i = 0; i < parts.Length; i++)
                {
                    Profile.CardFields.Add(NewField(i, parts[i]));
                }

                if (Profile.FieldJoins != null)
                {
                    foreach (string line in Profile.FieldJoins)
                    {
                        List<string> joined = new List<string>();
                        // Numbers may be separated by commas, plus signs or spaces, so "2,3",
                        // "2+3" and "2 3" all name parts 2 and 3.
                        foreach (string number in line.Split(new char[] { ',', '+', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            int index;
                            // Numbers that are not numeric or are out of range are skipped.
                            // Indices refer to the split parts only, so a join cannot reference a
                            // field added by an earlier join.
                            if (int.TryParse(number.Trim(), out index) && index >= 0 && index < parts.Length)
                            {
                                joined.Add(parts[index]);
                            }
                        }
                        if (joined.Count > 0)
                        {
                            // Join fields take the next free index. With 4 parts and FieldJoins
                            // ["2,3","0"], field 4 is parts[2] + " " + parts[3] and field 5 is
                            // parts[0]. A line with no valid number adds nothing and uses no
                            // index.
                            Profile.CardFields.Add(NewField(Profile.CardFields.Count, string.Join(" ", joined)));
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        static CardField NewField(int index, string data)
        {
            // Position and Length are zero and IgnorePaddedChar is empty, because each field is
            // already cut out as a whole part.
            return new CardField() { Index = index, Data = data, Position = 0, Length = 0, IgnorePaddedChar = "" };
        }

        static CardProfile ReadProfile(DataRow row)
        {
            // The ID stored in the JSON is ignored in favour of the row's lutID. The empty lists
            // set below let callers enumerate FieldJoins and CardFields without null checks.
            CardProfile profile = new JavaScriptSerializer().Deserialize<CardProfile>(row["extDesc"].ToString());
            profile.ID = GetDataRowForType<int>(row, "lutID");
            if (profile.FieldJoins == null)
            {
                profile.FieldJoins = new List<string>();
            }
            if (profile.CardFields == null)
            {
                profile.CardFields = new List<CardField>();
            }
            return profile;
        }
    }
}
