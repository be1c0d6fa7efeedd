/*
 * Converts values for display and parsing. It reads text attached to enum members by reflection,
 * falling back to the member name, and formats numbers with an SI prefix taken from a fixed
 * multiplier table. It also copies byte ranges and parses dates. EngineeringExponent clamps its
 * result to ±15, so the scale factor and the table index built from it stay in range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace SMU.Model
{
    /// <summary>
    /// Shared conversions: enum attribute texts, engineering notation and date parsing.
    /// </summary>
    public static partial class Helpers
    {
        /// <summary>
        /// Ordered by power of 1000 from 10^-15 to 10^15 with the unscaled entry at index 5, so an
        /// exponent e maps to index e/3 + 5; reordering breaks ToEngineeringNotation.
        /// </summary>
        private static readonly IMultiplier[] multipliers =
        {
            new Femto(), new Pico(), new Nano(), new Micro(), new Milli(), new MultiplierNone(),
            new Kilo(), new Mega(), new Giga(), new Tera(), new Peta(),
        };

        private static T GetAttribute<T>(Enum value) where T : Attribute
        {
            // A value that matches no single member, such as a combined or undefined value, has no
            // field of that name, so GetField yields null and the callers fall back.
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<T>();
        }

        public static string GetStringValue(this Enum value)
        {
            return GetAttribute<StringValueAttribute>(value)?.StringValue ?? value.ToString();
        }

        public static string GetDescription(Enum value)
        {
            return Utility.Helpers.GetDescription(value);
        }

        public static string GetModeReturned(CHNL_MODE mode)
        {
            return GetAttribute<ModeReturnedAttribute>(mode)?.ModeReturned ?? "";
        }

        public static string GetUnitName(MeasurementType type)
        {
            return GetAttribute<UnitNameAttribute>(type)?.UnitName ?? "";
        }

        /// <summary>
        /// The power of 1000 that the value must be multiplied by to fall in 1..1000, for example
        /// 1000 for 0.0025.
        /// </summary>
        public static double GetEngineeringMultiplier(double value)
        {
            int exponent = EngineeringExponent(value);
            // For 0.0025 the exponent is -3, giving 10^3 = 1000; for 2500 it is 3, giving 0.001.
            return exponent > 0 ? 1 / Math.Pow(10, exponent) : Math.Pow(10, -exponent);
        }

        public static List<IMultiplier> AllMultipliers()
        {
            return new List<IMultiplier>(multipliers);
        }

        /// <summary>
        /// The scale factors of AllMultipliers, in the same order.
        /// </summary>
        public static List<double> AllMultiplierValues()
        {
            return multipliers.Select(m => m.Value).ToList();
        }

        /// <summary>
        /// The value with an engineering prefix and at most the given number of decimals, for
        /// example 0.0012345 with 2 digits gives "1.23m".
        /// </summary>
        public static string ToEngineeringNotation(this double value, int digits)
        {
            // Zero, NaN and infinities take no prefix and are written as plain numbers.
            if (double.IsNaN(value) || double.IsInfinity(value) || value == 0)
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }
            int exponent = EngineeringExponent(value);
            double mantissa = Math.Round(value / Math.Pow(10, exponent), digits);
            // Rounding can carry the mantissa up to 1000; for example 999.996 with 2 digits rounds
            // to 1000, so the next prefix is used and the mantissa becomes 1. The exponent < 15
            // check keeps the index inside the table.
            if (Math.Abs(mantissa) >= 1000 && exponent < 15)
            {
                exponent += 3;
                mantissa = Math.Round(value / Math.Pow(10, exponent), digits);
            }
            string format = digits > 0 ? "0." + new string('#', digits) : "0";
            return mantissa.ToString(format, CultureInfo.CurrentCulture) + multipliers[exponent / 3 + 5].Unit;
        }

        private static int EngineeringExponent(double value)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return 0;
            }
            // For 0.0012345, log10 is about -2.91; divided by 3 that is -0.97, which floors to -1,
            // giving -3. Because of the clamp, values beyond the table keep a mantissa outside
            // 1..1000.
            int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3) * 3;
            return Math.Max(-15, Math.Min(15, exponent));
        }

        public static byte[] RangeSubset(byte[] array, int offset, int count)
        {
            byte[] subset = new byte[count];
            // Array.Copy throws when offset + count runs past the end of the array.
            Array.Copy(array, offset, subset, 0, count);
            return subset;
        }

        private static readonly string[] dateFormats =
        {
            "dd/MM/yyyy, HH:mm:ss", "dd/MM/yyyy, HH:mm:ss.FFFFFFF", "dd/MM/yyyy HH:mm:ss",
            "dd/MM/yyyy HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
        };

        /// <summary>
        /// Reads the dates the instrument and the data files give ("28/01/2016, 15:52:32",
        /// "28/01/2016 15:52:32", "2016-01-28 15:52:32.1234"); other forms are read in the
        /// current culture.
        /// </summary>
        public static DateTime ParseDateTimeString(string text)
        {
            // The exact formats are tried first in the invariant culture, so day-first dates are
            // not read month-first; FFFFFFF makes the fraction of a second optional.
            if (DateTime.TryParseExact(text.Trim(), dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime date))
            {
                return date;
            }
            // DateTime.Parse throws FormatException when the text matches no form.
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }
    }
}
