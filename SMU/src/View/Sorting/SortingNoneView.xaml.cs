using System.Windows.Controls;

namespace SMU.View.Sorting
{
    /// <summary>
    /// SortingNoneView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SortingNoneView : UserControl
    {
        /// <summary>
        /// This is a XAML-only view with nothing beyond component initialization.
        /// </summary>
        public SortingNoneView()
        {
            InitializeComponent();
        }
    }
}
