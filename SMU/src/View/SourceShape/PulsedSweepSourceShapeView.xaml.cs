/*
 * Code-behind linking the pulsed sweep control to the PulsedSweepSourceShapeViewModel in
 * DataContext: text boxes register with it on load, and binding update exceptions clear its
 * IsValid flag.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using SMU.ViewModel;

namespace SMU.View.SourceShape
{
    /// <summary>
    /// PulsedSweepSourceShapeView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PulsedSweepSourceShapeView : UserControl
    {
        public PulsedSweepSourceShapeView()
        {
            InitializeComponent();
        }
        object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as PulsedSweepSourceShapeViewModel).IsValid = false;

            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }
        /// <summary>
        /// Loaded can fire again when the box re-enters the visual tree, so AddRules may receive
        /// the same box more than once.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as PulsedSweepSourceShapeViewModel;
            var tb = (TextBox)sender;
            dataContext.AddRules(tb);
        }
    }
}
