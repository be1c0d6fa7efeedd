/*
 * Wraps an EasySetupVoltmeter, which has no editable values. Its indexer never reports an error,
 * and its EasySetup setter subscribes to nothing. GetModeViewModel builds a
 * MeasureVoltageViewModel from settings alone and ignores sequence. GetIsValid runs only the
 * shared rule check under "Voltmeter>".
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel.EasySetup
{
	internal class EasySetupVoltmeterViewModel : EasySetupViewModel, IDataErrorInfo
	{
		#region Private Data

		private Model.EasySetup.EasySetupVoltmeter easySetup;

		#endregion Private Data

		public EasySetupVoltmeterViewModel(Model.EasySetup.EasySetupVoltmeter easySetup)
		{
			EasySetup = easySetup;
		}

		#region "Validation"

		public override string this[string columnName]
		{
			get
			{
				// Every column falls to the default case, so the view never shows a field error
				// here.
				switch (columnName)
				{
					default:
						return "";
				}
			}
		}

		#endregion "Validation"

		#region Public Properties

		public Model.EasySetup.EasySetupVoltmeter EasySetup
		{
			get
			{
				return easySetup;
			}
			set
			{
				// There is no PropertyChanged subscription here, because no field depends on model
				// changes.
				easySetup = value;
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
				// Only an exact EasySetupVoltmeter is accepted; other types leave the model
				// unchanged.
				if (value.GetType() == typeof(SMU.Model.EasySetup.EasySetupVoltmeter))
				{
					easySetup = (SMU.Model.EasySetup.EasySetupVoltmeter)value;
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
			// The model gets only the instrument settings. No level, limit or terminals come from
			// the easy setup.
			return new MeasureVoltageViewModel(new Model.MeasureVoltage(settings));
		}

		public override string ToString()
		{
			return Name;
		}

		public override bool GetIsValid(ref List<string> ErrorMessages, string path)
		{
			bool retValue = true;

			path += "Voltmeter>";

			// With no fields to check, validity depends only on CheckRules.
			retValue &= CheckRules(ref ErrorMessages, path);
			return retValue;
		}
	}
}
