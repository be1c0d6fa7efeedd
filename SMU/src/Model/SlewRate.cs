/*
 * Holds one slew-rate setting for a voltage, current, power or resistance mode, and converts
 * between its numeric rate and the text the user sees or types. The constructor records the
 * measurement type first. SetInstrument then reads Min and Max from the instrument's
 * per-microsecond limits. Only after that is Rate assigned, because the Rate setter checks values
 * against those bounds. The Value setter parses text into Rate and ValueType, RateToString formats
 * a rate back into text, and IsValidValue runs the same parse without storing anything. Every
 * change is announced through RaisePropertyChanged so bound views refresh.
 */
using System;

using Instrument;

using Utility;
using System.Collections.Generic;

namespace SMU.Model
{
    public class SlewRate : ModelBase, IIsValueValid
    {
        #region Fields
        private MeasurementType type;
        private IUnits units;
        /// <summary>
        /// The starting value of 1 never survives construction, because the constructor assigns
        /// Rate from Min and then from the per-type maximum.
        /// </summary>
        private double rate = 1;
        private double max;
        private double min;
        private SlewRateValueType valueType;
        private GenericInstrument settings;
        /// <summary>
        /// When true, the Rate setter stores any value and skips the Min..Max check. Mode classes
        /// in this code pass true.
        /// </summary>
        private bool acceptAllValues;
        /// <summary>
        /// Time unit used whenever Value, MinString and MaxString format the rate for display.
        /// </summary>
        private readonly TimeUnit LimitUnits = new Second();
        #endregion /Fields
        #region Constructor
        /// <summary>
        /// Order matters here. Type must be set before SetInstrument, because SetInstrument
        /// switches on the type field to choose which instrument limits become Min and Max.
        /// </summary>
        public SlewRate(MeasurementType type, GenericInstrument settings, bool acceptAllValues)
        {
            this.acceptAllValues = acceptAllValues;
            this.Type = type;
            this.SetInstrument(settings);
            this.Units = GetUnits(type);
            // This first assignment is overwritten by the switch below for the four listed types,
            // so a new slew rate starts at the instrument's maximum rate. Only an unlisted type
            // keeps Min.
            this.Rate = this.Min;

            switch (type)
            {
                case MeasurementType.Voltage:
                    // The instrument limit is given per microsecond. Dividing by MicroSecond's
                    // Multiplier puts it on the same scale as rates parsed from text, which are
                    // divided by their own TimeUnit's Multiplier.
                    this.Rate = settings.Limits.SlewRateVoltageMaxVoltPerMicroSeconds / new MicroSecond().Multiplier;
                    break;
                case MeasurementType.Current:
                    this.Rate = settings.Limits.SlewRateCurrentMaxAmpPerMicroSeconds / new MicroSecond().Multiplier;
                    break;
                case MeasurementType.Power:
                    this.Rate = settings.Limits.SlewRatePowerMaxWattPerMicroSeconds / new MicroSecond().Multiplier;
                    break;
                case MeasurementType.Resistance: /* Max voltage or current ? */
                    this.Rate = settings.Limits.SlewRateCurrentMaxAmpPerMicroSeconds / new MicroSecond().Multiplier;
                    break;
            }

            // Min and Max were set inside SetInstrument while initialisation was open, so they are
            // announced again here.
            this.RaisePropertyChanged("Max", false, true, false);
            this.RaisePropertyChanged("Min", false, true, false);
            this.RaisePropertyChanged("MaxString", false, true, false);
            this.RaisePropertyChanged("MinString", false, true, false);
        }
        #endregion /Constructor
        #region Properties
        public SlewRateValueType ValueType { get { return this.valueType; } }
        public override double Max { get { return this.max; } }
        public override double Min { get { return this.min; } }
        public string MinString { get { return RateToString(this.Type, this.Min, this.LimitUnits, GetUnits(this.type)); } }
        public string MaxString { get { return RateToString(this.Type, this.Max, this.LimitUnits, this.Units); } }
        public GenericInstrument Settings
        {
            get { return this.settings; }
        }
        public double Rate 
        { 
            
            get { return this.rate; }
            set
            {
                // The check includes both bounds, so Rate may equal Min or Max exactly. An
                // out-of-range value is dropped silently, with no notification, and the previous
                // rate stays.
                if (this.acceptAllValues || this.InRange(value))
                {
                    this.rate = value;
                    this.RaisePropertyChanged("Rate", false, true, false);
                }   
            }   
        }

