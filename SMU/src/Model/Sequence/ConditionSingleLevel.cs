/*
 * Base for conditions that compare a measurement with one level, Number, in a chosen unit. The
 * level can be set as a number, kept only when it lies within Min and Max, or as text through
 * Value. Value parses the text with StringToValue, which also replaces the condition's unit. Min
 * and Max come from the voltage or current range, or from the instrument settings for power and
 * resistance. Changes raise the change event and property notifications.
 */
using Instrument;
using System;

namespace SMU.Model.Sequence
{
    public abstract class ConditionSingleLevel : ConditionLevel
    {
        double number;
        internal CurrentRange currentRange;
        internal VoltageRange voltageRange;
        /// <summary>
        /// Written by the Value setter through StringToValue, so typing a value in another unit
        /// switches UnitName, Min, Max and the formatting of Number.
        /// </summary>
        internal IUnits units;

        public ConditionSingleLevel(VoltageRange voltageRange, CurrentRange currentRange, IUnits units, GenericInstrument settings) : base(settings)
        {
            this.voltageRange = voltageRange;
            this.currentRange = currentRange;
            this.units = units;
        }

        public string UnitName { get => units.Unit; }

        /// <summary>
        /// Picked by unit type: the range minimum for current and voltage, 0 for power, the
        /// settings' resistance minimum for resistance, and 0 otherwise. Power and resistance read
        /// Settings, so it must be set.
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
        /// The range maximum for current and voltage, the settings' power limit for power, and the
        /// resistance maximum for resistance, otherwise 0. With any other type Min and Max are both
        /// 0, so only 0 passes InRange.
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
        /// One line per quantity with its minimum and maximum, whatever the condition's own unit.
        /// The power line starts at a literal 0, and Trim removes the final line break.
        /// </summary>
        public string Limits
        {
            get
            {
                string sLimits = "";
                double maxVoltage = voltageRange.GetMax();
                double minVoltage = voltageRange.GetMin();
                double maxCurrent = currentRange.GetMax();
                double minCurrent = currentRange.GetMin();
                double maxPower = Settings.Limits.PowerLimit;
                double minResistance = Settings.Limits.MeasuredResistanceLimitMin;
                double maxResistance = Settings.Limits.MeasuredResistanceLimitMax;
                sLimits += string.Format("{0}{2} to {1}{2}\r\n", Helpers.ToEngineeringNotation(minVoltage,2), Helpers.ToEngineeringNotation(maxVoltage, 2), voltageRange.Units.Unit);
                sLimits += string.Format("{0}{2} to {1}{2}\r\n", Helpers.ToEngineeringNotation(minCurrent, 2), Helpers.ToEngineeringNotation(maxCurrent, 2), currentRange.Units.Unit);
                sLimits += string.Format("{0}{2} to {1}{2}\r\n", 0, Helpers.ToEngineeringNotation(maxPower, 2), "W");
                sLimits += string.Format("{0}{2} to {1}{2}\r\n", Helpers.ToEngineeringNotation(minResistance, 2), Helpers.ToEngineeringNotation(maxResistance,2), "Ohm");
                return sLimits.Trim();
            }
        }
        /// <summary>
        /// Only the span for the condition's own quantity, such as the voltage range's minimum to
        /// maximum. Any other unit type yields " to ".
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
                string minValue = "";
                string maxValue = "";
                // Limits found here are limits of the voltage or current range. 
                // Limits requested by the user are checked when set.
                switch (units.Type)
                {
                    case MeasurementType.Voltage:
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxVoltage,2), voltageRange.Units.Unit);
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minVoltage,2), voltageRange.Units.Unit);
                        break;
                    case MeasurementType.Current:
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxCurrent,2), currentRange.Units.Unit);
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minCurrent,2), currentRange.Units.Unit);
                        break;
                    case MeasurementType.Power:
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxPower,2), "W");
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minPower,2), "W");
                        break;
                    case MeasurementType.Resistance:
                        maxValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(maxResistance, 2), "Ohm");
                        minValue = string.Format("{0}{1}", Helpers.ToEngineeringNotation(minResistance, 2), "Ohm");
                        break;
                }

                return string.Format("{0} to {1}", minValue, maxValue);
            }
        }
        public double Number { 
            get { return number; } 
            internal set 
            {
                // Values outside Min and Max are dropped without notice or exception. For example,
                // a 25 V level on a range whose maximum is 20 V leaves Number unchanged.
                if (InRange(value))
                {
                    number = value;
                    RaisePropertyChanged("Number");
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("Limits");
                    RaiseChangeEvent();
                }
            } 
        }
        public override string Value
        {
            get
            {
                // An empty invalidValue means the last text parsed, so the number is shown with
                // the unit; otherwise the rejected text is shown back.
                if(invalidValue == "")
                {
                    return string.Format("{0}{1}", Helpers.ToEngineeringNotation(number,2), units.Unit);
                }
                return invalidValue;
            }
            set
            {
                double setNum = 0;
                try
                {
                    // The raw text goes straight to StringToValue, and the parsed number is stored
                    // without calling InRange. Text whose number part does not parse, such as
                    // "1.2.3V", returns false and leaves everything as it was.
                    if (StringToValue(value, ref units, ref setNum, ref invalidValue))
                    {
                        number = setNum;
                        RaiseChangeEvent();
                        RaisePropertyChanged("Number");
                        RaisePropertyChanged("Limits");
                        RaisePropertyChanged("Value", true);
                    }
                }
                catch
                {
                    // StringToValue has already stored the rejected text, so Value is re-announced
                    // to display it before the exception is rethrown to the caller.
                    RaisePropertyChanged("Value", true);
                    throw;
                }
            }
        }
        /// <summary>
        /// Stores the new settings through ConditionLevel, then announces the bounds and texts that
        /// depend on them, between BeginInit and EndInit. It returns the base result.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            string output = base.SetInstrument(settings);
            RaisePropertyChanged("Limits");
            RaisePropertyChanged("Max");
            RaisePropertyChanged("Min");
            RaisePropertyChanged("Value");
            EndInit();
            return output;
        }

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
        /// Inclusive at both ends, using the bounds of the current unit type.
        /// </summary>
        public bool InRange(double value)
        {
            return value >= Min && value <= Max;
        }

        public override void SetDIOConfig(DIOConfig dioConfig)
        {
        }

        /// <summary>
        /// Parses into a local unit so the condition's own unit stays untouched. The starting Volt
        /// is overwritten by the parse, but InRange still judges against the condition's unit type,
        /// so "2A" on a voltage condition is checked against the voltage range. A non-string input
        /// or a parse error gives false.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            try
            {
                string numberString = (string)value;
                string invalidValue = "";
                double numberOut = 0;
                IUnits unitsF = new Volt();
                if (StringToValue(numberString, ref unitsF, ref numberOut, ref invalidValue))
                {
                    if (InRange(numberOut))
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
