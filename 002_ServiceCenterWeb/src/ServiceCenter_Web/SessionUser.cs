/*
 * Serializable data holders kept in ASP.NET session state. SessionUser carries the signed-in
 * user's record, current location, permissions, queue access, counter and sign-on method.
 * QueueAccess pairs a queue id with its type. Pages read the object from Session["sessionUser"]
 * and write changes such as LoginStatus back under that key.
 */
using System;
using System.Collections;
using System.Web;
using System.Collections.Generic;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace ServiceCenter_Web
{
    [Serializable]
    public class QueueAccess
    {
        public int ID { get; set; }
        public QueueType Type { get; set; }
    }

    [Serializable]
    public class SessionUser
    {
        public enum SignOnMethodType
        {
            LobbyCentral,
            Windows
        }

        #region Properties

        public UserModel UserDS { get; set; }
        public int LocationID { get; set; }
        public ArrayList UserPermissionTable { get; set; }
        public LocationDS LocationDS { get; set; }
        public bool HasQueueAccess { get; set; }
        public bool HasCallQueueAccess { get; set; }
        /// <summary>
        /// With Windows, alert publishing attaches the process's default credentials to its
        /// requests.
        /// </summary>
        public SignOnMethodType SignOnMethod { get; set; }
        /// <summary>
        /// ChangeUserStatus updates this, and GetUserStatus falls back to it when no stored status
        /// row exists.
        /// </summary>
        public LoginStatus LoginStatus { get; set; }
        public int CounterID { get; set; }
        public string CounterName { get; set; }
        public List<QueueAccess> QueueAccessList { get; set; }


        #endregion
    }
}
