using System.Windows.Controls;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasurementCountView.xaml
    /// </summary>
    public partial class MeasurementCountView : UserControl
    {
        /// <summary>
        /// Code-behind only builds the XAML; this screen has no validation hooks.
        /// </summary>
        public MeasurementCountView()
        {
            InitializeComponent();
        }
    }
}
