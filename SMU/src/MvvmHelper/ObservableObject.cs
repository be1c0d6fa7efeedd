using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MvvmHelper
{
	/// <summary>
	/// Base of the models and view models: raises PropertyChanged for a property and, when asked,
	/// for HasChanged and ValidationRequired too.
	/// </summary>
	public abstract class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null, bool raiseHasChanged = false, bool raise = true, bool raiseValidationRequired = false)
		{
			if (raise)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
				if (raiseValidationRequired)
				{
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValidationRequired"));
				}
				if (raiseHasChanged)
				{
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasChanged"));
				}
			}
		}
	}
}
