using System.Windows;

namespace SMU.View.Sequence
{
    /// <summary>
    /// DIOConfigView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DIOConfigView : Window
    {
        /// <summary>
        /// This is a XAML-only window with nothing beyond component initialization.
        /// </summary>
        public DIOConfigView()
        {
            InitializeComponent();
        }
    }
}
