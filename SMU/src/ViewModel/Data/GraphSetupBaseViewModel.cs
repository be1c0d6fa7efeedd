using MvvmHelper;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SMU.Model;
using SMU.Model.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SMU.ViewModel.Data
{
    /// <summary>
    /// Base of the graph types: what goes on the X axis and the two Y axes, their scales and
    /// expressions, how steps and repeats group the series, and the code that turns data points
    /// into series and table rows. Any change, including a change to the data set list, is raised
    /// so the owner rebuilds the graph and table.
    /// </summary>
    public abstract class GraphSetupBaseViewModel : ObservableObject
    {
        #region Data

        protected Expression xAxisExpression;
        protected Expression yAxis1Expression;
        protected Expression yAxis2Expression;

        private XAxisOptions xAxis;
        private AxisType xAxisType;
        private YAxisOptions yAxis1;
        private AxisType yAxis1Type;
        private YAxisOptions yAxis2;
        private AxisType yAxis2Type;
        private GraphGroup stepGroup;
        private GraphGroup repeatGroup;
        private GraphGroup stepGroup2;
        private GraphGroup repeatGroup2;

        #endregion

        #region Constructors

        /// <summary>
        /// The data set list is shared with the owner. The graph starts as voltage on Y1 and
        /// current on Y2 against elapsed time, all linear and ungrouped, with empty expressions.
        /// </summary>
        protected GraphSetupBaseViewModel(ObservableCollection<DataViewModel> dataSets, string name, string description, int plotNumber)
        {
            DataSets = dataSets;
            Name = name;
            Description = description;
            PlotNumber = plotNumber;

            xAxisExpression = new Expression(ExpressionType.Graph) { Value = "" };
            yAxis1Expression = new Expression(ExpressionType.Graph) { Value = "" };
            yAxis2Expression = new Expression(ExpressionType.Graph) { Value = "" };

            xAxis = XAxisOptions.ElapsedTime;
            xAxisType = AxisType.Linear;
            yAxis1 = YAxisOptions.Voltage;
            yAxis1Type = AxisType.Linear;
            yAxis2 = YAxisOptions.Current;
            yAxis2Type = AxisType.Linear;
            stepGroup = GraphGroup.None;
            repeatGroup = GraphGroup.None;
            stepGroup2 = GraphGroup.None;
            repeatGroup2 = GraphGroup.None;

            DataSets.CollectionChanged += DataSets_CollectionChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The graph type's name, as listed for the user.
        /// </summary>
        public string Name { get; }

        public string Description { get; }

        public int PlotNumber { get; }

        public ObservableCollection<DataViewModel> DataSets { get; }

        public XAxisOptions XAxis
        {
            get => xAxis;
            set
            {
                if (xAxis != value)
                {
                    xAxis = value;
                    RaisePropertyChanged();
                }
            }
        }

        public AxisType XAxisType
        {
            get => xAxisType;
            set
            {
                if (xAxisType != value)
                {
                    xAxisType = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The formula plotted when XAxis is Expression.
        /// </summary>
        public string XAxisExpression
        {
            get => xAxisExpression.Value;
            set
            {
                SetExpression(xAxisExpression, value);
                RaisePropertyChanged();
            }
        }

        public YAxisOptions YAxis1
        {
            get => yAxis1;
            set
            {
                if (yAxis1 != value)
                {
                    yAxis1 = value;
                    RaisePropertyChanged();
                }
            }
        }

        public AxisType YAxis1Type
        {
            get => yAxis1Type;
            set
            {
                if (yAxis1Type != value)
                {
                    yAxis1Type = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string YAxis1Expression
        {
            get => yAxis1Expression.Value;
            set
            {
                SetExpression(yAxis1Expression, value);
                RaisePropertyChanged();
            }
        }

        public YAxisOptions YAxis2
        {
            get => yAxis2;
            set
            {
                if (yAxis2 != value)
                {
                    yAxis2 = value;
                    RaisePropertyChanged();
                }
            }
        }

        public AxisType YAxis2Type
        {
            get => yAxis2Type;
            set
            {
                if (yAxis2Type != value)
                {
                    yAxis2Type = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string YAxis2Expression
        {
            get => yAxis2Expression.Value;
            set
            {
                SetExpression(yAxis2Expression, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// How a change of step splits the Y1 series; RepeatGroup does the same for a change of
        /// repeat.
        /// </summary>
        public GraphGroup StepGroup
        {
            get => stepGroup;
            set
            {
                if (stepGroup != value)
                {
                    stepGroup = value;
                    RaisePropertyChanged();
                }
            }
        }

        public GraphGroup RepeatGroup
        {
            get => repeatGroup;
            set
            {
                if (repeatGroup != value)
                {
                    repeatGroup = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The grouping of the Y2 series.
        /// </summary>
        public GraphGroup StepGroup2
        {
            get => stepGroup2;
            set
            {
                if (stepGroup2 != value)
                {
                    stepGroup2 = value;
                    RaisePropertyChanged();
                }
            }
        }

        public GraphGroup RepeatGroup2
        {
            get => repeatGroup2;
            set
            {
                if (repeatGroup2 != value)
                {
                    repeatGroup2 = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        #region Graph and table

        /// <summary>
        /// Rebuilds the axes and series of the plot from the data sets.
        /// </summary>
        public abstract void BuildGraph(PlotModel pm, int plotNumber);

        /// <summary>
        /// Refills the Y1 and Y2 tables from the data sets.
        /// </summary>
        public abstract void BuildTable(TableAxisViewModel tavm1, TableAxisViewModel tavm2, int plotNumber);

        /// <summary>
        /// Turns the points of one data set into one or more series. A step change takes
        /// precedence over a repeat change; with NewSeries the points so far become their own
        /// series, and with Split a NaN point breaks the line inside the same series. Absolute
        /// time gives one time series.
        /// </summary>
        protected void AddDataToGraph(XAxisOptions xAxis, YAxisOptions yAxis, PlotModel pm, List<SMUDataPoint> points, string seriesName,
            string xAxisKey, string yAxisKey, GraphGroup stepGroup, GraphGroup repeatGroup, AxisType xAxisType, AxisType yAxisType, ref int seriesNumber, Expression yAxisExpression)
        {
            List<DataPoint> dataPoints = new List<DataPoint>();
            List<TimePlotItem> timePlotItems = new List<TimePlotItem>();
            double xOffset = 0;

            // Starting at 0 means a first point with step or repeat above 0 counts as a change.
            uint lastStep = 0;
            uint lastRepeat = 0;

            string newSeriesName;

            SetExpressionPoints(xAxis, yAxis, points, yAxisExpression);

            for (int i = 0; i < points.Count; i++)
            {
                SMUDataPoint point = points[i];
                uint step = point.Step;
                uint repeat = point.Repeat;

                double x = GetXValue(xAxis, point, i);

                // Log axes cannot show zero or negative values, so magnitudes are plotted.
                if (xAxisType == AxisType.Log)
                    x = Math.Abs(x);

                if (yAxis != YAxisOptions.None)
                {
                    double y = GetYValue(yAxis, point, i, yAxisExpression);

                    if (yAxisType == AxisType.Log)
                        y = Math.Abs(y);

                    bool split = false;
                    bool newSeriesTemp = false;

                    if (stepGroup != GraphGroup.None && step != lastStep)
                    {
                        split = stepGroup == GraphGroup.Split;
                        newSeriesTemp = stepGroup == GraphGroup.NewSeries;
                    }
                    else if (repeat != lastRepeat)
                    {
                        split = repeatGroup == GraphGroup.Split;
                        newSeriesTemp = repeatGroup == GraphGroup.NewSeries;
                    }

                    if (xAxis == XAxisOptions.AbsoluteTime)
                    {
                        timePlotItems.Add(new TimePlotItem(point.Time, y));
                    }
                    else
                    {
                        if (newSeriesTemp)
                        {
                            // The closed series is named after its own step and repeat.
                            newSeriesName = FormatSeriesName(xAxis, seriesName, stepGroup, repeatGroup, lastStep, lastRepeat);
                            AddXYSeries(pm, dataPoints, xAxisKey, yAxisKey, newSeriesName, yAxis, ref seriesNumber, yAxisExpression.Value);
                            dataPoints = new List<DataPoint>();
                            // Each new series restarts elapsed time at zero.
                            if (xAxis == XAxisOptions.ElapsedTime)
                            {
                                xOffset = x;
                            }
                            lastRepeat = repeat;
                            lastStep = step;
                        }
                        else if (split)
                        {
                            dataPoints.Add(new DataPoint(double.NaN, double.NaN));
                            lastRepeat = repeat;
                            lastStep = step;
                        }
                        dataPoints.Add(new DataPoint(x - xOffset, y));
                    }
                }
            }

            newSeriesName = FormatSeriesName(xAxis, seriesName, stepGroup, repeatGroup, lastStep, lastRepeat);
            if (xAxis == XAxisOptions.AbsoluteTime)
            {
                AddTimeSeries(pm, timePlotItems, xAxisKey, yAxisKey, newSeriesName, yAxis, ref seriesNumber, yAxisExpression.Value);
            }
            else
            {
                AddXYSeries(pm, dataPoints, xAxisKey, yAxisKey, newSeriesName, yAxis, ref seriesNumber, yAxisExpression.Value);
            }
        }

        /// <summary>
        /// Adds one table of the data set's points: index, step, repeat, X and Y. The rows follow
        /// the points' order and are not grouped.
        /// </summary>
        protected void AddDataToTable(XAxisOptions xAxis, YAxisOptions yAxis, List<SMUDataPoint> points, string seriesName, DateTime startDate, TableAxisViewModel gvm, Expression yAxisExpression)
        {
            TableData td = new TableData(xAxis, yAxis, seriesName, xAxisExpression, yAxisExpression);
            SetExpressionPoints(xAxis, yAxis, points, yAxisExpression);
            for (int i = 0; i < points.Count; i++)
            {
                SMUDataPoint point = points[i];
                if (yAxis != YAxisOptions.None)
                {
                    double y = GetYValue(yAxis, point, i, yAxisExpression);

                    if (xAxis == XAxisOptions.AbsoluteTime)
                    {
                        td.AddRow(point.Index, point.Step, point.Repeat, point.Time, y);
                    }
                    else
                    {
                        td.AddRow(point.Index, point.Step, point.Repeat, GetXValue(xAxis, point, i), y, xAxis, yAxis);
                    }
                }
            }
            gvm.DataSets.Add(td);
        }

        /// <summary>
        /// The name of one series: the data set's name, then the step and repeat it holds when
        /// those start new series. Absolute-time data is never split, so it keeps the plain name.
        /// </summary>
        protected string FormatSeriesName(XAxisOptions xAxis, string seriesName, GraphGroup stepGroup, GraphGroup repeatGroup, uint step, uint repeat)
        {
            string name = seriesName;
            if (xAxis == XAxisOptions.AbsoluteTime)
            {
                return name;
            }
            if (stepGroup == GraphGroup.NewSeries)
            {
                name += $" Step {step}";
            }
            if (repeatGroup == GraphGroup.NewSeries)
            {
                name += $" Repeat {repeat}";
            }
            return name;
        }

        /// <summary>
        /// Adds a line series of X/Y points on the given axes, titled with its name and what the
        /// Y axis shows, in the next series colour and line style. An empty list adds nothing.
        /// </summary>
        protected void AddXYSeries(PlotModel pm, List<DataPoint> points, string xAxisKey, string yAxisKey, string seriesName, YAxisOptions yAxis, ref int seriesNumber, string expression)
        {
            if (points.Count == 0)
            {
                return;
            }
            LineSeries series = NewSeries(xAxisKey, yAxisKey, seriesName, yAxis, seriesNumber, expression);
            series.ItemsSource = points;
            pm.Series.Add(series);
            seriesNumber++;
        }

        /// <summary>
        /// As AddXYSeries, for points against absolute time.
        /// </summary>
        protected void AddTimeSeries(PlotModel pm, List<TimePlotItem> points, string xAxisKey, string yAxisKey, string seriesName, YAxisOptions yAxis, ref int seriesNumber, string expression)
        {
            if (points.Count == 0)
            {
                return;
            }
            LineSeries series = NewSeries(xAxisKey, yAxisKey, seriesName, yAxis, seriesNumber, expression);
            series.ItemsSource = points;
            series.Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((TimePlotItem)item).X), ((TimePlotItem)item).Y);
            pm.Series.Add(series);
            seriesNumber++;
        }

        #endregion

        #region Helpers

        private static LineSeries NewSeries(string xAxisKey, string yAxisKey, string seriesName, YAxisOptions yAxis, int seriesNumber, string expression)
        {
            GraphSeriesSettings settings = GraphColours.GetSeriesColour(seriesNumber);
            string yTitle = yAxis == YAxisOptions.Expression ? $"Expression ({expression})" : Helpers.GetStringValue(yAxis);
            return new LineSeries
            {
                Title = $"{seriesName} {yTitle}",
                XAxisKey = xAxisKey,
                YAxisKey = yAxisKey,
                Color = settings.Colour,
                LineStyle = settings.LineStyle
            };
        }

        /// <summary>
        /// Points the expressions the axes use at the data set, so a point is evaluated by its
        /// index.
        /// </summary>
        private void SetExpressionPoints(XAxisOptions xAxis, YAxisOptions yAxis, List<SMUDataPoint> points, Expression yAxisExpression)
        {
            if (xAxis == XAxisOptions.Expression)
            {
                xAxisExpression.DataPoints = points;
            }
            if (yAxis == YAxisOptions.Expression)
            {
                yAxisExpression.DataPoints = points;
            }
        }

        /// <summary>
        /// The X value of a point; a missing reading, or an expression that is empty, gives NaN
        /// and so a gap in the line.
        /// </summary>
        private double GetXValue(XAxisOptions xAxis, SMUDataPoint point, int index)
        {
            switch (xAxis)
            {
                case XAxisOptions.Voltage:
                    return point.VoltageV ?? double.NaN;
                case XAxisOptions.Current:
                    return point.CurrentA ?? double.NaN;
                case XAxisOptions.Power:
                    return point.PowerW ?? double.NaN;
                case XAxisOptions.Resistance:
                    return point.ResistanceOhm ?? double.NaN;
                case XAxisOptions.Expression:
                    return Evaluate(xAxisExpression, index);
                default:
                    return point.ElapsedTimeS;
            }
        }

        private static double GetYValue(YAxisOptions yAxis, SMUDataPoint point, int index, Expression yAxisExpression)
        {
            switch (yAxis)
            {
                case YAxisOptions.Voltage:
                    return point.VoltageV ?? double.NaN;
                case YAxisOptions.Current:
                    return point.CurrentA ?? double.NaN;
                case YAxisOptions.Power:
                    return point.PowerW ?? double.NaN;
                case YAxisOptions.Resistance:
                    return point.ResistanceOhm ?? double.NaN;
                case YAxisOptions.Expression:
                    return Evaluate(yAxisExpression, index);
                default:
                    return double.NaN;
            }
        }

        private static double Evaluate(Expression expression, int index)
        {
            IFunction function = expression.Function;
            return function == null ? double.NaN : function.Evaluate(index);
        }

        /// <summary>
        /// Sets an axis formula. Text that does not parse is refused: the expression keeps its
        /// last good text, so later rebuilds still evaluate, and the parse error goes on to the
        /// binding.
        /// </summary>
        private static void SetExpression(Expression expression, string value)
        {
            string previous = expression.Value;
            try
            {
                expression.Value = value;
            }
            catch
            {
                expression.Value = previous;
                throw;
            }
        }

        /// <summary>
        /// A data set added, removed or replaced changes every graph built from the list.
        /// </summary>
        private void DataSets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(DataSets));
        }

        #endregion
    }
}
