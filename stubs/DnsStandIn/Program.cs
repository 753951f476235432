// Stand-in for the outside servers of the dynamic-DNS service (004_MAMPDNSService): the page that
// tells a caller its public address, and the update endpoints of the four dynamic-DNS providers.
// One small HTTP server on 127.0.0.1; the service reaches it through http_proxy, so the request
// line carries the address the code names and the server answers by its host and path:
//   /nic/update        the dyndns2 protocol (DynDNS, No-IP, DNS-O-Matic): good / nochg / badauth
//   /dyn/generic.php   easyDNS's: NOERROR / NOACCESS
//   anything else      the address page: "Current IP Address: <the caller's address>"
// Start: mono DnsStandIn.exe [PORT [DIR]] (PORT 0 or none: a free port). It prints
// "listening on PORT". DIR holds accounts.txt ("UPDATEHOST USER PASSWORD" a line, e.g.
// "members.dyndns.org alice secret"), records.txt (each host's address per update host, kept
// across starts) and requests.log (each request and its answer).
namespace DnsStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public static class Program
    {
        private static string dir;
        private static readonly object sync = new object();
        private static readonly Dictionary<string, string> records = new Dictionary<string, string>();

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            dir = args.Length > 1 ? args[1] : Directory.GetCurrentDirectory();
            Directory.CreateDirectory(dir);
            foreach (var line in ReadLines("records.txt"))
            {
                records[line[0] + " " + line[1]] = line[2];
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static IEnumerable<string[]> ReadLines(string name)
        {
            var path = Path.Combine(dir, name);
            if (!File.Exists(path))
            {
                return new string[0][];
            }
            return File.ReadAllLines(path).Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length >= 3).ToArray();
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var requestLine = reader.ReadLine() ?? string.Empty;
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string header;
                    while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                    {
                        int colon = header.IndexOf(':');
                        if (colon > 0)
                        {
                            headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
                        }
                    }
                    var target = requestLine.Split(' ').Length > 1 ? requestLine.Split(' ')[1] : "/";
                    headers.TryGetValue("Host", out var hostHeader);
                    var uri = new Uri(target.StartsWith("http://") ? target : "http://" + (hostHeader ?? "localhost") + target);
                    var caller = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    headers.TryGetValue("Authorization", out var authorization);

                    int status;
                    string body;
                    if (uri.AbsolutePath == "/nic/update" || uri.AbsolutePath == "/dyn/generic.php")
                    {
                        body = Update(uri, caller, authorization, uri.AbsolutePath == "/dyn/generic.php", out status);
                    }
                    else
                    {
                        status = 200;
                        body = "<html><head><title>Current IP Check</title></head><body>Current IP Address: " + caller + "</body></html>";
                        Log(uri.Host + " address " + caller);
                    }
                    var bytes = Encoding.UTF8.GetBytes(body);
                    var head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Unauthorized") + "\r\n" +
                               (status == 401 ? "WWW-Authenticate: Basic realm=\"update\"\r\n" : string.Empty) +
                               "Content-Type: " + (body.StartsWith("<") ? "text/html" : "text/plain") + "\r\n" +
                               "Content-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
                    var headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Checks the account against accounts.txt for the update host, then keeps the address.
        /// </summary>
        private static string Update(Uri uri, string caller, string authorization, bool easy, out int status)
        {
            var query = uri.Query.TrimStart('?').Split('&').Where(p => p.Contains("="))
                .ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => Uri.UnescapeDataString(p.Substring(p.IndexOf('=') + 1)));
            query.TryGetValue("hostname", out var hostname);
            query.TryGetValue("myip", out var ip);
            ip = string.IsNullOrEmpty(ip) ? caller : ip;
            status = 200;

            string user = null, password = null;
            if (authorization != null && authorization.StartsWith("Basic "))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)));
                int colon = pair.IndexOf(':');
                if (colon >= 0)
                {
                    user = pair.Substring(0, colon);
                    password = pair.Substring(colon + 1);
                }
            }

            string answer;
            lock (sync)
            {
                if (user == null)
                {
                    status = 401;
                    answer = easy ? "NOACCESS" : "badauth";
                }
                else if (!ReadLines("accounts.txt").Any(a => a[0] == uri.Host && a[1] == user && a[2] == password))
                {
                    answer = easy ? "NOACCESS" : "badauth";
                }
                else if (string.IsNullOrEmpty(hostname))
                {
                    answer = easy ? "ILLEGAL INPUT" : "notfqdn";
                }
                else
                {
                    var key = uri.Host + " " + hostname;
                    bool same = records.TryGetValue(key, out var old) && old == ip;
                    records[key] = ip;
                    File.WriteAllLines(Path.Combine(dir, "records.txt"), records.Select(r => r.Key + " " + r.Value));
                    answer = easy ? "NOERROR" : (same ? "nochg " : "good ") + ip;
                }
                Log(uri.Host + " update " + (hostname ?? "-") + " " + ip + " " + (user ?? "-") + " " + answer);
            }
            return answer;
        }

        private static void Log(string line)
        {
            lock (sync)
            {
                File.AppendAllText(Path.Combine(dir, "requests.log"), DateTime.Now.ToString("s") + " " + line + "\n");
            }
        }
    }
}
