/*
 * A dialog view model that holds a fixed message and caption. Show adds it to the caller's dialog
 * list, and the OK command closes it, either through OnCloseRequest when a handler is set or by
 * raising DialogClosing.
 */
using MvvmDialogs.ViewModels;
using MvvmHelper;
using System;
using System.Collections.Generic;

namespace SMU.ViewModel
{
    /// <summary>
    /// Dialog telling the user that a setup file cannot be loaded by this version of the program.
    /// </summary>
    public class SMUFileLoadErrorViewModel : ObservableObject, IUserDialogViewModel
    {
        #region Constructors
        public SMUFileLoadErrorViewModel(string message, string caption, bool isModal = true)
        {
            Message = message;
            Caption = caption;
            IsModal = isModal;
        }
        #endregion

        #region Properties
        /// <summary>
        /// A new command is built on each read, and no can-execute check is passed to it.
        /// </summary>
        public RelayCommand OkCommand { get { return new RelayCommand(p => RequestClose()); } }

        public Action<SMUFileLoadErrorViewModel> OnCloseRequest { get; set; }

        public string Message { get; }

        public string Caption { get; }
        #endregion

        #region Functions
        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        /// <summary>
        /// When OnCloseRequest is set, it takes over completely and Close is not called, so that
        /// handler must close the dialog itself if the dialog should go.
        /// </summary>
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
