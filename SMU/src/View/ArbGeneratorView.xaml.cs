using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// Builds an arbitrary waveform from steps for a list source (Arb.ArbGeneratorViewModel).
    /// </summary>
    public partial class ArbGeneratorView : Window
    {
        public ArbGeneratorView()
        {
            InitializeComponent();
        }
    }
}
