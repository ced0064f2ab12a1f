/*
 * Holds one account's ID, number and type as a serializable object with no behaviour of its own.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// An account (tblAccount).
    /// </summary>
    [Serializable]
    public partial class AccountDS
    {
        public int AccountID { get; set; }
        public string AccountNumber { get; set; }
        public int AccountType { get; set; }
    }
}
