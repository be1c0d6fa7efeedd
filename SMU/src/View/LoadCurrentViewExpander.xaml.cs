/*
 * Connects this control's text boxes to the LoadCurrentViewModel held in its DataContext: each
 * loaded TextBox goes to AddRules, and an exception while updating a binding source clears the
 * view model's IsValid flag.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for LoadCurrentViewExpander.xaml
    /// </summary>
    public partial class LoadCurrentViewExpander : UserControl
    {
        public LoadCurrentViewExpander()
        {
            InitializeComponent();
        }

        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as LoadCurrentViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so AddRules may get
        /// the same TextBox more than once. The sender must be a TextBox, or the cast throws.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as LoadCurrentViewModel;
            var textBox = (TextBox)sender;
            context.AddRules(textBox);
        }
    }
}
