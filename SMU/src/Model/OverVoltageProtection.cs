/*
 * Holds an over-voltage protection limit and parses user text such as a number with a volt or
 * millivolt suffix into a voltage. The Value setter splits the text at the first unit letter,
 * picks a multiplier from the suffix and hands the product to the private Voltage setter, which
 * keeps it only when acceptAllValues is set or InRange allows it. Failed entries are remembered
 * verbatim in invalidValue and reported by an exception, while DISABLED switches protection off.
 * Min and Max come from the instrument's limits, which SetInstrument replaces before re-announcing
 * the dependent properties.
 */
using System;
using Utility;
using Instrument;

namespace SMU.Model
{
    // Implements logic for the OVP instrument command.
    public class OverVoltageProtection : OverProtection, IIsValueValid
    {
        private double voltage;
        private Volt units;

        /// <summary>
        /// Creates only the unit object; current settings and acceptAllValues go to the base
        /// constructor, and voltage starts at zero.
        /// </summary>
        public OverVoltageProtection(GenericInstrument settings, bool acceptAllValues) : base(settings, acceptAllValues)
        {
            units = new Volt();
        }

        /// <summary>
        /// Read from Settings.Limits on each access, so it follows instrument changes made through
        /// SetInstrument.
        /// </summary>
        public override double Min
        {
            get
            {
                return Settings.Limits.OVPMin;
            }
        }

        // The upper limit of voltage range, currently in volts (V).
        public override double Max
        {
            get
            {
                return Settings.Limits.OVPMax;
            }
        }

        public double Voltage
        {
            get
            {
                return voltage;
            }

            private set
            {
                // Out-of-range values are ignored silently unless acceptAllValues is set, so
                // neither the voltage nor Disabled changes for them, including the zero written by
                // Value's error paths.
                if (acceptAllValues || InRange(value))
                {
                    voltage = value;
                    Disabled = false;
                    RaisePropertyChanged("Voltage", false, true, false);
                }
            }
        }

        public string Value
        {
            get
            {
                // Typed text that failed to parse is shown in preference to the Disabled state or
                // the formatted voltage.
                if (invalidValue == "")
                {
                    if (Disabled) return "Disabled";
                    return $"{Helpers.ToEngineeringNotation(Voltage, 2)}{Units}";
                }
                else
                    return invalidValue;
            }
            set
            {
                string input = UnicodeToAsciiConverter.ConvertToAscii(value);
                // Case-insensitive match on DISABLED or DIS; the stored voltage is kept unchanged.
                if ((input.ToUpperInvariant() == "DISABLED") || (input.ToUpperInvariant() == "DIS"))
                {
                    invalidValue = "";
                    Disabled = true;
                    RaisePropertyChanged("Value", true, true, true);
                    return;
                }
                // Capital V is the only uppercase letter that ends the number, so 5MV splits into
                // 5M and V, fails parsing and reports that no number was found.
                string unitsSearch = "abcdefghijklmnopqrstuvwxyzµV";

                int index = input.IndexOfAny(unitsSearch.ToCharArray());
                string number, units;
                // Example: 3.3V splits at index 3 into 3.3 and V; index 0 means the text starts
                // with a letter.
                if (index < 0)
                {
                    // The raw text, not the ASCII-converted one, is kept for display, and the zero
                    // and notification happen before throwing.
                    invalidValue = value;
                    Voltage = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("No units found, please use V or mV");
                }
                else if (index == 0)
                {
                    invalidValue = value;
                    Voltage = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("No number found, please use values in the range " + Limits);
                }
                number = input.Substring(0, index).Trim();
                units = input.Substring(index).Trim();

                double VoltageValue;
                // Left unassigned here because every branch below either assigns it or throws.
                IMultiplier multiplier;
                if (double.TryParse(number, out VoltageValue))
                {
                    //Milli should be checked before any other m search strings to ensure no false-positives.
                    if ((units == ("m" + Units.Unit)) || (units.ToUpperInvariant().StartsWith("MILLI")))
                    {
                        // Any suffix beginning with milli in any case, such as millivolts, lands
                        // here.
                        multiplier = new Milli();
                    }
                    //V or Volt, this is the normal entry.
                    else if ((units.ToUpperInvariant() == Units.Unit) || (units.ToUpperInvariant() == Units.Name))
                    {
                        multiplier = new MultiplierNone();
                    }
                    else
                    {
                        invalidValue = value;
                        Voltage = 0;
                        RaisePropertyChanged("Value", true, true, true);
                        throw new Exception("Incorrect units found, please use V or mV");
                    }
                    // The cleared invalidValue makes the getter show the previous voltage if the
                    // range check drops this one.
                    invalidValue = "";
                    // The product is stored without rounding, unlike the current model.
                    Voltage = VoltageValue * multiplier.Value;
                    RaisePropertyChanged("Value", true, true, true);
                }
                else
                {
                    invalidValue = value;
                    Voltage = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    // An unparsable number reuses the No number found message rather than a
                    // separate one.
                    throw new Exception("No number found, please use values in the range " + Limits);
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
                return $"OVP, please enter a value in the range: {Limits}";
            }
        }

        public override string ToString()
        {
            return Value;
        }

        public void SetVoltage(double voltage)
        {
            Voltage = voltage;
        }

        public string SetInstrument(GenericInstrument settings)
        {
            // Min, Max and Limits depend on the new settings, so each is re-announced along with
            // Value and Voltage; the stored voltage is not revalidated, and the returned string is
            // always empty.
            BeginInit();
            this.settings = settings;
            RaisePropertyChanged("Limits", false, true, false);
            RaisePropertyChanged("Max", false, true, false);
            RaisePropertyChanged("Min", false, true, false);
            RaisePropertyChanged("Value", false, true, false);
            RaisePropertyChanged("Voltage", false, true, false);
            EndInit();
            return "";
        }
    }
}
