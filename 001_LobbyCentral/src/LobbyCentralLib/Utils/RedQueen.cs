// STAND-IN: the licence validator of the product's maker (its algorithm and keys) cannot be had. ValidateLicense
// always refuses: it returns an error status, with no seats, no features and the expire date 1900-01-01.
// Nothing here makes or accepts a key.
using System;

namespace Utils
{
    public class RedQueen
    {
        /// <summary>
        /// Spellings of one meaning share one value
        /// </summary>
        public enum LicenseStatus
        {
            Success = 0,
            Good = 0,
            Core = 0,
            EvalLicense = 1,
            Error_Expired = 2,
            Expired = 2,
            trialErrorExpired = 2,
            CheckDuplicateLicense = 3,
            InUse = 3,
            Error_UnknownError = 4
        }

        public RedQueen(int productID, string productName, int featureID, int options, string productKey, string guid, string version)
        {
            Seats = 0;
            Features = 0;
            ExpireDate = new DateTime(1900, 1, 1);
        }

        public int Seats { get; private set; }

        public DateTime ExpireDate { get; private set; }

        /// <summary>
        /// 1 = Core, 2 = Enterprise
        /// </summary>
        public int Features { get; private set; }

        public LicenseStatus ValidateLicense(string license)
        {
            return LicenseStatus.Error_UnknownError;
        }
    }
}
