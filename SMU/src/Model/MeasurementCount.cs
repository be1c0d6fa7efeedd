using Instrument;
using System;
using Utility;

namespace SMU.Model
{
    /// <summary>
    /// Number of measurements to be performed
    /// </summary>
    public class MeasurementCount : ModelBase, IIsValueValid
    {
        /// <summary>
        /// infinite pulses
        /// </summary>
        private bool infinite;

        /// <summary>
        /// infinite pulses allowed
        /// </summary>
        private bool infiniteAllowed;

        /// <summary>
        /// maximum value
        /// </summary>
        private readonly int max;

        /// <summary>
        /// if all values are accepted
        /// </summary>
        private bool acceptAllValues = true;

        /// <summary>
        /// minimum value
        /// </summary>
        private readonly int min = 1;

        /// <summary>
        /// number of pulses
        /// </summary>
        private int number = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementCount"/> class.
        /// </summary>
        /// <param name="infiniteAllowed">if set to <c>true</c> [infinite allowed].</param>
        /// <param name="max">The maximum.</param>
        public MeasurementCount(bool infiniteAllowed, int max = 100000)
        {
            // This goes through the property, so when infinite is not allowed the Infinite flag is
            // cleared at once.
            InfiniteAllowed = infiniteAllowed;
            // max is readonly and fixed here, while min is always 1. With the defaults the valid
            // range is 1 to 100000.
            this.max = max;
            RaisePropertyChanged("Max");
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether [infinite].
        /// </summary>
        /// <value><c>true</c> if [infinite]; otherwise, <c>false</c>.</value>
        public bool Infinite
        {
            get
            {
                return infinite;
            }
            private set
            {
                // When infinite is not allowed, the setter silently ignores the assignment, so
                // Infinite stays false.
                if (InfiniteAllowed)
                {
                    infinite = value;
                    RaisePropertyChanged("Infinite");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [infinite allowed].
        /// </summary>
        /// <value><c>true</c> if [infinite allowed]; otherwise, <c>false</c>.</value>
        public bool InfiniteAllowed
        {
            get
            {
                return infiniteAllowed;
            }
            set
            {
                infiniteAllowed = value;
                // "InfiniteAllowed" is raised only when the value is turned off. Turning it on
                // sends no notification.
                if (value == false)
                {
                    infinite = false;
                    RaisePropertyChanged("Infinite");
                    RaisePropertyChanged("InfiniteAllowed");
                }
            }
        }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public override double Min
        {
            get
            {
                return min;
            }
        }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public override double Max
        {
            get
            {
                return max;
            }
        }

        /// <summary>
        /// Gets the number.
        /// </summary>
        /// <value>The number.</value>
        public int Number
        {
            get
            {
                return number;
            }
            private set
            {
                // acceptAllValues starts true and is never cleared in this class, so Number stores
                // any integer, including values out of range. Range checks happen only in
                // IsValidValue.
                if (acceptAllValues == true || InRange(value))
                {
                    // Setting a number always clears Infinite, so the count is either finite or
                    // infinite, never both.
                    Infinite = false;
                    number = value;
                    RaisePropertyChanged("Number");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        /// <exception cref="System.Exception">No number found, please enter</exception>
        public string Value
        {
            get
            {
                // While the last input failed to parse, the raw text is echoed back instead of the
                // stored number, so the user still sees what they typed.
                if (invalidValue == "")
                {
                    if (Infinite)
                    {
                        return "Infinite";
                    }
                    return Number.ToString();
                }
                return invalidValue;
            }
            set
            {
                // trim whitespace and make sure entry not 
                // localised (unlikely but could happen)
                string val = UnicodeToAsciiConverter.ConvertToAscii(value);
                // "INF" and "INFINITE" are both accepted regardless of case, matching
                // IsValidValue.
                if (val.ToUpperInvariant() == "INF" || val.ToUpperInvariant() == "INFINITE")
                {
                    // Infinite text is refused where infinite is not allowed.
                    if (InfiniteAllowed)
                    {
                        invalidValue = "";
                        Infinite = true;
                    }
                    else
                    {
                        invalidValue = value;
                        Number = -1;
                        RaisePropertyChanged("Value", true, true, true);
                        throw new Exception("Infinite not allowed, please enter: " + Limits);
                    }
                }
                else
                {
                    int result;
                    if (int.TryParse(val, out result))
                    {
                        invalidValue = "";
                        Infinite = false;
                        // Out-of-range integers are still stored, because acceptAllValues is true.
                        // For example, "0" sets Number to 0 with no error.
                        Number = result;
                    }
                    else
                    {
                        // Unparseable text is stored and Number becomes -1. The change is raised
                        // before the throw, so bindings show the bad text.
                        invalidValue = value;
                        Number = -1;
                        RaisePropertyChanged("Value", true, true, true);

                        // The message calls Value, which now returns the stored invalid text, so
                        // the exception echoes the input.
                        throw new Exception("No number found, please enter: "+ Limits + ", Value Set: "+Value);
                    }
                }
                RaisePropertyChanged("Value", true, true, true);
            }
        }

        /// <summary>
        /// Gets the limits.
        /// </summary>
        /// <value>The limits.</value>
        public string Limits
        {
            get
            {
                // With the defaults this gives "1 to 100000", plus " or Infinite (Inf)" when
                // infinite is allowed.
                string ret = string.Format("{0} to {1}", min, max);
                if (InfiniteAllowed)
                {
                    ret += " or Infinite (Inf)";
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get
            {
                return string.Format("Measurement Count, please enter a value in the range: {0}", Limits);
            }
        }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Resets the has changed.
        /// </summary>
        public void ResetHasChanged()
        {
            HasChanged = false;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Changeds this instance.
        /// </summary>
        /// <returns>True if changed</returns>
        public override bool Changed()
        {
            return HasChanged || New;
        }

        /// <summary>
        /// Check if value is in range
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>true or false</returns>
        public bool InRange(int value)
        {
            // Both ends are inclusive. For example, with the defaults 1 and 100000 pass, while 0
            // and 100001 fail.
            return (value < min || value > max) ? false : true;
        }

        /// <summary>
        /// Determines whether [is valid value] [the specified value].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if [is valid value] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsValidValue(object value)
        {
            try
            {
                // A non-string or null argument throws here. The catch turns that into false.
                string val = (string)value;
                // Unlike the Value setter, the text is not passed through the ASCII conversion
                // first.
                if (val.ToUpperInvariant() == "INF" || val.ToUpperInvariant() == "INFINITE")
                {
                    if (InfiniteAllowed)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                int number;
                if (int.TryParse(val, out number))
                {
                    return InRange(number);
                }
            }
            catch
            {
                
            }

            return false;
        }
        #endregion
    }
}
