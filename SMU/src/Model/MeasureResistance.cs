/*
 * Sets up a channel mode that sources current under a voltage limit and reports resistance as the
 * primary measurement and voltage as the secondary. Both constructors first fill the allowed
 * ranges, terminals, off states, measurement types, shapes and sorting options. They then build
 * the voltage Limit and link power limits between Limit and the active Shape. Later changes to
 * Limit's value flow through Limit_PropertyChanged back into the Shape's power limit. Range
 * changes are pushed from this model into Shape, Limit, Sorting and Math, and SetInstrument
 * retargets base and Limit inside a BeginInit/EndInit bracket.
 */
using MvvmHelper;
using System;
using System.Collections.Generic;

namespace SMU.Model
{
	public class MeasureResistance : ModeWithSource
	{
		/// <summary>
		/// Defaults to two-wire terminals, a source level of 1 with the Milli multiplier and a
		/// voltage limit of 5 with no multiplier.
		/// </summary>
		public MeasureResistance(Instrument.GenericInstrument settings, bool sequence = false) : base(MeasurementType.Current, settings)
		{
			Description = Name;
			PrimaryMeasurement = MeasurementType.Resistance;
			SecondaryMeasurement = MeasurementType.Voltage;
			// Must run before Limit is built: it sets CurrentRange and VoltageRange, which the
			// Limit constructor reads, and it fills AllSorting, which FindSorting searches.
			BuildAllowedLists(new TwoWire(), 1, new Milli(), sequence, settings);
			SlewRate = new SlewRate(MeasurementType.Current, settings, true);
			HighReactance = false;
			Limit = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 5, CurrentRange, VoltageRange, settings, "Voltage Limit", Mode, false, false, false, "", SourceType.Limit, true);
			// While BuildAllowedLists ran, Limit was still null, so every shape received an empty
			// power limit from LimitPowerLimit. Only the active Shape is corrected here, and Limit
			// then takes the Shape's resulting value.
			Shape.SetPowerLimit(LimitPowerLimit);
			Limit.SetPowerLimit(Shape.PowerLimitValue);
			Delay = new Delay(settings, true, false, true, true);
			Sorting = FindSorting(typeof(SortingNone));
		}

		/// <summary>
		/// Takes the caller's level, limit, multipliers and terminals and otherwise follows the
		/// same construction order as the default constructor.
		/// </summary>
		public MeasureResistance(double currentLevel, IMultiplier currentMultiplier, double voltageLimit, IMultiplier voltageMultiplier, ITerminals terminals, bool sequence, Instrument.GenericInstrument settings) : base(MeasurementType.Current, settings)
		{
			Description = Name;
			PrimaryMeasurement = MeasurementType.Resistance;
			SecondaryMeasurement = MeasurementType.Voltage;
			BuildAllowedLists(terminals, currentLevel, currentMultiplier, sequence, settings);
			SlewRate = new SlewRate(MeasurementType.Current, settings, true);
			HighReactance = false;
			Limit = new SteadySource(MeasurementType.Voltage, voltageMultiplier, voltageLimit, CurrentRange, VoltageRange, settings, "Voltage Limit", Mode, false, false, false, "", SourceType.Limit, true);
			Shape.SetPowerLimit(LimitPowerLimit);
			Limit.SetPowerLimit(Shape.PowerLimitValue);
			Delay = new Delay(settings, true, false, true, true);
			Sorting = FindSorting(typeof(SortingNone));
		}

