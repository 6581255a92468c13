/*
 * Hosts a WebView2 page that runs a scan, or shows an earlier run read-only, in its own window.
 * One of the constructors fixes the mode, path, force flag or run id, and Init sets size, theme
 * sync and the Loaded and Closing handlers. On load, OnLoaded gets the shared environment from
 * Wv2, exposes a Bridge to script as "misatro", maps the local web folder to a virtual host and
 * opens scan.html with those values in the query string. OnClosing asks that same Bridge whether a
 * scan is active before letting the window close.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace MisaTro.AntiMalware
{
    /// <summary>
    /// Standalone scan window: opens a fresh page (scan.html) that auto-runs the scan.
    /// Closing it while a scan is running asks first, then aborts the scan.
    /// </summary>
    public sealed class ScanWindow : Window
    {
        private readonly WebView2 _web = new WebView2();
        private Bridge _bridge;
        private readonly string _mode;
        private readonly string _path;
        private readonly bool _force;
        /// <summary>
        /// _readonly and _runId are set true and non-empty only by the run-id constructor, so the
        /// other paths add no readonly part to the URL.
        /// </summary>
        private readonly bool _readonly; private readonly string _runId;

        /// <summary>
        /// Same as the three-argument form with force off.
        /// </summary>
        public ScanWindow(string mode, string path) : this(mode, path, false) { }

        public ScanWindow(string mode, string path, bool force)
        {
            // A null or empty mode falls back to quick, and a null path becomes empty, so
            // Uri.EscapeDataString in OnLoaded, which throws on null, never gets one.
            _mode = string.IsNullOrEmpty(mode) ? "quick" : mode;
            _path = path ?? "";
            _force = force;
            _readonly = false; _runId = "";
            Init();            }

        public ScanWindow(string runId)
        {
            // Read-only view: mode, path and force keep fixed values, and only readonly=1 plus the
            // escaped id tell the page what to show.
            _mode = "quick"; _path = ""; _force = false; _readonly = true; _runId = runId ?? "";
            Init();
        }

        private void Init()
            {
            Title = "MisaTro";
            // follow the Carbon theme setting
            BrateLin.Engine.WindowChromeHelper.AutoSync(this, () => {
                try { return BrateLin.Engine.BrateLinSettings.Load().Theme == "carbon"; } catch { return false; }
            });
            Width = 1040; Height = 640;
            MinWidth = 820; MinHeight = 520;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            try { _web.DefaultBackgroundColor = System.Drawing.Color.FromArgb(247, 248, 250); } catch { }
            Content = _web;
            Loaded += OnLoaded;
            Closing += OnClosing;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var env = await Wv2.GetEnvironmentAsync();
                await _web.EnsureCoreWebView2Async(env);
                var core = _web.CoreWebView2;
                // Posting goes through Dispatcher.Invoke so it runs on this window's thread, and
                // any exception from the post is swallowed.
                _bridge = new Bridge(payload => {
                    Dispatcher.Invoke(() => { try { core.PostWebMessageAsJson(payload); } catch { } });
                });
                core.AddHostObjectToScript("misatro", _bridge);
                string web = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web");
                core.SetVirtualHostNameToFolderMapping("app.misatro", web, CoreWebView2HostResourceAccessKind.Allow);
                core.Settings.AreDefaultContextMenusEnabled = false;
                core.Settings.IsStatusBarEnabled = false;
                core.Settings.AreDevToolsEnabled = false;
                core.Settings.IsZoomControlEnabled = false;
                // A window.close() from script is routed to the WPF Close, which still passes
                // through OnClosing.
                core.WindowCloseRequested += (a, b) => Dispatcher.Invoke(() => { try { Close(); } catch { } });
                // Example: mode "full", path "C:\a b", force true gives
                // scan.html?mode=full&path=C%3A%5Ca%20b&force=1.
                core.Navigate("https://app.misatro/scan.html?mode=" + Uri.EscapeDataString(_mode)
                              + "&path=" + Uri.EscapeDataString(_path) + (_force ? "&force=1" : "")
                              + (_readonly ? ("&readonly=1&id=" + Uri.EscapeDataString(_runId)) : ""));
                }
            
            catch (Exception ex)
            { MessageBox.Show(Wv2.FriendlyError(ex), "MisaTro Anti-Malware"); Close(); }
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_bridge != null && _bridge.IsScanActive)
            {
                // Any answer other than Yes cancels the close and leaves the scan running.
                if (MessageBox.Show("A scan is still running.\n\nStop it and close this window?","MisaTro Anti-Malware", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                { e.Cancel = true; return; }
                // Abort errors are ignored so the close still goes ahead.
                try { _bridge.AbortScan(); } catch { }

            }}
    }
}
