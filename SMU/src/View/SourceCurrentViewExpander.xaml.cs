/*
 * User control code-behind that connects its TextBoxes to a SourceCurrentViewModel in the same way
 * as SourceCurrentView. Its binding exception handler, however, only marks the view model invalid
 * and records no error for the individual property.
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
  /// SourceCurrentViewExpander.xaml の相互作用ロジック
  /// </summary>
  public partial class SourceCurrentViewExpander : System.Windows.Controls.UserControl
  {
    public SourceCurrentViewExpander()
    {
      InitializeComponent();
    }

    #region "イベントハンドラ"
    //バリデーションチェック用例外ハンドラ
    private object ReturnExceptionHandler(object bindingExpression, Exception exception)
    {
      (this.DataContext as SourceCurrentViewModel).IsValid = false;
      // This fixed text becomes the error content, and the exception's own message is discarded.
      return "This is from the UpdateSourceExceptionFilterCallBack.";
    }

    /// <summary>
    /// 設定値テキストボックスロードイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
      var vm = this.DataContext as SourceCurrentViewModel;
      TextBox textBox = (TextBox)sender;
      // Called once for each TextBox as it loads.
      vm.AddRules(textBox);
    }
    #endregion
  }
}
