/*
 * Wraps a LoadPower model for the manual-setup screen and exposes its entry fields, including the
 * limit value, to WPF bindings. The string properties forward to the model's Limit, Delay,
 * SlewRate, VDropout and Protection objects, and the IDataErrorInfo indexer reports an error for
 * each of those fields. The Mode setter subscribes Mode_PropertyChanged, which marks the view
 * model changed and turns model property names into view-model notifications. Range choices flow
 * into the child SourceViewModel. GetIsValid collects errors from this object and from its Source,
 * Math and Sorting children. Mode must be assigned before those children are built, because they
 * read from it.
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
	/// View Model class for Load Power manual mode
	/// </summary>
	public class LoadPowerViewModel : ManualSetupModeViewModel, IDataErrorInfo
	{
		#region Constructor

		/// <summary>
		/// Mode goes first because the Source setter writes Mode.Shape, and the Math and Sorting
		/// constructors are given parts of Mode. The auto-minimum flags are then derived from the
		/// model's stored ranges and announced, so the view starts with the right selectors shown.
		/// </summary>
		public LoadPowerViewModel(LoadPower mode)
		{
			Mode = mode;
			Source = new SourceViewModel(Mode);
			Math = new MathViewModel(Mode.Math, Mode);
			Sorting = new SortingViewModel((this.Mode as IManualSetupMode).Sorting, this.Mode.SecondaryMeasurement, this.Mode);

			// see if we need to make the measurement range only have auto avilable
			AutoMinCurrentRangeVisible = (Mode.CurrentRange.GetType() == typeof(CurrentRangeAuto));
			// GetType() equality means only an exact VoltageRangeAuto, not a subclass, shows the
			// selector; the current flag above uses the same test.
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
		/// Called for every model property change. RaiseChangeEvent runs first whatever the name,
		/// then the switch translates the model's property name to the view-model property the view
		/// binds to; for example, ProtectionOPPValue re-notifies OPPValue. Names that are not
		/// listed only mark the change.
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
					// Repeats the CurrentRange setter's follow-up steps, so a range set directly
					// on the model still updates visibility and the Source view model.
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
				// Re-notifies the dropout, limit, protection and slew-rate fields; DelayValue is
				// re-notified only through its own case below.
				case nameof(Mode.Settings):
					RaisePropertyChanged(nameof(VDropoutValue), false, true);
					RaisePropertyChanged(nameof(LimitValue), false, true);
					RaisePropertyChanged(nameof(OCPValue), false, true);
					RaisePropertyChanged(nameof(OVPValue), false, true);
					RaisePropertyChanged(nameof(OPPValue), false, true);
					RaisePropertyChanged(nameof(SlewRateValue), false, true);
					break;
				case nameof(Mode.LimitValue):
					RaisePropertyChanged(nameof(LimitValue), false, true);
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
		/// Returns an empty string for a valid field or for any name outside the seven entry
		/// fields, and a message otherwise. The checks read the model's stored value, so the result
		/// follows the most recent setter call.
		/// </summary>
		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					// Validate individual fields
					case nameof(VDropoutValue):
						if (!Mode.VDropout.IsValidValue(Mode.VDropout.Value))
							return string.Format("V Dropout, please enter a value in the range: {0}", Mode.VDropout.Limits);
						else
							return "";
					// Like V Dropout, this message is built from the object's Limits; the
					// remaining fields use the model's own ErrorMessage.
					case nameof(LimitValue):
						if (!Mode.Limit.IsValidValue(Mode.Limit.Value))
							return string.Format("Current Limit, please enter a value in the range: {0}", Mode.Limit.Limits);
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
				// Writing back an unchanged string, for example "5" over "5", skips both the model
				// write and the notification.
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

		/// <summary>
		/// Forwards to Mode.Limit; the indexer labels its error as "Current Limit".
		/// </summary>
		public string LimitValue
		{
			get { return Mode.Limit.Value; }
			set
			{
				if (LimitValue != value)
				{
					Mode.Limit.Value = value;
					RaisePropertyChanged(nameof(LimitValue), false, true);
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
		/// Replacing the model moves the PropertyChanged subscription to the new instance. The
		/// value is subscribed to immediately, so null is not accepted.
		/// </summary>
		public LoadPower Mode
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
				return LoadPower.Name;
			}
		}

		public string Info
		{
			get
			{
				return LoadPower.Info;
			}
		}

		public override bool HasChanges
		{
			get { return Mode.Changed(); }
		}

		private LoadPower mode;

		/// <summary>
		/// Always the static LoadPower.Name, independent of this instance's settings.
		/// </summary>
		public override string Value
		{
			get
			{
				return String.Format("{0}", LoadPower.Name);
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
			// For an exact CurrentRangeAuto, with an auto-minimum range chosen, that range's Min
			// is copied into AutoMinLimit before the model stores it. Visibility and Source are
			// updated afterwards, and RaiseValidationRequired comes last so validation sees the
			// stored range.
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
			// Only the floor is stored; an existing auto CurrentRange keeps its previous
			// AutoMinLimit until CurrentRange is assigned again.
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
			// Same steps as the CurrentRange setter, using VoltageRangeAuto and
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
			// Any previous source is detached from ViewModel_ValidationDone and its rules cleared
			// first. The new source's Shape then seeds Mode.Shape, and SetPowerLimit("") runs the
			// power-limit check straight away.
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
		/// Produces one mode file, never a sequence; ModeFileBuilder gets the model and lists by
		/// reference.
		/// </summary>
		public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
		{
			sequence = false;
			return ModeFileBuilder.BuildFile(Mode, ref lists);
		}

		/// <summary>
		/// The path gains "Load Power&gt;", so a caller path of "Setup&gt;" yields "Setup&gt;Load
		/// Power&gt;" for every message from here and the children. Neither &amp;= nor &amp;
		/// short-circuits on bool, so all checks run and each failing one records its message.
		/// LimitValue is checked first, then the six fields shared with the other entry properties.
		/// </summary>
		public override bool GetIsValid(ref List<String> ErrorMessages, string path, int number = 0)
		{
			bool retVal = true;

			path = path + "Load Power>";
			retVal &= CheckRules(ref ErrorMessages, path);
			retVal &= Source.GetIsValid(ref ErrorMessages, path);
			retVal &= Math.GetIsValid(ref ErrorMessages, path);
			retVal &= Sorting.GetIsValid(ref ErrorMessages, path);

			return retVal &= ValidItem(nameof(LimitValue), ref ErrorMessages, path) & ValidItem(nameof(VDropoutValue), ref ErrorMessages, path) &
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
