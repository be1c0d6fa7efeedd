/*
 * Wraps a LoadCurrent model for the manual-setup screen and exposes its entry fields, ranges and
 * child view models to WPF bindings. The string properties read and write the model's Delay,
 * SlewRate, VDropout and Protection objects, and the IDataErrorInfo indexer reports an error for
 * each of those fields. The Mode setter subscribes Mode_PropertyChanged, which turns model
 * property names into view-model notifications, so changes made on either side reach the bindings.
 * Range choices are pushed into the child SourceViewModel. GetIsValid gathers errors from this
 * object and from its Source, Math and Sorting children under one path prefix.
 */
using SMU.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;


namespace SMU.ViewModel
{
	/// <summary>
	/// View Model class for Load Current manual mode
	/// </summary>
	public class LoadCurrentViewModel : ManualSetupModeViewModel, IDataErrorInfo
	{
		#region Constructor

		/// <summary>
		/// Order matters here. Mode is set first because the Source setter writes Mode.Shape, and
		/// the Math and Sorting constructors are given parts of Mode. The visibility flags are
		/// computed last from the model's stored ranges and then announced, so the view starts in a
		/// consistent state.
		/// </summary>
		public LoadCurrentViewModel(LoadCurrent mode)
		{
			Mode = mode;
			Source = new SourceViewModel(Mode);
			Math = new MathViewModel(Mode.Math, Mode);
			Sorting = new SortingViewModel((this.Mode as IManualSetupMode).Sorting, this.Mode.SecondaryMeasurement, this.Mode);

			// see if we need to make the measurement range only have auto avilable
			AutoMinCurrentRangeVisible = (Mode.CurrentRange.GetType() == typeof(CurrentRangeAuto));
			// The test is exact type equality, so only a VoltageRangeAuto instance itself, not a
			// subclass, makes the auto-minimum selector visible; the current flag above follows
			// the same rule.
			AutoMinVoltageRangeVisible = (Mode.VoltageRange.GetType() == typeof(VoltageRangeAuto));
			RaisePropertyChanged(nameof(VoltageRange), false, true);
			RaisePropertyChanged(nameof(CurrentRange), false, true);
			RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible), false, true);
			RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible), false, true);
			RaisePropertyChanged(nameof(AutoMinVoltageRange), false, true);
			RaisePropertyChanged(nameof(AutoMinCurrentRange), false, true);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Runs for every property change on the model. RaiseChangeEvent is always called first,
		/// then the model's property name is mapped to the matching view-model property so bindings
		/// re-read it. Names that differ between the two layers are translated here, for example
		/// ProtectionOCPValue to OCPValue or AllowedCurrentRanges to CurrentRanges. Names not
		/// listed only trigger RaiseChangeEvent.
		/// </summary>
		private void Mode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			RaiseChangeEvent();
			switch (e.PropertyName)
			{
				case nameof(Mode.AllowedCurrentRanges):
					RaisePropertyChanged(nameof(CurrentRanges), false, true);
					break;
				case nameof(Mode.AllowedVoltageRanges):
					RaisePropertyChanged(nameof(VoltageRanges), false, true);
					break;
				case nameof(Mode.AllowedAutoCurrentRanges):
					RaisePropertyChanged(nameof(AutoCurrentRanges), false, true);
					break;
				case nameof(Mode.AllowedAutoVoltageRanges):
					RaisePropertyChanged(nameof(AutoVoltageRanges), false, true);
					break;
				case nameof(Mode.CurrentRange):
					// Repeats the CurrentRange setter's follow-up steps, so a range changed
					// directly on the model also updates the auto-minimum visibility and the
					// Source view model.
					AutoMinCurrentRangeVisible = (CurrentRange.GetType() == typeof(CurrentRangeAuto));
					Source.SetCurrentRange(CurrentRange, true);
					RaisePropertyChanged(nameof(CurrentRange), false, true);
					RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible), false, true);
					break;
				case nameof(Mode.VoltageRange):
					AutoMinVoltageRangeVisible = (VoltageRange.GetType() == typeof(VoltageRangeAuto));
					Source.SetVoltageRange(VoltageRange, true);
					RaisePropertyChanged(nameof(VoltageRange), false, true);
					RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible), false, true);
					break;
				case nameof(Mode.AutoMinCurrentRange):
					RaisePropertyChanged(nameof(AutoMinCurrentRange), false, true);
					break;
				case nameof(Mode.AutoMinVoltageRange):
					RaisePropertyChanged(nameof(AutoMinVoltageRange), false, true);
					break;
				// A whole-settings change refreshes every entry field.
				case nameof(Mode.Settings):
					RaisePropertyChanged(nameof(VDropoutValue), false, true);
					RaisePropertyChanged(nameof(OCPValue), false, true);
					RaisePropertyChanged(nameof(OVPValue), false, true);
					RaisePropertyChanged(nameof(OPPValue), false, true);
					RaisePropertyChanged(nameof(SlewRateValue), false, true);
					RaisePropertyChanged(nameof(DelayValue), false, true);
					break;
				case nameof(Mode.VDropoutValue):
					RaisePropertyChanged(nameof(VDropoutValue), false, true);
					break;
				case nameof(Mode.ProtectionOCPValue):
					RaisePropertyChanged(nameof(OCPValue), false, true);
					break;
				case nameof(Mode.ProtectionOVPValue):
					RaisePropertyChanged(nameof(OVPValue), false, true);
					break;
				case nameof(Mode.ProtectionOPPValue):
					RaisePropertyChanged(nameof(OPPValue), false, true);
					break;
				case nameof(Mode.SlewRateValue):
					RaisePropertyChanged(nameof(SlewRateValue), false, true);
					break;
				case nameof(Mode.DelayValue):
					RaisePropertyChanged(nameof(DelayValue), false, true);
					break;

				default:
					break;
			}

		}

		/// <summary>
		/// Returns an empty string when the field is valid or the name is not one of the six entry
		/// fields, and a message otherwise. Each check reads the value already stored in the model,
		/// so it reflects the last setter call.
		/// </summary>
		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					// Validate individual fields
					case nameof(VDropoutValue):
						// Only this field builds its own text from the limits; the other fields
						// return the message held by their model object.
						if (!Mode.VDropout.IsValidValue(Mode.VDropout.Value))
							return string.Format("V Dropout, please enter a value in the range: {0}", Mode.VDropout.Limits);
						else
							return "";
					case nameof(SlewRateValue):
						if (!Mode.SlewRate.IsValidValue(Mode.SlewRate.Value))
							return Mode.SlewRate.ErrorMessage;
						else
							return "";
					case nameof(OCPValue):
						if (!Mode.Protection.OCP.IsValidValue(Mode.Protection.OCP.Value))
							return Mode.Protection.OCP.ErrorMessage;
						else
							return "";
					case nameof(OVPValue):
						if (!Mode.Protection.OVP.IsValidValue(Mode.Protection.OVP.Value))
							return Mode.Protection.OVP.ErrorMessage;
						else
							return "";
					case nameof(OPPValue):
						if (!Mode.Protection.OPP.IsValidValue(Mode.Protection.OPP.Value))
							return Mode.Protection.OPP.ErrorMessage;
						else
							return "";
					case nameof(DelayValue):
						if (!Mode.Delay.IsValidValue(Mode.Delay.Value))
							return Mode.Delay.ErrorMessage;
						else
							return "";

				}

				return "";

			}

		}

		public string DelayValue
		{
			get { return Mode.Delay.Value; }
			set
			{
				// The equality check skips the model write and the notification when the binding
				// pushes back the same string, for example "10" entered over "10".
				if (DelayValue != value)
				{
					Mode.Delay.Value = value;
					RaisePropertyChanged(nameof(DelayValue), false, true);
				}
			}
		}

		public string SlewRateValue
		{
			get { return Mode.SlewRate.Value; }
			set
			{
				if (SlewRateValue != value)
				{
					Mode.SlewRate.Value = value;
					RaisePropertyChanged(nameof(SlewRateValue), false, true);
				}
			}
		}

		public string OCPValue
		{
			get { return Mode.Protection.OCP.Value; }
			set
			{
				if (OCPValue != value)
				{
					Mode.Protection.OCP.Value = value;
					RaisePropertyChanged(nameof(OCPValue), false, true);
				}
			}
		}

		public string OVPValue
		{
			get { return Mode.Protection.OVP.Value; }
			set
			{
				if (OVPValue != value)
				{
					Mode.Protection.OVP.Value = value;
					RaisePropertyChanged(nameof(OVPValue), false, true);
				}
			}
		}

		public string OPPValue
		{
			get { return Mode.Protection.OPP.Value; }
			set
			{
				if (OPPValue != value)
				{
					Mode.Protection.OPP.Value = value;
					RaisePropertyChanged(nameof(OPPValue), false, true);
				}
			}
		}

		public string VDropoutValue
		{
			get { return Mode.VDropout.Value; }
			set
			{
				if (VDropoutValue != value)
				{
					Mode.VDropout.Value = value;
					RaisePropertyChanged(nameof(VDropoutValue), false, true);
				}
			}
		}

		public ObservableCollection<MeasurementType> MeasurementTypes { get { return Mode.AllowedMeasurementTypes; } set { RaisePropertyChanged(nameof(MeasurementTypes), false, true); } }

		#endregion

		#region Properties

		public override IManualSetupMode ModeInterface
		{
			get
			{
				return mode;
			}
		}

		/// <summary>
		/// Swapping the model moves the PropertyChanged subscription, so the old model stops
		/// driving this view model. The new value is used at once to subscribe, so it must not be
		/// null.
		/// </summary>
		public LoadCurrent Mode
		{
			get { return mode; }
			set
			{
				if (mode != null)
					mode.PropertyChanged -= Mode_PropertyChanged;

				mode = value;
				mode.PropertyChanged += Mode_PropertyChanged;
				RaiseChangeEvent();
				RaisePropertyChanged(nameof(Mode), false, true);
			}
		}

		public string Name
		{
			get
			{
				return LoadCurrent.Name;
			}
		}

		public string Info
		{
			get
			{
				return LoadCurrent.Info;
			}
		}

		public override bool HasChanges
		{
			get { return Mode.Changed(); }
		}

		private LoadCurrent mode;

		/// <summary>
		/// The display text comes from the static LoadCurrent.Name and does not depend on this
		/// instance's settings.
		/// </summary>
		public override string Value
		{
			get
			{
				return String.Format("{0}", LoadCurrent.Name);
			}
		}
		public ObservableCollection<CurrentRange> CurrentRanges
		{
			get
			{
				return Mode.AllowedCurrentRanges;
			}
		}
		public ObservableCollection<CurrentRange> AutoCurrentRanges
		{
			get
			{
				return Mode.AllowedAutoCurrentRanges;
			}
		}

		public CurrentRange CurrentRange
		{
			get
			{
				return Mode.CurrentRange;
			}
			// If the chosen range is exactly CurrentRangeAuto and an auto-minimum range is
			// selected, that range's Min is copied into AutoMinLimit before storing, so the model
			// receives an auto range that already carries its floor. The visibility flag and
			// Source are updated next. RaiseValidationRequired is called last, so validation sees
			// the new range.
			set
			{
				if ((this.AutoMinCurrentRange != null) && (value.GetType() == typeof(CurrentRangeAuto)))
					value.AutoMinLimit = AutoMinCurrentRange.Min;

				Mode.CurrentRange = value;
				AutoMinCurrentRangeVisible = (value.GetType() == typeof(CurrentRangeAuto));
				Source.SetCurrentRange(value, true);
				RaisePropertyChanged(nameof(CurrentRange), false, true);
				RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible), false, true);
				Mode.RaiseValidationRequired();
			}
		}

		public CurrentRange AutoMinCurrentRange
		{
			get { return Mode.AutoMinCurrentRange; }
			// Stores the floor only. An auto CurrentRange already in place keeps its old
			// AutoMinLimit until CurrentRange is assigned again, which copies the new Min.
			set
			{
				Mode.AutoMinCurrentRange = value;
				RaisePropertyChanged(nameof(AutoMinCurrentRange), false, true);
			}
		}

		public bool AutoMinCurrentRangeVisible { get; private set; } = false;

		public ObservableCollection<VoltageRange> VoltageRanges
		{
			get
			{
				return Mode.AllowedVoltageRanges;
			}
		}
		public ObservableCollection<VoltageRange> AutoVoltageRanges
		{
			get
			{
				return Mode.AllowedAutoVoltageRanges;
			}
		}

		public VoltageRange VoltageRange
		{
			get
			{
				return Mode.VoltageRange;
			}
			// Same sequence as the CurrentRange setter, using VoltageRangeAuto and
			// AutoMinVoltageRange.
			set
			{
				if ((this.AutoMinVoltageRange != null) && (value.GetType() == typeof(VoltageRangeAuto)))
					value.AutoMinLimit = AutoMinVoltageRange.Min;

				Mode.VoltageRange = value;
				AutoMinVoltageRangeVisible = (value.GetType() == typeof(VoltageRangeAuto));
				Source.SetVoltageRange(value, true);
				RaisePropertyChanged(nameof(VoltageRange), false, true);
				RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible), false, true);
				Mode.RaiseValidationRequired();
			}
		}

		public VoltageRange AutoMinVoltageRange
		{
			get { return Mode.AutoMinVoltageRange; }
			set
			{
				Mode.AutoMinVoltageRange = value;
				RaisePropertyChanged(nameof(AutoMinVoltageRange), false, true);
			}
		}

		public bool AutoMinVoltageRangeVisible { get; private set; } = false;

		private SourceViewModel source;
		public SourceViewModel Source
		{
			get
			{
				return source;
			}
			// The old source's validation handler is detached and its rules cleared before the new
			// one is wired in. The new source's Shape is copied into the model, and
			// SetPowerLimit("") is called once so the power-limit check runs immediately.
			set
			{
				if (source != null)
				{
					source.IsValidChanged -= ViewModel_ValidationDone;
					source.ClearRules();
				}
				source = value;
				Mode.Shape = value.Shape;              // Init the source shape
				source.SetPowerLimit("");               // trigger the check for power limits now
				source.IsValidChanged += ViewModel_ValidationDone;
				RaisePropertyChanged(nameof(Source), false, true);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// A single mode file: sequence is always reported false, and the bytes come from
		/// ModeFileBuilder, which receives lists by reference.
		/// </summary>
		public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
		{
			sequence = false;
			return ModeFileBuilder.BuildFile(Mode, ref lists);
		}

		/// <summary>
		/// Appends this mode's segment to path, so messages from this object and its children share
		/// one prefix; a caller path of "Setup&gt;" becomes "Setup&gt;Load Current&gt;". The &amp;=
		/// and single &amp; operators do not short-circuit on bool, so every check runs and every
		/// failing item adds its message. The result is true only if all checks pass.
		/// </summary>
		public override bool GetIsValid(ref List<String> ErrorMessages, string path, int number = 0)
		{
			bool retVal = true;

			path = path + "Load Current>";
			retVal &= CheckRules(ref ErrorMessages, path);
			retVal &= Source.GetIsValid(ref ErrorMessages, path);
			retVal &= Math.GetIsValid(ref ErrorMessages, path);
			retVal &= Sorting.GetIsValid(ref ErrorMessages, path);

			return retVal &= ValidItem(nameof(VDropoutValue), ref ErrorMessages, path) &
					ValidItem(nameof(SlewRateValue), ref ErrorMessages, path) &
					ValidItem(nameof(OCPValue), ref ErrorMessages, path) & ValidItem(nameof(OVPValue), ref ErrorMessages, path) &
					ValidItem(nameof(OPPValue), ref ErrorMessages, path) &
					ValidItem(nameof(DelayValue), ref ErrorMessages, path);
		}

		public override void OpenAllExpanders(bool open)
		{
			base.OpenAllExpanders(open);
			Source.OpenAllExpanders(true);
		}

		#endregion
	}
}
