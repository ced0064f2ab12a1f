/*
 * Holds one customer row: name, contact and identity fields, a status, a set of NA-prefixed flags
 * and an extended-data object. Every member is an auto-property, so nothing here fills defaults or
 * checks consistency. Strings and ExtendedData start as null and DateOfBirth starts as
 * DateTime.MinValue, so readers must handle unset values.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A customer (tblCustomer).
    /// </summary>
    [Serializable]
    public partial class CustomerDS
    {
        public int CustomerID { get; set; }
        public int CompanyID { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Postal { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset date reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime DateOfBirth { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public int MobileProviderID { get; set; }
        public string ScanID { get; set; }
        public string InternalCustomerID { get; set; }
        public CustomerStatus Status { get; set; }
        /// <summary>
        /// The NA-prefixed flags are independent bools stored beside the value fields; nothing here
        /// ties a flag to a field or clears a value when its flag is set.
        /// </summary>
        public bool NAInternalCustomerID { get; set; }
        public bool NAMiddleName { get; set; }
        public bool NADOB { get; set; }
        public bool NASSN { get; set; }
        public bool NAAddress { get; set; }
        public bool NACity { get; set; }
        public bool NAState { get; set; }
        public bool NAZip { get; set; }
        public bool NAPhone { get; set; }
        public bool NAMobile { get; set; }
        public bool NAEmail { get; set; }
        /// <summary>
        /// Null unless filled, so callers must check before reading TicklerMessage.
        /// </summary>
        public ExtendedCustData ExtendedData { get; set; }
    }

    /// <summary>
    /// Extra customer data kept as JSON (tblCustomer.extData).
    /// </summary>
    [Serializable]
    public partial class ExtendedCustData
    {
        public string TicklerMessage { get; set; }
    }
}
