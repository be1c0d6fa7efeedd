/*
 * ToleranceMeasurement is one tolerance band: an upper and a lower SteadySource limit for the same
 * measurement type, range, instrument and mode. The two limits bound each other. The upper limit's
 * AdditionalMin follows the lower level and the lower limit's AdditionalMax follows the upper
 * level, and the PropertyChanged handlers refresh both whenever either Value changes. Events from
 * the limits are re-raised as UpperLimitValue, LowerLimitValue, Limits, tooltips and
 * ValidationRequired for binding. Range, instrument and measurement-type changes are applied to
 * both limits.
 */
using Instrument;
using System.ComponentModel;


namespace SMU.Model
{
    public class ToleranceMeasurement : ModelBase
    {

        private bool enabled;
        private SteadySource upperLimit;
        private SteadySource lowerLimit;
        

        /// <summary>
        /// The limits are named from sourceName; for example "Primary" gives "Primary Upper Limit"
        /// and "Primary Lower Limit".
        /// </summary>
        public ToleranceMeasurement(MeasurementType type, IMultiplier multiplier, double lowerLevel, double upperLevel, CurrentRange currentRange, VoltageRange voltageRange, Instrument.GenericInstrument settings, CHNL_MODE mode, string sourceName)
        {
            UpperLimit = new SteadySource(type, multiplier, upperLevel, currentRange, voltageRange, settings, sourceName+" Upper Limit", mode, false, true, false, "", Model.SourceType.SortingTolerance, true);
            LowerLimit = new SteadySource(type, multiplier, lowerLevel, currentRange, voltageRange, settings, sourceName + " Lower Limit", mode, false, true, false, "", Model.SourceType.SortingTolerance, true);
            // The cross bounds are set only after both sources exist, since each reads the other's
            // level.
            UpperLimit.AdditionalMin = LowerLimit.Level;
            LowerLimit.AdditionalMax = UpperLimit.Level;
        }

        /// <summary>
        /// Any event from the upper limit refreshes its tooltip. A Value change moves the lower
        /// limit's maximum to the new upper level and raises LowerLimitValue and Limits, because
        /// the lower limit's allowed range has shifted.
        /// </summary>
        private void UpperLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged("UpperLimitToolTip");
            switch (e.PropertyName)
            {
                case "Value":
                    // For example, if the upper level becomes 0.5, the lower limit's AdditionalMax
                    // becomes 0.5.
                    LowerLimit.AdditionalMax = UpperLimit.Level;
                    this.RaisePropertyChanged("LowerLimitValue");
                    RaisePropertyChanged("Limits");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the upper handler: a lower Value change moves the upper limit's AdditionalMin
        /// and raises UpperLimitValue and Limits.
        /// </summary>
        private void LowerLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged("LowerLimitToolTip");
            switch (e.PropertyName)
            {
                case "Value":
                    UpperLimit.AdditionalMin = LowerLimit.Level;
                    this.RaisePropertyChanged("UpperLimitValue");
                    RaisePropertyChanged("Limits");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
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

        /// <summary>
        /// The setter raises Enabled even when the value is unchanged; SortingTolerance filters out
        /// repeated values itself.
        /// </summary>
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                RaisePropertyChanged("Enabled", true, true, false);
            }
        }

        public Instrument.GenericInstrument Settings
        {
            get
            {
                return UpperLimit.Settings;
            }
        }

        public SteadySource UpperLimit
        {
            get
            {
                return upperLimit;
            }
            // The old handler is removed before the source is replaced. The value must not be
            // null, since the handler is attached straight away.
            private set
            {
                if (upperLimit != null)
                {
                    upperLimit.PropertyChanged -= UpperLimit_PropertyChanged;
                }
                upperLimit = value;
                upperLimit.PropertyChanged += UpperLimit_PropertyChanged;
                RaisePropertyChanged("UpperLimit");
            }
        }
        public SteadySource LowerLimit
        {
            get
            {
                return lowerLimit;
            }
            private set
            {
                if (lowerLimit != null)
                {
                    lowerLimit.PropertyChanged -= LowerLimit_PropertyChanged;
                }
                lowerLimit = value;
                lowerLimit.PropertyChanged += LowerLimit_PropertyChanged;
                RaisePropertyChanged("LowerLimit");
            }
        }
        public string UpperLimitValue
        {
            get
            {
                return UpperLimit.Value;
            }
            set{
                if (UpperLimit.Value != value)
                    {
                        UpperLimit.Value = value;
                        RaisePropertyChanged("UpperLimitValue");
                    }    
            }
        }

