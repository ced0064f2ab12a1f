/*
 * Writes and reads whole files at paths that may use either separator; both are turned into the
 * local one first. UploadFile creates any missing folders and returns true or throws, never false.
 * Both methods wrap failures the same way as the database classes.
 */
using System;
using System.IO;
using System.Reflection;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Stores and reads files (uploaded images) in the file system. The code writes Windows paths ("folder\name"):
    /// either separator is taken.
    /// </summary>
    public partial class FSFileSystemFactory
    {
        static string ToLocalPath(string path)
        {
            // "img\\a.png" becomes "img/a.png" where the separator is '/' and stays as it is on
            // Windows.
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        public bool UploadFile(byte[] data, string path)
        {
            try
            {
                string localPath = ToLocalPath(path);
                // A path without a folder part gives an empty directory name, which
                // CreateDirectory rejects, so the call throws.
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                // An existing file at the path is overwritten.
                File.WriteAllBytes(localPath, data);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public byte[] DownloadFile(string path)
        {
            try
            {
                return File.ReadAllBytes(ToLocalPath(path));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
