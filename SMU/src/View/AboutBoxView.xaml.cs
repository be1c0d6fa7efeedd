using System.Windows;
using System.Windows.Input;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// The About box (AboutBoxViewModel).
    /// </summary>
    public partial class AboutBoxView : Window
    {
        public AboutBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ShowEasterEgg is a method, not a command, so the click on the program name calls it.
        /// </summary>
        private void ProgramName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as AboutBoxViewModel)?.ShowEasterEgg();
        }
    }
}
