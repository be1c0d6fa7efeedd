using System;
using Instrument;
using Utility;

namespace SMU.Model
{
    /// <summary>
    /// A count that shares the instrument's result buffer with another count, such as the number
    /// of sweep points and the number of sweeps: the buffer limit is the other count, so this
    /// count may be at most BufferSize / BufferLimit (and never more than CountMax).
    /// </summary>
    public class NumberCount : ModelBase, IIsValueValid
    {
        private GenericInstrument settings;

        /// <summary>
        /// infinite count
        /// </summary>
        private bool infinite;

        /// <summary>
        /// infinite count allowed
        /// </summary>
        private readonly bool infiniteAllowed;

        /// <summary>
        /// The other count sharing the buffer; 0 means there is none yet and only CountMax
        /// applies.
        /// </summary>
        private int bufferLimit;

        private int min;

        private int count;

        /// <summary>
        /// Always true, so Count stores any integer; the range is enforced only through
        /// IsValidValue.
        /// </summary>
        private bool acceptAllValues = true;

        private bool evenNumbersOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberCount"/> class.
        /// </summary>
        /// <param name="infiniteAllowed">if set to <c>true</c> "Infinite" may be entered.</param>
        /// <param name="settings">The instrument settings giving the count and buffer limits.</param>
        /// <param name="count">The starting count.</param>
        /// <param name="bufferLimit">The other count sharing the buffer, 0 for none.</param>
        /// <param name="evenNumbersOnly">if set to <c>true</c> only even counts are valid.</param>
        public NumberCount(bool infiniteAllowed, GenericInstrument settings, int count = 1, int bufferLimit = 0, bool evenNumbersOnly = false)
        {
            this.infiniteAllowed = infiniteAllowed;
            this.settings = settings;
            this.min = settings.Limits.CountMin;
            this.bufferLimit = bufferLimit;
            this.evenNumbersOnly = evenNumbersOnly;
            Count = count;
        }

        #region Properties

        public GenericInstrument Settings
        {
            get { return settings; }
        }

        public bool InfiniteAllowed
        {
            get { return infiniteAllowed; }
        }

        /// <summary>
        /// Set by entering "Infinite"; Count keeps the last number entered.
        /// </summary>
        public bool Infinite
        {
            get { return infinite; }
            private set
            {
                if (infiniteAllowed)
                {
                    infinite = value;
                    RaisePropertyChanged(nameof(Infinite), false);
                }
            }
        }

        public override double Min
        {
            get { return min; }
        }

        /// <summary>
        /// For example a buffer of 100000 points and a buffer limit of 50 give 2000.
        /// </summary>
        public override double Max
        {
            get
            {
                int max = Settings.Limits.CountMax;
                if (bufferLimit > 0)
                {
                    max = Math.Min(max, Settings.Limits.BufferSize / bufferLimit);
                }
                return max;
            }
        }

        public int Count
        {
            get { return count; }
            private set
            {
                if (acceptAllValues || InRange(value))
                {
                    count = value;
                    RaisePropertyChanged(nameof(Count), false);
                }
            }
        }

        public int BufferLimit
        {
            get { return bufferLimit; }
            set { SetBufferLimit(value); }
        }

        public bool EvenNumbersOnly
        {
            get { return evenNumbersOnly; }
            set
            {
                evenNumbersOnly = value;
                RaisePropertyChanged(nameof(Limits), false, true, true);
            }
        }

        public string Value
        {
            get
            {
                // While the last entry failed to parse, the text is shown back as typed.
                if (invalidValue == "")
                {
                    if (Infinite)
                    {
                        return "Infinite";
                    }
                    return Count.ToString();
                }
                return invalidValue;
            }
            set
            {
                string val = UnicodeToAsciiConverter.ConvertToAscii(value).Trim();
                if (val.ToUpperInvariant() == "INF" || val.ToUpperInvariant() == "INFINITE")
                {
                    // Infinite text is ignored where it is not allowed, keeping the previous
                    // count.
                    if (InfiniteAllowed)
                    {
                        invalidValue = "";
                        Infinite = true;
                    }
                }
                else if (int.TryParse(val, out int result))
                {
                    invalidValue = "";
                    Infinite = false;
                    Count = result;
                }
                else
                {
                    invalidValue = value;
                    RaisePropertyChanged(nameof(Value), true, true, true);
                    throw new Exception("No number found, please enter: " + Limits + ", Value Set: " + Value);
                }
                RaisePropertyChanged(nameof(Value), true, true, true);
            }
        }

        /// <summary>
        /// For example "2 to 100000", with ", even numbers only" and " or Infinite (Inf)" where
        /// they apply.
        /// </summary>
        public string Limits
        {
            get
            {
                string ret = $"{Min} to {Max}";
                if (EvenNumbersOnly)
                {
                    ret += ", even numbers only";
                }
                if (InfiniteAllowed)
                {
                    ret += " or Infinite (Inf)";
                }
                return ret;
            }
        }

        public string ErrorMessage
        {
            get { return $"Count, please enter a value in the range: {Limits}"; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Sets the other count sharing the buffer. Only the limits change, so the count itself is
        /// rechecked by validation, not here.
        /// </summary>
        public void SetBufferLimit(int value)
        {
            bufferLimit = value;
            RaisePropertyChanged(nameof(Max), false);
            RaisePropertyChanged(nameof(Limits), false, true, true);
        }

        public void SetMin(int value)
        {
            min = value;
            RaisePropertyChanged(nameof(Min), false);
            RaisePropertyChanged(nameof(Limits), false, true, true);
        }

        /// <summary>
        /// Only the settings object is swapped; the count is not rechecked against the new limits.
        /// </summary>
        public string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            this.settings = settings;
            RaisePropertyChanged(nameof(Limits), false);
            RaisePropertyChanged(nameof(Max), false);
            RaisePropertyChanged(nameof(Value), false);
            EndInit();
            return "";
        }

        public void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override string ToString()
        {
            return Value;
        }

        public override bool Changed()
        {
            return HasChanged || New;
        }

        /// <summary>
        /// Both ends are inclusive, and an odd count fails where only even numbers are allowed.
        /// </summary>
        public bool InRange(int value)
        {
            if (EvenNumbersOnly && value % 2 != 0)
            {
                return false;
            }
            return value >= Min && value <= Max;
        }

        /// <summary>
        /// Checks the text without changing state; value must be a string, anything else gives
        /// false.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            string val = value as string;
            if (val == null)
            {
                return false;
            }
            val = UnicodeToAsciiConverter.ConvertToAscii(val).Trim();
            if (val.ToUpperInvariant() == "INF" || val.ToUpperInvariant() == "INFINITE")
            {
                return InfiniteAllowed;
            }
            if (int.TryParse(val, out int number))
            {
                return InRange(number);
            }
            return false;
        }

        #endregion
    }
}
