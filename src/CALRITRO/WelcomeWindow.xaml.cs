/*
 * Shows the welcome page in a fixed-size WebView2 window and defines Wv2, the helper all three
 * windows here use to get their WebView2 environment. WelcomeWindow records itself in Current when
 * built and clears it on close only if it is still the recorded instance, so an older window
 * closing never clears a newer one. Wv2 hands out one cached creation task over a shared user-data
 * folder, starts a fresh one after a fault or cancellation, retries once on an invalid-state
 * error, and turns start-up failures into readable messages.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace MisaTro.AntiMalware
{
    // Singleton owner of the WebView2 welcome screen.
    public sealed class WelcomeWindow : Window
    {
        public static WelcomeWindow Current { get; private set; }
        private readonly WebView2 _wv = new WebView2();
        public WelcomeWindow()
        {
            Title = "MisaTro Anti-Malware";
            Width = 640; Height = 500;
            MinWidth = 560; MinHeight = 460;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = _wv;
            Loaded += OnLoaded;
            Closed += (_, __) => { if (ReferenceEquals(Current, this)) Current = null; };
            Current = this;
        }
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var env = await Wv2.GetEnvironmentAsync();
                await _wv.EnsureCoreWebView2Async(env);
                _wv.CoreWebView2.AddHostObjectToScript("misatro", new Bridge(null));
                _wv.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                _wv.CoreWebView2.Settings.AreDevToolsEnabled = false;
                _wv.CoreWebView2.WindowCloseRequested += (_, __) => CloseFromScript();
                var welcomeUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web", "welcome.html"));
                _wv.CoreWebView2.Navigate(welcomeUri.AbsoluteUri);
            }
            catch { Close(); }
        }
        /// <summary>
        /// Runs Close on the window's own thread whichever thread calls it, with errors ignored.
        /// </summary>
        public void CloseFromScript() { try { Dispatcher.Invoke(Close); } catch { } }
    }
        internal static class Wv2
    {
        /// <summary>
        /// The task is cached, not the environment, so callers that arrive while creation is still
        /// running all await the same creation.
        /// </summary>
        private static Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> _env;
        private static readonly object _lock = new object();
        internal const int E_INVALID_STATE = unchecked((int)0x8007139F);
        internal static string UserDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BRATELIN", "WebView2", "App"); }
        }
        internal static Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> GetEnvironmentAsync()
        {
            // The lock makes the check and replace atomic; replacing a faulted or canceled task
            // means the next caller retries instead of getting the old failure again.
            lock (_lock) { if (_env == null || _env.IsFaulted || _env.IsCanceled) _env = CreateWithRetryAsync(); return _env; }
        }
        private static async Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> CreateWithRetryAsync()
        {
            string folder = UserDataFolder;
            Directory.CreateDirectory(folder);
            // Only an exception whose chain carries E_INVALID_STATE gets one retry after 600 ms;
            // any other error, or a second failure, faults the cached task.
            try { return await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, folder); }
            catch (Exception ex) when (IsTransient(ex)) { await Task.Delay(600); return await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, folder); }
        }
        private static bool IsTransient(Exception ex)
        {
            // Walks the InnerException chain so a wrapped error still counts as transient.
            for (Exception e = ex; e != null; e = e.InnerException) if (e.HResult == E_INVALID_STATE) return true; return false;
        }
        internal static bool RuntimeInstalled(out string version)
        {
            version = null;
            // A null or empty version string, or any exception, is treated as no runtime
            // installed.
            try { version = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString(); return !string.IsNullOrEmpty(version); }
            catch { return false; }
        }
        internal static string FriendlyError(Exception ex)
        {
            // The message depends on whether a runtime is found at the moment of the error, and
            // both keep the exception text.
            if (!RuntimeInstalled(out _)) return "This app needs the Microsoft Edge WebView2 Runtime.\n\nInstall it (bundled in the full installer), then reopen.\n\nDetails: " + ex.Message;
            return "The protection console could not start its display engine.\n\nPlease close and reopen MisaTro. If it keeps happening, restart the PC.\n\nDetails: " + ex.Message;
        }
    }
}
