/*
 * Exercises the value models, the expression evaluator and the data-set writer. Each fact sets
 * text through a model's Value, then checks the parsed number, the text shown back and
 * IsValidValue. Every fact builds its own models against one shared GenericInstrument, whose
 * Limits give the bounds that several assertions compare against. Point builds data points with
 * fixed step, repeat and mode fields so that the write and statistics facts can predict each
 * column. ReadLikeImport reads a written file back with TextFieldParser, so the write fact can
 * find columns by keyword rather than by position.
 */
using System.Globalization;
using Instrument;
using Microsoft.VisualBasic.FileIO;
using SMU.Model;
using SMU.Model.Data;
using Xunit;

namespace SMU.Tests
{
    /// <summary>
    /// Value models, expressions and data sets. Mode models (SourceVoltage etc.) cannot be built
    /// here: ManualSetupMode's Math setter names Application.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Shared by all facts; the facts read only its Limits (DelayMin, OCPMax) to get the
        /// expected bounds.
        /// </summary>
        private static readonly GenericInstrument Settings = new GenericInstrument();

        /// <summary>
        /// Gives elapsed time index × 0.5, step 2, repeat 3, mode SC, CV and CC opposite to each
        /// other and the other flags false; math is passed through. For example, Point(7, ...) has
        /// elapsed time 3.5, which the write fact reads back from the Time column.
        /// </summary>
        private static SMUDataPoint Point(uint index, DateTime time, double current, double voltage, bool cv = false, double? math = null)
        {
            return new SMUDataPoint(index, time, index * 0.5, 2, 3, current, voltage, CHNL_MODE.CHNL_MODE_SC, cv, !cv, false, false, false, false, math);
        }

        [Fact]
        public void DelayReadsUnitsAndKeepsBadEntriesForDisplay()
        {
            Delay delay = new Delay(Settings, true, false, true, true);
            // Text with a unit is stored in seconds (2.5 ms becomes 0.0025) and shown back without
            // the space.
            delay.Value = "2.5 ms";
            Assert.Equal(0.0025, delay.Time);
            Assert.Equal("2.5ms", delay.Value);
            delay.Value = "100us";
            Assert.Equal(0.0001, delay.Time);

            // Auto is ignored where it is not allowed.
            delay.Value = "Auto";
            Assert.False(delay.Auto);

            // The unit is case-sensitive, so MS is refused and the setter throws; the raw text
            // stays in Value for display while Time drops to 0.
            Assert.Throws<Exception>(() => delay.Value = "5 MS");
            Assert.Equal("5 MS", delay.Value);
            Assert.Equal(0, delay.Time);

            // Built from a stored number and unit: 20 with MilliSecond gives 0.02 s.
            Delay loaded = new Delay(20, new MilliSecond(), Settings, true, true, true);
            loaded.Auto = true;
            // The copy starts out showing Auto but is independent: setting it to 1s leaves the
            // original at 0.02 s and still Auto.
            Delay copy = loaded.Duplicate();
            Assert.Equal("Auto", copy.Value);
            copy.Value = "1s";
            Assert.Equal(1, copy.Time);
            Assert.Equal(0.02, loaded.Time);
            Assert.True(loaded.Auto);
        }

