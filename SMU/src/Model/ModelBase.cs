/*
 * Base for observable models that track changes. It keeps a HasChanged flag, raises ModelChanged,
 * and mutes change tracking while the initialise flag set by BeginInit and cleared by EndInit is
 * true.
 */
using MvvmHelper;
using System;

namespace SMU.Model
{
	public abstract class ModelBase : ObservableObject, IChanged
	{
		internal bool initialise = false;
		public bool New = false;
		public abstract double Min { get; }
		public abstract double Max { get; }

		public abstract bool Changed();
		public abstract bool IsValidValue(object value);

		/// <summary>
		/// With raise false nothing at all happens, not even HasChanged; with true, HasChanged is
		/// set before any event fires.
		/// </summary>
		protected override void RaisePropertyChanged(string propertyName, bool raiseHasChanged = false, bool raise = true, bool raiseValidationRequired = false)
		{
			if (raise)
			{
				HasChanged = true;
				base.RaisePropertyChanged(propertyName);
				ModelChanged?.Invoke(this, new EventArgs());
				if (raiseValidationRequired)
				{
					base.RaisePropertyChanged("ValidationRequired");
				}
				if (raiseHasChanged)
				{
					base.RaisePropertyChanged("HasChanged");
				}
			}
		}

		/// <summary>
		/// Skipped during init, whereas RaiseModelChanged still fires ModelChanged during init.
		/// </summary>
		public virtual void RaiseChangeEvent()
		{
			if (!initialise)
			{
				HasChanged = true;
				base.RaisePropertyChanged("HasChanged");
			}
		}

		public event EventHandler ModelChanged;

		public void RaiseModelChanged()
		{
			RaiseChangeEvent();
			ModelChanged?.Invoke(this, new EventArgs());
		}

		public virtual void ChildPropertyChanged(object sender, EventArgs e)
		{
			RaiseModelChanged();
		}

		public bool HasChanged { get; set; }

		public bool ValidationRequired { get; set; }

		/// <summary>
		/// initialise is a plain flag, not a counter, so the first EndInit ends nested BeginInit
		/// calls.
		/// </summary>
		public virtual void BeginInit()
		{
			initialise = true;
		}

		public virtual void EndInit()
		{
			initialise = false;
		}

		internal string invalidValue = "";
	}
}
