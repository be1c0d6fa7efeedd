/*
 * Hosts a user control whose DataContext is a SourceVoltageViewModel. Each TextBox passes itself
 * to the view model's AddRules when it loads. A binding exception filter marks the view model
 * invalid, so both handlers need DataContext set first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using SMU.ViewModel;
namespace SMU.View;
/// <summary>
/// Interaction logic for SourceVoltageViewExpander.xaml
/// </summary>
public partial class SourceVoltageViewExpander : UserControl
{
    public SourceVoltageViewExpander()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Has WPF's UpdateSourceExceptionFilterCallback shape, and the returned string becomes the
    /// validation error's content.
    /// </summary>
    private object ReturnExceptionHandler(object bindingExpression, Exception exception)
    {
        (DataContext as SourceVoltageViewModel).IsValid = false;
        return "This is from the UpdateSourceExceptionFilterCallBack.";
    }

    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
        var viewModel = DataContext as SourceVoltageViewModel;
        TextBox textBox = (TextBox)sender;
        viewModel.AddRules(textBox);
    }    
}
