using Instrument;
using System;
using System.Collections.Generic;

namespace SMU.Model
{
    /// <summary>
    /// Switches the source between two levels, with a period for each and a shape count, plus a
    /// trigger between steps.
    /// </summary>
    public class PulseSourceShape : Shape, ISourceShape
    {
        /// <summary>
        /// Pulse Source Shape constructor
        /// </summary>
        /// <param name="type">The type of Measurement Shape V or I</param>
        /// <param name="multiplier">12V or 1V for voltage, 100mA, 10mA, 1mA, 100uA, 10uA or 1uA for current</param>
        /// <param name="level1">First level</param>
        /// <param name="level2">Second level</param>
        /// <param name="numberOfShapes">Number of steps </param>
        /// <param name="currentRange">Range control uses</param>
        /// <param name="voltageRange">Range control uses</param>
        /// <param name="measCount">Number of measurements</param>
        /// <param name="modeType">modeType the SMU is being measured in</param>
        /// <param name="allowNegative">Whether negative levels are allowed</param>
        /// <param name="allowZero">Whether a zero level is allowed</param>
        public PulseSourceShape(MeasurementType type, IMultiplier multiplier, double level1, double level2,
            NumberCount numberOfShapes, CurrentRange currentRange, VoltageRange voltageRange,
            MeasurementCount measCount, CHNL_MODE modeType, bool allowNegative, bool allowZero, 
            GenericInstrument settings, string powerLimit)
            : base(measCount, modeType)
        {
            Level1 = new SteadySource(type, multiplier, level1, currentRange, voltageRange, settings,
                "1st Level", modeType, false, allowNegative: allowNegative, allowZero, powerLimit);
            Level2 = new SteadySource(type, multiplier, level2, currentRange, voltageRange, settings,
                "2nd Level", modeType, false, allowNegative: allowNegative, allowZero, powerLimit);
            NumberOfShapes = numberOfShapes;
            // Without given periods, both levels default to 100 ms each.
            Timing1 = new MeasurePeriod(100, new MilliSecond(), settings, "1st Measurement Timing");
            Timing2 = new MeasurePeriod(100, new MilliSecond(), settings, "2nd Measurement Timing");
            // The trigger list must exist before Trigger is set, since the setter looks the value
            // up in it.
            BuildTriggerList();
            // Defaults to no trigger.
            Trigger = new TriggerDisabled();
        }

        /// <summary>
        /// Pulse Source Shape constructor
        /// </summary>
        /// <param name="type">The type of Measurement Shape V or I</param>
        /// <param name="multiplier">12V or 1V for voltage, 100mA, 10mA, 1mA, 100uA, 10uA or 1uA for current</param>
        /// <param name="level1">First level</param>
        /// <param name="level2">Second level</param>
        /// <param name="numberOfShapes">Number of steps </param>
        /// <param name="currentRange">Range control uses</param>
        /// <param name="voltageRange">Range control uses</param>
        /// <param name="timing1">Measurment period for the first level</param>
        /// <param name="timing2">Measurment period for the second level</param>
        /// <param name="measCount">Number of measurements</param>
        /// <param name="trigger">Trigger mode to use</param>
        /// <param name="modeType">modeType the SMU is being measured in</param>
        /// <param name="allowNegative">Whether negative levels are allowed</param>
        /// <param name="allowZero">Whether a zero level is allowed</param>
        public PulseSourceShape(MeasurementType type, IMultiplier multiplier, double level1, double level2,
            NumberCount numberOfShapes, CurrentRange currentRange, VoltageRange voltageRange,
            MeasurePeriod timing1, MeasurePeriod timing2, MeasurementCount measCount, ITrigger trigger,
            CHNL_MODE modeType, bool allowNegative, bool allowZero, GenericInstrument settings,
            string powerLimit)
            : base(measCount, modeType)
        {
            Level1 = new SteadySource(type, multiplier, level1, currentRange, voltageRange, settings, "1st Level",
                modeType, false, allowNegative: allowNegative, allowZero, powerLimit);
            Level2 = new SteadySource(type, multiplier, level2, currentRange, voltageRange, settings, "2nd Level",
                modeType, false, allowNegative: allowNegative, allowZero, powerLimit);
            NumberOfShapes = numberOfShapes;
            Timing1 = timing1;
            Timing2 = timing2;
            BuildTriggerList();
            // The given trigger is swapped for the list entry of the same type, so the stored
            // instance may differ from the one passed.
            Trigger = trigger;
        }
        #region Cascade Code

