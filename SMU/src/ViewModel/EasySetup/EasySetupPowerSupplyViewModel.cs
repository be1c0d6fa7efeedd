/*
 * Lets the user edit an EasySetupPowerSupply model's voltage Level and current Limit as text. Each
 * value is validated against its own limits through the IDataErrorInfo indexer. The EasySetup
 * setter keeps the PropertyChanged subscription on the current model, so a model change named
 * Value re-raises both fields. GetIsValid collects errors under "Power Supply>". GetModeViewModel
 * produces a SourceVoltageViewModel.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel.EasySetup
{
	internal class EasySetupPowerSupplyViewModel : EasySetupViewModel, IDataErrorInfo
	{
		#region Private Data

		private Model.EasySetup.EasySetupPowerSupply easySetup;

		#endregion Private Data

		/// <summary>
		/// The setter subscribes to the model without checking it, so the model passed in must not
		/// be null.
		/// </summary>
		public EasySetupPowerSupplyViewModel(Model.EasySetup.EasySetupPowerSupply easySetup)
		{
			EasySetup = easySetup;
		}

		private void EasySetup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Both fields are refreshed for any change named Value, since the event does not say
			// which one changed.
			switch (e.PropertyName)
			{
				case nameof(Model.SteadySource.Value):
					RaisePropertyChanged(nameof(LevelValue));
					RaisePropertyChanged(nameof(LimitValue));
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
						if (!EasySetup.Level.IsValidValue(EasySetup.Level.Value))
						{
							return string.Format("Voltage Output, please enter a value in the range: {0}", EasySetup.Level.Limits);
						}
						break;

					case nameof(LimitValue):
						if (!EasySetup.Limit.IsValidValue(EasySetup.Limit.Value))
						{
							return string.Format("Current Limit, please enter a value in the range: {0}", EasySetup.Limit.Limits);
						}
						break;

					// Columns other than the two values are never reported invalid.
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
				// A write of identical text skips both the model update and the notification.
				if (LevelValue != value)
				{
					EasySetup.Level.Value = value;
					RaisePropertyChanged(nameof(LevelValue));
				}
			}
		}

		public string LimitValue
		{
			get
			{
				return EasySetup.Limit.Value;
			}
			set
			{
				if (LimitValue != value)
				{
					EasySetup.Limit.Value = value;
					RaisePropertyChanged(nameof(LimitValue));
				}
			}
		}

		public Model.EasySetup.EasySetupPowerSupply EasySetup
		{
			get
			{
				return easySetup;
			}
			set
			{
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
				// Only an exact EasySetupPowerSupply is accepted, and any other type is ignored.
				// Unlike the EasySetup setter, this writes the field directly, so the change
				// subscription stays where it was and EasySetup is not re-raised.
				if (value.GetType() == typeof(SMU.Model.EasySetup.EasySetupPowerSupply))
				{
					easySetup = (SMU.Model.EasySetup.EasySetupPowerSupply)value;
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
			// Levels go in with no multiplier, together with the model's Terminals and the
			// caller's sequence and settings.
			return new SourceVoltageViewModel(new Model.SourceVoltage(EasySetup.Level.Level, new Model.MultiplierNone(), EasySetup.Limit.Level, new Model.MultiplierNone(), EasySetup.Terminals, sequence, settings));
		}

		public override string ToString()
		{
			return Name;
		}

		public override bool GetIsValid(ref List<string> ErrorMessages, string path)
		{
			bool retValue = true;

			// The path is local; an empty caller path becomes "Power Supply>".
			path += "Power Supply>";

			// Each check runs even after a failure, so all messages are collected.
			retValue &= CheckRules(ref ErrorMessages, path);
			retValue &= ValidItem(nameof(LevelValue), ref ErrorMessages, path);
			retValue &= ValidItem(nameof(LimitValue), ref ErrorMessages, path);
			return retValue;
		}
	}
}