        [Fact]
        public void DelayValidityFollowsLimitsZeroAndAuto()
        {
            // With Auto not allowed (second flag absent), Time starts at the instrument's
            // DelayMin.
            Delay mode = new Delay(Settings, true);
            Assert.Equal(Settings.Limits.DelayMin, mode.Time);
            // The range ends at 5 s inclusive, so 5.1s fails; 50us falls below the minimum, and
            // zero, Auto, a bare number without a unit and a double are all refused.
            Assert.True(mode.IsValidValue("5s"));
            Assert.False(mode.IsValidValue("5.1s"));
            Assert.False(mode.IsValidValue("50us"));
            Assert.False(mode.IsValidValue("0s"));
            Assert.False(mode.IsValidValue("Auto"));
            Assert.False(mode.IsValidValue("5"));
            Assert.False(mode.IsValidValue(5.0));

            // Built from 0 seconds with these flags, a zero delay is kept and 0ms is valid.
            Delay step = new Delay(0, new Second(), Settings, true, false, true, true);
            Assert.Equal(0, step.Time);
            Assert.True(step.IsValidValue("0ms"));
            // Turning the last flag off makes 100µs invalid, and turning the second flag on makes
            // lower-case auto valid.
            Assert.False(new Delay(Settings, true, false, true, false).IsValidValue("100µs"));
            Assert.True(new Delay(Settings, true, true).IsValidValue("auto"));
        }

        [Fact]
        public void SweepPointsAndSweepCountShareTheBuffer()
        {
            NumberCount shapes = new NumberCount(true, Settings);
            // The shape counter is shared with the sweep, so the number of shapes times the points
            // per shape is bounded together.
            SweepSourceShape sweep = new SweepSourceShape(MeasurementType.Voltage, new MultiplierNone(), 0.5, 2, 100, shapes,
                new CurrentRangeAuto(CHNL_MODE.CHNL_MODE_SV), new VoltageRangeAuto(Settings), new MeasurePeriod(1, true, Settings, "Measurement Timing"),
                new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), CHNL_MODE.CHNL_MODE_SV, true, true, Settings, "");

            // 50000 points per shape caps the shapes at 2 (2 × 50000 = 100000), so 3 fails; Inf
            // still passes because shapes was built to allow infinite.
            sweep.Shape.TotalPoints.Value = "50000";
            Assert.Equal(2, shapes.Max);
            Assert.True(shapes.IsValidValue("2"));
            Assert.False(shapes.IsValidValue("3"));
            Assert.True(shapes.IsValidValue("Inf"));

