using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BrateLin.Engine
{
    /// <summary>
    /// Keeps a window's title bar in step with the Carbon (dark) theme.
    /// </summary>
    public static class WindowChromeHelper
    {
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// Makes the title bar dark while <paramref name="isCarbon"/> says so: when the window's
        /// handle is made and again at each activation, so a changed setting shows.
        /// </summary>
        public static void AutoSync(Window window, Func<bool> isCarbon)
        {
            EventHandler apply = (s, e) =>
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero) return;
                int dark = isCarbon() ? 1 : 0;
                // Where DWM or the attribute is missing, the title bar simply stays as it is.
                try { DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref dark, sizeof(int)); } catch { }
            };
            window.SourceInitialized += apply;
            window.Activated += apply;
        }
    }
}
