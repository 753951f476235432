/*
 * Puts an icon in the notification area whose context menu shows a status light per server and a
 * start/stop entry, kept current by background polling. The constructor reads the active
 * configuration on a pool task. Display attaches the menu built by SysTrayMenu, forces the menu's
 * window handle and then starts seven threads. Each thread polls one service about once a second.
 * Changes to menu items and to the icon are applied through dispatcher.Invoke on the UI thread,
 * where items are found by their caption text. Dispose removes the icon and aborts the polling
 * threads.
 */
using Logger;

using MAMPCore;
using MAMPCore.Model;
using Settings = MAMPCore.Settings.Settings;
using MAMPCore.Utility;
using MibeBex.Properties;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MibeBex
{
    class BRIDATIASysTrayIcon : SysTrayBase, IDisposable
    {
        private NotifyIcon ni;

        public static bool Showme = false;

        private Thread t;
        /// <summary>
        /// Set once from the edition check in the constructor. When false, the pollers skip the
        /// per-service lights, but the Apache thread still refreshes the start/stop entry.
        /// </summary>
        private bool IsServiceOriented;
        private Thread threadApache;
        private Thread threadMYSQL;
        private Thread threadBRIDATIAService;
        private Thread threadSMTPServer;
        private Thread threadNginxServer;
        private Thread threadMemcachedServer;
        private Thread threadRedisServer;
        private LoggerToFile log;
        /// <summary>
        /// The control used to marshal work from polling threads onto the UI thread. It stays null
        /// until Display assigns it, and SwitchStatusLights and ChangeStartButton do nothing while
        /// it is null.
        /// </summary>
        private Control dispatcher;
        /// <summary>
        /// The settings row for the active configuration, filled asynchronously by InitilizeData.
        /// It is null if no row has that id.
        /// </summary>
        private AppSettings data;

        /// <summary>
        /// The base constructor has already run by now, so the working directory and log paths are
        /// set before this body executes.
        /// </summary>
        public BRIDATIASysTrayIcon(LoggerToFile logObj)
        {
            ni = new NotifyIcon();
            IsServiceOriented = Settings.IsProVersion();
            log = logObj;
            // Loading runs on the thread pool and is not awaited, so Display can start before data
            // is assigned.
            Task.Factory.StartNew(() =>
            {
                InitilizeData();
            });
        }

        private void InitilizeData()
        {
            using (Model myModel = new Model())
            {
                int currentconfig = Settings.GetActiveConfigurationId();
                // SingleOrDefault yields null when no row has the active id, and throws if more
                // than one does.
                data = myModel.AppSettingsData.SingleOrDefault(a => a.id == currentconfig);  
            }            
        }
        /// <summary>
        /// Must be called on the UI thread before Application.Run, because the menu's handle
        /// created here ties Invoke calls to this thread.
        /// </summary>
        public void Display()
        {
            log.Add2Log("I", "Starting display.");

            // Only left clicks start the launcher; right clicks fall through to the NotifyIcon's
            // own context menu handling.
            ni.MouseClick += new MouseEventHandler(ni_MouseClick);
            ni.Icon = Resources.StatusMenuIconActive;
            ni.Text = "BRIDATIA PRO";
            ni.Visible = true;

            ni.ContextMenuStrip = new SysTrayMenu().Create();
            // The menu, whose handle is made here on the UI thread, marshals the polling threads'
            // changes onto this thread (Mono has no WPF Dispatcher).
            dispatcher = ni.ContextMenuStrip;
            // The value is discarded; reading the property is what creates the handle, and it has
            // to exist before the polling threads below start calling Invoke.
            var handle = dispatcher.Handle;
            log.Add2Log("I", "Starting check and notify from background.");
            CheckAndNotifyFromBackground();
        }

        /// <summary>
        /// The icon is disposed first so it leaves the tray. Each thread is aborted only if it was
        /// started, so disposing before Display is harmless. Clearing the fields makes a second
        /// call a no-op for the threads.
        /// </summary>
        public void Dispose()
        {
            log.Add2Log("F", "Closing sysTray.");
            ni.Dispose();
            if (t != null)
            {
                t.Abort();
                t = null;
            }
            if (threadApache != null)
            {
                threadApache.Abort();
                threadApache = null;
            }
            if (threadMYSQL != null)
            {
                threadMYSQL.Abort();
                threadMYSQL = null;
            }
            if (threadBRIDATIAService != null)
            {
                threadBRIDATIAService.Abort();
                threadBRIDATIAService = null;
            }
            if (threadSMTPServer != null)
            {
                threadSMTPServer.Abort();
                threadSMTPServer = null;
            }
            if (threadNginxServer != null)
            {
                threadNginxServer.Abort();
                threadNginxServer = null;
            }
            if (threadMemcachedServer!=null)
            {
                threadMemcachedServer.Abort();
                threadMemcachedServer = null;
            }
            if (threadRedisServer!=null)
            {
                threadRedisServer.Abort();
                threadRedisServer = null;
            }
        }

        private void ni_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                OpenMAMPApp();
            }
        }

        /// <summary>
        /// Seven nearly identical loops, one per service, each with its own thread so a slow status
        /// query for one service does not delay the others. The loops never exit on their own and
        /// end only when Dispose aborts them.
        /// </summary>
        private void CheckAndNotifyFromBackground()
        {
            threadApache = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    // The nested check writes green for a running service and gray otherwise. For
                    // example, a stopped Apache service turns its menu entry gray within about a
                    // second.
                    if (IsServiceOriented)
                    {
                    if (ServiceHelper.IsServiceActive(Constants.apacheservicename))
                    {
                        SwitchStatusLights(Resources.SysTray_Apache, true);
                    }
                    else
                    {
                        SwitchStatusLights(Resources.SysTray_Apache, false);
                    }
                    }
                    // Only this thread refreshes the start/stop entry and the tray icon, so they
                    // update at the Apache polling rate.
                    ChangeStartButton();
                    // This one-second sleep sets the polling interval; every other loop below uses
                    // the same delay.
                    Thread.Sleep(1000);
                }
            }));
            threadApache.Start();

            threadMYSQL = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    if (IsServiceOriented)
                    {
                    if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
                    {
                        SwitchStatusLights(Resources.SysTray_MySQL, true);
                    }
                    else
                    {
                        SwitchStatusLights(Resources.SysTray_MySQL, false);
                    }
                    }
                    Thread.Sleep(1000);
                }
            }));
            threadMYSQL.Start();

            threadBRIDATIAService = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    if (IsServiceOriented)
                    {
                    if (ServiceHelper.IsServiceActive(Constants.serviceNameMampDNS))
                    {
                        SwitchStatusLights(Resources.SysTray_DynDNS, true);
                    }
                    else
                    {
                        SwitchStatusLights(Resources.SysTray_DynDNS, false);
                    }
                    }
                    Thread.Sleep(1000);
                }
            }));
            threadBRIDATIAService.Start();

            threadSMTPServer = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    if (IsServiceOriented)
                    {
                    if (ServiceHelper.IsServiceActive(Constants.servicenameemailrelay))
                    {
                        SwitchStatusLights(Resources.SysTray_SMTP, true);
                    }
                    else
                    {
                        SwitchStatusLights(Resources.SysTray_SMTP, false);
                    }
                    }
                    Thread.Sleep(1000);
                }
            }));
            threadSMTPServer.Start();

            threadNginxServer = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    if (IsServiceOriented)
                    {
                    if (ServiceHelper.IsServiceActive(Constants.servicenamenginx))
                    {
                        SwitchStatusLights(Resources.SysTray_Nginx, true);
                    }
                    else
                    {
                        SwitchStatusLights(Resources.SysTray_Nginx, false);
                    }
                    }
                    Thread.Sleep(1000);
                }
            }));
            threadNginxServer.Start();

            threadMemcachedServer = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    if (IsServiceOriented)
                    {
                    if (ServiceHelper.IsServiceActive(Constants.serviceNameMemcached))
                    {
                        SwitchStatusLights(Resources.SysTray_Memcache, true);
                    }
                    else
                    {
                        SwitchStatusLights(Resources.SysTray_Memcache, false);
                    }
                    }
                    Thread.Sleep(1000);
                }
            }));
            threadMemcachedServer.Start();

            threadRedisServer = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    if (IsServiceOriented)
                    {
                    if (ServiceHelper.IsServiceActive(Constants.serviceNameRedis))
                    {
                        SwitchStatusLights(Resources.SysTray_Redis, true);
                    }
                    else
                    {
                        SwitchStatusLights(Resources.SysTray_Redis, false);
                    }
                    }
                    Thread.Sleep(1000);
                }
            }));
            threadRedisServer.Start();
        }
        /// <summary>
        /// Decides tray state from two services: both Apache and MySQL must be active for the green
        /// icon and the Stop caption. With only Apache running, the web-start item is disabled and
        /// the caption reads Start.
        /// </summary>
        private void ChangeStartButton()
        {
            // This lookup is done before marshalling. The item reference is then used inside the
            // invoked action.
            ToolStripMenuItem myitemStartCaption = GetMenuItemBasedOnName(Resources.SysTray_WebStart);
            if (dispatcher != null)
            {
                // Invoke blocks the polling thread until the UI thread has run the action, so
                // updates happen one at a time and in order.
                dispatcher.Invoke(new Action(() =>
                {
                    // Both service states are queried again here on the UI thread, not reused from
                    // the polling loop.
                    if (ServiceHelper.IsServiceActive(Constants.apacheservicename) && ServiceHelper.IsServiceActive(Constants.mysqlservicename) )
                    {
                        myitemStartCaption.Enabled = true;
                        myitemStartCaption.Image = Resources.StatusMenuIconActiveImg;
                        GetStartOrStopMenuItem().Text = Resources.SysTray_StopServers;
                        ni.Icon = Resources.StatusMenuIconActive;
                    }
                    else
                    {
                        myitemStartCaption.Enabled = false;
                        myitemStartCaption.Image = Resources.StatusMenuIconInactiveImg;
                        GetStartOrStopMenuItem().Text = Resources.SysTray_StartServers;
                        ni.Icon = Resources.StatusMenuIconInactive;
                    }
                }));
            }
        }

        /// <summary>
        /// The start/stop entry's caption toggles between two resource strings, so it is searched
        /// under the Start text first and then under the Stop text. It returns null if neither is
        /// present.
        /// </summary>
        private ToolStripMenuItem GetStartOrStopMenuItem()
        {
            try
            {
                ToolStripMenuItem item;
                item = GetMenuItemBasedOnName(Resources.SysTray_StartServers);
                if (item == null)
                {
                    item = GetMenuItemBasedOnName(Resources.SysTray_StopServers);
                }
                return item;
            }
            catch (Exception e1)
            {
                string s = e1.Message.ToString();
            }

            return null;
        }
        /// <summary>
        /// Called from every polling thread once per second. The actual image change is done on the
        /// UI thread.
        /// </summary>
        private void SwitchStatusLights(string app, bool activity)
        {
            if (dispatcher != null)
            {
                dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        ToolStripMenuItem item = GetMenuItemBasedOnName(app);

                        // A service with no matching menu entry is ignored, so a menu without that
                        // server simply shows no light.
                        if (item == null) 
                        {
                            return;
                        }
                        // The image is assigned only when the current reference differs, which
                        // avoids reassigning on every one-second poll when nothing changed.
                        if (activity == true)
                        {
                            if (item.Image != Resources.light_green)
                                item.Image = Resources.light_green;
                        }
                        else
                        {
                            if (item.Image != Resources.light_gray)
                                item.Image = Resources.light_gray;
                        }
                    }
                    catch (Exception e12)
                    {
                        string s = e12.Message.ToString();
                    }
                }));        
            }
        }
        /// <summary>
        /// Searches only the top level of the context menu, skipping separators and other non-menu
        /// items. It returns the first item whose string form equals the name exactly, or null when
        /// there is no match.
        /// </summary>
        private ToolStripMenuItem GetMenuItemBasedOnName(string name)
        {
            foreach (object item in ni.ContextMenuStrip.Items)
            {
                if (item is ToolStripMenuItem)
                {
                    ToolStripMenuItem myitem = (ToolStripMenuItem)item;
                    // For a ToolStripItem, ToString returns its Text, so this is a case-sensitive
                    // match on the displayed caption.
                    if (myitem.ToString() == name)
                    {
                        return myitem;
                    }
                }
            }
            return null;
        }
    }
}
