/*
 * Plain holder for one carrier, as built by Common.GetMobileCarriers.
 */
namespace ServiceCenter_Web
{
    public class MobileProviderDS
    {
        public int ProviderID { get; set; }
        public string ProviderName { get; set; }
        public string ProviderSyntax { get; set; }
    }
}
