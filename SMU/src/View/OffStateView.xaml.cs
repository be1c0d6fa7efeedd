/*
 * User control code-behind that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace SMU.View
{
  /// <summary>
  /// オフ状態設定
  /// </summary>
  public partial class OffStateView : UserControl
  {
    public OffStateView()
    {
      InitializeComponent();
    }
  }
}
