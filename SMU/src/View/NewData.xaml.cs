/*
 * Window code-behind that only loads its XAML-defined content, with no logic.
 */
using System.Windows;
using Microsoft.Win32;

namespace SMU.View
{
  /// <summary>
  /// NewData.xaml
  /// </summary>
  public partial class NewData : System.Windows.Window
  {
    public NewData()
    {
      InitializeComponent();
    }
  }
}
