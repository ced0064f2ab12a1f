/*
 * Two serializable data holders with no behaviour. SenderDS carries queue, location, customer,
 * counter and request details plus an Action string. AppointmentSenderDS carries the queue,
 * location, request, customer, notify type and user for an appointment.
 */
using System;
using GalsaRel.Utils.Mail;

namespace ServiceCenter_Web
{
    [Serializable()]
    public class SenderDS
    {
        public int QueueID { get; set; }
        public int LocationID { get; set; }
        public string CustomerName { get; set; }
        public string ReportToName { get; set; }
        public string Counter { get; set; }
        public int RequestID { get; set; }
        public int IsReturn { get; set; }
        public int IsGlobalQueue { get; set; }
        public string CalloutNumber { get; set; }
        public int IsWorkQueue { get; set; }
        public string Action { get; set; }

        /// <summary>
        /// Action starts as "" so a freshly built SenderDS never has a null Action; the other
        /// fields keep their defaults.
        /// </summary>
        public SenderDS()
        {
            Action = "";
        }
    }

    [Serializable()]
    public class AppointmentSenderDS
    {
        public int QueueID { get; set; }
        public int LocationID { get; set; }
        public int RequestID { get; set; }
        public string CustomerName { get; set; }
        public int NotifyType { get; set; }
        public int UserID { get; set; }
    }
}
