/*
 * Dialog for picking one of eight easy setups, each wrapped around a new model. Selecting one
 * moves the PropertyChanged and IsValidChanged subscriptions from the previous choice to the new
 * one and clears the previous choice's rules. Every change reruns GetIsValid, which joins the
 * error messages, refreshes the tooltip and visibility bindings and sets OKCanExecute before the
 * commands are re-queried. OK calls BindingWait, then passes the dialog to OnOK or closes it. The
 * caller then uses GetModeViewModel to get the chosen setup's manual-setup view model.
 */
using MvvmDialogs;
using MvvmDialogs.ViewModels;
using MvvmHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SMU.ViewModel.EasySetup
{
	internal class NewModeViewModel : ViewModelBase, IUserDialogViewModel
	{
		#region Private Data

		private List<IEasySetupViewModel> easySetups;
		private IEasySetupViewModel easySetup;

		#endregion Private Data

		public NewModeViewModel(Instrument.GenericInstrument settings)
		{
			// The list order here is the order in which the setups are offered. The voltmeter and
			// ammeter models are built without settings.
			easySetups = new List<IEasySetupViewModel>();

			easySetups.Add(new EasySetupPowerSupplyViewModel(new Model.EasySetup.EasySetupPowerSupply(settings)));

			easySetups.Add(new EasySetupCurrentSourceViewModel(new Model.EasySetup.EasySetupCurrentSource(settings)));

			easySetups.Add(new EasySetupLoadViewModel(new Model.EasySetup.EasySetupLoad(settings)));

			easySetups.Add(new EasySetupVoltmeterViewModel(new Model.EasySetup.EasySetupVoltmeter()));

			easySetups.Add(new EasySetupAmmeterViewModel(new Model.EasySetup.EasySetupAmmeter()));

			easySetups.Add(new EasySetupOhmmeterViewModel(new Model.EasySetup.EasySetupOhmmeter(settings)));

			easySetups.Add(new EasySetupIRMeterViewModel(new Model.EasySetup.EasySetupIRMeter(settings)));

			easySetups.Add(new EasySetupLCMeterViewModel(new Model.EasySetup.EasySetupLCMeter(settings)));

			// Starting with "" keeps ValidationErrorMessageVisible false until something is
			// validated.
			ValidationErrorMessage = "";

		}

		private void EasySetup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			UpdateCommands();
		}

		private void EasySetup_IsValidChanged(object sender, ViewModelUIValidationEventArgs data)
		{
			UpdateCommands();
		}

		#region "Validation"

		public override string this[string columnName]
		{
			get
			{
				return "";
			}
		}

		#endregion "Validation"

		#region Commands
		public RelayCommand OKCommand
		{
			// Each read creates a new command; RaiseCanExecuteChanged reaches the one the view
			// holds through the CommandManager.
			get { return new RelayCommand(p => OKExecute(), p => CanOKExecute()); }
		}

		public RelayCommand CancelCommand
		{
			get { return new RelayCommand(p => CancelExecute(), p => CanCancelExecute()); }
		}

		#endregion Commands

		#region Public Properties

		public Action<NewModeViewModel> OnOK { get; set; }

		public Action<NewModeViewModel> OnCloseRequest { get; set; }

		public bool HasChanges
		{
			// With nothing selected, there are no changes.
			get { return easySetup != null && easySetup.HasChanges; }
		}

		public string ValidationErrorMessage { get; set; }

		public bool ValidationErrorMessageVisible
		{
			get { return ValidationErrorMessage != ""; }
		}

		public string OKToolTip
		{
			get
			{
				// The checks are ordered by priority: no selection overrides any error, and an
				// error overrides the default text. Trim removes the default's trailing line
				// break.
				string retValue = "Create new Mode.\r\n";

				if ((ValidationErrorMessage != null) && (ValidationErrorMessage.Trim() != ""))
				{
					retValue = ValidationErrorMessage;
				}

				if (EasySetup == null)
				{
					retValue = "Select an Easy Setup.";
				}

				return retValue.Trim();
			}
		}

		public bool NoItemSelected
		{
			get { return EasySetup == null; }
		}

		public bool ItemSelected
		{
			get { return EasySetup != null; }
		}

		public bool OKCanExecute { get; set; }

		public List<IEasySetupViewModel> EasySetups
		{
			get { return easySetups; }
		}

		public IEasySetupViewModel EasySetup
		{
			get
			{
				return easySetup;
			}
			set
			{
				if (easySetup != null)
				{
					// The handlers are attached to the setup's model through EasySetupInterface,
					// not to the setup itself. Detaching them and calling ClearRules keeps the old
					// choice from driving this dialog.
					easySetup.EasySetupInterface.PropertyChanged -= EasySetup_PropertyChanged;
					easySetup.IsValidChanged -= EasySetup_IsValidChanged;
					easySetup.ClearRules();
				}

				easySetup = value;

				if (value != null)
				{
					easySetup.EasySetupInterface.PropertyChanged += EasySetup_PropertyChanged;
					easySetup.IsValidChanged += EasySetup_IsValidChanged;
				}
				RaisePropertyChanged(nameof(EasySetup));
				RaisePropertyChanged(nameof(NoItemSelected));
				RaisePropertyChanged(nameof(ItemSelected));
				// This recomputes validity for the new choice. A null choice makes OK unavailable.
				UpdateCommands();
			}
		}

		#endregion Public propertiesBindings

		private void UpdateCommands()
		{
			// GetIsValid also updates the error message and raises its bindings, so the tooltip
			// stays in step with OK.
			OKCanExecute = GetIsValid();
			OKCommand.RaiseCanExecuteChanged();
			CancelCommand.RaiseCanExecuteChanged();
		}

		#region Command Code

		private void OKExecute()
		{
			BindingWait();

			if (OnOK != null)
			{
				OnOK(this);
			}
			else
			{
				Close();
			}
		}

		private bool CanOKExecute()
		{
			return OKCanExecute;
		}

		private bool GetIsValid()
		{
			if (easySetup != null)
			{
				// Messages are joined with CRLF and trimmed. For example, errors "a" and "b" give
				// "a\r\nb".
				List<string> errors = new List<string>();
				string path = "";
				// Starting with an empty path, each message begins with the setup's own prefix,
				// such as "Load>".
				bool retValue = easySetup.GetIsValid(ref errors, path);
				string message = "";
				foreach (string error in errors)
				{
					message += error + "\r\n";
				}
				ValidationErrorMessage = message.Trim();
				RaisePropertyChanged(nameof(ValidationErrorMessage));
				RaisePropertyChanged(nameof(ValidationErrorMessageVisible));
				RaisePropertyChanged(nameof(OKToolTip));
				return retValue;
			}
			// With no selection, OK is off and the previous message is left unchanged.
			return false;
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

		public IManualSetupViewModel GetModeViewModel(bool sequence, Instrument.GenericInstrument settings)
		{
			// A setup must be selected; there is no null check here.
			return EasySetup.GetModeViewModel(sequence, settings);
		}

		public override void OpenAllExpanders(bool open)
		{
			// This also needs a selection to forward to.
			EasySetup.OpenAllExpanders(open);
		}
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
		/// This uses the same route as Cancel: the OnCloseRequest callback if set, otherwise
		/// DialogClosing.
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
