using System.Windows;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Finds a network instrument and connects an SMU to it (ConfigureConnectionViewModel).
    /// </summary>
    public partial class ConfigureConnectionView : Window
    {
        public ConfigureConnectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// SelectedInst is a view whose DataContext is the SMU to connect; SelectedInstrument
        /// follows the chosen SMU, so it is handed over once.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConfigureConnectionViewModel vm)
            {
                vm.SelectedInst = SelectedInstrument;
            }
        }
    }
}
