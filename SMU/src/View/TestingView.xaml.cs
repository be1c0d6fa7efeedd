using MahApps.Metro.Controls;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
namespace SMU.View;
/// <summary>
/// Interaction logic for TestingView.xaml
/// </summary>
public partial class TestingView : UserControl
{
    /// <summary>
    /// Builds the testing panel from its markup; nothing more happens on construction.
    /// </summary>
    public TestingView()
    {
        InitializeComponent();
    }
}
