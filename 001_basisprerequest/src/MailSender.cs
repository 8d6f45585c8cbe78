/*
 * Emails an HTML table of the given applications, one row per item, over SMTP configured by
 * MailSettings; an empty list sends nothing. The SMTP client and the message are disposed when the
 * send completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Net;

namespace basis.prerequest
{
    public class MailSender
    {
        public static async Task SendAlert(MailSettings settings, List<BiaPreapplicationItem> items)
        {
            // Guards against an empty alert; Program also checks the count before calling.
            if (items.Count > 0)
            {
                // Header row; its columns must stay in the same order as the cells appended for
                // each item below.
                string message = "<table cellpadding=\"3\"><tr style=\"font-weight: bold; background-color: lightgray\"><td>id</td><td>Дата</td><td>Статус</td><td>Фамилия</td>"
                           + "<td>Имя</td><td>Отчество</td><td>Категория</td><td>Телефон</td></tr>";
                foreach (BiaPreapplicationItem i in items)
                {
                    // Text fields are HTML-encoded so markup in applicant data cannot break the
                    // table, and null fields become empty cells. The date uses the current
                    // culture's default format, not the JSON format.
                    message += "<tr><td>" + i.id + "</td><td>" + WebUtility.HtmlEncode(i.creationDate.ToString())
                       + "</td><td>" + WebUtility.HtmlEncode(i.status) + "</td><td>" + WebUtility.HtmlEncode(i.surname) + "</td><td>" + WebUtility.HtmlEncode(i.name)
                        + "</td><td>" + WebUtility.HtmlEncode(i.middleName) + "</td><td>" + WebUtility.HtmlEncode(i.applicantType) + "</td><td>"
                        + WebUtility.HtmlEncode(i.phoneNumber) + "</td></tr>";
                }
                message += "</table>";

                // Настройки SMTP
                using SmtpClient Smtp = new SmtpClient(settings.Host, settings.Port)
                {
                    Credentials = new NetworkCredential(userName: settings.Login, password: settings.Password),
                    EnableSsl = settings.Ssl
                };

                //Формирование письма
                using MailMessage Message = new MailMessage()
                {
                    IsBodyHtml = true,
                    From = new MailAddress(settings.From),
                    To = { new MailAddress(settings.To) },
                    Subject = settings.Subject,
                    Body = message
                };
                // Any SMTP failure propagates to Main before biaId.txt is updated.
                await Smtp.SendMailAsync(Message);
            }
        }
    }
}
