/*
 * Persists the control panel's virtual host list into the model and handles the host tab's buttons
 * that open a site or its folder. SaveVirtualHosts walks data.HostsCollection. It inserts hosts
 * that are new or have no stored row and overwrites those that exist, along with their server
 * aliases and installed packages. It then calls SaveContext and copies the resulting ids back onto
 * in-memory objects still at id 0. The browser and location handlers read the shared
 * WindowBase.selectedVirtualHostData and show a warning instead of acting when it is null.
 */
using System.Windows;
using System.Windows.Controls;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Settings;
using MAMPCore.Utility;
using MAMPPRO.AutoUpdate;
using MAMPPRO.Dialogs;
using MAMPPRO.Helpers;
using MAMPPRO.Model;
using MAMPPRO.Properties;
using MessageBox = System.Windows.MessageBox;
using MAMPPRO.Apache;
using System.Linq;
using MAMPCore.Servers;
using System.ServiceProcess;

namespace MAMPPRO
{
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Saves in two passes inside one Model instance. First it syncs every UI host into the
        /// model. Then, after SaveContext, it looks up ids for UI objects still at id 0, so that a
        /// later save takes the update branch for them instead of inserting them again.
        /// </summary>
        private void SaveVirtualHosts()
        {
            // The model is disposed when the using block ends, so the id lookups after SaveContext
            // must stay inside it.
            using(var model = new Model.Model())
            {
                foreach (var hoster in data.HostsCollection)
                {
                    // Materialised once so the branch below can test whether any stored row
                    // carries this host's id.
                    var existingHostNew = model.VirtualHostsData.Where(a => a.id == hoster.id);
                    var existList = existingHostNew.ToList();

                    // Insert branch, taken for id 0 or for a positive id with no stored row; for
                    // example, UI host 7 with no stored row 7 is written as a new row.
                    if (hoster.id == 0 || (hoster.id > 0 && existList.Count == 0))
                    {
                        // Every field is copied one by one, so a field added to VirtualHosts must
                        // also be added here and in the update branch below, or it is dropped on
                        // insert or on update.
                        var newhoster = new VirtualHosts
                        {
                            hostname = hoster.hostname,
                            hostip = hoster.hostip,
                            servername = hoster.servername,
                            documentroot = hoster.documentroot,
                            localnameresolution = hoster.localnameresolution,
                            sslenabled = hoster.sslenabled,
                            phpVersionId = hoster.phpVersionId,
                            ipport = hoster.ipport,
                            dnsprovider = hoster.dnsprovider,
                            bonjour = hoster.bonjour,
                            directory = hoster.directory,
                            certificatefilename = hoster.certificatefilename,
                            certificatekeyfilename = hoster.certificatekeyfilename,
                            DirectoryIndex = hoster.DirectoryIndex,
                            ServerAdmin = hoster.ServerAdmin,

                            countrycodetext = hoster.countrycodetext,
                            statetext = hoster.statetext,
                            cityssltext = hoster.cityssltext,
                            organisationtext = hoster.organisationtext,
                            emailssltext = hoster.emailssltext,
                            pathtosslcert = hoster.pathtosslcert,
                            xipio = hoster.xipio,
                            XipIoPath = hoster.XipIoPath,

                            Indexes = hoster.Indexes,
                            Includes = hoster.Includes,
                            FollowSymLinks = hoster.FollowSymLinks,
                            SymLinksIfOwnerMatch = hoster.SymLinksIfOwnerMatch,
                            ExecCGI = hoster.ExecCGI,
                            MultiViews = hoster.MultiViews,
                            hostdirectorysettingstext = hoster.hostdirectorysettingstext,
                            hostgeneralsettingstext = hoster.hostgeneralsettingstext,

                            DirectoryAllow = hoster.DirectoryAllow,
                            DirectoryAllowText = hoster.DirectoryAllowText,
                            DirectoryAllowOverride = hoster.DirectoryAllowOverride,
                            DirectoryAllowOverrideText = hoster.DirectoryAllowOverrideText,
                            DirectoryOrder = hoster.DirectoryOrder,
                            DirectoryOrderText = hoster.DirectoryOrderText,
                            phpversion = hoster.phpversion,

                            VirtualHostServerAliases = new SortableBindingList<VirtualHostServerAlias>(),
                            installedPackages = new SortableBindingList<PackageInstalled>()
                        };

                        // A positive id is kept so the new row reuses the id the UI already holds;
                        // id 0 is left as is and resolved after SaveContext.
                        if (hoster.id > 0)
                        {
                            newhoster.id = hoster.id;
                        }
                        // Aliases are copied as new objects without an id. Their hostid comes from
                        // the UI alias, not from the new host; for UI aliases still at id 0 it is
                        // overwritten with the host id after the save.
                        foreach (var virtualHostServerAlias in hoster.VirtualHostServerAliases)
                        {
                            var createalias = new VirtualHostServerAlias
                            {
                                hostid = virtualHostServerAlias.hostid,
                                serveralias = virtualHostServerAlias.serveralias,
                                localnameresolution = virtualHostServerAlias.localnameresolution,
                                dnsprovider = virtualHostServerAlias.dnsprovider
                            };

                            newhoster.VirtualHostServerAliases.Add(createalias);
                        }

                        // Packages are copied field by field into fresh PackageInstalled objects,
                        // so the model and the UI hold separate instances.
                        foreach (var pack in hoster.installedPackages)
                        {
                            newhoster.installedPackages.Add(new PackageInstalled
                            {
                                active = pack.active,
                                dbname = pack.dbname,
                                logourl = pack.logourl,
                                packagename = pack.packagename,
                                sitename = pack.sitename,
                                sitepath = pack.sitepath,
                                unistallPaths = pack.unistallPaths,
                                startpage = pack.startpage,
                                sitepathadmin = pack.sitepathadmin,
                                version = pack.version,
                                virtualhostid = pack.virtualhostid,
                                description = pack.description
                            });
                        }

                        // The host is added together with the alias and package lists filled
                        // above.
                        model.VirtualHostsData.Add(newhoster);
                    }
                    else
                    {
                        // Update branch: every stored row with this id has each scalar field
                        // overwritten from the UI host, then its aliases and packages are
                        // reconciled.
                        var existingHost = model.VirtualHostsData.Where(a => a.id == hoster.id);
                        foreach (var host in existingHost)
                        {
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
                            host.phpversion = hoster.phpversion;

                            // This query is not materialised here, so each use below evaluates it
                            // again against the model.
                            var existingHostAlias = model.VirtualHostServerAliases.Where(ali => ali.hostid == host.id);

                            foreach (var alias in hoster.VirtualHostServerAliases)
                            {
                                // Matches on alias id; SingleOrDefault throws if two stored
                                // aliases of this host share that id. A UI alias whose id matches
                                // no stored alias, such as one not yet saved, is added as new.
                                var existAlias = existingHostAlias.SingleOrDefault(b => b.id == alias.id);

                                if (existAlias != null)
                                {
                                    existAlias.dnsprovider = alias.dnsprovider;
                                    existAlias.serveralias = alias.serveralias;
                                    existAlias.localnameresolution = alias.localnameresolution;
                                }
                                else
                                {
                                    host.VirtualHostServerAliases.Add(new VirtualHostServerAlias
                                    {
                                        hostid = alias.hostid,
                                        serveralias = alias.serveralias,
                                        localnameresolution = alias.localnameresolution,
                                        dnsprovider = alias.dnsprovider
                                    });
                                }
                            }

                            //delete unneeded aliases
                            foreach (var alias in existingHostAlias.ToList())
                            {
                                // Removes stored aliases whose id is absent from the UI list.
                                // ToList takes a snapshot first because Remove changes the set the
                                // query reads. For example, with stored ids 3 and 4 and a UI list
                                // holding 3 plus a new alias, 3 is updated above, the new one is
                                // added, and 4 is removed here. SingleOrDefault throws if the UI
                                // list holds two aliases with the stored id.
                                var tryIt = hoster.VirtualHostServerAliases.SingleOrDefault(b => b.id == alias.id);
                                if (tryIt == null)
                                {
                                    var existAlias = from b in model.VirtualHostServerAliases
                                                     where b.id == alias.id
                                                     select b;

                                    // The alias is looked up again by id in the model set, so
                                    // Remove receives the instance the model holds.
                                    var findAliasToDelete = existAlias.SingleOrDefault(x => x.id == alias.id);
                                    model.VirtualHostServerAliases.Remove(findAliasToDelete);
                                }
                            }

                            //copy over installed packages
                            foreach (var pack in hoster.installedPackages)
                            {
                                // Packages are matched by virtualhostid, sitepath and sitename
                                // rather than by id, and SingleOrDefault throws if two stored
                                // packages share that key. Unlike aliases, this method removes no
                                // package, so one dropped from the UI list is not deleted here.
                                var existPack = host.installedPackages.SingleOrDefault(b => b.virtualhostid == pack.virtualhostid && b.sitepath == pack.sitepath && b.sitename == pack.sitename);
                                if (existPack != null)
                                {
                                    existPack.active = pack.active;
                                    existPack.dbname = pack.dbname;
                                    existPack.logourl = pack.logourl;
                                    existPack.packagename = pack.packagename;
                                    existPack.sitename = pack.sitename;
                                    existPack.sitepath = pack.sitepath;
                                    existPack.unistallPaths = pack.unistallPaths;
                                    existPack.startpage = pack.startpage;
                                    existPack.sitepathadmin = pack.sitepathadmin;
                                    existPack.version = pack.version;
                                    existPack.virtualhostid = pack.virtualhostid;
                                    existPack.description = pack.description;
                                }
                                else
                                {
                                    host.installedPackages.Add(new PackageInstalled
                                    {
                                        active = pack.active,
                                        dbname = pack.dbname,
                                        logourl = pack.logourl,
                                        packagename = pack.packagename,
                                        sitename = pack.sitename,
                                        sitepath = pack.sitepath,
                                        unistallPaths = pack.unistallPaths,
                                        startpage = pack.startpage,
                                        sitepathadmin = pack.sitepathadmin,
                                        version = pack.version,
                                        virtualhostid = pack.virtualhostid,
                                        description = pack.description
                                    });
                                }
                            }
                        }
                    }
                }
                // The id lookups below run after SaveContext so that rows added in the loop above
                // can be found in the model by their field values.
                this.SaveContext(model, this.data);
                foreach (var hoster in data.HostsCollection)
                {
                    // Hosts still at id 0 are matched by servername and documentroot. If several
                    // stored rows match, the loop leaves the last id; if none match, the id stays
                    // 0.
                    if (hoster.id == 0)
                    {
                        var thalis = from a in model.VirtualHostsData
                                     where a.servername == hoster.servername && a.documentroot == hoster.documentroot
                                     select a.id;
                        var listt = thalis.ToList();
                        foreach (var id in listt)
                        {
                            hoster.id = id;
                        }
                    }
                    foreach (var alias in hoster.VirtualHostServerAliases)
                    {
                        if (alias.id == 0)
                        {
                            // The alias first takes its host's id, which the step above may have
                            // just filled, so hosts must be resolved before their aliases. It is
                            // then matched on host id, alias name, DNS provider and local name
                            // resolution, and the last match wins.
                            alias.hostid = hoster.id;
                            var thalis = from a in model.VirtualHostServerAliases
                                         where a.hostid == alias.hostid && a.serveralias == alias.serveralias && a.dnsprovider == alias.dnsprovider && a.localnameresolution == alias.localnameresolution
                                         select a.id;
                            var listt = thalis.ToList();
                            foreach (var id in listt)
                            {
                                alias.id = id;
                            }
                        }
                    }

                    foreach (var pack in hoster.installedPackages)
                    {
                        if (pack.id == 0)
                        {
                            // Packages follow the same pattern: virtualhostid is set from the
                            // host, then used with sitepath and sitename to find the stored id.
                            pack.virtualhostid = hoster.id;
                            var thalis = from a in model.installedPackages
                                         where a.virtualhostid == pack.virtualhostid && a.sitepath == pack.sitepath && a.sitename == pack.sitename
                                         select a.id;
                            var listt = thalis.ToList();
                            foreach (var id in listt)
                            {
                                pack.id = id;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls the data object's collection-changed handler directly on each click, passing null
        /// for both sender and event arguments.
        /// </summary>
        private void cbCheckBoxHosts_Click(object sender, RoutedEventArgs e)
        {
            data.ApacheModulesList_CollectionChanged(null, null);
        }

        private void openvirtualhostinbrowser_Click(object sender, RoutedEventArgs e)
        {
            // The link is built from the global Apache and SSL ports, the selected host's
            // servername, the SSL checkbox and the typed port. IsChecked.Value throws if the
            // checkbox is in its indeterminate state. If no host is selected, a warning is shown,
            // as in showlocation_Click.
            if (WindowBase.selectedVirtualHostData == null)
            {
                MessageBox.Show(Resources.ControlPanel_VirtualHostSelectNull,
                    Resources.ControlPanel_SelectionError,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }
            var browserText = NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, WindowBase.selectedVirtualHostData.servername, this.sslchoose.IsChecked.Value, this.portvhost.Text);
            this.OpenDocumentOnSystem(browserText);
        }

        /// <summary>
        /// Does the same as openvirtualhostinbrowser_Click. It uses the same null check and
        /// warning, and builds the link from the global ports, the selected host's servername, the
        /// SSL checkbox and the port box.
        /// </summary>
        private void _splitButtonBrowsers_Click_1(object sender, RoutedEventArgs e)
        {

            if (WindowBase.selectedVirtualHostData == null)
            {
                MessageBox.Show(Resources.ControlPanel_VirtualHostSelectNull,
                    Resources.ControlPanel_SelectionError,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }
            var browserText = NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, WindowBase.selectedVirtualHostData.servername, this.sslchoose.IsChecked.Value, this.portvhost.Text);
            this.OpenDocumentOnSystem(browserText);

        }

        /// <summary>
        /// Opens the selected host's document root on the system. A relative documentroot is first
        /// rooted at the base path from Settings.GetBaseMampPath, while an absolute one is opened
        /// unchanged.
        /// </summary>
        private void showlocation_Click(object sender, RoutedEventArgs e)
        {
            if (WindowBase.selectedVirtualHostData != null)
            {
                string path = WindowBase.selectedVirtualHostData.documentroot;
                if (!FileManager.IsPathAbsolute(path))
                {
                    path = FileManager.CheckAndCreateRootedPath(path, MAMPCore.Settings.Settings.GetBaseMampPath());
                }

                this.OpenDocumentOnSystem(path);
            }
            else
            {
                MessageBox.Show(Resources.ControlPanel_VirtualHostSelectNull,
                    Resources.ControlPanel_SelectionError,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }
    }
}
