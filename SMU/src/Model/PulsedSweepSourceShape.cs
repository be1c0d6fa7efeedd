/*
 * Models a pulsed sweep source made of a steady level and a sweep shape, picked from four prebuilt
 * variants (linear, log, dual linear, dual log) that share one start, end and point count. It also
 * holds separate sweep and steady timing periods, a shape count and a trigger. Each child's
 * PropertyChanged is hooked when the child is assigned and re-raised as this object's own, so one
 * listener sees any edit. The sweep's point count and the shape count set each other's buffer
 * limit whenever either changes. Range, power limit and instrument changes are passed down to the
 * steady level and the selected shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Instrument;

namespace SMU.Model
{
    public class PulsedSweepSourceShape : Shape, ISourceShape
    {
        #region Parameters
        private ITrigger trigger;
        internal List<ITrigger> allowedTriggers;
        internal List<ISweepShape> allowedSweepShapes;
        private ISweepShape shape;
        private SteadySource steadyLevel;
        private NumberCount numberOfShapes;
        private bool filterSteadyMeasurements;
        private MeasurePeriod sweepTiming;
        private MeasurePeriod steadyTiming;
        #endregion

        #region Construction
        /// <summary>
        /// Builds default 100 ms sweep and steady periods and a disabled trigger; the steady level
        /// receives the given multiplier.
        /// </summary>
        public PulsedSweepSourceShape(MeasurementType type, IMultiplier multiplier, double start, double end, int totalPoints, double steadyLevel, NumberCount numberOfShapes, CurrentRange currentRange, VoltageRange voltageRange,
            MeasurementCount measCount, CHNL_MODE modeType, bool allowNegative, bool allowZero, GenericInstrument settings, string powerLimit)
            : base(measCount, modeType)
        {
            this.SteadyLevel = new SteadySource(type, multiplier, steadyLevel, currentRange, voltageRange, settings, "Steady Level", modeType, false, allowNegative, allowZero, powerLimit);

            // The shape list must be built before Shape is set, because the default selection is
            // its first entry, the linear sweep, and the setter checks the value against this
            // list.
            BuildSweepShapeList(type, currentRange, voltageRange, allowNegative, allowZero, powerLimit, multiplier, start, end, totalPoints, settings);
            this.Shape = allowedSweepShapes[0];

            this.NumberOfShapes = numberOfShapes;
            this.SweepTiming = new MeasurePeriod(100.0d, new MilliSecond(), settings, "Sweep Measurement Timing", "");
            this.SteadyTiming = new MeasurePeriod(100.0d, new MilliSecond(), settings, "Steady Measurement Timing", "Only 1 count on steady level.");
            // BuildTriggerList runs before Trigger is set because FindTrigger searches
            // AllowedTriggers; the new TriggerDisabled is swapped for the list's own instance of
            // that type.
            BuildTriggerList();
            Trigger = new TriggerDisabled();
        }

        public PulsedSweepSourceShape(MeasurementType type, IMultiplier multiplier, double start, double end, int totalPoints, double steadyLevel, NumberCount numberOfShapes, CurrentRange currentRange, VoltageRange voltageRange,
            MeasurePeriod sweepTiming, MeasurePeriod steadyTiming, bool filterSteadyMeasurements, MeasurementCount measCount, ITrigger trigger, CHNL_MODE modeType, bool allowNegative, bool allowZero, GenericInstrument settings, string powerLimit)
            : base(measCount, modeType)
        {
            // Here the steady level always uses MultiplierNone; the multiplier argument only
            // reaches the sweep shapes.
            this.SteadyLevel = new SteadySource(type, new MultiplierNone(), steadyLevel, currentRange, voltageRange, settings, "Steady Level", modeType, false, allowNegative, allowZero, powerLimit);

            BuildSweepShapeList(type, currentRange, voltageRange, allowNegative, allowZero, powerLimit, multiplier, start, end, totalPoints, settings);
            this.Shape = allowedSweepShapes[0];

            this.NumberOfShapes = numberOfShapes;
            this.SweepTiming = sweepTiming;
            this.SteadyTiming = steadyTiming;
            // The note is set on the caller's period object itself, because SteadyTiming holds
            // that same reference.
            this.SteadyTiming.ExtraInfo = "Only 1 count on steady level.";
            this.FilterSteadyMeasurements = filterSteadyMeasurements;
            BuildTriggerList();
            Trigger = trigger;
        }


        /// <summary>
        /// Forwards the selected shape's changes. A level change also announces PowerLimitValue,
        /// because the higher of the sweep and steady levels decides it. When the sweep's point
        /// count changes, that count becomes the buffer limit of NumberOfShapes, and both derived
        /// values are announced.
        /// </summary>
        void Shape_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("PowerLimitValue");
                    break;

                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;

                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;

                case "TotalPointsValue":
                    NumberOfShapes.SetBufferLimit(Shape.TotalPoints.Count);
                    RaisePropertyChanged("NumberOfShapesValue");
                    RaisePropertyChanged("TotalPointsValue");
                    break;
            }
        }

        /// <summary>
        /// A change of the steady level's power limit is re-raised as PowerLimitValue, since that
        /// value may come from the steady level.
        /// </summary>
        void SteadyLevel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PowerLimit":
                    RaisePropertyChanged("PowerLimitValue");
                    break;

                case "Value":
                    RaisePropertyChanged("Value");
                    break;

                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;

                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        void SweepTiming_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    break;

                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;

                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        void SteadyTiming_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    break;

                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;

                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        /// <summary>
        /// The reverse link to the shape handler: a new shape count becomes the sweep shape's
        /// buffer limit, then Value and TotalPointsValue are announced.
        /// </summary>
        void NumberOfShapes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    Shape.SetBufferLimit(NumberOfShapes.Count);
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("TotalPointsValue");
                    break;

                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;

                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reads the settings held by the steady level; this class keeps no settings field of its
        /// own.
        /// </summary>
        public GenericInstrument Settings
        {
            get { return SteadyLevel.Settings; }
        }

        /// <summary>
        /// Picks the side with the higher level: if the sweep's MaxLevel exceeds the steady Level,
        /// the shape's own power limit value is returned, otherwise the steady level's Value text.
        /// A tie, for example both at 5, returns the steady Value.
        /// </summary>
        public override string PowerLimitValue
        {
            get 
            {
                if (Shape.MaxLevel > SteadyLevel.Level)
                {
                    return Shape.PowerLimitValue;
                }

                return SteadyLevel.Value;
            }
        }

        public string Info
        {
            get { return "Source level is swept in pulsed steps between start and end."; }
        }

        /// <summary>
        /// Unlike the list shape, this setter notifies and raises a change event even during init.
        /// FindTrigger makes the stored trigger the allowed instance of the same type, or null.
        /// </summary>
        public ITrigger Trigger
        {
            get { return trigger; }
            set 
            { 
                trigger = FindTrigger(value);
                RaisePropertyChanged("Trigger");
                RaiseChangeEvent();
            }
        }

        public List<ITrigger> AllowedTriggers
        {
            get { return allowedTriggers; }
            private set
            {
                allowedTriggers = value;
                RaisePropertyChanged("AllowedTriggers");
            }
        }

        public List<ISweepShape> AllowedSweepShapes
        {
            get { return allowedSweepShapes; }
            private set
            {
                allowedSweepShapes = value;
                RaisePropertyChanged("AllowedSweepShapes");
            }
        }

        /// <summary>
        /// Detaches from the old shape, then stores the new one inside BeginInit/EndInit. The
        /// handler is attached only when the value's exact type matches an entry in
        /// AllowedSweepShapes; in the list built by BuildSweepShapeList each type appears once, so
        /// it is attached at most once. A shape of another type is stored, but its changes are not
        /// forwarded.
        /// </summary>
        public ISweepShape Shape
        {
            get { return shape; }
            set 
            {
                if (shape != null)
                {
                    shape.PropertyChanged -= Shape_PropertyChanged;
                }
                BeginInit();
                shape = value;
                if (value != null)
                {
                    foreach (ISweepShape item in AllowedSweepShapes)
                    {
                        if (item.GetType() == value.GetType())
                        {
                            shape.PropertyChanged += Shape_PropertyChanged;
                        }
                    }
                }
                EndInit();
                RaisePropertyChanged("Shape", true, true);
                RaisePropertyChanged("ValidationRequired");
            }
        }

        /// <summary>
        /// Moves the handler to the new steady level; the value must not be null, since it is
        /// subscribed to straight away.
        /// </summary>
        public SteadySource SteadyLevel
        {
            get { return steadyLevel; }
            private set
            {
                if (steadyLevel != null)
                {
                    steadyLevel.PropertyChanged -= SteadyLevel_PropertyChanged;
                }
                steadyLevel = value;
                steadyLevel.PropertyChanged += SteadyLevel_PropertyChanged;
                RaisePropertyChanged("SteadyLevel");
                RaiseChangeEvent();
            }
        }

        public NumberCount NumberOfShapes
        {
            get { return numberOfShapes; }
            private set
            {
                if (numberOfShapes != null)
                {
                    numberOfShapes.PropertyChanged -= NumberOfShapes_PropertyChanged;
                }
                numberOfShapes = value;
                numberOfShapes.PropertyChanged += NumberOfShapes_PropertyChanged;
                RaisePropertyChanged("NumberOfShapes");
                RaiseChangeEvent();
            }
        }

        /// <summary>
        /// Reads and writes the text held by the NumberCount itself, so this and NumberOfShapes
        /// always show the same count.
        /// </summary>
        public string NumberOfShapesValue
        {
            get { return numberOfShapes.Value; }
            set
            {
                numberOfShapes.Value = value;
                RaisePropertyChanged("NumberOfShapesValue");
            }
        }

        /// <summary>
        /// Always notifies and raises a change event, even when the value is unchanged.
        /// </summary>
        public bool FilterSteadyMeasurements
        {
            get { return filterSteadyMeasurements; }
            set 
            {
                filterSteadyMeasurements = value;
                RaisePropertyChanged("FilterSteadyMeasurements", true, true);
                RaiseChangeEvent();
            }
        }

        public MeasurePeriod SweepTiming
        {
            get { return sweepTiming; }
            private set
            {
                if (sweepTiming != null)
                {
                    sweepTiming.PropertyChanged -= SweepTiming_PropertyChanged;
                }
                sweepTiming = value;
                sweepTiming.PropertyChanged += SweepTiming_PropertyChanged;
                RaisePropertyChanged("SweepTiming");
                RaiseChangeEvent();
            }
        }

        public MeasurePeriod SteadyTiming
        {
            get { return steadyTiming; }
            private set
            {
                if (steadyTiming != null)
                {
                    steadyTiming.PropertyChanged -= SteadyTiming_PropertyChanged;
                }
                steadyTiming = value;
                steadyTiming.PropertyChanged += SteadyTiming_PropertyChanged;
                RaisePropertyChanged("SteadyTiming");
                RaiseChangeEvent();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears the changed flag here and on the five children whose HasChanged this object
        /// forwards; only the selected shape is reset, not the other allowed shapes.
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
            Shape.ResetHasChanged();
            SweepTiming.ResetHasChanged();
            NumberOfShapes.ResetHasChanged();
            SteadyTiming.ResetHasChanged();
            SteadyLevel.ResetHasChanged();
        }

        public override string ToString()
        {
            return "Pulsed Sweep";
        }

        /// <summary>
        /// The steady level's range goes through its CurrentRange property, so raiseEvents only
        /// reaches the sweep shape. Only the selected shape is updated; the other entries of
        /// AllowedSweepShapes keep the ranges they were built with.
        /// </summary>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            SteadyLevel.CurrentRange = range;
            Shape.SetCurrentRange(range, raiseEvents);
        }

        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            SteadyLevel.VoltageRange = range;
            Shape.SetVoltageRange(range, raiseEvents);
        }

        /// <summary>
        /// Same split as the range setters: only the steady level and the selected shape receive
        /// the new limit.
        /// </summary>
        public void SetPowerLimit(string value)
        {
            SteadyLevel.SetPowerLimit(value);
            Shape.SetPowerLimit(value);
        }

        /// <summary>
        /// The + operands run left to right, so the settings reach the base, shape, sweep timing,
        /// shape count, steady timing and steady level in that order, all inside one
        /// BeginInit/EndInit pair. The joined error string is empty only if every part returns
        /// empty.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            string errorString = base.SetInstrument(settings) +

            Shape.SetInstrument(settings) +

            SweepTiming.SetInstrument(settings) +

            NumberOfShapes.SetInstrument(settings) +

            SteadyTiming.SetInstrument(settings) +

            SteadyLevel.SetInstrument(settings);

            RaisePropertyChanged("Settings");
            EndInit();

            return errorString;
        }

        /// <summary>
        /// Checks only against the steady level's rules; the sweep shape is not consulted.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            return SteadyLevel.IsValidValue(value);
        }

        /// <summary>
        /// Matches by exact runtime type and returns null when no allowed trigger has that type.
        /// </summary>
        public ITrigger FindTrigger(ITrigger value)
        {
            Type itemType = value.GetType();
            foreach (ITrigger trigger in AllowedTriggers)
            {
                if (trigger.GetType() == itemType)
                {
                    return trigger;
                }
            }

            return null;
        }

        private void BuildTriggerList()
        {
            AllowedTriggers = new List<ITrigger>();
            AllowedTriggers.Add(new TriggerDisabled());
            AllowedTriggers.Add(new TriggerLevel());
            AllowedTriggers.Add(new TriggerRepeatShape());
        }

        /// <summary>
        /// All four shapes share the given start, end, point count, ranges, power limit and
        /// settings; the log variants take no allowNegative or allowZero flags. The order matters,
        /// because index 0, the linear sweep, is the default selection in both constructors.
        /// </summary>
        private void BuildSweepShapeList(MeasurementType measType, CurrentRange currentRange, VoltageRange voltageRange, bool allowNegative, bool allowZero, string powerLimit, IMultiplier multiplier, double start, double end, int totalPoints,
            GenericInstrument settings)
        {
            AllowedSweepShapes = new List<ISweepShape>();
            AllowedSweepShapes.Add(new LinearSweepShape(measType, multiplier, start, end, totalPoints, currentRange, voltageRange, modeType, allowNegative, allowZero, powerLimit,settings));
            AllowedSweepShapes.Add(new LogSweepShape(measType, multiplier, start, end, totalPoints, currentRange, voltageRange, modeType, powerLimit,settings));
            AllowedSweepShapes.Add(new DualLinearSweepShape(measType, multiplier, start, end, totalPoints, currentRange, voltageRange, modeType, allowNegative, allowZero, powerLimit,settings));
            AllowedSweepShapes.Add(new DualLogSweepShape(measType, multiplier, start, end, totalPoints, currentRange, voltageRange, modeType, powerLimit,settings));
        }
        #endregion
    }
}
