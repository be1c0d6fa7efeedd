/*
 * Code-behind that passes every loaded text box to the ListSourceShapeViewModel held in
 * DataContext for rule setup, and marks it invalid when a binding update throws.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using SMU.ViewModel;

namespace SMU.View.SourceShape
{
    /// <summary>
    /// ListSourceShapeView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ListSourceShapeView : UserControl
    {
        public ListSourceShapeView()
        {
            InitializeComponent();
        }
        object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            (this.DataContext as ListSourceShapeViewModel).IsValid = false;

            return "This is from the UpdateSourceExceptionFilterCallBack.";
        }
        /// <summary>
        /// Attach this only to TextBox Loaded events, because sender is cast to TextBox;
        /// DataContext must already be set.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as ListSourceShapeViewModel;
            var tb = (TextBox)sender;
            dataContext.AddRules(tb);
        }
    }
}
