using System.Windows.Controls;

namespace SMU.View.SweepShape
{
    /// <summary>
    /// DualLogSweepShapeView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DualLogSweepShapeView : UserControl
    {
        /// <summary>
        /// This is a XAML-only view; the code-behind just initializes the components.
        /// </summary>
        public DualLogSweepShapeView()
        {
            InitializeComponent();
        }
    }
}
