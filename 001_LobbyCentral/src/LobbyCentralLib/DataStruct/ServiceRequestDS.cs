/*
 * Holds one service request row and some values that are not columns of the request itself. The
 * IDs link it to customer, queue, location, service, users, counter and account, and the name and
 * description strings sit beside those IDs. Nothing here keeps the names in step with the IDs.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A service request (tblRequest).
    /// </summary>
    [Serializable]
    public partial class ServiceRequestDS
    {
        public int RequestID { get; set; }
        public int CustomerID { get; set; }
        public int QueueID { get; set; }
        public int LocationID { get; set; }
        public int ServiceID { get; set; }
        public int RequestedUserID { get; set; }
        public int ReferredBy { get; set; }
        public int CreatedBy { get; set; }
        public int TicketNumber { get; set; }
        public int CounterID { get; set; }
        public int AccountID { get; set; }
        public int OriginatingRequestID { get; set; }
        /// <summary>
        /// DateTime fields below are non-nullable, so any unset date reads as DateTime.MinValue.
        /// </summary>
        public RequestStatusType Status { get; set; }
        public DateTime TimeIn { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime ScheduledDate { get; set; }
        public DateTime RQDateIn { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// ServiceDescOvrd and ServiceDescription are separate strings; nothing here picks which
        /// one is shown.
        /// </summary>
        public string ServiceDescOvrd { get; set; }
        public string ServiceDescription { get; set; }
        public string CounterName { get; set; }
        public string CustomerName { get; set; }
        public string RequestedUserName { get; set; }
        public string ImageFilename { get; set; }
        /// <summary>
        /// Null when no image bytes are loaded.
        /// </summary>
        public byte[] ImageData { get; set; }
        public string ExchangeAppointmentID { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public string[] SpecialNeeds { get; set; }
        public bool NotifyBySMS { get; set; }
    }
}
