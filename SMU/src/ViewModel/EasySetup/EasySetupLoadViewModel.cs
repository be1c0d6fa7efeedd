/*
 * Lets the user edit an EasySetupLoad model's Level and Dropout values as text. The IDataErrorInfo
 * indexer checks each value against its own limits. The EasySetup setter moves the model's
 * PropertyChanged subscription, so any change to a model value re-raises both fields. GetIsValid
 * gathers messages under a "Load>" path. GetModeViewModel turns the setup into a
 * LoadCurrentViewModel.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel.EasySetup
{
	internal class EasySetupLoadViewModel : EasySetupViewModel, IDataErrorInfo
	{
		#region Private Data

		private Model.EasySetup.EasySetupLoad easySetup;

		#endregion Private Data

		/// <summary>
		/// The EasySetup setter subscribes to the model without a null check, so the model passed
		/// in must not be null.
		/// </summary>
		public EasySetupLoadViewModel(Model.EasySetup.EasySetupLoad easySetup)
		{
			EasySetup = easySetup;
		}

		/// <summary>
		/// Any model change named after SteadySource.Value refreshes both fields, since the event
		/// does not say which of the two numbers changed.
		/// </summary>
		private void EasySetup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Model.SteadySource.Value):
					RaisePropertyChanged(nameof(LevelValue));
					RaisePropertyChanged(nameof(DropoutValue));
					break;
			}
		}

		#region "Validation"

		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(LevelValue):
						// The test uses the current text, and the message shows that value's
						// Limits text. For example, a Level outside its limits yields "Current
						// Load, please enter a value in the range: " followed by the limits.
						if (!EasySetup.Level.IsValidValue(EasySetup.Level.Value))
						{
							return string.Format("Current Load, please enter a value in the range: {0}", EasySetup.Level.Limits);
						}
						break;

					case nameof(DropoutValue):
						if (!EasySetup.Dropout.IsValidValue(EasySetup.Dropout.Value))
						{
							return string.Format("Voltage Dropout, please enter a value in the range: {0}", EasySetup.Dropout.Limits);
						}
						break;

					// Any other column returns no error, so only LevelValue and DropoutValue can
					// be flagged.
					default:
						return "";
				}
				return "";
			}
		}

		#endregion "Validation"

		#region Public Properties

		public string LevelValue
		{
			get
			{
				return EasySetup.Level.Value;
			}
			set
			{
				// Writing text equal to the current value neither touches the model nor raises a
				// notification.
				if (LevelValue != value)
				{
					EasySetup.Level.Value = value;
					RaisePropertyChanged(nameof(LevelValue));
				}
			}
		}

		public string DropoutValue
		{
			get
			{
				return EasySetup.Dropout.Value;
			}
			set
			{
				if (DropoutValue != value)
				{
					EasySetup.Dropout.Value = value;
					RaisePropertyChanged(nameof(DropoutValue));
				}
			}
		}

		public Model.EasySetup.EasySetupLoad EasySetup
		{
			get
			{
				return easySetup;
			}
			set
			{
				// Unsubscribing from the old model first keeps a replaced model from still
				// refreshing this view model.
				if (easySetup != null)
				{
					easySetup.PropertyChanged -= EasySetup_PropertyChanged;
				}

				easySetup = value;

				easySetup.PropertyChanged += EasySetup_PropertyChanged;
				RaisePropertyChanged(nameof(EasySetup));
			}
		}

		public override Model.EasySetup.IEasySetup EasySetupInterface
		{
			get
			{
				return easySetup;
			}
			set
			{
				// Only an exact EasySetupLoad is accepted; any other type, including a subclass,
				// is silently ignored. The change subscription moves to the new model.
				if (value.GetType() == typeof(SMU.Model.EasySetup.EasySetupLoad))
				{
					EasySetup = (SMU.Model.EasySetup.EasySetupLoad)value;
					RaisePropertyChanged(nameof(EasySetupInterface));
				}
			}
		}

		public string Name
		{
			get { return EasySetupInterface.Name; }
		}

		public string Info
		{
			get { return EasySetupInterface.Info; }
		}

		#endregion Public Properties

		public override IManualSetupViewModel GetModeViewModel(bool sequence, Instrument.GenericInstrument settings)
		{
			// The new view model uses each value's Level rather than its text, with no multiplier.
			// Terminals is passed through, and so are sequence and settings.
			return new LoadCurrentViewModel(new Model.LoadCurrent(EasySetup.Level.Level, new Model.MultiplierNone(), EasySetup.Dropout.Level, new Model.MultiplierNone(), EasySetup.Terminals, sequence, settings));
		}

		public override string ToString()
		{
			return Name;
		}

		public override bool GetIsValid(ref List<string> ErrorMessages, string path)
		{
			bool retValue = true;

			// The path string is a local copy, so the caller's path is unchanged. An empty path
			// gives "Load>".
			path += "Load>";

			// The & operator does not short-circuit, so every check runs and adds its messages,
			// even after an earlier check has failed.
			retValue &= CheckRules(ref ErrorMessages, path);
			retValue &= ValidItem(nameof(LevelValue), ref ErrorMessages, path);
			retValue &= ValidItem(nameof(DropoutValue), ref ErrorMessages, path);
			return retValue;
		}
	}
}