        public string Value
        {
            
            get
            {
                // After a failed parse, invalidValue holds the raw text, and that text is shown
                // back unchanged. Otherwise the rate is formatted, and a "Min (...)" or "Max
                // (...)" label is added when the value was chosen by keyword.
                if (this.invalidValue == "")
                {
                    switch (this.ValueType)
                    {
                        case SlewRateValueType.Min:
                                return String.Format("Min ({0})", RateToString(this.Type, this.Rate, this.LimitUnits, this.Units));
                        case SlewRateValueType.Max:
                                return String.Format("Max ({0})", RateToString(this.Type, this.Rate, this.LimitUnits, this.Units));
                        case SlewRateValueType.Value:
                        default:
                                return RateToString(this.Type, this.Rate, this.LimitUnits, this.Units);
                    }
                }
                else
                {
                    return this.invalidValue;
                }                    
            }

            // Accepts "min", "max" (any case), or a number followed by a unit and a "/time"
            // suffix. On failure the raw text is kept, Rate is set to 0, and an exception carries
            // the message. A typed rate sets the Value type, so it replaces an earlier Min or Max.
            set
            {
                //Handle conversion of unicode values
                string s = UnicodeToAsciiConverter.ConvertToAscii(value).ToLower();

                // The input was converted to ASCII and lowercased, so "MAX", "Max" and "max" all
                // match. The rate is taken straight from the stored bound.
                if (s == "max")
                {
                    this.valueType = SlewRateValueType.Max;
                    // Clearing invalidValue makes the getter format the rate again instead of
                    // echoing an earlier bad entry.
                    this.invalidValue = "";
                    this.Rate = this.Max;
                }
                else if (s == "min")
                {
                    this.valueType = SlewRateValueType.Min;
                    this.invalidValue = "";
                    this.Rate = this.Min;
                }
                else
                {
                    // The index of the first letter splits the number from its unit. For "2.5
                    // ma/ms", idx is 4, the number part is "2.5" and the unit part is "ma/ms".
                    string units = "abcdefghijklmnopqustuvwxyzµ";

                    int idx = s.IndexOfAny(units.ToCharArray());

                    string s1;
                    string unit = "";

                    // This hint is used only in error messages and is chosen from the Units type.
                    switch (this.Units.Type)
                    {
                        case MeasurementType.Voltage:
                            unit = "V/..., mV/..., µV/... (or uV/...)";
                            break;
                        case MeasurementType.Current:
                            unit = "A/..., mA/..., µA/... (or uA/...), nA/...";
                            break;
                        case MeasurementType.Power:
                            unit = "W/..., mW/..., µW/... (or uW/...), nW/...";
                            break;
                        case MeasurementType.Resistance:
                            unit = "MOhm/..., kOhm/..., Ohm/...";
                            break;
                    }


                    // No letter was found, as in "5". The raw text is kept for display, Rate is
                    // set to 0 (subject to the Rate setter's range rule), Value is announced, and
                    // then the exception carries the hint.
                    if (idx < 0)
                    {
                        this.invalidValue = value;
                        this.Rate = 0;
                        this.RaisePropertyChanged("Value", true, true, true);
                        throw new Exception("No units found, please use "+ unit);
                    }
                    else if (idx == 0)
                    {
                        this.invalidValue = value;
                        this.Rate = 0;
                        this.RaisePropertyChanged("Value", true, true, true);
                        throw new Exception("No number found, please use values in the range " + this.Limits);
                    }
                    else
                    {
                        //The first portion of the string is the value
                        s1 = s.Substring(0, idx).Trim();

                        //Remaining characters should represent the units
                        string s2 = s.Substring(idx).Trim();


                        double dummy;
                        if (double.TryParse(s1, out dummy))
                        {
                            IMultiplier multiplier;

                            // The first segment is the prefixed unit and the second is the time
                            // unit. Any segments after the second are ignored.
                            string[] p1 = s2.Split('/');

                            switch (p1[0])
                            {
                                case "mv":
                                    multiplier = new Milli();
                                    break;
                                case "µv":
                                case "uv":
                                    multiplier = new Micro();
                                    break;
                                case "v":
                                    multiplier = new MultiplierNone();
                                    break;
                                case "ma":
                                    multiplier = new Milli();
                                    break;
                                case "µa":
                                case "ua":
                                    multiplier = new Micro();
                                    break;
                                case "na":
                                    multiplier = new Nano();
                                    break;
                                case "a":
                                    multiplier = new MultiplierNone();
                                    break;
                                // The text is lowercased, so "MOhm" arrives as "mohm" and maps to
                                // Mega. No milli-ohm spelling exists.
                                case "mohm":
                                    multiplier = new Mega();
                                    break;
                                case "kohm":
                                    multiplier = new Kilo();
                                    break;
                                case "ohm":
                                    multiplier = new MultiplierNone();
                                    break;
                                case "mw":
                                    multiplier = new Milli();
                                    break;
                                case "µw":
                                case "uw":
                                    multiplier = new Micro();
                                    break;
                                case "nw":
                                    multiplier = new Nano();
                                    break;
                                case "w":
                                    multiplier = new MultiplierNone();
                                    break;
                                default:
                                    this.invalidValue = value;
                                    this.Rate = 0;
                                    this.RaisePropertyChanged("Value", true, true, true);
                                    throw new Exception("Incorrect units found, please use "+ unit);
                            }

                            TimeUnit timeUnit;
                            // Without a '/' there is only one segment, so the time unit is missing
                            // and the entry is rejected.
                            if (p1.Length > 1)
                            {
                                switch (p1[1])
                                {
                                    case "ms":
                                        timeUnit= new MilliSecond();
                                        break;
                                    case "µs":
                                    case "us":
                                        timeUnit= new MicroSecond();
                                        break;
                                    case "s":
                                        timeUnit= new Second();
                                        break;
                                    default:
                                        this.invalidValue = value;
                                        this.Rate = 0;
                                        this.RaisePropertyChanged("Value", true, true, true);
                                        throw new Exception("Incorrect time units found, please use .../s, .../ms, .../µs (or .../us)");
                                }
                            }
                            else
                            {
                                this.invalidValue = value;
                                this.Rate = 0;
                                this.RaisePropertyChanged("Value", true, true, true);
                                throw new Exception("No time units found, please use .../s, .../ms, .../µs (or .../us)");
                            }

                            this.invalidValue = "";
                            // ValueType is set before Rate, so a typed number replaces an earlier
                            // Min or Max label even if the Rate setter then rejects the value as
                            // out of range.
                            this.valueType = SlewRateValueType.Value;

                            // For "10 mv/ms", dummy is 10, multiplier is Milli and timeUnit is
                            // MilliSecond, so Rate becomes 10 × Milli.Value /
                            // MilliSecond.Multiplier.
                            this.Rate = dummy * multiplier.Value / timeUnit.Multiplier;
                        }
                        else
                        {
                            this.invalidValue = value;
                            this.Rate = 0;
                            this.RaisePropertyChanged("Value", true, true, true);
                            throw new Exception("Invalid number found, please use values in the range " + this.Limits);
                        }
                    }
                }
                // Only the successful paths reach this line, because every failure path throws
                // first.
                this.RaisePropertyChanged("Value", true, true, true); // Value has also changed
            }
        }
        public MeasurementType Type 
        { 
            get { return this.type; }
            // The displayed Value depends on the type, so changing the type announces Value.
            private set { this.type = value; this.RaisePropertyChanged("Value", false, true, false); }
        }

