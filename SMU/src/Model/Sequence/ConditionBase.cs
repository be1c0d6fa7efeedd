/*
 * Shared base for sequence conditions. It turns the generic change hook into the ConditionChanged
 * event, joins Name and Info for display, and parses user text such as "2.5mV" into a number and a
 * unit. Subclasses supply the names, value text, range and DIO hooks, duplication and instrument
 * binding. The level conditions call StringToValue from their value setters and validity checks.
 */
using Instrument;
using System;

namespace SMU.Model.Sequence
{
    public abstract class ConditionBase : ModelBase, ICondition
    {
        public event EventHandler ConditionChanged;
        /// <summary>
        /// Every RaiseChangeEvent call from a subclass setter reaches ConditionChanged listeners
        /// with empty event args.
        /// </summary>
        public override void RaiseChangeEvent()
        {
            ConditionChanged?.Invoke(this, EventArgs.Empty);
        }
        public string FullInfo { get{ return Name + ": " + Info; } }
        
        /// <summary>
        /// Defaults to null. Conditions tied to an instrument override it, and their Min, Max and
        /// Limits read its limits.
        /// </summary>
        public virtual GenericInstrument Settings { get { return null; } }
        public MeasurementType MeasurementType { get; private set; }

        public abstract string Info { get; }
        public abstract string Name { get; }
        public abstract string Value { get; set; }
        public abstract void ResetHasChanged();
        public abstract void SetCurrentRange(CurrentRange range);
        public abstract void SetVoltageRange(VoltageRange range);
        public abstract void SetDIOConfig(DIOConfig dioConfig);
        public abstract ICondition Duplicate();
        public abstract string SetInstrument(GenericInstrument settings);

        /// <summary>
        /// Splits the text at the first letter or µ. The part before must parse as a double; the
        /// unit is picked by the ending of the part after, and the multiplier by its prefix. On
        /// success it writes the parsed unit into units and the scaled number into value, and
        /// clears invalidValue. It throws, with invalidValue set to the input, when units are
        /// missing, unknown or wrongly prefixed. It returns false and leaves the outputs untouched
        /// when the number part does not parse.
        /// </summary>
        internal bool StringToValue(string stringValue, ref IUnits units, ref double value, ref string invalidValue)
        {
            string unitsAllowedText = "ABCDEFGHIJKLMNOPQRSTUVWXYZµabcdefghijklmnopqrstuvwxyz";
            int unitsIndex = stringValue.IndexOfAny(unitsAllowedText.ToCharArray());
            if (unitsIndex < 0)
            {
                invalidValue = stringValue;
                throw new Exception("No units found, please use V, A, Ohm, W");
            }
            if (unitsIndex == 0)
            {
                invalidValue = stringValue;
                throw new Exception("No number found, please enter a number with units.");
            }

            // For "2.5 mV" the split is at index 4, giving "2.5" and "mV". A number in exponent
            // form such as "1e3V" splits at the e instead and ends in the multiplier error.
            string stringNum = stringValue.Substring(0, unitsIndex).Trim();
            string unitsText = stringValue.Substring(unitsIndex).Trim();


            if (double.TryParse(stringNum, out double number))
            {
                // Unit
                if (unitsText.EndsWith('V'))
                {
                    units = new Volt();
                }
                else if (unitsText.EndsWith('A'))
                {
                    units = new Amp();
                }
                else if (unitsText.EndsWith('W'))
                {
                    units = new Watt();
                }
                else if (unitsText.EndsWith("Ohm") || unitsText.EndsWith("Ohms"))
                {
                    units = new Ohm();
                }
                else
                {
                    invalidValue = stringValue;
                    throw new Exception("Incorrect units found, please use V, A, Ohm, W");
                }
                IMultiplier mult;
                // Multiplier
                if (unitsText == "m" + units.Unit)
                {
                    mult = new Milli();
                }
                else if (unitsText == "µ" + units.Unit || unitsText == "u" + units.Unit)
                {
                    mult = new Micro();
                }
                else if (unitsText == "n" + units.Unit)
                {
                    mult = new Nano();
                }
                else if (unitsText == "k" + units.Unit)
                {
                    mult = new Kilo();
                }
                else if (unitsText == "M" + units.Unit)
                {
                    mult = new Mega();
                }
                else if (unitsText.ToUpperInvariant() == units.Unit.ToUpperInvariant() || unitsText.ToUpperInvariant() == units.Name.ToUpperInvariant())
                {
                    mult = new MultiplierNone();
                }
                else
                {
                    invalidValue = stringValue;
                    throw new Exception("Incorrect units found, please use V, A, Ohm, W. Allowed multipliers: n, µ, u, m, k, M");
                }
                invalidValue = "";

                value = number * mult.Value;
                return true;
            }
            return false;
        }
    }
}
