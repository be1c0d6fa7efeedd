/*
 * User control code-behind that only loads its XAML-defined content, with no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SMU.View
{
  /// <summary>
  /// SMUEditorView.xaml の相互作用ロジック
  /// </summary>
  public partial class SMUEditorView : System.Windows.Controls.UserControl
  {
    public SMUEditorView()
    {
      InitializeComponent();
    }
  }
}
