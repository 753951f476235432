/*
 * Saves the control panel's tree of virtual hosts to the database and shows the state of cloud
 * operations on the selected host. SaveVirtualHosts flattens data.HostsCollection into one list.
 * Inside one MAMPCore model context it inserts hosts that have no stored row, and for stored rows
 * it overwrites every field and syncs their server aliases and installed packages. After
 * SaveContext runs on that context, it queries the context again and copies the found ids onto
 * in-memory hosts, aliases and packages that are still at id 0. The cloud helpers switch to the UI
 * thread through Dispatcher.Invoke to set the selected host's working and progress flags and the
 * shared cancel flag in data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Threading;
using Dropbox.Api;
using Infrastructure;
using Infrastructure.Services;
using Logger;
using MahApps.Metro.Controls.Dialogs;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPPRO.Utility;
using Prism.Commands;
using Prism.Events;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Telerik.Windows.Controls;
using Unity;
using Application = System.Windows.Forms.Application;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;
using DragEventArgs = System.Windows.DragEventArgs;
using Path = System.IO.Path;
using TextDataFormat = System.Windows.TextDataFormat;
using Keyboard = System.Windows.Input.Keyboard;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace ZENVOFEN.Views
{
    public partial class ControlPanel : WindowBase
    {

        /// <summary>
        /// Writes every eligible host in data.HostsCollection through one context, then fills in
        /// ids that are still 0 on the in-memory objects. Once filled, a later save matches those
        /// objects to their stored rows by id. The method changes the hosts, aliases and packages
        /// in place and returns nothing.
        /// </summary>
        private void SaveVirtualHosts()
        {
            // This flattened list drives both the write loop and the read-back loop after
            // SaveContext, so both passes see the same hosts in the same order.
            var toWriteVhosts = new SortableBindingList<VirtualHosts>();


            // Only the top level and one level of Children are visited; children of a child are
            // not added here.
            foreach (var hoster in data.HostsCollection)
            {
                // A top-level entry is written only when its GroupType is 0 or 1. With any other
                // value, for example 2, the entry itself is skipped, but its children are still
                // added below.
                if (hoster.GroupType == 0 || hoster.GroupType == 1)
                    toWriteVhosts.Add(hoster);

                // Children are added whatever their own GroupType is.
                foreach (var h in hoster.Children)
                {
                    toWriteVhosts.Add(h);
                }
            }


            // One context holds every insert, update and removal below, and that same context is
            // later passed to SaveContext and queried by the read-back loop.
            using (var context = new MAMPCore.Model.Model())
            {
                foreach (var hoster in toWriteVhosts)
                {
                    // The stored rows with the same id are materialised into a list; the count of
                    // that list chooses between insert and update.
                    var cssb = context.VirtualHosts.Where(a => a.id == hoster.id).ToList();

                    // A host is inserted when it was never stored (id 0), or when it has a
                    // positive id but no matching row, for example id 12 with an empty result. A
                    // negative id with no row goes to the update branch instead, where the query
                    // finds nothing, so such a host is neither inserted nor changed.
                    if (hoster.id == 0 || (hoster.id > 0 && cssb.Count == 0))
                    {
                        // insert new host
                        var vhost = new VirtualHosts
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
                            nginxserver = hoster.nginxserver,
                            zeroconf = hoster.zeroconf,
                            NginxDirectoryIndex = hoster.NginxDirectoryIndex,
                            NginxAutoIndex = hoster.NginxAutoIndex,
                            NginxTryFiles = hoster.NginxTryFiles,
                            NginxCustom = hoster.NginxCustom,
                            NginxAllow = hoster.NginxAllow,
                            NginxDeny = hoster.NginxDeny,
                            NginxAllowText = hoster.NginxAllowText,
                            NginxDenyText = hoster.NginxDenyText,
                            NginxAdditionalParameters = hoster.NginxAdditionalParameters,
                            EditorDocumentRootSelected = hoster.EditorDocumentRootSelected,
                            EditorDocumentRoot = hoster.EditorDocumentRoot,
                            GUID = hoster.GUID,
                            IsSSLCertificateChainFile = hoster.IsSSLCertificateChainFile,
                            SSLCertificateChainFile = hoster.SSLCertificateChainFile,
                            IsOnlyAllowTLS = hoster.IsOnlyAllowTLS,
                            cloudFileId = hoster.cloudFileId,
                            cloudLastSave = hoster.cloudLastSave,
                            cloudFileRev = hoster.cloudFileRev,
                            cloudFileSizeExt = hoster.cloudFileSizeExt,
                            cloudLastSaveDateTime = hoster.cloudLastSaveDateTime,
                            cloudLastLoadDateTime = hoster.cloudLastLoadDateTime,
                            ContentHash = hoster.ContentHash,
                            IncludesNOEXEC = hoster.IncludesNOEXEC,
                            remoteEnable = hoster.remoteEnable,
                            publicUrl = hoster.publicUrl,
                            protocolType = hoster.protocolType,
                            remotePort = hoster.remotePort,
                            remoteServer = hoster.remoteServer,
                            remoteUsername = hoster.remoteUsername,
                            remotePassword = hoster.remotePassword,
                            remotePath = hoster.remotePath,
                            remoteMySqlUsername = hoster.remoteMySqlUsername,
                            remoteMySqlPassword = hoster.remoteMySqlPassword,
                            remoteMySQLDBname = hoster.remoteMySQLDBname,
                            remoteMySQLDBhost = hoster.remoteMySQLDBhost,
                            ParentGUID = hoster.ParentGUID,
                            GroupType = hoster.GroupType,
                            AccessSSLHostOnHttp = hoster.AccessSSLHostOnHttp,

                            VirtualHostServerAliases = new SortableBindingList<VirtualHostServerAlias>(),
                            installedPackages = new SortableBindingList<PackageInstalled>()
                        };

                        // A positive id is copied onto the new row so it keeps the id the UI
                        // already holds. A zero id is left unset here and is filled in later by
                        // the read-back loop.
                        if (hoster.id > 0)
                            vhost.id = hoster.id;

                        // Each alias is copied into a new object without its id, so every copy
                        // counts as a new alias row. The copy keeps the UI alias's hostid, which
                        // is 0 for an alias that was never saved.
                        foreach (var alias in hoster.VirtualHostServerAliases)
                        {
                            var vhostAliases = new VirtualHostServerAlias()
                            {
                                hostid = alias.hostid,
                                serveralias = alias.serveralias,
                                localnameresolution = alias.localnameresolution,
                                dnsprovider = alias.dnsprovider,
                                GUID = alias.GUID
                            };

                            // Copies are attached to the new host's own alias collection, not
                            // added to the context's alias set directly.
                            vhost.VirtualHostServerAliases.Add(vhostAliases);
                        }

                        // Packages are copied the same way, without their id, into the new host's
                        // own package list.
                        foreach (var pack in hoster.installedPackages)
                        {
                            vhost.installedPackages.Add(new PackageInstalled()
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
                                description = pack.description,
                                adminUrlString = pack.adminUrlString,
                                apiVersion_A = pack.apiVersion_A,
                                manifestUrlString = pack.manifestUrlString,
                                enabled = pack.enabled,
                                multi_A = pack.multi_A,
                                openInBrowserUrlString = pack.openInBrowserUrlString,
                                tablePrefix_A = pack.tablePrefix_A,
                                logoImage = pack.logoImage,
                                requiredPort = pack.requiredPort,
                                SSLRequired = pack.SSLRequired,
                                GUID = pack.GUID
                            });
                        }

                        // The new row is staged on the context, which is passed to SaveContext
                        // only after every host has been handled.
                        context.VirtualHosts.Add(vhost);
                    }
                    else
                    {
                        // Update branch: every stored row with this id gets all scalar fields of
                        // the UI host, including GUID, ParentGUID and GroupType. The row's id
                        // itself is never reassigned.
                        foreach (var host in from a in context.VirtualHosts where a.id == hoster.id select a)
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
                            host.nginxserver = hoster.nginxserver;
                            host.zeroconf = hoster.zeroconf;
                            host.NginxDirectoryIndex = hoster.NginxDirectoryIndex;
                            host.NginxAutoIndex = hoster.NginxAutoIndex;
                            host.NginxTryFiles = hoster.NginxTryFiles;
                            host.NginxCustom = hoster.NginxCustom;
                            host.NginxAllow = hoster.NginxAllow;
                            host.NginxDeny = hoster.NginxDeny;
                            host.NginxAllowText = hoster.NginxAllowText;
                            host.NginxDenyText = hoster.NginxDenyText;
                            host.NginxAdditionalParameters = hoster.NginxAdditionalParameters;
                            host.EditorDocumentRootSelected = hoster.EditorDocumentRootSelected;
                            host.EditorDocumentRoot = hoster.EditorDocumentRoot;
                            host.GUID = hoster.GUID;
                            host.IsSSLCertificateChainFile = hoster.IsSSLCertificateChainFile;
                            host.SSLCertificateChainFile = hoster.SSLCertificateChainFile;
                            host.IsOnlyAllowTLS = hoster.IsOnlyAllowTLS;
                            host.cloudFileId = hoster.cloudFileId;
                            host.cloudLastSave = hoster.cloudLastSave;
                            host.cloudFileRev = hoster.cloudFileRev;
                            host.cloudFileSizeExt = hoster.cloudFileSizeExt;
                            host.cloudLastSaveDateTime = hoster.cloudLastSaveDateTime;
                            host.cloudLastLoadDateTime = hoster.cloudLastLoadDateTime;
                            host.ContentHash = hoster.ContentHash;
                            host.IncludesNOEXEC = hoster.IncludesNOEXEC;
                            host.remoteEnable = hoster.remoteEnable;
                            host.publicUrl = hoster.publicUrl;
                            host.protocolType = hoster.protocolType;
                            host.remotePort = hoster.remotePort;
                            host.remoteServer = hoster.remoteServer;
                            host.remoteUsername = hoster.remoteUsername;
                            host.remotePassword = hoster.remotePassword;
                            host.remotePath = hoster.remotePath;
                            host.remoteMySqlUsername = hoster.remoteMySqlUsername;
                            host.remoteMySqlPassword = hoster.remoteMySqlPassword;
                            host.remoteMySQLDBname = hoster.remoteMySQLDBname;
                            host.remoteMySQLDBhost = hoster.remoteMySQLDBhost;
                            host.ParentGUID = hoster.ParentGUID;
                            host.GroupType = hoster.GroupType;
                            host.AccessSSLHostOnHttp = hoster.AccessSSLHostOnHttp;


                            // This deferred LINQ query over the stored aliases owned by this row
                            // runs again on each SingleOrDefault call below and again at ToList.
                            var alliaseList = context.VirtualHostServerAlias.Where(ali => ali.hostid == host.id);
                            // Upsert pass: each alias in the UI list either updates the stored
                            // alias with the same id or is added as a new alias under this row.
                            foreach (var alias in hoster.VirtualHostServerAliases)
                            {
                                // Aliases are matched by id only. A UI alias with id 0 matches no
                                // stored alias, so it takes the else branch and is added as new.
                                var parent = alliaseList.SingleOrDefault(b => b.id == alias.id);
                                if (parent != null)
                                {
                                    parent.dnsprovider = alias.dnsprovider;
                                    parent.serveralias = alias.serveralias;
                                    parent.localnameresolution = alias.localnameresolution;
                                    parent.GUID = alias.GUID;
                                }
                                else
                                {
                                    // The new alias is added through the row's own collection and
                                    // keeps the UI alias's hostid.
                                    host.VirtualHostServerAliases.Add(new VirtualHostServerAlias()
                                    {
                                        hostid = alias.hostid,
                                        serveralias = alias.serveralias,
                                        localnameresolution = alias.localnameresolution,
                                        dnsprovider = alias.dnsprovider,
                                        GUID = alias.GUID
                                    });
                                }
                            }

                            // Removal pass: ToList takes the stored aliases once, so removals
                            // below do not change the sequence being looped over. Each stored
                            // alias whose id is not in the UI host's list is removed. For example,
                            // stored ids 4 and 7 with UI ids 4 and 0 remove 7. SingleOrDefault
                            // throws InvalidOperationException if the UI list holds two aliases
                            // with the same id as a stored one.
                            foreach (var alias in alliaseList.ToList())
                            {
                                var parent = hoster.VirtualHostServerAliases.SingleOrDefault(b => b.id == alias.id);
                                if (parent == null)
                                {
                                    var results = context.VirtualHostServerAlias.Where(b => b.id == alias.id);
                                    foreach (var item in results)
                                    {
                                    }

                                    var single = results.SingleOrDefault(x => x.id == alias.id);
                                    context.VirtualHostServerAlias.Remove(single);
                                }
                            }


                            if (host.installedPackages.Count == 0)
                            {
                                var packs = context.PackageInstalled.Where(al => al.virtualhostid == host.id);
                                foreach (var pack in packs)
                                {
                                }
                            }

                            // Packages are matched on virtualhostid plus GUID within the row's own
                            // package collection, not on package id. A match has every field
                            // overwritten; otherwise a copy is added. Stored packages that are not
                            // in the UI list are not removed in this method.
                            foreach (var pack in hoster.installedPackages)
                            {
                                var parent = host.installedPackages.SingleOrDefault(b =>
                                    b.virtualhostid == pack.virtualhostid && b.GUID == pack.GUID);
                                if (parent != null)
                                {
                                    parent.active = pack.active;
                                    parent.dbname = pack.dbname;
                                    parent.logourl = pack.logourl;
                                    parent.packagename = pack.packagename;
                                    parent.sitename = pack.sitename;
                                    parent.sitepath = pack.sitepath;
                                    parent.unistallPaths = pack.unistallPaths;
                                    parent.startpage = pack.startpage;
                                    parent.sitepathadmin = pack.sitepathadmin;
                                    parent.version = pack.version;
                                    parent.virtualhostid = pack.virtualhostid;
                                    parent.description = pack.description;
                                    parent.adminUrlString = pack.adminUrlString;
                                    parent.apiVersion_A = pack.apiVersion_A;
                                    parent.manifestUrlString = pack.manifestUrlString;
                                    parent.enabled = pack.enabled;
                                    parent.multi_A = pack.multi_A;
                                    parent.openInBrowserUrlString = pack.openInBrowserUrlString;
                                    parent.tablePrefix_A = pack.tablePrefix_A;
                                    parent.logoImage = pack.logoImage;
                                    parent.requiredPort = pack.requiredPort;
                                    parent.SSLRequired = pack.SSLRequired;
                                    parent.GUID = pack.GUID;
                                }
                                else
                                {
                                    host.installedPackages.Add(new PackageInstalled()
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
                                        description = pack.description,
                                        adminUrlString = pack.adminUrlString,
                                        apiVersion_A = pack.apiVersion_A,
                                        manifestUrlString = pack.manifestUrlString,
                                        enabled = pack.enabled,
                                        multi_A = pack.multi_A,
                                        openInBrowserUrlString = pack.openInBrowserUrlString,
                                        tablePrefix_A = pack.tablePrefix_A,
                                        logoImage = pack.logoImage,
                                        requiredPort = pack.requiredPort,
                                        SSLRequired = pack.SSLRequired,
                                        GUID = pack.GUID
                                    });
                                }
                            }
                        }
                    }
                }


                // Called once, after every host has been staged and before the read-back loop
                // below, which finds rows by their field values to recover ids.
                SaveContext(context, data);


                // Every host written above, top-level entries and child hosts alike, is read back
                // by this loop.
                foreach (var hoster in toWriteVhosts)
                {
                    // Only hosts still at id 0 need their id recovered. A host inserted with a
                    // positive id keeps that id and skips this lookup.
                    if (hoster.id == 0)
                    {
                        // The stored row is found by servername plus documentroot. If several rows
                        // match, the id of the last one enumerated wins, for example rows 5 then 9
                        // give 9. With no match the id stays 0.
                        foreach (var item in from a in context.VirtualHosts
                            where a.servername == hoster.servername && a.documentroot == hoster.documentroot
                            select a)
                        {
                            hoster.id = item.id;
                        }
                    }

                    foreach (var alias in hoster.VirtualHostServerAliases)
                    {
                        // An alias still at id 0 first takes the host's id as its hostid, so the
                        // lookup searches under that host. This depends on hoster.id having been
                        // recovered just above; a host left at 0 searches under hostid 0.
                        if (alias.id == 0)
                        {
                            alias.hostid = hoster.id;
                            // The match uses hostid, serveralias, dnsprovider, localnameresolution
                            // and GUID. As with hosts, the last matching row's id wins, and with
                            // no match the alias id stays 0.
                            foreach (var item in from a in context.VirtualHostServerAlias
                                where a.hostid == alias.hostid && a.serveralias == alias.serveralias &&
                                      a.dnsprovider == alias.dnsprovider && a.localnameresolution == alias.localnameresolution &&
                                      a.GUID == alias.GUID
                                select a)
                            {
                                alias.id = item.id;
                            }
                        }
                    }


                    foreach (var pack in hoster.installedPackages)
                    {
                        // Packages still at id 0 are recovered the same way. virtualhostid is set
                        // to the host id, then a stored package with the same virtualhostid,
                        // sitepath and sitename supplies its id. GUID is not part of this match,
                        // unlike the match used during the update.
                        if (pack.id == 0)
                        {
                            pack.virtualhostid = hoster.id;
                            foreach (var item in from a in context.PackageInstalled
                                where a.virtualhostid == pack.virtualhostid && a.sitepath == pack.sitepath &&
                                      a.sitename == pack.sitename
                                select a)
                            {
                                pack.id = item.id;
                            }
                        }
                    }
                }
            }
        }

        private void TestVelvito_Click(object sender, RoutedEventArgs e)
        {
        }


        // cloud layer
        private void CloudLayerChangeState(bool state)
        {
            // Dispatcher.Invoke runs the change on the UI thread and blocks until it finishes, so
            // worker threads can call this method. When state is true, the shared cancel flag is
            // cleared and the selected host shows "Working...". When state is false, the host's
            // working and progress flags are both cleared and the message becomes "---", while the
            // cancel flag is left as it is. With no selected host, only the cancel flag can
            // change, and only when state is true.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    if (state)
                    {
                        data.CloudCancelOperation = false;

                        if (data.SelectedVirtualHost != null)
                        {
                            data.SelectedVirtualHost.IsCloudWorking = state;
                            data.SelectedVirtualHost.CloudWorkingMessage = "Working...";
                        }
                    }
                    else
                    {
                        if (data.SelectedVirtualHost != null)
                        {
                            data.SelectedVirtualHost.IsCloudWorking = state;
                            data.SelectedVirtualHost.CloudWorkingMessage = "---";
                            data.SelectedVirtualHost.IsCloudProgress = state;
                        }
                    }
                }));
        }

        /// <summary>
        /// Sets only the selected host's progress flag, on the UI thread, blocking until done. It
        /// does nothing when no host is selected.
        /// </summary>
        private void CloudOPerationProgress(bool state)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { if (data.SelectedVirtualHost != null) data.SelectedVirtualHost.IsCloudProgress = state; }));
        }

        /// <summary>
        /// Puts the UI into the working state before a cloud operation and clears the shared cancel
        /// flag. Because Dispatcher.Invoke is synchronous, the selected host already shows
        /// "Working..." when the assignment below runs.
        /// </summary>
        private void SetCloudInitOperations()
        {
            CloudLayerChangeState(true);
            data.CloudCancelOperation = false;
        }
    }
}
