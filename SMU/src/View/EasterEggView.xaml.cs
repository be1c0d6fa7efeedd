using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// The development team (EasterEggViewModel), opened from the About box.
    /// </summary>
    public partial class EasterEggView : Window
    {
        public EasterEggView()
        {
            InitializeComponent();
        }
    }
}
