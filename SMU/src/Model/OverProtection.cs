using System;
using Utility;
using Instrument;

namespace SMU.Model
{
    /// <summary>
    /// Common part of the OCP, OVP and OPP settings: the instrument limits, the disabled state and
    /// the check of an entered level such as "250mA" or "Disabled" against Min and Max.
    /// </summary>
    public abstract class OverProtection : ModelBase
    {
        internal GenericInstrument settings;

        /// <summary>
        /// When set, the level is stored without a range check; the range is then enforced only
        /// through IsValidValue.
        /// </summary>
        internal bool acceptAllValues;

        private bool disabled;

        public OverProtection(GenericInstrument settings, bool acceptAllValues)
        {
            this.settings = settings;
            this.acceptAllValues = acceptAllValues;
        }

        public GenericInstrument Settings
        {
            get { return settings; }
        }

        public abstract IUnits Units { get; }

        public bool Disabled
        {
            get
            {
                return disabled;
            }
            set
            {
                disabled = value;
                RaisePropertyChanged("Disabled", false, true, false);
            }
        }

        /// <summary>
        /// For example "10µA to 3.15A or Disabled".
        /// </summary>
        public string Limits
        {
            get
            {
                return $"{Helpers.ToEngineeringNotation(Min, 2)}{Units} to {Helpers.ToEngineeringNotation(Max, 2)}{Units} or Disabled";
            }
        }

        /// <summary>
        /// Both ends are inclusive; the value is rounded to 6 decimals first so a level on the
        /// boundary is not rejected by float error.
        /// </summary>
        public bool InRange(double value)
        {
            double rndValue = Math.Round(value, 6);
            return rndValue >= Min && rndValue <= Max;
        }

        public override bool Changed()
        {
            return HasChanged || New;
        }

        /// <summary>
        /// Checks an entry the way the Value setters read it, without changing state: "Disabled"
        /// (or "Dis"), or a number followed by the unit with an optional m, µ or u prefix, whose
        /// level must be in range. Anything else, including a non-string, gives false.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            string input = value as string;
            if (input == null)
            {
                return false;
            }
            input = UnicodeToAsciiConverter.ConvertToAscii(input).Trim();
            if ((input.ToUpperInvariant() == "DISABLED") || (input.ToUpperInvariant() == "DIS"))
            {
                return true;
            }

            string unitsSearch = "abcdefghijklmnopqrstuvwxyzµ" + Units.Unit;
            int index = input.IndexOfAny(unitsSearch.ToCharArray());
            if (index <= 0)
            {
                return false;
            }
            string number = input.Substring(0, index).Trim();
            string units = input.Substring(index).Trim();
            if (!double.TryParse(number, out double level))
            {
                return false;
            }

            double multiplier;
            if ((units == ("m" + Units.Unit)) || units.ToUpperInvariant().StartsWith("MILLI"))
                multiplier = new Milli().Value;
            else if ((units == ("µ" + Units.Unit)) || (units == ("u" + Units.Unit)))
                multiplier = new Micro().Value;
            else if (string.Equals(units, Units.Unit, StringComparison.OrdinalIgnoreCase) || string.Equals(units, Units.Name, StringComparison.OrdinalIgnoreCase))
                multiplier = new MultiplierNone().Value;
            else
                return false;

            return InRange(level * multiplier);
        }
    }
}
