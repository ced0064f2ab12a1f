/*
 * Provides one operation that empties the chat Session table, using the inherited DeleteSingleRow
 * helper.
 */
using System;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Reflection;

namespace ServiceCenter_Web.appCode
{
    public class FSChat : RBase
    {
       /// <summary>
        /// Deletes the Chat Session data - this is for testing purpose
        /// </summary>
        public void DeleteChatSessionData()
        {
            try
            {
                // No parameters are passed and the statement has no WHERE clause, so every row in
                // Session is removed; Message rows are not touched here.
                DeleteSingleRow(null, DELETE_CHAT_SESSIONS);

            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        private static readonly string DELETE_CHAT_MESSAGES = "DELETE FROM Message";
        private static readonly string DELETE_CHAT_SESSIONS = "DELETE FROM Session";
    }
}
