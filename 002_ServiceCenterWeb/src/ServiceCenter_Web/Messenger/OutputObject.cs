/*
 * Pairs a response status object with an arbitrary data payload.
 */
namespace ServiceCenter_Web.Messenger
{
    public class OutputObject
    {
        public Messenger.ResponseObject Response { get; set; }
        public object Data { get; set; }


    }
}
