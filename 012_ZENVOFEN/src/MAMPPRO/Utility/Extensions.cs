/*
 * Converts the Windows virtual-host model to and from a JSON object that uses Mac-style key names,
 * and adds two small general helpers. ExportAsMacStructure walks a host's Children, skips any
 * named "trash" or "inactive", turns each one into a JObject through ToMacVirtualHost, and adds
 * the resulting JArray to a new JObject. ToWinVirtualHost goes the other way: it fills an existing
 * VirtualHosts from one such JObject and reports failure by returning the exception instead of
 * throwing it. Both directions wrap optional sections (packages, clouds, PHP version, remote
 * account) in their own empty catch blocks. A malformed section is dropped or left half-applied
 * while the rest of the host is still converted.
 */
using MAMPCore.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MAMPPRO.Utility;

/// <summary>
/// General-purpose extension helpers with no link to the virtual-host conversion below.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// A null receiver is replaced by a bare object, so the result is the JSON text of an empty
    /// object rather than the string "null".
    /// </summary>
    public static string ToJson(this object obj, Formatting format = Formatting.Indented)
    {
        return JsonConvert.SerializeObject(obj ?? new object(), format);
    }

    public static int ToInt(this bool b)
    {
        return b ? 1 : 0;
    }
}

    /// <summary>
    /// All helper functions for converting the vHosts.Json to Win/Mac structure and back
    /// </summary>
    internal static class VHostBackupRestoreExtensions
    {
        /// <summary>
        /// Builds one Mac-style host object from a Windows host, using settings only for the
        /// default PHP version. Any exception outside the guarded inner blocks makes it return
        /// null, and ExportAsMacStructure drops that host.
        /// </summary>
        public static JObject ToMacVirtualHost(this VirtualHosts virtualHost, AppSettings settings)
        {
            try
            {
                // The new GUID is written back onto the source host, so exporting changes the
                // model and later exports reuse the same uuid.
                if (virtualHost.GUID == null)
                {
                    virtualHost.GUID = Guid.NewGuid().ToString();
                }

                JObject obj = new JObject();
                obj.Add(new JProperty("documentRoot", virtualHost.documentroot));
                obj.Add(new JProperty("serverName", virtualHost.servername));
                obj.Add(new JProperty("Require", "0")); // Hardcoded as this info is not relevant on Win-Version
                // Unlike the other flags, this one is written as the number 1 or 0, and
                // ToWinVirtualHost reads it back with int.Parse, so the numeric form must be kept.
                obj.Add(new JProperty("allowNginx", virtualHost.NginxAllow ? 1 : 0));
                obj.Add(new JProperty("FollowSymLinks", virtualHost.FollowSymLinks));
                obj.Add(new JProperty("MultiViews", virtualHost.MultiViews));
                obj.Add(new JProperty("uuid", virtualHost.GUID));
                obj.Add(new JProperty("bonjour", virtualHost.bonjour));
                obj.Add(new JProperty("SymLinksifOwnerMatch", virtualHost.SymLinksIfOwnerMatch));
                obj.Add(new JProperty("ssl", virtualHost.sslenabled));
                obj.Add(new JProperty("ExecCGI", virtualHost.ExecCGI));
                obj.Add(new JProperty("namo", false));
                obj.Add(new JProperty("denyNginx", virtualHost.NginxDeny));
                obj.Add(new JProperty("Includes", virtualHost.Includes));
                obj.Add(new JProperty("additionalNginx", virtualHost.NginxAdditionalParameters));
                obj.Add(new JProperty("AllowOverride", virtualHost.DirectoryAllowOverride));
                obj.Add(new JProperty("local", virtualHost.localnameresolution));
                obj.Add(new JProperty("useWithNginx", virtualHost.nginxserver));
                // Always the inverse of useWithNginx, so exactly one of the two server flags is
                // true in the output.
                obj.Add(new JProperty("useWithApache", !virtualHost.nginxserver));
                obj.Add(new JProperty("sslOnlyAllowTLS", virtualHost.IsOnlyAllowTLS));

                // Installed Packages
                if (virtualHost.installedPackages is not null
                    && virtualHost.installedPackages.Count > 0)
                {
                    // Holds one object per non-null package. A package whose fields throw while
                    // being read is skipped instead of aborting the whole host.
                    JArray installedExtras = new JArray();
                    foreach (var package in virtualHost.installedPackages)
                    {
                        if (package is not null)
                        {
                            JObject extra = new JObject();
                            try
                            {
                                // for some reason it can crash if Mac-Version did not had an object entry in json
                                try
                                {
                                    JArray uninstallObjects = new JArray();
                                    // unistallPaths holds quoted entries joined by commas, the
                                    // form built at import. For example "\"a\",\"b\"" splits into
                                    // "\"a" and "b\"", and stripping the quotes gives a and b. If
                                    // the string is null, Split throws, the inner catch swallows
                                    // it, and the package is exported without an "objects" key.
                                    var items = package.unistallPaths.Split(new string[] { "\",\"" }, StringSplitOptions.None);
                                    foreach (var item in items)
                                    {
                                        if (!string.IsNullOrWhiteSpace(item))
                                        {
                                            uninstallObjects.Add(item.Replace("\"", ""));
                                        }
                                    }
                                    extra.Add(new JProperty("objects", uninstallObjects));
                                }
                                catch (Exception)
                                {
                                }

                                extra.Add(new JProperty("apiVersion", package.apiVersion_A));
                                extra.Add(new JProperty("openInBrowserUrlString", package.openInBrowserUrlString ?? null));
                                extra.Add(new JProperty("version", package.version));
                                extra.Add(new JProperty("multi", package.multi_A));
                                extra.Add(new JProperty("requiredPort", package.requiredPort));
                                extra.Add(new JProperty("path", string.IsNullOrWhiteSpace(package.sitepath) ? "<document root>" : package.sitepath));
                                extra.Add(new JProperty("manifestUrlString", package.manifestUrlString));
                                extra.Add(new JProperty("adminUrlString", package.adminUrlString));
                                // "image" is left out when no logo is set, which is why import
                                // checks for the key before reading it.
                                if (!string.IsNullOrWhiteSpace(package.logoImage))
                                {
                                    extra.Add(new JProperty("image", package.logoImage));
                                }
                                extra.Add(new JProperty("enabled", package.enabled));
                                extra.Add(new JProperty("needsSsl", package.SSLRequired));
                                extra.Add(new JProperty("name", package.packagename));
                                extra.Add(new JProperty("dbname", package.dbname));
                                extra.Add(new JProperty("prefix", package.tablePrefix_A));
                            }
                            catch (Exception)
                            {
                                // Any failure while filling this package's properties drops just
                                // this package, and the loop moves on to the next one.
                                continue;
                            }
                            installedExtras.Add(extra);
                        }
                    }
                    // The key is written only if at least one package survived, so a host whose
                    // packages all failed has no "installedExtras" at all.
                    if (installedExtras.Count > 0)
                    {
                        obj.Add(new JProperty("installedExtras", installedExtras));
                    }
                }
                // A null host phpversion means the host follows the global setting. versionString
                // then takes settings.phpversion, isDefaultEntry is true, and displayName reads
                // "Default (X)", where X is that global version.
                obj.Add(new JProperty("phpVersion", new JObject
                {
                    new JProperty("versionString", virtualHost.phpversion ?? settings.phpversion),
                    new JProperty("isDefaultEntry", virtualHost.phpversion == null),
                    new JProperty("displayName", virtualHost.phpversion != null
                        ? virtualHost.phpversion
                        : $"Default ({settings.phpversion})")
                }));

                // Only a Dropbox entry is written. Null strings become "" so every key exists and
                // import can call ToString on it, while the size is written as stored.
                JObject obj2 = new JObject();
                obj2.Add("Dropbox", new JObject
                {
                    new JProperty("cloudName", "Dropbox"),
                    new JProperty("cloudFileRev", virtualHost.cloudFileRev ?? ""),
                    new JProperty("cloudFileSize", virtualHost.cloudFileSizeExt),
                    new JProperty("cloudLastSave", virtualHost.cloudLastSave ?? ""),
                    new JProperty("cloudFileId", virtualHost.cloudFileId ?? "")
                });
                obj.Add("clouds", obj2);

                // Databases Export List
                if (virtualHost.VirtualHostDatabases is not null
                    && virtualHost.VirtualHostDatabases.Count > 0)
                {
                    JArray dbJsonArray = new JArray();
                    foreach (var database in virtualHost.VirtualHostDatabases)
                    {
                        // Databases with a blank name are skipped, as are tables with a blank
                        // name. "database" is always true.
                        if (!string.IsNullOrWhiteSpace(database.name))
                        {
                            JArray dbExtrasJsonArray = new JArray();
                            foreach (var extraTable in database.Tables)
                            {
                                if (!string.IsNullOrWhiteSpace(extraTable.TableName))
                                {
                                    dbExtrasJsonArray.Add(extraTable.TableName);
                                }
                            }

                            dbJsonArray.Add(new JObject
                            {
                                new JProperty("name", database.name),
                                new JProperty("database", true),
                                new JProperty("extra", database.extras),
                                new JProperty("items",dbExtrasJsonArray)
                            });
                        }
                    }
                    // This key is added whenever the list is non-empty, even if every entry was
                    // skipped and the array stays empty.
                    obj.Add(new JProperty("databases", dbJsonArray));
                }

                // Written for every host, because import reads this key unconditionally and fails
                // without it.
                obj.Add(new JProperty("usesRemoteServer", virtualHost.remoteEnable));
                if (virtualHost.remoteEnable)
                {
                    try
                    {
                        // The account block exists only when remote use is on. privateKeyPath is
                        // always written empty, and a failure here drops just this block.
                        obj.Add(new JProperty("serverAccount", new JObject
                        {
                            new JProperty("address", virtualHost.remoteServer),
                            new JProperty("protocol", virtualHost.protocolType),
                            new JProperty("port", virtualHost.remotePort),
                            new JProperty("documentRootPath", virtualHost.remotePath),
                            new JProperty("databaseName", virtualHost.remoteMySQLDBname),
                            new JProperty("privateKeyPath", ""),
                            new JProperty("username", virtualHost.remoteUsername),
                            new JProperty("mysqlUsername", virtualHost.remoteMySqlUsername),
                            new JProperty("databaseHost", virtualHost.remoteMySQLDBhost),
                        }));
                    }
                    catch (Exception)
                    { }
                }

                return obj;
            }
            catch (Exception)
            {
            }
            // Reached only through the outer catch. A null result tells the caller to leave this
            // host out.
            return null;
        }

        /// <summary>
        /// Produces the export object for all children of a host. On failure it shows the error in
        /// a message box and returns null, so callers never see an exception.
        /// </summary>
        public static JObject? ExportAsMacStructure(this VirtualHosts virtualHost, AppSettings settings)
        {
            try
            {
                JObject reObject = new JObject();
                JArray structArray = new JArray();

                // avoid using linq since it can crash
                foreach (var sub in virtualHost.Children)
                {
                    if (sub is not null)
                    {
                        // The name is lowercased before the check, so "Trash" and "INACTIVE" are
                        // filtered out as well. A null hostname throws here, which ends the whole
                        // export through the catch below.
                        var name = sub.hostname.ToLower();
                        if (name != "trash"
                            && name != "inactive")
                        {
                            var jobj = sub.ToMacVirtualHost(settings);
                            // A host that failed conversion comes back as null and is left out
                            // silently instead of stopping the export.
                            if (jobj is not null)
                            {
                                structArray.Add(jobj);
                            }
                        }
                    }
                }

                reObject.Add(structArray);
                return reObject;
            }
            catch (Exception ex)
            {
                // The user is told directly, and the null returned below is the only signal the
                // caller gets.
                MessageBox.Show("Failed to create MAMP-Mac structure Json-Object, reason: " + ex.Message, "Error");
            }
            return null;
        }

        /// <summary>
        /// Import VirtualHost settings from Win-Structure - Only the host object
        /// </summary>
        /// <param name="virtualHost">The VirtualHost that should be updated</param>
        /// <param name="json">The Mac vhosts.json structure (array, index 1))</param>
        /// <param name="settings">To update global php version settings</param>
        /// <returns>Null if nothing went wrong or Exception if something did for direct information</returns>
        public static Exception? ToWinVirtualHost(this VirtualHosts virtualHost, JObject json, AppSettings settings)
        {
            // A null host is treated as nothing to do and returns null, the same value that
            // signals success.
            if (virtualHost is null) { return null; }
            if (json is null) { return new NullReferenceException($"'{nameof(json)}' cannot be null!"); }

            try
            {
                // documentRoot and serverName are the only keys whose absence is reported with a
                // specific message. Other required keys fail later through the general catch.
                if (!json.ContainsKey("documentRoot"))
                { return new Exception("'Document Root' is missing."); }

                if (!json.ContainsKey("serverName"))
                { return new Exception("'serverName' is missing."); }

                // Require element or value is not used

                virtualHost.documentroot = json.GetValue("documentRoot").ToString();
                virtualHost.servername = json.GetValue("serverName").ToString();

                if (json.ContainsKey("allowNginx"))
                {
                    // Expects integer text, so "0" gives false and any other number gives true.
                    // Non-numeric text throws FormatException, which the outer catch returns, and
                    // every field set before this point stays changed.
                    virtualHost.NginxAllow = int.Parse(json.GetValue("allowNginx").ToString()) == 0 ? false : true;
                }
                else { virtualHost.NginxAllow = false; }

                if (json.ContainsKey("FollowSymLinks"))
                {
                    // Json.NET booleans print as "True" or "False", and bool.Parse ignores case,
                    // so they round-trip. Each missing flag resets the host's value to false
                    // instead of keeping the old one.
                    virtualHost.FollowSymLinks = bool.Parse(json.GetValue("FollowSymLinks").ToString());
                }
                else { virtualHost.FollowSymLinks = false; }

                if (json.ContainsKey("MultiViews"))
                {
                    virtualHost.MultiViews = bool.Parse(json.GetValue("MultiViews").ToString());
                }
                else { virtualHost.MultiViews = false; }

                if (json.ContainsKey("uuid"))
                {
                    // A missing uuid gets a fresh GUID, so a re-imported host without one is not
                    // matched to its earlier identity.
                    virtualHost.GUID = json.GetValue("uuid").ToString();
                }
                else { virtualHost.GUID = Guid.NewGuid().ToString(); }

                if (json.ContainsKey("bonjour"))
                {
                    virtualHost.bonjour = bool.Parse(json.GetValue("bonjour").ToString());
                }
                else { virtualHost.bonjour = false; }

                if (json.ContainsKey("SymLinksifOwnerMatch"))
                {
                    virtualHost.SymLinksIfOwnerMatch = bool.Parse(json.GetValue("SymLinksifOwnerMatch").ToString());
                }
                else { virtualHost.SymLinksIfOwnerMatch = false; }

                if (json.ContainsKey("ssl"))
                {
                    virtualHost.sslenabled = bool.Parse(json.GetValue("ssl").ToString());
                }
                else { virtualHost.sslenabled = false; }

                if (json.ContainsKey("ExecCGI"))
                {
                    virtualHost.ExecCGI = bool.Parse(json.GetValue("ExecCGI").ToString());
                }
                else { virtualHost.ExecCGI = false; }

                if (json.ContainsKey("denyNginx"))
                {
                    virtualHost.NginxDeny = bool.Parse(json.GetValue("denyNginx").ToString());
                }
                else { virtualHost.NginxDeny = false; }

                if (json.ContainsKey("Includes"))
                {
                    virtualHost.Includes = bool.Parse(json.GetValue("Includes").ToString());
                }
                else { virtualHost.Includes = false; }

                if (json.TryGetValue("additionalNginx", out var nginxParams) && nginxParams is not null)
                {
                    virtualHost.NginxAdditionalParameters = nginxParams.ToString();
                }
                else { virtualHost.NginxAdditionalParameters = ""; }

                if (json.ContainsKey("AllowOverride"))
                {
                    virtualHost.DirectoryAllowOverride = bool.Parse(json.GetValue("AllowOverride").ToString());
                }
                else { virtualHost.DirectoryAllowOverride = false; }

                if (json.ContainsKey("local"))
                {
                    virtualHost.localnameresolution = bool.Parse(json.GetValue("local").ToString());
                }
                else { virtualHost.localnameresolution = false; }

                // Only useWithNginx is read. useWithApache is ignored, because on this side it is
                // just the inverse of nginxserver.
                bool nginx = false;
                if (json.ContainsKey("useWithNginx"))
                {
                    nginx = bool.Parse(json.GetValue("useWithNginx").ToString());
                }
                virtualHost.nginxserver = nginx;

                if (json.ContainsKey("sslOnlyAllowTLS"))
                {
                    virtualHost.IsOnlyAllowTLS = bool.Parse(json.GetValue("sslOnlyAllowTLS").ToString());
                }
                else { virtualHost.IsOnlyAllowTLS = false; }

                // Errors anywhere in this block are swallowed, which leaves phpversion with
                // whatever value it had before.
                if (json.ContainsKey("phpversion"))
                {
                    try
                    {
                        var vh = json.GetValue("phpversion") as JObject;
                        // isDefaultEntry is required. Without it, GetValue returns null, the
                        // ToString call throws, and the host's PHP version is left untouched.
                        var isDefault = bool.Parse(vh.GetValue("isDefaultEntry").ToString());

                        if (vh.TryGetValue("versionString", out var t2) && t2 is not null)
                        {
                            if (isDefault)
                            {
                                // set to default first
                                virtualHost.phpversion = null;
                                // Copies the host's now-null value into the global settings, so
                                // importing a default-entry host clears the global PHP version
                                // too.
                                settings.phpversion = virtualHost.phpversion;
                            }
                            else
                            {
                                virtualHost.phpversion = t2.ToString();
                            }
                        }
                        else if(isDefault
                            && vh.ContainsKey("displayName")
                            )
                        {
                            // Used only when versionString is absent and the entry is marked
                            // default. The display text, for example "Default (X)", becomes the
                            // host's version string as it stands.
                            virtualHost.phpversion = vh.GetValue("displayName").ToString();
                        }
                        else
                        {
                            virtualHost.phpversion = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Dropbox fields are read in the order id, rev, size, last save. A missing or
                // non-numeric field stops the block there, and the fields read before it stay
                // applied.
                if (json.ContainsKey("clouds"))
                {
                    try
                    {
                        var vh = json.GetValue("clouds") as JObject;
                        if (vh.ContainsKey("Dropbox"))
                        {
                            var vht = vh.GetValue("Dropbox") as JObject;

                            virtualHost.cloudFileId = vht.GetValue("cloudFileId").ToString();
                            virtualHost.cloudFileRev = vht.GetValue("cloudFileRev").ToString();
                            virtualHost.cloudFileSizeExt = int.Parse(vht.GetValue("cloudFileSize").ToString());
                            virtualHost.cloudLastSave = vht.GetValue("cloudLastSave").ToString();
                        }
                    }
                    catch (Exception)
                    { }
                }

                // This block has no catch of its own. An entry missing "name" or "extra", or an
                // element that is not an object, aborts the whole import through the outer catch.
                if (json.ContainsKey("databases"))
                {
                    var t = json.GetValue("databases") as JArray;
                    foreach (JObject dbEntry in t)
                    {
                        // Each imported database gets a new GUID and a random non-negative id, so
                        // ids from the source file are not kept.
                        var db = new Databases()
                        {
                            name = dbEntry.GetValue("name").ToString(),
                            extras = bool.Parse(dbEntry.GetValue("extra").ToString()),
                            GUID = Guid.NewGuid().ToString(),
                            IsNewHost = false,
                            id = new Random().Next()
                        };

                        try
                        {
                            // A missing "items" key makes this null, so the loop throws and the
                            // catch swallows it. The database is then added with no tables.
                            var items = dbEntry.GetValue("items") as JArray;
                            foreach (var item in items)
                            {
                                db.Tables.Add(new VirtualHostTables(item.ToString(), Guid.NewGuid().ToString()));
                            }
                        }
                        catch
                        {

                        }

                        // Entries are appended to the existing list, which is not cleared first,
                        // so importing the same JSON twice adds its databases twice.
                        virtualHost.VirtualHostDatabases.Add(db);
                    }
                }

                if (json.ContainsKey("installedExtras"))
                {
                    // Unlike databases, packages replace the host's previous list whenever the key
                    // is present.
                    virtualHost.installedPackages = new List<PackageInstalled>();

                    var t = json.GetValue("installedExtras") as JArray;
                    foreach (JObject package in t)
                    {
                        // Any missing or unparsable required key drops only this package. Packages
                        // parsed before it are kept.
                        try
                        {
                            // light parsing of extras to avoid installer-script complications
                            var eVal = new PackageInstalled();
                            eVal.apiVersion_A = int.Parse(package.GetValue("apiVersion").ToString());
                            eVal.openInBrowserUrlString = package.GetValue("openInBrowserUrlString").ToString();
                            eVal.version = package.GetValue("version").ToString();
                            eVal.multi_A = bool.Parse(package.GetValue("multi").ToString());
                            eVal.requiredPort = int.Parse(package.GetValue("requiredPort").ToString());
                            string sp = package.GetValue("path").ToString();
                            if(sp == "<document root>")
                            {
                                sp = virtualHost.documentroot;
                            }
                            eVal.sitepath = sp ;
                            var uninstallObjects = new List<string>();
                            var items = package.GetValue("objects") as JArray;
                            foreach (var item in items)
                            {
                                if (item is not null && !string.IsNullOrWhiteSpace(item.ToString()))
                                {
                                    // Rebuilds the quoted, comma-joined form that export splits at
                                    // the "objects" step. For example, ["a","b"] becomes
                                    // "\"a\",\"b\"".
                                    uninstallObjects.Add("\"" + item.ToString() + "\"");
                                }
                            }
                            eVal.unistallPaths = string.Join(",", uninstallObjects);

                            eVal.manifestUrlString = package.GetValue("manifestUrlString").ToString();
                            eVal.adminUrlString = package.GetValue("adminUrlString").ToString();
                            // "image" is optional, matching export, which writes it only for a
                            // non-blank logo.
                            if (package.ContainsKey("image"))
                            {
                                eVal.logoImage = package.GetValue("image").ToString();
                            }
                            eVal.enabled = bool.Parse(package.GetValue("enabled").ToString());
                            eVal.SSLRequired = bool.Parse(package.GetValue("needsSsl").ToString());
                            eVal.packagename = package.GetValue("name").ToString();
                            eVal.dbname = package.GetValue("dbname").ToString();
                            virtualHost.installedPackages.Add(eVal);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Required key: if it is missing, GetValue returns null and the exception is
                // returned to the caller after every earlier field has already been applied.
                virtualHost.remoteEnable = bool.Parse(json.GetValue("usesRemoteServer").ToString());
                // Fields are read in a fixed order, and a failure keeps whatever was set before
                // it. privateKeyPath is never read.
                if (json.ContainsKey("serverAccount"))
                {
                    try
                    {
                        var sv = json.GetValue("serverAccount") as JObject;
                        virtualHost.remoteServer = sv.GetValue("address").ToString();
                        virtualHost.protocolType = int.Parse(sv.GetValue("protocol").ToString());
                        virtualHost.remotePort = int.Parse(sv.GetValue("port").ToString());
                        virtualHost.remoteMySQLDBhost = sv.GetValue("databaseHost").ToString();
                        virtualHost.remotePath = sv.GetValue("documentRootPath").ToString();
                        virtualHost.remoteMySQLDBname = sv.GetValue("databaseName").ToString();
                        virtualHost.remoteUsername = sv.GetValue("username").ToString();
                        virtualHost.remoteMySqlUsername = sv.GetValue("mysqlUsername").ToString();
                    }
                    catch (Exception)
                    {
                    }
                }

                // A host without a positive id gets the absolute value of a new GUID string's hash
                // code, so a host that already has an id keeps it.
                if (virtualHost.id <= 0)
                {
                    virtualHost.id = Math.Abs(Guid.NewGuid().ToString().GetHashCode());
                }
            }
            catch (Exception ex)
            {
                // The host is not rolled back. Every field assigned before the failure keeps its
                // new value.
                return ex;
            }
            return null;
        }
    }
