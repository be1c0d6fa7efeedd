/*
 * Sets up a measure-only voltage mode: no source shape is used, the current range is fixed to
 * auto, and terminals are two-wire only. The mode's configurable parts are a measurement count
 * (MeasCount), measurement timing (Measure), sorting and math. The handlers on MeasCount and
 * Measure re-raise their "Value" changes as this model's own "Value" notification and forward
 * validation requests. SetInstrument retargets base and Measure inside a BeginInit/EndInit
 * bracket.
 */
using System;
using Instrument;

namespace SMU.Model
{
	public class MeasureVoltage : ManualSetupMode
	{
		private MeasurementCount measCount;
		private MeasurePeriod measure;
		public MeasureVoltage(Instrument.GenericInstrument settings, bool sequence = false) : base(MeasurementType.Voltage, settings)
		{
			Description = Name;
			// Builds Measure, the range lists and AllSorting; FindSorting below depends on
			// AllSorting being filled.
			BuildAllowedLists(settings);
			// Inside a sequence the count starts at 100 readings, so the step can finish.
			MeasCount = new MeasurementCount(true, 100000) { Value = sequence ? "100" : "Infinite" };
			Sorting = FindSorting(typeof(SortingNone));
		}

		private void Measure_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Value":
					base.RaisePropertyChanged("Value");
					break;
				case "ValidationRequired":
					base.RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
					break;
			}
		}

		/// <summary>
		/// Any count change is reported under this model's "Value" name, the same name
		/// Measure_PropertyChanged uses, so listeners cannot tell which child changed.
		/// </summary>
		private void MeasCount_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Value":
					base.RaisePropertyChanged("Value");
					break;
				case "ValidationRequired":
					base.RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
					break;
			}
		}

		/// <summary>
		/// Always 0, since this mode has no list shape.
		/// </summary>
		public override int TotalListPoints {
			get {
				return 0;
			}
		}

		public static string Info
		{
			get
			{
				return "Measure voltage. Source is not used";
			}
		}

		public static string Name
		{
			get
			{
				return "MV Mode";
			}
		}

		public override string LongName
		{
			get
			{
				return "Measure Voltage";
			}
		}
		public override CHNL_MODE Mode {
			get
			{
				return CHNL_MODE.CHNL_MODE_MV;
			}
		}
		public override bool AllowNegative
		{
			get
			{
				return true;
			}
		}
		public override bool AllowZero
		{
			get
			{
				return true;
			}
		}
		public MeasurementCount MeasCount
		{
			get
			{
				return measCount;
			}
			// The old count is unsubscribed before replacement; the new value must not be null
			// because the handler is attached unconditionally.
			protected set
			{
				if (measCount != null)
				{
					measCount.PropertyChanged -= MeasCount_PropertyChanged;
				}
				measCount = value;
				measCount.PropertyChanged += MeasCount_PropertyChanged;
				base.RaisePropertyChanged("MeasCount");
				RaiseChangeEvent();
			}
		}

		public MeasurePeriod Measure
		{
			get
			{
				return measure;
			}
			protected set
			{
				if (measure != null)
				{
					measure.PropertyChanged -= Measure_PropertyChanged;
				}
				measure = value;
				measure.PropertyChanged += Measure_PropertyChanged;
				base.RaisePropertyChanged("Measure");
				RaiseChangeEvent();
			}
		}

		/// <summary>
		/// Empty, because no source runs in this mode and there is no limit to share.
		/// </summary>
		public override string LimitPowerLimit {
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Child updates during the init bracket do not mark the model changed;
		/// RaiseValidationRequired runs after EndInit has cleared initialise.
		/// </summary>
		public override string SetInstrument(Instrument.GenericInstrument settings)
		{
			BeginInit();
			string conflicts;
			conflicts = base.SetInstrument(settings);
			if (Measure != null)
			{
				conflicts += Measure.SetInstrument(settings);
			}

			RaisePropertyChanged("Settings", true, true);
			EndInit();
			RaiseValidationRequired();

			return conflicts;
		}

		/// <summary>
		/// With no shape or limit, only the auto floor, Sorting and Math follow the range.
		/// </summary>
		public override void SetCurrentRange()
		{
			if (AutoMinCurrentRange != null)
			{
				CurrentRange.AutoMinLimit = AutoMinCurrentRange.Min;
			}
			if (Sorting != null)
			{
				Sorting.SetCurrentRange(CurrentRange, true);
			}
			if (Math != null)
			{
				Math.SetCurrentRange(CurrentRange, true);
			}
		}

		public override void SetVoltageRange()
		{
			if (AutoMinVoltageRange != null)
			{
				VoltageRange.AutoMinLimit = AutoMinVoltageRange.Min;
			}
			if (Sorting != null)
			{
				Sorting.SetVoltageRange(VoltageRange, true);
			}
			if (Math != null)
			{
				Math.SetVoltageRange(VoltageRange, true);
			}
		}

		/// <summary>
		/// Needs MeasCount, Measure, Math, Sorting and Protection all assigned, so it is valid only
		/// after construction.
		/// </summary>
		public override void ResetHasChanged()
		{
			HasChanged = false;
			MeasCount.ResetHasChanged();
			Protection.ResetHasChanged();
			Measure.ResetHasChanged();
			Math.ResetHasChanged();
			Sorting.ResetHasChanged();
		}

		private void BuildAllowedLists(Instrument.GenericInstrument settings)
		{
			useableVoltageRanges.Add("All");
			useableAutoVoltageRanges.Add("All");
			// The current range list holds only Auto, with a 200nA auto floor.
			useableCurrentRanges.Add("Auto");
			useableAutoCurrentRanges.Add("200nA");
			BaseBuildAllowedLists(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, true, Mode, settings);
			VoltageRange = FindVoltageRange(new VoltageRangeAuto(settings));
			CurrentRange = FindCurrentRange(new CurrentRangeAuto(Mode));
			AutoMinVoltageRange = FindVoltageRange(new VoltageRange20mV());
			AutoMinCurrentRange = FindCurrentRange(new CurrentRange200nA());

			AllowedTerminals.Add(new TwoWire());
			Terminals = new TwoWire();

			AllowedOffStates.Add(new OpenOffState());
			AllowedOffStates.Add(new HiZOffState());
			AllowedOffStates.Add(new ZeroV100uAOffState());
			OffState = new HiZOffState();

			PrimaryMeasurement = MeasurementType.Voltage;
			allowedMeasurementTypes.Add(PrimaryMeasurement);

			Measure = new MeasurePeriod(1, true, settings, "Measurement Timing", "");

			// Sorting uses voltage for both its primary and its secondary measurement, since
			// voltage is the only allowed type.
			AllSorting.Add(new SortingNone(PrimaryMeasurement,PrimaryMeasurement));
			AllSorting.Add(new SortingTolerance(PrimaryMeasurement, PrimaryMeasurement, CurrentRange, VoltageRange, Mode, settings));
		}
		/// <summary>
		/// A model still flagged New counts as changed even when HasChanged is false.
		/// </summary>
		public override bool Changed()
		{
			return (HasChanged || New);
		}

		/// <summary>
		/// Intentionally empty: this mode never holds a source shape.
		/// </summary>
		public override void SetShape(ISourceShape shape)
		{

		}

		public override string GetName()
		{
			return Name;
		}

		public override string GetLongName()
		{
			return LongName;
		}
	}
}
