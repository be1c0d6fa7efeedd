using System.Windows;
using System.Windows.Controls;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for ModeSweep.xaml
    /// </summary>
    public partial class ModeSweep : UserControl
    {
        /// <summary>
        /// Code-behind only builds the XAML; sweep mode adds no validation hooks here.
        /// </summary>
        public ModeSweep()
        {
            InitializeComponent();
        }
    }
}
