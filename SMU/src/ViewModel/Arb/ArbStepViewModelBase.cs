/*
 * Shared base for the dialog view models that edit one arbitrary-waveform step. Show registers the
 * dialog by adding itself to the given dialog list. Closing has two paths: Close raises
 * DialogClosing directly, while RequestClose first offers the dialog to OnCloseRequest when an
 * owner has set it.
 */
using MvvmDialogs.ViewModels;
using MvvmHelper;
using System;
using System.Collections.Generic;

namespace SMU.ViewModel.Arb
{
    /// <summary>
    /// ArbStep関連のVMの基底クラス
    /// </summary>
    public  abstract class ArbStepViewModelBase : ObservableObject, IUserDialogViewModel
    {
        /// <summary>
        /// 編集時は True
        /// </summary>
        public bool IsEdit { get; internal set; }
        public bool IsNotEdit { get { return !IsEdit; } }

        /// <summary>
        /// Close 時に ViewModel から要求
        /// </summary>
        public Action<ArbStepViewModelBase> OnCloseRequest { get; set; }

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
        /// Only one branch runs. When OnCloseRequest is set, the owner decides what happens and
        /// DialogClosing is not raised here.
        /// </summary>
        public virtual void RequestClose()
        {
            if (OnCloseRequest != null) // ダイアログを閉じてもらう
            {
                OnCloseRequest(this);
            }
            else
            {
                Close();
            }
        }

        #region IDialogViewModel
        public event EventHandler DialogClosing;
        #endregion //IDialogViewModel
    }
}
