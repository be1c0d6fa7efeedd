/*
 * User control code-behind that only loads its XAML-defined content, with no handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace SMU.View
{
  /// <summary>
  /// SourceVoltageExpanderViewOld.xaml の相互作用ロジック
  /// </summary>
  public partial class SourceVoltageExpanderViewOld : UserControl
  {
    public SourceVoltageExpanderViewOld()
    {
      InitializeComponent();
    }
  }
}
