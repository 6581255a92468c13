/*
 * Sets up a centred, resizable WPF window titled with the resolved display name, keeps its chrome
 * in step with the saved theme, and hosts the page "backup-migrate.htm" as its content.
 */
using System.Windows;
using BrateLin.Engine;
namespace MisaTro.AntiMalware;

/// <summary>
/// Profile Backup & Migrate. Shell only — the HTML is the UI.
/// </summary>
public sealed class BackupMigrateWindow : Window
{
    public BackupMigrateWindow()
    {
        Title = Bridge.ResolveDisplayName() + " — Profile Backup";
        // If loading settings throws, the callback returns false instead of letting the exception
        // escape.
        WindowChromeHelper.AutoSync(this, () => { try { return BrateLin.Engine.BrateLinSettings.Load().Theme == "carbon"; } catch { return false; } });
        Width = 1080;
        Height = 780;
        MinWidth = 880;
        MinHeight = 580;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ToolWindowHost.Attach(this, "backup-migrate.htm");
    }
}
