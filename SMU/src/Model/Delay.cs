using System;
using Instrument;
using Utility;

namespace SMU.Model
{
    /// <summary>
    /// A delay in seconds, entered as text such as "100µs", "2.5ms", "1s" or, where allowed,
    /// "Auto". A delay of 0 means no delay, where allowed; otherwise the delay must lie between
    /// the instrument's delay limits (the sequence limits for a sequence delay).
    /// </summary>
    public class Delay : ModelBase, IIsValueValid
    {
        private double time;
        private bool auto;
        private GenericInstrument settings;
        /// <summary>
        /// When set, Time is stored without a range check; the range is then enforced only through
        /// IsValidValue.
        /// </summary>
        private readonly bool acceptAllValues;
        private readonly bool allowAuto;
        private readonly bool allowZero;
        private readonly bool allowMicroSeconds;
        private readonly bool sequence;

        /// <summary>
        /// A new delay starts at 0 where zero is allowed, otherwise at the minimum delay.
        /// </summary>
        public Delay(GenericInstrument settings, bool acceptAllValues, bool allowAuto = false, bool allowZero = false, bool allowMicroSeconds = true, bool sequence = false)
        {
            this.settings = settings;
            this.acceptAllValues = acceptAllValues;
            this.allowAuto = allowAuto;
            this.allowZero = allowZero;
            this.allowMicroSeconds = allowMicroSeconds;
            this.sequence = sequence;
            Time = allowZero ? 0 : Min;
        }

        /// <summary>
        /// The delay is time × the unit's multiplier, for example 20 with a millisecond unit gives
        /// 0.02 s.
        /// </summary>
        public Delay(double time, TimeUnit units, GenericInstrument settings, bool acceptAllValues, bool allowAuto = false, bool allowZero = false, bool allowMicroSeconds = true, bool sequence = false)
            : this(settings, acceptAllValues, allowAuto, allowZero, allowMicroSeconds, sequence)
        {
            Time = Math.Round(time * units.Multiplier, 6);
        }

        public GenericInstrument Settings
        {
            get { return settings; }
        }

        public override double Min
        {
            get
            {
                if (sequence)
                    return Settings.Limits.SequenceDelayMin;
                return Settings.Limits.DelayMin;
            }
        }

        public override double Max
        {
            get
            {
                if (sequence)
                    return Settings.Limits.SequenceDelayMax;
                return Settings.Limits.DelayMax;
            }
        }

        /// <summary>
        /// The delay in seconds, rounded to 6 decimal places.
        /// </summary>
        public double Time
        {
            get { return Math.Round(time, 6); }
            private set
            {
                if (acceptAllValues || InRange(value))
                {
                    time = value;
                    RaisePropertyChanged(nameof(Time), false);
                }
            }
        }

        /// <summary>
        /// The instrument chooses the delay itself. Setting a number clears it.
        /// </summary>
        public bool Auto
        {
            get { return auto; }
            set
            {
                auto = value;
                invalidValue = "";
                RaisePropertyChanged(nameof(Auto), false);
                RaisePropertyChanged(nameof(Value), true, true, true);
            }
        }

        /// <summary>
        /// For example "100µs to 5s or 0s or Auto".
        /// </summary>
        public string Limits
        {
            get
            {
                string limits = $"{Helpers.ToEngineeringNotation(Min, 2)}s to {Helpers.ToEngineeringNotation(Max, 2)}s";
                if (allowZero)
                    limits += " or 0s";
                if (allowAuto)
                    limits += " or Auto";
                return limits;
            }
        }

        public string ErrorMessage
        {
            get { return $"Delay, please enter a value in the range: {Limits}"; }
        }

