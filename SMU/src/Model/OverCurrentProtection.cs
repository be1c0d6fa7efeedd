/*
 * Holds an over-current protection limit and converts between user text and a current value. Text
 * written to Value is split at its first unit letter into a number and a suffix, the suffix picks
 * a multiplier, and the scaled result goes through the private Current setter, which stores it
 * only when acceptAllValues is set or InRange accepts it. Rejected text is kept in invalidValue so
 * Value echoes it back, and an exception describes the problem. Min and Max are read from the
 * instrument's limits, so SetInstrument re-announces every dependent property after swapping
 * settings.
 */
using System;
using Utility;
using Instrument;

namespace SMU.Model
{
    // Implements logic for the OCP instrument command.
    public class OverCurrentProtection : OverProtection, IIsValueValid
    {
        private double current;
        private Amp units;

        /// <summary>
        /// Only the unit object is created here; settings and acceptAllValues go to the base
        /// constructor, and current starts at zero.
        /// </summary>
        public OverCurrentProtection(GenericInstrument settings, bool acceptAllValues) : base(settings, acceptAllValues)
        {
            units = new Amp();
        }

        /// <summary>
        /// Read live from Settings.Limits, so the bound follows whatever SetInstrument installs.
        /// </summary>
        public override double Min
        {
            get
            {
                return Settings.Limits.OCPMin;
            }
        }

        // The upper limit of current range, currently in amps (A).
        public override double Max
        {
            get
            {
                return Settings.Limits.OCPMax;
            }
        }

        public double Current
        {
            get
            {
                return current;
            }

            private set
            {
                // When acceptAllValues is false, an out-of-range value is dropped without error,
                // leaving the previous current and the Disabled flag untouched; this also applies
                // to the zero written by Value's failure paths.
                if (acceptAllValues || InRange(value))
                {
                    current = value;
                    Disabled = false;
                    RaisePropertyChanged("Current", false, true, false);
                }
            }
        }

        public string Value
        {
            get
            {
                // A pending invalid entry wins over both the Disabled text and the formatted
                // number, so the typed text is shown until a valid entry or DISABLED clears it.
                if (invalidValue == "")
                {
                    if (Disabled) return "Disabled";
                    return $"{Helpers.ToEngineeringNotation(Current, 2)}{Units}";
                }
                else
                    return invalidValue;
            }
            set
            {
                string input = UnicodeToAsciiConverter.ConvertToAscii(value);
                // DISABLED or DIS in any case turns protection off; the stored current is left as
                // it was.
                if ((input.ToUpperInvariant() == "DISABLED") || (input.ToUpperInvariant() == "DIS"))
                {
                    invalidValue = "";
                    Disabled = true;
                    RaisePropertyChanged("Value", true, true, true);
                    return;
                }
                // Only lowercase letters, µ and capital A can end the number; other capitals
                // cannot, so 5MA splits into number 5M and unit A and then fails parsing.
                string unitsSearch = "abcdefghijklmnopqrstuvwxyzµA";

                int index = input.IndexOfAny(unitsSearch.ToCharArray());
                string number, units;
                // Example: 12.5 mA splits at index 5, the m, into 12.5 and mA; index 0 means the
                // text begins with a letter and has no number.
                if (index < 0)
                {
                    // The original, unconverted text is saved for echoing, and zero is pushed
                    // through Current before the exception so listeners see the failed state
                    // first.
                    invalidValue = value;
                    Current = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("No units found, please use A, mA");
                }
                else if (index == 0)
                {
                    invalidValue = value;
                    Current = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("No number found, please use values in the range " + Limits);
                }
                number = input.Substring(0, index).Trim();
                units = input.Substring(index).Trim();

                double CurrentValue;
                IMultiplier multiplier = new MultiplierNone();
                if (double.TryParse(number, out CurrentValue))
                {
                    // The m and µ/u prefix checks are case-sensitive, while the bare unit and name
                    // checks upper-case only the input before comparing.
                    if (units == ("m" + Units.Unit))
                        multiplier = new Milli();
                    //µA or uA, this is the normal entry.
                    else if ((units == ("µ" + Units.Unit)) || (units == ("u" + Units.Unit)))
                        multiplier = new Micro();
                    // A or Amp, only added for reading values
                    else if ((units.ToUpperInvariant() == Units.Unit) || (units.ToUpperInvariant() == Units.Name))
                        multiplier = new MultiplierNone();
                    else
                    {
                        invalidValue = value;
                        Current = 0;
                        RaisePropertyChanged("Value", true, true, true);
                        throw new Exception("Incorrect units found, please use A, mA, µA (or uA)");
                    }
                    // Clearing invalidValue before setting Current means that if the range check
                    // drops the value, the getter shows the previous current rather than the typed
                    // text.
                    invalidValue = "";
                    // Rounding to six decimal places trims floating-point noise from the
                    // multiplication, e.g. 0.00012345678 becomes 0.000123.
                    Current = Math.Round(CurrentValue * multiplier.Value, 6);
                    RaisePropertyChanged("Value", true, true, true);
                }
                else
                {
                    invalidValue = value;
                    Current = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("Incorrect number found, please use values in the range " + Limits);
                }
            }
        }

        public override IUnits Units
        {
            get { return units; }
        }

        public string ErrorMessage
        {
            get
            {
                return $"OCP, please enter a value in the range: {Limits}";
            }
        }

        public override string ToString()
        {
            return Value;
        }

        public void SetCurrent(double current)
        {
            Current = current;
        }

        public string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            // New settings change Min, Max and Limits, so each dependent property is re-announced;
            // the stored current is not rechecked against the new range, and the empty return
            // never varies.
            this.settings = settings;
            RaisePropertyChanged("Limits", false, true, false);
            RaisePropertyChanged("Max", false, true, false);
            RaisePropertyChanged("Min", false, true, false);
            RaisePropertyChanged("Value", false, true, false);
            RaisePropertyChanged("Current", false, true, false);
            EndInit();
            return "";
        }
    }
}
