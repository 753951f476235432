/*
 * Handles the control panel's menu, navigation and template commands, and groups virtual hosts by
 * PHP version and port for the nginx server. A template menu item's name selects a template file
 * name. That file is taken from the user templates folder, or seeded there from an embedded
 * resource, and then edited. Afterwards the user is asked whether to restart servers through
 * ApplyChangesAndRestartServers. Each nginx helper rebuilds the port and version grouping from
 * hostController and appDataSettings with the argument 9100, so no grouping is cached between
 * calls. Export and import move the user templates folder to and from a zip archive chosen in a
 * file dialog.
 */
using AutoMapper;
using CefSharp;
using GongSolutions.Wpf.DragDrop;
using MAMPCore.Model;
using MAMPCore.Servers;
using MAMPCore.Settings.Manager;
using MAMPCore.Utility;
using ZENVOFEN.Properties;
using ZENVOFEN.Services;
using ZENVOFEN.Windows;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ResourceManager = MAMPCore.Utility.ResourceManager;
using Settings = MAMPCore.Settings.Settings;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Walks the three-level grouping (port, then PHP version, then hosts) into a local
        /// builder. It writes one tagged line per port, one per version, and one "servername hostip
        /// phpversion" line per host.
        /// </summary>
        private void BuildNginxPortGroupsText()
        {
           // Uses the same 9100 argument as StartNginx, StopNginx and TestNginxConfiguration, so
           // all of them work from the same grouping of hosts.
           Dictionary< int,Dictionary<string, ICollection<VirtualHosts>>> pairs = PHPSettings.GetNginxPortConfigurations(9100, this.hostController, appDataSettings);

            StringBuilder stringBuilder = new StringBuilder();

            foreach( var pair in pairs)
            {
                stringBuilder.AppendLine("<phpport>"+ pair.Key.ToString()+"</phpport>");

                foreach(var group in pair.Value)
                {
                    stringBuilder.AppendLine("<php-version>" + group.Key + "<php-version>");

                    // ToList snapshots the host collection before it is enumerated.
                    foreach(var item in group.Value.ToList())
                    {
                        stringBuilder.AppendLine(item.servername + " " + item.hostip + " " + item.phpversion);
                    }
                }
            }
        }

        /// <summary>
        /// Two-level form of the grouping above: PHP version key to hosts, with no port level. Each
        /// version header is followed by one line per host.
        /// </summary>
        private void GetPHPVersionsForNginx()
        {
            Dictionary<string, ICollection<VirtualHosts>> pairs  = PHPSettings.GetAllHostsPerPhpVersion(this.hostController, appDataSettings);

            StringBuilder stringBuilder = new StringBuilder();

            foreach (var pair in pairs)
            {
                stringBuilder.AppendLine("<!!>" + pair.Key + "<!!>");

                foreach (var item in pair.Value.ToList())
                {
                 stringBuilder.AppendLine(item.servername + " " + item.hostip + " " + item.phpversion);
                }
            }
        }

        /// <summary>
        /// Acts as a toggle: if the server reports that it is running, this stops it instead of
        /// starting it, so two calls in a row start and then stop.
        /// </summary>
        private void StartNginx()
        {
            // The grouping is rebuilt on every call, so host or version changes made since the
            // last call are picked up.
            Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> pairs = PHPSettings.GetNginxPortConfigurations(9100, this.hostController, appDataSettings);

            // The instance is bound to the loopback address and the current grouping. It is
            // created fresh here only to check state and to start.
            NginxWebServerPRO nginx = new NginxWebServerPRO("127.0.0.1", pairs);

            if(nginx.IsRunning())
            {
                // StopNginx builds its own instance from a new grouping rather than reusing this
                // one.
                StopNginx();
            }
            else
            {
                nginx.StartProcesses(null);
            }
        }

        private void StopNginx()
        {
            Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> pairs = PHPSettings.GetNginxPortConfigurations(9100, this.hostController, appDataSettings);

            NginxWebServerPRO nginx = new NginxWebServerPRO("127.0.0.1", pairs);

            nginx.StopProcesses();
        }

        /// <summary>
        /// Shows the result of a host lookup, then regenerates the nginx configuration: the
        /// template text goes through NginxConfigurator's host-section generation and is saved,
        /// cleaned, to the app's nginx save path, replacing that file.
        /// </summary>
        private void TestNginxConfiguration()
        {
                        // This grouping feeds both the lookup shown below and the configurator, so
                        // both see the same hosts.
                        Dictionary<int, Dictionary<string, ICollection<VirtualHosts>>> pairs = PHPSettings.GetNginxPortConfigurations(9100, this.hostController, appDataSettings);

             // When no host matches, an empty message is shown and the configuration is still
             // written.
             MessageBox.Show(pairs.
                       SelectMany(x         => x.Value).
                       Where(y              => y.Key == "7.0.0").
                       SelectMany(vh        => vh.Value).
                       Where(sh             => sh.servername == "host-11" && string.IsNullOrEmpty(sh.hostip) && sh.sslenabled).
                       FirstOrDefault()?.
                       servername
                       );

            // Target path where the generated nginx configuration is written.
            string defaultConfiguration = ConfManager.GetConfSavePathForApp("nginx", string.Empty, null);

            // Template text is loaded first because GenerateHostsSection takes it as input and
            // returns the text with server blocks added.
            string templateFile = ConfManager.GetConfigurationTextForApp("nginx", string.Empty);
            List<string> phpSettings = PHPSettings.InitPhpSettings();

            // Gets the default PHP version and the localhost document root. That root is null when
            // no host has id 1; GetLocalHostDocumentRoot logs that case.
            NginxConfigurator starter = new NginxConfigurator(appDataSettings, this.hostController, Settings.GetBaseMampPath(), false, false, phpSettings, appDataSettings.phpversion, GetLocalHostDocumentRoot(), pairs);
            SimpleLogger.Add2LogDirectly("Generate Server Blocks for nginx section.");
            // The returned text replaces the template so that the save below writes the generated
            // version.
            templateFile =  starter.GenerateHostsSection(templateFile);

            // Excess text is removed before saving; any previous file at this path is overwritten.
            FileManager.SaveTextToFile(defaultConfiguration, FileManager.CleanConfigFileTextFromExccess(templateFile));
        }

        /// <summary>
        /// Builds the version-to-hosts map by hand and shows it in a message box. The default PHP
        /// version comes first, holding hosts with no version or with the default one, and each
        /// other distinct version follows. Example: default "7.4", with hosts A(""), B("8.0"),
        /// C("7.4") and D("8.0"), gives {"7.4": [A, C], "8.0": [B, D]}.
        /// </summary>
        private void TestNginxConfiguration_OLD()
        {
            // This list still includes hosts whose version equals the default. The check below
            // keeps them out of the extra groups.
            List<VirtualHosts> nonDefaults = this.hostController.virtualHosts.Where(x => !string.IsNullOrEmpty(x.phpversion)).ToList();

            Dictionary<string, ICollection<VirtualHosts>> VirtualHostDictionary = new Dictionary<string, ICollection<VirtualHosts>>();

            Dictionary<string, List<VirtualHosts>> phpVersionsGroups = new Dictionary<string, List<VirtualHosts>>();

            // The default key is added first so the loop below can skip it; Dictionary.Add throws
            // on a duplicate key.
            phpVersionsGroups.Add(appDataSettings.phpversion, new List<VirtualHosts>());


            foreach (VirtualHosts host in nonDefaults)
            {
                // A new group is added only for a non-blank version that differs from the default
                // and has not been seen yet. Hosts sharing a version therefore create a single
                // key.
                if ((!string.IsNullOrEmpty(host.phpversion) && !string.IsNullOrWhiteSpace(host.phpversion)) && host.phpversion != appDataSettings.phpversion && !phpVersionsGroups.ContainsKey(host.phpversion))
                {
                    phpVersionsGroups.Add(host.phpversion, new List<VirtualHosts>());
                }
            }


            // Copies the collected version keys into a list, in insertion order, with the default
            // first.
            List<string> phpVersionKeys = new List<string>();

            foreach(var phpVersionGroup in phpVersionsGroups)
            {
                phpVersionKeys.Add(phpVersionGroup.Key);
            }

            // Blank, whitespace-only and default versions all count as default hosts.
            List <VirtualHosts> defaultHosts = this.hostController.virtualHosts.Where(x => string.IsNullOrEmpty(x.phpversion) || string.IsNullOrWhiteSpace(x.phpversion) || x.phpversion == appDataSettings.phpversion).ToList();
            VirtualHostDictionary.Add(appDataSettings.phpversion, defaultHosts);

            foreach (String phpVersionString in phpVersionKeys)
            {
                // The default version was already added at the line above the loop; adding it
                // again would throw.
                if(phpVersionString != appDataSettings.phpversion)
                {
                    // Uses exact string comparison, so a version must match its key character for
                    // character to join the group.
                    List<VirtualHosts> vh = this.hostController.virtualHosts.Where(x => x.phpversion == phpVersionString).ToList();
                    VirtualHostDictionary.Add(phpVersionString, vh);
                }
            }

            StringBuilder stringBuilder = new StringBuilder();

            foreach(var pair in VirtualHostDictionary)
            {
                // Each group gets a marked header line with its version, followed by one line per
                // host.
                stringBuilder.AppendLine("<>" + pair.Key + "<>");
                foreach (var item in pair.Value)
                {
                    stringBuilder.AppendLine(item.servername + " " + item.hostip + " " + item.phpversion);
                }
            }
           
                MessageBox.Show(stringBuilder.ToString(), "hollis", MessageBoxButton.OK, MessageBoxImage.Warning);

        }

        /// <summary>
        /// Returns the documentroot for the default host (localhost)
        /// </summary>
        /// <returns></returns>
        private string GetLocalHostDocumentRoot()
        {
            // When no host has id 1, the null is logged and returned to the caller.
            VirtualHosts localhost = GetLocalHost();

            if(localhost != null)
            {
                return localhost.documentroot;
            }

            SimpleLogger.Add2LogDirectly("ERROR: It returns null for localhost.");
            return null;
        }
        /// <summary>
        /// Localhost is identified by id 1. SingleOrDefault returns null when no host has that id
        /// and throws InvalidOperationException if more than one does.
        /// </summary>
        private VirtualHosts GetLocalHost()
        {
            return this.hostController.virtualHosts.SingleOrDefault(x => x.id == 1);
        }

        /// <summary>
        /// These service buttons only forward to NavigationManager with the matching PageSelect
        /// value.
        /// </summary>
        private void ApacheCtl_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.Apache);
        }

        private void NginxCtl_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.Nginx);
        }

        private void MySQLCtl_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.MySQL);
        }

        private void DNSCtl_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.DynDNS);
        }

        private void SMTPCtl_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.SMTP);
        }



        /// <summary>
        /// Maps the full model onto the smaller JSON model with AutoMapper, which matches
        /// properties by name, then writes it to a fixed file as indented JSON.
        /// </summary>
        private void SaveDataToJsonExperminental(Infrastructure.Services.Model data)
        {
            // This instance is replaced by the mapper's result before serialization.
            Model.ModelSmallForJson model = new Model.ModelSmallForJson();

            // The mapper configuration is built again on every call.
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<Infrastructure.Services.Model, Model.ModelSmallForJson>()).CreateMapper();

            Model.ModelSmallForJson modelFromMapper = mapper.Map<Infrastructure.Services.Model, Model.ModelSmallForJson>(data);

            model = modelFromMapper;

            if(true)
            {
                string newJSonString = JsonConvert.SerializeObject(model, Formatting.Indented);
                FileManager.SaveTextToFile("d:\\data.json", newJSonString);
            }


        }

        /// <summary>
        /// Functions to call when clicking the corresponding navigation button, no naviation is performed on IDEA/Editor item 
        /// as this would call the Editor page again. This car cause an unmanaged memory exception and crashes the application.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OpenPortsPage_Click(object sender, RoutedEventArgs args)
        {
            NavigationManager.NavigateToPage(PageSelect.Ports);
        }

        private void OpenEditorPage_Click(object sender, RoutedEventArgs args)
        {
            // None !!! Navigation is already done
           
        }

        private void OpenHostsPage_Click(object sender, RoutedEventArgs args)
        {
            
            NavigationManager.NavigateToPage(PageSelect.Hosts);
            
        }

        private void PHPCtl_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.NavigateToPage(PageSelect.PHPLang);
        }

        private void PythonCtl_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PerlCtl_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RubyCtl_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens a template for editing in a modal editor window. The user copy in the templates
        /// folder is seeded from the embedded default only when it does not exist yet, so earlier
        /// edits are kept.
        /// </summary>
        private void MenuItem_Template_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mI = (MenuItem)sender;

            if (mI != null)
            {
               
                // The warning appears only while WarningTemplateEdit is true. Ticking the dialog's
                // checkbox sets it to false, so later clicks skip the warning.
                if (data.WarningTemplateEdit)
                {
                    MessageBoxWithCheckBox userWarning = new MessageBoxWithCheckBox(data, ZENVOFEN.Properties.Resources.ControlPanel_TemplateMessageWarning, ZENVOFEN.Properties.Resources.ControlPanel_TemplateChange, ZENVOFEN.Properties.Resources.MAMPPRO_Warning, ZENVOFEN.Properties.Resources.Template_WarningConfirmClose, false, !data.WarningTemplateEdit);
                    userWarning.ShowDialog();
                    // DialogResult is a nullable bool: both false and a dialog closed without a
                    // result abort the edit.
                    if (userWarning.DialogResult != true)
                    {
                        return;
                    }

                    data.WarningTemplateEdit = !userWarning.OptionChecked;
                }

                string fileName = string.Empty;

                // The menu item name selects the file. Names outside this list leave fileName
                // empty.
                if (mI.Name.ToString() == "apacheConf")
                {
                    fileName = "httpd.conf";
                }
                else if (mI.Name.ToString() == "apacheConfSSL")
                {
                    fileName = "httpd-ssl.conf";
                }
                else if (mI.Name.ToString().StartsWith("php"))
                {
                    // Every "x" in the item name becomes "."; for example, "php8x2x0" gives
                    // "php8.2.0.ini".
                    fileName = mI.Name.ToString().Replace("x", ".")+".ini";
                }
                else if (mI.Name.ToString() == "nginxconf")
                {
                    fileName = "nginx.conf";
                }
                else if (mI.Name.ToString() == "mysqlconf")
                {
                    fileName = "my.ini";
                }

                // The file name is appended directly to the folder path, so the folder string has
                // to end with a separator.
                string dataPath = Settings.GetCurrentUserTemplatesFolder() + fileName;
                
                if (!File.Exists(dataPath))
                {
                    ResourceManager resourceManager = new ResourceManager();

                    // The embedded resource name is the templates namespace prefix followed by the
                    // file name.
                    String resourceText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates."+fileName);

                    // If no embedded resource has this name, the default PHP ini template is used
                    // instead.
                    if(resourceText == null)
                    {
                        resourceText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.php.default.ini");
                    }

                    FileManager.SaveTextToFile(dataPath, resourceText);
                }

                // The editor receives AfterTemplateEditSave as a callback. After the dialog
                // closes, a save reported through templateSaved triggers the restart prompt once
                // more.
                EditorTemplates p = new EditorTemplates(data, dataPath, AfterTemplateEditSave);
                p.ShowDialog();

                if(p.templateSaved)
                {
                    AfterTemplateEditSave(false);
                }
            }
        }

        /// <summary>
        /// Changes are applied either way; the user's answer only decides the restart flag passed
        /// to ApplyChangesAndRestartServers.
        /// </summary>
        private void AfterTemplateEditSave(bool servers)
        {
             if (ShowAlertTemplateRestartDialog())
             {
                 ApplyChangesAndRestartServers(null, null, true);
             }
             else
             {
                 ApplyChangesAndRestartServers(null, null, false);
             }

        }

        /// <summary>
        /// Returns true only for Yes; No or closing the box returns false.
        /// </summary>
        private bool ShowAlertTemplateRestartDialog()
        {
            if (MessageBox.Show(Application.Current.MainWindow,ZENVOFEN.Properties.Resources.ControlPanel_restartservers , ZENVOFEN.Properties.Resources.ControlPanel_AlertTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same warning and name-to-file mapping as MenuItem_Template_Click. It then
        /// writes the embedded default over the user template file every time, and opens it as a
        /// tab on the editor page instead of a modal window.
        /// </summary>
        private void MenuItem_Template_Click2(object sender, RoutedEventArgs e)
        {

            MenuItem mI = (MenuItem)sender;

            if (mI != null)
            {

                if (data.WarningTemplateEdit)
                {
                    MessageBoxWithCheckBox userWarning = new MessageBoxWithCheckBox(data, ZENVOFEN.Properties.Resources.ControlPanel_TemplateMessageWarning, ZENVOFEN.Properties.Resources.ControlPanel_TemplateChange, ZENVOFEN.Properties.Resources.MAMPPRO_Warning, ZENVOFEN.Properties.Resources.Template_WarningConfirmClose, false, !data.WarningTemplateEdit);
                    userWarning.ShowDialog();
                    if (userWarning.DialogResult != true)
                    {
                        return;
                    }

                    data.WarningTemplateEdit = !userWarning.OptionChecked;
                }

                string fileName = null;

                if (mI.Name.ToString() == "apacheConf")
                {
                    fileName = "httpd.conf";
                }
                else if (mI.Name.ToString() == "apacheConfSSL")
                {
                    fileName = "httpd-ssl.conf";
                }
                else if (mI.Name.ToString().StartsWith("php"))
                {
                    fileName = mI.Name.ToString().Replace("x", ".") + ".ini";
                }
                else if (mI.Name.ToString() == "mysqlconf")
                {
                    fileName = "my.ini";
                }
                else if (mI.Name.ToString() == "nginxconf")
                {
                    fileName = "nginx.conf";
                }
                // An item name outside the mapping stops the handler with an exception before any
                // file is written.
                if (fileName == null)
                {
                    throw new Exception("Template file is missing command name to open template file");
                }

                ResourceManager resourceManager = new ResourceManager();

                String resourceText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates." + fileName);

                if (resourceText == null)
                {
                    resourceText = ResourceManager.GetResourceText("MAMPCore.Resources.Templates.php.default.ini");
                }

                string dataPath = Settings.GetCurrentUserTemplatesFolder() + fileName;

                // The file is written even if it exists, so earlier edits to that template are
                // replaced by the embedded default.
                FileManager.SaveTextToFile(dataPath,resourceText);

                // The tab is added before navigation so that the editor page shows the file when
                // it opens.
                NavigationManager.pageEditor.AddTabItem(dataPath);
                NavigationManager.NavigateToPage(PageSelect.Editor);
             
            }
        }

        
        /// <summary>
        /// After confirmation, it deletes the user template files and writes fixed values to the
        /// Apache, SSL and MySQL port fields and to the two startup flags. It then applies the
        /// changes with a restart.
        /// </summary>
        private void MenuItem_Develeopment_Settings(object sender, RoutedEventArgs e)
        {
            Window win = new MessageBoxWithCheckBox(data, ZENVOFEN.Properties.Resources.ControlPanel_Factorysettings, null, ZENVOFEN.Properties.Resources.ControlPanel_SettingsChanged, null, true, true, false, true);
            win.ShowDialog();
            if (win.DialogResult == true)
            {
                log.Add2Log("I", "MAMP PRO is resetting to development settings.");

                // With the user copies removed, the template menu handlers seed fresh files from
                // the embedded defaults the next time they run.
                DeleteCurrentUserTemplateFiles();

                data.apacheport = 8888;
                data.sslport = 8890;
                data.mysqlport = 8889;
               
                    data.SystemStartApacheMySQL = false;
   
                    data.StopWhenMAMPStop = true;

                // Passes true as the restart flag, matching a Yes answer in AfterTemplateEditSave.
                ApplyChangesAndRestartServers(null, null, true);
            }
            
        }

        // Delete all files in MAMP/Templates (should only be edited with the help of the editor, "go to template")
        private void DeleteCurrentUserTemplateFiles()
        {

            // The listed names are joined to the folder path. Each file is attempted even if an
            // earlier delete fails, with the result logged as "I" or "E" per file.
            var files = MAMPCore.Utility.FileManager.GetAllFileNamesFromDirectoryWithFileMask(Settings.GetCurrentUserTemplatesFolder(), "*.*");

            foreach (var file in files)
            {
                string path = FileManager.ClearExcessBackSlashes( Settings.GetCurrentUserTemplatesFolder() + file);


                if ( FileManager.DeleteFile(path))
                {
                    log.Add2Log("I", "Deleted template file:" + path);
                }
                else {
                    log.Add2Log("E", "Could not delete template file:" + path);
                }
            }
        }

        private void MenuItem_Live_Settings(object sender, RoutedEventArgs e)
        {
        }

        private void menubackup_Click_1(object sender, RoutedEventArgs e)
        {
            // StartApps is handed to the backup window as its callback.
            Window win = new BackupWindow(data, StartApps);
            win.Owner = this;
            win.ShowDialog();
        }

        private void menurestore_Click_1(object sender, RoutedEventArgs e)
        {
            // The restore window's callback saves the app data before starting the apps.
            Window win = new RestoreWindow(data, DoSaveAppDataAndStartApps);
            win.Owner = this;
            win.ShowDialog();
        }
        
        private void DoSaveAppDataAndStartApps()
        {
            // If saving fails, the apps are not started.
            if(!SaveAppData())
            {
                return;
            }
            
            StartApps();
        }

        

      
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
           
        }

        private void MenuItem_Click_7(object sender, RoutedEventArgs e)
        {
            
            // The preferences window gets the event aggregator and two restart callbacks, one of
            // which unloads the editors first.
            Window win = new Preferences(data, this.eventAggregator, RestartMAMPPROApplication, UnloadEditorsAndRestartMAMPPRO);
            
            win.Owner = this;
            win.ShowDialog();
        }

        /// <summary>
        /// Zips the whole user templates folder into a file chosen by the user. Success is judged
        /// only by whether the archive file exists afterwards.
        /// </summary>
        private void ExportTemplates()
        {
            string fileName = "templatesexport.bak";
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = fileName;
            saveFileDialog.Filter = ZENVOFEN.Properties.Resources.ControlPanel_BackupFilterMask;
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.RestoreDirectory = true;

            // ShowDialog returns a nullable bool; the export runs only when the user confirms the
            // dialog.
            if (saveFileDialog.ShowDialog().Value)
            {
                fileName = saveFileDialog.FileName;

                 // Any existing file at the target is deleted first, so the archive is created
                 // fresh.
                 if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                 _ = saveFileDialog.InitialDirectory;

                Telerik.Windows.Zip.Extensions.ZipFile.CreateFromDirectory(
             Settings.GetCurrentUserTemplatesFolder(),
             fileName,
             Telerik.Windows.Zip.CompressionLevel.Fastest,
             false);

                // A missing archive is reported as a failure, both in the log and in an error box.
                if (FileManager.FileExists(fileName))
                {
                    log.Add2Log("I", "ExportTemplates has finished successfully.");
                    MessageBox.Show(Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_ExportFinishedOk, ZENVOFEN.Properties.Resources.ControlPanel_Export, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    log.Add2Log("E", "ExportTemplates did not finished with successs. There was problem with zip archiver. Please check user access rights for destianation folder and file and target disk file size.");
                    MessageBox.Show(Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_ExportFailed, ZENVOFEN.Properties.Resources.ControlPanel_Export, MessageBoxButton.OK, MessageBoxImage.Error);
                }
               


            }
        }

        /// <summary>
        /// Extracts a chosen archive into the user templates folder. Any exception during
        /// extraction is reported with a warning box instead of being passed on.
        /// </summary>
        private void ImportTemplates()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = ZENVOFEN.Properties.Resources.ControlPanel_BackupFilterMask;
            openFileDialog.FilterIndex = 0;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;

            if (openFileDialog.ShowDialog() == true)
            {
                //Get the path of specified file
                Stream stream;
                // The chosen file is opened through the dialog and then closed before extraction.
                if ((stream = openFileDialog.OpenFile()) != null)
                {
                    stream.Close();
                }

               stream.Close();



                try
                {
                    string filename = openFileDialog.FileName;

                    // Extracts into the same folder that ExportTemplates zips, so an exported
                    // archive can be imported here.
                    Telerik.Windows.Zip.Extensions.ZipFile.ExtractToDirectory(filename, Settings.GetCurrentUserTemplatesFolder());

                    MessageBox.Show(Application.Current.MainWindow, "Import of templates has finished.", "Import", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch( Exception)
                {
                    MessageBox.Show(Application.Current.MainWindow, "Error in import templates. Please check if import file was valid and try again.", "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
       }

        #region "bindings"
        private void OpenMySQLLogBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void OpenPHPLogBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void OpenDNSLogBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion

        private void ApplyCheckForChangesInSettings(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void SwitchQuitApp(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void ApplyCheckForChangesInSettings(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the control panel window.
        /// </summary>
        private void SwitchQuitApp(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {

        }

        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_Click_6(object sender, RoutedEventArgs e)
        {
        }





        /// <summary>
        /// Forwards to the start-all button handler with null arguments.
        /// </summary>
        private void MenuItem_Click_StartAll(object sender, RoutedEventArgs e)
        {
            Button_Click_1(null, null);
        }

        /// <summary>
        /// Forwards to the web start button handler with null arguments.
        /// </summary>
        private void MenuItem_Click_WebStart(object sender, RoutedEventArgs e)
        {
            Button_Click_3(null, null);
        }

        private void menuexport_Click_1(object sender, RoutedEventArgs e)
        {
           ExportTemplates();
        }

        private void menuimport_Click_1(object sender, RoutedEventArgs e)
        {

            // The import runs only after the user answers Yes, because extraction writes into the
            // user templates folder.
            if (MessageBox.Show(Application.Current.MainWindow, ZENVOFEN.Properties.Resources.ControlPanel_importsettings, ZENVOFEN.Properties.Resources.ControlPanel_importsettingsTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ImportTemplates();
            }
        }
    }
}
