/*
 * Dialog view model for stepping one numeric set point of an SMUViewModel. isPrimary chooses
 * between SourceSet and LimitSet. The starting value is read from the chosen property, and every
 * later change is written straight back to it. The close command asks the owner through
 * OnCloseRequest or, when none is set, raises DialogClosing itself.
 */
using System;
using System.Collections.Generic;
using MvvmDialogs.ViewModels;
using MvvmHelper;

namespace SMU.ViewModel
{
    class NumericInputViewModel : ObservableObject, IUserDialogViewModel
    {
        /// <summary>
        /// The set point starts at the panel's present level (0.0 without a panel) and the step
        /// starts at 0.001.
        /// </summary>
        double setpoint;
        double increment = 0.001;
        string labelText;
        
        bool isPrimary;

        SMUViewModel instrumentHolderViewModel;

        /// <summary>
        /// Leaves the instrument view model null, so changing SetPoint to a different value would
        /// throw on the write-through.
        /// </summary>
        public NumericInputViewModel()
        {

        }

        public NumericInputViewModel(SMUViewModel instrumentHolderViewModel, bool isPrimary)
        {
            this.instrumentHolderViewModel = instrumentHolderViewModel;
            this.isPrimary = isPrimary;
            setpoint = isPrimary ? instrumentHolderViewModel.SourceSet : instrumentHolderViewModel.LimitSet;
        }

        #region Close Window Command
        public RelayCommand CloseCommand
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    CloseExecute();
                },
                (p) => CanCloseExecute());
            }
        }
        #endregion

        public Action<NumericInputViewModel> OnCloseRequest { get; set; }

        #region Properties

        /// <summary>
        /// Each change is applied immediately, with no confirm step. For example, moving from 1.0
        /// to 1.001 with isPrimary true sets SourceSet to 1.001. An equal value writes nothing.
        /// </summary>
        public double SetPoint
        {
            get { return setpoint; }
            set
            {
                if (setpoint != value)
                {
                    setpoint = value;
                    if (isPrimary)
                        instrumentHolderViewModel.SourceSet = setpoint;
                    else
                        instrumentHolderViewModel.LimitSet = setpoint;
                    RaisePropertyChanged(nameof(SetPoint));
                }
            }
        }

        /// <summary>
        /// Raises no notification, so the label should be set before the view binds.
        /// </summary>
        public string LabelText
        {
            get { return labelText; }
            set { labelText = value; }
        }

        public double Increment
        {
            get { return increment; }
            set
            {
                if (increment != value)
                {
                    increment = value;
                    RaisePropertyChanged(nameof(Increment));
                }
            }
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Virtual, so a derived dialog can run its own steps before or instead of RequestClose.
        /// </summary>
        protected virtual void CloseExecute()
        {
            RequestClose();
        }

        private bool CanCloseExecute()
        {
            return true;
        }

        #endregion

        #region DialogViewModel

        public void Close()
        {
            DialogClosing?.Invoke(this, EventArgs.Empty);
        }

        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
                OnCloseRequest(this);
            else
                Close();
        }

        public event EventHandler DialogClosing;

        #endregion
    }
}
