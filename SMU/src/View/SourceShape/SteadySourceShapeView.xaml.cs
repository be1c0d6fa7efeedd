/*
 * Code-behind that registers loaded text boxes with the SteadySourceShapeViewModel in DataContext.
 * When a binding update throws, it marks that view model invalid and records the error against the
 * source property.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using SMU.ViewModel;
using System.Windows.Data;

namespace SMU.View.SourceShape
{
    /// <summary>
    /// SteadySourceShapeView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SteadySourceShapeView : UserControl
    {
        public SteadySourceShapeView()
        {
            InitializeComponent();
        }
        object ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            var dataContext = this.DataContext as SteadySourceShapeViewModel;
            dataContext.IsValid = false;
            // This is an exact type check, so MultiBinding and PriorityBinding expressions skip
            // AddError and only set the invalid flag.
            if (bindingExpression.GetType() == typeof(BindingExpression))
            {
                var mybinding = (BindingExpression)bindingExpression;
                dataContext.AddError(mybinding.ResolvedSourcePropertyName, exception.Message);
            }
            return exception.Message;
        }
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as SteadySourceShapeViewModel;
            var tb = (TextBox)sender;
            dataContext.AddRules(tb);
        }
    }
}
