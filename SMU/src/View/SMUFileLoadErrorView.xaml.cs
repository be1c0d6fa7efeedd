/*
 * Window code-behind that loads its XAML content and opens hyperlink targets outside the
 * application.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace SMU.View
{
  /// <summary>
  /// SMUFileLoadErrorView.xaml の相互作用ロジック
  /// </summary>
  public partial class SMUFileLoadErrorView : Window
  {
    public SMUFileLoadErrorView()
    {
      InitializeComponent();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // Shell execution passes the URL to the system's default handler; setting Handled stops
      // further navigation processing.
      var startInfo = new ProcessStartInfo(e.Uri.AbsoluteUri)
      {
        UseShellExecute = true
      };
      Process.Start(startInfo);
      e.Handled = true;
    }
  }
}
