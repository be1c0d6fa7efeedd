using MvvmDialogs.ViewModels;
using MvvmHelper;
using System;
using System.Collections.Generic;

namespace SMU.ViewModel
{
    /// <summary>
    /// Dialog that asks for a new name for an instrument; the caller's OnOK applies the name.
    /// </summary>
    public class SetInstrumentNameViewModel : ObservableObject, IUserDialogViewModel
    {
        #region Fields
        private string labelText = "";
        private string fullname = "";
        private string newName = "";
        #endregion

        #region Constructors
        public SetInstrumentNameViewModel(bool isModal = true)
        {
            IsModal = isModal;
        }
        #endregion

        #region Properties
        public RelayCommand OkCommand { get { return new RelayCommand(p => Ok(), p => CanOk()); } }
        public RelayCommand CancelCommand { get { return new RelayCommand(p => RequestClose()); } }

        public Action<SetInstrumentNameViewModel> OnOK { get; set; }
        public Action<SetInstrumentNameViewModel> OnCloseRequest { get; set; }

        /// <summary>
        /// The prompt above the name box.
        /// </summary>
        public string LabelText
        {
            get => labelText;
            set
            {
                labelText = value;
                RaisePropertyChanged(nameof(LabelText));
            }
        }

        /// <summary>
        /// The instrument's full name, shown for reference.
        /// </summary>
        public string Fullname
        {
            get => fullname;
            set
            {
                fullname = value;
                RaisePropertyChanged(nameof(Fullname));
            }
        }

        public string NewName
        {
            get => newName;
            set
            {
                newName = value;
                RaisePropertyChanged(nameof(NewName));
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// With OnOK set, the handler applies the name and closes the dialog; without one OK only
        /// closes it.
        /// </summary>
        private void Ok()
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

        /// <summary>
        /// An empty or blank name cannot be applied.
        /// </summary>
        private bool CanOk()
        {
            return !string.IsNullOrWhiteSpace(NewName);
        }

        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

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
