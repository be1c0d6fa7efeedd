/*
 * SortingTolerance sorts by tolerance band using two ToleranceMeasurement children, Primary and
 * Secondary, each holding an upper and a lower limit. Most of its own properties delegate to these
 * children. It listens to their PropertyChanged events and re-raises them under Primary- or
 * Secondary-prefixed names, so one object can be bound for both bands. Range, instrument and
 * measurement-type changes are pushed into both children. The event handlers are attached in the
 * Primary and Secondary setters, so both must be assigned, as the constructor does, before any
 * delegated property is read.
 */
using Instrument;
using System.ComponentModel;



namespace SMU.Model
{
    public class SortingTolerance : ModelBase, ISorting
    {
        private ToleranceMeasurement primary;
        private ToleranceMeasurement secondary;
        /// <summary>
        /// Whether a secondary measurement may be used; the constructor sets it from the channel
        /// mode.
        /// </summary>
        private bool secondaryAllowed;

        /// <summary>
        /// Both children start with limits of 0.0 to 0.0 and share the same ranges, settings and
        /// mode. Each gets a multiplier picked for its measurement type, and the names "Primary"
        /// and "Secondary" become prefixes for their source names.
        /// </summary>
        public SortingTolerance(MeasurementType primary, MeasurementType secondary, CurrentRange currentRange, VoltageRange voltageRange, CHNL_MODE mode, Instrument.GenericInstrument settings)
        {
            IMultiplier mPrimary = GetDefaultMultiplier(primary);
            IMultiplier mSecondary = GetDefaultMultiplier(secondary);

            this.Primary = new ToleranceMeasurement(primary, mPrimary, 0.0, 0.0, currentRange, voltageRange, settings, mode, "Primary");
            this.Secondary = new ToleranceMeasurement(secondary, mSecondary, 0.0, 0.0, currentRange, voltageRange, settings, mode, "Secondary");
            // The MV and MC channel modes allow no secondary measurement; every other mode allows
            // it.
            if (mode == CHNL_MODE.CHNL_MODE_MV || mode == CHNL_MODE.CHNL_MODE_MC)
            {
                this.SecondaryAllowed = false;
            }
            else
            {
                this.SecondaryAllowed = true;
            }

        }

