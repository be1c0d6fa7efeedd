using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
namespace SMU.View;
/// <summary>
/// Interaction logic for TitleSettingView.xaml
/// </summary>
public partial class TitleSettingView : Window
{
    /// <summary>
    /// A separate window, not a panel; it only builds its markup on construction.
    /// </summary>
    public TitleSettingView()
    {
        InitializeComponent();
    }
}
