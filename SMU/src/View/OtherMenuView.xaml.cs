/*
 * Window code-behind that copies the TreeView selection into the OtherMenuViewModel held in
 * DataContext, sizes a two-column ListView to its width, and keeps a TextBox scrolled to its end.
 * The selection handler writes only the view model's SelectedItem and CommandSelected, so that
 * view model must be the DataContext before any selection happens.
 */
using System.Windows;
using System.Windows.Controls;
using SMU.ViewModel;

namespace SMU.View
{
  /// <summary>
  /// その他メニュー
  /// </summary>
  public partial class OtherMenuView : Window
  {
    public OtherMenuView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// TreeViewでアイテムを選択したときのイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CommandTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // NewValue is null when the selection is cleared, and that case goes to the else branch.
      var item = e.NewValue;
      // Only SoftKey nodes count as commands; any other node or null clears SelectedItem and
      // CommandSelected together, so the two stay consistent.
      if (item is Instrument.SoftKey)
      {
        (this.DataContext as OtherMenuViewModel).SelectedItem = item as Instrument.SoftKey;
        (this.DataContext as OtherMenuViewModel).CommandSelected = true;
      }
      else
      {
        (this.DataContext as OtherMenuViewModel).SelectedItem = null;
        (this.DataContext as OtherMenuViewModel).CommandSelected = false;
      }
    }

    /// <summary>
    /// ListViewのEditBoxのサイズに合わせて列サイズを変更
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lvExamples_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      ListView listView = sender as ListView;
      GridView gView = listView.View as GridView;

      // Leaves room for the vertical scroll bar: an ActualWidth of 517 with a 17-wide scroll bar
      // leaves 500, giving columns of 150 and 350.
      var workingWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
      //Column0の比率
      var col0 = 0.3;
      //Column1の比率
      var col1 = 0.7;
      // Needs a GridView with at least two columns; the 0.3 and 0.7 ratios together fill the whole
      // working width.
      gView.Columns[0].Width = workingWidth * col0;
      gView.Columns[1].Width = workingWidth * col1;
    }


    /// <summary>
    /// TextBoxにテキストが設定されたらスクロールを最下部に移動させる
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      var textBox = sender as TextBox;
      if (textBox != null)
      {
        // Keeps the most recently appended text visible after each change.
        textBox.ScrollToEnd();
      }
    }

  }
}
