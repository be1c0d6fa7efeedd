/*
 * Binds the window to the shared MainWindowViewModel instance and asks the user to confirm before
 * closing. The view model's ExitCommand runs only on OK; any other answer cancels the close.
 */
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;
using MahApps.Metro.Controls;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent, so bindings in the markup resolve against the
            // singleton view model.
            this.DataContext = MainWindowViewModel.Instance;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancel is the preselected result, so any answer other than OK keeps the window open
            // through e.Cancel.
            if(MessageBox.Show("Exit Test Bridge SMU?", "Test Bridge SMU", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK )
            {
                var context = this.DataContext as MainWindowViewModel;
                context.ExitCommand.Execute(null);
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Close raises Closing, so exiting from the menu goes through the same confirmation.
        /// </summary>
        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
