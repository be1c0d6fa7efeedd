using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// Asks for a new data set name (DataSetNameViewModel).
    /// </summary>
    public partial class DataSetNameView : Window
    {
        public DataSetNameView()
        {
            InitializeComponent();
        }
    }
}
