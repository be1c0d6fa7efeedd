/*
 * Tests the graph setup view models by building data sets from hand-made point lists, calling
 * BuildGraph into an OxyPlot PlotModel or BuildTable into table axis view models, and checking the
 * axes, series titles and points that come back. Points turns tuples into an SMUDataPoints, and
 * DataSet wraps it in a DataViewModel whose private fields are set by reflection. TwoSteps and
 * TwoRepeats are shared fixtures that several tests read. The last test checks that changing the
 * data set list raises a GraphType property change.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using OxyPlot;
using OxyPlot.Series;
using SMU.Model;
using SMU.Model.Data;
using SMU.ViewModel.Data;
using Xunit;

namespace SMU.Tests
{
    /// <summary>
    /// The graph setups turn data sets into plot series and table rows. SMUDataViewModel (brushes)
    /// and the CSV import (message boxes, dispatcher) cannot run here.
    /// </summary>
    public class GraphSetupTests
    {
        /// <summary>
        /// Fixed start time, so that absolute timestamps can be checked as Start plus the elapsed
        /// seconds.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 1, 2, 3, 4, 5);

        /// <summary>
        /// One point a row: index, elapsed seconds, step, voltage, current.
        /// </summary>
        private static SMUDataPoints Points(params (uint index, double t, ushort step, double v, double i)[] rows)
        {
            var points = new SMUDataPoints(Start, null, MeasurementType.Voltage);
            foreach (var r in rows)
            {
                // The constructor takes current before voltage, the reverse of the tuple, and the
                // repeat is fixed at 1; for example (3, 2, 2, 3.0, 0.3) becomes index 3 at Start+2
                // s, step 2, repeat 1, current 0.3 and voltage 3.0.
                points.Points.Add(new SMUDataPoint(r.index, Start.AddSeconds(r.t), r.t, r.step, 1, r.i, r.v, CHNL_MODE.CHNL_MODE_SV,
                    false, false, false, false, false, false));
            }
            return points;
        }

        /// <summary>
        /// DataViewModel's constructor starts an STA thread, which only Windows allows, so the data
        /// set is made without it and its fields are set directly.
        /// </summary>
        private static DataViewModel DataSet(int number, string name, SMUDataPoints points, bool graph1Primary, bool graph1Secondary)
        {
            // No constructor runs here, so every field not listed below keeps its default value.
            var set = (DataViewModel)RuntimeHelpers.GetUninitializedObject(typeof(DataViewModel));
            // The names must match non-public instance fields exactly, the first being the backing
            // field of Number; a wrong name makes GetField return null and SetValue throw.
            var fields = new (string, object)[] { ("<Number>k__BackingField", number), ("filename", name), ("points", points),
                ("graph1Primary", graph1Primary), ("graph1Secondary", graph1Secondary) };
            foreach (var (field, value) in fields)
            {
                typeof(DataViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(set, value);
            }
            return set;
        }

        /// <summary>
        /// The cast only holds for series whose ItemsSource is a List&lt;DataPoint&gt;; the
        /// absolute-time test reads a List&lt;TimePlotItem&gt; directly instead.
        /// </summary>
        private static List<DataPoint> SeriesPoints(PlotModel pm, int n) => (List<DataPoint>)((LineSeries)pm.Series[n]).ItemsSource;

        /// <summary>
        /// Four points at 0 to 3 s: steps 1, 1, 2, 2, voltages 1 to 4, currents 0.1 to 0.4, all in
        /// repeat 1.
        /// </summary>
        private static readonly SMUDataPoints TwoSteps = Points((1, 0, 1, 1.0, 0.1), (2, 1, 1, 2.0, 0.2), (3, 2, 2, 3.0, 0.3), (4, 3, 2, 4.0, 0.4));

        /// <summary>
        /// Steps 2, 1, 2, 1 in repeats 1, 1, 2, 2.
        /// </summary>
        private static SMUDataPoints TwoRepeats()
        {
            var points = new SMUDataPoints(Start, null, MeasurementType.Voltage);
            for (uint n = 1; n <= 4; n++)
            {
                // Integer arithmetic gives n=1: step 2, repeat 1; n=2: step 1, repeat 1; n=3: step
                // 2, repeat 2; n=4: step 1, repeat 2, with voltage n and current 0.1n.
                points.Points.Add(new SMUDataPoint(n, Start.AddSeconds(n), n, (ushort)(n % 2 + 1), (n + 1) / 2, 0.1 * n, n, CHNL_MODE.CHNL_MODE_SV,
                    false, false, false, false, false, false));
            }
            return points;
        }

        [Fact]
        public void OneDatasetPlotsFlaggedSetsWithASeriesPerStepAndFillsTheTables()
        {
            // B has neither graph flag, so none of its data may show up in the series below.
            var sets = new ObservableCollection<DataViewModel>
            {
                DataSet(1, "A", TwoSteps, true, true),
                DataSet(2, "B", Points((1, 0, 1, 9.0, 0.9)), false, false),
            };
            // As the titles show, StepGroup governs the voltage series and StepGroup2 the current
            // series.
            var setup = new GraphSetupOneDatasetViewModel(sets, 1) { StepGroup = GraphGroup.NewSeries, StepGroup2 = GraphGroup.Split };
            var pm = new PlotModel();

            setup.BuildGraph(pm, 1);

            Assert.Equal(new[] { "xAxis", "yAxis1", "yAxis2" }, pm.Axes.Select(a => a.Key));
            // The current series has no step in its title because Split keeps it as one series.
            Assert.Equal(new[] { "A Step 1 Voltage (V)", "A Step 2 Voltage (V)", "A Current (A)" }, pm.Series.Select(s => s.Title));
            // A new series restarts elapsed time at zero; Split keeps one series broken by NaN
            // (also before the first point, whose step differs from the starting 0).
            Assert.Equal(new[] { new DataPoint(0, 1), new DataPoint(1, 2) }, SeriesPoints(pm, 0));
            Assert.Equal(new[] { new DataPoint(0, 3), new DataPoint(1, 4) }, SeriesPoints(pm, 1));
            // Four points plus two NaN breaks, one before the first point and one at the change
            // from step 1 to step 2: NaN, (0,0.1), (1,0.2), NaN, (2,0.3), (3,0.4); Split keeps the
            // original elapsed time.
            Assert.Equal(6, SeriesPoints(pm, 2).Count);
            Assert.True(double.IsNaN(SeriesPoints(pm, 2)[3].X));
            Assert.Equal(new DataPoint(2, 0.3), SeriesPoints(pm, 2)[4]);
            Assert.Equal("yAxis2", ((LineSeries)pm.Series[2]).YAxisKey);

            var y1 = new TableAxisViewModel();
            var y2 = new TableAxisViewModel();
            // A is flagged for both axes, so both table axes get its four rows, and MaxIndex is
            // its largest point index, 4.
            setup.BuildTable(y1, y2, 1);
            Assert.Equal(4, y1.DataSets.Single().Rows.Count);
            Assert.Equal(4, y1.Indexes.MaxIndex);
            Assert.Equal("A", y2.DataSets.Single().Name);

            // Without step grouping, a change of repeat still starts a new series.
            setup = new GraphSetupOneDatasetViewModel(new ObservableCollection<DataViewModel> { DataSet(1, "R", TwoRepeats(), true, false) }, 1)
            {
                // The steps alternate 2, 1, 2, 1, yet only the repeat change between the second
                // and third points splits the data, which gives two series.
                RepeatGroup = GraphGroup.NewSeries, YAxis2 = YAxisOptions.None
            };
            pm = new PlotModel();
            setup.BuildGraph(pm, 1);
            Assert.Equal(new[] { "R Repeat 1 Voltage (V)", "R Repeat 2 Voltage (V)" }, pm.Series.Select(s => s.Title));
        }

        [Fact]
        public void AxisExpressionIsEvaluatedPerPointAndABadOneKeepsTheLastGoodText()
        {
            var sets = new ObservableCollection<DataViewModel> { DataSet(1, "A", TwoSteps, true, false) };
            var setup = new GraphSetupOneDatasetViewModel(sets, 1) { YAxis1 = YAxisOptions.Expression, YAxis2 = YAxisOptions.None };
            setup.YAxis1Expression = "VOLTAGE*CURRENT+1";

            // A setter that fails to parse throws and leaves the previous expression in place.
            Assert.ThrowsAny<Exception>(() => setup.YAxis1Expression = "VOLTAGE*(");
            Assert.Equal("VOLTAGE*CURRENT+1", setup.YAxis1Expression);

            var pm = new PlotModel();
            setup.BuildGraph(pm, 1);
            Assert.Equal("A Expression (VOLTAGE*CURRENT+1)", pm.Series.Single().Title);
            // Worked values: 1*0.1+1=1.1, 2*0.2+1=1.4, 3*0.3+1=1.9, 4*0.4+1=2.6; rounding removes
            // floating-point noise such as 3*0.3 not being exactly 0.9.
            Assert.Equal(new[] { 1.1, 1.4, 1.9, 2.6 }, SeriesPoints(pm, 0).Select(p => Math.Round(p.Y, 9)));
        }

        [Theory]
        [InlineData(JoinOptions.MeasNum, 0)]
        [InlineData(JoinOptions.ElapsedTime, 0.1)]
        public void TwoDatasetsJoinXAndYPointsWithinTheTolerance(JoinOptions join, double tolerance)
        {
            // The Y set lacks index 1 and its clock runs 0.05 s behind. Both sets have number 1,
            // as after a removal, and are still two sets.
            var x = DataSet(1, "X", TwoSteps, false, false);
            // Points at indexes 2 to 4 and elapsed times 1.05 to 3.05 s, with currents 5, 6 and 7.
            var y = DataSet(1, "Y", Points((2, 1.05, 1, 0, 5.0), (3, 2.05, 2, 0, 6.0), (4, 3.05, 2, 0, 7.0)), false, false);
            var setup = new GraphSetupTwoDatasetsViewModel(new ObservableCollection<DataViewModel> { x, y }, 1)
            {
                // Type1 chooses whether X and Y1 points are paired by measurement number or by
                // elapsed time, within Tolerance1.
                XDataSet = x, Y1DataSet = y, Type1 = join, Tolerance1 = tolerance,
                XAxis = XAxisOptions.Voltage, YAxis1 = YAxisOptions.Current, YAxis2 = YAxisOptions.None
            };
            var pm = new PlotModel();

            setup.BuildGraph(pm, 1);

            Assert.Equal("X Voltage (V) vs Y Current (A)", pm.Series.Single().Title);
            // Either way, X voltages 2, 3 and 4 pair with Y currents 5, 6 and 7, and X's first
            // point is dropped: index 1 has no partner, and time 0 is 1.05 s from the nearest Y
            // time, which is beyond 0.1.
            Assert.Equal(new[] { new DataPoint(2, 5), new DataPoint(3, 6), new DataPoint(4, 7) }, SeriesPoints(pm, 0));

            // Without step grouping, a change of repeat still starts a new series.
            var r = DataSet(2, "R", TwoRepeats(), false, false);
            // Joining the set with itself pairs every point.
            setup.XDataSet = r;
            setup.Y1DataSet = r;
            setup.RepeatGroup = GraphGroup.NewSeries;
            pm = new PlotModel();
            setup.BuildGraph(pm, 1);
            Assert.Equal(2, pm.Series.Count);
        }

        [Fact]
        public void AbsoluteTimeGivesOneTimeSeriesOnADateAxis()
        {
            var sets = new ObservableCollection<DataViewModel> { DataSet(1, "A", TwoSteps, true, false) };
            // StepGroup is NewSeries, but the test expects one series, so on absolute time the
            // steps do not split the data.
            var setup = new GraphSetupOneDatasetViewModel(sets, 1) { XAxis = XAxisOptions.AbsoluteTime, StepGroup = GraphGroup.NewSeries, YAxis2 = YAxisOptions.None };
            var pm = new PlotModel();

            setup.BuildGraph(pm, 1);

            Assert.IsType<OxyPlot.Axes.DateTimeAxis>(pm.Axes[0]);
            var items = (List<TimePlotItem>)((LineSeries)pm.Series.Single()).ItemsSource;
            // X holds the timestamp itself; the fourth point is at step 2, and its time is not
            // reset to the step start.
            Assert.Equal(Start.AddSeconds(3), items[3].X);
        }

        [Fact]
        public void ChangingTheDataSetListAsksTheOwnerToRebuild()
        {
            var sets = new ObservableCollection<DataViewModel>();
            var graph = new GraphSetupViewModel(sets, 1);
            var raised = new List<string>();
            // Records every property name raised, so the test can check that exactly one was
            // raised.
            graph.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            sets.Add(DataSet(1, "A", TwoSteps, true, false));

            Assert.Equal(new[] { "GraphType" }, raised);
        }
    }
}
