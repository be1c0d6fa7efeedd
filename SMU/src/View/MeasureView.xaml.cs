/*
 * Connects a user control to a MeasureViewModel: loaded text boxes are passed to AddRules, and
 * exceptions while updating a binding source make IsValid false.
 */
using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasureView.xaml
    /// </summary>
    public partial class MeasureView : UserControl
    {
        public MeasureView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null return would make WPF ignore the exception; this string becomes the validation
        /// error content instead.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, System.Exception exception)
        {
            (this.DataContext as MeasureViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(System.Object sender, RoutedEventArgs e)
        {
            var dc = this.DataContext as MeasureViewModel;
            var tx = (TextBox) sender;
            dc.AddRules(tx);
        }
    }
}
