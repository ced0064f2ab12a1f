/*
 * Carries an integer error value and error text as plain settable properties.
 */
using System;
using System.Web;

namespace ServiceCenter_Web
{
    public class AppointmentResponseObject
    {
        public int ErrorValue { get; set; }
        public String Error { get; set; }

    }
}
