using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using SMU.View;

namespace SMU.View;
/// <summary>
/// Interaction logic for TerminalsView.xaml
/// </summary>
public partial class TerminalsView : UserControl
{
    /// <summary>
    /// Builds the terminals panel from its markup; nothing more happens on construction.
    /// </summary>
    public TerminalsView()
    {
        InitializeComponent();
    }
}
