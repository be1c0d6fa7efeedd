using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// Settings of one square step of the arbitrary waveform (Arb.SquareSettingViewModel).
    /// </summary>
    public partial class SquareSettingView : Window
    {
        public SquareSettingView()
        {
            InitializeComponent();
        }
    }
}
