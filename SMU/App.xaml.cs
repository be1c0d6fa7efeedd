using System.Windows;

namespace SMU
{
    /// <summary>
    /// The program: its resources (App.xaml) hold the styles the view models look up by key and
    /// the DataTemplates that map view models to views; at start it opens the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = new View.MainWindow();
            MainWindow.Show();
        }
    }
}
