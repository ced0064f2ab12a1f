/*
 * Holds one company's ID and name as a serializable object with no behaviour.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A company (tblCompany).
    /// </summary>
    [Serializable]
    public partial class CompanyDS
    {
        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
    }
}
