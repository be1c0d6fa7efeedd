/*
 * Ties the text boxes of this control to the LoadPowerViewModel in its DataContext. On load, each
 * box is passed to AddRules. A failing binding source update flips the view model's IsValid to
 * false.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for LoadPowerViewExpander.xaml
    /// </summary>
    public partial class LoadPowerViewExpander : UserControl
    {
        public LoadPowerViewExpander()
        {
            InitializeComponent();
        }

        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as LoadPowerViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        /// <summary>
        /// Runs per TextBox on Loaded, which may repeat when the control is reloaded, so AddRules
        /// can see one box several times.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as LoadPowerViewModel;
            var textBox = (TextBox)sender;
            context.AddRules(textBox);
        }
    }
}
