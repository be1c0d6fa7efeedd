/*
 * Expander variant working with a MeasureVoltageViewModel: text boxes are handed to AddRules when
 * loaded, and binding update exceptions clear IsValid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasureVoltageViewExpander.xaml
    /// </summary>
    public partial class MeasureVoltageViewExpander : UserControl
    {
        public MeasureVoltageViewExpander()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fits UpdateSourceExceptionFilterCallback; WPF stores the returned string as the
        /// validation error content.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, System.Exception exception)
        {
            (this.DataContext as MeasureVoltageViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(System.Object sender, RoutedEventArgs e)
        {
            var dc = this.DataContext as MeasureVoltageViewModel;
            // Casting sender assumes the Loaded event came from a TextBox.
            var tx = (TextBox)sender;
            dc.AddRules(tx);
        }
    }
}
