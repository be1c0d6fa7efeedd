/*
 * Holds one editable channel setting (a voltage, current, resistance or power level) together with
 * its units, its text form and the bounds it must stay within. Text written to Value is split into
 * a number and a unit suffix, scaled by the matching multiplier and checked by InRange before it
 * reaches Level. If parsing or the range check fails, the raw text is kept in invalidValue and an
 * exception is thrown. Min and Max pick the tightest entries from GetMinLimits and GetMaxLimits,
 * which choose bounds from sourceType, the channel mode, MeasurementType, the voltage and current
 * ranges, settings.Limits, the parsed PowerLimit and the optional additional bounds. Changing
 * ranges, settings or the power limit re-raises Limits, Min, Max and Value so that views showing
 * them refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace SMU.Model
{
	public class SteadySource : ModelBase, IIsValueValid
	{
		/// <summary>
		/// Every field is assigned before Level because the Level setter calls InRange, which reads
		/// settings, mode, sourceType, the flags, PowerLimit and both ranges. An initial level
		/// outside the limits is dropped silently, so the level stays at its default of 0.
		/// </summary>
		public SteadySource(MeasurementType type, IMultiplier multiplier, double level, CurrentRange currentRange, VoltageRange voltageRange, Instrument.GenericInstrument settings, string sourceName, CHNL_MODE mode, bool allowDisabled = false, bool allowNegative = true, bool allowZero = false, string powerLimit = "", SourceType sourceType = SourceType.Math, bool acceptAllValues = false)
		{
			this.acceptAllValues = acceptAllValues;
			this.settings = settings;
			this.sourceName = sourceName;
			this.mode = mode;
			// The power-limit string is parsed here, before Level, because the voltage and current
			// bounds for Source types read powerLimitValid, powerLimitUnits and powerLimitLevel.
			PowerLimit = powerLimit;
			this.allowNegative = allowNegative;
			this.allowZero = allowZero;
			this.sourceType = sourceType;
			AllowDisabled = allowDisabled;
			MeasurementType = type;
			VoltageRange = voltageRange;
			CurrentRange = currentRange;
			Level = level * multiplier.Value;
			RaisePropertyChanged("Value", raise: true);
		}

		public Instrument.GenericInstrument Settings
		{
			get
			{
				return settings;
			}
		}

		public bool AllowDisabled
		{
			get;
			private set;
		}

		public CHNL_MODE Mode
		{
			get
			{
				return mode;
			}
		}

		public bool Disabled
		{
			get
			{
				return disabled;
			}

			set
			{
				// The Disabled event is raised only on a real change. Setting the same value twice
				// raises nothing.
				if (disabled != value)
				{
					disabled = value;
					RaisePropertyChanged("Disabled");
				}
			}
		}

		public MeasurementType MeasurementType
		{
			get
			{
				return type;
			}

			set
			{
				type = value;
				// AllowedUnits is replaced with a new collection on every type change rather than
				// cleared. Units is also set here, and it must be set before Value is parsed
				// because every suffix is compared with Units.Unit.
				AllowedUnits = new ObservableCollection<IMultiplier>();
				MultiplierNone none = new MultiplierNone();
				switch (type)
				{
					case MeasurementType.Voltage:
					// Any MeasurementType without its own case falls into the voltage branch and
					// gets Volt units.
					default:
						Units = new Volt();
						AllowedUnits.Add(none);
						AllowedUnits.Add(new Milli());
						AllowedUnits.Add(new Micro());
						break;
					case MeasurementType.Current:
						Units = new Amp();
						AllowedUnits.Add(none);
						AllowedUnits.Add(new Milli());
						AllowedUnits.Add(new Micro());
						AllowedUnits.Add(new Nano());
						break;
					case MeasurementType.Resistance:
						Units = new Ohm();
						// For resistance the larger prefixes come first in the list, while the
						// other types start from no prefix and go smaller.
						AllowedUnits.Add(new Mega());
						AllowedUnits.Add(new Kilo());
						AllowedUnits.Add(none);
						break;
					case MeasurementType.Power:
						Units = new Watt();
						AllowedUnits.Add(none);
						AllowedUnits.Add(new Milli());
						AllowedUnits.Add(new Micro());
						AllowedUnits.Add(new Nano());
						break;
				}
				RaisePropertyChanged("MeasurementType");
				RaisePropertyChanged("Value");
				RaisePropertyChanged("Level");
				RaisePropertyChanged("Limits", raise: true);
			}
		}

		public double Level
		{
			get
			{
				// The level is rounded to 15 decimals for display and comparison, which drops float
				// noise and keeps nanoamp levels. For example, 0.1 + 0.2 reads back as 0.3.
				return System.Math.Round(level, 15);
			}

			set
			{
				// This compares with the getter's value, which is rounded to 15 decimals, so a
				// change smaller than 1e-15 counts as equal and is dropped.
				if (Level != value)
				{
					// Out-of-range values are dropped here with no exception and no event, so
					// Level keeps its old value. Only the Value setter reports a refusal by
					// throwing. An accepted value also clears Disabled.
					if (acceptAllValues == true || InRange(value))
					{
						level = value;
						Disabled = false;
						RaisePropertyChanged("Level");
					}
				}
			}
		}

		public double AdditionalMin
		{
			get
			{
				return additionalMin;
			}

			set
			{
				// Setting the bound also switches ApplyAdditionalMin on. To turn the bound off,
				// set ApplyAdditionalMin to false after assigning the value, because assigning it
				// again turns it back on.
				additionalMin = value;
				RaisePropertyChanged("AdditionalMin");
				ApplyAdditionalMin = true;
			}
		}

		public double AdditionalMax
		{
			get
			{
				return additionalMax;
			}

			set
			{
				// Like AdditionalMin, assigning the value switches ApplyAdditionalMax on.
				additionalMax = value;
				RaisePropertyChanged("AdditionalMax");
				ApplyAdditionalMax = true;
			}
		}

		public string AdditionalMinName
		{
			get
			{
				return additionalMinName;
			}

			set
			{
				additionalMinName = value;
				RaisePropertyChanged("AdditionalMinName");
			}
		}

		public string AdditionalMaxName
		{
			get
			{
				return additionalMaxName;
			}

			set
			{
				additionalMaxName = value;
				RaisePropertyChanged("AdditionalMaxName");
			}
		}

		public bool ApplyAdditionalMin
		{
			get
			{
				return applyAdditionalMin;
			}

			set
			{
				applyAdditionalMin = value;
				RaisePropertyChanged("ApplyAdditionalMin");
			}
		}

		public bool ApplyAdditionalMax
		{
			get
			{
				return applyAdditionalMax;
			}

			set
			{
				applyAdditionalMax = value;
				RaisePropertyChanged("ApplyAdditionalMax");
			}
		}

		public override double Min
		{
			get
			{
				// GetMinLimits never returns an empty list, so reading index 0 is always possible.
				// The largest lower bound wins because every bound must hold at once.
				List<LimitLevel> limits = GetMinLimits();
				double min = limits[0].Value;
				foreach (LimitLevel limit in limits)
				{
					if (limit.Value > min)
					{
						min = limit.Value;
					}
				}
				return min;
			}
		}

		public override double Max
		{
			get
			{
				// The smallest upper bound wins. For example, upper bounds of 20 V and 10 V give a
				// Max of 10 V.
				List<LimitLevel> limits = GetMaxLimits();
				double max = limits[0].Value;
				foreach (LimitLevel limit in limits)
				{
					if (limit.Value < max)
					{
						max = limit.Value;
					}
				}
				return max;
			}
		}

		public string Limits
		{
			get
			{
				List<LimitLevel> minlimits = GetMinLimits();
				List<LimitLevel> maxlimits = GetMaxLimits();
				string limitsLabel = "";

				// The label uses the Info of the same entries that Min and Max select. For
				// example, lower bounds of -20 V and -10 V choose the -10 V entry's Info.
				double min = minlimits[0].Value;
				int pos = 0;
				for (int i = 0; i < minlimits.Count; i++)
				{
					// Because the comparison is strict, a tie keeps the earlier entry, which
					// matches the entry Min would settle on.
					if (minlimits[i].Value > min)
					{
						min = minlimits[i].Value;
						pos = i;
					}
				}
				limitsLabel += minlimits[pos].Info;
				limitsLabel += " to ";

				min = maxlimits[0].Value;
				pos = 0;
				for (int i = 0; i < maxlimits.Count; i++)
				{
					if (maxlimits[i].Value < min)
					{
						min = maxlimits[i].Value;
						pos = i;
					}
				}
				limitsLabel += maxlimits[pos].Info;

				// These suffixes reflect the extra rules InRange enforces beyond the numeric span:
				// zero is refused, or the Disabled keywords are accepted.
				if (allowZero == false)
				{
					limitsLabel += " and not zero";
				}

				if (AllowDisabled == true)
				{
					limitsLabel += " or Disabled (Dis)";
				}
				return limitsLabel;
			}
		}

		public string MaxString
		{
			get
			{
				// All four cases format Max the same way with the current unit. The fallback text
				// appears only for a MeasurementType outside these four.
				switch (MeasurementType)
				{
					case MeasurementType.Current:
						double maxCurrent = Max;
						return String.Format("{0}{1}", Helpers.ToEngineeringNotation(maxCurrent, 2), Units.Unit);
					case MeasurementType.Voltage:
						double maxVoltage = Max;
						return String.Format("{0}{1}", Helpers.ToEngineeringNotation(maxVoltage, 2), Units.Unit);
					case MeasurementType.Power:
						double maxPower = Max;
						return String.Format("{0}{1}", Helpers.ToEngineeringNotation(maxPower, 2), Units.Unit);
					case MeasurementType.Resistance:
						double maxResistance = Max;
						return String.Format("{0}{1}", Helpers.ToEngineeringNotation(maxResistance, 2), Units.Unit);
				}
				return "Unknown Limits!";
			}
		}

		public string MinString
		{
			get
			{
				switch (MeasurementType)
				{
					case MeasurementType.Current:
						double minCurrent = Min;
						return String.Format("{0}{1}", Helpers.ToEngineeringNotation(minCurrent, 2), Units.Unit);
					case MeasurementType.Voltage:
						double minVoltage = Min;
						return String.Format("{0}{1}", Helpers.ToEngineeringNotation(minVoltage, 2), Units.Unit);
					case MeasurementType.Power:
						double minPower = Min;
						return String.Format("{0}{1}", Helpers.ToEngineeringNotation(minPower, 2), Units.Unit);
					case MeasurementType.Resistance:
						double minResistance = Min;
						return String.Format("{0}{1}", Helpers.ToEngineeringNotation(minResistance, 2), Units.Unit);
				}
				return "Unknown Limits!";
			}
		}

		public string ErrorMessage
		{
			get
			{
				// The message includes the full Limits label, so it reflects the current ranges,
				// settings and additional bounds at the moment it is read.
				string message = String.Format("{0}, please enter a value in the range: {1}", sourceName, Limits);
				if (allowZero == false)
				{
					message += " and not zero.";
				}

				return message;
			}
		}

		public bool ValueIsValid
		{
			get
			{
				// An empty invalidValue means the last text written to Value was accepted. A
				// failed parse keeps the rejected text there.
				return invalidValue == "";
			}
		}

		public string Value
		{
			get
			{
				// Rejected text takes precedence over both the Disabled state and the number, so
				// the user sees exactly what they typed until a valid entry replaces it.
				if (invalidValue == "")
				{
					if (Disabled == true)
					{
						return "Disabled";
					}

					return String.Format("{0}{1}", Helpers.ToEngineeringNotation(Level, 6), Units);
				}
				else
                {
					return invalidValue;
                }
			}


			set
			{
				// The text is converted to ASCII before any matching. Only the rejected original
				// text, not the converted one, is stored in invalidValue.
				string conv_val = Utility.UnicodeToAsciiConverter.ConvertToAscii(value);

				// The keywords are checked before the unit scan; otherwise the letters in "Dis"
				// would be read as a unit suffix. The match ignores case.
				if (AllowDisabled == true)
				{
					if (conv_val.ToUpperInvariant() == "DISABLED" || conv_val.ToUpperInvariant() == "DIS")
					{
						invalidValue = "";
						Disabled = true;
						RaisePropertyChanged("Value");
						RaisePropertyChanged("Level", true, true, true);
						return;
					}
				}


				// The first character from this set marks where the number ends. Because all
				// lowercase letters are included, exponent forms such as "1e-3V" split at the e
				// and are then refused as incorrect units.
				string units = "abcdefghijklmnopqrstuvwxyzµAVWOMGTP";

				int lastDigitChar = conv_val.IndexOfAny(units.ToCharArray());
				// Text with no letter at all, such as "5", lands here and is refused because a
				// unit is required.
				if (lastDigitChar < 0)
				{
					invalidValue = value;
					// This sentinel goes through the Level setter, so it is stored only when
					// acceptAllValues is set or it passes InRange. Otherwise Level keeps its old
					// value.
					Level = -999999999.0;
					RaisePropertyChanged("Value", raise: true, raiseHasChanged: true, raiseValidationRequired: true);
					throw new Exception($"No units found, please use M{Units.Unit}, k{Units.Unit}, {Units.Unit}, m{Units.Unit}, µ{Units.Unit} (or u{Units.Unit}) or n{Units.Unit}");
				}

				// The first character is already a letter, as in "mV", so there is no number in
				// front of it.
				if (lastDigitChar == 0)
				{
					invalidValue = value;
					Level = -999999999.0;
					RaisePropertyChanged("Value", raise: true, raiseHasChanged: true, raiseValidationRequired: true);
					throw new Exception("No number found, please use values in the range " + Limits);
				}

				// For "12.5 mV" the split falls at index 5, giving "12.5" and "mV". The Milli
				// branch below then stores 12.5 times the Milli multiplier.
				string numberString = conv_val.Substring(0, lastDigitChar).Trim();
				string multiplierString = conv_val.Substring(lastDigitChar).Trim();
				double number;
				if (Double.TryParse(numberString, out number))
				{
					IMultiplier multiplier;
					// Each suffix is compared case-sensitively with a prefix followed by
					// Units.Unit, so "m" and "M" select milli and mega, and a unit of the wrong
					// measurement type falls through to the error branch.
					if (multiplierString == "m" + Units.Unit)
					{
						multiplier = new Milli();
					}
					else if (multiplierString == "µ" + Units.Unit || multiplierString == "u" + Units.Unit)
					{
						multiplier = new Micro();
					}
					else if (multiplierString == "n" + Units.Unit)
					{
						multiplier = new Nano();
					}
					else if (multiplierString == "p" + Units.Unit)
					{
						multiplier = new Pico();
					}
					else if (multiplierString == "f" + Units.Unit)
					{
						multiplier = new Femto();
					}
					else if (multiplierString == "k" + Units.Unit)
					{
						multiplier = new Kilo();
					}
					else if (multiplierString == "M" + Units.Unit)
					{
						multiplier = new Mega();
					}
					else if (multiplierString == "G" + Units.Unit)
					{
						multiplier = new Giga();
					}
					else if (multiplierString == "T" + Units.Unit)
					{
						multiplier = new Tera();
					}
					else if (multiplierString == "P" + Units.Unit)
					{
						multiplier = new Peta();
					}
					else if (multiplierString == Units.Unit)
					{
						multiplier = new MultiplierNone();
					}
					else
					{
						invalidValue = value;
						Level = -999999999.0;
						RaisePropertyChanged("Value", raise: true, raiseHasChanged: true, raiseValidationRequired: true);
						throw new Exception($"Incorrect units found, please use M{Units.Unit}, k{Units.Unit}, {Units.Unit}, m{Units.Unit}, µ{Units.Unit} (or u{Units.Unit}) or n{Units.Unit}");
					}

					// A value out of range is refused like an unparsable one: the typed text is
					// kept and Level keeps its old value.
					if (acceptAllValues == false && InRange(number * multiplier.Value) == false)
					{
						invalidValue = value;
						RaisePropertyChanged("Value", raise: true, raiseHasChanged: true, raiseValidationRequired: true);
						throw new Exception("Value out of range, please use values in the range " + Limits);
					}
					// invalidValue is cleared before Level is assigned so that the Value getter
					// shows the number as soon as Level raises its event.
					invalidValue = "";
					// If the rounded value equals the current Level, the setter stores nothing and
					// raises nothing, but the event below still fires.
					Level = number * multiplier.Value;
				}
				else
				{
					invalidValue = value;
					Level = -999999999.0;
					RaisePropertyChanged("Value", raise: true, raiseHasChanged: true, raiseValidationRequired: true);
					throw new Exception("Invalid number found, please use values in the range " + Limits);
				}
				RaisePropertyChanged("Value", raise: true, raiseHasChanged: true, raiseValidationRequired: true);
			}
		}

		public string UnitName
		{
			get
			{
				return Units.Unit;
			}
		}

		public IUnits Units
		{
			get
			{
				return units;
			}

			private set
			{
				units = value;
				RaisePropertyChanged("Units");
			}
		}

		public VoltageRange VoltageRange
		{
			get
			{
				return voltageRange;
			}

			set
			{
				if (voltageRange != value)
				{
					voltageRange = value;
					RaisePropertyChanged("VoltageRange");
					RaisePropertyChanged("Limits");
					RaisePropertyChanged("Min");
					RaisePropertyChanged("Max");
					RaisePropertyChanged("Value");
				}
			}
		}

		public CurrentRange CurrentRange
		{
			get
			{
				return currentRange;
			}

			set
			{
				if (currentRange != value)
				{
					currentRange = value;
					RaisePropertyChanged("CurrentRange");
					RaisePropertyChanged("Limits");
					RaisePropertyChanged("Min");
					RaisePropertyChanged("Max");
					RaisePropertyChanged("Value");
				}
			}
		}


		public string PowerLimit
		{
			get
			{
				return powerLimit;
			}

			private set
			{
				// The parsed fields are reset first, so text that cannot be parsed leaves
				// powerLimitValid false and no power-derived bounds apply.
				if (powerLimit != value)
				{
					powerLimit = value;
					powerLimitUnits = null;
					powerLimitValid = false;
					if (value != "")
					{
						string units = "abcdefghijklmnopqrstuvwxyzµMVAWOGTP";

						int lastDigitChar = value.IndexOfAny(units.ToCharArray());

						// Text with no unit letter, or one that starts with a letter, returns here
						// without raising PowerLimit, although the raw string has already been
						// stored.
						if (lastDigitChar <= 0)
						{
							return;
						}

						string numberString = value.Substring(0, lastDigitChar).Trim();
						string multiplierString = value.Substring(lastDigitChar).Trim();

						// Units are tried in this order and the first unit whose suffix matches
						// wins. For example, "1.2A" matches Amp with no prefix.
						List<IUnits> unitsToCheck = new List<IUnits>();
						unitsToCheck.Add(new Volt());
						unitsToCheck.Add(new Amp());
						unitsToCheck.Add(new Watt());
						unitsToCheck.Add(new Ohm());

						IMultiplier multiplier = null;
						
						if (Double.TryParse(numberString, out double number))
						{
							foreach (var unit in unitsToCheck)
							{
								if (multiplierString == "m" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Milli();
									break;
								}
								else if (multiplierString == "µ" + unit.Unit || multiplierString == "u" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Micro();
									break;
								}
								else if (multiplierString == "n" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Nano();
									break;
								}
								else if (multiplierString == "p" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Pico();
									break;
								}
								else if (multiplierString == "f" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Femto();
									break;
								}
								else if (multiplierString == "k" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Kilo();
									break;
								}
								else if (multiplierString == "M" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Mega();
									break;
								}
								else if (multiplierString == "G" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Giga();
									break;
								}
								else if (multiplierString == "T" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Tera();
									break;
								}
								else if (multiplierString == "P" + unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new Peta();
									break;
								}
								else if (multiplierString == unit.Unit)
								{
									powerLimitUnits = unit;
									multiplier = new MultiplierNone();
									break;
								}
							}
							// The level is stored only when both a unit and a prefix matched. An
							// unmatched suffix leaves powerLimitValid false.
							if (multiplier != null && powerLimitUnits != null)
							{
								powerLimitValid = true;
								powerLimitLevel = number * multiplier.Value;
							}
						}
					}

					RaisePropertyChanged("PowerLimit");
				}
			}
		}

		public ObservableCollection<IMultiplier> AllowedUnits
		{
			get
			{
				return allowedUnits;
			}

			set
			{
				allowedUnits = value;
				RaisePropertyChanged("AllowedUnits");
			}
		}

		/// <summary>
		/// Returns every lower bound that applies to this source and lets Min choose the largest.
		/// Which bounds are included depends first on sourceType, then on the channel mode, then on
		/// MeasurementType.
		/// </summary>
		public List<LimitLevel> GetMinLimits()
		{
			List<LimitLevel> limits = new List<LimitLevel>();

			switch (sourceType)
			{
				// Math and SortingTolerance values are bounded only by the instrument's protection
				// maxima: symmetric around zero when negative values are allowed, and starting at
				// zero otherwise.
				case SourceType.Math:
				case SourceType.SortingTolerance:
					switch (MeasurementType)
					{
						case MeasurementType.Voltage:
							if (allowNegative)
							{
								limits.Add(new LimitLevel(-settings.Limits.OVPMax, "Min", "V"));
							}
							else
							{
								limits.Add(new LimitLevel(0.0, "Min", "V"));
							}
							break;
						case MeasurementType.Current:
							if (allowNegative)
							{
								limits.Add(new LimitLevel(-settings.Limits.OCPMax, "Min", "A"));
							}
							else
							{
								limits.Add(new LimitLevel(0.0, "Min", "A"));
							}
							break;
						case MeasurementType.Power:
							limits.Add(new LimitLevel(0.0, "Min", "W"));
							break;
						case MeasurementType.Resistance:
							limits.Add(new LimitLevel(0.0, "Min", "Ohm"));
							break;
					}
					break;
				// Step sizes use the same StepSizeMin whatever the measurement type; only the unit
				// label differs.
				case SourceType.StepSize:
					switch (MeasurementType)
					{
						case MeasurementType.Voltage:
							limits.Add(new LimitLevel(settings.Limits.StepSizeMin, "Min", "V"));
							break;
						case MeasurementType.Current:
							limits.Add(new LimitLevel(settings.Limits.StepSizeMin, "Min", "A"));
							break;
						case MeasurementType.Power:
							limits.Add(new LimitLevel(settings.Limits.StepSizeMin, "Min", "W"));
							break;
						case MeasurementType.Resistance:
							limits.Add(new LimitLevel(settings.Limits.StepSizeMin, "Min", "Ohm"));
							break;
					}
					break;
				case SourceType.Source:
				case SourceType.Limit:
					switch (mode)
					{
						case CHNL_MODE.CHNL_MODE_SV:
						case CHNL_MODE.CHNL_MODE_SC:
						case CHNL_MODE.CHNL_MODE_MR:
						case CHNL_MODE.CHNL_MODE_MHR:
							switch (MeasurementType)
							{
								case MeasurementType.Voltage:
									// The Limit type takes its floor from the range's compliance
									// limits, while a Source uses the range minimum, zero, or a
									// small positive floor when zero is not allowed.
									if (sourceType == SourceType.Limit)
									{
										limits.Add(new LimitLevel(VoltageRange.ComplianceUpperLimit.Min, "Voltage Range Min", "V"));
									}
									else if (allowNegative)
									{
										limits.Add(new LimitLevel(VoltageRange.GetMin(), "Voltage Range Min", "V"));
									}
									else if (allowZero)
									{
										limits.Add(new LimitLevel(0, "Voltage Range Min", "V"));
									}
									else
									{
										limits.Add(new LimitLevel(0.000001, "Min", "V"));
									}
									// The power coupling applies only to a Source that allows
									// negative values and whose PowerLimit was parsed as amps.
									// With settings.Limits.PowerLimit at 20 and a parsed level of
									// 2 A, this adds -21 V (because 2 > 0.5) and -20/2 = -10 V, so
									// Min becomes -10 V if the range minimum is lower.
									if (powerLimitValid == true && powerLimitUnits.GetType() == typeof(Amp) && sourceType == SourceType.Source && allowNegative == true)
									{
										if (Math.Abs(powerLimitLevel) > 0.5)
										{
											string message;
											switch (mode)
											{
												case CHNL_MODE.CHNL_MODE_SV:
													message = "Min Voltage when limit >0.5A";
													break;
												case CHNL_MODE.CHNL_MODE_MHR:
													message = "Min Voltage when limit >0.5A";
													break;
												default:
													message = "Max Voltage when source >0.5A";
													break;
											}
											limits.Add(new LimitLevel(-21, message, "V"));
										}
										// A parsed level of zero divides to an infinity or NaN in
										// double arithmetic rather than throwing.
										limits.Add(new LimitLevel(-settings.Limits.PowerLimit / Math.Abs(powerLimitLevel), String.Format("Power Limit {0}W", settings.Limits.PowerLimit), "V"));
									}
									break;
								case MeasurementType.Current:
									if (sourceType == SourceType.Limit)
									{
										limits.Add(new LimitLevel(CurrentRange.ComplianceUpperLimit.Min, "Current Range Min", "A"));
									}
									else if (allowNegative)
									{
										limits.Add(new LimitLevel(CurrentRange.GetMin(), "Current Range Min", "A"));
									}
									else if (allowZero)
									{
										limits.Add(new LimitLevel(0, "Current Range Min", "A"));
									}
									else
									{
										limits.Add(new LimitLevel(0.000000001, "Min", "A"));
									}
									// This mirrors the voltage case with the roles swapped: a
									// limit parsed in volts above 21 adds -0.5 A, and the power
									// limit divided by the volt level gives a current floor.
									if (powerLimitValid == true && powerLimitUnits.GetType() == typeof(Volt) && sourceType == SourceType.Source && allowNegative == true)
									{
										if (Math.Abs(powerLimitLevel) > 21)
										{
											string message;
											switch (mode)
											{
												case CHNL_MODE.CHNL_MODE_SV:
													message = "Min Current when source >21V";
													break;
												case CHNL_MODE.CHNL_MODE_MHR:
													message = "Min Current when source >21V";
													break;
												default:
													message = "Min Current when limit >21V";
													break;
											}
											limits.Add(new LimitLevel(-0.5, message, "A"));
										}
										limits.Add(new LimitLevel(-settings.Limits.PowerLimit / Math.Abs(powerLimitLevel), String.Format("Power Limit {0}W", settings.Limits.PowerLimit), "A"));
									}

									break;
							}
							break;
						// In LC mode, Current gets a floor of 0 whether or not negative values are
						// allowed. Only when neither negative values nor zero are allowed does the
						// floor become a small positive current.
						case CHNL_MODE.CHNL_MODE_LC:
							switch (MeasurementType)
							{
								case MeasurementType.Voltage:
									if (sourceType == SourceType.Limit)
									{
										limits.Add(new LimitLevel(0, "Min", "V"));
									}
									else if (allowNegative)
									{
										limits.Add(new LimitLevel(VoltageRange.GetMin(), "Voltage Range Min", "V"));
									}
									else if (allowZero)
									{
										limits.Add(new LimitLevel(0, "Voltage Range Min", "V"));
									}
									else
									{
										limits.Add(new LimitLevel(VoltageRange.ComplianceUpperLimit.Min, "Voltage Range Min", "V"));
									}
									break;
								case MeasurementType.Current:
									if (allowNegative)
                                    {
										limits.Add(new LimitLevel(0, "Min", "A"));
									}
									else if (allowZero)
                                    {
										limits.Add(new LimitLevel(0, "Min", "A"));
									}
									else
                                    {
										limits.Add(new LimitLevel(0.000000001, "Min", "A"));
									}
									break;
								case MeasurementType.Resistance:
									limits.Add(new LimitLevel(0.1, "Min", "Ohm"));
									break;
								case MeasurementType.Power:
									limits.Add(new LimitLevel(0, "Min", "W"));
									break;
							}
							break;
						// LR and LP share one set of floors. Resistance is held at 0.1 ohm or
						// above, and power falls back to a small positive floor unless zero is
						// allowed.
						case CHNL_MODE.CHNL_MODE_LR:
						case CHNL_MODE.CHNL_MODE_LP:
							switch (MeasurementType)
							{
								case MeasurementType.Voltage:
									if (sourceType == SourceType.Limit)
									{
										limits.Add(new LimitLevel(0, "Min", "V"));
									}
									else if (allowNegative)
									{
										limits.Add(new LimitLevel(VoltageRange.GetMin(), "Voltage Range Min", "V"));
									}
									else if (allowZero)
                                    {
										limits.Add(new LimitLevel(0, "Min", "V"));
									}
									else
                                    {
										limits.Add(new LimitLevel(0.000001, "Min", "V"));
									}
									break;
								case MeasurementType.Current:
									if (sourceType == SourceType.Limit)
									{
										limits.Add(new LimitLevel(0, "Min", "A"));
									}
									else if (allowNegative)
                                    {
										limits.Add(new LimitLevel(0.0000001, "Min", "A"));
									}
									else if (allowZero)
									{
										limits.Add(new LimitLevel(0, "Min", "A"));
									}
									else
									{
										limits.Add(new LimitLevel(0.000000001, "Min", "A"));
									}
									break;
								case MeasurementType.Resistance:
									limits.Add(new LimitLevel(0.1, "Min", "Ohm"));
									break;
								case MeasurementType.Power:
									if (allowZero)
                                    {
										limits.Add(new LimitLevel(0, "Min", "W"));
									}
									else
                                    {
										limits.Add(new LimitLevel(0.000001, "Min", "W"));
									}
									break;
							}
							break;
					}
					break;
			}

			// The additional bound joins the candidates, so it can win in Min and also supplies
			// the label shown in Limits.
			if (ApplyAdditionalMin == true)
			{
				limits.Add(new LimitLevel(AdditionalMin, AdditionalMinName, Helpers.GetUnitName(MeasurementType)));
			}

			// The placeholder keeps the list non-empty for Min and Limits. An example is Power or
			// Resistance in the SV, SC, MR or MHR modes, which add no bound of their own.
			if (limits.Count == 0)
			{
				limits.Add(new LimitLevel(-999999, "Unknown Limit", ""));
			}

			return limits;
		}

		/// <summary>
		/// Returns every upper bound that applies, and Max picks the smallest. The branches mirror
		/// GetMinLimits with the upper counterparts.
		/// </summary>
		public List<LimitLevel> GetMaxLimits()
		{
			List<LimitLevel> limits = new List<LimitLevel>();



			switch (sourceType)
			{
				case SourceType.Math:
				case SourceType.SortingTolerance:
					switch (MeasurementType)
					{
						case MeasurementType.Voltage:
							limits.Add(new LimitLevel(settings.Limits.OVPMax, "Max", "V"));
							break;
						case MeasurementType.Current:
							limits.Add(new LimitLevel(settings.Limits.OCPMax, "Max", "A"));
							break;
						case MeasurementType.Power:
							limits.Add(new LimitLevel(settings.Limits.OPPMax, "Max", "W"));
							break;
						case MeasurementType.Resistance:
							limits.Add(new LimitLevel(settings.Limits.MeasuredResistanceLimitMax, "Max", "Ohm"));
							break;
					}
					break;
				case SourceType.StepSize:
					switch (MeasurementType)
					{
						case MeasurementType.Voltage:
							limits.Add(new LimitLevel(settings.Limits.StepSizeMax, "Max", "V"));
							break;
						case MeasurementType.Current:
							limits.Add(new LimitLevel(settings.Limits.StepSizeMax, "Max", "A"));
							break;
						case MeasurementType.Power:
							limits.Add(new LimitLevel(settings.Limits.StepSizeMax, "Max", "W"));
							break;
						case MeasurementType.Resistance:
							limits.Add(new LimitLevel(settings.Limits.StepSizeMax, "Max", "Ohm"));
							break;
					}
					break;
				case SourceType.Source:
				case SourceType.Limit:
					switch (mode)
					{
						case CHNL_MODE.CHNL_MODE_SV:
						case CHNL_MODE.CHNL_MODE_SC:
						case CHNL_MODE.CHNL_MODE_MR:
						case CHNL_MODE.CHNL_MODE_MHR:
							switch (MeasurementType)
							{
								case MeasurementType.Voltage:
									if (sourceType == SourceType.Limit)
									{
										limits.Add(new LimitLevel(VoltageRange.ComplianceUpperLimit.Max, "Voltage Range Max", "V"));
									}
									else
									{
										limits.Add(new LimitLevel(VoltageRange.GetMax(), "Voltage Range Max", "V"));
									}
										// Unlike the lower-bound check, this condition does not
										// test sourceType or allowNegative, so it also applies to
										// Limit types and to sources that refuse negative values.
										if (powerLimitValid == true && powerLimitUnits.GetType() == typeof(Amp))
									{
										if (Math.Abs(powerLimitLevel) > 0.5)
										{
											string message;
											switch (mode)
											{
												case CHNL_MODE.CHNL_MODE_SV:
													message = "Max Voltage when limit >0.5A";
													break;
												case CHNL_MODE.CHNL_MODE_MHR:
													message = "Max Voltage when limit >0.5A";
													break;
												default:
													message = "Max Voltage when source >0.5A";
													break;
											}
											limits.Add(new LimitLevel(21, message, "V"));
										}
										// With settings.Limits.PowerLimit at 20 and a parsed limit
										// of 2 A, this adds 21 V and 20/2 = 10 V, so Max becomes
										// 10 V when the range maximum is higher.
										limits.Add(new LimitLevel(settings.Limits.PowerLimit / Math.Abs(powerLimitLevel), String.Format("Power Limit {0}W", settings.Limits.PowerLimit), "V"));
									}
									break;
								case MeasurementType.Current:
									if (sourceType == SourceType.Limit)
									{
										limits.Add(new LimitLevel(CurrentRange.ComplianceUpperLimit.Max, "Current Range Max", "A"));
									}
									else
									{
										limits.Add(new LimitLevel(CurrentRange.GetMax(), "Current Range Max", "A"));
									}
									

									if (powerLimitValid == true && powerLimitUnits.GetType() == typeof(Volt))
									{
										if (Math.Abs(powerLimitLevel) > 21)
										{
											string message;
											switch (mode)
											{
												case CHNL_MODE.CHNL_MODE_SV:
													message = "Max Current when source >21V";
													break;
												case CHNL_MODE.CHNL_MODE_MHR:
													message = "Max Current when source >21V";
													break;
												default:
													message = "Max Current when limit >21V";
													break;
											}
											limits.Add(new LimitLevel(0.5, message, "A"));
										}
										limits.Add(new LimitLevel(settings.Limits.PowerLimit / Math.Abs(powerLimitLevel), String.Format("Power Limit {0}W", settings.Limits.PowerLimit), "A"));
									}
									break;
							}
							break;
						case CHNL_MODE.CHNL_MODE_LC:
							switch (MeasurementType)
							{
								case MeasurementType.Voltage:
									limits.Add(new LimitLevel(settings.Limits.OVPMax, "Max", "V"));
									break;
								case MeasurementType.Current:
									// In LC mode only a Source current is capped by the current
									// range; other types use the instrument's OCPMax.
									if (sourceType == SourceType.Source)
                                    {
										limits.Add(new LimitLevel(CurrentRange.GetMax(), "Current Range Max", "A"));
                                    }
									else
                                    {
										limits.Add(new LimitLevel(settings.Limits.OCPMax, "Max", "A"));
									}
									break;
								case MeasurementType.Resistance:
									limits.Add(new LimitLevel(settings.Limits.LoadResistanceLimitMax, "Max", "Ohm"));
									break;
								case MeasurementType.Power:
									limits.Add(new LimitLevel(settings.Limits.OPPMax, "Max", "W"));
									break;
							}
							break;
						case CHNL_MODE.CHNL_MODE_LR:
						case CHNL_MODE.CHNL_MODE_LP:
							switch (MeasurementType)
							{
								case MeasurementType.Voltage:
									limits.Add(new LimitLevel(settings.Limits.OVPMax, "Max", "V"));
									break;
								case MeasurementType.Current:
									limits.Add(new LimitLevel(settings.Limits.OCPMax, "Max", "A"));
									break;
								case MeasurementType.Resistance:
									limits.Add(new LimitLevel(settings.Limits.LoadResistanceLimitMax, "Max", "Ohm"));
									break;
								case MeasurementType.Power:
									limits.Add(new LimitLevel(settings.Limits.OPPMax, "Max", "W"));
									break;
							}
							break;
					}
					break;
			}

			if (ApplyAdditionalMax == true)
			{
				limits.Add(new LimitLevel(AdditionalMax, AdditionalMaxName, Helpers.GetUnitName(MeasurementType)));
			}

			// With only this placeholder, Max is -999999, so InRange refuses any value above it.
			if (limits.Count == 0)
			{
				limits.Add(new LimitLevel(-999999, "Unknown Limit", ""));
			}

			return limits;
		}


		/// <summary>
		/// Every Math, StepSize and load-mode bound reads settings.Limits, so all values that
		/// depend on it are re-raised after the swap. Nothing in this method puts a message in the
		/// returned string.
		/// </summary>
		public string SetInstrument(Instrument.GenericInstrument settings)
		{
			BeginInit();
			this.settings = settings;
			RaisePropertyChanged("Limits");
			RaisePropertyChanged("Min");
			RaisePropertyChanged("Max");
			RaisePropertyChanged("MinString");
			RaisePropertyChanged("MaxString");
			RaisePropertyChanged("Value");
			RaisePropertyChanged("Settings");
			EndInit();
			return "";
		}

		/// <summary>
		/// Unlike the VoltageRange property, this stores the range even when it is unchanged and
		/// can skip the notifications completely. The Value event's extra arguments depend on
		/// initialise.
		/// </summary>
		public void SetVoltageRange(VoltageRange range, bool raiseEvents)
		{
			voltageRange = range;
			if (raiseEvents == true)
			{
				RaisePropertyChanged("VoltageRange");
				RaisePropertyChanged("Limits");
				RaisePropertyChanged("Min");
				RaisePropertyChanged("Max");
				RaisePropertyChanged("Value",false, !initialise);
			}
		}

		/// <summary>
		/// This works like SetVoltageRange, but for the current range and the current bounds.
		/// </summary>
		public void SetCurrentRange(CurrentRange range, bool raiseEvents)
		{
			currentRange = range;
			if (raiseEvents == true)
			{
				RaisePropertyChanged("CurrentRange");
				RaisePropertyChanged("Limits");
				RaisePropertyChanged("Min");
				RaisePropertyChanged("Max");
				RaisePropertyChanged("Value", false, !initialise);
			}
		}

		/// <summary>
		/// This is the public way to change the private PowerLimit, which re-parses the string.
		/// Value is re-raised because the voltage and current bounds may have moved.
		/// </summary>
		public void SetPowerLimit(string value)
		{
			if (PowerLimit != value)
			{
				PowerLimit = value;
				RaisePropertyChanged("Value", false, !initialise);
			}
		}

		public void ResetHasChanged()
		{
			HasChanged = false;
		}

		/// <summary>
		/// The scaled value goes through the Level setter, so an out-of-range level is ignored
		/// without any error.
		/// </summary>
		public void SetLevel(double level, IMultiplier multiplier)
		{
			Level = level * multiplier.Value;
		}

		/// <summary>
		/// This is the single range test behind the Level setter, the Value setter and
		/// IsValidValue. The additional bounds are tested directly here even though Min and Max
		/// already include them when they apply.
		/// </summary>
		private bool InRange(double value)
		{
			if (ApplyAdditionalMin == true)
			{
				if (value < AdditionalMin)
				{
					return false;
				}
			}
			if (ApplyAdditionalMax == true)
			{
				if (value > AdditionalMax)
				{
					return false;
				}
			}

			// Zero is refused even when it lies inside Min and Max. For example, with bounds of
			// -10 V to 10 V and allowZero false, 0 V returns false.
			if (allowZero == false && value == 0)
			{
				return false;
			}

			// Both ends are inclusive, so a value exactly equal to Max is accepted.
			if (value >= Min && value <= Max)
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// Returns the same text as the Value getter, including rejected input or "Disabled".
		/// </summary>
		public override string ToString()
		{
			return Value;
		}

		public override bool Changed()
		{
			return HasChanged || New;
		}

		/// <summary>
		/// Checks text with the same rules as the Value setter but changes no state and throws
		/// nothing. It skips the ASCII conversion and applies InRange even when acceptAllValues is
		/// set.
		/// </summary>
		public override bool IsValidValue(object value)
		{
			string string_value = value as string;
			string valueUpper = string_value.ToUpperInvariant();

			if (AllowDisabled == true)
			{
				if (valueUpper == "DISABLED" || valueUpper == "DIS")
				{
					return true;
				}
			}

			string units = "abcdefghijklmnopqrstuvwxyzµMVAWOGTP";

			int lastDigitChar = string_value.IndexOfAny(units.ToCharArray());
			if (lastDigitChar < 0)
			{
				return false;
			}

			if (lastDigitChar == 0)
			{
				return false;
			}

			string numberString = string_value.Substring(0, lastDigitChar).Trim();
			string multiplierString = string_value.Substring(lastDigitChar).Trim();
			if (Double.TryParse(numberString, out double number))
			{
				// Starting at null lets any unrecognised suffix fall through to the false result
				// below.
				IMultiplier multiplier = null;
				if (multiplierString == "m" + Units.Unit)
				{
					multiplier = new Milli();
				}
				else if (multiplierString == "µ" + Units.Unit || multiplierString == "u" + Units.Unit)
				{
					multiplier = new Micro();
				}
				else if (multiplierString == "n" + Units.Unit)
				{
					multiplier = new Nano();
				}
				else if (multiplierString == "p" + Units.Unit)
				{
					multiplier = new Pico();
				}
				else if (multiplierString == "f" + Units.Unit)
				{
					multiplier = new Femto();
				}
				else if (multiplierString == "k" + Units.Unit)
				{
					multiplier = new Kilo();
				}
				else if (multiplierString == "M" + Units.Unit)
				{
					multiplier = new Mega();
				}
				else if (multiplierString == "G" + Units.Unit)
				{
					multiplier = new Giga();
				}
				else if (multiplierString == "T" + Units.Unit)
				{
					multiplier = new Tera();
				}
				else if (multiplierString == "P" + Units.Unit)
				{
					multiplier = new Peta();
				}
				else if (multiplierString == Units.Unit)
				{
					multiplier = new MultiplierNone();
				}
				if (multiplier == null)
				{
					return false;
				}

				if (InRange(number * multiplier.Value) == true)
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// The level is stored unrounded; only the Level getter rounds it.
		/// </summary>
		private double level;
		private readonly bool allowNegative;
		private readonly bool allowZero;
		private IUnits units;
		private VoltageRange voltageRange;
		private CurrentRange currentRange;
		private string powerLimit;
		private ObservableCollection<IMultiplier> allowedUnits;
		private bool disabled;
		private MeasurementType type;
		private bool applyAdditionalMin;
		private double additionalMin;
		private bool applyAdditionalMax;
		private double additionalMax;
		private Instrument.GenericInstrument settings;
		private readonly string sourceName;
		private readonly CHNL_MODE mode;
		/// <summary>
		/// These three fields are written only by the PowerLimit setter. The bound code reads the
		/// level and units only after checking powerLimitValid.
		/// </summary>
		private double powerLimitLevel;
		private IUnits powerLimitUnits;
		private bool powerLimitValid;
		private readonly bool acceptAllValues;
		private readonly SourceType sourceType;
		/// <summary>
		/// These defaults label the additional bounds in Limits until a caller renames them.
		/// </summary>
		private string additionalMinName = "Lower Limit";
		private string additionalMaxName = "Upper Limit";
	}

}
