/*
 * Links this control's text boxes to the MeasureCurrentViewModel in its DataContext. Each TextBox
 * goes to AddRules as it loads, and a binding source update that throws sets IsValid to false.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for MeasureCurrentView.xaml
    /// </summary>
    public partial class MeasureCurrentView : UserControl
    {
        public MeasureCurrentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning non-null keeps the exception as a validation error, with this string as its
        /// content.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as MeasureCurrentViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as MeasureCurrentViewModel;
            var textBox = (TextBox)sender;
            context.AddRules(textBox);
        }
    }
}