        public IUnits Units 
        { 
            get { return this.units; }
            private set { this.units = value; this.RaisePropertyChanged("Units", false, true, false); }
        }
        /// <summary>
        /// Both bounds are formatted with Second as the time unit. The result appears in every
        /// parse error message and in ErrorMessage.
        /// </summary>
        public string Limits { get { return String.Format("{0} to {1} or Min or Max", RateToString(this.Type, this.Min, new Second(), this.Units), RateToString(this.Type, this.Max, new Second(), this.Units)); } }
        public string ErrorMessage { get { return String.Format("Slew Rate, please enter a value in the range: {0}", this.Limits); } }
        #endregion /Properties
        #region Methods
        /// <summary>
        /// Max and Min are rounded to 6 decimals after scaling, and an unlisted type falls back to
        /// the voltage limits. The current Rate is not re-checked against the new bounds, so it can
        /// end up outside them. The method returns an empty string in every case.
        /// </summary>
        public string SetInstrument(GenericInstrument settings)
        {
            // BeginInit and EndInit bracket the limit change so that the notifications below are
            // raised inside one initialisation block.
            this.BeginInit();

            this.settings = settings;

            switch (this.type)
            {
                case MeasurementType.Voltage:
                default:
                    this.max = Math.Round(settings.Limits.SlewRateVoltageMaxVoltPerMicroSeconds / new MicroSecond().Multiplier, 6);
                    this.min = Math.Round(settings.Limits.SlewRateVoltageMinVoltPerMicroSeconds / new MicroSecond().Multiplier, 6);
                    break;
                case MeasurementType.Current:
                    this.max = Math.Round(settings.Limits.SlewRateCurrentMaxAmpPerMicroSeconds / new MicroSecond().Multiplier, 6);
                    this.min = Math.Round(settings.Limits.SlewRateCurrentMinAmpPerMicroSeconds / new MicroSecond().Multiplier, 6);
                    break;
                case MeasurementType.Power:
                    this.max = Math.Round(settings.Limits.SlewRatePowerMaxWattPerMicroSeconds / new MicroSecond().Multiplier, 6);
                    this.min = Math.Round(settings.Limits.SlewRatePowerMinWattPerMicroSeconds / new MicroSecond().Multiplier, 6);
                    break;
                case MeasurementType.Resistance: /* Max voltage or current ? */
                    this.max = Math.Round(settings.Limits.SlewRateCurrentMaxAmpPerMicroSeconds / new MicroSecond().Multiplier, 6);
                    this.min = Math.Round(settings.Limits.SlewRateCurrentMinAmpPerMicroSeconds / new MicroSecond().Multiplier, 6);
                    break;
            }

            this.RaisePropertyChanged("Limits", false, true, false);
            this.RaisePropertyChanged("Min", false, true, false);
            this.RaisePropertyChanged("Max", false, true, false);
            this.RaisePropertyChanged("Value", false, true, false);
            // Detailed Information
            this.RaisePropertyChanged("Settings", false, true, false);

            this.EndInit();

            return "";
        }
        public void ResetHasChanged() { this.HasChanged = false; }
        /// <summary>
        /// Both ends are inclusive. Min equal to Max admits exactly one value.
        /// </summary>
        private bool InRange(double value)
        {
            double dv = value;
            double check1 = this.Min;
            double check2 = this.Max;
            return (dv >= check1 && dv <= check2);
        }
        public override string ToString()
        {
            return this.Value;
        }
        private static IUnits GetUnits(MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.Voltage:
                    return new VoltPerTime();
                case MeasurementType.Current:
                    return new AmpPerTime();
                case MeasurementType.Power:
                    return new WattPerTime();
                // Resistance mode uses the same per-time unit as current.
                case MeasurementType.Resistance: // Out of Range, return Amp Per Time because SC with Res sense therefore this is not directly requested
                    return new AmpPerTime(); 
                default:
                    return new VoltPerTime();
            }
        }

