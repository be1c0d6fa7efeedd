/*
 * Passes each text box of this control to the MeasureHighResistanceViewModel's AddRules on load,
 * and marks that view model invalid when a binding's source update throws.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasureHighResistanceView.xaml
    /// </summary>
    public partial class MeasureHighResistanceView : UserControl
    {
        public MeasureHighResistanceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A DataContext that is not a MeasureHighResistanceViewModel makes the cast null and the
        /// assignment throw. As an exception filter callback, the string returned here becomes the
        /// validation error content.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as MeasureHighResistanceViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as MeasureHighResistanceViewModel;
            var textBox = (TextBox)sender;
            context.AddRules(textBox);
        }
    }
}
