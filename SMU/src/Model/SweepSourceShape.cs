using Instrument;
using System;
using System.Collections.Generic;

namespace SMU.Model
{
    /// <summary>
    /// Sweeps the source between start and end using one of the sweep kinds, with one period, a
    /// sweep count and a trigger.
    /// </summary>
    public class SweepSourceShape : Shape, ISourceShape
    {
        /// <summary>
        /// Source Sweep Shape constructor from shape data
        /// </summary>
        /// <param name="type">The type of Source Shape V or I</param>
        /// <param name="multiplier">12V or 1V for voltage, 100mA, 10mA, 1mA, 100uA, 10uA or 1uA for current</param>
        /// <param name="start">Start level</param>
        /// <param name="end">End level</param>
        /// <param name="totalPoints">Total points</param>
        /// <param name="numberOfShapes">Number of sweeps </param>
        /// <param name="currentRange">Range control uses</param>
        /// <param name="voltageRange">Range control uses</param>
        /// <param name="timing">Measurment period for each measurement</param>
        /// <param name="measCount">Number of measurements</param>
        /// <param name="trigger">Trigger mode to use</param>
        /// <param name="modeType">modeType the SMU is being measured in</param>
        /// <param name="allowNegative">Whether negative levels are allowed</param>
        /// <param name="allowZero">Whether a zero level is allowed</param>
        public SweepSourceShape(MeasurementType type, IMultiplier multiplier, double start, double end,
            int totalPoints, NumberCount numberOfShapes, CurrentRange currentRange,
            VoltageRange voltageRange, MeasurePeriod timing, MeasurementCount measCount,
            ITrigger trigger, CHNL_MODE modeType, bool allowNegative, bool allowZero, GenericInstrument settings,
            string powerLimit)
            : base(measCount, modeType)
        {
            // Every sweep kind is built up front from the same start, end and points, so switching
            // kinds keeps the entered values.
            BuildSweepShapeList(type, currentRange, voltageRange, allowNegative, allowZero, powerLimit, multiplier, start, end, totalPoints, settings);
            // The first entry, linear, is the default kind.
            Shape = AllowedSweepShapes[0];
            // A null sweep count is rejected early with its argument name, not left to fail later
            // in the setter.
            NumberOfShapes = numberOfShapes ?? throw new ArgumentNullException(nameof(numberOfShapes));
            Timing = timing;
            // The trigger list must exist before Trigger is set.
            BuildTriggerList();
            Trigger = trigger;
        }

        #region Cascade Code

