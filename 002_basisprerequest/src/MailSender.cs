/*
 * Builds a plain-text UTF-8 message listing the given pre-applications, one per line, and sends it
 * over SMTP with the host, port, SSL flag and credentials from MailSettings, returning whether the
 * send succeeded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace basis.prerequest
{
    public class MailSender
    {
        /// <summary>
        /// Send failures are logged and reported as false, so the caller keeps the items for the
        /// next run.
        /// </summary>
        public static async Task<bool> SendAlert(MailSettings settings, List<BiaPreapplicationItem> items)
        {
            using MailMessage message = new MailMessage(settings.From, settings.To);
            message.SubjectEncoding = Encoding.UTF8;
            message.Subject = settings.Subject;
            message.IsBodyHtml = false;
            message.BodyEncoding = Encoding.UTF8;
            message.Body = CreateBodyFromList(items);
            using SmtpClient client = new SmtpClient(settings.Host, settings.Port);
            // An empty or missing login switches to the default credentials of the running account
            // instead of a username and password.
            if(String.IsNullOrEmpty(settings.Login))
            {
                client.UseDefaultCredentials = true;
            }
            else
            {
                client.UseDefaultCredentials = false;
                client.Credentials = new NetworkCredential(settings.Login, settings.Password);
            }
            client.EnableSsl = settings.Ssl;
            try
            {
                await client.SendMailAsync(message);
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("FAILED: {0}", ex.Message);
                return false;
            }
        }

        private static string CreateBodyFromList(List<BiaPreapplicationItem> items)
        {
            // A fixed header and a blank line come before the item lines; each item appends one
            // CRLF-terminated line.
            string message = "Поступили новые предзаявки:\r\n\r\n";
            
            foreach(BiaPreapplicationItem item in items)
            {
                // The name is surname then given name, with the middle name appended only when
                // present.
                string fullName = String.Format("{0} {1}", item.surname, item.name);

                if(!String.IsNullOrEmpty(item.middleName))
                {
                     fullName += String.Format(" {0}", item.middleName);
                }

                // Fields are separated by two spaces in the order id, creation time as
                // day.month.year hours:minutes, full name, phone, applicant type.
                message += String.Format("{0}  {1}  {2}  {3}  {4}\r\n",
                        item.id,
                        item.creationDate.ToString("dd.MM.yyyy HH:mm"),
                        fullName,
                        item.phoneNumber,
                        item.applicantType
                    );
            }

            return message;
        }
    }
}
