/*
 * Holds a measurement period, either a count of power-line cycles or a time in seconds, and
 * converts it to and from text such as "10ms" or "1PLC". The Value setter splits the input at the
 * first unit letter, parses the number and scales time units to seconds, setting the PLC flag to
 * match. Bad input is kept as invalidValue for display, zeroes Number and throws. Min and Max
 * switch between PLC and time limits read from the instrument settings; SetInstrument replaces
 * those settings and re-announces the dependent properties. IsValidValue runs the same parsing
 * without side effects and adds the range check.
 */
using System;
using Instrument;
using Utility;

namespace SMU.Model {
    public class MeasurePeriod : ModelBase, IIsValueValid {
        private double number;
        private string extraInfo;
        private GenericInstrument settings;
        private string measureName;
        /// <summary>
        /// Stays true, so the Number setter stores any value and InRange is never consulted.
        /// </summary>
        private bool acceptAllValues = true;

        /// <summary>
        /// Defaults to Number 1 with PLC false, which Value renders as one second.
        /// </summary>
        public MeasurePeriod(GenericInstrument settings, string measureName, string extraInfo = "") {
            this.measureName = measureName;
            this.settings = settings;
            this.Number = 1;
            this.ExtraInfo = extraInfo;
        }

        public MeasurePeriod(double number, bool plc, GenericInstrument settings, string measureName, string extraInfo = "") {
            this.measureName = measureName;
            this.settings = settings;
            this.PLC = plc;
            this.Number = number;
            this.ExtraInfo = extraInfo;
        }

        /// <summary>
        /// Converts to seconds at once by scaling time with the unit's Multiplier, with PLC off.
        /// </summary>
        public MeasurePeriod(double time, TimeUnit units, GenericInstrument settings, string measureName, string extraInfo = "") {
            this.measureName = measureName;
            this.settings = settings;
            this.PLC = false;
            this.Number = time * units.Multiplier;
            this.ExtraInfo = extraInfo;
        }

        public GenericInstrument Settings {
            get => this.settings;
        }

        /// <summary>
        /// Limits appends ExtraInfo, so a change here also announces Limits.
        /// </summary>
        public string ExtraInfo {
            get => this.extraInfo;
            set {
                this.extraInfo = value;
                this.RaisePropertyChanged(nameof(Limits), false);
                this.RaisePropertyChanged(nameof(ExtraInfo));

            }
        }

        public bool PLC { get; set; }

        /// <summary>
        /// Follows the current PLC flag: PLC limits when counting cycles, time limits otherwise.
        /// </summary>
        public override double Min {
            get {
                if (this.PLC) {
                    return this.Settings.Limits.MeasurePeriodPLCMin;
                }
                return this.Settings.Limits.MeasurePeriodMin;

            }
        }

        public override double Max {
            get {
                if (this.PLC) {
                    return this.Settings.Limits.MeasurePeriodPLCMax;
                }
                return this.Settings.Limits.MeasurePeriodMax;

            }
        }

        /// <summary>
        /// These four accessors ignore PLC; the combined Limits text and IsValidValue use them.
        /// </summary>
        public double MinTime {
            get {
                return this.Settings.Limits.MeasurePeriodMin;
            }
        }

        public double MaxTime {
            get {
                return this.Settings.Limits.MeasurePeriodMax;
            }
        }

        public double MinPLC {
            get {
                return this.Settings.Limits.MeasurePeriodPLCMin;
            }
        }

        public double MaxPLC {
            get {
                return this.Settings.Limits.MeasurePeriodPLCMax;
            }
        }

        /// <summary>
        /// number of plc or seconds, 6 dp round.
        /// </summary>
        public double Number {
            // Read back rounded to 6 decimals, so 0.0000004 reads as 0 and 1.23456789 as 1.234568.
            get => Math.Round(this.number, 6);
            private set {
                if (this.acceptAllValues || this.InRange(value)) {
                    this.number = value;
                    this.RaisePropertyChanged(nameof(Number), false);
                }
            }
        }

        public string Limits {
            get {
                // Lists both the time range and the PLC range whatever the current mode.
                string limits = $"{Helpers.ToEngineeringNotation(this.MinTime, 2)}s to {Helpers.ToEngineeringNotation(this.MaxTime, 2)}s or {this.MinPLC} to {this.MaxPLC}PLC\r\nNote: Only integer PLC values have mains rejection.";
                if (this.ExtraInfo != "")
                    limits += "\r\n" + this.ExtraInfo;
                return limits;
            }
        }

        public string ErrorMessage {
            get => $"{this.measureName}, please enter a value in the range: {this.Limits}";
        }

