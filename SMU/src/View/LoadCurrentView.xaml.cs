/*
 * Hands each text box of this control to the LoadCurrentViewModel in its DataContext through
 * AddRules, and marks that view model invalid when a binding's source update throws.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
    /// <summary>
    /// Interaction logic for LoadCurrentView.xaml
    /// </summary>
    public partial class LoadCurrentView : UserControl
    {
        public LoadCurrentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a LoadCurrentViewModel, or the cast yields null and the call
        /// throws. Used as an UpdateSourceExceptionFilterCallback, the returned string becomes the
        /// validation error's content.
        /// </summary>
        private object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as LoadCurrentViewModel).IsValid = false;
            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as LoadCurrentViewModel;
            var textBox = (TextBox)sender;
            context.AddRules(textBox);
        }
    }
}
