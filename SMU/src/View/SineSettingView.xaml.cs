using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// Settings of one sine step of the arbitrary waveform (Arb.SineSettingViewModel).
    /// </summary>
    public partial class SineSettingView : Window
    {
        public SineSettingView()
        {
            InitializeComponent();
        }
    }
}
