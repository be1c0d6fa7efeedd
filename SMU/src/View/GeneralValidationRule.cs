/*
 * Validates text typed into WPF bindings against numeric limits. Values may carry engineering
 * prefixes and units (volts, amps, ohms, watts, seconds, power-line cycles or per-time rates).
 * Validate reads the unit kind from Limits and hands the text to one parser; each parser turns the
 * text into a plain number and calls InRange. InRange checks zero, sign, Min/Max and, for unit
 * values, a PowerLimit built from Limits. Any failure produces a message from BuildErrorMessage,
 * and every outcome raises ValidationDone. A small extension class also strips the minimize and
 * maximize buttons from a WPF window through the Win32 window style.
 */
using SMU.ViewModel;
using SMU.Model;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SMU.View
{
    /// <summary>
    /// WPF validation rule driven entirely by the GeneralLimits in Limits, which must be set before
    /// the binding first validates. It also reports each result to view-model listeners through
    /// IViewModelUIRule.ValidationDone.
    /// </summary>
    public class GeneralValidationRule : ValidationRule, IViewModelUIRule
    {
        /// <summary>
        /// Starts true so the rule reads as valid before any text has been checked; Validate sets
        /// it false first and true only on an accepting path.
        /// </summary>
        private bool _isValid = true;
        private string bindingPath = "";
        /// <summary>
        /// Only failing validations store into this field; accepting paths return a fresh result
        /// without touching it.
        /// </summary>
        private ValidationResult result;
        #region Constructors
        public GeneralValidationRule()
        {
            // Makes WPF also run the rule when the source pushes a value into the target, so
            // initial and programmatic values are checked, not just user edits.
            ValidatesOnTargetUpdated = true;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Raised once per Validate call, on success and on failure, carrying the current _isValid
        /// flag and Result.
        /// </summary>
        public event ViewModelValidationHandler ValidationDone;
        #endregion

        #region Public Properties
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
        public string BindingPath
        {
            get { return bindingPath; }
            set { bindingPath = value; }
        }

        public ValidationResult Result { get => result; set => result = value; }

        /// <summary>
        /// Supplies every setting the rule reads: unit kind, Min/Max, allowed keyword, infinity,
        /// zero and sign rules, PLC range, power limit and channel mode.
        /// </summary>
        public GeneralLimits Limits { get; set; }

        /// <summary>
        /// Selects a value kind from Limits.Units, tries the matching parser, and returns success
        /// as soon as one accepts. Anything that throws inside the try, such as a non-string value
        /// or text with no unit letters, is swallowed and falls through to the failure message.
        /// Limits and Limits.Units are read before the try, so a missing Limits throws to the
        /// caller.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Reset first so listeners never see a stale true after a rejected value.
            _isValid = false;
            string powerMsg = "";
            List<IUnits> targetUnits = new List<IUnits>();
            string unitsText = "?";
            ValueType valueType;
            // Upper-casing makes the unit keyword case-insensitive. unitsText stays "?" for
            // ANYMEASUREMENT, the time kinds and the default, and BuildErrorMessage uses that "?"
            // to print a fixed generic range.
            switch (Limits.Units.ToUpperInvariant())
            {
                // Accepts any of the four electrical units; IsValidValue tries all of them and the
                // matched unit decides the power check.
                case "ANYMEASUREMENT":
                    targetUnits.Add(new Volt());
                    targetUnits.Add(new Amp());
                    targetUnits.Add(new Ohm());
                    targetUnits.Add(new Watt());
                    valueType = ValueType.NumberWithUnits;
                    break;
                case "VOLT":
                case "VOLTS":
                case "V":
                    targetUnits.Add(new Volt());
                    valueType = ValueType.NumberWithUnits;
                    unitsText = "V";
                    break;
                case "AMPS":
                case "AMP":
                case "A":
                    targetUnits.Add(new Amp());
                    valueType = ValueType.NumberWithUnits;
                    unitsText = "A";
                    break;
                case "OHMS":
                case "OHM":
                    targetUnits.Add(new Ohm());
                    valueType = ValueType.NumberWithUnits;
                    unitsText = "Ohm";
                    break;
                case "WATT":
                case "WATTS":
                case "W":
                    targetUnits.Add(new Watt());
                    valueType = ValueType.NumberWithUnits;
                    unitsText = "W";
                    break;
                // All time spellings, including PLC, share one branch; the typed suffix later
                // decides between seconds and power-line cycles.
                case "TIME":
                case "SEC":
                case "PLC":
                case "SECOND":
                case "SECONDS":
                case "S":
                    valueType = ValueType.Time;
                    break;
                // Rate kinds pass exactly one unit, which IsValidValueRate reads as
                // targetUnits[0].
                case "V/S":
                    targetUnits.Add(new VoltPerTime());
                    valueType = ValueType.Rate;
                    break;
                case "A/S":
                    targetUnits.Add(new AmpPerTime());
                    valueType = ValueType.Rate;
                    break;
                case "W/S":
                    targetUnits.Add(new WattPerTime());
                    valueType = ValueType.Rate;
                    break;
                // Unrecognised or empty unit keywords mean a bare number with no suffix.
                default:
                    valueType = ValueType.Number;
                    break;
            }
            try
            {
                string s = (string)value;
                // The configured keyword (compared case-insensitively) is accepted before any
                // parsing, so it passes even for kinds whose parser would reject letters.
                if (Limits.AllowedText != "")
                {
                    if (s.ToUpperInvariant() == Limits.AllowedText.ToUpperInvariant())
                    {
                        _isValid = true;
                        OnValidationDone();
                        return new ValidationResult(true, "");
                    }
                }
                if (valueType == ValueType.Rate)
                {
                    if (IsValidValueRate(value, targetUnits[0], ref powerMsg, ref unitsText))
                    {
                        _isValid = true;
                        OnValidationDone();
                        return new ValidationResult(true, "");
                    }
                }
                else if (valueType == ValueType.Time)
                {
                    // A trailing "PLC" in any case picks the PLC parser, but only when
                    // Limits.PLCAllowed. Otherwise the text goes to the seconds parser, which does
                    // not take a PLC suffix, so validation fails.
                    bool plcString = s.ToUpperInvariant().EndsWith("PLC");
                    if (plcString && Limits.PLCAllowed)
                    {
                        if (IsValidValuePLC(value, ref powerMsg, ref unitsText))
                        {
                            _isValid = true;
                            OnValidationDone();
                            return new ValidationResult(true, "");
                        }
                    }
                    else if (IsValidValueTime(value, ref powerMsg, ref unitsText))
                    {
                        _isValid = true;
                        OnValidationDone();
                        return new ValidationResult(true, "");
                    }
                }
                else if (valueType == ValueType.NumberWithUnits)
                {
                    if (IsValidValue(value, targetUnits, ref powerMsg, ref unitsText))
                    {
                        _isValid = true;
                        OnValidationDone();
                        return new ValidationResult(true, "");
                    }
                }
                else
                {
                    // Default kind: the whole text must parse as a double with no suffix.
                    if (IsValidNumber(value, ref powerMsg, ref unitsText))
                    {
                        _isValid = true;
                        OnValidationDone();
                        return new ValidationResult(true, "");
                    }
                }
            }
            catch
            {
            }

            // Reached when a parser returned false or something threw; powerMsg may still hold a
            // reason set by InRange before the failure.
            _isValid = false;

            string message = BuildErrorMessage(valueType, powerMsg, unitsText);
            result = new ValidationResult(false, message);
            OnValidationDone();
            return result;
        }

        /// <summary>
        /// Composes the user-facing failure text: an optional "ErrorName: " prefix, then the
        /// accepted range, then the alternatives (Inf, allowed keyword), then the power reason on
        /// its own line. Min and Max are formatted with two digits of engineering notation.
        /// </summary>
        private string BuildErrorMessage(ValueType valueType, string powerMsg, string unitsText)
        {
            string message = "";
            if (Limits.ErrorName != "")
            {
                message = $"{Limits.ErrorName}: ";
            }

            // Time messages can list a seconds range, a PLC range or both. For example, with Units
            // "PLC" and PLC allowed, only the PLC range is printed; with Units "S" and PLC
            // allowed, both are joined by " or ".
            if (valueType == ValueType.Time)
            {
                message += "Please enter a value in the range: ";

                if (Limits.Units != "PLC")
                {
                    message += $"{Helpers.ToEngineeringNotation(Limits.Min, 2)}s to {Helpers.ToEngineeringNotation(Limits.Max, 2)}s";
                }
                if (Limits.PLCAllowed && Limits.Units != "PLC")
                {
                    message += " or ";
                }
                if (Limits.PLCAllowed)
                {
                    message += $"{Limits.PLCMin}PLC to {Limits.PLCMax}PLC";
                    message += ", only integer PLC values have mains rejection.";
                }
            }
            else
            {
                // "?" comes from Validate for ANYMEASUREMENT, so one fixed sentence covering all
                // four units is shown instead of Limits.Min/Max.
                if (unitsText == "?")
                {
                    message += "Please enter a value in the range: -210V to 210V, -3.15A to 3.15A, 0W to 661.5W or 0Ohm to 10.5GOhm";
                }
                else
                {
                    message += $"Please enter a value in the range: {Helpers.ToEngineeringNotation(Limits.Min, 2)}{unitsText} to {Helpers.ToEngineeringNotation(Limits.Max, 2)}{unitsText}";
                }
                if (Limits.AllowInfinite)
                {
                    message += " or Inf/Infinite";
                }
                if (Limits.AllowedText != "")
                {
                    message += $" or {Limits.AllowedText}";
                }
            }

            // "Pass" and empty both mean the power check did not object, so only a real reason is
            // appended.
            if(powerMsg != "Pass" && powerMsg != "")
            {
                message += $"\r\nPower Limit: {powerMsg}";
            }

            return message;
        }

        /// <summary>
        /// Built fresh on every parse, so changes to Limits.PowerLimit or Limits.Mode take effect
        /// on the next validation.
        /// </summary>
        private PowerLimit GetPowerLimit()
        {
            return new PowerLimit(Limits.PowerLimit, Limits.Mode);
        }

        /// <summary>
        /// Splits the text at the first unit letter, parses the number before it, and matches the
        /// suffix against prefix+unit for each candidate unit. For example "2.5 mA" splits into
        /// "2.5" and "mA", which matches "m" plus the Amp symbol when that symbol is "A". The
        /// scaled number is then range- and power-checked. Throws when no unit letter is present,
        /// and Validate turns that into a failure.
        /// </summary>
        public bool IsValidValue(object value, List<IUnits> units, ref string powerMsg, ref string unitsText)
        {
            PowerLimit powerLimit = GetPowerLimit();
            string s = (string)value;
            string sup = s.ToUpperInvariant();
            if (Limits.AllowedText != "")
            {
                if (sup == Limits.AllowedText.ToUpperInvariant())
                {
                    return true;
                }
            }
            // "INF" or "INFINITE" in any case bypasses parsing when infinity is allowed.
            if (Limits.AllowInfinite)
            {
                if (sup == "INF" || sup == "INFINITE")
                {
                    return true;
                }
            }
            // Uppercase letters are limited to the prefix M and the unit initials, so the split
            // lands on the first prefix or unit character after the digits.
            string unitChars = "abcdefghijklmnopqrstuvwxyzµMVAWO";
            int unitsStart = s.IndexOfAny(unitChars.ToCharArray());
            if (unitsStart < 0) throw new Exception("No units found.");
            string valText = s.Substring(0, unitsStart).Trim();
            string u = s.Substring(unitsStart).Trim();
            IMultiplier mult = null;

            if (double.TryParse(valText, out double val))
            {
                // The matched unit is stored on powerLimit as TargetUnit, which PowerLimit.Check
                // needs to choose the right power formula.
                foreach (IUnits unit in units)
                {
                    if (u == "m" + unit.Unit)
                    {
                        powerLimit.TargetUnit = unit;
                        mult = new Milli();
                    }
                    else if (u == "µ" + unit.Unit || u == "u" + unit.Unit)
                    {
                        powerLimit.TargetUnit = unit;
                        mult = new Micro();
                    }
                    else if (u == "n" + unit.Unit || u == "n" + unit.Unit)
                    {
                        powerLimit.TargetUnit = unit;
                        mult = new Nano();
                    }
                    else if (u == "k" + unit.Unit || u == "k" + unit.Unit)
                    {
                        powerLimit.TargetUnit = unit;
                        mult = new Kilo();
                    }
                    else if (u == "M" + unit.Unit)
                    {
                        powerLimit.TargetUnit = unit;
                        mult = new Mega();
                    }
                    else if (u == unit.Unit || u == unit.Name)
                    {
                        powerLimit.TargetUnit = unit;
                        mult = new MultiplierNone();
                    }

                }

                // No candidate unit and prefix matched the suffix, so the text is rejected without
                // a range check and powerMsg stays empty.
                if (mult == null)
                {
                    return false;
                }
                else
                {
                    // Uses the typed unit's symbol in the error range text, which matters for
                    // ANYMEASUREMENT, where Validate left "?".
                    unitsText = powerLimit.TargetUnit.Unit;

                    if (Limits.Mode != CHNL_MODE.SEQUENCE)
                    {
                        switch (Limits.Mode)
                        {
                            case CHNL_MODE.CHNL_MODE_SV:
                                break;
                            case CHNL_MODE.CHNL_MODE_SC:
                                break;
                            case CHNL_MODE.CHNL_MODE_MV:
                                break;
                            case CHNL_MODE.CHNL_MODE_MC:
                                break;
                            case CHNL_MODE.CHNL_MODE_MR:
                                break;
                            case CHNL_MODE.CHNL_MODE_MHR:
                                break;
                            // In the LC, LR and LP modes a value in a fixed window of the matching
                            // unit returns true immediately, skipping Limits.Min/Max and the power
                            // check. For example, "2 A" in LC mode passes even if Limits.Max is
                            // lower. Values outside the window, or of another unit, still reach
                            // InRange below.
                            case CHNL_MODE.CHNL_MODE_LC:
                                if ((powerLimit.TargetUnit.GetType() == typeof(Amp)) // Amps
                                    && val * mult.Value >= 0.0 && val * mult.Value <= 3.15) // handle range 0-3.15
                                {
                                    return true;
                                }
                                break;
                            case CHNL_MODE.CHNL_MODE_LR:
                                if ((powerLimit.TargetUnit.GetType() == typeof(Ohm)) // Ohms
                                    && val * mult.Value > 0.1 && val * mult.Value <= 2.5e8) //Handle range > 0.1 to <= 2.5E8
                                {
                                    return true;
                                }
                                break;
                            case CHNL_MODE.CHNL_MODE_LP:
                                if ((powerLimit.TargetUnit.GetType() == typeof(Watt)) // Power in Watts
                                     && val * mult.Value >= 0.0 && val * mult.Value <= 26.25) // Handle range 0-26.25
                                {
                                    return true;
                                }
                                break;
                        }
                    }

                    // The power limit is passed only here; the time, PLC, rate and plain number
                    // parsers range-check without it.
                    if (InRange(val * mult.Value, ref powerMsg, powerLimit))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Parses a time in seconds with an optional prefix built on the Second unit's symbol; the
        /// bare word "sec" is also accepted as seconds. The scaled value is checked against
        /// Limits.Min/Max with no power check.
        /// </summary>
        public bool IsValidValueTime(object value, ref string powerMsg, ref string unitsText)
        {
            unitsText = Limits.Units;
            string s = (string)value;
            string sup = s.ToUpperInvariant();
            if (Limits.AllowedText != "")
            {
                if (sup == Limits.AllowedText.ToUpperInvariant())
                {
                    return true;
                }
            }
            if (Limits.AllowInfinite)
            {
                if (sup == "INF" || sup == "INFINITE")
                {
                    return true;
                }
            }
            // Lowercase letters plus µ and M only, so a suffix starting with another uppercase
            // letter (such as "PLC") finds no split and throws.
            string unitChars = "abcdefghijklmnopqrstuvwxyzµM";
            int unitsStart = s.IndexOfAny(unitChars.ToCharArray());
            if (unitsStart < 0) throw new Exception("No units found.");
            string valText = s.Substring(0, unitsStart).Trim();
            string u = s.Substring(unitsStart).Trim();
            IMultiplier mult;
            ITimeUnit timeUnit = new Second();
            if (double.TryParse(valText, out double val))
            {
                if (u == "m" + timeUnit.Unit)
                {
                    mult = new Milli();
                }
                else if (u == "µ" + timeUnit.Unit || u == "u" + timeUnit.Unit)
                {
                    mult = new Micro();
                }
                else if (u == "n" + timeUnit.Unit)
                {
                    mult = new Nano();
                }
                else if (u == "k" + timeUnit.Unit)
                {
                    mult = new Kilo();
                }
                else if (u == "M" + timeUnit.Unit)
                {
                    mult = new Mega();
                }
                else if (u == timeUnit.Unit || u == "sec")
                {
                    mult = new MultiplierNone();
                }
                else
                {
                    return false;
                }


                if (InRange(val * mult.Value, ref powerMsg))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses a count of power-line cycles with an optional lowercase prefix and checks the
        /// scaled count against Limits.Min/Max. Only the unprefixed suffix is case-insensitive;
        /// prefixed forms must be written exactly, such as "mPLC".
        /// </summary>
        public bool IsValidValuePLC(object value, ref string powerMsg, ref string unitsText)
        {
            unitsText = Limits.Units;
            string s = (string)value;
            string sup = s.ToUpperInvariant();
            if (Limits.AllowedText != "")
            {
                if (sup == Limits.AllowedText.ToUpperInvariant())
                {
                    return true;
                }
            }
            if (Limits.AllowInfinite)
            {
                if (sup == "INF" || sup == "INFINITE")
                {
                    return true;
                }
            }
            // P, L and C are listed so an uppercase "PLC" suffix is found.
            string unitChars = "abcdefghijklmnopqrstuvwxyzµPLC";
            int unitsStart = s.IndexOfAny(unitChars.ToCharArray());
            if (unitsStart < 0) throw new Exception("No units found.");
            string valText = s.Substring(0, unitsStart).Trim();
            string u = s.Substring(unitsStart).Trim();
            IMultiplier mult;
            if (double.TryParse(valText, out double val))
            {
                if (u == "mPLC")
                {
                    mult = new Milli();
                }
                else if (u == "µPLC" || u == "uPLC")
                {
                    mult = new Micro();
                }
                else if (u == "nPLC")
                {
                    mult = new Nano();
                }
                else if (u == "kPLC")
                {
                    mult = new Kilo();
                }
                else if (u.ToUpperInvariant() == "PLC")
                {
                    mult = new MultiplierNone();
                }
                else
                {
                    return false;
                }


                if (InRange(val * mult.Value, ref powerMsg))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses a rate such as "5 V/ms" into units per second. The part before '/' must be the
        /// rate unit's base symbol with an optional prefix; the part after must be s, ms, µs or us.
        /// A rate typed without '/' is rejected.
        /// </summary>
        public bool IsValidValueRate(object value, IUnits units, ref string powerMsg, ref string unitsText)
        {
            unitsText = Limits.Units;
            string prevS = (string)value;
            // The lowercase copy is used for splitting and the time part, so "MS" and "ms" both
            // work. The original-case copy (tempU) keeps the value prefix, so "M" (mega) and "m"
            // (milli) stay distinct.
            string s = prevS.ToLower();
            string sup = prevS.ToUpperInvariant();
            if (Limits.AllowedText != "")
            {
                if (sup == Limits.AllowedText.ToUpperInvariant())
                {
                    return true;
                }
            }
            if (Limits.AllowInfinite)
            {
                if (sup == "INF" || sup == "INFINITE")
                {
                    return true;
                }
            }
            string unitChars = "abcdefghijklmnopqustuvwxyzµM";
            int unitsStart = s.IndexOfAny(unitChars.ToCharArray());
            if (unitsStart < 0) throw new Exception("No units found.");
            string valText = s.Substring(0, unitsStart).Trim();
            string u = s.Substring(unitsStart).Trim();
            string tempU = prevS.Substring(unitsStart).Trim();
            IMultiplier valueMult;
            TimeUnit timeUnit;

            if (double.TryParse(valText, out double val))
            {
                // unitsValue[0] is the base symbol before the slash in the target unit's own
                // symbol; only that part is compared with the typed prefix+unit.
                string[] valueParts = u.Split('/');
                string[] value2 = tempU.Split('/');
                string[] unitsValue = units.Unit.Split('/');
                if (value2[0] == "M" + unitsValue[0])
                {
                    valueMult = new Mega();
                }
                else if (value2[0] == "k" + unitsValue[0])
                {
                    valueMult = new Kilo();
                }
                else if (value2[0] == unitsValue[0])
                {
                    valueMult = new MultiplierNone();
                }
                else if (value2[0] == "m" + unitsValue[0])
                {
                    valueMult = new Milli();
                }
                else if (value2[0] == "µ" + unitsValue[0] || value2[0] == "u" + unitsValue[0])
                {
                    valueMult = new Micro();
                }
                else if (value2[0] == unitsValue[0])
                {
                    valueMult = new MultiplierNone();
                }
                else if (value2[0] == "n" + unitsValue[0])
                {
                    valueMult = new Nano();
                }
                else
                {
                    return false;
                }

                if (valueParts.Length > 1)
                {
                    if (valueParts[1] == "ms")
                    {
                        timeUnit = new MilliSecond();
                    }
                    else if (valueParts[1] == "µs" || valueParts[1] == "us")
                    {
                        timeUnit = new MicroSecond();
                    }
                    else if (valueParts[1] == "s")
                    {
                        timeUnit = new Second();
                    }
                    else
                    {
                        return false;
                    }
                    // Scales to units per second: the value prefix multiplies and the time unit
                    // divides. For example, "5 mV/ms" with Milli worth 0.001 and a millisecond
                    // multiplier of 0.001 gives 5 × 0.001 / 0.001 = 5 per second.
                    val *= valueMult.Value / timeUnit.Multiplier;
                    if (InRange(val, ref powerMsg))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Plain number path: the whole text, with no suffix, must parse as a double in the current
        /// culture; unitsText is cleared so the error range prints without units.
        /// </summary>
        public bool IsValidNumber(object value, ref string powerMsg, ref string unitsText)
        {
            unitsText = "";
            string s = (string)value;
            string sup = s.ToUpperInvariant();
            if (Limits.AllowedText != "")
            {
                if (sup == Limits.AllowedText.ToUpperInvariant())
                {
                    return true;
                }
            }
            if (Limits.AllowInfinite)
            {
                if (sup == "INF" || sup == "INFINITE")
                {
                    return true;
                }
            }
            if (double.TryParse(s, out double val))
            {
                if (InRange(val, ref powerMsg))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the checks in order: zero when not allowed, non-positive when PositiveOnly, then
        /// the power limit if one is valid, then Min/Max. A value inside Min/Max still fails when
        /// the power check does not return "Pass", and powerMsg is filled even when the range check
        /// then fails.
        /// </summary>
        private bool InRange(double value, ref string powerMsg, PowerLimit powerLimit = null)
        {
            if (!Limits.AllowZero && value == 0)
            {
                return false;
            }
            if (Limits.PositiveOnly && value <= 0)
            {
                return false;
            }
            bool result = true;
            if(powerLimit != null && powerLimit.Valid)
            {
                powerMsg = powerLimit.Check(value);
                result = (powerMsg == "Pass");
            }
            // Rounding to six decimal places absorbs floating-point error from the prefix scaling.
            // For example, 0.1 parsed as "100 m" may not equal 0.1 exactly, but it rounds to 0.1
            // and matches a Max of 0.1.
            double rValue = Math.Round(value, 6);
            if (rValue >= Limits.Min && rValue <= Limits.Max)
            {
                return result;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends Result, which is only assigned by a failed validation, so a success after a
        /// failure still carries the earlier failure result alongside IsValid true.
        /// </summary>
        private void OnValidationDone()
        {
            ValidationDone?.Invoke(this, new ViewModelUIValidationEventArgs(_isValid, Result));
        }
        #endregion
    }
    /// <summary>
    /// Parses a compliance or limit string such as "100 mA" into a unit and scaled value. It then
    /// judges whether a source value combined with that limit stays under SMUConstants.PowerLimit.
    /// </summary>
    public class PowerLimit
    {
        /// <summary>
        /// Channel mode; SEQUENCE and MHR select different wording for the 21 V / 0.5 A messages in
        /// Check.
        /// </summary>
        private CHNL_MODE mode;

        /// <summary>
        /// Uses the same suffix splitting and unit matching as IsValidValue. Valid becomes true
        /// only when the number parses and the suffix matches one of the four units; an empty
        /// string or text without unit letters leaves Valid false, and InRange then skips the power
        /// check.
        /// </summary>
        public PowerLimit(string LimitString, CHNL_MODE mode)
        {
            this.mode = mode;
            this.LimitUnit = null;
            this.Valid = false;
            if (LimitString != "")
            {
                string unitChars = "abcdefghijklmnopqrstuvwxyzµMVAWO";
                int unitsStart = LimitString.IndexOfAny(unitChars.ToCharArray());
                if (unitsStart < 0) return;
                string valText = LimitString.Substring(0, unitsStart).Trim();
                string u = LimitString.Substring(unitsStart).Trim();
                List<IUnits> units = new List<IUnits>();
                units.Add(new Volt());
                units.Add(new Amp());
                units.Add(new Watt());
                units.Add(new Ohm());
                IMultiplier mult = null;

                if (double.TryParse(valText, out double val))
                {
                    foreach (IUnits unit in units)
                    {
                        if (u == "m" + unit.Unit)
                        {
                            this.LimitUnit = unit;
                            mult = new Milli();
                        }
                        else if (u == "µ" + unit.Unit || u == "u" + unit.Unit)
                        {
                            this.LimitUnit = unit;
                            mult = new Micro();
                        }
                        else if (u == "n" + unit.Unit || u == "n" + unit.Unit)
                        {
                            this.LimitUnit = unit;
                            mult = new Nano();
                        }
                        else if (u == "k" + unit.Unit || u == "k" + unit.Unit)
                        {
                            this.LimitUnit = unit;
                            mult = new Kilo();
                        }
                        else if (u == "M" + unit.Unit)
                        {
                            this.LimitUnit = unit;
                            mult = new Mega();
                        }
                        else if (u == unit.Unit || u == unit.Name)
                        {
                            this.LimitUnit = unit;
                            mult = new MultiplierNone();
                        }
                    }

                    if(mult != null && LimitUnit != null) {
                        this.Valid = true;
                        this.LimitValue = val * mult.Value;
                    }
                }
            }
        }

        /// <summary>
        /// False means no usable limit was parsed, and callers are expected to skip Check.
        /// </summary>
        public bool Valid { get; private set; }
        public IUnits LimitUnit { get; private set; }

        /// <summary>
        /// Set by the caller to the unit of the value being checked; Check returns an error string
        /// while it is null.
        /// </summary>
        public IUnits TargetUnit { get; set; }   

        /// <summary>
        /// Limit in base units after applying the prefix, such as 0.1 for "100 mA" when Milli is
        /// worth 0.001.
        /// </summary>
        public double LimitValue { get; private set; }

        /// <summary>
        /// Returns "Pass" when the combination is within the power budget; any other string is a
        /// reason shown to the user after "Power Limit: ". The formula depends on the value and
        /// limit units. Volts with amps multiply, volts with ohms give V²/R, and amps with ohms
        /// give I²R. Pairs that cannot form a power, such as volts with volts, return explanatory
        /// text instead.
        /// </summary>
        public string Check(double value)
        {
            // Only the magnitude matters, so negative sources are judged the same as positive
            // ones.
            value = Math.Abs(value);
            if(LimitUnit == null)
            {
                return "Limit has no units";
            }
            if(TargetUnit == null)
            {
                return "Value has no units";
            }
            switch (TargetUnit.Name)
            {
                case "Volt":
                    switch (LimitUnit.Name)
                    {
                        case "Volt":
                            return "Value and limit units are both Volts";
                        case "Amp":
                            if (LimitValue * value < SMUConstants.PowerLimit)
                            {
                                // Even under the power budget, more than 21 V is refused when the
                                // current limit exceeds 0.5 A. The mode only changes which side
                                // the message calls the source and which the limit.
                                if((mode == CHNL_MODE.SEQUENCE || mode == CHNL_MODE.CHNL_MODE_MHR) && value > 21 && LimitValue > 0.5)
                                {
                                    return "21V source max on > 0.5A limit";
                                }
                                else if (mode != CHNL_MODE.SEQUENCE && mode != CHNL_MODE.CHNL_MODE_MHR && value > 21 && LimitValue > 0.5)
                                {
                                    return "21V max on > 0.5A source";
                                }

                                return "Pass";
                            }
                            else
                            {
                                return $"{value}V * {LimitValue}A > Power Limit {SMUConstants.PowerLimit}W";
                            }
                        case "Watt":
                            return "Incorrect Units (Value:Volts,Limit:Watts)";
                        case "Ohm":
                            // Current implied by the value across the limiting resistance;
                            // multiplied by the voltage it gives V²/R. For example, 10 V over 100
                            // Ohm gives 0.1 A and 1 W.
                            double valueAmps = value / LimitValue;
                            if (value * valueAmps < SMUConstants.PowerLimit)
                            {
                                return "Pass";
                            }
                            else
                            {
                                return $"{value}V^2 / {LimitValue}Ohm > Power Limit {SMUConstants.PowerLimit}W";
                            }
                    }
                    break;
                case "Amp":
                    switch (LimitUnit.Name)
                    {
                        case "Volt":
                            if (LimitValue * value < SMUConstants.PowerLimit)
                            {
                                if ((mode == CHNL_MODE.SEQUENCE || mode == CHNL_MODE.CHNL_MODE_MHR) && value > 0.5 && LimitValue > 21)
                                {
                                    return "0.5A max on > 21V source";
                                }
                                else if (mode != CHNL_MODE.SEQUENCE && mode != CHNL_MODE.CHNL_MODE_MHR && value > 0.5 && LimitValue > 21)
                                {
                                    return "0.5A source max on > 21V limit";
                                }

                                    return "Pass";
                            }
                            else
                            {
                                return $"{LimitValue}V * {value}A > Power Limit {SMUConstants.PowerLimit}W";
                            }
                        case "Amp":
                            return "Value and limit units are both Amps";
                        case "Watt":
                            return "Incorrect Units (Value:Amps,Limit:Watts)";
                        case "Ohm":
                            double valueVolt = value * LimitValue;
                            if (value * valueVolt < SMUConstants.PowerLimit)
                            {
                                return "Pass";
                            }
                            else
                            {
                                return $"{value}A^2 * {LimitValue}Ohm > Power Limit {SMUConstants.PowerLimit}W";
                            }
                    }
                    break;
                // A watt value is compared directly with the budget whatever the limit unit, and
                // the reason reads just "Fail".
                case "Watt":
                    if (value < SMUConstants.PowerLimit)
                    {
                        return "Pass";
                    }
                    else
                    {
                        return "Fail";
                    }
                case "Ohm":
                    switch (LimitUnit.Name)
                    {
                        // Power from a voltage limit across the typed resistance, V²/R; for
                        // example, a 10 V limit on 50 Ohm gives 2 W.
                        case "Volt":
                            if (LimitValue * LimitValue / value < SMUConstants.PowerLimit)
                            {
                                return "Pass";
                            }
                            else
                            {
                                return $"{LimitValue}V^2 / {value}Ohm > Power Limit {SMUConstants.PowerLimit}W";
                            }
                        case "Amp":
                            if (LimitValue * LimitValue * value < SMUConstants.PowerLimit)
                            {
                                return "Pass";
                            }
                            else
                            {
                                return $"{LimitValue}I^2 * {value}Ohm > Power Limit {SMUConstants.PowerLimit}W";
                            }
                        case "Watt":
                            return "Incorrect Units (Value:Ohms,Limit:Watts)";
                        case "Ohm":
                            return "Incorrect Units (Value:Ohms,Limit:Ohms)";
                    }
                    break;
            }
            // Reached for a target unit name outside the four handled, or for a limit unit with no
            // case under the target unit.
            return "Unknown Error!";
        }
    }

    /// <summary>
    /// Clears the minimize and/or maximize bits in a WPF window's native style through user32
    /// GetWindowLong/SetWindowLong.
    /// </summary>
    internal static class WindowExtensions
    {
        // from winuser.h
        private const int GWL_STYLE = -16,
                          WS_MAXIMIZEBOX = 0x10000,
                          WS_MINIMIZEBOX = 0x20000;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        /// <summary>
        /// Needs a native handle, so it must run once the window's source exists (for example from
        /// SourceInitialized); before that WindowInteropHelper.Handle is zero. The style is read,
        /// masked and written back, so all other style bits are kept.
        /// </summary>
        internal static void HideMinimizeAndMaximizeButtons(this System.Windows.Window window)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            SetWindowLong(hwnd, GWL_STYLE, currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }

        /// <summary>
        /// Same read-mask-write as above, clearing only the minimize bit.
        /// </summary>
        internal static void HideMinimizeButton(this System.Windows.Window window)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            SetWindowLong(hwnd, GWL_STYLE, currentStyle & ~WS_MINIMIZEBOX);
        }

        /// <summary>
        /// Same read-mask-write as above, clearing only the maximize bit.
        /// </summary>
        internal static void HideMaximizeButton(this System.Windows.Window window)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            SetWindowLong(hwnd, GWL_STYLE, currentStyle & ~WS_MAXIMIZEBOX);
        }
    }
}