		/// <summary>
		/// A change to the limit's Value pushes the new limit into the Shape and re-announces
		/// LimitValue so bindings to it refresh.
		/// </summary>
		private void Limit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Value":
					Shape.SetPowerLimit(LimitPowerLimit);
					base.RaisePropertyChanged("LimitValue");
					break;
				case "ValidationRequired":
					// Both flags are the negation of initialise, tying this forwarded notification
					// to whether the model is between BeginInit and EndInit.
					base.RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
					break;
			}
		}

		public static string Info
		{
			get
			{
				return "Measure resistance using current source with a voltage limit";
			}
		}

		public static string Name
		{
			get
			{
				return "MR Mode";
			}
		}

		public override string LongName
		{
			get
			{
				return "Measure Resistance";
			}
		}

		public override CHNL_MODE Mode {
			get
			{
				return CHNL_MODE.CHNL_MODE_MR;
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

		public string HighReactanceDescription
		{
			get
			{
				return "Off: Full bandwidth and optimal compensation for fastest response."
					+ Environment.NewLine + "On: Reduced bandwidth/compensation to control potential instability.";
			}
		}
		private SteadySource limit;
		public SteadySource Limit
		{
			get
			{
				return limit;
			}
			// The old Limit is unsubscribed before replacement so it stops calling back into this
			// model. The handler is attached without a null check, so the value assigned must not
			// be null.
			protected set
			{
				if (limit != null)
				{
					limit.PropertyChanged -= Limit_PropertyChanged;
				}
				limit = value;
				limit.PropertyChanged += Limit_PropertyChanged;
				base.RaisePropertyChanged("Limit");
				RaiseChangeEvent();
			}
		}

		public string LimitValue
		{
			get
			{
				return Limit.Value;
			}
			// Assigning the string already held does nothing, so there is no write and no
			// notification.
			set
			{
				if (LimitValue != value)
				{
					Limit.Value = value;
					base.RaisePropertyChanged("LimitValue");
				}
			}
		}

		/// <summary>
		/// Returns an empty string while Limit is null, which is the case throughout
		/// BuildAllowedLists.
		/// </summary>
		public override string LimitPowerLimit
		{
			get
			{
				if (Limit != null)
				{
					return Limit.Value;
				}
				return "";
			}
		}

		public override void LimitSetPowerLimit(string powerLimit)
		{
			// Updates and notifies only when the power limit actually differs.
			if (Limit.PowerLimit != powerLimit)
			{
				Limit.SetPowerLimit(powerLimit);
				base.RaisePropertyChanged("LimitValue");
			}
		}

		public override string SetInstrument(Instrument.GenericInstrument settings)
		{
			// Inside the init bracket, child updates do not mark the model changed. Conflict
			// strings from base and Limit are concatenated in that order.
			BeginInit();
			string conflicts;
			conflicts = base.SetInstrument(settings);
			if (Limit != null)
			{
				conflicts += Limit.SetInstrument(settings);
			}
			RaisePropertyChanged("Settings", true, true);
			EndInit();
			// Called after EndInit, once initialise is false again.
			RaiseValidationRequired();

			return conflicts;
		}
		/// <summary>
		/// The auto-range floor is copied into CurrentRange first so that each child receives the
		/// range with its minimum already set. Each child is skipped while still null.
		/// </summary>
		public override void SetCurrentRange()
		{
			if (AutoMinCurrentRange != null)
			{
				CurrentRange.AutoMinLimit = AutoMinCurrentRange.Min;
			}
			if (Shape != null)
			{
				Shape.SetCurrentRange(CurrentRange, true);
			}
			if (Limit != null)
			{
				Limit.CurrentRange = CurrentRange;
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

		/// <summary>
		/// Mirrors SetCurrentRange for the voltage range and the same children.
		/// </summary>
		public override void SetVoltageRange()
		{
			if (AutoMinVoltageRange != null)
			{
				VoltageRange.AutoMinLimit = AutoMinVoltageRange.Min;
			}
			if (Shape != null)
			{
				Shape.SetVoltageRange(VoltageRange, true);
			}
			if (Limit != null)
			{
				Limit.VoltageRange = VoltageRange;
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
		/// No null checks, so this needs every child, including the inherited Protection and Math,
		/// to be assigned.
		/// </summary>
		public override void ResetHasChanged()
		{
			HasChanged = false;
			Shape.ResetHasChanged();
			SlewRate.ResetHasChanged();
			Limit.ResetHasChanged();
			Protection.ResetHasChanged();
			Delay.ResetHasChanged();
			Math.ResetHasChanged();
			Sorting.ResetHasChanged();
		}

		private void BuildAllowedLists(ITerminals terminals, double currentLevel, IMultiplier currentMultiplier, bool sequence, Instrument.GenericInstrument settings)
		{
			// Voltage ranges are unrestricted, but auto current ranging is limited to the listed
			// ranges from 200nA up to 1A.
			useableVoltageRanges.Add("All");
			useableAutoVoltageRanges.Add("All");
			useableCurrentRanges.Add("All");
			useableAutoCurrentRanges.Add("200nA");
			useableAutoCurrentRanges.Add("2µA");
			useableAutoCurrentRanges.Add("20µA");
			useableAutoCurrentRanges.Add("200µA");
			useableAutoCurrentRanges.Add("2mA");
			useableAutoCurrentRanges.Add("20mA");
			useableAutoCurrentRanges.Add("200mA");
			useableAutoCurrentRanges.Add("1A");
			BaseBuildAllowedLists(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, true, Mode, settings);
			// Both ranges start on auto, with auto floors of 20mV and 200nA.
			VoltageRange = FindVoltageRange(new VoltageRangeAuto(settings));
			CurrentRange = FindCurrentRange(new CurrentRangeAuto(Mode));
			AutoMinVoltageRange = FindVoltageRange(new VoltageRange20mV());
			AutoMinCurrentRange = FindCurrentRange(new CurrentRange200nA());


			AllowedTerminals.Add(new TwoWire());
			AllowedTerminals.Add(new FourWire());
			Terminals = terminals;

			AllowedOffStates.Add(new OpenOffState());
			AllowedOffStates.Add(new HiZOffState());
			AllowedOffStates.Add(new ZeroV100uAOffState());
			AllowedOffStates.Add(new ZeroOffState());
			// HiZ is the default of the four allowed off states.
			OffState = new HiZOffState();

			allowedMeasurementTypes.Add(MeasurementType.Voltage);
			allowedMeasurementTypes.Add(MeasurementType.Current);
			allowedMeasurementTypes.Add(MeasurementType.Power);
			allowedMeasurementTypes.Add(MeasurementType.Resistance);

			AllowedMeasurementControl = new List<IMeasurementControl>();
			AllowedMeasurementControl.Add(new MeasurementControlOff());
			AllowedMeasurementControl.Add(new MeasurementControlConstantLevel());
			MeasurementControl = new MeasurementControlOff();

			AllowedShapes = new List<ISourceShape>();
			// Outside a sequence the steady shape measures an "Infinite" count; inside one it
			// starts at "100" so the step ends.
			if (!sequence)
			{
				Shape = new SteadySourceShape(MeasType, currentMultiplier, currentLevel, CurrentRange, VoltageRange, new MeasurementCount(true, 100000) { Value = "Infinite" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit);
			}
			else
			{
				Shape = new SteadySourceShape(MeasType, currentMultiplier, currentLevel, CurrentRange, VoltageRange, new MeasurementCount(true, 100000) { Value = "100" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit);
			}
			// This one NumberCount instance is shared by all four non-steady shapes below.
			NumberCount NullNumberCount = new NumberCount(true, settings, 1, 0, false);
			AllowedShapes.Add(Shape);
			// The alternative shapes get fixed defaults and a count of "1"; only the steady shape
			// uses the caller's level and multiplier.
			AllowedShapes.Add(new PulseSourceShape(MeasurementType.Current, new Milli(), 1, 100, NullNumberCount, CurrentRange, VoltageRange, new MeasurementCount(false, 100000) { Value = "1" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
			AllowedShapes.Add(new SweepSourceShape(MeasurementType.Current, new Milli(), 1, 100, 100, NullNumberCount, CurrentRange, VoltageRange, new MeasurePeriod(1,true, settings, "Measurement Timing", ""), new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
			AllowedShapes.Add(new ListSourceShape(MeasurementType.Current, NullNumberCount, CurrentRange, VoltageRange, new MeasurePeriod(1, true, settings, "Measurement Timing", ""), new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), "", Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
			AllowedShapes.Add(new PulsedSweepSourceShape(MeasurementType.Current, new Milli(), 1, 100, 100, 0.0, NullNumberCount, CurrentRange, VoltageRange, new MeasurementCount(false, 100000) { Value = "1" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));

			AllSorting.Add(new SortingNone(PrimaryMeasurement, SecondaryMeasurement));
			AllSorting.Add(new SortingTolerance(PrimaryMeasurement, SecondaryMeasurement,CurrentRange,VoltageRange,Mode, settings));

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
