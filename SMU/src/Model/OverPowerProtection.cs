/*
 * Holds the over-power protection level in watts and a disabled flag, both set from text entries
 * such as "500mW" or "Disabled". The Value setter splits the text at its first letter into a
 * number and a unit, picks a multiplier from the unit prefix, and stores the scaled level through
 * the Power setter, which checks it against the instrument's OPPMin and OPPMax unless
 * acceptAllValues is set. A bad entry keeps the typed text in invalidValue so that Value echoes it
 * back, raises a change notice and throws. SetInstrument swaps the source of the limits and
 * re-notifies every dependent property between BeginInit and EndInit.
 */
using System;
using Utility;
using Instrument;

namespace SMU.Model
{
    // Implements logic for the OPP instrument command.
    public class OverPowerProtection : OverProtection, IIsValueValid
    {
        /// <summary>
        /// Holds the last accepted power in watts; an out-of-range entry leaves the previous value
        /// unchanged unless acceptAllValues is set.
        /// </summary>
        private double power;
        /// <summary>
        /// Created once in the constructor and used both for display and for matching the unit
        /// suffix of an entry.
        /// </summary>
        private Watt units;

        public OverPowerProtection(GenericInstrument settings, bool acceptAllValues) : base(settings, acceptAllValues)
        {
            units = new Watt();
        }

        public override double Min
        {
            get
            {
                return Settings.Limits.OPPMin;
            }
        }

        // The upper limit follows the instrument's power limit, in watts (W).
        public override double Max
        {
            get
            {
                return Settings.Limits.OPPMax;
            }
        }

        public double Power
        {
            get
            {
                return power;
            }

            private set
            {
                if (acceptAllValues || InRange(value))
                {
                    power = value;
                    // Any accepted power re-enables OPP, including one set through SetPower.
                    Disabled = false;
                    RaisePropertyChanged("Power", false, true, false);
                }
            }
        }

        public string Value
        {
            get
            {
                // An empty invalidValue means the last entry parsed; otherwise the rejected text
                // is returned exactly as typed.
                if (invalidValue == "")
                {
                    if (Disabled) return "Disabled";
                    return $"{Helpers.ToEngineeringNotation(Power, 2)}{Units}";
                }
                else
                    return invalidValue;
            }
            set
            {
                string input = UnicodeToAsciiConverter.ConvertToAscii(value);
                // Disabling leaves the stored power as it was, so Value shows "Disabled" until a
                // new level is accepted.
                if ((input.ToUpperInvariant() == "DISABLED") || (input.ToUpperInvariant() == "DIS"))
                {
                    invalidValue = "";
                    Disabled = true;
                    RaisePropertyChanged("Value", true, true, true);
                    return;
                }
                // The unit starts at the first letter, µ or W, so "500mW" splits into "500" and
                // "mW".
                string unitsSearch = "abcdefghijklmnopqrstuvwxyzµW";

                // A negative index means the text has no letter at all, as in "500"; an index of 0
                // means it starts with a letter, as in "W5", so there is no number.
                int index = input.IndexOfAny(unitsSearch.ToCharArray());
                string number, units;
                if (index < 0)
                {
                    invalidValue = value;
                    // Power = 0 goes through the setter, so it takes effect, and clears Disabled,
                    // only when acceptAllValues is set or 0 lies within OPPMin to OPPMax.
                    Power = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("No units found, please use W, mW");
                }
                else if (index == 0)
                {
                    invalidValue = value;
                    Power = 0;
                    RaisePropertyChanged("Value", true, true, true);
                    throw new Exception("No number found, please use values in the range " + Limits);
                }
                number = input.Substring(0, index).Trim();
                units = input.Substring(index).Trim();

                double PowerValue;
                IMultiplier multiplier;
                if (double.TryParse(number, out PowerValue))
                {
                    // The m, µ and u prefixed forms are compared case-sensitively; only the bare
                    // unit or its full name is matched ignoring case.
                    if (units == ("m" + Units.Unit))
                        multiplier = new Milli();
                    else if ((units == ("µ" + Units.Unit)) || (units == ("u" + Units.Unit)))
                        multiplier = new Micro();
                    // W or Watt
                    else if (string.Equals(units, Units.Unit, StringComparison.OrdinalIgnoreCase) || string.Equals(units, Units.Name, StringComparison.OrdinalIgnoreCase))
                        multiplier = new MultiplierNone();
                    else
                    {
                        invalidValue = value;
                        Power = 0;
                        RaisePropertyChanged("Value", true, true, true);
                        throw new Exception("Incorrect units found, please use W, mW, µW (or uW)");
                    }
                    invalidValue = "";
                    // Rounded to 6 decimals, as InRange does, so a level that scales onto a limit
                    // is not pushed past it by float error.
                    Power = Math.Round(PowerValue * multiplier.Value, 6);
                    RaisePropertyChanged("Value", true, true, true);
                }
                else
                {
                    invalidValue = value;
                    Power = 0;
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
                return $"OPP, please enter a value in the range: {Limits}";
            }
        }

        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Takes the same route as a text entry, so an out-of-range power is ignored unless
        /// acceptAllValues is set, and an accepted one clears Disabled.
        /// </summary>
        public void SetPower(double power)
        {
            Power = power;
        }

        public string SetInstrument(GenericInstrument settings)
        {
            // Only the settings object changes here; the stored power is not rechecked against the
            // new OPPMin and OPPMax.
            BeginInit();
            this.settings = settings;
            RaisePropertyChanged("Limits", false, true, false);
            RaisePropertyChanged("Max", false, true, false);
            RaisePropertyChanged("Min", false, true, false);
            RaisePropertyChanged("Value", false, true, false);
            RaisePropertyChanged("Power", false, true, false);
            EndInit();
            return "";
        }
    }
}
