/*
 * Feeds loaded text boxes to AddRules on the LoadResistanceViewModel found in the DataContext, and
 * clears that view model's IsValid whenever a binding source update raises an exception.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for LoadResistanceViewExpander.xaml
    /// </summary>
    public partial class LoadResistanceViewExpander : UserControl
    {
        public LoadResistanceViewExpander()
        {
            InitializeComponent();
        }

        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as LoadResistanceViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        /// <summary>
        /// The sender is cast directly to TextBox, so the handler only suits TextBox Loaded events.
        /// Reloading the control calls AddRules again for the same box.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as LoadResistanceViewModel;
            var textBox = (TextBox)sender;
            context.AddRules(textBox);
        }
    }
}
