/*
 * Holds how many times a sequence repeats. Value sets it from text, and IsValidValue checks it
 * against the instrument's repeat limits. Min and Max are read from the held GenericInstrument at
 * each call. Every Count change raises RepeatChanged for listeners. Text that is not a whole
 * number is kept in invalidValue for display while Count is set to -1.
 */
using System;
using Instrument;

namespace SMU.Model.Sequence
{
    public class Repeat : ModelBase
    {
        private int count = 0;
        private GenericInstrument settings;

        public Repeat(GenericInstrument settings, int count = 0)
        {
            Settings = settings;
            Count = count;
        }

        #region Events
        public event EventHandler RepeatChanged;

        public override void RaiseChangeEvent()
        {
            // Runs the base change handling, then RepeatChanged. Count's setter calls this, so
            // both the constructor and the Value setter raise it.
            base.RaiseChangeEvent();
            RepeatChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        public GenericInstrument Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                RaisePropertyChanged("Settings");
            }
        }

        public string Name
        {
            get { return "Repeat"; }
        }

        public string Info
        {
            get { return "Repeat"; }
        }

        public override double Min
        {
            get { return settings.Limits.SequenceRepeatMin; }
        }

        public override double Max
        {
            get { return settings.Limits.SequenceRepeatMax; }
        }

        public string Limits
        {
            // Min and Max are doubles formatted with their default ToString, e.g. "1 to 100" for
            // whole-number limits.
            get { return String.Format("{0} to {1}", Min, Max); }
        }

        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                RaiseChangeEvent();
                RaisePropertyChanged("Count");
            }
        }

        public string Value
        {
            get
            {
                if (invalidValue == "")
                    return String.Format("{0}", Count);
                else
                    return invalidValue;
            }
            set
            {
                int countNew;
                // Example: "12" sets Count to 12 even if that is outside the limits. "1.5" or an
                // empty text fails to parse, sets Count to -1 and throws. The range is checked
                // only in IsValidValue.
                if (Int32.TryParse(value, out countNew))
                {
                    invalidValue = "";
                    Count = countNew;
                    RaisePropertyChanged("Value", true, true, true);
                }
                else
                {
                    invalidValue = value;
                    Count = -1;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("Invalid number found, please use values in the range " + Limits);
                }

            }
        }

        public string SetInstrument(GenericInstrument settings)
        {
            // Count is kept. The notifications make views re-read the limits and the count against
            // the new settings.
            BeginInit();
            Settings = settings;
            RaisePropertyChanged("Limits");
            RaisePropertyChanged("Min");
            RaisePropertyChanged("Max");
            RaisePropertyChanged("Count");
            RaisePropertyChanged("Value");
            EndInit();
            return "";
        }


        public void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override string ToString()
        {
            return "Repeat";
        }

        public override bool Changed()
        {
            return HasChanged | New;
        }

        public bool InRange(int value)
        {
            var max = Max;
            var min = Min;
            // Inclusive on both ends; the int is compared with the double limits.
            return (value >= min) && (value <= max);
        }

        public override bool IsValidValue(object value)
        {
            try
            {
                int v;
                // A non-string argument fails the cast and is caught, and a null string fails to
                // parse; both give false.
                if (Int32.TryParse((string)value, out v))
                {
                    return InRange(v);
                }
            }
            catch
            {
            }
            return false;
        }

        public Repeat Duplicate()
        {
            // The copy shares Settings and keeps Count, but not any rejected text.
            return new Repeat(Settings, Count);
        }
    }
}
