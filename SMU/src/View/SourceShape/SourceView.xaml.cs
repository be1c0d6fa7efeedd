using System.Windows.Controls;

namespace SMU.View.SourceShape
{
    /// <summary>
    /// SourceView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SourceView : UserControl
    {
        /// <summary>
        /// This is a container view with no code-behind logic beyond initialization.
        /// </summary>
        public SourceView()
        {
            InitializeComponent();
        }
    }
}
