/*
 * Backs a dialog for entering a new title and exposes apply and cancel commands. Both commands,
 * and RequestClose, hand control to a caller-supplied callback when one is set. Otherwise they
 * close the dialog themselves by raising DialogClosing.
 */
using MvvmHelper;
using MvvmDialogs.ViewModels;
using System;
using System.Windows.Controls;
using Instrument;
using Utility;
using Microsoft.Win32;
using System.Collections;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Ink;
using SMU.Model;
using SMU.ViewModel.Data;
using MvvmDialogs.Behaviors;

namespace SMU.ViewModel
{
    //--------------------------------------------------------------------------------
    /// <summary>
    /// Title Setting ViewModel
    /// </summary>
    public class TitleSettingViewModel : ObservableObject, IUserDialogViewModel
    {
        #region Fields

        private string newTitle;
        #endregion

        #region Properties
        /// <summary>
        /// Command for Apply Title
        /// </summary>
        public RelayCommand ApplyTitle => new RelayCommand(p => ApplyTitleExecute(), p => CanApplyTitleExecute());

        /// <summary>
        /// Command for Cancel Title
        /// </summary>
        public RelayCommand CancelTitle => new RelayCommand(p => CancelExecute(), p => CanCancelExecute());

        /// <summary>
        /// When set, apply only invokes this callback and leaves closing to it; when null, apply
        /// just closes the dialog.
        /// </summary>
        public Action<TitleSettingViewModel> OnApply { get; set; }
        public Action<TitleSettingViewModel> OnCloseRequest { get; set; }

        /// <summary>
        /// Plain field-backed property that raises no change notification, so the UI is not told of
        /// changes made from code.
        /// </summary>
        public string NewTitle { get => newTitle; set => newTitle = value; }
        #endregion

        #region Configuration Command Functions
        /// <summary>
        /// Function for ApplyTitle command
        /// </summary>
        private void ApplyTitleExecute()
        {
            if (OnApply != null)
            {
                OnApply(this);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Test If command ApplyTitle can be executed
        /// </summary>
        private bool CanApplyTitleExecute()
        {
            // Only the empty string disables apply; a null title still enables it, because null is
            // not equal to string.Empty.
            return newTitle != string.Empty;
        }

        /// <summary>
        /// Cancel follows the same rule as apply: the callback if present, otherwise close.
        /// </summary>
        private void CancelExecute()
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

        /// <summary>
        /// Test If command CancelTitle can be executed
        /// </summary>
        private bool CanCancelExecute()
        {
            return true;
        }
        #endregion

        #region Implement IDialogViewModel for Dialog Events
        public void Close()
        {
            DialogClosing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Showing means adding this view model to the host's dialog collection.
        /// </summary>
        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        #endregion

        public bool IsModal { get; private set; }
        #region IUserDetailViewModel

        /// <summary>
        /// Follows the same callback-or-close rule as cancel.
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