        /// <summary>
        /// Returns true when the value was modified since the last ResetHasChanged, or when the
        /// object is still marked New.
        /// </summary>
        public override bool Changed() { return this.HasChanged || this.New; }


        public static string RateToString(MeasurementType type, double Value, TimeUnit limitUnits, IUnits units)
        {
            return RateToString(type, Value, limitUnits, units, false);
        }

        /// <summary>
        /// GetEngineeringMultiplier picks a scale v for the value, and nv is the value times v,
        /// rounded to 4 decimals. When v matches limitUnits' multiplier, the base per-time unit is
        /// enough. Otherwise the multiplier whose value equals Second's multiplier times v (or its
        /// reciprocal, depending on which is larger and on inverse) names the per-time unit. Any
        /// failure falls through to the plain format at the end.
        /// </summary>
        public static string RateToString(MeasurementType type, double Value, TimeUnit limitUnits, IUnits units, bool inverse)
        {
            try
            {
                double v = Helpers.GetEngineeringMultiplier(Value);
                double nv = Value;

                nv = Math.Round(nv * v, 4);

                if (v == limitUnits.Multiplier)
                {
                    return String.Format("{0}{1}", Helpers.ToEngineeringNotation(nv,2), GetUnits(type).Unit);
                }
                else
                {
                    List<double> dList = Helpers.AllMultiplierValues();
                    List<IMultiplier> mList = Helpers.AllMultipliers();
                    ITimeUnit timeUnits = new Second();

                    // dList and mList are read in parallel: the position of the computed value in
                    // dList selects the matching IMultiplier in mList. If IndexOf returns -1,
                    // indexing mList throws, and the catch sends control to the fallback format.
                    if (dList.Contains(v) && dList.Contains(timeUnits.Multiplier))
                    {
                        if (timeUnits.Multiplier > v)
                        {
                            if (!inverse)
                            {
                                double d = timeUnits.Multiplier * v;
                                int i = dList.IndexOf(d);

                                // The cast to IRate throws if the unit type does not implement it,
                                // which also ends in the fallback.
                                return String.Format("{0}{1}",
                                    nv,
                                    ((IRate)GetUnits(type)).UnitPerTime(mList[i]));
                            }
                            else
                            {
                                double d = 1 / (timeUnits.Multiplier * v);
                                int i = dList.IndexOf(d);

                                return String.Format("{0}{1}",
                                    nv,
                                    ((IRate)GetUnits(type)).UnitPerTime(mList[i]));
                            }
                        }
                        else
                        {
                            if (!inverse)
                            {
                                double d = 1 / (timeUnits.Multiplier * v);
                                int i = dList.IndexOf(d);

                                return String.Format("{0}{1}",
                                    nv,
                                    ((IRate)GetUnits(type)).UnitPerTime(mList[i]));
                            }
                            else
                            {
                                double d = timeUnits.Multiplier * v;
                                int i = dList.IndexOf(d);

                                return String.Format("{0}{1}",
                                    nv,
                                    ((IRate)GetUnits(type)).UnitPerTime(mList[i]));
                            }
                        }
                    }
                }
            }
            catch { }

            // Fallback used when no scaled unit could be built: the raw value in engineering
            // notation, followed by the supplied units object.
            return String.Format("{0}{1}", Helpers.ToEngineeringNotation(Value, 2), units);
        }

