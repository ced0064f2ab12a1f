using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;

namespace GalsaRel.Utils.Mail
{
    /// <summary>
    /// Applies the config's system.net/mailSettings/smtp delivery method and pickup folder to a client:
    /// Mono's SmtpClient reads only the host, port and sender from the config.
    /// </summary>
    public static class SmtpSettings
    {
        public static SmtpClient Apply(SmtpClient client)
        {
            SmtpSection smtp = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
            if (smtp != null && smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
                Directory.CreateDirectory(client.PickupDirectoryLocation);
            }
            return client;
        }
    }
}
