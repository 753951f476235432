/*
 * Builds the system-tray context menu and routes its clicks to actions inherited from SysTrayBase,
 * such as opening the app, starting servers, opening the start page and opening log files. Create
 * returns a new menu in a fixed order: seven service status rows, the open-app item, the start
 * items, eight log items, then About and Exit, with separators between the groups. Several items
 * share one click handler, Log_Click, which works out which item was clicked by comparing its text
 * with resource strings. The nested renderer uses the same text comparison to turn off the hover
 * highlight on the status rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MAMPCore.Utility;
using MibeBex.Properties;

namespace MibeBex
{
    /// <summary>
    /// Tray menu built on SysTrayBase, whose path fields and open/start helpers its click handlers
    /// call.
    /// </summary>
    internal class SysTrayMenu : SysTrayBase
    {
        /// <summary>
        /// True while the About box is open; it keeps a second About box from opening on top of the
        /// first.
        /// </summary>
        bool isAboutLoaded;
        /// <summary>
        /// Wires the port-check success, port-check failure and start-finished callbacks into the
        /// base class; Create does not call them itself.
        /// </summary>
        public SysTrayMenu()
        {
            portCheckOKHandler = PortChecksOK;
            portCheckFailedHandler = PortChecksFailed;
            finishedrequest = FinishedStart;
        }
        /// <summary>
        /// Each call builds a fresh ContextMenuStrip with new items and handlers, so a caller that
        /// calls it twice gets two independent menus.
        /// </summary>
        public ContextMenuStrip Create()
        {
            // The custom renderer is set before items are added; it picks out the status rows only
            // by their Text, so these must match the SysTray_* service resource strings exactly.
            ContextMenuStrip ctxMenuSTMain = new ContextMenuStrip {Renderer = (ToolStripRenderer) new StatusItemsRenderer()};

            // First of seven status rows, one per service, each starting with the gray light
            // image. They are wired to Log_Click, but no branch there matches their texts, so a
            // click on a status row does nothing.
            ToolStripMenuItem mitemApacheLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_Apache
            };
            mitemApacheLog.Click += Log_Click;
            mitemApacheLog.Image = Resources.light_gray;

            ctxMenuSTMain.Items.Add(mitemApacheLog);

            mitemApacheLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_Nginx
            };
            mitemApacheLog.Click += Log_Click;
            mitemApacheLog.Image = Resources.light_gray;

            ctxMenuSTMain.Items.Add(mitemApacheLog);

            mitemApacheLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_MySQL
            };
            mitemApacheLog.Click += Log_Click;
            mitemApacheLog.Image = Resources.light_gray;
            ctxMenuSTMain.Items.Add(mitemApacheLog);

            mitemApacheLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_DynDNS
            };
            mitemApacheLog.Click += Log_Click;
            mitemApacheLog.Image = Resources.light_gray;

            ctxMenuSTMain.Items.Add(mitemApacheLog);

            mitemApacheLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_Memcache
            };
            mitemApacheLog.Click += Log_Click;
            mitemApacheLog.Image = Resources.light_gray;
            ctxMenuSTMain.Items.Add(mitemApacheLog);
            
            mitemApacheLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_SMTP
            };
            mitemApacheLog.Click += Log_Click;
            mitemApacheLog.Image = Resources.light_gray;
            ctxMenuSTMain.Items.Add(mitemApacheLog);
            
            mitemApacheLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_Redis
            };
            mitemApacheLog.Click += Log_Click;
            mitemApacheLog.Image = Resources.light_gray;
            ctxMenuSTMain.Items.Add(mitemApacheLog);

            // The separator variable is reused; each Add call puts a new separator instance into
            // the menu.
            ToolStripSeparator tssep = new ToolStripSeparator();
            ctxMenuSTMain.Items.Add(tssep);

            mitemApacheLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_OpenMAMPPRO
            };
            mitemApacheLog.Click += Explorer_Click;
            mitemApacheLog.Image = Resources.StatusMenuIconActiveImg;

            ctxMenuSTMain.Items.Add(mitemApacheLog);

            tssep = new ToolStripSeparator();
            ctxMenuSTMain.Items.Add(tssep);

            // Starts or stops the servers through the base class; the item text stays the same
            // here whatever the server state.
            ToolStripMenuItem mItemStarters = new ToolStripMenuItem
            {
                Text = Resources.SysTray_StartServers
            };
            mItemStarters.Click += StartServers;
            ctxMenuSTMain.Items.Add(mItemStarters);

            mItemStarters = new ToolStripMenuItem
            {
                Text = Resources.SysTray_WebStart
            };
            mItemStarters.Click += WebStart_Click;
            ctxMenuSTMain.Items.Add(mItemStarters);

            tssep = new ToolStripSeparator();
            ctxMenuSTMain.Items.Add(tssep);

            // Log items for Apache, Nginx, MySQL, PHP, DynDNS, Memcache, SMTP and Redis. All share
            // Log_Click, which picks the path by comparing the clicked item's text, so each Text
            // must stay equal to the resource string tested there.
            ToolStripMenuItem mitemLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_ApacheLog
            };
            mitemLog.Click += Log_Click;

            ctxMenuSTMain.Items.Add(mitemLog);

            mitemLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_NginxLog
            };
            mitemLog.Click += Log_Click;

            ctxMenuSTMain.Items.Add(mitemLog);

            mitemLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_MySQLLog
            };
            mitemLog.Click += Log_Click;

            ctxMenuSTMain.Items.Add(mitemLog);

            mitemLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_PHPlog
            };
            mitemLog.Click += Log_Click;

            ctxMenuSTMain.Items.Add(mitemLog);

            mitemLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_DynDNSLog
            };
            mitemLog.Click += Log_Click;

            ctxMenuSTMain.Items.Add(mitemLog);

            mitemLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_MemcacheLog
            };
            mitemLog.Click += Log_Click;

            ctxMenuSTMain.Items.Add(mitemLog);
            
            mitemLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_SMTPlog
            };
            mitemLog.Click += Log_Click;

            ctxMenuSTMain.Items.Add(mitemLog);
            
            mitemLog = new ToolStripMenuItem
            {
                Text = Resources.SysTray_RedisLog
            };
            mitemLog.Click += Log_Click;

            ctxMenuSTMain.Items.Add(mitemLog);

            tssep = new ToolStripSeparator();
            ctxMenuSTMain.Items.Add(tssep);

            // About and Exit come last, after the final separator.
            ToolStripMenuItem mitem = new ToolStripMenuItem
            {
                Text = Resources.About_Title
            };
            mitem.Click += About_Click;

            ctxMenuSTMain.Items.Add(mitem);

            mitem = new ToolStripMenuItem
            {
                Text = Resources.ControlPanel_MenuExit
            };
            mitem.Click += Exit_Click;
            
            ctxMenuSTMain.Items.Add(mitem);

            return ctxMenuSTMain;
        }
        void WebStart_Click(object sender, EventArgs e)
        {
            OpenMAMPStartPage();
        }
        void Explorer_Click(object sender, EventArgs e)
        {
            OpenMAMPApp();
        }
        void StartServers(object sender, EventArgs e)
        {
            StartOrStopServers();
        }
        void About_Click(object sender, EventArgs e)
        {
            // ShowDialog runs its own message loop, so the tray menu can still be clicked while
            // the box is open; the flag makes such a second click do nothing.
            if (!isAboutLoaded)
            {
                isAboutLoaded = true;
                new AboutBox().ShowDialog();
                isAboutLoaded = false;
            }
        }
        private void Exit_Click(object sender, EventArgs e)
        {
            // Closes every open form and ends the application's message loops.
            Application.Exit();
        }
        private void Log_Click(object sender, EventArgs e)
        {

            // ToolStripItem.ToString returns the item's Text. For example, a click on the MySQL
            // log item yields Resources.SysTray_MySQLLog, which selects mysqlerrorloglocation. A
            // text that matches no branch, such as a status row's, passes through every test and
            // nothing opens.
            string itemText = sender.ToString();
            if (itemText == Resources.SysTray_ApacheLog)
                Open_Log(logfilesdir);
            else if (itemText == Resources.SysTray_MySQLLog)
                Open_Log(mysqlerrorloglocation);
            else if (itemText == Resources.SysTray_PHPlog)
                Open_Log(logfilesPHP);
            else if (itemText == Resources.SysTray_DynDNSLog)
                Open_Log(dnsservicelogfile);
            else if (itemText == Resources.SysTray_SMTPlog)
                Open_Log(SMTPlogfile);
            else if (itemText == Resources.SysTray_NginxLog)
                Open_Log(nginxlogfile);
            else if (itemText == Resources.SysTray_MemcacheLog)
                Open_Log(memcachelogfile);
            else if (itemText == Resources.SysTray_RedisLog)
                Open_Log(redisLogFile);

        }
        /// <summary>
        /// Renderer that removes the selection highlight from the service status rows and draws
        /// every other item with the default style.
        /// </summary>
        class StatusItemsRenderer : ToolStripProfessionalRenderer
        {
            protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
            {
                // Items that are not selected always get the default background, status rows
                // included.
                if (!e.Item.Selected)
                {
                    base.OnRenderMenuItemBackground(e);
                    return;
                }
                // The same seven status texts that Create uses for the gray-light rows; matching
                // by text means a status row whose Text has changed would be highlighted again.
                if (     e.Item.Text == Resources.SysTray_Apache
                      || e.Item.Text == Resources.SysTray_Nginx
                      || e.Item.Text == Resources.SysTray_MySQL    
                      || e.Item.Text == Resources.SysTray_DynDNS    
                      || e.Item.Text == Resources.SysTray_Memcache 
                      || e.Item.Text == Resources.SysTray_SMTP 
                      || e.Item.Text == Resources.SysTray_Redis)
                {
                    Rectangle rc = new Rectangle(Point.Empty, e.Item.Size);
                    // Filling with a transparent brush paints nothing visible, and the return
                    // skips the base call, so a hovered status row shows no highlight.
                    e.Graphics.FillRectangle(Brushes.Transparent, rc);
                    return;
                }

                base.OnRenderMenuItemBackground(e);
            }
        }
    }
}
