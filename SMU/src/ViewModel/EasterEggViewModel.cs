/*
 * Dialog view model that shows a development-team text. NewEasterEgg builds a modal instance whose
 * close request simply closes it and adds it to the main window's dialog collection. Close raises
 * DialogClosing, and RequestClose prefers OnCloseRequest when one is set.
 */
using MvvmDialogs.ViewModels;
using MvvmHelper;
using SMU.Model;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SMU.ViewModel
{
    public class EasterEggViewModel : ObservableObject, IUserDialogViewModel
    {
        /// <summary>
        /// Constructor for ViewModel.
        /// </summary>
        public EasterEggViewModel(bool isModal = true)
        {
            this.IsModal = isModal;
        }

        public Action<EasterEggViewModel> OnCloseRequest { get; set; }

        string developmentTeam;


        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public string DevelopmentTeam { get => developmentTeam; set { developmentTeam = value; RaisePropertyChanged(); } }
        /// <param name="developmentTeam"></param>
        public static void NewEasterEgg(string developmentTeam)
        {
            // The close handler set here routes RequestClose straight to Close, so closing this
            // dialog only raises DialogClosing.
            new EasterEggViewModel(true)
            {
                DevelopmentTeam = developmentTeam,
                OnCloseRequest = sender => sender.Close()
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }
        /// <summary>
        /// Dialog methods for the dialog service.
        /// </summary>
        public void Close()
        {
            this.DialogClosing?.Invoke(this, new EventArgs());
        }
        /// <param name="collection"></param>
        public void Show(IList<IDialogViewModel> collection)
        {
            //Saves the Dialog to the Dialogs list in MainWindowViewModel
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        public virtual void RequestClose()
        {
            if (this.OnCloseRequest != null)
            {
                this.OnCloseRequest(this);
            }
            else
            {
                this.Close();
            }
        }


        public event EventHandler DialogClosing;
    }

}
