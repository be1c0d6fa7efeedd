using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// Picks an easy setup and makes a new mode from it (EasySetup.NewModeViewModel).
    /// </summary>
    public partial class NewModeView : Window
    {
        public NewModeView()
        {
            InitializeComponent();
        }
    }
}
