/*
 * Detects when the control panel's state no longer matches what is stored. The network handler
 * runs on a background task and compares the machine's current addresses with two things: the
 * stored address table and the addresses that hosts use. It then rewrites the table and shows a
 * notice on the UI thread when both checks fail. InitData rebuilds a complete model from the
 * database on a background task, compares it with the shared data model, and turns saving on when
 * they differ. Two small predicates match a virtual host or a package against the current
 * selection.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using System.ServiceModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit.Core.Utilities;
using Microsoft.Win32;

namespace MAMPPRO
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Handles the network address handling for MAMPPro.
        /// </summary>
        /// <param name="sender">The object sending the request for network address change.</param>
        /// <param name="e">The event arguments for the network address change request.</param>
        private void NetworkAddressChanged(Object sender, EventArgs e)
        {
            // Both flags are captured by the task and read by the continuation, which starts only
            // after the task finishes, so it sees their final values. ipchanged becomes true when
            // an address used by hosts has disappeared. changessaved becomes false when a current
            // address has no row in the stored table.
            bool ipchanged = false;
            bool changessaved = true;

            // The work runs on a thread-pool task, so the handler returns at once and the database
            // queries happen off the thread that raised the event.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // This list of current addresses drives both checks below and the table
                    // rewrite at the end.
                    var list = MAMPCore.Utility.NetworkHelper.GetInterNetworkIPAddress();
                    using (var db = new MAMPPRO.Model.Model())
                    {
                        var addresses = from a in db.IPNetworkAddressData select a;
                        foreach (var address in list)
                        {
                            // Each pass runs a query against the stored table. One current address
                            // with no stored row is enough to mark the stored list as out of date.
                            if (addresses.Where(f => f.ip == address).Count() == 0)
                            {
                                changessaved = false;
                            }
                        }
                    }

                    // These are the addresses the host controller reports as in use by hosts. They
                    // are compared against the current list, not against the stored table.
                    var savedIPAdressList = hostController.GetListOfIPsUsed();

                    using (var nmodel = new MAMPPRO.Model.Model())
                    {
                        var addresses = from a in nmodel.IPNetworkAddressData select a;
                        foreach (var savedIp in savedIPAdressList)
                        {
                            // A used address missing from the current list means the machine no
                            // longer has an address that a host relies on.
                            if (list.Count(m => m == savedIp) == 0)
                            {
                                ipchanged = true;
                            }
                        }
                    }

                    //Save the current IP addresses so the user does not lose the list
                    InitLocalIPAddressesControls();
                    // Replaces the whole stored table with the current list. Every existing row is
                    // removed, then one row is added per current address, so the next event
                    // compares against this snapshot.
                    using (var nmodel = new MAMPPRO.Model.Model())
                    {
                        var addresses = from a in nmodel.IPNetworkAddressData select a;
                        foreach (var removeAddress in addresses)
                        {
                            nmodel.IPNetworkAddressData.Remove(removeAddress);
                        }

                        foreach (var address in list)
                        {
                            nmodel.IPNetworkAddressData.Add(new MAMPCore.Model.IPNetworkAddress() { ip = address });
                        }

                        // Hands the pending removals and additions in nmodel to SaveContext,
                        // together with the shared data model.
                        SaveContext(nmodel, data);
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the steps above are logged and not rethrown, so the continuation
                    // still runs. If the failure comes before SaveContext, the table rewrite is
                    // not handed on.
                    ct.Add2Log("E", "There was an exception in executing address change handler.");
                    if (ex.Message != null)
                    {
                        ct.Add2Log("E", ex.Message.ToString());
                        if (ex.InnerException != null && ex.InnerException.Message != null)
                        {
                            ct.Add2Log("E", ex.InnerException.Message.ToString());
                        }
                    }
                }
            }).ContinueWith(t =>
            {
                // The task body catches its own exceptions, so this branch is the usual path. The
                // else branch only writes a log line.
                if (t.Exception == null)
                {
                    if (ipchanged && !changessaved)
                    {
                        // MessageBox is shown through the window's dispatcher, because the
                        // continuation runs off the UI thread. Invoke blocks the continuation
                        // until the modal box is closed.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>

                           MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_changenetworkaddress, MAMPPRO.Properties.Resources.ControlPanel_changenetworkaddressTitle, MessageBoxButton.OK, MessageBoxImage.Information)
                        ));
                    }
                }
                else
                {
                    ct.Add2Log("E", "There was an exception in executing address change handler.");
                }
            });
        }

        /// <summary>
        /// Reloads the data of the Control Panel from the database and enables saving when it differs from the current data.
        /// </summary>
        private void InitData()
        {
            // Captured by the task and read by the continuation. It starts true and ends false if
            // any of the checks below finds a difference.
            bool saveddata = true;

            Task.Factory.StartNew(() =>
            {
                //Reload Data Context From DB
                var mymodel = new MAMPPRO.Model.Model(true);
                // Starts from an empty host list, so the collection holds only the hosts read
                // below.
                mymodel.HostsCollection.Clear();

                //Load Virtual Hosts
                using (var dbmodel = new MAMPPRO.Model.Model(true))
                {
                    IQueryable<MAMPCore.Model.VirtualHosts> query = from a in dbmodel.VirtualHostsData select a;

                    // Each row is copied field by field into a new VirtualHosts object, so the
                    // object placed in the collection is not the one queried from dbmodel, which
                    // is disposed when the using block ends. Packages and aliases, in contrast,
                    // are added as the queried objects themselves.
                    foreach (var hoster in query)
                    {
                        MAMPCore.Model.VirtualHosts host = new MAMPCore.Model.VirtualHosts();
                        host.id = hoster.id;
                        host.hostname = hoster.hostname;
                        host.hostip = hoster.hostip;
                        host.servername = hoster.servername;
                        host.documentroot = hoster.documentroot;
                        host.localnameresolution = hoster.localnameresolution;
                        host.sslenabled = hoster.sslenabled;
                        host.phpVersionId = hoster.phpVersionId;
                        host.ipport = hoster.ipport;
                        host.dnsprovider = hoster.dnsprovider;
                        host.bonjour = hoster.bonjour;
                        host.directory = hoster.directory;
                        host.certificatefilename = hoster.certificatefilename;
                        host.certificatekeyfilename = hoster.certificatekeyfilename;
                        host.DirectoryIndex = hoster.DirectoryIndex;
                        host.ServerAdmin = hoster.ServerAdmin;
                        host.countrycodetext = hoster.countrycodetext;
                        host.statetext = hoster.statetext;
                        host.cityssltext = hoster.cityssltext;
                        host.organisationtext = hoster.organisationtext;
                        host.emailssltext = hoster.emailssltext;
                        host.pathtosslcert = hoster.pathtosslcert;
                        host.xipio = hoster.xipio;
                        host.XipIoPath = hoster.XipIoPath;
                        host.Indexes = hoster.Indexes;
                        host.Includes = hoster.Includes;
                        host.FollowSymLinks = hoster.FollowSymLinks;
                        host.SymLinksIfOwnerMatch = hoster.SymLinksIfOwnerMatch;
                        host.ExecCGI = hoster.ExecCGI;
                        host.MultiViews = hoster.MultiViews;
                        host.hostdirectorysettingstext = hoster.hostdirectorysettingstext;
                        host.hostgeneralsettingstext = hoster.hostgeneralsettingstext;
                        host.DirectoryAllow = hoster.DirectoryAllow;
                        host.DirectoryAllowText = hoster.DirectoryAllowText;
                        host.DirectoryAllowOverride = hoster.DirectoryAllowOverride;
                        host.DirectoryAllowOverrideText = hoster.DirectoryAllowOverrideText;
                        host.DirectoryOrder = hoster.DirectoryOrder;
                        host.DirectoryOrderText = hoster.DirectoryOrderText;

                        //Load Packages

                        var qpackage = from al in dbmodel.installedPackages where (long)al.virtualhostid == hoster.id select al;

                        // A package belongs to this host when its virtualhostid, cast to long,
                        // equals the host id.
                        foreach (var package in qpackage)
                        {
                            host.installedPackages.Add(package);
                        }

                        host.phpversion = hoster.phpversion;

                        //Load Server Aliases
                        var qserveraliases = from al in dbmodel.VirtualHostServerAliases where (long)al.hostid == hoster.id select al;
                        // Aliases are matched to the host in the same way, through hostid.
                        foreach (var @alias in qserveraliases)
                        {
                            host.VirtualHostServerAliases.Add(@alias);
                        }

                        mymodel.HostsCollection.Add(host);
                    }
                }


                // These lists are emptied before being refilled, so the counts reflect only what
                // the queries below return.
                mymodel.PhpCacheVersions.Clear();
                mymodel.PhpVersions.Clear();
                mymodel.phpVersionsList.Clear();
                mymodel.DNSProvidersList.Clear();

                //Load PHP Cache and Versions

                using (var modelphp = new Model.Model(true))
                {
                    var qcache = from a in modelphp.PHPCacheVersionsData select a;
                    foreach (var phpcache in qcache)
                    {
                        mymodel.PhpCacheVersions.Add(phpcache);
                    }

                    var qversions = from b in modelphp.PHPVersionData select b;
                    foreach (var phpver in qversions)
                    {
                        mymodel.PhpVersions.Add(phpver);
                        // Each PHP version row goes into both PhpVersions and phpVersionsList, so
                        // the two lists hold the same items in the same order.
                        mymodel.phpVersionsList.Add(phpver);
                    }

                    var qdnsProvider = from c in modelphp.DNSProvidersData select c;
                    foreach (var dns in qdnsProvider)
                    {
                        mymodel.DNSProvidersList.Add(dns);
                    }

                    // The two SMTP entries are built in code rather than read from the database.
                    // Id 1 gets the SSL label and id 2 the plain-text label, and only their names
                    // go into SmtpSSLTypes, in that order.
                    MAMPCore.Model.SMTPAuthType authplain = new MAMPCore.Model.SMTPAuthType();
                    authplain.id = 1;
                    authplain.name = MAMPPRO.Properties.Resources.ControlPanel_TabHostsSSL;

                    mymodel.SmtpSSLTypes.Add(authplain.name);

                    MAMPCore.Model.SMTPAuthType authlogin = new MAMPCore.Model.SMTPAuthType();
                    authlogin.id = 2;
                    authlogin.name = MAMPPRO.Properties.Resources.ControlPanel_SSLAuthenticationTypePlainText;
                    mymodel.SmtpSSLTypes.Add(authlogin.name);
                }

                //Load AppSettings
                using (var modelsetting = new Model.Model(true))
                {
                    var qmodel = from a in modelsetting.AppSettingsData select a;
                    // Every row overwrites the same properties, so with several rows the last one
                    // wins. With no rows, the values set by the Model constructor stay.
                    foreach (var item in qmodel)
                    {
                        mymodel.apacheport = item.apacheport;
                        mymodel.mysqlport = item.mysqlport;
                        mymodel.mysqlpassword = item.mysqlpassword;
                        mymodel.sslport = item.sslport;
                        mymodel.smtpRelayPort = item.smtpRelayPort;
                        mymodel.DocumentRoot = item.DocumentRoot;
                        mymodel.SystemStartApacheMySQL = item.SystemStartApacheMySQL;
                        mymodel.StartWhenMAMPStart = item.StartWhenMAMPStart;
                        mymodel.StopWhenMAMPStop = item.StopWhenMAMPStop;
                        mymodel.OpenStartPageOnMAMPStart = item.OpenStartPageOnMAMPStart;
                        mymodel.ClearLogsOnStartup = item.ClearLogsOnStartup;
                        mymodel.TrayStartOnSystemStart = item.TrayStartOnSystemStart;
                        mymodel.logfilesdir = item.logfilesdir;
                        mymodel.StartPageForMAMP = item.StartPageForMAMP;
                        mymodel.DynDNSUserName = item.DynDNSUserName;
                        mymodel.DynDnsPassword = item.DynDnsPassword;
                        mymodel.EasyDynDnsUsername = item.EasyDynDnsUsername;
                        mymodel.EasyDynDnsPassword = item.EasyDynDnsPassword;
                        mymodel.NoIpUsername = item.NoIpUsername;
                        mymodel.NoIpPassword = item.NoIpPassword;
                        mymodel.DnsOMaticUsername = item.DnsOMaticUsername;
                        mymodel.DnsOMaticPassword = item.DnsOMaticPassword;
                        mymodel.servername = item.servername;
                        mymodel.serveradmin = item.serveradmin;
                        mymodel.IsFCGIModeEnabled = item.IsFCGIModeEnabled;
                        mymodel.localmysqlonly = item.localmysqlonly;
                        mymodel.PhpCacheSelected = item.PHPCacheID;
                        mymodel.PhpVersionSelected = item.PHPVersionID;
                        mymodel.PhpErrorLog_startuperrors = item.PhpErrorLog_startuperrors;
                        mymodel.PHPAllErrorsAndWarnings = item.PHPAllErrorsAndWarnings;
                        mymodel.PHPDispalyErrors = item.PHPDispalyErrors;
                        mymodel.PHPDispalyWarnings = item.PHPDispalyWarnings;
                        mymodel.PHPDispalyNoticies = item.PHPDispalyNoticies;
                        mymodel.PHPDispalyOther = item.PHPDispalyOther;
                        mymodel.PHPEnterOther = item.PHPEnterOther;
                        mymodel.PHPDisplayTo = item.PHPDisplayTo;
                        mymodel.PHPLogTo = item.PHPLogTo;
                        mymodel.logfilesPHP = item.logfilesPHP;
                        mymodel.mysqlerrorloglocation = item.mysqlerrorloglocation;
                        mymodel.dnsservicelogfile = item.dnsservicelogfile;
                        mymodel.DnsStartType = item.DnsStartType;
                        mymodel.DnsUpdateInterval = item.DnsUpdateInterval;
                        mymodel.smtpdomain = item.smtpdomain;
                        mymodel.smtpport = item.smtpport;
                        mymodel.authenticationsmtp = item.smtpauthentication;
                        mymodel.usernamesmtp = item.smtpusername;
                        mymodel.passwordsmtp = item.smtppassword;
                        mymodel.sslsmtp = item.smtpssl;
                        mymodel.smtplogfile = item.smtplogfile;
                        mymodel.AskToUpdate = item.AskToUpdate;
                        mymodel.IsXDebugEnabled = item.IsXDebugEnabled;
                        mymodel.InvalidDocumentRoot = item.InvalidDocumentRoot;
                        mymodel.InvalidIPAddress = item.InvalidIPAddress;
                        mymodel.IgnoreMAMPServers = item.IgnoreMAMPServers;
                        // The text forms of the selected PHP version and cache come from separate
                        // columns, not from the IDs assigned above.
                        mymodel.PhpVersionSelectedText = item.phpversion;
                        mymodel.PhpCacheSelectedText = item.phpcache;
                        mymodel.WarningTemplateEdit = item.WarningTemplateEdit;
                        mymodel.ServiceRunId = item.ServiceRunId;
                        mymodel.IsSysPathEnabled = item.IsSysPathEnabled;
                        mymodel.ServiceProcessType = item.ServiceProcessType;
                        mymodel.IsSMTPEnabled = item.IsSMTPEnabled;
                        mymodel.ApacheModulesList = item.ApacheModuleList;
                    }
                }

                // Hooks the model's text delegate to this window's GetXIOPathForVirtualHost, so
                // the model can call back into the window.
                mymodel.XioPathHandler = new MAMPPRO.Model.Model.UIDelegateText(GetXIOPathForVirtualHost);

                mymodel.dnsModel.Clear();
                // The placeholder with id 0 and name "-" always comes first, ahead of the
                // providers read below.
                mymodel.dnsModel.Add(new MAMPCore.Model.DNSProviders() { id = 0, name = "-" });

                using (var modeldns = new MAMPPRO.Model.Model(true))
                {
                    var qdns = from a in modeldns.DNSProvidersData select a;
                    foreach (var item in qdns)
                    {
                        mymodel.dnsModel.Add(new MAMPCore.Model.DNSProviders() { id = item.id, name = item.name });
                    }
                }


                // Uses the model's own Equals. The collection checks below run whatever this
                // result is.
                if (!data.Equals(mymodel))
                {
                    saveddata = false;
                }

                // Only modules that are in the reloaded list but absent from data count here.
                // Hosts are checked in both directions below, so a host present on only one side
                // sets saveddata to false.
                foreach (var item in mymodel.ApacheModulesList)
                {
                    if (!data.ApacheModulesList.Contains(item))
                    {
                        saveddata = false;
                    }
                }

                foreach (var item in mymodel.HostsCollection)
                {
                    if (!data.HostsCollection.Contains(item))
                    {
                        saveddata = false;
                    }
                }

                // Example: data holds hosts A and B, the database only A. The previous loop finds
                // nothing missing, this loop finds B absent from mymodel, and saveddata becomes
                // false.
                foreach (var item in data.HostsCollection)
                {
                    if (!mymodel.HostsCollection.Contains(item))
                    {
                        saveddata = false;
                    }
                }

                // The task result mirrors saveddata.
                return saveddata;
            }).ContinueWith((continuation) =>
            {
                if (continuation.Exception == null)
                {
                    bool result = continuation.Result;

                    // Saving is turned on exactly when a check found a difference, and turned off
                    // when everything matched.
                    if (!saveddata)
                    {
                        data.SavingIsEnabled = true;
                    }
                    else
                    {
                        data.SavingIsEnabled = false;
                    }
                }
                else
                {
                    // Unlike the address handler, this task has no try block, so an exception from
                    // any database step ends up here as an AggregateException. Its own message is
                    // logged first, then the message of its first inner exception.
                    ct.Add2Log("E", "Exception in data context save changes.");
                    if (continuation.Exception.Message != null)
                    {
                        ct.Add2Log("E", continuation.Exception.Message.ToString());
                    }
                    if (continuation.Exception.InnerException != null && continuation.Exception.InnerException.Message != null)
                    {
                        ct.Add2Log("E", continuation.Exception.InnerException.Message.ToString());
                    } 
                }
            });
            
        }

        /// <summary>
        /// Returns a boolean whether a virtual host has the same id as the currently selected virtual host.
        /// </summary>
        /// <param name="c">The item that matches the currently selected virtual host id.</param>
        /// <returns>True (bool) if a virtual host id matches the selected virtual host id.</returns>
        static bool jj(MAMPCore.Model.VirtualHosts c)
        {
            // Throws NullReferenceException when selectedVirtualHostData is null. Because the
            // method is static, it can be passed directly as a predicate.
            return c.id == WindowBase.selectedVirtualHostData.id;
        }

        /// <summary>
        /// Returns a boolean whether a package has the same id as the currently selected package.
        /// </summary>
        /// <param name="b">The item that matches the currently selected package id.</param>
        /// <returns>True (bool) if a package id matches the selected package id.</returns>
        private bool jk(MAMPCore.Model.PackageInstalled b)
        {
            // Reads singleSelectionPackage on every call, so a query using this predicate matches
            // the selection current at that moment. It throws NullReferenceException when that
            // field is null.
            return b.id == singleSelectionPackage.id;
        }
    }
}
