using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// Settings of one step step of the arbitrary waveform (Arb.StepSettingViewModel).
    /// </summary>
    public partial class StepSettingView : Window
    {
        public StepSettingView()
        {
            InitializeComponent();
        }
    }
}
