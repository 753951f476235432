/*
 * Updates WordPress installs after a save, with `clone` supplying the old ports, host list and
 * MySQL connection and `data` supplying the new ones. Once the window renders, a background task
 * takes each host that `localDbs` reports as having WordPress extras and finds each extra's
 * existing database. For each one it dumps the database and rewrites the old site URL to the new
 * one. It then backs up and rewrites wp-config.php, writes the dump to a backup folder under the
 * remote folder, imports it, and updates the extra's URLs. Every message goes into a transcript
 * that the user can open, and the window closes itself when the task ends, faulted or not.
 */
using MAMPCore.Helpers;
using MAMPCore.Model;
using MAMPCore.Utility;
using MAMPCore.Utility.MySQLModel;
using MAMPPRO.Utility;
using ZENVOFEN.Windows;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.XPath;

namespace ZENVOFEN
{
	public partial class PostSaveModifications : ZENVOFEN.WindowBase
	{
		public PostSaveModifications(Infrastructure.Services.IModel data, Infrastructure.Services.Model clone, MigrateLocalDatabase localDbs)
		{
			InitializeComponent();

			this.data = data;
			this.clone = clone;
			this.localDbs = localDbs;

			this.strLog = new StringBuilder();
		}

		/// <summary>
		/// New settings: the ports and FCGI flag used for new URLs, plus the MySQL port and
		/// password written into wp-config.php.
		/// </summary>
		Infrastructure.Services.IModel data;
		/// <summary>
		/// Old settings: the source of the old URLs, of the host list searched for the old host,
		/// and of the MySQL connection used for both dump and import.
		/// </summary>
		Infrastructure.Services.Model clone;
		MigrateLocalDatabase localDbs;

		/// <summary>
		/// Transcript of every `Add2LogPostSave` line, shown by `Transcript_click`.
		/// </summary>
		StringBuilder strLog;

		/// <summary>
		/// Always appends to the transcript, but forwards to `log` only when it is set, using type
		/// "I" when `typeOp` is null or empty.
		/// </summary>
		void Add2LogPostSave(string line, string typeOp = null)
		{
			strLog.AppendLine(line);

			if (log != null)
			{
				if (string.IsNullOrEmpty(typeOp))
					log.Add2Log("I", line);
				else
					log.Add2Log(typeOp, line);
			}
		}

		#region Events

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);

