/*
 * Pairs an AppointmentResponseObject error result with an untyped data payload.
 */
using System;
using System.Web;

namespace ServiceCenter_Web
{
    public class SingleResponse
    {
        public AppointmentResponseObject Response { get; set; }
        public Object Data { get; set; }
    }
}
