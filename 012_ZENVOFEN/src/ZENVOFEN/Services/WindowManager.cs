/*
 * Keeps one WPF window per virtual host in a static dictionary keyed by the host's GUID, and lets
 * callers show, scan, save and close those windows. CreateWindow builds the window through
 * reflection, passing the stored model, the host, its GUID, the port and the event aggregator,
 * then shows or activates it. The dirty-file methods walk every window whose DataContext is a
 * Workspace and inspect its Files. The model and the dictionary are static, so all instances share
 * them.
 */
using MAMPCore.Model;
using ZENVOFEN.ViewModels;
using ZENVOFEN.ViewModels.Base;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ZENVOFEN.Services

{
    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Static, so each new WindowManager overwrites the model that every later window creation
        /// uses, including calls made straight to the static CreateWindowInt.
        /// </summary>
        private static Infrastructure.Services.IModel modeldata;

        public WindowManager(Infrastructure.Services.IModel datain)
        {
            modeldata = datain;
        }

        public void CreateWindow(Type wndType, VirtualHosts host, int defaultPort, IEventAggregator eventAggregator)
        {
            CreateWindowInt(wndType, host, defaultPort, eventAggregator);
        }

        public void UnloadAllWindows()
        {
            UnloadAllWindowsInt();
        }

        public bool CheckIfAnyFileIsDirty()
        {
            // Stops at the first dirty file found; windows whose DataContext is not a Workspace
            // are skipped.
            foreach (var item in _myWindows)
            {
                Workspace wWorkspace = item.Value.DataContext as Workspace;
                if (wWorkspace != null)
                {
                    foreach (var viewmodel in wWorkspace.Files)
                    {
                        if (viewmodel.IsDirty)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public Window GetFirstWindowUnsaved()
        {
            // "First" follows the dictionary's enumeration order. Returns null when no window has
            // a dirty file.
            foreach (var item in _myWindows)
            {
                Workspace wWorkspace = item.Value.DataContext as Workspace;
                if (wWorkspace != null)
                {
                    foreach (var viewmodel in wWorkspace.Files)
                    {
                        if (viewmodel.IsDirty)
                        {
                            return item.Value;
                        }
                    }
                }
            }
            return null;
        }
        public bool SaveAllDocuments()
        {
            // Runs SaveCommand with a null parameter on every dirty file. The method returns true
            // whatever the saves do.
            foreach (var item in _myWindows)
            {
                Workspace wWorkspace = item.Value.DataContext as Workspace;
                if (wWorkspace != null)
                {
                    foreach (var viewmodel in wWorkspace.Files)
                    {
                        if (viewmodel.IsDirty)
                        {
                            viewmodel.SaveCommand.Execute(null);
                        }
                    }
                }
            }
            return true;
        }

        public static void CreateWindowInt(Type wndType, VirtualHosts host, int defaultPort, IEventAggregator eventAggregator)
        {
            Window wnd;
            //make sure window is only created 1 time per host (otherwiese settings (tabs) would overwreite each other
            if (!_myWindows.TryGetValue(host.GUID, out wnd))
            {
                // The window type needs a constructor that accepts (model, host, GUID string, int,
                // IEventAggregator), or Activator throws.
                wnd = (Window)Activator.CreateInstance(wndType, modeldata, host, host.GUID, defaultPort, eventAggregator);
                _myWindows[host.GUID] = wnd;
            }

            // A loaded, visible window is brought to the front. In both other cases it is shown.
            if (wnd.IsLoaded && wnd.IsVisible)
            {
                wnd.Activate();
            }
            else if (wnd.IsLoaded && !wnd.IsVisible)
            {
                wnd.Show();
            }
            else
            {
                wnd.Show();
            }
        }

        /// <summary>
        /// Maps a host GUID to its window. No code here removes entries, so a later CreateWindowInt
        /// for the same host gets the stored window back.
        /// </summary>
        private static Dictionary<string, Window> _myWindows = new Dictionary<string, Window>();


        public static void UnloadAllWindowsInt()
        {
            //kill all windows on app exit
            foreach (var window in _myWindows)
            {
                if (window.Value.IsVisible)
                {
                    window.Value.Hide();
                }
                // Every window is closed, and visible ones are hidden first. The dictionary keeps
                // its entries.
                window.Value.Close();
            }
        }
    }
}