        /// <summary>
        /// Runs the same parse as the Value setter but changes no state and ignores
        /// acceptAllValues. A non-string argument fails the cast and a null fails ToLower; both are
        /// caught and give false.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            try
            {
                string s = (string)value;
                string s2 = s.ToLower();

                string s3 = s.ToUpperInvariant();
                // This is a prefix test, so any text that starts with MAX or MIN, in any case,
                // passes.
                if (s3.StartsWith("MAX") || s3.StartsWith("MIN"))
                {
                    return true;
                }
                else
                {
                    string units = "abcdefghijklmnopqustuvwxyzµM";

                    int idx = s2.IndexOfAny(units.ToCharArray());

                    if (idx < 0)
                    {
                        return false;
                    }
                    else if (idx == 0)
                    {
                        return false;
                    }
                    else
                    {
                        string s21 = s2.Substring(0, idx).Trim(); // The first portion of the string is the value
                        string s22 = s2.Substring(idx).Trim();    // Remaining characters should represent the units
                        // This copy keeps the original case so that "M" (mega) and "m" (milli) can
                        // be told apart. The kilo test uses the lowercased p1 instead.
                        string s1 = s.Substring(idx).Trim();      // Remaining characters should represent the units

                        double dummy;
                        if (double.TryParse(s21, out dummy))
                        {
                            IMultiplier multiplier;

                            string[] p1 = s22.Split('/');
                            string[] p2 = s1.Split('/');

                            // The part of the unit's own symbol before '/' is the base that each
                            // prefix is joined to.
                            string[] u = this.units.Unit.Split('/');

                            if (p2[0] == "M" + u[0])
                            {
                                multiplier = new Mega();
                            }
                            else if (p1[0] == "k" + u[0])
                            {
                                multiplier = new Kilo();
                            }
                            else if (p2[0] == u[0])
                            {
                                multiplier = new MultiplierNone();
                            }
                            else if (p2[0] == "m" + u[0])
                            {
                                multiplier = new Milli();
                            }
                            else if (p2[0] == "µ" + u[0] || p2[0] == "u" + u[0])
                            {
                                multiplier = new Micro();
                            }
                            else if (p2[0] == u[0])
                            {
                                multiplier = new MultiplierNone();
                            }
                            else if (p2[0] == "n" + u[0])
                            {
                                multiplier = new Nano();
                            }
                            else
                            {
                                return false;
                            }

                            TimeUnit timeUnit;
                            // Text without a time segment falls through to false.
                            if (p1.Length > 1)
                            {
                                switch (p1[1])
                                {
                                    case "ms":
                                        timeUnit = new MilliSecond();
                                        break;
                                    case "µs":
                                    case "us":
                                        timeUnit = new MicroSecond();
                                        break;
                                    case "s":
                                        timeUnit = new Second();
                                        break;
                                    default:
                                        return false;
                                }

                                // The same scaling as the Value setter, so validity means the
                                // parsed rate lies within Min..Max inclusive.
                                dummy *= multiplier.Value / timeUnit.Multiplier;

                                if (this.InRange(dummy))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch {}
            return false;
        }
        #endregion /Methods
    }
}
