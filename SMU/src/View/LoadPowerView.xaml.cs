/*
 * Gives every text box that loads in this control to the LoadPowerViewModel's AddRules, and sets
 * that view model's IsValid to false when writing a binding value back to its source throws.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for LoadPowerView.xaml
    /// </summary>
    public partial class LoadPowerView : UserControl
    {
        public LoadPowerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A non-null return that is not a ValidationError is wrapped by WPF as the error content.
        /// A DataContext of any other type makes the cast null and throws.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as LoadPowerViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as LoadPowerViewModel;
            var textBox = (TextBox)sender;
            context.AddRules(textBox);
        }
    }
}