        public string Value {
            get {
                // Formats Number as a PLC count or as seconds in engineering notation.
                if (this.invalidValue == "")
                    if (this.PLC) {
                        return $"{this.Number}PLC";
                    } else {
                        return $"{Helpers.ToEngineeringNotation(this.Number, 2)}s";
                    }
                return this.invalidValue;
            }
            set {
                // Any lowercase letter, µ, P, L or C marks where the unit starts, and the number
                // is everything before it. Because 'e' counts as a unit letter, exponent notation
                // such as 1e-3s splits at the e and fails as incorrect units.
                string validChars = "abcdefghijklmnopqrstuvwxyzµPLC";
                // Number and unit are taken from the converted text, while invalidValue keeps the
                // original input.
                string valueASCII = Utility.UnicodeToAsciiConverter.ConvertToAscii(value);
                int index = valueASCII.IndexOfAny(validChars.ToCharArray());
                // No unit letter at all, as in "10", is rejected.
                if (index < 0) {
                    this.invalidValue = value;
                    this.Number = 0;
                    this.RaisePropertyChanged(nameof(Value), true, true, true);
                    throw new System.Exception("No units found, please use s, ms, µs (or us) or PLC");
                }

                // A unit with nothing before it, as in "ms", means no number.
                if (index == 0) {
                    this.invalidValue = value;
                    this.Number = 0;
                    this.RaisePropertyChanged(nameof(Value), true, true, true);
                    throw new System.Exception("No number found, please use values in the range " + this.Limits);
                }

                string numberStr = valueASCII.Substring(0, index).Trim();
                string unit = valueASCII.Substring(index).Trim();
                if (double.TryParse(numberStr, out double num)) {
                    // PLC is stored as a bare count: "2PLC" gives Number 2 and PLC true.
                    if (unit == "PLC") {
                        this.invalidValue = "";
                        this.Number = num;

                        this.PLC = true;
                        this.RaisePropertyChanged(nameof(Value), true, true, true);
                        return;
                    } else {
                        // s, ms, msec, µs, us, µsec, usec
                        TimeUnit timeUnit;

                        // Example: "10 ms" splits into "10 " and "ms", is trimmed, and becomes 10
                        // times the MilliSecond multiplier in seconds.
                        if (unit == "ms" || unit == "msec")
                            timeUnit = new MilliSecond();
                        else if (unit == "µs" || unit == "us" || unit == "µsec" || unit == "usec")
                            timeUnit = new MicroSecond();
                        else if (unit == "s" || unit == "sec")
                            timeUnit = new Second();
                        else {
                            // Any other unit text, such as "min" in "5min", is rejected.
                            this.invalidValue = value;
                            this.Number = 0;
                            this.RaisePropertyChanged(nameof(Value), true, true, true);
                            throw new System.Exception("Incorrect units found, please use s, ms, µs (or us) or PLC");
                        }

                        this.PLC = false;
                        this.invalidValue = "";

                        this.Number = num * timeUnit.Multiplier;
                    }
                } else {
                    this.invalidValue = value;
                    this.Number = 0;
                    this.RaisePropertyChanged(nameof(Value), true, true, true);
                    throw new System.Exception("Invalid number found, please use values in the range " + this.Limits);
                }

                this.RaisePropertyChanged(nameof(Value), true, true, true);
            }
        }

        /// <summary>
        /// Min, Max, Limits and Value all read from settings, so each is announced again after the
        /// swap; the message is always empty.
        /// </summary>
        public string SetInstrument(GenericInstrument settings) {
            this.BeginInit();
            this.settings = settings;

            this.RaisePropertyChanged(nameof(Limits), false);
            this.RaisePropertyChanged(nameof(Max), false);
            this.RaisePropertyChanged(nameof(Min), false);
            this.RaisePropertyChanged(nameof(Value), false);

            this.EndInit();

            return "";
        }

        public void ResetHasChanged() {
            this.HasChanged = false;
        }

        /// <summary>
        /// Rounds to 6 decimals like the Number getter before the inclusive comparison.
        /// </summary>
        private bool InRange(double value) {
            double rndValue = Math.Round(value, 6);
            return rndValue >= this.Min && rndValue <= this.Max;
        }

        public override string ToString() {
            return this.Value;
        }

        public override bool Changed() {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value) {
            // Mirrors the Value setter's parsing but changes nothing; unlike the setter it skips
            // the ASCII conversion, and a non-string argument makes the cast throw.
            string valueStr = (string)value;
            string validChars = "abcdefghijklmnopqrstuvwxyzµPLC";
            int index = valueStr.IndexOfAny(validChars.ToCharArray());
            if (index < 0) {
                return false;
            }

            if (index == 0) {
                return false;
            }

            string validNumStr = valueStr.Substring(0, index).Trim();
            string unit = valueStr.Substring(index).Trim();
            if (double.TryParse(validNumStr, out double num)) {
                if (unit == "PLC") {
                    // PLC counts are checked against the PLC limits inclusively.
                    if (num >= this.MinPLC && num <= this.MaxPLC)
                        return true;
                    return false;
                } else {
                    // s, ms, msec, µs, us, µsec, usec
                    TimeUnit timeUnit;

                    if (unit == "ms" || unit == "msec")
                        timeUnit = new MilliSecond();
                    else if (unit == "µs" || unit == "us" || unit == "µsec" || unit == "usec")
                        timeUnit = new MicroSecond();
                    else if (unit == "s" || unit == "sec")
                        timeUnit = new Second();
                    else
                        return false;

                    // Seconds are rounded to 6 decimals, as in InRange, before the inclusive
                    // time-limit check.
                    double numSeconds = Math.Round(num * timeUnit.Multiplier, 6);

                    if (numSeconds >= this.MinTime && numSeconds <= this.MaxTime)
                        return true;
                    return false;
                }
            }
            return false;
        }
    }
}
