/*
 * Carries a numeric error code alongside its error message text.
 */
namespace ServiceCenter_Web.Messenger
{
    public class ResponseObject
    {
        public int ErrorValue { get; set; }
        public string Error { get; set; }
    }
}
