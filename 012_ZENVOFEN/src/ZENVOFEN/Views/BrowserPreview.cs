using System.Collections.Generic;
using System.Linq;
using MAMPCore.Model;
using Microsoft.Win32;

namespace ZENVOFEN.Views
{
    /// <summary>
    /// The web browsers installed on the system, in which a host can be previewed: each one the
    /// machine or the user registered under Clients\StartMenuInternet, with its program and icon.
    /// </summary>
    public class BrowserPreview
    {
        private const string BrowsersKey = @"SOFTWARE\Clients\StartMenuInternet";

        public List<Browser> browsers { get; } = new List<Browser>();

        public BrowserPreview()
        {
            foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (var clients = root.OpenSubKey(BrowsersKey))
                {
                    if (clients == null)
                    {
                        continue;
                    }
                    foreach (var name in clients.GetSubKeyNames())
                    {
                        using (var client = clients.OpenSubKey(name))
                        {
                            var exePath = ((client?.OpenSubKey(@"shell\open\command")?.GetValue(null) as string) ?? string.Empty).Trim('"');
                            if (exePath.Length == 0 || browsers.Any(b => b.ExePath == exePath))
                            {
                                continue;
                            }
                            // DefaultIcon is "file,index"; the file is what the icon is read from.
                            var icon = (client.OpenSubKey("DefaultIcon")?.GetValue(null) as string) ?? exePath;
                            browsers.Add(new Browser
                            {
                                Name = (client.GetValue(null) as string) ?? name,
                                ExePath = exePath,
                                IconPath = icon.Split(',')[0].Trim('"'),
                            });
                        }
                    }
                }
            }
        }
    }
}
