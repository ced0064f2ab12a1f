/*
 * Result of a customer import: counts of created customers and accounts, plus error text that
 * ExecuteAsyncTask treats as success when empty.
 */
using System;

namespace ServiceCenter_Web
{
    [Serializable]
    public class ImportResponse
    {
        public int AccountsCreated { get; set; }
        public int CustomersCreated { get; set; }
        public string Error { get; set; }
        public string[] RejectedRecords { get; set; }
    }
}
