using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MvvmHelper;

namespace SMU.Model
{
    /// <summary>
    /// One data set: the readings of one run, the time it started, the math applied to the
    /// primary measurement and the file it came from or goes to. WriteData writes the columns that
    /// the data import (SMUDataViewModel.LoadFile) reads back.
    /// </summary>
    public class SMUDataPoints : ObservableObject
    {
        /// <summary>
        /// The time stamp format of the files; Helpers.ParseDateTimeString reads it back to the
        /// tick.
        /// </summary>
        public const string DateFormat = "dd/MM/yyyy HH:mm:ss.fffffff";

        private readonly IMath math;
        private readonly MeasurementType measurementType;
        private List<DataStatistic> statistics = new List<DataStatistic>();

        public SMUDataPoints(DateTime startTime, IMath math, MeasurementType measurementType)
        {
            StartTime = startTime;
            this.math = math;
            this.measurementType = measurementType;
            Points = new List<SMUDataPoint>();
            Filename = "";
            // -1 adds the set to the data list; 0 or more replaces that data set.
            OverWriteIndex = -1;
        }

        public DateTime StartTime { get; set; }

        public List<SMUDataPoint> Points { get; private set; }

        public string Filename { get; set; }

        /// <summary>
        /// The data set this one replaces when added to the data list; outside the list it is
        /// added as a new set.
        /// </summary>
        public int OverWriteIndex { get; set; }

        public IMath Math
        {
            get { return math; }
        }

        /// <summary>
        /// The measurement the math works on.
        /// </summary>
        public MeasurementType MeasurementType
        {
            get { return measurementType; }
        }

        /// <summary>
        /// True when the readings carry a math result, that is when a math other than None was
        /// applied.
        /// </summary>
        public bool HasMath
        {
            get { return math != null && !(math is MathNone); }
        }

        /// <summary>
        /// The title of the math column: "Math" without math, otherwise for example
        /// "Math % Deviation (%)".
        /// </summary>
        public string MathHeader
        {
            get
            {
                if (!HasMath)
                {
                    return "Math";
                }
                string units = math.GetCalculatedUnits(Helpers.GetUnitName(measurementType));
                if (units == "")
                {
                    return $"Math {math.Name}";
                }
                return $"Math {math.Name} ({units})";
            }
        }

        /// <summary>
        /// Filled by BuildStatistics.
        /// </summary>
        public List<DataStatistic> Statistics
        {
            get { return statistics; }
        }

        /// <summary>
        /// Sums up voltage, current, power, resistance and, with math, the math result: count,
        /// minimum, maximum, mean and standard deviation of the finite values of each.
        /// </summary>
        public void BuildStatistics()
        {
            List<SMUDataPoint> points = Points.ToList();
            List<DataStatistic> result = new List<DataStatistic>();
            AddStatistic(result, "Voltage", "V", points.Select(p => p.VoltageV));
            AddStatistic(result, "Current", "A", points.Select(p => p.CurrentA));
            AddStatistic(result, "Power", "W", points.Select(p => p.PowerW));
            AddStatistic(result, "Resistance", "Ohm", points.Select(p => p.ResistanceOhm));
            if (HasMath)
            {
                AddStatistic(result, MathHeader, math.GetCalculatedUnits(Helpers.GetUnitName(measurementType)), points.Select(p => p.Math));
            }
            statistics = result;
            RaisePropertyChanged(nameof(Statistics));
        }

        private static void AddStatistic(List<DataStatistic> statistics, string name, string unit, IEnumerable<double?> values)
        {
            List<double> finite = values.Where(v => v.HasValue && double.IsFinite(v.Value)).Select(v => v.Value).ToList();
            if (finite.Count == 0)
            {
                return;
            }
            double mean = finite.Average();
            double deviation = 0;
            if (finite.Count > 1)
            {
                deviation = System.Math.Sqrt(finite.Sum(v => (v - mean) * (v - mean)) / (finite.Count - 1));
            }
            statistics.Add(new DataStatistic(name, unit, finite.Count, finite.Min(), finite.Max(), mean, deviation));
        }

        /// <summary>
        /// Writes the readings to a delimited file. With writeHeader the file is created anew with
        /// a "#StartTime" row and the column titles; without it the rows are added to the end of
        /// the file. A comma file uses the invariant culture for numbers (a comma decimal
        /// separator would clash with the delimiter); other files use the current culture, as the
        /// import expects.
        /// </summary>
        public void WriteData(string file, string delimiter, bool writeHeader)
        {
            CultureInfo culture = delimiter == "," ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
            using (StreamWriter writer = new StreamWriter(file, !writeHeader))
            {
                if (writeHeader)
                {
                    writer.WriteLine(string.Join(delimiter, "#StartTime", StartTime.ToString(DateFormat, CultureInfo.InvariantCulture)));
                    List<string> header = new List<string>
                    {
                        "Index", "Time Stamp", "Elapsed Time (s)", "Step", "Repeat", "Voltage (V)", "Current (A)",
                        "Power (W)", "Resistance (Ohm)", "Mode", "CV", "CC", "OPP", "OVP", "OCP", "HW Trip",
                    };
                    if (HasMath)
                    {
                        header.Add(MathHeader);
                    }
                    writer.WriteLine(string.Join(delimiter, header));
                }

                foreach (SMUDataPoint point in Points)
                {
                    List<string> fields = new List<string>
                    {
                        point.Index.ToString(culture),
                        point.Time.ToString(DateFormat, CultureInfo.InvariantCulture),
                        point.ElapsedTimeS.ToString(culture),
                        point.Step.ToString(culture),
                        point.Repeat.ToString(culture),
                        FormatValue(point.VoltageV, culture),
                        FormatValue(point.CurrentA, culture),
                        FormatValue(point.PowerW, culture),
                        FormatValue(point.ResistanceOhm, culture),
                        // CHNL_MODE_SV is written as SV, the short name the import reads.
                        point.Mode.ToString().Replace("CHNL_MODE_", ""),
                        OnOff(point.CV),
                        OnOff(point.CC),
                        OnOff(point.OPP),
                        OnOff(point.OVP),
                        OnOff(point.OCP),
                        OnOff(point.HWTrip),
                    };
                    if (HasMath)
                    {
                        fields.Add(FormatValue(point.Math, culture));
                    }
                    writer.WriteLine(string.Join(delimiter, fields));
                }
            }
        }

        private static string FormatValue(double? value, CultureInfo culture)
        {
            return value.HasValue ? value.Value.ToString(culture) : "";
        }

        private static string OnOff(bool flag)
        {
            return flag ? "ON" : "OFF";
        }
    }
}
