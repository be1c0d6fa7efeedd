/*
 * Window code-behind that only loads its XAML-defined content, with no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SMU.View
{
  /// <summary>
  /// SelectCSVColumnView.xaml の相互作用ロジック
  /// </summary>
  public partial class SelectCSVColumnView : Window
  {
    public SelectCSVColumnView()
    {
      InitializeComponent();
    }
  }
}
