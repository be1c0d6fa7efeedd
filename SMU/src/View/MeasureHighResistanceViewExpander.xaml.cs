/*
 * Hands loaded text boxes to a MeasureHighResistanceViewModel's AddRules and, when a binding
 * update throws, marks that view model invalid.
 */
using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasureHighResistanceViewExpander.xaml
    /// </summary>
    public partial class MeasureHighResistanceViewExpander : UserControl
    {
        public MeasureHighResistanceViewExpander()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fits the UpdateSourceExceptionFilterCallback shape; WPF turns a non-null return into the
        /// error content of a validation error.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, System.Exception exception)
        {
            (this.DataContext as MeasureHighResistanceViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(System.Object sender, RoutedEventArgs e)
        {
            var dc = this.DataContext as MeasureHighResistanceViewModel;
            // A sender other than a TextBox throws InvalidCastException here, before AddRules is
            // reached.
            var tx = (TextBox)sender;
            dc.AddRules(tx);
        }
    }
}
