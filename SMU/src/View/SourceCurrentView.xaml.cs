/*
 * User control code-behind for the current-source settings. Each loaded TextBox is given
 * validation rules by the SourceCurrentViewModel in DataContext. An exception from a binding
 * update marks the view model invalid and records an error against the affected property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using SMU.ViewModel;

namespace SMU.View
{
  /// <summary>
  /// SourceCurrentView.xaml の相互作用ロジック
  /// </summary>
  public partial class SourceCurrentView : System.Windows.Controls.UserControl
  {
    public SourceCurrentView()
    {
      InitializeComponent();
    }

    #region "イベントハンドラ"
    //バリデーションチェック用例外ハンドラ
    private object ReturnExceptionHandler(object bindingExpression, Exception exception)
    {
      SourceCurrentViewModel vm = this.DataContext as SourceCurrentViewModel;
      vm.IsValid = false;
      // This exact type check means only a plain BindingExpression supplies a source property name
      // to file the error under; other expression kinds only set IsValid to false.
      if (bindingExpression.GetType() == typeof(System.Windows.Data.BindingExpression))
      {
        var b = (System.Windows.Data.BindingExpression)bindingExpression;
        vm.AddError(b.ResolvedSourcePropertyName, exception.Message);
      }
      // Returning the exception message makes it the error content that is shown.
      return exception.Message;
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
      vm.AddRules(textBox);
    }
    #endregion
  }
}