        void Shape_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "StartValue":
                case "EndValue":
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("PowerLimitValue");
                    return;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    return;
                case "TotalPointsValue":
                    // Points and sweep count share one buffer, so a new point total limits how
                    // many sweeps fit.
                    NumberOfShapes.SetBufferLimit(Shape.TotalPoints.Count);
                    RaisePropertyChanged("NumberOfShapesValue");
                    RaisePropertyChanged("TotalPointsValue");
                    return;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    return;
            }
        }
        void Timing_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    return;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    return;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    return;
            }
        }
        private void NumberOfShapes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    // The opposite direction: a new sweep count limits how many points fit.
                    Shape.SetBufferLimit(NumberOfShapes.Count);
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("TotalPointsValue");
                    return;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    return;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    return;
            }
        }

        #endregion

        public GenericInstrument Settings
        {
            // Settings come from the period, since Shape can change or be null.
            get { return Timing.Settings; }
        }

        public override string PowerLimitValue
        {
            // The chosen sweep kind decides which value sets the power limit.
            get { return Shape.PowerLimitValue; }
        }

        /// <summary>
        /// Information about the Shape property
        /// </summary>
        public string Info { get { return "Source level is swept in steps between start and end levels"; } }

        private ITrigger trigger;
        /// <summary>
        /// The trigger mode used between steps, set to disabled if not using.
        /// </summary>
        public ITrigger Trigger
        {
            get
            {
                return trigger;
            }
            set
            {
                trigger = FindTrigger(value);
                RaisePropertyChanged("Trigger");
                RaiseChangeEvent();
            }
        }

        internal List<ITrigger> allowedTriggers;
        public List<ITrigger> AllowedTriggers
        {
            get { return allowedTriggers; }
            private set
            {
                allowedTriggers = value;
                RaisePropertyChanged("AllowedTriggers");
            }
        }


        internal List<ISweepShape> allowedSweepShapes;
        public List<ISweepShape> AllowedSweepShapes
        {
            get { return allowedSweepShapes; }
            private set
            {
                allowedSweepShapes = value;
                RaisePropertyChanged("AllowedSweepShapes");
            }
        }

        private ISweepShape shape;
        public ISweepShape Shape
        {
            get { return shape; }
            set
            {
                // Unhooking the old kind stops a kind that is no longer chosen from reaching this
                // shape.
                if (shape != null)
                    shape.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Shape_PropertyChanged);

                // Notices during the swap are held until EndInit, then Shape is raised once.
                BeginInit();
                shape = value;
                if (value != null)
                {
                    // Only a kind whose type is in AllowedSweepShapes is hooked; any other is
                    // stored but its notices are not relayed.
                    foreach (ISweepShape sweepShape in AllowedSweepShapes)
                    {
                        if (sweepShape.GetType() == value.GetType())
                            shape.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Shape_PropertyChanged);
                    }
                } 

                EndInit();
                // Shape is raised with three true flags passed to RaisePropertyChanged.
                RaisePropertyChanged("Shape", true, true, true);
            }
        }

        private MeasurePeriod timing;
        public MeasurePeriod Timing
        {
            get { return timing; }
            set
            {
                if (timing != null)
                    timing.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Timing_PropertyChanged);

                timing = value;
                timing.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Timing_PropertyChanged);

                RaisePropertyChanged("Timing");
                RaiseChangeEvent();
            }
        }

        private NumberCount numberOfShapes;
        public NumberCount NumberOfShapes
        {
            get { return numberOfShapes; }
            set
            {
                if (numberOfShapes != null)
                    numberOfShapes.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(NumberOfShapes_PropertyChanged);

                numberOfShapes = value;
                numberOfShapes.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(NumberOfShapes_PropertyChanged);
                RaisePropertyChanged("NumberOfShapes");
                RaiseChangeEvent();
            }
        }

        public string NumberOfShapesValue
        {
            // Reads and writes go straight to the current count's text.
            get { return numberOfShapes.Value; }
            set { numberOfShapes.Value = value; RaisePropertyChanged("NumberOfShapesValue"); }
        }

        #region GUI Function Definitions

        /// <summary>
        /// Resets HasChanged to false
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
            // Only the chosen kind is reset; the others keep their own flags.
            Shape.ResetHasChanged();
            Timing.ResetHasChanged();
            NumberOfShapes.ResetHasChanged();
        }

        /// <summary>
        /// Returns the name of the measurement
        /// </summary>
        /// <returns>The name of the measurement as a string</returns>
        public override string ToString() { return "Sweep"; }

        /// <summary>
        /// Sets the current
        /// </summary>
        /// <param name="range">The current range to set</param>
        /// <param name="raiseEvents">Whether to raise events from range change or not</param>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents) { Shape.SetCurrentRange(range, raiseEvents); }

        /// <summary>
        /// Sets the voltage
        /// </summary>
        /// <param name="range">The voltage range to set</param>
        /// <param name="raiseEvents">Whether to raise events from range change or not</param>
        public void SetVoltageRange(VoltageRange range, bool raiseEvents) { Shape.SetVoltageRange(range, raiseEvents); }

        /// <summary>
        /// The power limit to be used
        /// </summary>
        /// <param name="value">The new power limit</param>
        public void SetPowerLimit(string value) { Shape.SetPowerLimit(value); }

        /// <summary>
        /// Set the properties onto the instrument
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();

            // Base commands first, then the chosen kind, timing and sweep count.
            string cmd = base.SetInstrument(settings);

            cmd += Shape.SetInstrument(settings);
            cmd += Timing.SetInstrument(settings);
            cmd += NumberOfShapes.SetInstrument(settings);

            RaisePropertyChanged("Settings");

            EndInit();

            return cmd;
        }


        /// <summary>
        /// Whether the value being passed as an argument is a valid value to be set as a Source Level. 
        /// Use to check single values (not a full list)
        /// </summary>
        /// <param name="value">Value to be verified, as a string</param>
        /// <returns>bool</returns>
        public override bool IsValidValue(object value) { return Shape.IsValidValue(value); }

        #endregion

        #region Trigger Code
        /// <summary>
        /// Matches by exact runtime type; a type not listed gives null, and null input throws.
        /// </summary>
        public ITrigger FindTrigger(ITrigger value)
        {
            Type triggerType = value.GetType();

            foreach (ITrigger trigger in AllowedTriggers)
            {
                if (trigger.GetType() == triggerType)
                    return trigger;
            }

            return null;
        }
        private void BuildTriggerList()
        {
            AllowedTriggers = new List<ITrigger>
            {
                new TriggerDisabled(),
                new TriggerLevel(),
                new TriggerRepeatShape()
            };
        }
        #endregion

        #region Sweep Shape Code
        /// <summary>
        /// Both log kinds get no negative or zero flags and so apply their own limits.
        /// </summary>
        private void BuildSweepShapeList(MeasurementType measType, CurrentRange currentRange,
            VoltageRange voltageRange, bool allowNegative, bool allowZero, string powerLimit, IMultiplier multiplier, 
            double start, double end, int totalPoints, GenericInstrument settings)
        {
            AllowedSweepShapes = new List<ISweepShape>
            {
                new LinearSweepShape(measType, multiplier, start, end,
                    totalPoints, currentRange,
                    voltageRange, modeType, allowNegative, allowZero, powerLimit, settings),
                new LogSweepShape(measType, multiplier, start, end,
                    totalPoints, currentRange,
                    voltageRange, modeType, powerLimit, settings),
                new DualLinearSweepShape(measType, multiplier, start, end,
                    totalPoints, currentRange,
                    voltageRange, modeType, allowNegative, allowZero, powerLimit, settings),
                new DualLogSweepShape(measType, multiplier, start, end,
                    totalPoints, currentRange,
                    voltageRange, modeType, powerLimit, settings)
            };
        }
        #endregion

    }
}
