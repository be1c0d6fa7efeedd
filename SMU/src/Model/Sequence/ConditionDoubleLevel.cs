/*
 * Base for conditions that compare a measurement with two levels, a lower Number1 and an upper
 * Number2, in one unit. Text typed into Value1 or Value2 is parsed by StringToValue, which can
 * replace the condition's unit. Each accepted edit raises the change event and notifications for
 * the dependent display texts. Min and Max come from the voltage or current range, or from the
 * instrument settings for power and resistance. IsValidValue1 and IsValidValue2 add the ordering
 * rule Number1 <= Number2 to the plain range check.
 */
using Instrument;
using System;
using System.Text.Json;
using Utility;

namespace SMU.Model.Sequence
{
    public abstract class ConditionDoubleLevel : ConditionLevel
    {
        double number1;
        double number2;
        /// <summary>
        /// Holds the rejected text for level 2 so Value2 can echo it back; empty means Value2 shows
        /// the formatted number. Level 1 uses the inherited invalidValue for the same purpose.
        /// </summary>
        string invalidValue2 = "";
        internal CurrentRange currentRange;
        internal VoltageRange voltageRange;
        /// <summary>
        /// Passed to StringToValue by ref, so an accepted Value1 or Value2 in another unit replaces
        /// this field. That in turn changes UnitName, Min, Max and the formatting of both levels.
        /// </summary>
        internal IUnits units;

        public ConditionDoubleLevel(VoltageRange voltageRange, CurrentRange currentRange, IUnits units, GenericInstrument settings) : base(settings)
        {
            this.voltageRange = voltageRange;
            this.currentRange = currentRange;
            this.units = units;
        }

        public string UnitName { get => units.Unit; }

        /// <summary>
        /// Chosen by the current unit type: the range minimum for current and voltage, 0 for power,
        /// the settings' resistance minimum for resistance, and 0 for any other type. Power and
        /// resistance read Settings, so it must be non-null.
        /// </summary>
        public override double Min
        {
            get
            {
                return units.Type switch
                {
                    MeasurementType.Current => currentRange.GetMin(),
                    MeasurementType.Voltage => voltageRange.GetMin(),
                    MeasurementType.Power => 0,
                    MeasurementType.Resistance => Settings.Limits.MeasuredResistanceLimitMin,
                    _ => 0,
                };
            }
        }

