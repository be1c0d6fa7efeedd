/*
 * Window code-behind that gives each new instance its own SetInstrumentNameViewModel as data
 * context, set before the markup loads.
 */
using System.Windows;
using SMU.ViewModel;


namespace SMU.View
{
    /// <summary>
    /// SetInstrumentNameView.xaml 的交互逻辑
    /// </summary>
    public partial class SetInstrumentNameView : Window
    {
        public SetInstrumentNameView()
        {
            DataContext = new SetInstrumentNameViewModel();


            InitializeComponent();
        }
    }
}
