/*
 * Handles the control panel's menu, button, list and dialog events for virtual hosts, installed
 * packages, logs, certificates, templates and column sorting. Most handlers read the selected host
 * from the hosts grid or from WindowBase.selectedVirtualHostData. They then build a site link with
 * NetworkHelper.CreateLinkToOpenSite, or edit a field on the bound data object, or open a dialog
 * or window. Package lookups open a fresh MAMPPRO.Model.Model for each click and dispose it in a
 * finally block. The three header-click handlers keep their own last-header and last-direction
 * fields and share one Sort method that maps column names to property paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MAMPPRO
{
	public partial class ControlPanel : WindowBase
	{
		/// <summary>
		/// Builds the xip.io address of the selected host and places it in a mailto URI with an
		/// empty recipient, so the system mail client opens a draft with the subject and the link
		/// in the body.
		/// </summary>
		private void openxipio_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			string xipIODomainNamePath = GetXipIODomainNamePath();
			// Uses the selected host's SSL flag and host IP together with the global Apache and
			// SSL ports, so the link matches what that host listens on.
			string linktositearg = MAMPCore.Utility.NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, xipIODomainNamePath, WindowBase.selectedVirtualHostData.sslenabled, WindowBase.selectedVirtualHostData.hostip);
			string subjectemail = string.Format(MAMPPRO.Properties.Resources.ControlPanel_XipIOEmailSubject, WindowBase.selectedVirtualHostData.servername);
			string bodyemail = string.Format(MAMPPRO.Properties.Resources.ControlPanel_XipIOEmailBody, WindowBase.selectedVirtualHostData.servername, linktositearg);
			base.OpenDocumentOnSystem(string.Format("mailto:{0}?subject={1}&body={2}", string.Empty, subjectemail, bodyemail));
		}

		private void browseropenxipio_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Same link as the mail handler, but opens it in the system's default handler instead
			// of a mail draft.
			string xipIODomainNamePath = GetXipIODomainNamePath();
			string linktositearg = MAMPCore.Utility.NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, xipIODomainNamePath, WindowBase.selectedVirtualHostData.sslenabled, WindowBase.selectedVirtualHostData.hostip);
			base.OpenDocumentOnSystem(linktositearg);
		}

		private void CancelInstallPackage_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ExtrasChangeLayouts(1);
		}

		/// <summary>
		/// Removes the selected package from the in-memory host and from the stored package table,
		/// then saves both. It does nothing when no package is selected.
		/// </summary>
		private void RemovePackageForVirtualHost()
		{
			if (this.singleSelectionPackage != null)
			{
				// Single throws if no host, or more than one host, has the selected id, so the
				// hosts collection must hold exactly one match.
				MAMPCore.Model.VirtualHosts virtualHostSelectionByFind = System.Linq.Enumerable.Single<MAMPCore.Model.VirtualHosts>(this.data.HostsCollection, (MAMPCore.Model.VirtualHosts c) => c.id == WindowBase.selectedVirtualHostData.id);
				MAMPCore.Model.PackageInstalled findPackageToRemove = System.Linq.Enumerable.Single<MAMPCore.Model.PackageInstalled>(virtualHostSelectionByFind.installedPackages, (MAMPCore.Model.PackageInstalled b) => b.id == this.singleSelectionPackage.id);
				// The package is removed from the host's installedPackages list first, so the
				// in-memory view changes even if the later database step throws.
				virtualHostSelectionByFind.installedPackages.Remove(findPackageToRemove);
				MAMPPRO.Model.Model modelEntries = new MAMPPRO.Model.Model();
				try
				{
					// The stored row is looked up again by id in a new Model. Single throws when
					// the row is missing, and in that case SaveContext is skipped.
					MAMPCore.Model.PackageInstalled findPackageRowToRemove = System.Linq.Queryable.Single<MAMPCore.Model.PackageInstalled>(modelEntries.installedPackages, (MAMPCore.Model.PackageInstalled b) => b.id == this.singleSelectionPackage.id);
					modelEntries.installedPackages.Remove(findPackageRowToRemove);
					base.SaveContext(modelEntries, this.data);
				}
				finally
				{
					if (modelEntries != null)
					{
						((System.IDisposable)modelEntries).Dispose();
					}
				}
			}
		}

		private void lstInstalledPackages_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}

		private void tabExtras_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Double-clicking a package opens its start page. The link takes its SSL flag and port
		/// from the current form controls rather than from the stored host.
		/// </summary>
		private void lstInstalledPackages_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.Controls.ListBox itemsList = (System.Windows.Controls.ListBox)sender;
			MAMPCore.Model.PackageInstalled now = (MAMPCore.Model.PackageInstalled)itemsList.SelectedItem;
			if (now != null)
			{
				string linktositearg = MAMPCore.Utility.NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, WindowBase.selectedVirtualHostData.servername, this.sslchoose.IsChecked.Value, this.portvhost.Text);
				// Appends "/sitepath/startpage" after ClearExcessSlashes. For example, sitepath
				// "blog" and startpage "index.php" give the suffix "/blog/index.php".
				linktositearg += MAMPCore.Utility.FileManager.ClearExcessSlashes("/" + now.sitepath + "/" + now.startpage);
				base.OpenDocumentOnSystem(linktositearg);
			}
		}

		private void ExtrasChangeLayouts(int num)
		{
		}

		private void workerImageLoader_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
		}

		private void workerImageLoader_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
		}

		private void workerImageLoader_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
		}

		private void lstExtras_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		private void lstAliases_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}

		private void chooseserverdisklocation_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ShowFolderSelectionDialog(null);
		}

		/// <summary>
		/// Lets the user pick a document root for the selected host. pathin sets the dialog's
		/// starting folder; when it is null or empty, the start is the host's current root, or the
		/// localhost root if the host has none.
		/// </summary>
		private void ShowFolderSelectionDialog(string pathin)
		{
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			if (string.IsNullOrEmpty(pathin))
			{
				// Needs a selected row in dgHosts, because a null selection throws when
				// documentroot is read.
				MAMPCore.Model.VirtualHosts selectedRow = (MAMPCore.Model.VirtualHosts)dgHosts.SelectedItem;
				if (string.IsNullOrEmpty(selectedRow.documentroot))
				{
					dialog.SelectedPath = MAMPCore.Model.VirtualHostController.GetLocalHostDocumentRoot(data.HostsCollection);
				}
				else
				{
					dialog.SelectedPath = selectedRow.documentroot;
				}
			}
			else
			{
				dialog.SelectedPath = pathin;
			}
			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				// The chosen folder is turned into a full path relative to the MAMP base path
				// before the checks below run.
				string selectedFolder = MAMPCore.Utility.FileManager.CreateFullPath(dialog.SelectedPath, string.Empty, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
				// A folder inside the Windows installation is rejected with a warning. The dialog
				// then reopens at that same folder, and the return stops the outer call from
				// assigning anything.
				if (MAMPCore.Utility.FileManager.CheckIfPathIsInWindowsInstallFolder(selectedFolder))
				{
					System.Windows.MessageBox.Show("Please do not use Windows installation folder for virtual host document root.", "Document root", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					ShowFolderSelectionDialog(dialog.SelectedPath);
					return;
				}
				else if (MAMPCore.Utility.FileManager.CheckIfPathIsInsideSystemOrSpecialFolder(selectedFolder) && data.ServiceRunId == 0)
					data.ServiceRunId = 1;
				MAMPCore.Model.VirtualHosts selectRow = (MAMPCore.Model.VirtualHosts)dgHosts.SelectedItem;
				// Trailing backslashes are removed first and forward slashes second, so
				// "C:\sites\" is stored as "C:\sites".
				selectRow.documentroot = selectedFolder.TrimEnd(new char[] { '\\' }).TrimEnd(new char[] { '/' });
			}
		}

		/// <summary>
		/// These four menu items forward to the matching log-open handlers and pass null for both
		/// sender and event args.
		/// </summary>
		private void MenuItem_Click_3(object sender, System.Windows.RoutedEventArgs e)
		{
			ApacheLogOpen_Click(null, null);
		}

		private void MenuItem_Click_4(object sender, System.Windows.RoutedEventArgs e)
		{
			MySQLLogOpen_Click(null, null);
		}

		private void MenuItem_Click_5(object sender, System.Windows.RoutedEventArgs e)
		{
			PHPLogOpen_Click(null, null);
		}

		private void MenuItem_Click_6(object sender, System.Windows.RoutedEventArgs e)
		{
			dnsservicelogOpen_Click(null, null);
		}

		/// <summary>
		/// Switches to the second main tab. When at least one host exists, it also selects the
		/// first host and shows its fourth settings tab; with an empty grid only the main tab
		/// changes.
		/// </summary>
		private void MenuItem_Click_Extras(object sender, System.Windows.RoutedEventArgs e)
		{
			tabControl.SelectedIndex = 1;
			if (dgHosts.Items.Count > 0)
			{
				dgHosts.SelectedIndex = 0;
				tabSetHosts.SelectedIndex = 3;
			}
		}

		private void MenuItem_Click_MySQLVerify(object sender, System.Windows.RoutedEventArgs e)
		{
			// Each MySQL tool first needs the MySQL service to be running; otherwise the user sees
			// a message and nothing opens.
			if (!CheckIfMySQLServiceisActive())
			{
				return;
			}
			// The stored MySQL password is passed through basicconverttodec before the tool window
			// gets it. The window runs modally with the Check command.
			string mysqlpassword = MAMPCore.Utility.Conversions.basicconverttodec(WindowBase.appDataSettings.mysqlpassword);
			MAMPPRO.Windows.MySQLCheckCommandWindow windowMySqlCheckCommand = new MAMPPRO.Windows.MySQLCheckCommandWindow(MAMPCore.Model.MySQLToolsCommandEnum.Check, mysqlpassword);
			windowMySqlCheckCommand.ShowDialog();
		}

		private void MenuItem_Click_MySQLRepair(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!CheckIfMySQLServiceisActive())
			{
				return;
			}
			// Same flow as the verify item, but the modal window runs the Repair command.
			string mysqlpassword = MAMPCore.Utility.Conversions.basicconverttodec(WindowBase.appDataSettings.mysqlpassword);
			MAMPPRO.Windows.MySQLCheckCommandWindow windowMySqlCheckCommand = new MAMPPRO.Windows.MySQLCheckCommandWindow(MAMPCore.Model.MySQLToolsCommandEnum.Repair, mysqlpassword);
			windowMySqlCheckCommand.ShowDialog();
		}

		private void MenuItem_Click_MySQLUpgrade(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!CheckIfMySQLServiceisActive())
			{
				return;
			}
			// Same flow as the verify item, but the modal window runs the Upgrade command.
			string mysqlpassword = MAMPCore.Utility.Conversions.basicconverttodec(WindowBase.appDataSettings.mysqlpassword);
			MAMPPRO.Windows.MySQLCheckCommandWindow windowMySqlCheckCommand = new MAMPPRO.Windows.MySQLCheckCommandWindow(MAMPCore.Model.MySQLToolsCommandEnum.Upgrade, mysqlpassword);
			windowMySqlCheckCommand.ShowDialog();
		}

		/// <summary>
		/// Returns true only when the MySQL service reports active. Otherwise it shows the "servers
		/// not started" message and returns false, whichever way the box is closed.
		/// </summary>
		private bool CheckIfMySQLServiceisActive()
		{
			if (MAMPCore.Utility.ServiceHelper.IsServiceActive(MAMPCore.Constants.mysqlservicename))
				return true;
			if (System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_MessageMAMPServersNotStarted, MAMPPRO.Properties.Resources.ControlPanel_MessageMAMPServersNotStartedCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.OK)
				return false;
			return false;
		}

		/// <summary>
		/// Opens the system hosts file. If the default document handler returns false, notepad.exe
		/// is started on the path, and its failure callback shows a "could not open" message.
		/// </summary>
		private void MenuItem_Click_Tools(object sender, System.Windows.RoutedEventArgs e)
		{
			MAMPCore.Utility.HostsFileManager hostsManage = new MAMPCore.Utility.HostsFileManager();
			string sysPath = hostsManage.GetPathToHostsFile();
			if (MAMPCore.Utility.FileManager.FileExists(sysPath))
			{
				if (!OpenDocumentOnSystem(sysPath))
					MAMPCore.Utility.ProcessStartHelper.DoStartProcessShowWindowFromBackground(string.Empty, "notepad.exe", sysPath, () => { return; }, (exceptionArg) => { System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ToolsHostsFile_HostsFileCouldNotOpen, MAMPPRO.Properties.Resources.ToolsHostsFile_HostsFileCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation); return; });
			}
			else
			{
				// Reached when the hosts file path does not exist on disk.
				System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ToolsHostsFile_HostsFileCouldNotLocate, MAMPPRO.Properties.Resources.ToolsHostsFile_HostsFileCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// The button's Tag carries the package id, and int.Parse throws if the Tag is not numeric.
		/// An id of 0 or less is treated as an unsaved package, and the user is asked to save
		/// first.
		/// </summary>
		private void Click_Left_Installed(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Controls.Button clickedInfoButton = (System.Windows.Controls.Button)sender;
			int idClickedPackage = int.Parse(clickedInfoButton.Tag.ToString());
			if (idClickedPackage > 0)
			{
				MAMPPRO.Model.Model modelEntries = new MAMPPRO.Model.Model();
				try
				{
					IQueryable<MAMPCore.Model.PackageInstalled> findPackage = from s in modelEntries.installedPackages
																			  where s.id == idClickedPackage
																			  select s;
					// Opens the start page of the first matching row and returns at once. If no
					// row matches, nothing happens, and the finally block still disposes the
					// Model.
					foreach (MAMPCore.Model.PackageInstalled package in findPackage)
					{
						string linktositearg = MAMPCore.Utility.NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, WindowBase.selectedVirtualHostData.servername, this.sslchoose.IsChecked.Value, this.portvhost.Text);
						linktositearg += MAMPCore.Utility.FileManager.ClearExcessSlashes("/" + package.sitepath + "/" + package.startpage);
						base.OpenDocumentOnSystem(linktositearg);
						return;
					}
				}
				finally
				{
					if (modelEntries != null)
					{
						((System.IDisposable)modelEntries).Dispose();
					}
				}
			}
			else
			{
				System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_Pleasesavechanges, MAMPPRO.Properties.Resources.ControlPanel_PleasesavechangesTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Opens the package's admin page. Unlike the left button, it uses Single, so a missing row
		/// throws instead of doing nothing.
		/// </summary>
		private void Click_Right_Installed(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Controls.Button clickedInfoButton = (System.Windows.Controls.Button)sender;
			int idClickedPackage = int.Parse(clickedInfoButton.Tag.ToString());
			if (idClickedPackage > 0)
			{
				MAMPPRO.Model.Model modelEntries = new MAMPPRO.Model.Model();
				try
				{
					MAMPCore.Model.PackageInstalled findPackageRow = System.Linq.Queryable.Single<MAMPCore.Model.PackageInstalled>(modelEntries.installedPackages, (MAMPCore.Model.PackageInstalled s) => s.id == idClickedPackage);
					string linktositearg = MAMPCore.Utility.NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, WindowBase.selectedVirtualHostData.servername, this.sslchoose.IsChecked.Value, this.portvhost.Text);
					// Joins the parts with plain "/" and no slash cleanup, so the link ends in,
					// for example, "/blog/wp-admin" for sitepath "blog" and sitepathadmin
					// "wp-admin".
					linktositearg = linktositearg + "/" + findPackageRow.sitepath + "/" + findPackageRow.sitepathadmin;
					base.OpenDocumentOnSystem(linktositearg);
				}
				finally
				{
					if (modelEntries != null)
					{
						((System.IDisposable)modelEntries).Dispose();
					}
				}
			}
			else
			{
				System.Windows.MessageBox.Show(MAMPPRO.Properties.Resources.ControlPanel_Pleasesavechanges, MAMPPRO.Properties.Resources.ControlPanel_PleasesavechangesTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Syncs the selected host's XipIoPath with its xipio flag. When the flag is set, it builds
		/// and shows the xip.io link; when it is clear, it sets the path to null. Nothing happens
		/// if no host is selected.
		/// </summary>
		private void xipioforthisnetwork_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.dgHosts.SelectedItem == null)
			{
				return;
			}
			bool valueToSet = ((MAMPCore.Model.VirtualHosts)this.dgHosts.SelectedItem).xipio;
			if (valueToSet)
			{
				string linktositearg = GetXipIODomainNamePath();
				linktositearg = MAMPCore.Utility.NetworkHelper.CreateLinkToOpenSite(data.apacheport, data.sslport, linktositearg, WindowBase.selectedVirtualHostData.sslenabled, WindowBase.selectedVirtualHostData.hostip);
				((MAMPCore.Model.VirtualHosts)this.dgHosts.SelectedItem).XipIoPath = linktositearg;
				xipioaddress.Text = linktositearg;
				return;
			}
			((MAMPCore.Model.VirtualHosts)this.dgHosts.SelectedItem).XipIoPath = null;
		}

		private string GetXipIODomainNamePath()
		{
			string ipaddress = ((MAMPCore.Model.VirtualHosts)this.dgHosts.SelectedItem).hostname;
			if (ipaddress == null)
			{
				ipaddress = "*";
				List<string> ipsInterNetwork = MAMPCore.Utility.NetworkHelper.GetInterNetworkIPAddress();
				foreach (string ip in ipsInterNetwork)
				{
					ipaddress = ip;
				}
			}
			string xipIODomainNamePath = string.Format("{0}.{1}.{2}", ((MAMPCore.Model.VirtualHosts)this.dgHosts.SelectedItem).servername, ipaddress, "xip.io");
			return xipIODomainNamePath;
		}

		/// <summary>
		/// Runs an empty task and reapplies all changes in its continuation only when both local
		/// flags are true.
		/// </summary>
		private void AddressChangedCallback(object sender, EventArgs e)
		{
			bool ipchanged = false;
			bool changessaved = true;
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
			}).ContinueWith((t) =>
			{
				if (changessaved == true && ipchanged == true)
				{
					// The continuation may run on a pool thread, so applyAllChanges is marshalled
					// back onto the UI dispatcher.
					this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Delegate)new System.Action(() =>
					{
						applyAllChanges(this, null);
					}));
				}
			});
		}

		/// <summary>
		/// Turns on all five Apache options for the selected host and sets the five matching
		/// checkboxes, so the model and the controls agree. It needs a selected host.
		/// </summary>
		private void Apachealloptions_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			MAMPCore.Model.VirtualHosts host = (MAMPCore.Model.VirtualHosts)dgHosts.SelectedItem;
			host.Includes = true;
			host.Indexes = true;
			host.FollowSymLinks = true;
			host.SymLinksIfOwnerMatch = true;
			host.ExecCGI = true;
			apacheoptionsindexes.IsChecked = true;
			apacheoptionsincludes.IsChecked = true;
			apacheoptionsfollowsymlinks.IsChecked = true;
			apacheoptionssymlinksifownermatch.IsChecked = true;
			apacheoptionsexeccgi.IsChecked = true;
		}

		/// <summary>
		/// Sorts the hosts grid by the clicked column. A new column starts ascending, and a repeat
		/// click on the same column flips the direction: two clicks on Server give ascending then
		/// descending, and then clicking IP gives ascending.
		/// </summary>
		private void HostsGridViewHeader_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Controls.GridViewColumnHeader headerClicked = e.OriginalSource as System.Windows.Controls.GridViewColumnHeader;
			System.ComponentModel.ListSortDirection direction = System.ComponentModel.ListSortDirection.Ascending;
			// The padding header is the empty filler past the last column, so clicks on it are
			// ignored.
			if (headerClicked != null && headerClicked.Role != System.Windows.Controls.GridViewColumnHeaderRole.Padding)
			{
				if (headerClicked != lastHeaderClicked)
				{
					direction = System.ComponentModel.ListSortDirection.Ascending;
				}
				else
				{
					if (lastDirection == System.ComponentModel.ListSortDirection.Ascending)
					{
						direction = System.ComponentModel.ListSortDirection.Descending;
					}
					else
					{
						direction = System.ComponentModel.ListSortDirection.Ascending;
					}
				}
				string header = headerClicked.Name;
				System.ComponentModel.ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(dgHosts.ItemsSource);
				Sort(dataView, header, direction);
				// The last header and direction are stored only after a real sort, so the next
				// click can decide whether to toggle.
				lastHeaderClicked = headerClicked;
				lastDirection = direction;
			}
		}

		/// <summary>
		/// Same toggle logic for the alias list, with its own state fields, so sorting hosts does
		/// not change the alias toggle.
		/// </summary>
		private void AliasGridViewHeader_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Controls.GridViewColumnHeader headerClicked = e.OriginalSource as System.Windows.Controls.GridViewColumnHeader;
			System.ComponentModel.ListSortDirection direction = System.ComponentModel.ListSortDirection.Ascending;
			if (headerClicked != null && headerClicked.Role != System.Windows.Controls.GridViewColumnHeaderRole.Padding)
			{
				if (headerClicked != lastHeaderClickedAlias)
				{
					direction = System.ComponentModel.ListSortDirection.Ascending;
				}
				else
				{
					if (lastDirectionAlias == System.ComponentModel.ListSortDirection.Ascending)
					{
						direction = System.ComponentModel.ListSortDirection.Descending;
					}
					else
					{
						direction = System.ComponentModel.ListSortDirection.Ascending;
					}
				}
				string header = headerClicked.Name;
				System.ComponentModel.ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(lstAliases.ItemsSource);
				Sort(dataView, header, direction);
				lastHeaderClickedAlias = headerClicked;
				lastDirectionAlias = direction;
			}
		}

		/// <summary>
		/// Maps a header control's Name to the bound property path and sorts the view by it. For
		/// example, "hostsListServer" becomes "servername".
		/// </summary>
		private void Sort(System.ComponentModel.ICollectionView dataView, string sortBy, System.ComponentModel.ListSortDirection direction)
		{
			// Existing sort descriptions are cleared first, so an unmapped header leaves the view
			// unsorted instead of keeping the old order.
			dataView.SortDescriptions.Clear();
			// Hosts
			if (sortBy == "hostsListServer")
			{
				sortBy = "servername";
			}
			else if (sortBy == "hostsListIP")
			{
				sortBy = "localnameresolution";
			}
			else if (sortBy == "hostsListPHP")
			{
				sortBy = "data.phpVersionsList";
			}
			else if (sortBy == "hostsListDNS")
			{
				sortBy = "name";
			}
			// Extensions
			else if (sortBy == "modulesApacheEnabledCheck")
			{
				sortBy = "IsEnabled";
			}
			else if (sortBy == "modulesApacheModuleName")
			{
				sortBy = "ModuleName";
			}
			else if (sortBy == "odulesApacheModuleDescription")
			{
				sortBy = "ModuleDescription";
			}
			// Alias
			else if (sortBy == "AliasName")
			{
				sortBy = "serveralias";
			}
			else if (sortBy == "AliasLocalResolution")
			{
				sortBy = "localnameresolution";
			}
			else
			{
				// Unknown header names map to empty, and no sort description is added for them.
				sortBy = string.Empty;
			}
			if (sortBy != string.Empty)
			{
				System.ComponentModel.SortDescription sd = new System.ComponentModel.SortDescription(sortBy, direction);
				dataView.SortDescriptions.Add(sd);
				// Refresh makes the view re-sort right away with the new description.
				dataView.Refresh();
			}
		}

		/// <summary>
		/// Same toggle logic for the Apache modules list, with its own state fields.
		/// </summary>
		private void ApacheModulesGridViewHeader_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Controls.GridViewColumnHeader headerClicked = e.OriginalSource as System.Windows.Controls.GridViewColumnHeader;
			System.ComponentModel.ListSortDirection direction = System.ComponentModel.ListSortDirection.Ascending;
			if (headerClicked != null && headerClicked.Role != System.Windows.Controls.GridViewColumnHeaderRole.Padding)
			{
				if (headerClicked != lastHeaderClickedApacheModules)
				{
					direction = System.ComponentModel.ListSortDirection.Ascending;
				}
				else
				{
					if (lastDirectionApacheModules == System.ComponentModel.ListSortDirection.Ascending)
					{
						direction = System.ComponentModel.ListSortDirection.Descending;
					}
					else
					{
						direction = System.ComponentModel.ListSortDirection.Ascending;
					}
				}
				string header = headerClicked.Name;
				System.ComponentModel.ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(lstApacheModules.ItemsSource);
				Sort(dataView, header, direction);
				lastHeaderClickedApacheModules = headerClicked;
				lastDirectionApacheModules = direction;
			}
		}

		/// <summary>
		/// Starts the file dialog in the folder of the current certificate path. The text box is
		/// replaced only when the user confirms a file.
		/// </summary>
		private void selectcertificatefile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			string filenameSelected = OpenSelectFileDialog(MAMPPRO.Properties.Resources.ControlPanel_CertificateFileFilterMask, MAMPCore.Utility.FileManager.GetDirectoryPath(this.certificatefilename.Text, MAMPCore.Settings.Settings.GetBaseMampPath()));
			if (filenameSelected != null)
				this.certificatefilename.Text = filenameSelected;
		}

		/// <summary>
		/// Same as the certificate picker, but for the key file and its own filter.
		/// </summary>
		private void selectcertificatekeyfile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			string filenameSelected = OpenSelectFileDialog(MAMPPRO.Properties.Resources.ControlPanel_CertificateKeyFileFilterMask, MAMPCore.Utility.FileManager.GetDirectoryPath(this.certificatekeyfilename.Text, MAMPCore.Settings.Settings.GetBaseMampPath()));
			if (filenameSelected != null)
				this.certificatekeyfilename.Text = filenameSelected;
		}

		/// <summary>
		/// Returns the chosen path, or null when the dialog is cancelled or closed. FilterIndex is
		/// 1-based, so 1 selects the first filter entry.
		/// </summary>
		private string OpenSelectFileDialog(string filter, string initialDirectory)
		{
			Microsoft.Win32.OpenFileDialog fileOpenDialog = new Microsoft.Win32.OpenFileDialog();
			fileOpenDialog.Filter = filter;
			fileOpenDialog.FilterIndex = 1;
			fileOpenDialog.FileName = this.certificatefilename.Text;
			fileOpenDialog.InitialDirectory = initialDirectory;
			fileOpenDialog.Multiselect = false;
			bool? dialogResult = fileOpenDialog.ShowDialog();
			if (dialogResult == true)
			{
				return fileOpenDialog.FileName;
			}
			return null;
		}

		/// <summary>
		/// Changes only the folder of the Apache log setting. The dialog starts at the current
		/// folder, and on OK the new folder is joined with the existing file name, so the name is
		/// kept.
		/// </summary>
		private void ApacheLogChooseDir_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			MAMPCore.Utility.ConstructFilePathsAndNames currentFileConstruct = new MAMPCore.Utility.ConstructFilePathsAndNames(this.data.logfilesdir, null, MAMPCore.Settings.Settings.GetBaseMampPath());
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.SelectedPath = currentFileConstruct.path;
			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				string selectedFile = MAMPCore.Utility.FileManager.CreateFullPath(dialog.SelectedPath, currentFileConstruct.filename, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
				this.data.logfilesdir = selectedFile;
			}
		}

		/// <summary>
		/// Same folder-only change for the PHP log path.
		/// </summary>
		private void PHPLogChooseDir_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			MAMPCore.Utility.ConstructFilePathsAndNames currentFileConstruct = new MAMPCore.Utility.ConstructFilePathsAndNames(this.data.logfilesPHP, null, MAMPCore.Settings.Settings.GetBaseMampPath());
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.SelectedPath = currentFileConstruct.path;
			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				string selectedFile = MAMPCore.Utility.FileManager.CreateFullPath(dialog.SelectedPath, currentFileConstruct.filename, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
				this.data.logfilesPHP = selectedFile;
			}
		}

		/// <summary>
		/// Same folder-only change for the MySQL error log path.
		/// </summary>
		private void MYSQLLogChooseDir_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			MAMPCore.Utility.ConstructFilePathsAndNames currentFileConstruct = new MAMPCore.Utility.ConstructFilePathsAndNames(this.data.mysqlerrorloglocation, null, MAMPCore.Settings.Settings.GetBaseMampPath());
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.SelectedPath = currentFileConstruct.path;
			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				string selectedFile = MAMPCore.Utility.FileManager.CreateFullPath(dialog.SelectedPath, currentFileConstruct.filename, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
				this.data.mysqlerrorloglocation = selectedFile;
			}
		}

		/// <summary>
		/// Same folder-only change for the DNS service log path.
		/// </summary>
		private void dnsservicelogChooseDir_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			MAMPCore.Utility.ConstructFilePathsAndNames currentFileConstruct = new MAMPCore.Utility.ConstructFilePathsAndNames(this.data.dnsservicelogfile, null, MAMPCore.Settings.Settings.GetBaseMampPath());
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.SelectedPath = currentFileConstruct.path;
			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				string selectedFile = MAMPCore.Utility.FileManager.CreateFullPath(dialog.SelectedPath, currentFileConstruct.filename, MAMPCore.Settings.Settings.GetBaseMampPath(), false);
				this.data.dnsservicelogfile = selectedFile;
			}
		}

		private void cmbPhpVers_SelectionChanged_1(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Disable all non active choices.
			MAMPCore.Model.PHPVersion php = (MAMPCore.Model.PHPVersion)cmbPhpVers.SelectedItem;
			foreach (MAMPCore.Model.PHPCacheVersions p in this.cmbCache.Items) { }
			// The cache combo items are matched to PHP features by position: 0 is always enabled,
			// 1 to 4 follow apc, eAccelerator, xcache and OPcache, and any further item stays
			// disabled.
			int i = 0;
			foreach (object ib in this.cmbCache.ItemsSource)
			{
				bool isEnabled = false;
				System.Windows.Controls.ComboBoxItem cb = this.cmbCache.ItemContainerGenerator.ContainerFromIndex(i) as System.Windows.Controls.ComboBoxItem;
				// Containers not yet generated come back null and are skipped. i still advances,
				// so later items keep their positions.
				if (cb != null)
				{
					// php must be non-null for index 1 and up, so a cleared PHP selection would
					// throw here.
					if (i == 0)
						isEnabled = true;
					else if (i == 1)
						isEnabled = php.apc;
					else if (i == 2)
						isEnabled = php.eAccelerator;
					else if (i == 3)
						isEnabled = php.xcache;
					else if (i == 4)
						isEnabled = php.OPcache;
					cb.IsEnabled = isEnabled;
				}
				++i;
			}
		}

		private void MenuItem_Template_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Controls.MenuItem item = (System.Windows.Controls.MenuItem)sender;
			if (item != null)
			{
				// While the template warning is on, a confirmation with a checkbox is shown first.
				// Cancelling aborts, and ticking the box turns the warning off for later edits.
				if (this.data.WarningTemplateEdit)
				{
					MAMPPRO.Windows.MessageBoxWithCheckBox messageBox = new MAMPPRO.Windows.MessageBoxWithCheckBox(this.data, MAMPPRO.Properties.Resources.ControlPanel_TemplateMessageWarning, MAMPPRO.Properties.Resources.ControlPanel_TemplateChange, MAMPPRO.Properties.Resources.MAMPPRO_Warning, MAMPPRO.Properties.Resources.Template_WarningConfirmClose, false, !this.data.WarningTemplateEdit, true, false);
					messageBox.ShowDialog();
					if (messageBox.DialogResult != true)
					{
						return;
					}
					this.data.WarningTemplateEdit = !messageBox.OptionChecked;
				}
				MAMPPRO.Windows.TemplateEdit templateEdit = null;
				// The menu item's Name picks the template to open. A name that matches none of
				// these branches opens nothing.
				if (item.Name.ToString() == "apacheConf")
				{
					templateEdit = new MAMPPRO.Windows.TemplateEdit("httpd.conf", new MAMPCore.Utility.NetworkHelper.HandleRequestInBoolOutVoid(AfterTemplateEditSave));
					templateEdit.Show();
				}
				else if (item.Name.ToString() == "apacheConfSSL")
				{
					templateEdit = new MAMPPRO.Windows.TemplateEdit("httpd-ssl.conf", new MAMPCore.Utility.NetworkHelper.HandleRequestInBoolOutVoid(AfterTemplateEditSave));
					templateEdit.Show();
				}
				else if (item.Name.ToString().StartsWith("php"))
				{
					// "x" in the item name becomes ".", and ".ini" is appended, so a name such as
					// "php7x4" opens "php7.4.ini".
					string inivalue = item.Name.ToString().Replace("x", ".") + ".ini";
					templateEdit = new MAMPPRO.Windows.TemplateEdit(inivalue, new MAMPCore.Utility.NetworkHelper.HandleRequestInBoolOutVoid(AfterTemplateEditSave));
					templateEdit.Show();
				}
				else if (item.Name.ToString() == "mysqlconf")
				{
					templateEdit = new MAMPPRO.Windows.TemplateEdit("my.ini", new MAMPCore.Utility.NetworkHelper.HandleRequestInBoolOutVoid(AfterTemplateEditSave));
					templateEdit.Show();
				}
			}
		}
		/// <summary>
		/// Called after a template is saved. The servers argument is not read; whether the servers
		/// restart depends only on the answer to the restart alert.
		/// </summary>
		private void AfterTemplateEditSave(bool servers)
		{
			if (this.ShowAlertTemplateRestartDialog())
				this.ApplyChangesAndRestartServers(null, null, true);
			else
				this.ApplyChangesAndRestartServers(null, null, false);
		}

		/// <summary>
		/// Starts the latest-version background check with argument 1 and the current data object.
		/// RunWorkerAsync throws if that worker is already busy.
		/// </summary>
		private void MenuItem_Click_9(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Delegate)new System.Action(() =>
			{
				MAMPPRO.Model.VersionArgumentComplex v = new MAMPPRO.Model.VersionArgumentComplex();
				v.argument = 1;
				v.dataContext = data;
				workerLatestVersion.RunWorkerAsync(v);
			}));
		}

		private void phpinfocall_Click_1(object sender, System.Windows.RoutedEventArgs e)
		{
			// Runs the phpinfo callback on a thread-pool thread and passes the selected host as
			// its state.
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ThreadPoolPhpInfoCallback), WindowBase.selectedVirtualHostData);
		}
	}
}
