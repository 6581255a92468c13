using System.Windows;

namespace MisaTro.AntiMalware
{
    /// <summary>
    /// Opens the console (MainWindow) and shows the welcome screen over it.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow main = new MainWindow();
            MainWindow = main;
            main.Show();
            new WelcomeWindow { Owner = main }.Show();
        }
    }
}