        /// <summary>
        /// Translates the primary child's events. Limit-value changes become PrimaryLowerLimitValue
        /// or PrimaryUpperLimitValue, while ValidationRequired and HasChanged keep their names; any
        /// other property name is dropped.
        /// </summary>
        private void Primary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LowerLimitValue":
                    RaisePropertyChanged("PrimaryLowerLimitValue");
                    break;
                case "ValidationRequired":
                    // Both flags are the inverse of the inherited initialise field, so the
                    // re-raised event has them off while that field is set.
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "UpperLimitValue":
                    RaisePropertyChanged("PrimaryUpperLimitValue");
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;

            }
        }

        /// <summary>
        /// Same mapping as for the primary child, but with Secondary-prefixed names.
        /// </summary>
        private void Secondary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LowerLimitValue":
                    RaisePropertyChanged("SecondaryLowerLimitValue");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "UpperLimitValue":
                    RaisePropertyChanged("SecondaryUpperLimitValue");
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        /// <summary>
        /// Both children receive the same settings in the constructor and in SetInstrument, so
        /// reading the primary child's settings is enough.
        /// </summary>
        public Instrument.GenericInstrument Settings
        {
            get
            {
                return Primary.Settings;
            }
        }

        public override double Min
        {
            get
            {
                return 0.0;
            }
        }

        public override double Max
        {
            get
            {
                return 0.0;
            }
        }

        public string Name
        {
            get
            {
                return this.ToString();
            }
        }

        public string Info
        {
            get
            {
                return "Tolerance band sorting is performed";
            }
        }

        public string FullInfo
        {
            
            get
            {
                return "Tolerance: Tolerance band sorting is performed";
            }            
        }

        public ToleranceMeasurement Primary
        {
            get
            {
                return primary;
            }
            // The handler is detached from the old child before it is attached to the new one, so
            // a replaced child no longer raises events here. The value must not be null, because a
            // handler is added to it at once.
            private set
            {
                if (primary != null)
                {
                    primary.PropertyChanged -= Primary_PropertyChanged;
                }
                primary = value;
                primary.PropertyChanged += Primary_PropertyChanged;
                RaisePropertyChanged("Primary");
            }
        }

        public ToleranceMeasurement Secondary
        {
            get
            {
                return secondary;
            }
            private set
            {
                if (secondary != null)
                {
                    secondary.PropertyChanged -= Secondary_PropertyChanged;
                }
                secondary = value;
                secondary.PropertyChanged += Secondary_PropertyChanged;
                RaisePropertyChanged("Secondary");
            }
        }

        /// <summary>
        /// Setting a different value enables or disables the primary band and raises both
        /// PrimaryEnabled and a general change event. Setting the same value again does nothing.
        /// </summary>
        public bool PrimaryEnabled
        {
            get
            {
                return Primary.Enabled;
            }
            set
            {
                if (Primary.Enabled != value)
                {
                    Primary.Enabled = value;
                    RaisePropertyChanged("PrimaryEnabled");
                    this.RaiseChangeEvent();
                }
            }
        }

        public bool SecondaryEnabled
        {
            get
            {
                return Secondary.Enabled;
            }
            set
            {
                // The comparison reads SecondaryEnabled, which returns Secondary.Enabled, so it
                // matches the check in the primary setter.
                if (SecondaryEnabled != value)
                {
                    Secondary.Enabled = value;
                    RaisePropertyChanged("SecondaryEnabled");
                    this.RaiseChangeEvent();
                }
            }
        }

        /// <summary>
        /// SecondaryAllowed is raised only when the value actually differs.
        /// </summary>
        public bool SecondaryAllowed
        {
            get
            {
                return this.secondaryAllowed;
            }
            set
            {
                if (this.secondaryAllowed != value)
                {
                    secondaryAllowed = value;
                    RaisePropertyChanged("SecondaryAllowed");
                }
            }
                
        }

        /// <summary>
        /// Limit values are strings passed straight to the child; an unchanged string is ignored.
        /// The child also raises UpperLimitValue, which Primary_PropertyChanged forwards under this
        /// same name.
        /// </summary>
        public string PrimaryUpperLimitValue
        {
            get
            {
                return Primary.UpperLimitValue;
            }
            set
            {
                if (Primary.UpperLimitValue != value)
                {
                    Primary.UpperLimitValue = value;
                    RaisePropertyChanged("PrimaryUpperLimitValue");
                }
            }
        }

        public string PrimaryLowerLimitValue
        {
            get
            {
                return Primary.LowerLimitValue;
            }
            set
            {
                if (Primary.LowerLimitValue != value)
                {
                    Primary.LowerLimitValue = value;
                    RaisePropertyChanged("PrimaryLowerLimitValue");
                }
            }
        }

        public string SecondaryUpperLimitValue
        {
            get
            {
                return Secondary.UpperLimitValue;
            }
            set
            {
                if (Secondary.UpperLimitValue != value)
                {
                    Secondary.UpperLimitValue = value;
                    RaisePropertyChanged("SecondaryUpperLimitValue");
                }
            }
        }

        public string SecondaryLowerLimitValue
        {
            get
            {
                return Secondary.LowerLimitValue;
            }
            set
            {
                if (Secondary.LowerLimitValue != value)
                {
                    Secondary.LowerLimitValue = value;
                    RaisePropertyChanged("SecondaryLowerLimitValue");
                }
            }
        }

        /// <summary>
        /// Level setters pass numbers straight to the child and raise nothing here; any notice
        /// comes from the child's own events.
        /// </summary>
        public double PrimaryUpperLimitLevel
        {
            get
            {
                return Primary.UpperLimitLevel;
            }
            set
            {
                Primary.UpperLimitLevel = value;
            }
        }

        public double PrimaryLowerLimitLevel
        {
            get
            {
                return Primary.LowerLimitLevel;
            }
            set
            {
                Primary.LowerLimitLevel = value;
            }
        }

        public double SecondaryUpperLimitLevel
        {
            get
            {
                return Secondary.UpperLimitLevel;
            }
            set
            {
                Secondary.UpperLimitLevel = value;
            }
        }

        public double SecondaryLowerLimitLevel
        {
            get
            {
                return Secondary.LowerLimitLevel;
            }
            set
            {
                Secondary.LowerLimitLevel = value;
            }
        }


        /// <summary>
        /// Read-only bounds of each limit, taken from the upper or lower SteadySource of the
        /// matching child.
        /// </summary>
        public double PrimaryUpperLimitMin { get { return Primary.UpperLimitMin; } }
        public double PrimaryUpperLimitMax { get { return Primary.UpperLimitMax; } }
        public double PrimaryLowerLimitMin { get { return Primary.LowerLimitMin; } }
        public double PrimaryLowerLimitMax { get { return Primary.LowerLimitMax; } }
        public double SecondaryUpperLimitMin { get { return Secondary.UpperLimitMin; } }
        public double SecondaryUpperLimitMax { get { return Secondary.UpperLimitMax; } }
        public double SecondaryLowerLimitMin { get { return Secondary.LowerLimitMin; } }
        public double SecondaryLowerLimitMax { get { return Secondary.LowerLimitMax; } }

        #region IUnits
        /// <summary>
        /// Each measurement type comes from its child, which reads it from its lower limit.
        /// </summary>
        public MeasurementType PrimaryMeasurement
        {
            get
            {
                return Primary.MeasurementType;
            }
        }

        public MeasurementType SecondaryMeasurement
        {
            get
            {
                return Secondary.MeasurementType;
            }
        }
        #endregion

        /// <summary>
        /// Clears this object's flag and then both children's flags; each child also clears its two
        /// limits.
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
            Primary.ResetHasChanged();
            Secondary.ResetHasChanged();
        }

        /// <summary>
        /// Current defaults to Nano, Power to Micro, and Resistance and Voltage to Milli; any other
        /// type keeps MultiplierNone.
        /// </summary>
        private IMultiplier GetDefaultMultiplier(MeasurementType type)
        {
            IMultiplier multiplier = new MultiplierNone();
            switch (type)
            {
                case MeasurementType.Current:
                    multiplier = new Nano();
                    break;
                case MeasurementType.Power:
                    multiplier = new Micro();
                    break;
                case MeasurementType.Resistance:
                    multiplier = new Milli();
                    break;
                case MeasurementType.Voltage:
                    multiplier = new Milli();
                    break;

            }
            return multiplier;
        }

        public override string ToString()
        {
            return "Tolerance";
        }

        /// <summary>
        /// Both children get the same range, and the raiseEvents flag is passed through unchanged.
        /// </summary>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {

            Primary.SetCurrentRange(range, raiseEvents);
            Secondary.SetCurrentRange(range, raiseEvents);
        }

        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {

            Primary.SetVoltageRange(range, raiseEvents);
            Secondary.SetVoltageRange(range,raiseEvents);
        }

        /// <summary>
        /// Both children are updated between BeginInit and EndInit. The result is the primary
        /// child's string followed by the secondary's, so an empty result means neither returned
        /// text. Settings is raised because it reads the new instrument through Primary.
        /// </summary>
        public string SetInstrument(Instrument.GenericInstrument settings)
        {
            this.BeginInit();
            string retVal = Primary.SetInstrument(settings) + Secondary.SetInstrument(settings);
            RaisePropertyChanged("Settings");
            this.EndInit();
            return retVal;
        }

        /// <summary>
        /// When primary is true only the Primary child's type changes, otherwise only the
        /// Secondary's; each child then sets the type on both its limits.
        /// </summary>
        public void SetMeasurementType(MeasurementType measurementType, bool primary)
        {
            if (primary)
                Primary.SetMeasurementType(measurementType);
            else
                Secondary.SetMeasurementType(measurementType);
        }

        public override bool Changed()
        {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }
    }
}
