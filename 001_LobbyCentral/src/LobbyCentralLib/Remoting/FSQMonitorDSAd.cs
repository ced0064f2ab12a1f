/*
 * Each public method fills a ParamHash and runs SQL through the RBase helpers, returning a
 * DataView, an id or a flag; the image methods also read, write or delete files. Ads and ad sets
 * share the tblLUT table and differ only by lutTableID, so every query filters on AdTableID or
 * AdSetTableID as well as on the id. Image paths are built by GetAdPath from the folder stored in
 * tblSystemData and a file name. Uploading an image and saving the ad row are separate calls: the
 * caller passes the name returned by UploadAdImage to WriteAd.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The ads that QMonitor DS shows: ad sets and ads are lookup items (tblLUT), the ad images are files in the
    /// folder that the system data names (tblSystemData.qMonitorAdFolder).
    /// An ad set: itemName = the set's name. An ad: extDesc = its file name, itemValue = its description,
    /// itemTypeID = its ad set (0 = unassigned).
    /// </summary>
    public partial class FSQMonitorDSAd : RBase
    {
        /// <summary>
        /// lutTableID of ad-set rows. An ad's itemTypeID holds the lutID of one of these rows, and
        /// GetAds joins on that value.
        /// </summary>
        public const int AdSetTableID = 17;
        /// <summary>
        /// lutTableID of ad rows. Every query that touches ads filters on it, so a lutID from
        /// another lookup table never matches.
        /// </summary>
        public const int AdTableID = 18;

        public DataView GetAdSets()
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", AdSetTableID, DbType.Int32);
                // Returns a row for every set, whatever its itemStatus.
                return GetTable(p, "SELECT lutID, itemName FROM tblLUT WHERE lutTableID = @lutTableID ORDER BY itemName").DefaultView;
            }
            catch (Exception ex)
            {
                // A failure becomes a plain Exception whose message starts with the declaring
                // class and method name, followed by the original message. The other methods that
                // rethrow use the same pattern.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public object GetAds()
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@adTableID", AdTableID, DbType.Int32);
                p.Add("@adSetTableID", AdSetTableID, DbType.Int32);
                // The set's lutTableID is part of the join condition. An ad whose itemTypeID is 0,
                // or points to a set that is gone, gets a NULL set name, which IFNULL turns into
                // 'Unassigned'.
                return GetTable(p, @"SELECT A.lutID, A.extDesc AS adFile, A.itemValue AS adDesc, A.itemTypeID AS adSetID,
                        IFNULL(S.itemName, 'Unassigned') AS adSetName
                    FROM tblLUT AS A
                    LEFT JOIN tblLUT AS S ON S.lutID = A.itemTypeID AND S.lutTableID = @adSetTableID
                    WHERE A.lutTableID = @adTableID
                    ORDER BY A.extDesc").DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Adds (adSetID 0) or renames an ad set; returns its id.
        /// </summary>
        public int WriteAdSet(int adSetID, string name)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", adSetID, DbType.Int32);
                p.Add("@lutTableID", AdSetTableID, DbType.Int32);
                p.Add("@itemName", name, DbType.String);
                // A new set gets itemStatus 1. For a new set, the return value is whatever id
                // WriteSingleRow gives back.
                if (adSetID == 0)
                {
                    return WriteSingleRow(p, "INSERT INTO tblLUT (lutTableID, itemName, itemStatus) VALUES (@lutTableID, @itemName, 1)");
                }
                // A rename returns the id it was given, whether or not a row matched.
                WriteSingleRow(p, "UPDATE tblLUT SET itemName = @itemName WHERE lutID = @lutID AND lutTableID = @lutTableID");
                return adSetID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Writes the image into the ad folder under the path's file name; returns the file name, or "" when it could not be written.
        /// </summary>
        public string UploadAdImage(byte[] data, string path)
        {
            try
            {
                // Backslashes are turned into the platform separator before GetFileName. That way
                // a Windows client path such as "C:\ads\spring.png" gives just "spring.png" on any
                // OS.
                string file = Path.GetFileName(path.Replace('\\', Path.DirectorySeparatorChar));
                new FSFileSystemFactory().UploadFile(data, GetAdPath(file));
                return file;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one does not rethrow: the failure is logged to
                // PrimaryLog and the caller gets "".
                log.Error(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
                return "";
            }
        }

        /// <summary>
        /// Adds (adID 0) or changes an ad.
        /// </summary>
        public void WriteAd(int adID, int adSetID, string file, string desc)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", adID, DbType.Int32);
                p.Add("@lutTableID", AdTableID, DbType.Int32);
                p.Add("@itemTypeID", adSetID, DbType.Int32);
                p.Add("@extDesc", file, DbType.String);
                p.Add("@itemValue", desc, DbType.String);
                if (adID == 0)
                {
                    // itemName and extDesc both get the file name. On update, itemStatus is left
                    // as it was.
                    WriteSingleRow(p, @"INSERT INTO tblLUT (lutTableID, itemName, itemValue, itemStatus, itemTypeID, extDesc)
                        VALUES (@lutTableID, @extDesc, @itemValue, 1, @itemTypeID, @extDesc)");
                }
                else
                {
                    WriteSingleRow(p, @"UPDATE tblLUT SET itemName = @extDesc, itemValue = @itemValue, itemTypeID = @itemTypeID, extDesc = @extDesc
                        WHERE lutID = @lutID AND lutTableID = @lutTableID");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Deletes the ad and its image file.
        /// </summary>
        public bool DeleteAd(int adID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", adID, DbType.Int32);
                p.Add("@lutTableID", AdTableID, DbType.Int32);
                // Fetching the file name first lets a missing ad return false before anything is
                // deleted.
                object file = GetSingleValue(p, "SELECT extDesc FROM tblLUT WHERE lutID = @lutID AND lutTableID = @lutTableID", "extDesc");
                if (file == null)
                {
                    return false;
                }
                // The row is deleted before the file, so an error while deleting the file is
                // thrown after the ad row is already gone.
                DeleteSingleRow(p, "DELETE FROM tblLUT WHERE lutID = @lutID AND lutTableID = @lutTableID");
                // GetFileName is applied to the stored name, the same way UploadAdImage shaped it.
                string path = GetAdPath(Path.GetFileName(file.ToString().Replace('\\', Path.DirectorySeparatorChar)));
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Deletes the ad set; its ads become unassigned.
        /// </summary>
        public bool DeleteAdSet(int adSetID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", adSetID, DbType.Int32);
                p.Add("@adSetTableID", AdSetTableID, DbType.Int32);
                p.Add("@adTableID", AdTableID, DbType.Int32);
                // When no set row matched, the ads are left as they are and the method returns
                // false.
                if (DeleteSingleRow(p, "DELETE FROM tblLUT WHERE lutID = @lutID AND lutTableID = @adSetTableID") == 0)
                {
                    return false;
                }
                // Ads of the deleted set get itemTypeID 0, which GetAds shows as 'Unassigned'.
                DeleteSingleRow(p, "UPDATE tblLUT SET itemTypeID = 0 WHERE lutTableID = @adTableID AND itemTypeID = @lutID");
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The image of the ad with this file name; null when there is no such ad or file.
        /// </summary>
        public byte[] DownloadAdImage(string adName)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@extDesc", adName, DbType.String);
                p.Add("@lutTableID", AdTableID, DbType.Int32);
                // LIMIT 1 because several ads may store the same file name. The stored name must
                // equal adName exactly.
                object file = GetSingleValue(p, "SELECT extDesc FROM tblLUT WHERE extDesc = @extDesc AND lutTableID = @lutTableID LIMIT 1", "extDesc");
                if (file == null)
                {
                    return null;
                }
                string path = GetAdPath(file.ToString());
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        string GetAdPath(string file)
        {
            // The folder is read from tblSystemData on every call, so a change to the setting
            // takes effect at once.
            object folder = GetSingleValue(new ParamHash(), "SELECT qMonitorAdFolder FROM tblSystemData LIMIT 1", "qMonitorAdFolder");
            // The parts are joined with a backslash, which is then mapped to the platform
            // separator. For example, folder "/srv/ads" and file "a.png" give "/srv/ads/a.png" on
            // Unix.
            string path = string.Format("{0}\\{1}", folder, file);
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Shared static logger named "PrimaryLog"; UploadAdImage uses it to record failures.
        /// </summary>
        static readonly log4net.ILog log = log4net.LogManager.GetLogger("PrimaryLog");
    }
}
