/*
 * Defines four serializable types for licensing and reseller setup. LicenseKey holds the key in
 * force, and SysFeatureDS holds one bool per feature the key grants plus a trial expiry and a
 * count. ResellerModel holds branding and support contacts plus a list of InstanceModel entries.
 * Each entry carries one customer's database location, credentials and licence string.
 */
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// The licence key in force (Application["key"]).
    /// </summary>
    [Serializable]
    public partial class LicenseKey
    {
        public string SerialNumber { get; set; }
        public bool IsTrial { get; set; }
        public bool IsSubscription { get; set; }
        public DateTime ExpireDate { get; set; }
    }

    /// <summary>
    /// The features a licence key grants.
    /// </summary>
    [Serializable]
    public partial class SysFeatureDS
    {
        public bool Core { get; set; }
        public bool Site { get; set; }
        public bool Subscription { get; set; }
        public bool Enterprise { get; set; }
        public bool Kiosk { get; set; }
        public bool QMonitor { get; set; }
        public bool VisitorKiosk { get; set; }
        public bool LcResv { get; set; }
        public bool LcWeb { get; set; }
        public bool ServiceCenterWeb { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so when no trial date is set it reads as DateTime.MinValue.
        /// </summary>
        public DateTime VisitorKioskTrialExpire { get; set; }
        public int LicenseCount { get; set; }
    }

    /// <summary>
    /// A reseller's branding (includes/whitelabel/branding.json).
    /// </summary>
    [Serializable]
    public partial class ResellerModel
    {
        /// <summary>
        /// Null until assigned; each entry is one InstanceModel with its own database settings.
        /// </summary>
        public List<InstanceModel> Instances { get; set; }
        public string PrivateKey { get; set; }
        public string ProductName { get; set; }
        public string SupportEmail { get; set; }
        public string SupportPhone { get; set; }
        public string SupportURL { get; set; }
    }

    /// <summary>
    /// One reseller customer: its database and licence.
    /// </summary>
    [Serializable]
    public partial class InstanceModel
    {
        /// <summary>
        /// Kept as a string here, unlike the int company IDs elsewhere in these types.
        /// </summary>
        public string CompanyID { get; set; }
        public string DBServer { get; set; }
        public string DBName { get; set; }
        public string DBUsername { get; set; }
        public string DBPassword { get; set; }
        /// <summary>
        /// DBFactory.ToMySqlConnectionString drops a trusted_connection key, so this flag has no
        /// effect on connection strings that go through it.
        /// </summary>
        public bool TrustedConnection { get; set; }
        public string License { get; set; }
    }
}
