/*
 * User control code-behind that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace SMU.View
{
  /// <summary>
  /// SMUメインメニュー
  /// </summary>
  public partial class SMUView : UserControl
  {
    public SMUView()
    {
      InitializeComponent();
    }
  }
}
