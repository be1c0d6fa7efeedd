/*
 * Works the same way as the non-expander resistance view: loaded text boxes go to
 * MeasureResistanceViewModel.AddRules, and binding update exceptions set its IsValid to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasureResistanceViewExpander.xaml
    /// </summary>
    public partial class MeasureResistanceViewExpander : UserControl
    {
        public MeasureResistanceViewExpander()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning a string rather than null makes WPF keep the exception as a validation error,
        /// with this text as its content.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, System.Exception exception)
        {
            (this.DataContext as MeasureResistanceViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(System.Object sender, RoutedEventArgs e)
        {
            var dc = this.DataContext as MeasureResistanceViewModel;
            var tx = (TextBox)sender;
            dc.AddRules(tx);
        }
    }
}
