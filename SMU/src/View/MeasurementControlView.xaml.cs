/*
 * Links loaded text boxes to a MeasurementControlViewModel via AddRules and sets its IsValid to
 * false when a binding cannot update its source.
 */
using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasurementControlView.xaml
    /// </summary>
    public partial class MeasurementControlView : UserControl
    {
        public MeasurementControlView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF wraps this non-null string in a validation error; DataContext must be a
        /// MeasurementControlViewModel for the IsValid assignment.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, System.Exception exception)
        {
            (this.DataContext as MeasurementControlViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(System.Object sender, RoutedEventArgs e)
        {
            var dc = this.DataContext as MeasurementControlViewModel;
            var tx = (TextBox)sender;
            dc.AddRules(tx);
        }
    }
}
