/*
 * Runs the programs 001_basisprerequest and 002_basisprerequest through dotnet and checks the mail
 * they send and the last id they store. Each test gets its own ApiStandIn, fed from testdata.json
 * with a fresh certificate in a temp PEM file, and its own netDumbster server. Run hands the child
 * process the proxy port and that PEM through HTTPS_PROXY and SSL_CERT_FILE, along with any
 * overrides a test passes. Mails reads back what the SMTP server received, and the assertions
 * expect applications 101 to 105, newest first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using netDumbster.smtp;
using stubs;
using Xunit;

namespace basis.prerequest.tests
{
    /// <summary>
    /// Runs each built program as its own process, as a user runs it, against the API stand-in and
    /// netDumbster. The tests of one class run one after another: 002 keeps its id file beside its exe.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        // tests/bin/<configuration>/net10.0
        static readonly DirectoryInfo Output = new DirectoryInfo(AppContext.BaseDirectory);
        /// <summary>
        /// GetTempFileName creates an empty file, which the ApiStandIn constructor overwrites with
        /// the certificate and Dispose deletes.
        /// </summary>
        readonly string pem = Path.GetTempFileName();
        readonly ApiStandIn api;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own free port,
        /// certificate and SMTP server, and Mails sees only that test's mail.
        /// </summary>
        readonly int proxyPort;
        /// <summary>
        /// The random port is read back through smtp.Configuration.Port wherever a program needs
        /// it.
        /// </summary>
        readonly SimpleSmtpServer smtp = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();

        public ProgramTests()
        {
            api = new ApiStandIn(Path.Combine(Output.FullName, "testdata.json"), pem);
            proxyPort = api.Start(0);
        }

        public void Dispose()
        {
            api.Stop();
            smtp.Stop();
            File.Delete(pem);
        }

        [Fact]
        public void Program001MailsTheNewerApplicationsAsHtmlTableOnce()
        {
            // A port with no listener makes the first run's mail fail.
            string folder = Settings001("demo", ClosedPort());
            // With 102 stored, only 103, 104 and 105 count as newer.
            File.WriteAllText(Path.Combine(folder, "biaId.txt"), "102");

            // The mail server can't be reached: the applications are left for the next run.
            Run("001_basisprerequest", folder);
            // Rewrites the settings in the same folder, so only the SMTP port changes between
            // runs.
            Settings001("demo", smtp.Configuration.Port, folder);
            // The second run sends the applications the first run could not. The third finds
            // nothing newer than 105, which Assert.Single confirms by allowing one mail.
            Run("001_basisprerequest", folder);
            Run("001_basisprerequest", folder);

            string mail = Assert.Single(Mails());
            // The regex takes the first cell of each row, so this checks both which ids were
            // mailed and their newest-first order.
            Assert.Equal(new[] { "105", "104", "103" }, Regex.Matches(mail, "<tr><td>(\\d+)</td>").Select(m => m.Groups[1].Value));
            // The applicant text must arrive HTML-escaped: & as &amp; and the angle brackets as
            // &lt; and &gt;.
            Assert.Contains("<td>Петров &amp; &lt;Сын&gt;</td>", mail);
            Assert.Equal("105", File.ReadAllText(Path.Combine(folder, "biaId.txt")));
        }

        [Fact]
        public void Program001WithNoStoredIdMailsEveryPage()
        {
            // A new temp folder has no biaId.txt, so every application counts as new.
            string folder = Settings001("demo", smtp.Configuration.Port);

            Run("001_basisprerequest", folder);

            string mail = Assert.Single(Mails());
            // With Pagesize 2, the five applications span three pages (2 + 2 + 1), and all must
            // appear.
            Assert.Equal(new[] { "105", "104", "103", "102", "101" }, Regex.Matches(mail, "<tr><td>(\\d+)</td>").Select(m => m.Groups[1].Value));
            Assert.Equal("105", File.ReadAllText(Path.Combine(folder, "biaId.txt")));
        }

        [Fact]
        public void Program001WithAWrongPasswordMailsNothingAndKeepsNoId()
        {
            string folder = Settings001("wrong", smtp.Configuration.Port);

            Run("001_basisprerequest", folder);

            Assert.Empty(Mails());
            // A failed login must not create an id file.
            Assert.False(File.Exists(Path.Combine(folder, "biaId.txt")));
        }

        [Fact]
        public void Program002MailsTheNewerApplicationsAsTextOnce()
        {
            // This program runs with its own build output folder as the working directory.
            string folder = OutputOf("002_basisprerequest");
            // The program names it "{folder}\id": on Linux a file called \id in its folder.
            string idFile = Path.Combine(folder, "\\id");
            File.WriteAllText(idFile, "102");

            // The mail server can't be reached: the applications are left for the next run. Pages
            // of two: the applications after the first page are mailed too.
            Run("002_basisprerequest", folder, "mail__Port", ClosedPort().ToString(), "api__Pagesize", "2");
            Run("002_basisprerequest", folder, "mail__Port", smtp.Configuration.Port.ToString(), "api__Pagesize", "2");
            // The third run has nothing newer than the stored 105, so it sends no second mail.
            Run("002_basisprerequest", folder, "mail__Port", smtp.Configuration.Port.ToString(), "api__Pagesize", "2");

            string mail = Assert.Single(Mails());
            // Blank lines are dropped and trailing spaces trimmed before comparing, so row 104
            // must match with only its id and date.
            Assert.Equal(new[]
            {
                "Поступили новые предзаявки:",
                "105  07.11.2026 18:02  Петров & <Сын> Пётр  +79990000105  Физическое лицо",
                "104  06.11.2026 09:15",
                "103  05.11.2026 14:20  Иванова Мария Сергеевна  +79990000103  Индивидуальный предприниматель"
            }, mail.Split('\n').Select(line => line.TrimEnd()).Where(line => line != ""));
            Assert.Equal("105", File.ReadAllText(idFile));
        }

        [Fact]
        public void Program002WithAWrongPasswordFailsAndMailsNothing()
        {
            // The password override is passed the same way as the port, as an environment name and
            // value pair.
            string output = Run("002_basisprerequest", OutputOf("002_basisprerequest"),
                "mail__Port", smtp.Configuration.Port.ToString(), "api__Password", "wrong");

            // The text comes from the child's standard output, which Run captures.
            Assert.Contains("FAILED: Unauthorized", output);
            Assert.Empty(Mails());
        }

        string Settings001(string password, int port, string folder = null)
        {
            // Without a folder, a new temp directory is made. Passing one rewrites both files in
            // place.
            folder ??= Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "appsettings.json"),
                "{\"Login\": \"demo\", \"Password\": \"" + password + "\", \"Pagesize\": 2}");
            File.WriteAllText(Path.Combine(folder, "appsettings.smtp.json"),
                "{\"Host\": \"127.0.0.1\", \"Port\": " + port + ", \"Ssl\": false, \"Login\": \"\", \"Password\": \"\", "
                + "\"From\": \"robot@example.com\", \"To\": \"manager@example.com\", \"Subject\": \"Новые предзаявки\"}");
            return folder;
        }

        /// <summary>
        /// A port of this machine that nothing listens on.
        /// </summary>
        static int ClosedPort()
        {
            // Port 0 makes the system pick a free port. Stopping the listener leaves it closed,
            // though only as long as nothing else takes it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string OutputOf(string project)
        {
            // For Output tests/bin/Debug/net10.0, the four Parents reach the folder holding tests,
            // which gives <that folder>/002_basisprerequest/bin/Debug/net10.0.
            return Path.Combine(Output.Parent.Parent.Parent.Parent.FullName, project, "bin", Output.Parent.Name, Output.Name);
        }

        /// <summary>
        /// Runs the program with the proxy settings and the given pairs of environment names and values;
        /// returns what it printed.
        /// </summary>
        string Run(string project, string folder, params string[] environment)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(OutputOf(project), project + ".dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true
            };
            start.Environment["HTTPS_PROXY"] = "http://127.0.0.1:" + proxyPort;
            start.Environment["SSL_CERT_FILE"] = pem;
            // Arguments are read as name/value pairs; an odd count makes environment[i + 1] throw.
            for (int i = 0; i < environment.Length; i += 2)
            {
                start.Environment[environment[i]] = environment[i + 1];
            }
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a child that fills the pipe
                // buffer cannot block while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        string[] Mails()
        {
            // Each raw message is parsed with MimeKit. The HTML body is used when there is one
            // (program 001), otherwise the text body (program 002).
            return smtp.ReceivedEmail
                .Select(m => MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(m.Data))))
                .Select(m => m.HtmlBody ?? m.TextBody)
                .ToArray();
        }
    }
}
