/*
 * User control code-behind that links its TextBoxes to the SlewRateViewModel in DataContext: each
 * loaded box gets validation rules, and an exception from a binding update marks the view model
 * invalid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SMU.ViewModel;

namespace SMU.View
{
  /// <summary>
  /// SlewRateView.xaml の相互作用ロジック
  /// </summary>
  public partial class SlewRateView : System.Windows.Controls.UserControl
  {
    public SlewRateView()
    {
      InitializeComponent();
    }


    //バリデーションチェック用例外ハンドラ
    private object ReturnExceptionHandler(object bindingExpression, Exception exception)
    {
      (this.DataContext as SlewRateViewModel).IsValid = false;
      // This fixed text is returned as the error content regardless of the exception.
      return "This is from the UpdateSourceExceptionFilterCallBack.";
    }

    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
      var viewmodel = this.DataContext as SlewRateViewModel;
      TextBox textBox = (TextBox)sender;
      viewmodel.AddRules(textBox);
    }
  }
}
