/*
 * Plain user record; fullName is stored on its own, not built from the two name parts.
 */
namespace ServiceCenter_Web.appCode.types
{
    public class UserType
    {
        public int userID { get; set; }
        public string firstName { get; set; }
        public string lastName{ get; set; }
        public string fullName{ get; set; }
    }
}
