/*
 * Lets the user edit an EasySetupOhmmeter model's test-current Level and voltage Limit as text.
 * Each value is validated against its own limits through the IDataErrorInfo indexer. The EasySetup
 * setter keeps one PropertyChanged subscription on the current model and re-raises both fields on
 * any model change named Value. GetIsValid gathers errors under "Ohmmeter>". GetModeViewModel
 * builds a MeasureResistanceViewModel from the two levels.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel.EasySetup
{
	internal class EasySetupOhmmeterViewModel : EasySetupViewModel, IDataErrorInfo
	{
		#region Private Data

		private Model.EasySetup.EasySetupOhmmeter easySetup;

		#endregion Private Data

		/// <summary>
		/// The model must be non-null, because the setter subscribes to it without checking.
		/// </summary>
		public EasySetupOhmmeterViewModel(Model.EasySetup.EasySetupOhmmeter easySetup)
		{
			EasySetup = easySetup;
		}

		private void EasySetup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The event does not say which value changed, so both LevelValue and LimitValue are
			// refreshed together.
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
							return string.Format("Test Current, please enter a value in the range: {0}", EasySetup.Level.Limits);
						}
						break;

					case nameof(LimitValue):
						if (!EasySetup.Limit.IsValidValue(EasySetup.Limit.Value))
						{
							return string.Format("Voltage Limit, please enter a value in the range: {0}", EasySetup.Limit.Limits);
						}
						break;

					// Only LevelValue and LimitValue are ever validated; any other column returns
					// "".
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
				// Equal text is ignored, which avoids a model write and a redundant notification.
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

		public Model.EasySetup.EasySetupOhmmeter EasySetup
		{
			get
			{
				return easySetup;
			}
			set
			{
				// The old model is detached before the swap so that it stops raising refreshes
				// here.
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
				// Accepts only an exact EasySetupOhmmeter and ignores other types; the change
				// subscription moves to the new model.
				if (value.GetType() == typeof(SMU.Model.EasySetup.EasySetupOhmmeter))
				{
					EasySetup = (SMU.Model.EasySetup.EasySetupOhmmeter)value;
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
			// Both values pass their Level with no multiplier, along with the model's Terminals
			// and the caller's sequence and settings.
			return new MeasureResistanceViewModel(new Model.MeasureResistance(EasySetup.Level.Level, new Model.MultiplierNone(), EasySetup.Limit.Level, new Model.MultiplierNone(), EasySetup.Terminals, sequence, settings));
		}

		public override string ToString()
		{
			return Name;
		}

		public override bool GetIsValid(ref List<string> ErrorMessages, string path)
		{
			bool retValue = true;

			// For example, a caller path of "" gives "Ohmmeter>", which goes into every message
			// collected below.
			path += "Ohmmeter>";

			// The non-short-circuiting &= runs the rule check and both field checks, so every
			// error is listed.
			retValue &= CheckRules(ref ErrorMessages, path);
			retValue &= ValidItem(nameof(LevelValue), ref ErrorMessages, path);
			retValue &= ValidItem(nameof(LimitValue), ref ErrorMessages, path);
			return retValue;
		}
	}
}
