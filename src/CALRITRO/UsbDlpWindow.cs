using System.Windows;
using BrateLin.Engine;
namespace MisaTro.AntiMalware;

/// <summary>
/// USB device control (DLP-lite). Shell only — the HTML is the UI.
/// </summary>
public sealed class UsbDlpWindow : Window
{
    public UsbDlpWindow()
    {
        Title = Bridge.ResolveDisplayName() + " — USB device control";
        // Only the "carbon" theme counts as dark; a settings load failure falls back to light
        // chrome rather than failing construction.
        WindowChromeHelper.AutoSync(this, () => { try { return BrateLin.Engine.BrateLinSettings.Load().Theme == "carbon"; } catch { return false; } });
        Width = 780;
        Height = 720;
        MinWidth = 640;
        MinHeight = 480;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // Attach runs after sizing and chrome are configured.
        ToolWindowHost.Attach(this, "usb-dlp.htm");
    }
}
