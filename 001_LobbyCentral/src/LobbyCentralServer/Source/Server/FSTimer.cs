/*
 * Extends System.Timers.Timer with two spare properties for carrying values with the timer, and
 * defines a plain data holder describing an overdue service request.
 */
using System.Timers;
using System;

namespace GalsaRel.LobbyCentral.AppServerService
{
    public class FSTimer : Timer
    {
        public string String1 { get; set; }

        /// <summary>
        /// Set to the reminder setting when the contact reminder timer is built.
        /// </summary>
        public int Int1 { get; set; }
        
        public FSTimer()
        {}
    }

    public class EscalationNotification
    {
        public int RequestID { get; set; }
        public DateTime TimeIn { get; set; }
        public string QueueName { get; set; }
        public string RequestedEmployee { get; set; }
        public string ServiceDesc { get; set; }
        public int TotalWaitTimeMin { get; set; }
    }
}
