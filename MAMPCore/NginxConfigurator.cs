namespace MAMPCore.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using MAMPCore.Model;

    /// <summary>
    /// The servers of nginx.conf: localhost and each nginx host, with PHP passed to the FastCGI port
    /// of the host's PHP version (the port map of PHPSettings.GetNginxPortConfigurations, whose
    /// ports the nginx service starts php-cgi on).
    /// </summary>
    public class NginxConfigurator
    {
        /// <summary>
        /// php-cgi rejects requests without REDIRECT_STATUS while its cgi.force_redirect option is
        /// on, hence the fixed 200. "if_not_empty" makes nginx leave HTTPS out on plain
        /// connections.
        /// </summary>
        private const string fastcgiParams =
            "            fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;\n" +
            "            fastcgi_param SCRIPT_NAME $fastcgi_script_name;\n" +
            "            fastcgi_param QUERY_STRING $query_string;\n" +
            "            fastcgi_param REQUEST_METHOD $request_method;\n" +
            "            fastcgi_param CONTENT_TYPE $content_type;\n" +
            "            fastcgi_param CONTENT_LENGTH $content_length;\n" +
            "            fastcgi_param REQUEST_URI $request_uri;\n" +
            "            fastcgi_param DOCUMENT_ROOT $document_root;\n" +
            "            fastcgi_param SERVER_PROTOCOL $server_protocol;\n" +
            "            fastcgi_param SERVER_NAME $server_name;\n" +
            "            fastcgi_param SERVER_PORT $server_port;\n" +
            "            fastcgi_param REMOTE_ADDR $remote_addr;\n" +
            "            fastcgi_param HTTPS $https if_not_empty;\n" +
            "            fastcgi_param REDIRECT_STATUS 200;\n";

        private readonly AppSettings settings;
        private readonly VirtualHostController hostController;
        private readonly string basePath;
        private readonly bool allHosts;
        private readonly bool listenLocalOnly;
        private readonly string phpVersion;
        private readonly string localhostDocumentRoot;
        private readonly Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> ports;

        /// <param name="allHosts">every host gets a server, not only the nginx hosts</param>
        /// <param name="listenLocalOnly">hosts without an address listen on 127.0.0.1 only</param>
        /// <param name="phpVersions">the installed PHP versions</param>
        /// <param name="phpVersion">the default PHP version, which localhost runs</param>
        public NginxConfigurator(AppSettings settings, VirtualHostController hostController, string basePath, bool allHosts, bool listenLocalOnly,
            List<string> phpVersions, string phpVersion, string localhostDocumentRoot, Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> ports)
        {
            this.settings = settings;
            this.hostController = hostController;
            this.basePath = FileManager.FixPathIfNotFinishedWithSlash(basePath);
            this.allHosts = allHosts;
            this.listenLocalOnly = listenLocalOnly;
            // A default version that is not installed falls back to the last installed one.
            // Example: "7.4" against ["7.2","8.0"] gives "8.0". An empty list keeps the given
            // version.
            this.phpVersion = phpVersions.Contains(phpVersion) || phpVersions.Count == 0 ? phpVersion : phpVersions.Last();
            this.localhostDocumentRoot = localhostDocumentRoot;
            this.ports = ports;
        }

        /// <summary>
        /// The template with its servers and log folder filled in.
        /// </summary>
        public string GenerateHostsSection(string template)
        {
            var sb = new StringBuilder();
            int port = settings.NginxPort > 0 ? settings.NginxPort : 80;
            var localhost = new VirtualHosts { servername = "localhost", documentroot = localhostDocumentRoot };
            // Localhost comes first as default_server, so requests whose name matches no host
            // reach it.
            AppendServer(sb, localhost, port, PortOf(phpVersion), false, " default_server");
            foreach (var portPair in ports)
            {
                foreach (VirtualHosts host in portPair.Value.Values.SelectMany(v => v))
                {
                    // A host is written under every port whose version lists hold it, using that
                    // port as its FastCGI target.
                    if (host.id == 1 || !(host.nginxserver || allHosts))
                    {
                        continue;
                    }
                    AppendServer(sb, host, port, portPair.Key, false, string.Empty);
                    if (host.sslenabled && settings.NginxSSLport > 0)
                    {
                        AppendServer(sb, host, settings.NginxSSLport, portPair.Key, true, string.Empty);
                    }
                }
            }
            // Both placeholders must stay in the template; a missing one is simply left
            // unreplaced.
            return template.Replace("MAMPPRO_servers_MAMPPRO", sb.ToString())
                .Replace("MAMPPRO_logsdir_MAMPPRO", FileManager.ChangeBackSlashToSlash(basePath + "logs"));
        }

        /// <summary>
        /// The FastCGI port of a PHP version; that of the first version when it has none.
        /// </summary>
        private int PortOf(string version)
        {
            foreach (var portPair in ports)
            {
                // A null version is looked up as the empty key.
                if (portPair.Value.ContainsKey(version ?? string.Empty))
                {
                    return portPair.Key;
                }
            }
            // Dictionary enumeration order decides "first". An empty map gives 0.
            return ports.Keys.FirstOrDefault();
        }

        private void AppendServer(StringBuilder sb, VirtualHosts host, int port, int fastcgiPort, bool ssl, string listenOption)
        {
            string address = !string.IsNullOrEmpty(host.hostip) ? host.hostip + ":" : listenLocalOnly ? "127.0.0.1:" : string.Empty;
            IEnumerable<string> names = new[] { host.servername }.Concat((host.VirtualHostServerAliases ?? new List<VirtualHostServerAlias>()).Select(a => a.serveralias));
            sb.AppendLine("    server {");
            sb.AppendLine("        listen " + address + port + (ssl ? " ssl" : string.Empty) + listenOption + ";");
            sb.AppendLine("        server_name " + string.Join(" ", names) + ";");
            // The path is quoted so folders with spaces work. Backslashes become slashes for
            // nginx.
            sb.AppendLine("        root \"" + FileManager.ChangeBackSlashToSlash(host.documentroot ?? string.Empty) + "\";");
            sb.AppendLine("        index index.php index.html index.htm;");
            if (ssl)
            {
                sb.AppendLine("        ssl_certificate \"" + FileManager.ChangeBackSlashToSlash(host.certificatefilename ?? string.Empty) + "\";");
                sb.AppendLine("        ssl_certificate_key \"" + FileManager.ChangeBackSlashToSlash(host.certificatekeyfilename ?? string.Empty) + "\";");
            }
            sb.AppendLine("        location ~ \\.php$ {");
            sb.AppendLine("            fastcgi_pass 127.0.0.1:" + fastcgiPort + ";");
            sb.Append(fastcgiParams);
            sb.AppendLine("        }");
            sb.AppendLine("    }");
        }
    }
}
