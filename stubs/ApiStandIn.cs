// Stand-in for the remote pre-application APIs (api.applications.example, auth2.certcenter.example and
// apinew.certcenter.example), which can't be reached from here. It is an HTTPS proxy on 127.0.0.1 that
// answers CONNECT for those three hosts itself, with a self-signed certificate written as PEM, and serves
// their calls from a data file of accounts and applications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace stubs
{
    public class ApiStandIn
    {
        static readonly string[] Hosts = { "api.applications.example", "auth2.certcenter.example", "apinew.certcenter.example" };

        readonly JsonArray accounts;
        readonly List<JsonObject> applications;
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly X509Certificate2 certificate;
        TcpListener listener;

        /// <summary>
        /// Reads the accounts and applications from dataFile and writes the new certificate to pemFile.
        /// </summary>
        public ApiStandIn(string dataFile, string pemFile)
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(dataFile));
            accounts = data["accounts"].AsArray();
            applications = data["applications"].AsArray().Select(a => a.AsObject()).ToList();

            CertificateRequest request = new CertificateRequest("CN=" + Hosts[0], RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            foreach (string host in Hosts)
            {
                names.AddDnsName(host);
            }
            request.CertificateExtensions.Add(names.Build());
            certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            File.WriteAllText(pemFile, certificate.ExportCertificatePem());
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = Accept();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        async Task Accept()
        {
            while (true)
            {
                _ = Serve(await listener.AcceptTcpClientAsync());
            }
        }

        /// <summary>
        /// One tunnel, one request: CONNECT, TLS, then a single HTTP/1.1 request answered with JSON.
        /// </summary>
        async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream network = client.GetStream();
                    string[] connect = (await ReadHead(network))[0].Split(' ');
                    string host = connect[1].Split(':')[0];
                    if (connect[0] != "CONNECT" || !Hosts.Contains(host))
                    {
                        await network.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n"));
                        return;
                    }
                    await network.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));

                    using (SslStream ssl = new SslStream(network))
                    {
                        await ssl.AuthenticateAsServerAsync(certificate);
                        List<string> head = await ReadHead(ssl);
                        string[] requestLine = head[0].Split(' ');
                        Dictionary<string, string> headers = head.Skip(1)
                            .Select(h => h.Split(':', 2))
                            .ToDictionary(h => h[0].Trim(), h => h[1].Trim(), StringComparer.OrdinalIgnoreCase);
                        byte[] body = new byte[headers.TryGetValue("Content-Length", out string length) ? int.Parse(length) : 0];
                        await ssl.ReadExactlyAsync(body);
                        headers.TryGetValue("Authorization", out string authorization);

                        (HttpStatusCode status, JsonNode answer) = Answer(host, requestLine[0], requestLine[1], authorization,
                            body.Length > 0 ? JsonNode.Parse(body) : null);
                        Console.WriteLine("{0} {1}{2} -> {3}", requestLine[0], host, requestLine[1], (int)status);
                        byte[] content = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "");
                        await ssl.WriteAsync(Encoding.ASCII.GetBytes(String.Format(
                            "HTTP/1.1 {0} {1}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                            (int)status, status, content.Length)));
                        await ssl.WriteAsync(content);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("stand-in: {0}", e.Message);
                }
            }
        }

        (HttpStatusCode, JsonNode) Answer(string host, string method, string path, string authorization, JsonNode body)
        {
            string[] parts = path.Split('/');
            bool login = method == "POST" && (host == Hosts[0] && path == "/api/preapplication/individual/login"
                || host == Hosts[1] && path == "/api/auth/login");
            bool search = method == "POST" && host == Hosts[0] && path == "/api/preapplication/individual/searchApplications";
            bool internalList = method == "GET" && host == Hosts[2] && parts.Length == 5 && parts[2] == "InternalPreApplication";

            if (login)
            {
                return Login((string)body?["login"], (string)body?["password"]);
            }
            if (!search && !internalList)
            {
                return (HttpStatusCode.NotFound, null);
            }
            bool issued;
            lock (tokens)
            {
                issued = authorization != null && authorization.StartsWith("Bearer ") && tokens.Contains(authorization.Substring(7));
            }
            if (!issued)
            {
                return (HttpStatusCode.Unauthorized, null);
            }
            if (search)
            {
                int page = (int)body["pageNum"];
                return (HttpStatusCode.OK, Page((string)body["sortField"], (string)body["sortOrder"] == "desc", (int)body["size"], page, page));
            }
            // The certcenter list counts pages from 1 and is always newest first.
            int number = int.Parse(parts[4]);
            return (HttpStatusCode.OK, Page("creationDate", true, int.Parse(parts[3]), number - 1, number));
        }

        (HttpStatusCode, JsonNode) Login(string login, string password)
        {
            if (!accounts.Any(a => (string)a["login"] == login && (string)a["password"] == password))
            {
                return (HttpStatusCode.Unauthorized, null);
            }
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            lock (tokens)
            {
                tokens.Add(token);
            }
            return (HttpStatusCode.OK, new JsonObject
            {
                ["access_token"] = token,
                ["refresh_token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
                ["expires_in"] = 3600,
                ["is_temporary_password"] = false
            });
        }

        /// <summary>
        /// Sorts the applications by field and returns page index (from 0) of the given size.
        /// </summary>
        JsonObject Page(string field, bool descending, int size, int index, int currentPage)
        {
            List<JsonObject> sorted = applications.OrderBy(a => a[field], Comparer<JsonNode>.Create(Compare)).ToList();
            if (descending)
            {
                sorted.Reverse();
            }
            return new JsonObject
            {
                ["currentPage"] = currentPage,
                ["totalPages"] = (sorted.Count + size - 1) / size,
                ["preapplicationList"] = new JsonArray(sorted.Skip(index * size).Take(size).Select(a => a.DeepClone()).ToArray())
            };
        }

        /// <summary>
        /// Nulls first, numbers by value, anything else (ISO dates included) by its text.
        /// </summary>
        static int Compare(JsonNode a, JsonNode b)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            if (a.GetValueKind() == JsonValueKind.Number && b.GetValueKind() == JsonValueKind.Number)
            {
                return a.GetValue<decimal>().CompareTo(b.GetValue<decimal>());
            }
            return String.CompareOrdinal(a.ToString(), b.ToString());
        }

        /// <summary>
        /// Reads the lines of a request head up to the empty line, a byte at a time so nothing after it is taken.
        /// </summary>
        static async Task<List<string>> ReadHead(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            byte[] one = new byte[1];
            while (bytes.Count < 4 || bytes[^4] != '\r' || bytes[^3] != '\n' || bytes[^2] != '\r' || bytes[^1] != '\n')
            {
                await stream.ReadExactlyAsync(one);
                bytes.Add(one[0]);
            }
            return Encoding.ASCII.GetString(bytes.ToArray(), 0, bytes.Count - 4).Split("\r\n").ToList();
        }
    }
}
