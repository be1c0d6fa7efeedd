/*
 * Ties the steady-source control to its SteadySourceViewModel. The exception filter clears the
 * model's IsValid flag, and each loading TextBox is passed to AddRules.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using SMU.ViewModel;
namespace SMU.View;
/// <summary>
/// Interaction logic for SteadySourceView.xaml
/// </summary>
public partial class SteadySourceView : UserControl
{
    public SteadySourceView()
    {
        InitializeComponent();
    }
    private object ReturnExceptionHandler(object bindingExpression, Exception exception)
    {
        (DataContext as SteadySourceViewModel).IsValid = false;
        return "This is from the UpdateSourceExceptionFilterCallBack.";
    }

    /// <summary>
    /// This runs once per TextBox, when the control appears, so each box gets rules attached as it
    /// loads.
    /// </summary>
    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
        var viewModel = DataContext as SteadySourceViewModel;
        TextBox textBox = (TextBox)sender;
        viewModel.AddRules(textBox);
    }
}
