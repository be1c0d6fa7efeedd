/*
 * User control code-behind that passes each loaded TextBox to the ProtectionViewModel in
 * DataContext and marks that view model invalid when a binding update throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SMU.ViewModel;
using System.Linq;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using Instrument;

namespace SMU.View
{
  /// <summary>
  /// 保護設定
  /// </summary>
  public partial class ProtectionView : System.Windows.Controls.UserControl
  {
    public ProtectionView()
    {
      InitializeComponent();
    }

    //バリデーションチェック用例外ハンドラ
    private object ReturnExceptionHandler(object bindingExpression, Exception exception)
    {
      (this.DataContext as ProtectionViewModel).IsValid = false;
      // This fixed string becomes the validation error content, whatever the exception was.
      return "This is from the UpdateSourceExceptionFilterCallBack.";
    }

    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
      var viewmodel = this.DataContext as ProtectionViewModel;
      TextBox textBox = (TextBox)sender;
      // Runs for each TextBox as it loads, so the rules are attached only after the control
      // exists.
      viewmodel.AddRules(textBox);
    }
  }
}