			// The work runs off the UI thread. The continuation is scheduled on the UI context,
			// captured here on the UI thread, so that `Close` runs on the thread that owns the
			// window.
			Task.Factory.StartNew(() =>
			{
				StartConvertingHosts();
			})
				.ContinueWith((cont) =>
			{
				// `GetBaseException` unwraps the `AggregateException` so the innermost error is
				// logged.
				if (cont.IsFaulted && cont.Exception != null)
					Add2LogPostSave("Error in updating hosts: " + cont.Exception.GetBaseException().ToString(), "E");

				this.Close();
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		#endregion

		/// <summary>
		/// Shows a message on the UI form in the additional message text block.
		/// </summary>
		/// <param name="message">Message string.</param>
		void ShowUIMessage(string message)
		{
			// A synchronous dispatcher call is needed because this is called from the background
			// task, which cannot touch the text block directly.
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				this.txtMessageAdditional.Text = message;
			}));
		}

		/// <summary>
		/// Returns the dump with the old host URL replaced by the new one. A null or empty input is
		/// logged and returned as is, and an empty lexer result falls back to the original dump.
		/// </summary>
		string ModifyDumpFile(string strSQL, VirtualHosts mainHost, VirtualHosts oldHost)
		{
			if (string.IsNullOrEmpty(strSQL))
			{
				log.Add2Log("E", "SQl file is null or empty?");
			}
			else
			{
				// The old URL uses the clone's FCGI flag and ports; the new URL below uses the
				// same call with `data`'s values.
				string oldSitePath = NetworkHelper.GetWebUrlForSingleVirtualHostClearPortStandard(oldHost,
					clone.IsFCGIModeEnabled,
					clone.apacheport, clone.NginxPort, clone.sslport, clone.NginxSSLport);

				log.Add2Log("I", "Matching regex replace strings to update mysql database sql.");

				var strSQLOld = strSQL;

				string sitepath = NetworkHelper.GetWebUrlForSingleVirtualHostClearPortStandard(mainHost, data.IsFCGIModeEnabled,
					data.apacheport, data.NginxPort, data.sslport, data.NginxSSLport);

				strSQL = new MySQLDumpLexer(strSQL, oldSitePath, sitepath).GenerateNewDump();

				if (string.IsNullOrEmpty(strSQL))
				{
					log.Add2Log("E", "SQl file is empty after updating database names?");

					if (!string.IsNullOrEmpty(strSQLOld))
					{
						strSQL = strSQLOld;
						log.Add2Log("I", "Using old database sql data.");
					}
				}
			}

			return strSQL;
		}

		void StartConvertingHosts()
		{
			Add2LogPostSave("Started updating hosts...");

			// Maps each host to its installed extras; hosts with an empty list are skipped below.
			var dictOfExtrasOut = localDbs.AreWordPressExtrasInstalled(data);

			if (dictOfExtrasOut.Count > 0)
			{
				// The password is stored encoded and is decoded by `Conversions.basicconverttodec`
				// before connecting.
				var mysqlDBOp = new MySQLDBOperations(clone.mysqlport, Conversions.basicconverttodec(clone.mysqlpassword));

				var dbList = mysqlDBOp.GetAllDatabasesList();

				var hostList = VirtualHostsHelper.GetFlatVirtualHostList(clone.HostsCollection, true).ToList();

				Add2LogPostSave("Number of hosts: " + dictOfExtrasOut.Count);

				foreach (var singleHost in dictOfExtrasOut)
				{
					if (singleHost.Value.Count > 0)
					{
						Add2LogPostSave("Saving modifications started...");

						Add2LogPostSave("Host: " + singleHost.Key.servername);

						ShowUIMessage("Update database of host '" + singleHost.Key.servername + "'...");

						foreach (var extra in singleHost.Value)
						{
							// Extras whose database is not on the server are skipped.
							// `SingleOrDefault` throws if the list holds the same name twice.
							var correspondingDB = dbList.SingleOrDefault(x => x.Database == extra.dbname);

							if (correspondingDB != null)
							{
								Add2LogPostSave("Updating WordPress database: " + extra.dbname);

								var strSQL = mysqlDBOp.DoMySQLDump(extra.dbname);
								// The old version of the host is matched by GUID in the clone's
								// host list, and is null if no host there matches.
								VirtualHosts oldHost = hostList.SingleOrDefault(y => y.GUID == singleHost.Key.GUID);

								var strSQLNew = ModifyDumpFile(strSQL, singleHost.Key, oldHost);

								var pathWpConfig = FileManager.ClearExcessBackSlashes(singleHost.Key.documentroot + "\\" + extra.sitepath + "\\wp-config.php");
								var contentWpConfigOld = FileManager.LoadTextFromFile(pathWpConfig);
								// The original wp-config.php is saved beside it with a ".bck"
								// suffix before `SingleWpConfigUpdate` rewrites it.
								FileManager.SaveTextToFile(pathWpConfig + ".bck", contentWpConfigOld); //keeping original WP config file

								// The rewritten config points at localhost as root, with `data`'s
								// decoded password and MySQL port.
								ServerUpdateMetaData meta = new ServerUpdateMetaData();

								meta.host = "localhost";
								meta.dbname = extra.dbname;
								meta.dbuser = "root";
								meta.dbpassword = Conversions.basicconverttodec(data.mysqlpassword);
								meta.dbport = data.mysqlport;

								WordPressHelper.SingleWpConfigUpdate(pathWpConfig, singleHost.Key, meta);

								var serveDeployFolderTemp = MAMPCore.Settings.Settings.GetCurrentRemoteFolder();
								var newDeployFolderHostName = singleHost.Key.servername;
								var backupUploadDBFolder = "backup";
								var databaseFileName = "databases.sql";
								// Built by plain concatenation; for example, a remote folder "R\"
								// and server name "site" give "R\site\backup".
								var fullBackupUploadDBAbsPath = serveDeployFolderTemp + newDeployFolderHostName + "\\" + backupUploadDBFolder;

								//CLEAR OLD DATA FROM SERVER VIRT. FOLDER
								if (FileManager.DoesDirectoryExists(serveDeployFolderTemp + newDeployFolderHostName))
								{
									FileManager.DeleteDirectory(serveDeployFolderTemp + newDeployFolderHostName);
								}

								FileManager.CheckAndCreateDirectory(fullBackupUploadDBAbsPath);

								var fileToSaveData = FileManager.ClearExcessBackSlashes(fullBackupUploadDBAbsPath + "\\" + databaseFileName);
								FileManager.SaveTextToFile(fileToSaveData, strSQLNew);

								// An import failure is only logged; the extra's URLs are still
								// updated afterwards.
								if (mysqlDBOp.ImportMySQLDumpDatabases(fileToSaveData, extra.dbname))
								{
									Add2LogPostSave("Updating WordPress database ok.");
								}
								else
								{
									Add2LogPostSave("Error in updating WordPress database.", "E");
								}

								UpdateExtraSettings(extra, singleHost.Key, oldHost);
							}
						}

						Add2LogPostSave("Saving modifications finished.");
					}
				}
			}
		}

		/// <summary>
		/// Replaces every occurrence of the old site URL with the new one in both URL strings of
		/// the in-memory extra. Unlike `ModifyDumpFile`, the URLs come from the overload without
		/// the FCGI flag.
		/// </summary>
		void UpdateExtraSettings(PackageInstalled extra, VirtualHosts mainHost, VirtualHosts oldHost)
		{
			var oldSitePath = NetworkHelper.GetWebUrlForSingleVirtualHost(oldHost,
				clone.apacheport, clone.NginxPort, clone.sslport, clone.NginxSSLport);

			var sitepath = NetworkHelper.GetWebUrlForSingleVirtualHost(mainHost, data.apacheport, data.NginxPort, data.sslport, data.NginxSSLport);

			extra.openInBrowserUrlString = extra.openInBrowserUrlString.Replace(oldSitePath, sitepath);
			extra.adminUrlString = extra.adminUrlString.Replace(oldSitePath, sitepath);
		}

		/// <summary>
		/// Opens a modal viewer holding the transcript as it stands at the moment of the click.
		/// </summary>
		void Transcript_click(object sender, System.Windows.RoutedEventArgs e)
		{
			TextViewer tw = new TextViewer("Transcript log", strLog.ToString(), true);
			tw.ShowDialog();
		}
	}
}