        public string LowerLimitValue
        {
            get
            {
                return LowerLimit.Value;
            }
            set
            {
                if (LowerLimit.Value != value)
                {
                    LowerLimit.Value = value;
                    RaisePropertyChanged("LowerLimitValue");
                }
            }
        }

        /// <summary>
        /// Level setters write the source directly; the cross bounds are updated in the handlers
        /// only when a limit raises a Value change.
        /// </summary>
        public double UpperLimitLevel
        {
            get
            {
                return UpperLimit.Level;
            }
            set
            {
                UpperLimit.Level = value;
            }
        }

        public double LowerLimitLevel
        {
            get
            {
                return LowerLimit.Level;
            }
            set
            {
                LowerLimit.Level = value;
            }
        }

        public double UpperLimitMin { get { return UpperLimit.Min; } }
        public double UpperLimitMax { get { return UpperLimit.Max; } }
        public double LowerLimitMin { get { return LowerLimit.Min; } }
        public double LowerLimitMax { get { return LowerLimit.Max; } }

        /// <summary>
        /// When the lower limit holds a valid value, the upper range runs from that value to the
        /// upper maximum. Otherwise it runs from the upper limit's own minimum to its maximum.
        /// </summary>
        public string UpperLimitToolTip
        {
            get
            {
                if (lowerLimit.ValueIsValid)
                {
                    return lowerLimit.Value + " (Lower Limit) to " + upperLimit.MaxString + ".";
                }
                else
                {
                    return upperLimit.MinString + " to " + upperLimit.MaxString + ".";
                }
            }
        }
        /// <summary>
        /// Mirrors the upper tooltip: it runs from the lower minimum up to a valid upper value, or
        /// else covers the lower limit's own bounds.
        /// </summary>
        public string LowerLimitToolTip
        {
            get
            {
                if (upperLimit.ValueIsValid)
                {
                    return lowerLimit.MinString + " to " + upperLimit.Value + " (Upper Limit).";
                }
                else
                {
                    return lowerLimit.MinString + " to " + lowerLimit.MaxString + ".";
                }
            }
        }
        #region IUnits
        /// <summary>
        /// Read from the lower limit only; SetMeasurementType keeps both limits on the same type.
        /// </summary>
        public MeasurementType MeasurementType
        {
            get
            {
                return lowerLimit.MeasurementType;
            }
        }
        #endregion



        public void ResetHasChanged()
        {
            HasChanged = false;
            UpperLimit.ResetHasChanged();
            LowerLimit.ResetHasChanged();
        }

        /// <summary>
        /// The display text reflects only the Enabled flag.
        /// </summary>
        public override string ToString()
        {
            if (Enabled)
                return "Enabled";
            else
                return "Disabled";
        }

        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            UpperLimit.SetCurrentRange(range, raiseEvents);
            LowerLimit.SetCurrentRange(range, raiseEvents);
        }

        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            UpperLimit.SetVoltageRange(range, raiseEvents);
            LowerLimit.SetVoltageRange(range, raiseEvents);
        }

        /// <summary>
        /// Both limits are updated inside one BeginInit/EndInit pair; the result is the upper
        /// limit's text followed by the lower limit's.
        /// </summary>
        public string SetInstrument(Instrument.GenericInstrument settings)
        {
            this.BeginInit();
            string retVal = (UpperLimit.SetInstrument(settings) + LowerLimit.SetInstrument(settings));
            this.EndInit();
            return retVal;
        }

        public override bool Changed()
        {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }

        public void SetMeasurementType(MeasurementType measurementType)
        {
            this.UpperLimit.MeasurementType = measurementType;
            this.LowerLimit.MeasurementType = measurementType;
        }
    }
}
