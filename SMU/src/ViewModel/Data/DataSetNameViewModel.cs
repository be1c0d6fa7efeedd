/*
 * Holds a name typed into a dialog and offers Apply and Cancel commands for it. Each command
 * passes the view model to a callback that the caller sets (OnApply or OnCloseRequest). If that
 * callback is absent, the command calls Close, which raises DialogClosing. Show adds the dialog to
 * a collection that the caller supplies.
 */
using MvvmDialogs;
using MvvmDialogs.ViewModels;
using MvvmHelper;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SMU.ViewModel.Data
{
	public class DataSetNameViewModel : ObservableObject, IUserDialogViewModel
	{
		#region Private Data

		private string newName;

		#endregion Private Data

		#region Commands
		public RelayCommand ApplyCommand
		{
			// Each read of this property builds a new RelayCommand, so the view keeps whichever
			// instance it bound.
			get { return new RelayCommand(p => ApplyExecute(), p => CanApplyExecute()); }
		}

		public RelayCommand CancelCommand
		{
			get { return new RelayCommand(p => CancelExecute(), p => CanCancelExecute()); }
		}

		#endregion Commands

		#region Public Properties

		public Action<DataSetNameViewModel> OnApply { get; set; }

		public Action<DataSetNameViewModel> OnCloseRequest { get; set; }

		public string NewName
		{
			get
			{
				return newName;
			}
			set
			{
				newName = value;
			}
		}

		#endregion Public propertiesBindings

		#region Command Code

		private void ApplyExecute()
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

		private bool CanApplyExecute()
		{
			// The name starts as null, and null is not equal to string.Empty, so Apply is enabled
			// before anything is typed. Whitespace also passes this check; only an exact ""
			// disables Apply.
			return newName != string.Empty;
		}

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

		private bool CanCancelExecute()
		{
			return true;
		}

		#endregion Command Code

		#region IWindowbase

		public void Close()
		{
			DialogClosing?.Invoke(this, new EventArgs());
		}

		public event EventHandler DialogClosing;

		public void Show(IList<IDialogViewModel> collection)
		{
			collection.Add(this);
		}

		public bool IsModal { get; private set; }

		/// <summary>
		/// This matches CancelExecute, so a close request and Cancel lead to the same callback.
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

		#endregion IWindowbase
	}
}