        /// <summary>
        /// Mirrors Min: the range maximum for current and voltage, the settings' power limit for
        /// power, and its resistance maximum for resistance.
        /// </summary>
        public override double Max
        {
            get
            {
                return units.Type switch
                {
                    MeasurementType.Current => currentRange.GetMax(),
                    MeasurementType.Voltage => voltageRange.GetMax(),
                    MeasurementType.Power => Settings.Limits.PowerLimit,
                    MeasurementType.Resistance => Settings.Limits.MeasuredResistanceLimitMax,
                    _ => 0,
                };
            }
        }
        /// <summary>
        /// Hint text for level 1. The first line holds the active span; then comes the span of
        /// every quantity, each with the rule that level 1 may not exceed level 2. Trim drops the
        /// last line break. Settings must be set, since the power and resistance limits come from
        /// it.
        /// </summary>
        public string Limits
        {
            get
            {
                string sLimits = "Active: " + ActiveLimits + "\r\n" + "Limits:\r\n";
                double maxVoltage = voltageRange.GetMax();
                double minVoltage = voltageRange.GetMin();
                double maxCurrent = currentRange.GetMax();
                double minCurrent = currentRange.GetMin();
                double maxPower = Settings.Limits.PowerLimit;
                double minResistance = Settings.Limits.MeasuredResistanceLimitMin;
                double maxResistance = Settings.Limits.MeasuredResistanceLimitMax;
                sLimits += String.Format("{0}{2} to {1}{2} and <= Upper Limit\r\n", Helpers.ToEngineeringNotation(minVoltage, 2), Helpers.ToEngineeringNotation(maxVoltage, 2), voltageRange.Units.Unit);
                sLimits += String.Format("{0}{2} to {1}{2} and <= Upper Limit\r\n", Helpers.ToEngineeringNotation(minCurrent, 2), Helpers.ToEngineeringNotation(maxCurrent, 2), currentRange.Units.Unit);
                sLimits += String.Format("{0}{2} to {1}{2} and <= Upper Limit\r\n", 0 , Helpers.ToEngineeringNotation(maxPower, 2), "W");
                sLimits += String.Format("{0}{2} to {1}{2} and <= Upper Limit\r\n", Helpers.ToEngineeringNotation(minResistance, 2), Helpers.ToEngineeringNotation(maxResistance, 2), "Ohm");
                return sLimits.Trim();
            }
        }
        /// <summary>
        /// Same layout as Limits, but for level 2, built on ActiveLimits2 and the rule that level 2
        /// may not go below level 1.
        /// </summary>
        public string Limits2
        {
            get
            {
                string sLimits = "Active: " + ActiveLimits2 + "\r\n" + "Limits:\r\n";
                double maxVoltage = voltageRange.GetMax();
                double minVoltage = voltageRange.GetMin();
                double maxCurrent = currentRange.GetMax();
                double minCurrent = currentRange.GetMin();
                double maxPower = Settings.Limits.PowerLimit;
                double minResistance = Settings.Limits.MeasuredResistanceLimitMin;
                double maxResistance = Settings.Limits.MeasuredResistanceLimitMax;
                sLimits += String.Format("{0}{2} to {1}{2} and >= Lower Limit\r\n", Helpers.ToEngineeringNotation(minVoltage,2), Helpers.ToEngineeringNotation(maxVoltage, 2), voltageRange.Units.Unit);
                sLimits += String.Format("{0}{2} to {1}{2} and >= Lower Limit\r\n", Helpers.ToEngineeringNotation(minCurrent, 2), Helpers.ToEngineeringNotation(maxCurrent, 2), currentRange.Units.Unit);
                sLimits += String.Format("{0}{2} to {1}{2} and >= Lower Limit\r\n", 0, Helpers.ToEngineeringNotation(maxPower, 2), "W");
                sLimits += String.Format("{0}{2} to {1}{2} and >= Lower Limit\r\n", Helpers.ToEngineeringNotation(minResistance, 2), Helpers.ToEngineeringNotation(maxResistance, 2), "Ohm");
                return sLimits.Trim();
            }
        }
        /// <summary>
        /// Span allowed for level 1. It starts at the minimum for the unit's quantity and ends at
        /// that quantity's maximum, or at Value2 when Number2 lies below the maximum. On a 20 V
        /// range with Number2 at 5 V, the upper end becomes Value2's text followed by " (Level 2)".
        /// </summary>
        public string ActiveLimits
        {
            get
            {
                double maxVoltage = voltageRange.GetMax();
                double minVoltage = voltageRange.GetMin();
                double maxCurrent = currentRange.GetMax();
                double minCurrent = currentRange.GetMin();
                double maxPower = Settings.Limits.PowerLimit;
                double minPower = 0;
                double minResistance = Settings.Limits.MeasuredResistanceLimitMin;
                double maxResistance = Settings.Limits.MeasuredResistanceLimitMax;
                double outputRangeHigh = 0;
                string minValue = "";
                string maxValue = "";
                // Limits found here are limits of the voltage or current range. 
                // Limits requested by the user are checked when set.
                switch (units.Type)
                {
                    case MeasurementType.Voltage:
                        outputRangeHigh = maxVoltage;
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxVoltage, 2), voltageRange.Units.Unit);
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minVoltage, 2), voltageRange.Units.Unit);
                        break;
                    case MeasurementType.Current:
                        outputRangeHigh = maxCurrent;
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxCurrent, 2), currentRange.Units.Unit);
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minCurrent, 2), currentRange.Units.Unit);
                        break;
                    case MeasurementType.Power:
                        outputRangeHigh = maxPower;
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxPower, 2), "W");
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minPower, 2), "W");
                        break;
                    case MeasurementType.Resistance:
                        outputRangeHigh = maxResistance;
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxResistance, 2), "Ohm");
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minResistance, 2), "Ohm");
                        break;
                }
                // Checks number2 against the high value of the limits. 
                // Useful when considering low power conditions. 
                // e.g maximum power set as 50mW, but max voltage for 20V range is 200W.
                // Comparing the max value wouldn't take into account the maximum power already set.
                if (Number2 < outputRangeHigh)
                {
                    maxValue = Value2 + " (Level 2)";
                }

                return string.Format("{0} to {1}", minValue, maxValue);

            }
        }
        /// <summary>
        /// Counterpart of ActiveLimits for level 2. The lower end becomes Value1 followed by "
        /// (Level 1)" when Number1 is above the minimum, for example Number1 at 1 V on a range
        /// starting at 0 V.
        /// </summary>
        public string ActiveLimits2
        {
            get
            {
                double maxVoltage = voltageRange.GetMax();
                double minVoltage = voltageRange.GetMin();
                double maxCurrent = currentRange.GetMax();
                double minCurrent = currentRange.GetMin();
                double maxPower = Settings.Limits.PowerLimit;
                double minPower = 0;
                double maxResistance = Settings.Limits.MeasuredResistanceLimitMax;
                double minResistance = Settings.Limits.MeasuredResistanceLimitMin;
                double outputRangeLow = 0;
                string minValue = "";
                string maxValue = "";
                // Limits found here are limits of the voltage or current range. 
                // Limits requested by the user are checked when set.
                switch (units.Type)
                {
                    case MeasurementType.Voltage:
                        outputRangeLow = minVoltage;
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minVoltage, 2), voltageRange.Units.Unit);
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxVoltage, 2), voltageRange.Units.Unit);
                        break;
                    case MeasurementType.Current:
                        outputRangeLow = minCurrent;
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minCurrent, 2), currentRange.Units.Unit);
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxCurrent, 2), currentRange.Units.Unit);
                        break;
                    case MeasurementType.Power:
                        outputRangeLow = minPower;
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minPower, 2), "W");
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxPower, 2), "W");
                        break;
                    case MeasurementType.Resistance:
                        outputRangeLow = minResistance;
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minResistance, 2), "Ohm");
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxResistance, 2), "Ohm");
                        break;
                }
                // Checks number1 against the low value of the limits. 
                // Useful when considering low power conditions. 
                // e.g maximum power set as 50mW, but max voltage for 20V range is 200W.
                // Comparing the max value wouldn't take into account the maximum power already set.
                if (Number1 > outputRangeLow)
                {
                    minValue = Value1 + " (Level 1)";
                }

                return string.Format("{0} to {1}", minValue, maxValue);

            }
        }
        /// <summary>
        /// Sets level 1 without any range or ordering check. It announces every dependent property,
        /// including both Limits texts and both ActiveLimits texts.
        /// </summary>
        public double Number1 
        { 
            get { return number1; } 
            internal set 
            { 
                number1 = value;
                RaiseChangeEvent();
                RaisePropertyChanged("Value1");
                RaisePropertyChanged("Number1");
                RaisePropertyChanged("Value2");
                RaisePropertyChanged("Number2");
                RaisePropertyChanged("Limits");
                RaisePropertyChanged("Limits2");
                RaisePropertyChanged("ActiveLimits");
                RaisePropertyChanged("ActiveLimits2");
            }
        }
        public string Value1
        {
            get
            {
                // An empty invalidValue means the last edit parsed; otherwise the rejected text is
                // shown back as typed.
                if (invalidValue == "")
                {
                    return String.Format("{0}{1}", Helpers.ToEngineeringNotation(number1, 2), units.Unit);
                }
                return invalidValue;
            }
            set
            {
                double setNum = 0;
                try
                {
                    string asciiUnit = UnicodeToAsciiConverter.ConvertToAscii(value);
                    // The text is converted to ASCII first. On success the number is stored
                    // without checking it against Min, Max or Number2, and the unit is replaced by
                    // the parsed one. Level 2's displays are refreshed too, because they share
                    // that unit. Text such as "1.2.3V" fails the number parse without throwing, so
                    // the old value silently stays.
                    if (StringToValue(asciiUnit, ref units, ref setNum, ref invalidValue))
                    {
                        number1 = setNum;
                        RaiseChangeEvent();
                        RaisePropertyChanged("Value1");
                        RaisePropertyChanged("Number1");
                        RaisePropertyChanged("Value2");
                        RaisePropertyChanged("Number2");
                        RaisePropertyChanged("Limits");
                        RaisePropertyChanged("Limits2");
                        RaisePropertyChanged("ActiveLimits");
                        RaisePropertyChanged("ActiveLimits2", true);
                    }
                }
                catch
                {
                    // StringToValue has already stored the rejected text before throwing, so both
                    // values are re-announced to show it. The exception is then rethrown for the
                    // caller to report.
                    RaisePropertyChanged("Value1");
                    RaisePropertyChanged("Value2", true);
                    throw;
                }
            }
        }
        /// <summary>
        /// Sets level 2 without range or ordering checks and raises the change event.
        /// </summary>
        public double Number2 { 
            get { return number2; } 
            internal set 
            {
                number2 = value; 
                RaiseChangeEvent();
                RaisePropertyChanged("Number1");
                RaisePropertyChanged("Value1");
                RaisePropertyChanged("Number2");
                RaisePropertyChanged("Value2");
                RaisePropertyChanged("Limits");
            } 
        }
        public string Value2
        {
            get
            {
                if (invalidValue2 == "")
                {
                    return String.Format("{0}{1}", Helpers.ToEngineeringNotation(number2, 2), units.Unit);
                }
                return invalidValue2;
            }
            set
            {
                double setNum = 0;
                try
                {
                    string asciiUnit = UnicodeToAsciiConverter.ConvertToAscii(value);
                    // Same parsing as Value1, but rejected text goes into invalidValue2. A
                    // successful edit also changes the unit used to show level 1.
                    if (StringToValue(asciiUnit, ref units, ref setNum, ref invalidValue2))
                    {
                        number2 = setNum;
                        RaiseChangeEvent();
                        RaisePropertyChanged("Value1");
                        RaisePropertyChanged("Number1");
                        RaisePropertyChanged("Value2");
                        RaisePropertyChanged("Number2");
                        RaisePropertyChanged("Limits", true);
                    }
                }
                catch
                {
                    RaisePropertyChanged("Value1");
                    RaisePropertyChanged("Value2", true);
                    throw;
                }
            }
        }

        /// <summary>
        /// Shown when level 1 fails validation; it embeds the full Limits text, active span
        /// included.
        /// </summary>
        public string ErrorMessage1 { get => String.Format("Range Condition, please enter a value in the range: {0}", Limits); }

        /// <summary>
        /// Level 2 counterpart, built on Limits2.
        /// </summary>
        public string ErrorMessage2 { get => String.Format("Range Condition, please enter a value in the range: {0}", Limits2); }

        /// <summary>
        /// Stores the new settings through ConditionLevel, then announces the bounds and texts that
        /// read Settings.Limits, all between BeginInit and EndInit. The returned string is the base
        /// result, which is empty.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            string output = base.SetInstrument(settings);
            RaisePropertyChanged("Limits");
            RaisePropertyChanged("Limits2");
            RaisePropertyChanged("Max");
            RaisePropertyChanged("Min");
            RaisePropertyChanged("Value1");
            RaisePropertyChanged("Value2");
            RaisePropertyChanged("Settings");
            EndInit();
            return output;
        }

        /// <summary>
        /// Swaps the current range used by Min, Max and the limit texts; only Limits is announced.
        /// </summary>
        public override void SetCurrentRange(CurrentRange range)
        {
            currentRange = range;
            RaisePropertyChanged("Limits");
        }

        public override void SetVoltageRange(VoltageRange range)
        {
            voltageRange = range;
            RaisePropertyChanged("Limits");
        }
        /// <summary>
        /// Inclusive at both ends, judged against the bounds of whatever unit is in force at the
        /// time of the call.
        /// </summary>
        public bool InRange(double value)
        {
            return value >= Min && value <= Max;
        }

        public override void SetDIOConfig(DIOConfig dioConfig)
        {
        }

        /// <summary>
        /// Checks that the text parses and falls within Min and Max. The parsed unit sits in units
        /// while InRange runs, so "2A" on a voltage condition is measured against the current
        /// range. The finally block restores the condition's own unit whether the check passes,
        /// fails or throws. A non-string value or a parse error gives false.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            IUnits savedUnits = units;
            try
            {
                string invalidValue = "";
                string valueString = (string)value;
                double valueOut = 0;
                // Passes units by ref for the check, and the condition's unit is put back
                // afterwards.
                if (StringToValue(valueString, ref units, ref valueOut, ref invalidValue))
                {
                    if (InRange(valueOut))
                    {
                        return true;
                    }
                }
            }
            catch { }
            finally { units = savedUnits; }
            return false;
        }
        /// <summary>
        /// As IsValidValue, but level 1 must also not exceed the current Number2. With Number2 at 5
        /// V, "6V" is rejected even on a 20 V range.
        /// </summary>
        public bool IsValidValue1(object value)
        {
            IUnits savedUnits = units;
            try
            {
                string invalidValue = "";
                string valueString = (string)value;
                double valueOut = 0;
                if (StringToValue(valueString, ref units, ref valueOut, ref invalidValue))
                {
                    if (InRange(valueOut) && valueOut <= Number2)
                    {
                        return true;
                    }
                }
            }
            catch { }
            finally { units = savedUnits; }
            return false;
        }
        /// <summary>
        /// As IsValidValue, but level 2 must be at least the current Number1, so with Number1 at 1
        /// V, "0.5V" is rejected.
        /// </summary>
        public bool IsValidValue2(object value)
        {
            IUnits savedUnits = units;
            try
            {
                string invalidValue = "";
                string valueString = (string)value;
                double valueOut = 0;
                if (StringToValue(valueString, ref units, ref valueOut, ref invalidValue))
                {
                    if (InRange(valueOut) && valueOut >= Number1)
                    {
                        return true;
                    }
                }
            }
            catch { }
            finally { units = savedUnits; }
            return false;
        }
    }
}
