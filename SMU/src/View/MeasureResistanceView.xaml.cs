/*
 * Code-behind that registers loaded text boxes with a MeasureResistanceViewModel through AddRules
 * and clears its IsValid flag on binding update exceptions.
 */
using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasureResistanceView.xaml
    /// </summary>
    public partial class MeasureResistanceView : UserControl
    {
        public MeasureResistanceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Precondition: DataContext is a MeasureResistanceViewModel; otherwise the as-cast gives
        /// null and setting IsValid throws.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, System.Exception exception)
        {
            (this.DataContext as MeasureResistanceViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(System.Object sender, RoutedEventArgs e)
        {
            var dc = this.DataContext as MeasureResistanceViewModel;
            // The sender is cast directly, so this handler only suits TextBox elements.
            var tx = (TextBox)sender;
            dc.AddRules(tx);
        }
    }
}
