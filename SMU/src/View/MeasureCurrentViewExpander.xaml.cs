/*
 * Hands each loaded TextBox to the MeasureCurrentViewModel's AddRules and clears that view model's
 * IsValid flag when updating a binding source raises an exception.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasureCurrentViewExpander.xaml
    /// </summary>
    public partial class MeasureCurrentViewExpander : UserControl
    {
        public MeasureCurrentViewExpander()
        {
            InitializeComponent();
        }

        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as MeasureCurrentViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        /// <summary>
        /// Loaded can run more than once for one TextBox, so AddRules may be called repeatedly for
        /// it. A sender that is not a TextBox makes the cast throw.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as MeasureCurrentViewModel;
            var textBox = (TextBox)sender;
            context.AddRules(textBox);
        }
    }
}
