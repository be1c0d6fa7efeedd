using MvvmDialogs.ViewModels;
using MvvmHelper;
using SMU.Model.Sequence;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// Dialog for the DIO pin configuration: each of the pins 2 to 6 is disabled, an input or an
    /// output, and Action sets the active level of all of them. It edits the configuration it is
    /// given; callers hand it a copy and take the copy over on OK.
    /// </summary>
    public class DIOConfigViewModel : ObservableObject, IUserDialogViewModel
    {
        private DIOConfig dioConfig;

        public DIOConfigViewModel(DIOConfig dioConfig)
        {
            DIOConfig = dioConfig;
        }

        public DIOConfig DIOConfig
        {
            get { return dioConfig; }
            set
            {
                dioConfig = value;
                RaisePropertyChanged("DIOConfig");
                RaisePropertyChanged("Pins");
                RaisePropertyChanged("Action");
            }
        }

        /// <summary>
        /// The view sets each pin's Status from PinStatuses.
        /// </summary>
        public List<Pin> Pins => DIOConfig.Pins;

        public IEnumerable<PinStatus> PinStatuses => Enum.GetValues(typeof(PinStatus)).Cast<PinStatus>();

        public DIO_ACTION Action
        {
            get { return DIOConfig.Action; }
            set
            {
                DIOConfig.Action = value;
                RaisePropertyChanged("Action");
            }
        }

        public IEnumerable<DIO_ACTION> Actions => Enum.GetValues(typeof(DIO_ACTION)).Cast<DIO_ACTION>();

        #region Commands
        public RelayCommand OKCommand { get { return new RelayCommand(p => OK()); } }

        public RelayCommand CancelCommand { get { return new RelayCommand(p => RequestClose()); } }
        #endregion

        #region Callbacks
        /// <summary>
        /// When set, OK hands this view model to the handler, which owns closing the dialog.
        /// </summary>
        public Action<DIOConfigViewModel> OnOK { get; set; }
        /// <summary>
        /// When set, Cancel and RequestClose call this handler instead of closing directly.
        /// </summary>
        public Action<DIOConfigViewModel> OnCloseRequest { get; set; }
        #endregion

        private void OK()
        {
            if (OnOK != null)
            {
                OnOK(this);
            }
            else
            {
                Close();
            }
        }

        #region IUserDialogViewModel
        /// <summary>
        /// Raises DialogClosing, which the dialog host uses to remove and close this dialog.
        /// </summary>
        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Adding this view model to the collection is what shows it as a dialog.
        /// </summary>
        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
            {
                OnCloseRequest(this);
            }
            else
            {
                Close();
            }
        }

        public event EventHandler DialogClosing;
        #endregion
    }
}
