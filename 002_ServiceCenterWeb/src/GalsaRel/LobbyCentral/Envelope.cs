/*
 * A serializable pair of an email address and the message to send there.
 */
using System;
using System.Web.Script.Serialization;
using System.Net.Mail;
using log4net;

namespace GalsaRel.LobbyCentral
{
    [Serializable]
    public class Envelope
    {

        public string Email { get; set; }
        public string Message { get; set; }
    }
}
