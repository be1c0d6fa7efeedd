using System.Windows.Controls;

namespace SMU.View.SweepShape
{
    /// <summary>
    /// DualLinearSweepShapeView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DualLinearSweepShapeView : UserControl
    {
        /// <summary>
        /// This has no code-behind logic; all behaviour comes from the XAML and its bindings.
        /// </summary>
        public DualLinearSweepShapeView()
        {
            InitializeComponent();
        }
    }
}
