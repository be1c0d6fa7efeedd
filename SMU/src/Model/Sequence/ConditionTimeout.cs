/*
 * Models a sequence condition that ends after a set time, given as text with a unit such as "20
 * ms". The Value setter parses the text into Time in seconds. IsValidValue runs the same parsing
 * and also checks the result against the instrument's timeout limits; the setter itself does no
 * range check. Min, Max, Info and Limits are read from the GenericInstrument in Settings at each
 * call, so SetInstrument only swaps that object and raises notifications. Text that cannot be
 * parsed is kept in invalidValue, so Value returns it as typed.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Instrument;

namespace SMU.Model.Sequence
{
    public class ConditionTimeout : ConditionBase, ICondition
    {
        private double time;
        private GenericInstrument settings;

        public ConditionTimeout(double time_s, GenericInstrument settings)
        {
            Settings = settings;
            // Time is taken here directly in seconds, with no parsing or range check.
            Time = time_s;
        }

        public GenericInstrument Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                RaisePropertyChanged("Settings");
            }
        }
        
        public string UnitName
        {
            get { return "s"; }
        }

        public override string Name
        {
            get { return "Timeout"; }
        }

        public override string Info
        {
            get { return string.Format("Timeout time ({0}s to {1}s)", Helpers.ToEngineeringNotation(this.Min, 2), Helpers.ToEngineeringNotation(this.Max, 2)); }
        }

        public override double Min
        {
            // Min and Max read settings.Limits on every call, so settings must be non-null before
            // they, Info or Limits are read.
            get { return settings.Limits.SequenceConditionTimeoutMin; }
        }

        public override double Max
        {
            get { return settings.Limits.SequenceConditionTimeoutMax; }
        }

        public double Time
        {
            get { return time; }
            // The setter is private, so Time changes only through the constructor and the Value
            // setter, each of which raises a change event.
            private set
            {
                time = value;
                RaiseChangeEvent();
                RaisePropertyChanged("Time");
            }
        }

        public override string Value
        {
            get
            {
                // An empty invalidValue means the last text parsed. Otherwise the rejected text is
                // returned instead of the stored Time.
                if (invalidValue == "")
                    return string.Format("{0}{1}", Helpers.ToEngineeringNotation(Time, 2), new Second());
                else
                    return invalidValue;
            }
            set
            {
                // Only lowercase letters and µ mark where the unit starts, so an uppercase
                // exponent stays in the number. "5E-3s" parses 5E-3 with unit "s", while "5e-3s"
                // splits at 'e' and fails as an unknown unit. An uppercase unit such as "MS" finds
                // no unit at all.
                var unitChars = "abcdefghijklmnopqrstuvwxyzµ";
                var unitIndex = value.IndexOfAny(unitChars.ToCharArray());
                if (unitIndex < 0)
                {
                    // Each rejected text goes through the same order: keep the raw text, zero
                    // Time, notify, then throw with a message for the user.
                    invalidValue = value;
                    Time = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("No units found, please use s, ms, µs (or us)");
                }
                else if (unitIndex == 0)
                {
                    invalidValue = value;
                    Time = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("No number found, please use values in the range " + Limits);
                }

                // Example: "20 ms" has its unit at index 3, giving the number "20" and the unit
                // "ms". Time becomes 20 times the MilliSecond multiplier.
                var numStr = value.Substring(0, unitIndex).Trim();

                var unit = value.Substring(unitIndex).Trim();
                double num;
                // The number part is parsed with the current culture's number format.
                if (double.TryParse(numStr, out num))
                {
                    TimeUnit tUnit;
                    if (unit == "ms" || unit == "msec")
                        tUnit = new MilliSecond();
                    else if (unit == "µs" || unit == "us" || unit == "µsec" || unit == "usec")
                        tUnit = new MicroSecond();
                    else if (unit == "s" || unit == "sec")
                        tUnit = new Second();
                    else
                    {
                        invalidValue = value;
                        Time = 0;
                        RaisePropertyChanged("Value", true, true, true);
                        throw new Exception("Incorrect units found, please use s, ms, µs (or us)");
                    }
                    // Clearing invalidValue before setting Time makes Value show the parsed time
                    // again.
                    invalidValue = "";
                    Time = num * tUnit.Multiplier;
                }
                RaisePropertyChanged("Time");
                RaisePropertyChanged("Value", true, true, true);
                RaiseChangeEvent();
            }
        }

        public string Limits
        {
            get { return string.Format("{0}s to {1}s", Helpers.ToEngineeringNotation(Min, 2), Helpers.ToEngineeringNotation(Max, 2)); }
        }

        public override string SetInstrument(GenericInstrument settings)
        {
            // Only Settings changes; Time stays as it was even if it now lies outside the new
            // limits. The notifications let bound views re-read the values that depend on the
            // limits.
            BeginInit();
            Settings = settings;
            RaisePropertyChanged("Value");
            RaisePropertyChanged("Time");
            RaisePropertyChanged("Min");
            RaisePropertyChanged("Max");
            EndInit();
            return "";
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
        }

        private bool InRange(double value)
        {
            var max = Max;
            var min = Min;
            // Both ends are inclusive, so a time equal to Min or Max is in range.
            if ((value >= min) && (value <= max))
                return true;
            else
                return false;
        }

        public override string ToString()
        {
            
            return "Timeout";
        }

        public override bool Changed()
        {
            return HasChanged | New;
        }

        public override void SetCurrentRange(CurrentRange range)
        {
        }

        public override void SetVoltageRange(VoltageRange range)
        {
        }

        public override void SetDIOConfig(DIOConfig dioConfig)
        {
        }

        /// <summary>
        /// Uses the same parsing as the Value setter, and checks the range on the number after
        /// the unit is applied. So "5 ms" is checked as 0.005. A non-string value throws on
        /// the cast, is caught, and gives false.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            try
            {
                // A null text also gives false: IndexOfAny throws, the catch swallows the
                // exception, and control falls through to the final return.
                var text = (string)value;
                var unitChars = "abcdefghijklmnopqrstuvwxyzµ";
                var unitIndex = text.IndexOfAny(unitChars.ToCharArray());
                if (unitIndex < 0)
                    return false;
                else if (unitIndex == 0)
                    return false;

                var numStr = text.Substring(0, unitIndex).Trim();

                var unit = text.Substring(unitIndex).Trim();
                double num;
                if (double.TryParse(numStr, out num))
                {
                    if (unit == "ms" || unit == "msec")
                        return InRange(num * new MilliSecond().Multiplier);
                    else if (unit == "µs" || unit == "us" || unit == "µsec" || unit == "usec")
                        return InRange(num * new MicroSecond().Multiplier);
                    else if (unit == "s" || unit == "sec")
                        return InRange(num * new Second().Multiplier);
                    else
                        return false;
                }
            }
            catch
            {
               
            }
            // Also reached when the number part does not parse.
            return false;
            
        }

        public override ICondition Duplicate()
        {
            // The copy shares the same settings object and takes the last parsed Time, not any
            // rejected text.
            return new ConditionTimeout(Time, Settings);
        }


    }
}
