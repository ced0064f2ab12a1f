/*
 * Serializable holder pairing a queue's id and name, both stored as strings.
 */
using System;

namespace ServiceCenter_Web
{
    [Serializable()]
    public class QueueDS
    {
        public string QueueID { get; set; }
        public string QueueName { get; set; }
    }

}