            // Four shapes lower the per-shape maximum to 25000 (4 × 25000 = 100000), so the
            // earlier 50000 now fails.
            sweep.NumberOfShapesValue = "4";
            Assert.Equal(25000, sweep.Shape.TotalPoints.Max);
            Assert.False(sweep.Shape.TotalPoints.IsValidValue("50000"));
        }

        [Fact]
        public void NumberCountMinimumEvenAndInfiniteRules()
        {
            NumberCount points = new NumberCount(false, Settings, 10, 0);
            // With a minimum of 4 and even numbers only, 2 fails on the minimum, 5 fails on parity
            // and 6 passes.
            points.SetMin(4);
            points.EvenNumbersOnly = true;
            Assert.False(points.IsValidValue("2"));
            Assert.False(points.IsValidValue("5"));
            Assert.True(points.IsValidValue("6"));
            Assert.Contains("even numbers only", points.Limits);

            // Infinite is ignored where it is not allowed; a non-number throws and is shown back.
            points.Value = "Infinite";
            Assert.Equal("10", points.Value);
            Assert.Throws<Exception>(() => points.Value = "ten");
            Assert.Equal("ten", points.Value);

            // An infinite-capable counter: the short form inf is shown back as Infinite, and the
            // finite Count of 3 is kept alongside.
            NumberCount shapes = new NumberCount(true, Settings, 3);
            shapes.Value = "inf";
            Assert.True(shapes.Infinite);
            Assert.Equal("Infinite", shapes.Value);
            Assert.Equal(3, shapes.Count);
        }

        [Fact]
        public void ProtectionReadsLevelsAndForwardsChanges()
        {
            Protection protection = new Protection(Settings);
            Assert.Equal(Settings.Limits.OCPMax, protection.OCP.Current);
            List<string> raised = new List<string>();
            // Records every notification so the test can check that setting through the wrapper
            // (OCPValue) or through the sub-model (OPP.Value) both raise the wrapper's property
            // name.
            protection.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            protection.OCPValue = "500mA";
            Assert.Equal(0.5, protection.OCP.Current);
            Assert.Contains("OCPValue", raised);
            protection.OPP.Value = "2W";
            Assert.Equal(2, protection.OPP.Power);
            Assert.Contains("OPPValue", raised);
            // Dis is read as disabled and shown back as Disabled.
            protection.OVPValue = "Dis";
            Assert.True(protection.OVP.Disabled);
            Assert.Equal("Disabled", protection.OVPValue);

            // Levels must fit the limits and carry a unit of the right kind: 5A and 30W exceed
            // their limits, and bare 200 fails where 200 V passes.
            Assert.True(protection.OCP.IsValidValue("250uA"));
            Assert.False(protection.OCP.IsValidValue("5A"));
            Assert.False(protection.OPP.IsValidValue("30W"));
            Assert.True(protection.OVP.IsValidValue("200 V"));
            Assert.False(protection.OVP.IsValidValue("200"));
            // A current unit given for power throws, and the refused text kept in OPPValue then
            // fails validation.
            Assert.Throws<Exception>(() => protection.OPPValue = "2 A");
            Assert.False(protection.OPP.IsValidValue(protection.OPPValue));
        }

        [Fact]
        public void SteadySourceReadsLevelsWithUnits()
        {
            SteadySource level = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 1, new CurrentRangeAuto(CHNL_MODE.CHNL_MODE_SV),
                new VoltageRangeAuto(Settings), Settings, "Level", CHNL_MODE.CHNL_MODE_SV, false, true, true, "", SourceType.Source, true);
            // 5 mV parses to 0.005 and is shown as 5mV; a current unit on a voltage level throws
            // and the typed text stays.
            level.Value = "5 mV";
            Assert.Equal(0.005, level.Level);
            Assert.Equal("5mV", level.Value);
            Assert.Throws<Exception>(() => level.Value = "5 mA");
            Assert.Equal("5 mA", level.Value);

            SteadySource current = new SteadySource(MeasurementType.Current, new MultiplierNone(), 0.001, new CurrentRangeAuto(CHNL_MODE.CHNL_MODE_SC),
                new VoltageRangeAuto(Settings), Settings, "Level", CHNL_MODE.CHNL_MODE_SC);
            // The nano prefix gives 5e-9, compared to 15 decimals to absorb floating rounding.
            current.Value = "5 nA";
            Assert.Equal(5e-9, current.Level, 15);
            Assert.Equal("5nA", current.Value);
        }

        [Fact]
        public void RefusedEntriesThrowKeepTheTextAndShowAsInvalid()
        {
            // Built as the source modes build their steady and pulse shapes.
            SteadySourceShape steady = new SteadySourceShape(MeasurementType.Voltage, new MultiplierNone(), 1, new CurrentRangeAuto(CHNL_MODE.CHNL_MODE_SV),
                new VoltageRangeAuto(Settings), new MeasurementCount(true, 100000) { Value = "100" }, CHNL_MODE.CHNL_MODE_SV, true, true, Settings, "");
            steady.Timing.Value = "2ms";
            MeasurementCount pulseCount = new MeasurementCount(false, 100000) { Value = "5" };
            SlewRate slew = new SlewRate(MeasurementType.Voltage, Settings, true) { Value = "5V/ms" };

            // The shared check for a refused entry: the setter throws, Value shows the typed text,
            // and that text fails IsValidValue.
            void Refused(ModelBase model, Func<string> shown, Action<string> enter, string text)
            {
                Assert.Throws<Exception>(() => enter(text));
                Assert.Equal(text, shown());
                Assert.False(model.IsValidValue(shown()));
            }

            // 9999V is out of range: ValueIsValid turns false while Level keeps its last good
            // value of 1.
            Refused(steady.Level, () => steady.Level.Value, v => steady.Level.Value = v, "9999V");
            Assert.False(steady.Level.ValueIsValid);
            Assert.Equal(1, steady.Level.Level);
            // A wrong unit is refused the same way, and Level still stays 1.
            Refused(steady.Level, () => steady.Level.Value, v => steady.Level.Value = v, "2 mA");
            Assert.Equal(1, steady.Level.Level);
            Refused(steady.Timing, () => steady.Timing.Value, v => steady.Timing.Value = v, "1.2.3ms");
            Assert.NotEqual(0.002, steady.Timing.Number);
            Refused(slew, () => slew.Value, v => slew.Value = v, "7V");
            Assert.NotEqual(5000, slew.Rate);
            slew.Value = "5V/ms";
            Refused(slew, () => slew.Value, v => slew.Value = v, "1.2.3V/ms");
            Assert.NotEqual(5000, slew.Rate);
            // pulseCount was built without infinite allowed, so Inf is refused and Infinite stays
            // false.
            Refused(pulseCount, () => pulseCount.Value, v => pulseCount.Value = v, "Inf");
            Assert.False(pulseCount.Infinite);
            Assert.NotEqual(5, pulseCount.Number);
        }

        [Fact]
        public void SlewRateTypedAfterMaxIsSentAsTheTypedRate()
        {
            SlewRate slew = new SlewRate(MeasurementType.Voltage, Settings, true);
            // After max, typing a rate must switch the type back to Value; 5 V/ms is stored as
            // 5000 V/s.
            slew.Value = "max";
            Assert.Equal(SlewRateValueType.Max, slew.ValueType);

            slew.Value = "5V/ms";

            Assert.Equal(SlewRateValueType.Value, slew.ValueType);
            Assert.Equal(5000, slew.Rate, 6);
        }

        [Fact]
        public void GraphExpressionWorksOnDataPointsAndRandStaysInRange()
        {
            DateTime start = new DateTime(2016, 1, 28, 15, 52, 32);
            // Graph expressions read their variables from DataPoints at the index passed to
            // Evaluate.
            Expression graph = new Expression(ExpressionType.Graph);
            graph.DataPoints = new List<SMUDataPoint> { Point(0, start, 0.5, 2), Point(1, start, 0.25, 4) };
            // At index 1: voltage 4 × current 0.25 + time 0.5 (index × 0.5 from Point) = 1.5.
            graph.Value = "voltage * current + time";
            Assert.Equal(1.5, graph.Function.Evaluate(1));
            graph.Value = "voltage / current";
            // Compared with the point's own ResistanceOhm, so voltage / current (4 / 0.25 = 16)
            // must match the point's resistance.
            Assert.Equal(graph.DataPoints[1].ResistanceOhm.Value, graph.Function.Evaluate(1));

            // * with /, and + with -, fold left to right; a signed exponent may follow an operand.
            graph.Value = "8/2*2";
            // (8 / 2) × 2 = 8; grouping right to left would give 8 / (2 × 2) = 2.
            Assert.Equal(8, graph.Function.Evaluate(0));
            graph.Value = "5-2+1";
            // (5 − 2) + 1 = 4; grouping right to left would give 5 − 3 = 2.
            Assert.Equal(4, graph.Function.Evaluate(0));
            // 1e-3 must be read as one literal and not as 1e minus 3.
            graph.Value = "2*1e-3";
            Assert.Equal(0.002, graph.Function.Evaluate(0), 12);
            graph.Value = "2*1.5e3";
            Assert.Equal(3000, graph.Function.Evaluate(0), 9);
            // An exponent literal after a variable: voltage 4 at index 1 × 1000 = 4000.
            graph.Value = "voltage*1e3";
            Assert.Equal(4000, graph.Function.Evaluate(1), 9);
            // Empty parentheses fail to parse, and the expression then reports itself invalid.
            Assert.ThrowsAny<Exception>(() => graph.Value = "()");
            Assert.False(graph.ValueIsValid);

            Expression arb = new Expression(ExpressionType.Arb);
            // rnd is drawn per call; all twenty results must lie in [0, 10).
            arb.Value = "rnd * 10";
            for (int i = 0; i < 20; i++)
            {
                double value = arb.Function.Evaluate(i);
                Assert.True(value >= 0 && value < 10);
            }
            // Data-point names such as voltage are not valid in an Arb expression.
            Assert.False(arb.IsValidValue("voltage"));
        }

        /// <summary>
        /// Reads a file the way the data import does: the header row is the one whose first field
        /// contains Index, and each column goes to the first keyword its title contains.
        /// </summary>
        private static (DateTime? start, Dictionary<string, int> columns, List<string[]> rows) ReadLikeImport(string file, string delimiter)
        {
            // The first word of each entry is the column name, and the rest are upper-case
            // fragments searched for in the upper-cased title. The first matching entry wins, so a
            // title of Time Stamp goes to Date before Time is tried.
            string[][] keys =
            {
                new[] { "Index", "INDEX" }, new[] { "Date", "TIME STAMP", "DATE" }, new[] { "System", "SYSTEM TIME" },
                new[] { "Time", "ELAPSED TIME", "MEASURED TIME" }, new[] { "Step", "STEP" }, new[] { "Repeat", "REPEAT", "ITERATION" },
                new[] { "Voltage", "VOLTAGE", "M1" }, new[] { "Current", "CURRENT", "M2" }, new[] { "Mode", "MODE" },
                new[] { "CV", "CV" }, new[] { "CC", "CC" },
            };
            // columns stays null until the header row, so rows before it are skipped; start stays
            // null without a #StartTime row.
            DateTime? start = null;
            Dictionary<string, int> columns = null;
            List<string[]> rows = new List<string[]>();
            using (TextFieldParser parser = new TextFieldParser(file))
            {
                parser.SetDelimiters(delimiter);
                while (!parser.EndOfData)
                {
                    string[] fields = parser.ReadFields();
                    if (fields[0] == "#StartTime")
                    {
                        // The second field of the #StartTime row holds the data set's start time.
                        start = Helpers.ParseDateTimeString(fields[1]);
                    }
                    else if (fields[0].Contains("Index"))
                    {
                        columns = new Dictionary<string, int>();
                        for (int i = 0; i < fields.Length; i++)
                        {
                            string[] key = keys.FirstOrDefault(k => k.Skip(1).Any(w => fields[i].ToUpperInvariant().Contains(w)));
                            if (key != null)
                            {
                                // A second title matching the same key overwrites the first, so
                                // the last such column wins.
                                columns[key[0]] = i;
                            }
                        }
                    }
                    else if (columns != null)
                    {
                        rows.Add(fields);
                    }
                }
            }
            return (start, columns, rows);
        }

        [Fact]
        public void WrittenDataHasTheColumnsTheImportReads()
        {
            // Extra ticks below the millisecond make the exact comparison of the read-back start
            // check full precision.
            DateTime start = new DateTime(2016, 1, 28, 15, 52, 32, 125).AddTicks(4567);
            SMUDataPoints data = new SMUDataPoints(start, new MathNone(MeasurementType.Voltage, Settings), MeasurementType.Voltage);
            // Point 7 has elapsed time 3.5 with CV on; point 8 has CC on and a 2 nA current to
            // check that small values survive.
            data.Points.Add(Point(7, start.AddSeconds(0.5), 0.001234, -1.5, true));
            data.Points.Add(Point(8, start.AddSeconds(1), 2e-9, 12.75));
            string file = Path.GetTempFileName();
            try
            {
                data.WriteData(file, ",", true);
                var (readStart, columns, rows) = ReadLikeImport(file, ",");
                Assert.Equal(start, readStart);
                // No title matches SYSTEM TIME, so System is absent from the expected keys.
                Assert.Equal(new[] { "Index", "Date", "Time", "Step", "Repeat", "Voltage", "Current", "Mode", "CV", "CC" }.OrderBy(k => k), columns.Keys.OrderBy(k => k));
                Assert.Equal(2, rows.Count);
                string[] row = rows[0];
                Assert.Equal(7u, Convert.ToUInt32(row[columns["Index"]]));
                Assert.Equal(start.AddSeconds(0.5), Helpers.ParseDateTimeString(row[columns["Date"]]));
                // The Time column holds Point's index × 0.5 = 3.5, not the 0.5 s offset from the
                // start.
                Assert.Equal(3.5, Convert.ToDouble(row[columns["Time"]], CultureInfo.InvariantCulture));
                Assert.Equal((ushort)2, Convert.ToUInt16(row[columns["Step"]]));
                Assert.Equal(3u, Convert.ToUInt32(row[columns["Repeat"]]));
                Assert.Equal(-1.5, Convert.ToDouble(row[columns["Voltage"]], CultureInfo.InvariantCulture));
                Assert.Equal(0.001234, Convert.ToDouble(row[columns["Current"]], CultureInfo.InvariantCulture));
                Assert.Equal("SC", row[columns["Mode"]]);
                Assert.Contains("ON", row[columns["CV"]]);
                Assert.DoesNotContain("ON", row[columns["CC"]]);
                Assert.Equal(2e-9, Convert.ToDouble(rows[1][columns["Current"]], CultureInfo.InvariantCulture));

                // Without the header the rows are added to the file.
                data.WriteData(file, ",", false);
                Assert.Equal(4, ReadLikeImport(file, ",").rows.Count);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MathColumnAndStatistics()
        {
            DateTime start = DateTime.Now;
            // The math values given to the points below, 3, 5 and 13, equal 2 × voltage + 1 for
            // voltages 1, 2 and 6.
            IMath math = new MathMXPlusB(MeasurementType.Voltage, new MultiplierNone(), 2, 1, Settings, CHNL_MODE.CHNL_MODE_SV,
                new CurrentRangeAuto(CHNL_MODE.CHNL_MODE_SV), new VoltageRangeAuto(Settings));
            SMUDataPoints data = new SMUDataPoints(start, math, MeasurementType.Voltage);
            // A real math function gives a header other than plain Math.
            Assert.NotEqual("Math", data.MathHeader.Trim());
            data.Points.Add(Point(0, start, 0, 1, math: 3));
            data.Points.Add(Point(1, start, 1, 2, math: 5));
            data.Points.Add(Point(2, start, 2, 6, math: 13));

            data.BuildStatistics();
            DataStatistic voltage = Assert.Single(data.Statistics, s => s.Name == "Voltage");
            Assert.Equal(3, voltage.Count);
            Assert.Equal(1, voltage.Min);
            Assert.Equal(6, voltage.Max);
            Assert.Equal(3, voltage.Mean, 9);
            // Voltages 1, 2 and 6 have mean 3; squared deviations 4 + 1 + 9 = 14, divided by n − 1
            // = 2, give 7, so the expected value is √7.
            Assert.Equal(Math.Sqrt(7), voltage.StandardDeviation, 9);
            // The resistance of the 0 A point is infinite and left out.
            Assert.Equal(2, Assert.Single(data.Statistics, s => s.Name == "Resistance").Count);
            // The math mean is (3 + 5 + 13) / 3 = 7.
            Assert.Equal(7, Assert.Single(data.Statistics, s => s.Name == data.MathHeader).Mean, 9);

            string file = Path.GetTempFileName();
            try
            {
                data.WriteData(file, "\t", true);
                string[] lines = File.ReadAllLines(file);
                // lines[0] is the start-time row and lines[1] the header, so the third point is
                // lines[4]; the math column comes last.
                string[] header = lines[1].Split('\t');
                Assert.Equal(data.MathHeader, header[^1]);
                // Parsed with CurrentCulture, unlike the invariant parsing in the comma-file fact.
                Assert.Equal(13, Convert.ToDouble(lines[4].Split('\t')[^1], CultureInfo.CurrentCulture));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
