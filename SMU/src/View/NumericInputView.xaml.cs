using System.Windows;
using SMU.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;


namespace SMU.View
{
    /// <summary>
    /// NumericInputView.xaml 的交互逻辑
    /// </summary>
    public partial class NumericInputView : Window
    {
        public NumericInputView()
        {
            DataContext = new NumericInputViewModel();


            InitializeComponent();
            Loaded += (sender, args) =>
            {
                // Runs after load so the first focusable control exists to receive focus.
                MoveFocus(new TraversalRequest(FocusNavigationDirection.First));


            };


        }


        /// <summary>
        /// 当按下回车时，将焦点从 NumericUpDown 控件中移走（这样该控件的内容就会确定）
        /// </summary>
        private void NumericUpDown_KeyDown(object sender, KeyEventArgs e)
        {
            // NumericUpDown commits its text on Enter itself; moving focus away commits it too
            // where another control can take the focus.
            if (e.Key == Key.Return)
            {
                ((UIElement)e.OriginalSource).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }


        }


        /// <summary>
        /// 防止用户把焦点放在 NumericTextRegion 上，然后滚动。（已知自带的滚动会把活动区域开到报错无法进行）
        /// </summary>
        private void NumericTextRegion_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {


            // Committing the typed text to the view model replaces the control's own wheel
            // stepping; a Value without a binding would make this null and throw.
            var bindingExpression = ((NumericUpDown)sender).GetBindingExpression(NumericUpDown.ValueProperty);
            bindingExpression.UpdateSource();
            // Marking the wheel event handled keeps NumericUpDown from stepping the value.
            e.Handled = true;
        }


    }
}
