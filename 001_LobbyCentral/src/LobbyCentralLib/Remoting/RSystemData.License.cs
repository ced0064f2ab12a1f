// ValidateLicense (both forms) and GetEvaluationKey are STAND-INS: the licence algorithm and keys are the product
// maker's and cannot be had. ValidateLicense always refuses (false, no features, expire date 1900-01-01) and
// GetEvaluationKey hands a fixed serial that it refuses like any other. Nothing here makes or accepts a key.
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The licence keys entered in the system (tblLicense).
    /// </summary>
    public partial class RSystemData : RBase
    {
        public const string EvaluationSerial = "LOBBYCENTRAL-EVALUATION";

        /// <summary>
        /// The keys entered (serialNumber, regname, date)
        /// </summary>
        public DataTable GetKeys()
        {
            try
            {
                return GetTable(null, "SELECT serialNumber, regname, date FROM tblLicense ORDER BY licenseID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public bool WriteKey(string serialNumber, string regname, DateTime date)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@serialNumber", serialNumber, DbType.String);
                ph.Add("@regname", regname ?? "", DbType.String);
                ph.Add("@date", date, DbType.DateTime);
                return DeleteSingleRow(ph, "INSERT INTO tblLicense (serialNumber, regname, date) VALUES (@serialNumber, @regname, @date)") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public bool DeleteKey(string serialNumber)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@serialNumber", serialNumber, DbType.String);
                return DeleteSingleRow(ph, "DELETE FROM tblLicense WHERE serialNumber = @serialNumber") > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// STAND-IN: the maker's evaluation key cannot be made here; a fixed serial stands in
        /// </summary>
        public string GetEvaluationKey()
        {
            return EvaluationSerial;
        }

        /// <summary>
        /// STAND-IN: always refuses
        /// </summary>
        public bool ValidateLicense(string serialNumber, string url, string key1, string key2, string key3, out int count1, out bool flag, out int count2, out SysFeatureDS features, out DateTime expireDate)
        {
            expireDate = new DateTime(1900, 1, 1);
            return ValidateLicense(serialNumber, url, key1, key2, key3, out count1, out flag, out count2, out features);
        }

        /// <summary>
        /// STAND-IN: always refuses
        /// </summary>
        public bool ValidateLicense(string serialNumber, string url, string key1, string key2, string key3, out int count1, out bool flag, out int count2, out SysFeatureDS features)
        {
            count1 = 0;
            flag = false;
            count2 = 0;
            features = new SysFeatureDS() { VisitorKioskTrialExpire = new DateTime(1900, 1, 1) };
            return false;
        }
    }
}
