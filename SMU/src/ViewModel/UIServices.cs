using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace SMU.ViewModel
{
    /// <summary>
    /// User-interface services for view models.
    /// </summary>
    public static class UIServices
    {
        private static bool isBusy;

        /// <summary>
        /// Shows the wait cursor until the UI thread is idle again, that is until the work the
        /// caller is doing on it has finished.
        /// </summary>
        public static void SetBusyState()
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            // The timer first ticks once the dispatcher reaches idle priority, so after the
            // caller's work.
            DispatcherTimer timer = new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, BusyTimer_Tick, Dispatcher.CurrentDispatcher);
            timer.Start();
        }

        private static void BusyTimer_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            Mouse.OverrideCursor = null;
            isBusy = false;
        }
    }
}
