/*
 * SMTP connection, credentials and envelope fields, deserialized from appsettings.smtp.json; From
 * and To each hold a single address.
 */
using System.Text.Json.Serialization;

namespace basis.prerequest
{
    public class MailSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool Ssl { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
    }
}