        public string Value
        {
            get
            {
                if (invalidValue == "")
                {
                    if (Auto)
                        return "Auto";
                    return $"{Helpers.ToEngineeringNotation(Time, 2)}s";
                }
                return invalidValue;
            }
            set
            {
                string valueASCII = UnicodeToAsciiConverter.ConvertToAscii(value).Trim();
                // "Auto" is ignored where it is not allowed, so the previous delay is kept.
                if (valueASCII.ToUpperInvariant() == "AUTO")
                {
                    if (allowAuto)
                    {
                        Auto = true;
                    }
                    return;
                }

                TimeUnit timeUnit;
                int index = valueASCII.IndexOfAny(UnitChars.ToCharArray());
                if (index < 0)
                {
                    SetInvalid(value);
                    throw new Exception("No units found, please use " + UnitNames);
                }
                if (index == 0)
                {
                    SetInvalid(value);
                    throw new Exception("No number found, please use values in the range " + Limits);
                }
                if (!double.TryParse(valueASCII.Substring(0, index).Trim(), out double num))
                {
                    SetInvalid(value);
                    throw new Exception("No number found, please use values in the range " + Limits);
                }
                timeUnit = GetTimeUnit(valueASCII.Substring(index).Trim());
                if (timeUnit == null)
                {
                    SetInvalid(value);
                    throw new Exception("Incorrect units found, please use " + UnitNames);
                }

                invalidValue = "";
                auto = false;
                // Stored in seconds; for example "250 us" becomes 0.00025.
                Time = Math.Round(num * timeUnit.Multiplier, 6);
                RaisePropertyChanged(nameof(Value), true, true, true);
            }
        }

        private string UnitChars
        {
            get { return "abcdefghijklmnopqrstuvwxyzµ"; }
        }

        private string UnitNames
        {
            get { return allowMicroSeconds ? "s, ms, µs (or us)" : "s or ms"; }
        }

        /// <summary>
        /// s, sec, ms, msec and, where allowed, µs, us, µsec, usec; null for anything else.
        /// </summary>
        private TimeUnit GetTimeUnit(string unit)
        {
            if (unit == "ms" || unit == "msec")
                return new MilliSecond();
            if (allowMicroSeconds && (unit == "µs" || unit == "us" || unit == "µsec" || unit == "usec"))
                return new MicroSecond();
            if (unit == "s" || unit == "sec")
                return new Second();
            return null;
        }

        /// <summary>
        /// A rejected entry is kept for display and the delay is set to 0, so a bad entry does not
        /// leave the previous delay in effect.
        /// </summary>
        private void SetInvalid(string value)
        {
            invalidValue = value;
            auto = false;
            Time = 0;
            RaisePropertyChanged(nameof(Value), true, true, true);
        }

        /// <summary>
        /// 0 passes only where zero is allowed; any other delay must lie between Min and Max after
        /// rounding to 6 decimal places.
        /// </summary>
        private bool InRange(double value)
        {
            double rndValue = Math.Round(value, 6);
            if (rndValue == 0)
                return allowZero;
            return rndValue >= Min && rndValue <= Max;
        }

        /// <summary>
        /// Checks the text without changing state; value must be a string, anything else gives
        /// false.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            string text = value as string;
            if (text == null)
                return false;
            text = UnicodeToAsciiConverter.ConvertToAscii(text).Trim();
            if (text.ToUpperInvariant() == "AUTO")
                return allowAuto;

            int index = text.IndexOfAny(UnitChars.ToCharArray());
            if (index <= 0)
                return false;
            if (!double.TryParse(text.Substring(0, index).Trim(), out double num))
                return false;
            TimeUnit timeUnit = GetTimeUnit(text.Substring(index).Trim());
            if (timeUnit == null)
                return false;
            return InRange(num * timeUnit.Multiplier);
        }

        /// <summary>
        /// Only the settings object is swapped; the delay is not rechecked against the new limits.
        /// </summary>
        public string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            this.settings = settings;
            RaisePropertyChanged(nameof(Limits), false);
            RaisePropertyChanged(nameof(Max), false);
            RaisePropertyChanged(nameof(Min), false);
            RaisePropertyChanged(nameof(Value), false);
            EndInit();
            return "";
        }

        public void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override bool Changed()
        {
            return HasChanged || New;
        }

        /// <summary>
        /// An independent copy with the same options, delay and Auto flag; the settings object is
        /// shared.
        /// </summary>
        public Delay Duplicate()
        {
            Delay copy = new Delay(Time, new Second(), Settings, acceptAllValues, allowAuto, allowZero, allowMicroSeconds, sequence);
            if (Auto)
                copy.Auto = true;
            return copy;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
