using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// Settings of one saw step of the arbitrary waveform (Arb.SawSettingViewModel).
    /// </summary>
    public partial class SawSettingView : Window
    {
        public SawSettingView()
        {
            InitializeComponent();
        }
    }
}
