/*
 * Carries a view model's validation outcome, a flag plus the WPF ValidationResult, to handlers of
 * validation events.
 */
using System;
using System.Windows.Controls;

namespace SMU.ViewModel
{
    public class ViewModelUIValidationEventArgs : EventArgs
    {
        public bool IsValid { get; set; }
        public ValidationResult Result { get; set; }

        public ViewModelUIValidationEventArgs(bool valid, ValidationResult result)
        {
            IsValid = valid;
            Result = result;
        }
    }
}
