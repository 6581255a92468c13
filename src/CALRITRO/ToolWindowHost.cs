/*
 * Attach fills a window with a WebView2 control and puts all browser setup in the window's Loaded
 * event. There it creates the core, exposes a new Bridge to scripts as "misatro", serves the web
 * folder beside the executable under a virtual host name, turns off browser extras and opens the
 * given page. Any setup failure shows a message box and closes the window.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace MisaTro.AntiMalware
{
    /// <summary>
    /// Hosts a page from web/ in a tool window, with the "misatro" bridge, as ScanWindow does.
    /// </summary>
    internal static class ToolWindowHost
    {
        internal static void Attach(Window window, string page)
        {
            WebView2 web = new WebView2();
            window.Content = web;
            window.Loaded += async (sender, e) =>
            {
                try
                {
                    var env = await Wv2.GetEnvironmentAsync();
                    await web.EnsureCoreWebView2Async(env);
                    var core = web.CoreWebView2;
                    // Each window gets its own Bridge, so a scan running in one window does not
                    // block another. The scan thread calls post, so each message is marshalled to
                    // the window's thread first.
                    core.AddHostObjectToScript("misatro", new Bridge(payload => {
                        window.Dispatcher.Invoke(() => { try { core.PostWebMessageAsJson(payload); } catch { } });
                    }));
                    string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web");
                    core.SetVirtualHostNameToFolderMapping("app.misatro", folder, CoreWebView2HostResourceAccessKind.Allow);
                    core.Settings.AreDefaultContextMenusEnabled = false;
                    core.Settings.IsStatusBarEnabled = false;
                    core.Settings.AreDevToolsEnabled = false;
                    core.Settings.IsZoomControlEnabled = false;
                    core.WindowCloseRequested += (a, b) => window.Dispatcher.Invoke(() => { try { window.Close(); } catch { } });
                    core.Navigate("https://app.misatro/" + page);
                }
                catch (Exception ex)
                { MessageBox.Show(Wv2.FriendlyError(ex), "MisaTro Anti-Malware"); window.Close(); }
            };
        }
    }
}
