/*
 * Window code-behind that only loads its XAML-defined content and adds no handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace SMU.View
{
  /// <summary>
  /// OptionsView.xaml の相互作用ロジック
  /// </summary>
  public partial class OptionsView : Window
  {
    public OptionsView()
    {
      InitializeComponent();
    }



  }
}
