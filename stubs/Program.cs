// Starts the stand-ins for what can't be had here: the remote APIs (ApiStandIn) as an HTTPS proxy on
// 127.0.0.1:8443 with the data of applications.json, and the SMTP server netDumbster on 127.0.0.1:2525.
// Each mail that arrives is printed with its subject and decoded body.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using netDumbster.smtp;

namespace stubs
{
    class Program
    {
        static async Task Main(string[] args)
        {
            ApiStandIn api = new ApiStandIn(Path.Combine(AppContext.BaseDirectory, "applications.json"), "standin.pem");
            api.Start(8443);
            SimpleSmtpServer smtp = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(2525).Build();
            smtp.MessageReceived += (sender, e) =>
            {
                MimeMessage mail = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(e.Message.Data)));
                Console.WriteLine("Mail \"{0}\":\n{1}", mail.Subject, mail.HtmlBody ?? mail.TextBody);
            };
            Console.WriteLine("API stand-in: HTTPS_PROXY=http://127.0.0.1:8443 SSL_CERT_FILE={0}; SMTP: 127.0.0.1:2525",
                Path.GetFullPath("standin.pem"));
            await Task.Delay(Timeout.Infinite);
        }
    }
}
