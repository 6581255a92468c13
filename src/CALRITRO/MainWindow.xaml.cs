using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace MisaTro.AntiMalware
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private Bridge _bridge;
        public MainWindow()
        {
            InitializeComponent();
            FitToScreen();
            Loaded += OnLoaded;
            Closing += OnClosing;
            // follow the Carbon theme setting
            BrateLin.Engine.WindowChromeHelper.AutoSync(this, () => {
                try { return BrateLin.Engine.BrateLinSettings.Load().Theme == "carbon"; } catch { return false; }
            });
            
        }

        // Cap the starting size to the usable screen (work area excludes taskbar) so the window
        // never opens taller than the display.
        private void FitToScreen()
        {
            // Any failure reading the work area leaves the XAML size in place instead of stopping
            // the window from opening.
            try
            {
                System.Windows.Rect wa = System.Windows.SystemParameters.WorkArea;
                // Lowers the minimum on screens narrower than it, but never below 760, so the
                // window can still be wider than a very small display.
                if (wa.Width  < MinWidth)  MinWidth  = Math.Max(760d, wa.Width  - 20);
                if (wa.Height < MinHeight) MinHeight = Math.Max(520d, wa.Height - 20);
                // Example: on a 1920x1040 work area the width is min(1240, 1766.4) = 1240 and the
                // height is min(820, 956.8) = 820; the minimum sizes still win on small screens.
                Width  = Math.Max(MinWidth,  Math.Min(1240d, wa.Width  * 0.92));
                Height = Math.Max(MinHeight, Math.Min(820d,  wa.Height * 0.92));
            }
            catch { }
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The prompt appears only once the bridge exists and reports an active scan; before
            // the page loads, closing is never held back.
            if (_bridge != null && _bridge.IsScanActive)
            {
                var r = MessageBox.Show("A scan is still running.\n\nKeep scanning in the background (minimize), or stop it and close?\n\nYes = keep scanning (minimize)\nNo = stop and close", "MisaTro Anti-Malware", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // Yes cancels the close and minimises, so the scan keeps running in this process.
                // No stops the scan and lets the close go ahead.
                if (r == MessageBoxResult.Yes) { e.Cancel = true; WindowState = System.Windows.WindowState.Minimized; }
                else if (r == MessageBoxResult.Cancel) { e.Cancel = true; }
                else { _bridge.AbortScan(); }
            }
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dedicated WebView2 user-data folder (no permission/corruption error dialogs).
                var env = await Wv2.GetEnvironmentAsync();
                await Web.EnsureCoreWebView2Async(env);
                var core = Web.CoreWebView2;
                // Bridge callbacks may arrive off the UI thread, and CoreWebView2 must be used on
                // the thread that created it, so every post is marshalled through the Dispatcher.
                _bridge = new Bridge(payload => {
                    // post back on the UI thread
                    Dispatcher.Invoke(() => { try { core.PostWebMessageAsJson(payload); } catch { } });
                });
                // Each request opens its own ScanWindow with its own WebView2 and Bridge, so scans
                // in those windows are separate from this console's bridge.
                _bridge.OnOpenScanWindow = (mode, path, force) => Dispatcher.Invoke(() => {
                    try { new ScanWindow(mode, path, force).Show(); }
                    catch (Exception ex) { MessageBox.Show("Could not start the scan.\n\n" + ex.Message, "MisaTro Anti-Malware"); }
                });
                _bridge.OnOpenScanWindowReadonly = (runId) => Dispatcher.Invoke(() => {
                    try { new ScanWindow(runId).Show(); }
                    catch (Exception ex) { MessageBox.Show("Could not open the scan details.\n\n" + ex.Message, "MisaTro Anti-Malware"); }
                });
                // The bridge must be registered before the first navigation so page scripts can
                // reach it while they start up.
                core.AddHostObjectToScript("misatro", _bridge);


                // Serve the bundled UI over a virtual HTTPS origin (no file:// CORS/local issues).
                string web = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web");
                    // The host name must match the URLs passed to Navigate below; if either one
                    // changes without the other, the page will not load.
                    core.SetVirtualHostNameToFolderMapping("app.misatro", web,
                    Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);

                // App-only environment: no browser chrome or web dev tools.
                core.Settings.AreDefaultContextMenusEnabled = false;
                core.Settings.IsStatusBarEnabled = false;
                core.Settings.AreDevToolsEnabled = false;
                core.Settings.IsZoomControlEnabled = false;
                core.Settings.AreBrowserAcceleratorKeysEnabled = false;

                // Hide any bundle-fallback error/loader while the real UI initializes.
                await core.AddScriptToExecuteOnDocumentCreatedAsync(
                    "(function(){function tidy(){try{var e=document.getElementById('__bundler_err');if(e)e.remove();var l=document.getElementById('__bundler_loading');if(l)l.remove();if(!document.getElementById('__tiq_style')){var s=document.createElement('style');s.id='__tiq_style';s.textContent='#__bundler_err,#__bundler_loading{display:none!important;visibility:hidden!important}';var h=document.head||document.documentElement||document.body;if(h)h.appendChild(s);}}catch(x){}}tidy();window.addEventListener('DOMContentLoaded',tidy);setInterval(tidy,250);})();");

                // Hides the loading text whether navigation succeeded or failed, so a failed load
                // shows a blank view rather than the message.
                core.NavigationCompleted += (s, a) => { // ignore ok/error - loaded silently
                    LoadMsg.Visibility = Visibility.Collapsed;
                };
                // The --bridge-test argument, matched without regard to case, swaps in a test page
                // for the normal index page.
                bool bridgeTest = false;
                foreach (string arg in Environment.GetCommandLineArgs()) {
                    if (arg.Equals("--bridge-test", StringComparison.OrdinalIgnoreCase)) bridgeTest = true;
                }
                core.Navigate(bridgeTest ? "https://app.misatro/bridge-test.html" : "https://app.misatro/index.html");
            }
            catch (Exception ex)
            { LoadMsg.Text = Wv2.FriendlyError(ex); }
        }
    }
}
