/*
 * A serializable bundle of a service request with its ticket, customer and service ticket records,
 * plus the appointment flag, the queue name and whether the queue is global.
 */
using System;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
    [Serializable]
    public class ActiveRequest
    {
        public ServiceRequestDS RequestDS { get; set; }
        public RequestTicketDS RequestTicketDS { get; set; }
        public CustomerDS CustomerDS { get; set; }
        public ServiceTicketDS ServiceTicketDS { get; set; }
        public Boolean IsAppointment { get; set; }
        public string QueueName { get; set; }
        public Boolean IsGlobalQueue { get; set; }
    }
}
