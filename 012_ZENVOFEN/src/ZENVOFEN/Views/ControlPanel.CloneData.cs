/*
 * Builds a separate copy of the stored configuration on a background task and keeps it in clone.
 * Several short-lived database contexts are read in turn for databases, tables, virtual hosts,
 * lookup lists and application settings. Each host is copied property by property, given its
 * packages, aliases and databases, and joined by two fixed group entries. Hosts are then nested
 * under their parents by ParentGUID. Most of the work fills clone directly on the worker thread,
 * but some steps read from the model in data, and one writes to it on the UI thread. The method
 * returns before the load finishes, so clone is complete only once the task has run to its end.
 */
using System.Collections.Generic;
using AutoMapper;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Media.Animation;
using System.Linq;
using Infrastructure.Services;
using MAMPCore.Model;
using MAMPCore;
using KellermanSoftware.CompareNetObjects;
using System.Windows.Threading;
using ZENVOFEN.Properties;


using System.Collections.Concurrent;
using System.Security.Cryptography;

using Microsoft.Win32;
using Infrastructure;
using Logger;

using System.Collections.Immutable;
using Telerik.Windows.Controls;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.Windows.Markup;
using System.Windows.Media;
using Unity;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using System.Printing;
using System.Windows.Interop;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Fills clone asynchronously and returns at once. The task returned by StartNew is not
        /// kept, so a caller has no handle to wait on it or to see an exception thrown inside the
        /// lambda.
        /// </summary>
        private void InitializeCloneDataFromDbContext()
        {
            // StartNew runs the lambda on the current task scheduler, which for a call from
            // ordinary UI code is the thread pool, so everything below runs off the UI thread
            // unless it is marshalled through Dispatcher.
            Task.Factory.StartNew(() =>
            {
                // clone is replaced before anything is loaded, so code that reads clone while the
                // task is still running sees this new, partly filled instance and not the previous
                // one. The clears that follow make each list start empty, whatever the constructor
                // put into it.
                clone = new Infrastructure.Services.Model(true);
                clone.HostsCollection.Clear();
                clone.DummyHostsCollection.Clear();
                clone.DatabasesCollection.Clear();
                clone.TablesCollection.Clear();

                // Four contexts are opened one after another in this method, and each is disposed
                // when its using block ends. Everything that needs a given context is read inside
                // that context's block.
                using (var dbm = new MAMPCore.Model.Model())
                {
                    // Select(a => a) returns each row unchanged, so this loop and the similar ones
                    // below enumerate the whole table.
                    foreach (var itemx in dbm.Databases.Select(a => a))
                    {
                        clone.DatabasesCollection.Add(itemx);
                    }

                    // These mapper rows are loaded into clone, but the per-host database join
                    // further down reads data.DatabasesMapperCollection and
                    // data.DatabasesCollection instead of these lists.
                    foreach (var item in dbm.DatabasesMapper.Select(al => al))
                    {
                        clone.DatabasesMapperCollection.Add(item);
                    }

                    foreach (var item in dbm.Tables.Select(tbl => tbl))
                    {
                        clone.TablesCollection.Add(item);
                    }

                }

                // Synthetic group host that does not come from the database. Its fixed GUID from
                // Constants lets stored hosts whose ParentGUID equals that value be nested under
                // it by the parent loop below.
                var inactivhost = new VirtualHosts
                {
                    servername = "Inactive",
                    GroupType = (int)GroupType.InactiveGroup,
                    GUID = Constants.GUIDInactiveHosts
                };
                // Second synthetic group, built the same way. A host whose ParentGUID is
                // Constants.GUIDTrashHosts ends up as a child of this entry.
                var trashHost = new VirtualHosts
                {
                    servername = "Trash",
                    GroupType = (int)GroupType.TrashGroup,
                    GUID = Constants.GUIDTrashHosts
                };

                // Second context, used for the hosts and their related rows. Every host query
                // below runs against this one context.
                using (var dbm = new MAMPCore.Model.Model())
                {

                    // Each stored host becomes a new VirtualHosts, with its properties copied one
                    // at a time. A property that is not assigned in this block keeps its default
                    // on the copy. Any property added to VirtualHosts therefore has to be copied
                    // here as well, or it is lost in the clone.
                    foreach (var hoster in dbm.VirtualHosts.Select(a => a))
                    {

                        var t = new VirtualHosts();
                        t.id = hoster.id;
                        t.hostname = hoster.hostname;
                        t.hostip = hoster.hostip;
                        t.servername = hoster.servername;
                        t.documentroot = hoster.documentroot;
                        t.localnameresolution = hoster.localnameresolution;
                        t.sslenabled = hoster.sslenabled;
                        t.phpVersionId = hoster.phpVersionId;
                        t.ipport = hoster.ipport;
                        t.dnsprovider = hoster.dnsprovider;
                        t.bonjour = hoster.bonjour;
                        t.directory = hoster.directory;
                        t.certificatefilename = hoster.certificatefilename;
                        t.certificatekeyfilename = hoster.certificatekeyfilename;
                        t.DirectoryIndex = hoster.DirectoryIndex;
                        t.ServerAdmin = hoster.ServerAdmin;
                        t.countrycodetext = hoster.countrycodetext;
                        t.statetext = hoster.statetext;
                        t.cityssltext = hoster.cityssltext;
                        t.organisationtext = hoster.organisationtext;
                        t.emailssltext = hoster.emailssltext;
                        t.pathtosslcert = hoster.pathtosslcert;
                        t.xipio = hoster.xipio;
                        t.XipIoPath = hoster.XipIoPath;
                        t.Indexes = hoster.Indexes;
                        t.Includes = hoster.Includes;
                        t.FollowSymLinks = hoster.FollowSymLinks;
                        t.SymLinksIfOwnerMatch = hoster.SymLinksIfOwnerMatch;
                        t.ExecCGI = hoster.ExecCGI;
                        t.MultiViews = hoster.MultiViews;
                        t.hostdirectorysettingstext = hoster.hostdirectorysettingstext;
                        t.hostgeneralsettingstext = hoster.hostgeneralsettingstext;
                        t.DirectoryAllow = hoster.DirectoryAllow;
                        t.DirectoryAllowText = hoster.DirectoryAllowText;
                        t.DirectoryAllowOverride = hoster.DirectoryAllowOverride;
                        t.DirectoryAllowOverrideText = hoster.DirectoryAllowOverrideText;
                        t.DirectoryOrder = hoster.DirectoryOrder;
                        t.DirectoryOrderText = hoster.DirectoryOrderText;

                        // Installed packages are matched on the numeric host id, and server
                        // aliases are matched the same way through hostid. Databases are matched
                        // on the host's GUID instead.
                        foreach (var inp in dbm.PackageInstalled.Where(al => al.virtualhostid == hoster.id))
                        {
                            t.installedPackages.Add(inp);
                        }

                        t.phpversion = hoster.phpversion;
                        t.nginxserver = hoster.nginxserver;
                        t.zeroconf = hoster.zeroconf;
                        t.NginxDirectoryIndex = hoster.NginxDirectoryIndex;
                        t.NginxAutoIndex = hoster.NginxAutoIndex;
                        t.NginxTryFiles = hoster.NginxTryFiles;
                        t.NginxCustom = hoster.NginxCustom;
                        t.NginxAllow = hoster.NginxAllow;
                        t.NginxDeny = hoster.NginxDeny;
                        t.NginxAllowText = hoster.NginxAllowText;
                        t.NginxDenyText = hoster.NginxDenyText;
                        t.NginxAdditionalParameters = hoster.NginxAdditionalParameters;
                        t.EditorDocumentRootSelected = hoster.EditorDocumentRootSelected;
                        t.EditorDocumentRoot = hoster.EditorDocumentRoot;
                        // The GUID must be copied, because the database join below and the parent
                        // nesting after the loop both match hosts by GUID.
                        t.GUID = hoster.GUID;
                        t.IsSSLCertificateChainFile = hoster.IsSSLCertificateChainFile;
                        t.SSLCertificateChainFile = hoster.SSLCertificateChainFile;
                        t.IsOnlyAllowTLS = hoster.IsOnlyAllowTLS;
                        t.cloudFileId = hoster.cloudFileId;
                        t.cloudLastSave = hoster.cloudLastSave;
                        t.cloudFileRev = hoster.cloudFileRev;
                        t.cloudFileSizeExt = hoster.cloudFileSizeExt;
                        t.cloudLastSaveDateTime = hoster.cloudLastSaveDateTime;
                        t.cloudLastLoadDateTime = hoster.cloudLastLoadDateTime;
                        t.ContentHash = hoster.ContentHash;
                        t.IncludesNOEXEC = hoster.IncludesNOEXEC;
                        t.remoteEnable = hoster.remoteEnable;
                        t.publicUrl = hoster.publicUrl;
                        t.protocolType = hoster.protocolType;
                        t.remotePort = hoster.remotePort;
                        t.remoteServer = hoster.remoteServer;
                        t.remoteUsername = hoster.remoteUsername;
                        t.remotePassword = hoster.remotePassword;
                        t.remotePath = hoster.remotePath;
                        t.remoteMySqlUsername = hoster.remoteMySqlUsername;
                        t.remoteMySqlPassword = hoster.remoteMySqlPassword;
                        t.remoteMySQLDBname = hoster.remoteMySQLDBname;
                        t.remoteMySQLDBhost = hoster.remoteMySQLDBhost;
                        // ParentGUID is copied here but only acted on once all hosts are loaded. A
                        // parent may appear later in the table than its child, so it cannot be
                        // resolved yet.
                        t.ParentGUID = hoster.ParentGUID;
                        t.GroupType = hoster.GroupType;
                        t.AccessSSLHostOnHttp = hoster.AccessSSLHostOnHttp;


                        foreach (var itemx in dbm.VirtualHostServerAlias.Where(al => al.hostid == hoster.id))
                        {
                            t.VirtualHostServerAliases.Add(itemx);
                        }

                        // Databases whose virtualhostguid equals this host's GUID. ToList reads
                        // the matching rows fully before any of them is added.
                        foreach (var x in dbm.Databases.Select(xhosts => xhosts).Where(x => x.virtualhostguid == hoster.GUID).ToList())
                        {
                            t.VirtualHostDatabases.Add(x);
                        }


                        // Second source of databases, taken from the mapper entries in data that
                        // name this host. Each entry's guid_database is looked up in
                        // data.DatabasesCollection.
                        foreach (var dbmap in data.DatabasesMapperCollection.Where(al => al.guid_virtualhost == hoster.GUID))
                        {
                            // SingleOrDefault returns null when no database has that GUID, and the
                            // entry is then skipped. It throws InvalidOperationException if two
                            // databases share the GUID.
                            var db = data.DatabasesCollection.SingleOrDefault(x => x.GUID == dbmap.guid_database);

                            if (db != null)
                            {
                                // Deduplicates by GUID. Example: database G1 has virtualhostguid
                                // equal to this host's GUID and also has a mapper row for this
                                // host. G1 is added once by the loop above, finds one existing
                                // match here, and is not added again.
                                var exist = t.VirtualHostDatabases.Where(x => x.GUID == db.GUID).ToList();
                                if (exist.Count == 0)
                                {
                                    t.VirtualHostDatabases.Add(db);
                                }
                            }


                        }


                        // Every stored host is added at top level for now. The ones that have a
                        // parent are moved under it further down.
                        clone.HostsCollection.Add(t);

                    }


                }

                // The two group entries are added after all stored hosts, so they sit last at top
                // level and are present when parents are looked up.
                clone.HostsCollection.Add(inactivhost);
                clone.HostsCollection.Add(trashHost);

                // Children are collected here and removed only after the loop. Removing them
                // inside the foreach would change HostsCollection while it is being enumerated.
                var childrenhoststoremove = new List<VirtualHosts>();

                // Every entry is checked against the full top-level list, and nothing is removed
                // during this pass, so nesting works to any depth. Example: A; B with parent A; C
                // with parent B. B goes under A and C goes under B. B and C are then removed from
                // the top level, leaving A → B → C.
                foreach (var hoster in clone.HostsCollection)
                {
                    if (!string.IsNullOrEmpty(hoster.ParentGUID))
                    {
                        // A ParentGUID that matches no host leaves that host at top level.
                        // SingleOrDefault throws if two entries share the parent's GUID.
                        var parentHost = clone.HostsCollection.SingleOrDefault(x => x.GUID == hoster.ParentGUID);
                        if (parentHost != null)
                        {
                            // The child object itself goes into the parent's Children. The removal
                            // below takes it out of the top level only, so it still appears once,
                            // under its parent.
                            parentHost.Children.Add(hoster);
                            childrenhoststoremove.Add(hoster);
                        }
                    }
                }



                // Second pass over the collected children, now that the enumeration of
                // HostsCollection has finished.
                foreach (var item in childrenhoststoremove)
                {
                    clone.HostsCollection.Remove(item);
                }

                // These lookup lists are cleared on the fresh instance before the third context
                // fills them, so each one holds exactly what the tables contain.
                clone.AssetsCollection.Clear();
                clone.PhpCacheVersions.Clear();
                clone.PhpVersions.Clear();
                clone.phpVersionsList.Clear();
                clone.DNSProvidersList.Clear();

                using (var dbm = new MAMPCore.Model.Model())
                {
                    foreach (var item in dbm.Assets.Select(a => a))
                    {
                        clone.AssetsCollection.Add(item);
                    }

                    foreach (var item in dbm.PHPCacheVersions.Select(a => a))
                    {
                        clone.PhpCacheVersions.Add(item);
                    }

                    // Each PHP version row goes into two lists, PhpVersions and phpVersionsList.
                    foreach (var item in dbm.PHPVersion.Select(b => b))
                    {
                        clone.PhpVersions.Add(item);
                        clone.phpVersionsList.Add(item);

                    }

                    foreach (var item in dbm.DNSProviders.Select(c => c))
                    {
                        clone.DNSProvidersList.Add(item);
                    }

                    foreach (var item in dbm.Databases.Select(a => a))
                    {
                        clone.DatabasesCollection.Add(item);
                    }

                    foreach (var item in dbm.Tables.Select(tbl => tbl))
                    {
                        clone.TablesCollection.Add(item);
                    }

                    // The two SMTP SSL choices are built in code with ids 1 and 2, but only their
                    // localized names are stored. SmtpSSLTypes is therefore a list of strings,
                    // with the SSL choice first and the plain-text choice second.
                    var ssl = new SMTPAuthType();
                    ssl.id = 1;
                    ssl.name = ZENVOFEN.Properties.Resources.ControlPanel_TabHostsSSL;
                    clone.SmtpSSLTypes.Add(ssl.name);
                    var plain = new SMTPAuthType();
                    plain.id = 2;
                    plain.name = ZENVOFEN.Properties.Resources.ControlPanel_SSLAuthenticationTypePlainText;
                    clone.SmtpSSLTypes.Add(plain.name);

                    // Memcache memory types and log types are lookup rows copied as they are into
                    // their two lists.
                    foreach (var item in dbm.memcacheMemoryTypes.Select(mc => mc))
                    {
                        clone.MemcacheMemoryTypesList.Add(item);
                    }

                    foreach (var item in dbm.memcacheLogTypes.Select(mc => mc))
                    {
                        clone.MemcacheLogTypesList.Add(item);
                    }
                }

                // Fourth context, used for the application settings and the Apache module table.
                using (var dbm = new MAMPCore.Model.Model())
                {
                    // All Apache module rows are read once, before the settings loop. They are
                    // used only when a settings row has no module list of its own.
                    var allApacheModules = dbm.ApacheModule24.Select(am => am).ToList();
                    //Create settings
                    foreach (var item in dbm.AppSettingsData.Select(a => a))
                    {
                        // A mapper is built for each settings row. Mapping AppSettings onto
                        // AppSettings with AutoMapper produces a new object, so appDataSettings
                        // holds a copy separate from the entity. With several rows, each pass
                        // overwrites appDataSettings and the clone properties, so the last row
                        // wins. With no rows, appDataSettings keeps its old value and the clone
                        // settings stay at their defaults.
                        appDataSettings = new MapperConfiguration(cfg =>
                            {
                                cfg.CreateMap<AppSettings, AppSettings>();

                            }

                        ).CreateMapper().Map<AppSettings, AppSettings>(item);

                        // Settings are copied one property at a time, so a setting that is not
                        // listed here does not reach clone.
                        clone.apacheport = item.apacheport;
                        clone.mysqlport = item.mysqlport;
                        clone.mysqlpassword = item.mysqlpassword;
                        clone.sslport = item.sslport;
                        clone.smtpRelayPort = item.smtpRelayPort;
                        clone.memcachePort = item.memcachePort;
                        clone.memcacheMemoryType = item.memcacheMemoryType;
                        clone.memcacheLogType = item.memcacheLogType;
                        clone.logmemcache = item.logmemcache;
                        clone.NginxRelayProxy = item.NginxRelayProxy;

                        clone.DocumentRoot = item.DocumentRoot;
                        clone.SystemStartApacheMySQL = item.SystemStartApacheMySQL;
                        clone.StartWhenMAMPStart = item.StartWhenMAMPStart;
                        clone.StopWhenMAMPStop = item.StopWhenMAMPStop;
                        clone.OpenStartPageOnMAMPStart = item.OpenStartPageOnMAMPStart;
                        clone.ClearLogsOnStartup = item.ClearLogsOnStartup;
                        clone.TrayStartOnSystemStart = item.TrayStartOnSystemStart;

                        clone.logfilesdir = item.logfilesdir;
                        clone.StartPageForMAMP = item.StartPageForMAMP;

                        clone.DynDNSUserName = item.DynDNSUserName;
                        clone.DynDnsPassword = item.DynDnsPassword;
                        clone.EasyDynDnsUsername = item.EasyDynDnsUsername;
                        clone.EasyDynDnsPassword = item.EasyDynDnsPassword;
                        clone.NoIpUsername = item.NoIpUsername;
                        clone.NoIpPassword = item.NoIpPassword;
                        clone.DnsOMaticUsername = item.DnsOMaticUsername;
                        clone.DnsOMaticPassword = item.DnsOMaticPassword;

                        clone.servername = item.servername;
                        clone.serveradmin = item.serveradmin;
                        clone.IsFCGIModeEnabled = item.IsFCGIModeEnabled;



                        clone.localmysqlonly = item.localmysqlonly;

                        // A few names differ between the settings row and clone. PHPCacheID and
                        // PHPVersionID become the selected ids, and phpversion and phpcache
                        // further down become the selected texts.
                        clone.PhpCacheSelected = item.PHPCacheID;
                        clone.PhpVersionSelected = item.PHPVersionID;

                        clone.PhpErrorLog_startuperrors = item.PhpErrorLog_startuperrors;
                        clone.PHPAllErrorsAndWarnings = item.PHPAllErrorsAndWarnings;
                        clone.PHPDispalyErrors = item.PHPDispalyErrors;
                        clone.PHPDispalyWarnings = item.PHPDispalyWarnings;
                        clone.PHPDispalyNoticies = item.PHPDispalyNoticies;
                        clone.PHPDispalyOther = item.PHPDispalyOther;
                        clone.PHPEnterOther = item.PHPEnterOther;
                        clone.PHPDisplayTo = item.PHPDisplayTo;
                        clone.PHPLogTo = item.PHPLogTo;

                        clone.logfilesPHP = item.logfilesPHP;

                        clone.mysqlerrorloglocation = item.mysqlerrorloglocation;

                        clone.dnsservicelogfile = item.dnsservicelogfile;
                        clone.DnsStartType = item.DnsStartType;
                        clone.DnsUpdateInterval = item.DnsUpdateInterval;


                        clone.smtpdomain = item.smtpdomain;
                        clone.smtpport = item.smtpport;
                        // The smtp-prefixed settings are stored under reversed names, for example
                        // smtpauthentication becomes authenticationsmtp and smtpusername becomes
                        // usernamesmtp.
                        clone.authenticationsmtp = item.smtpauthentication;
                        clone.usernamesmtp = item.smtpusername;
                        clone.passwordsmtp = item.smtppassword;
                        clone.sslsmtp = item.smtpssl;
                        clone.smtplogfile = item.smtplogfile;

                        clone.AskToUpdate = item.AskToUpdate;
                        clone.IsXDebugEnabled = item.IsXDebugEnabled;
                        clone.InvalidDocumentRoot = item.InvalidDocumentRoot;
                        clone.InvalidIPAddress = item.InvalidIPAddress;

                        clone.IgnoreMAMPServers = item.IgnoreMAMPServers;
                        clone.PhpVersionSelectedText = item.phpversion;
                        clone.PhpCacheSelectedText = item.phpcache;
                        clone.WarningTemplateEdit = item.WarningTemplateEdit;

                        clone.ServiceRunId = item.ServiceRunId;
                        clone.IsSysPathEnabled = item.IsSysPathEnabled;
                        clone.ServiceProcessType = item.ServiceProcessType;
                        clone.IsSMTPEnabled = item.IsSMTPEnabled;

                        clone.ActivateApache = item.ActivateApache;
                        clone.ActivateNginx = item.ActivateNginx;
                        clone.ActivateMySQL = item.ActivateMySQL;
                        clone.ActivateDynDNS = item.ActivateDynDNS;
                        clone.ActivateMemcached = item.ActivateMemcached;
                        clone.ActivateCloud = item.ActivateCloud;
                        clone.ActivateRedis = item.ActivateRedis;

                        clone.MySQLDBVersion = item.MySQLDBVersion;
                        clone.NginxPort = item.NginxPort;
                        clone.NginxSSLport = item.NginxSSLport;

                        clone.NginxLogFile = item.NginxLogFile;

                        //Editor
                        clone.EditorSaveAuto = item.EditorSaveAuto;
                        clone.EditorShowInv = item.EditorShowInv;
                        clone.EditorLineNum = item.EditorLineNum;
                        clone.EditorMatchBrac = item.EditorMatchBrac;
                        clone.EditorCodeFold = item.EditorCodeFold;
                        clone.EditorPageGuide = item.EditorPageGuide;
                        clone.EditorPageGuideColumn = item.EditorPageGuideColumn;
                        clone.EditorTabWidth = item.EditorTabWidth;
                        clone.EditorIndentWidth = item.EditorIndentWidth;
                        clone.EditorIdentSpaces = item.EditorIdentSpaces;
                        clone.EditorTabStops = item.EditorTabStops;
                        clone.EditorIndentNewLinesSame = item.EditorIndentNewLinesSame;
                        clone.EditorWrapLine = item.EditorWrapLine;
                        clone.EditorHighlightCurrentLine = item.EditorHighlightCurrentLine;
                        clone.EditorEnableRectangularSelection = item.EditorEnableRectangularSelection;
                        clone.EditorEnableTextDragDrop = item.EditorEnableTextDragDrop;
                        clone.EditorOpenIndex = item.EditorOpenIndex;
                        clone.EditorOpenIndexFileNames = item.EditorOpenIndexFileNames;
                        clone.CreateIndexFileRoot = item.CreateIndexFileRoot;

                        //Tools
                        clone.PythonPathEnabled = item.PythonPathEnabled;
                        clone.PerlPathEnabled = item.PerlPathEnabled;
                        clone.RubyPathEnabled = item.RubyPathEnabled;

                        clone.DefTextApp = item.DefTextApp;
                        clone.DefTextAppPath = item.DefTextAppPath;
                        clone.DefImageApp = item.DefImageApp;
                        clone.DefImageAppPath = item.DefImageAppPath;
                        clone.DefPDFApp = item.DefPDFApp;
                        clone.DefPDFAppPath = item.DefPDFAppPath;
                        clone.DefMovieApp = item.DefMovieApp;
                        clone.DefMovieAppPath = item.DefMovieAppPath;
                        clone.DefTextAppDerivedName = item.DefTextAppDerivedName;
                        clone.DefImageAppDerivedName = item.DefImageAppDerivedName;
                        clone.DefPDFAppDerivedName = item.DefPDFAppDerivedName;
                        clone.DefMovieAppDerivedName = item.DefMovieAppDerivedName;

                        clone.ImagickEnabled = item.ImagickEnabled;
                        clone.TidyEnabled = item.TidyEnabled;
                        clone.OAuthEnabled = item.OAuthEnabled;

                        //Other
                        clone.DisableWarningGroupStart = item.DisableWarningGroupStart;

                        //Cloud
                        clone.DropBoxToken = item.DropBoxToken;
                        clone.CloudLogFile = item.CloudLogFile;
                        clone.IsCloudEncrypted = item.IsCloudEncrypted;
                        clone.CloudEncryptionKey = item.CloudEncryptionKey;
                        clone.IsCloudKeyOnDesktop = item.IsCloudKeyOnDesktop;
                        clone.IsCloudPreventSleep = item.IsCloudPreventSleep;
                        clone.DisableCloudNewWarning = item.DisableCloudNewWarning;

                        clone.IsRedisEnabled = item.IsRedisEnabled;
                        clone.RedisPort = item.RedisPort;
                        clone.RedisLogType = item.RedisLogType;
                        clone.RedisLogFile = item.RedisLogFile;
                        clone.RedisCompressChecksumTurnOff = item.RedisCompressChecksumTurnOff;

                        // The module list comes from one of two places. If the row has its own
                        // list, it is copied into clone. Otherwise the full module table is used,
                        // but that fallback adds to data.ApacheModulesList rather than to clone.
                        if (item.ApacheModuleList != null)
                        {
                            foreach (var extension in item.ApacheModuleList)
                            {
                                clone.ApacheModulesList.Add(extension);
                            }
                        }
                        else
                        {
                            if (allApacheModules != null)
                            {
                                // Dispatcher.Invoke runs the adds on the window's UI thread and
                                // blocks this task until they finish. The model in data is changed
                                // only from the UI thread, while clone is filled directly on the
                                // worker thread.
                                Dispatcher.Invoke(() =>
                                {
                                    foreach (var module in allApacheModules)
                                    {
                                        data.ApacheModulesList.Add(module);
                                    }
                                }, DispatcherPriority.Normal);
                            }
                        }


                    }

                }

                // Assigns this window's GetXIOPathForVirtualHost method as a delegate, so code
                // that calls clone.XioPathHandler runs that method.
                clone.XioPathHandler = GetXIOPathForVirtualHost;

                // dnsModel is rebuilt with a placeholder first and then every stored provider.
                // Example: providers with ids 3 and 5 give [0 "-", 3, 5], so the first entry is
                // the empty choice and stored ids keep their values.
                clone.dnsModel.Clear();
                clone.dnsModel.Add(new DNSProviders()
                {
                    id = 0,
                    name = "-"
                });
                // Fifth context, opened only to read the DNS providers again for dnsModel.
                using (var dbm = new MAMPCore.Model.Model())
                {
                    foreach (var item in dbm.DNSProviders.Select(a => a))
                    {
                        // Each provider becomes a new DNSProviders that carries only id and name,
                        // with any other property left at its default. DNSProvidersList, filled
                        // earlier, holds the rows themselves.
                        clone.dnsModel.Add(new DNSProviders()
                        {
                            id = item.id,
                            name = item.name
                        });
                    }
                }
            }
            );

        }

        /// <summary>
        /// The live model that the window binds to and edits.
        /// </summary>
        /// <summary>
        /// The snapshot built from the database, set from the background task above.
        /// </summary>


    }
}
