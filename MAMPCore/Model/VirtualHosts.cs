namespace MAMPCore.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Threading;

    /// <summary>
    /// One virtual host, as the hosts data file (Constants.servicesbindataHostsCollection) carries it.
    /// </summary>
    public class VirtualHosts
    {
        /// <summary>
        /// NginxConfigurator never writes a server for the host with id 1. Localhost gets its own
        /// default server from the configured document root instead.
        /// </summary>
        public int id { get; set; }
        public string servername { get; set; }
        public string documentroot { get; set; }
        public string phpversion { get; set; }
        /// <summary>Whether the host is published through Bonjour.</summary>
        public bool bonjour { get; set; }

        /// <summary>The dynamic-DNS provider that keeps the host's record (DNSProviders.id); 0 for none.</summary>
        public int dnsprovider { get; set; }

        // Stored with the host: its address and port, Apache directory options and their texts,
        // nginx options, SSL, the remote (publish) account, cloud copy, group tree (GroupType,
        // ParentGUID) and its aliases, databases and installed extras.
        public bool AccessSSLHostOnHttp { get; set; }
        /// <summary>
        /// Written into ssl_certificate with forward slashes. When null, the path is left empty.
        /// </summary>
        public string certificatefilename { get; set; }
        public string certificatekeyfilename { get; set; }
        public string cityssltext { get; set; }
        public string cloudFileId { get; set; }
        public string cloudFileRev { get; set; }
        public int cloudFileSizeExt { get; set; }
        public DateTime cloudLastLoadDateTime { get; set; }
        public string cloudLastSave { get; set; }
        public DateTime cloudLastSaveDateTime { get; set; }
        public string ContentHash { get; set; }
        public string countrycodetext { get; set; }
        public string directory { get; set; }
        public int DirectoryAllow { get; set; }
        public bool DirectoryAllowOverride { get; set; }
        public string DirectoryAllowOverrideText { get; set; }
        public string DirectoryAllowText { get; set; }
        public string DirectoryIndex { get; set; }
        public int DirectoryOrder { get; set; }
        public string DirectoryOrderText { get; set; }
        public string EditorDocumentRoot { get; set; }
        public bool EditorDocumentRootSelected { get; set; }
        public string emailssltext { get; set; }
        public bool ExecCGI { get; set; }
        public bool FollowSymLinks { get; set; }
        public int GroupType { get; set; }
        public string GUID { get; set; }
        public string hostdirectorysettingstext { get; set; }
        public string hostgeneralsettingstext { get; set; }
        public string hostip { get; set; }
        public string hostname { get; set; }
        public bool Includes { get; set; }
        public bool IncludesNOEXEC { get; set; }
        public bool Indexes { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so a new host can be added to at once. The
        /// same goes for the databases and aliases below.
        /// </summary>
        public ICollection<PackageInstalled> installedPackages { get; set; } = new List<PackageInstalled>();
        public string ipport { get; set; }
        public bool IsOnlyAllowTLS { get; set; }
        public bool IsSSLCertificateChainFile { get; set; }
        public bool localnameresolution { get; set; }
        public bool MultiViews { get; set; }
        public string NginxAdditionalParameters { get; set; }
        public bool NginxAllow { get; set; }
        public string NginxAllowText { get; set; }
        public bool NginxAutoIndex { get; set; }
        public string NginxCustom { get; set; }
        public bool NginxDeny { get; set; }
        public string NginxDenyText { get; set; }
        public string NginxDirectoryIndex { get; set; }
        /// <summary>
        /// Only hosts with this set get an nginx server, unless the configurator is built with
        /// allHosts.
        /// </summary>
        public bool nginxserver { get; set; }
        public string NginxTryFiles { get; set; }
        public string organisationtext { get; set; }
        public string ParentGUID { get; set; }
        public string pathtosslcert { get; set; }
        public int phpVersionId { get; set; }
        public int protocolType { get; set; }
        public string publicUrl { get; set; }
        public bool remoteEnable { get; set; }
        public string remoteMySQLDBhost { get; set; }
        public string remoteMySQLDBname { get; set; }
        public string remoteMySqlPassword { get; set; }
        public string remoteMySqlUsername { get; set; }
        public string remotePassword { get; set; }
        public string remotePath { get; set; }
        public int remotePort { get; set; }
        public string remoteServer { get; set; }
        public string remoteUsername { get; set; }
        public string ServerAdmin { get; set; }
        public string SSLCertificateChainFile { get; set; }
        /// <summary>
        /// Gives a second, SSL server only when AppSettings.NginxSSLport is above 0.
        /// </summary>
        public bool sslenabled { get; set; }
        public string statetext { get; set; }
        public bool SymLinksIfOwnerMatch { get; set; }
        public ICollection<Databases> VirtualHostDatabases { get; set; } = new List<Databases>();
        /// <summary>
        /// Each serveralias follows servername on the nginx server_name line. A null collection
        /// counts as no aliases.
        /// </summary>
        public ICollection<VirtualHostServerAlias> VirtualHostServerAliases { get; set; } = new List<VirtualHostServerAlias>();
        public bool xipio { get; set; }
        public string XipIoPath { get; set; }
        public bool zeroconf { get; set; }

        // State of the views, not stored.
        [NotMapped]
        public CancellationTokenSource CancelTokenSource { get; set; }
        [NotMapped]
        public ObservableCollection<VirtualHosts> Children { get; set; } = new ObservableCollection<VirtualHosts>();
        [NotMapped]
        public bool CloudNameChange { get; set; }
        [NotMapped]
        public string CloudNameForChangedHost { get; set; }
        [NotMapped]
        public int CloudProgress { get; set; }
        [NotMapped]
        public int CloudProgressMax { get; set; }
        [NotMapped]
        public string CloudWorkingMessage { get; set; }
        [NotMapped]
        public bool IsCloudProgress { get; set; }
        [NotMapped]
        public bool IsCloudWorking { get; set; }
        [NotMapped]
        public bool IsSnapshotRunning { get; set; }
        [NotMapped]
        public bool LocalServerNameChanged { get; set; }
        [NotMapped]
        public bool ServersNotRestarted { get; set; }

        /// <summary>The kinds of entries of the host tree.</summary>
        public enum VirtualHostType { host, vhwithgroup, vhwithoutgroup }

        /// <summary>The user was told about a change of the host's file on the cloud.</summary>
        [NotMapped]
        public bool CloudHostNotified { get; set; }
    }
}
