/*
 * Base for each easy setup view model. Each subclass converts its setup into a manual-setup view
 * model and reports validity, adding messages under a path. HasChanges is a plain flag, and
 * opening expanders does nothing.
 */
using System.Collections.Generic;

namespace SMU.ViewModel.EasySetup
{
	public abstract class EasySetupViewModel : ViewModelBase, IEasySetupViewModel
	{
		public abstract IManualSetupViewModel GetModeViewModel(bool sequence, Instrument.GenericInstrument settings);

		public virtual Model.EasySetup.IEasySetup EasySetupInterface { get; set; }

		public bool HasChanges { get; set; }

		public override void OpenAllExpanders(bool open)
		{ }

		public abstract bool GetIsValid(ref List<string> ErrorMessages, string path);
	}
}
