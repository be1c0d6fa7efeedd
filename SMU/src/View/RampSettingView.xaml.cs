using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// Settings of one ramp step of the arbitrary waveform (Arb.RampSettingViewModel).
    /// </summary>
    public partial class RampSettingView : Window
    {
        public RampSettingView()
        {
            InitializeComponent();
        }
    }
}