        void Level1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    // Either level can become the larger, so a change to either re-raises the
                    // power limit.
                    RaisePropertyChanged("PowerLimitValue");
                    return;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    return;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    return;
            }
        }


        void Level2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("PowerLimitValue");
                    return;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    return;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    return;
            }
        }

        void Timing1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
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

        private void Timing2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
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
                    // A change in shape count is reported as a change in the shape's value.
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

        #endregion

        public GenericInstrument Settings
        {
            get { return Level1.Settings; }
        }

        public override string PowerLimitValue
        {
            get
            {
                // The power limit follows the larger level; for example levels 2 and 5 use level
                // 2's text. On a tie level 2 is used.
                if (Level1.Level > Level2.Level)
                    return Level1.Value;

                return Level2.Value;
            }
        }

        /// <summary>
        /// Information about the Level property
        /// </summary>
        public string Info { get { return "Source level is pulsed between two levels throughout action"; } }

        /// <summary>
        /// Holds one of AllowedTriggers, or null when the value's type is not in the list.
        /// </summary>
        private ITrigger trigger;
        /// <summary>
        /// The trigger mode used between steps, set to disabled if not using.
        /// Ignored if steps = 1
        /// </summary>
        public ITrigger Trigger
        {
            get
            {
                return trigger;
            }
            set
            {
                // A null value throws in FindTrigger, since it reads value's type.
                trigger = FindTrigger(value);
                RaisePropertyChanged("Trigger");
                RaiseChangeEvent();
            }
        }

        /// <summary>
        /// The list is rebuilt only by BuildTriggerList, and the UI is told through
        /// AllowedTriggers.
        /// </summary>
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

        private SteadySource level1;
        public SteadySource Level1
        {
            get { return level1; }
            set
            {
                if (level1 != null)
                    level1.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Level1_PropertyChanged);

                level1 = value;
                // A null level throws here; both levels are always required.
                level1.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Level1_PropertyChanged);
                RaisePropertyChanged("Level1");
                RaiseChangeEvent();
            }
        }

        private SteadySource level2;
        public SteadySource Level2
        {
            get { return level2; }
            set
            {
                if (level2 != null)
                    level2.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Level2_PropertyChanged);

                level2 = value;
                level2.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Level2_PropertyChanged);
                RaisePropertyChanged("Level2");
                RaiseChangeEvent();
            }
        }

        private MeasurePeriod timing1;
        public MeasurePeriod Timing1
        {
            get { return timing1; }
            set
            {
                if (timing1 != null)
                    timing1.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Timing1_PropertyChanged);

                timing1 = value;
                timing1.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Timing1_PropertyChanged);
                RaisePropertyChanged("Timing1");
                RaiseChangeEvent();
            }
        }

        private MeasurePeriod timing2;
        public MeasurePeriod Timing2
        {
            get { return timing2; }
            set
            {
                if (timing2 != null)
                    timing2.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Timing2_PropertyChanged);

                timing2 = value;
                timing2.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Timing2_PropertyChanged);
                RaisePropertyChanged("Timing2");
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

        #region GUI Function Definitions

        /// <summary>
        /// Resets HasChanged to false
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
            // Each child is reset so no stale flag keeps Changed true.
            Level1.ResetHasChanged();
            Timing1.ResetHasChanged();
            Level2.ResetHasChanged();
            Timing2.ResetHasChanged();
            NumberOfShapes.ResetHasChanged();
        }

        /// <summary>
        /// Returns the name of the measurement
        /// </summary>
        /// <returns>The name of the measurement as a string</returns>
        public override string ToString() { return "Pulse"; }

        /// <summary>
        /// Sets the current
        /// </summary>
        /// <param name="range">The current range to set</param>
        /// <param name="raiseEvents">Whether to raise events from range change or not</param>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            // Both levels share one range, so each is set the same way.
            Level1.SetCurrentRange(range, raiseEvents);
            Level2.SetCurrentRange(range, raiseEvents);
        }

        /// <summary>
        /// Sets the voltage
        /// </summary>
        /// <param name="range">The voltage range to set</param>
        /// <param name="raiseEvents">Whether to raise events from range change or not</param>
        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            Level1.SetVoltageRange(range, raiseEvents);
            Level2.SetVoltageRange(range, raiseEvents);
        }
        /// <summary>
        /// The power limit to be used
        /// </summary>
        /// <param name="value">The new power limit</param>
        public void SetPowerLimit(string value)
        {
            // Both levels get the same power limit.
            Level1.SetPowerLimit(value);
            Level2.SetPowerLimit(value);
        }

        /// <summary>
        /// Set the properties onto the instrument
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();

            // Base commands go first here, unlike the steady shape, and then the children in
            // order: level 1, timing 1, level 2, timing 2, shape count.
            string cmd = base.SetInstrument(settings);

            cmd += Level1.SetInstrument(settings);
            cmd += Timing1.SetInstrument(settings);
            cmd += Level2.SetInstrument(settings);
            cmd += Timing2.SetInstrument(settings);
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
        public override bool IsValidValue(object value) { return Level1.IsValidValue(value); }

        #endregion

        /// <summary>
        /// Matches by exact runtime type, so subclasses of a listed trigger do not match and give
        /// null.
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

        /// <summary>
        /// Triggers offered between steps: disabled, level and repeat shape.
        /// </summary>
        private void BuildTriggerList()
        {
            AllowedTriggers = new List<ITrigger>
            {
                new TriggerDisabled(),
                new TriggerLevel(),
                new TriggerRepeatShape()
            };
        }
    }
}
