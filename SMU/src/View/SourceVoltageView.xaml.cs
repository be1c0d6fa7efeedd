/*
 * User control code-behind that links its TextBoxes to the SourceVoltageViewModel in DataContext.
 * Each loaded box is passed to AddRules, and any exception while updating a binding source sets
 * IsValid to false.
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

namespace SMU.View
{
  /// <summary>
  /// SourceVoltageView.xaml の相互作用ロジック
  /// </summary>
  public partial class SourceVoltageView : System.Windows.Controls.UserControl
  {
    public SourceVoltageView()
    {
      InitializeComponent();
    }

    #region "イベントハンドラ"
    //バリデーションチェック用例外ハンドラ
    private object ReturnExceptionHandler(object bindingExpression, Exception exception)
    {
      (this.DataContext as SourceVoltageViewModel).IsValid = false;
      // The same fixed string is returned for every exception, so it is the error content shown.
      return "This is from the UpdateSourceExceptionFilterCallBack.";
    }

    /// <summary>
    /// 設定値テキストボックスロードイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
      var vm = this.DataContext as SourceVoltageViewModel;
      TextBox textBox = (TextBox)sender;
      // Runs for each TextBox as it loads.
      vm.AddRules(textBox);
    }
    #endregion
  }
}
