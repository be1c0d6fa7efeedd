/*
 * Builds an OxyPlot chart and a pair of tables in which the X values come from one dataset and
 * each of up to two Y axes takes its values from another dataset. When the X and Y datasets are
 * the same object, its points are used as they are. Otherwise BuildDataSet pairs each point of one
 * dataset with the first point of the other whose join value lies within the tolerance. The join
 * value is the measurement number, elapsed time, a measured quantity or absolute time, and each
 * pair becomes an XYDataPoint. BuildGraph feeds each list to AddDataToGraph, which cuts it into
 * series by step or repeat, and BuildTable feeds the same lists to AddDataToTable. The left axis
 * (Type1, Tolerance1, GroupUsingXAxis1) and the right axis (the 2 counterparts) keep separate join
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SMU.Model;
using System.Collections.ObjectModel;
using SMU.Model.Data;
using OxyPlot;
using OxyPlot.Axes;

namespace SMU.ViewModel.Data
{
    /// <summary>
    /// The second choice offered by GraphSetupViewModel. Members used here but not declared here,
    /// such as XAxis, StepGroup, DataSets and the axis expressions, come from
    /// GraphSetupBaseViewModel.
    /// </summary>
    public class GraphSetupTwoDatasetsViewModel: GraphSetupBaseViewModel
    {
        /// <summary>
        /// Dataset that supplies the X values, while the Y1 and Y2 datasets supply the left and
        /// right Y values. While the X dataset or an axis's Y dataset is null, that axis gets no
        /// series and no table rows.
        /// </summary>
        private DataViewModel? xDataSet;
        private DataViewModel? y1DataSet;
        private DataViewModel? y2DataSet;
        /// <summary>
        /// Join settings for the left axis: which quantity must match between the X and Y1 points,
        /// and how far apart two values may be. The fields ending in 2 do the same for the right
        /// axis.
        /// </summary>
        private JoinOptions type1;
        private double tolerance1;
        private JoinOptions type2;
        private double tolerance2;
        /// <summary>
        /// When true, the index, step and repeat kept on each joined point come from the X
        /// dataset's point; when false, they come from the Y dataset's point. Step and repeat
        /// grouping in the graph follows whichever side is chosen.
        /// </summary>
        private bool groupUsingXAxis1;
        private bool groupUsingXAxis2;

        public GraphSetupTwoDatasetsViewModel(ObservableCollection<DataViewModel> dataSets, int plotNumber) : base(dataSets, "Two Datasets", "Each plot comes from two separate datasets", plotNumber)
        {
            // The default join matches measurement numbers exactly. With tolerance 0, a point
            // pairs only with a point of equal Index.
            Type1 = JoinOptions.MeasNum;
            Tolerance1 = 0;
            Type2 = JoinOptions.MeasNum;
            Tolerance2 = 0;
        }

        /// <summary>
        /// DataViewModel instances are compared by reference, so assigning the dataset already
        /// selected raises no change.
        /// </summary>
        public DataViewModel? XDataSet { get => xDataSet; set 
            { 
                if(xDataSet != value) 
                {
                    xDataSet = value;
                    RaisePropertyChanged();
                } 
            } 
        }

        public DataViewModel? Y1DataSet { get => y1DataSet; set 
            { 
                if(y1DataSet != value)
                {
                    y1DataSet = value;
                    RaisePropertyChanged();
                }
            } 
        }

        public DataViewModel? Y2DataSet { get => y2DataSet; set
            { 
                if(y2DataSet != value)
                {
                    y2DataSet = value;
                    RaisePropertyChanged();
                }
            } 
        }

        public JoinOptions Type1 { get => type1; set 
            { 
                if (type1 != value) 
                { 
                    type1 = value; RaisePropertyChanged();
                }
            } 
        }

        public double Tolerance1 { get => tolerance1; set 
            { 
                if(tolerance1 != value)
                {
                    tolerance1 = value; RaisePropertyChanged();
                }
            } 
        }

        public JoinOptions Type2 { get => type2; set 
            { 
                if(type2 != value)
                {
                    type2 = value; RaisePropertyChanged();
                }
            } 
        }

        public double Tolerance2 { get => tolerance2; set 
            { 
                if(tolerance2 != value)
                {
                    tolerance2 = value; RaisePropertyChanged();
                }
            } 
        }

        public bool GroupUsingXAxis1 { get => groupUsingXAxis1; set
            {
                if(groupUsingXAxis1 != value)
                {
                    groupUsingXAxis1 = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool GroupUsingXAxis2 { get => groupUsingXAxis2; set
            {
                if(groupUsingXAxis2 !=value)
                {
                    groupUsingXAxis2 = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Rebuilds every axis and series of pm from scratch. Series find their axes through the
        /// string keys set below, so AddDataToGraph must receive the same keys that the axes were
        /// given here.
        /// </summary>
        public override void BuildGraph(PlotModel pm, int plotNumber)
        {
            int seriesNumber = 0;
            string horAxisName = "xAxis";
            string verAxisName1 = "yAxis1";
            string verAxisName2 = "yAxis2";

            // Clearing first stops repeated builds from stacking several axes under the same key.
            pm.Axes.Clear();

            // Absolute time gets a date-time axis labelled hours:minutes:seconds, and XAxisType is
            // not consulted in this case.
            if (XAxis == XAxisOptions.AbsoluteTime)
            {
                DateTimeAxis dtAxis = new DateTimeAxis();
                dtAxis.Key = horAxisName;
                dtAxis.StringFormat = "HH:mm:ss";
                dtAxis.MinorGridlineStyle = LineStyle.Dot;
                dtAxis.IntervalType = DateTimeIntervalType.Seconds;
                dtAxis.MinorIntervalType = DateTimeIntervalType.Seconds;
                dtAxis.MajorGridlineColor = OxyColors.LightGray;
                dtAxis.MajorGridlineStyle = LineStyle.Dot;
                dtAxis.Position = AxisPosition.Bottom;
                dtAxis.AxislineColor = OxyColors.White;
                dtAxis.TicklineColor = OxyColors.White;
                dtAxis.Title = "Absolute Time";
                pm.Axes.Add(dtAxis);
            }
            else
            {
                // Axis titles use the enum's string value, except for expressions, which show the
                // expression itself in brackets.
                string title = Helpers.GetStringValue(XAxis);
                if (XAxis == XAxisOptions.Expression)
                    title = "Expression (" + XAxisExpression + ")";

                switch (XAxisType)
                {
                    case AxisType.Linear:
                        LinearAxis la = new LinearAxis();
                        la.Key = horAxisName;
                        la.Title = title;
                        la.MajorGridlineColor = OxyColors.LightGray;
                        la.MajorGridlineStyle = LineStyle.Dot;
                        la.Position = AxisPosition.Bottom;
                        la.AxislineColor = OxyColors.White;
                        la.TicklineColor = OxyColors.White;
                        pm.Axes.Add(la);
                        break;
                    case AxisType.Log:
                        LogarithmicAxis log = new LogarithmicAxis();
                        log.Key = horAxisName;
                        log.Title = title;
                        log.MajorGridlineColor = OxyColors.LightGray;
                        log.MajorGridlineStyle = LineStyle.Dot;
                        log.Position = AxisPosition.Bottom;
                        log.AxislineColor = OxyColors.White;
                        log.TicklineColor = OxyColors.White;
                        pm.Axes.Add(log);
                        break;
                }
            }

            // The left axis is given no Position, so it takes OxyPlot's default place for a
            // vertical axis. It is not created at all when YAxis1 is None.
            if(YAxis1 != YAxisOptions.None)
            {
                string title = Helpers.GetStringValue(YAxis1);
                if (YAxis1 == YAxisOptions.Expression)
                    title = "Expression (" + YAxis1Expression + ")";

                switch (YAxis1Type)
                {
                    case AxisType.Linear:
                        LinearAxis la = new LinearAxis();
                        la.Key = verAxisName1;
                        la.Title = title;
                        la.MajorGridlineColor = OxyColors.LightGray;
                        la.MajorGridlineStyle = LineStyle.Dot;
                        la.AxislineColor = OxyColors.White;
                        la.TicklineColor = OxyColors.White;

                        pm.Axes.Add(la);
                        break;
                    case AxisType.Log:
                        LogarithmicAxis log = new LogarithmicAxis();
                        log.Key = verAxisName1;
                        log.Title = title;
                        log.MajorGridlineColor = OxyColors.LightGray;
                        log.MajorGridlineStyle = LineStyle.Dot;
                        log.AxislineColor = OxyColors.White;
                        log.TicklineColor = OxyColors.White;
                        pm.Axes.Add(log);
                        break;
                }
            }

            // The right axis sets no gridline style, so only the left axis draws horizontal
            // gridlines.
            if(YAxis2 != YAxisOptions.None)
            {
                string title = Helpers.GetStringValue(YAxis2);
                if (YAxis2 == YAxisOptions.Expression)
                    title = "Expression (" + YAxis2Expression + ")";

                switch (YAxis2Type)
                {
                    case AxisType.Linear:
                        LinearAxis la = new LinearAxis();
                        la.Key = verAxisName2;
                        la.Title = title;
                        la.AxislineColor = OxyColors.White;
                        la.TicklineColor = OxyColors.White;
                        la.Position = AxisPosition.Right;


                        pm.Axes.Add(la);
                        break;
                    case AxisType.Log:
                        LogarithmicAxis log = new LogarithmicAxis();
                        log.Key = verAxisName2;
                        log.Title = title;
                        log.AxislineColor = OxyColors.White;
                        log.TicklineColor = OxyColors.White;
                        log.Position = AxisPosition.Right;
                        pm.Axes.Add(log);
                        break;
                }
            }

            // Series are cleared only after the axes are rebuilt, and they are then added left
            // axis first, then right axis.
            pm.PlotAreaBorderColor = OxyColors.White;
            pm.Series.Clear();

            // Recomputed for series names using the same rule as the X axis title above.
            string xAxisTitle = Helpers.GetStringValue(XAxis);
            if (XAxis == XAxisOptions.Expression)
                xAxisTitle = "Expression (" + XAxisExpression + ")";

            //Add Left Axis First
            if (DataSets.Count > 0 && YAxis1 != YAxisOptions.None && XDataSet != null && Y1DataSet != null)
            {
                // The name joins the X file name, the X axis title and the Y1 file name.
                // FormatSeriesName later builds each series' final name from it.
                string y1Name = $"{XDataSet.Filename} {xAxisTitle} vs {Y1DataSet.Filename}";

                //First check if the datasets are the same.
                if (XDataSet == Y1DataSet)
                {
                    //Add Series from XDataSet
                    AddDataToGraph(XAxis, YAxis1, pm, XDataSet.Points.Points, y1Name,
                        horAxisName, verAxisName1, StepGroup, RepeatGroup, XAxisType, YAxis1Type, ref seriesNumber, yAxis1Expression);
                }
                else
                {
                    //Build the List
                    List<XYDataPoint> points = BuildDataSet(XDataSet, Y1DataSet, Type1, Tolerance1, GroupUsingXAxis1, YAxis1, xAxisExpression, yAxis1Expression);
                    //Add the Data

                    AddDataToGraph(XAxis, YAxis1, pm, points, y1Name,
                        horAxisName, verAxisName1, StepGroup, RepeatGroup, XAxisType, YAxis1Type, ref seriesNumber, yAxis1Expression);

                }
                
            }


            // The right axis follows the left-axis path with the second join settings and
            // groupings. seriesNumber keeps counting from where the left axis stopped.
            if (DataSets.Count > 0 && YAxis2 != YAxisOptions.None && XDataSet != null && Y2DataSet != null)
            {
                string y2Name = $"{XDataSet.Filename} {xAxisTitle} vs {Y2DataSet.Filename}";

                //first check the easy route where the datasets are the same
                if (XDataSet == Y2DataSet)
                {
                    //Data is already in order. Go ahead and add it.
                    AddDataToGraph(XAxis, YAxis2, pm, XDataSet.Points.Points, y2Name,
                        horAxisName, verAxisName2, StepGroup2, RepeatGroup2, XAxisType, YAxis2Type, ref seriesNumber, yAxis2Expression);
                }
                else
                {
                    //have to rebuild the list
                    List<XYDataPoint> points = BuildDataSet(XDataSet, Y2DataSet, Type2, Tolerance2, GroupUsingXAxis2, YAxis2, xAxisExpression, yAxis2Expression);

                    //Add the data
                    AddDataToGraph(XAxis, YAxis2, pm, points, y2Name,
                        horAxisName, verAxisName2, StepGroup2, RepeatGroup2, XAxisType, YAxis2Type, ref seriesNumber, yAxis2Expression);
                }
            }

        }

        /// <summary>
        /// Turns points into line series on pm. Each point's step and repeat are compared with the
        /// group being collected. A change set to NewSeries flushes the points gathered so far as
        /// their own series. A change set to Split inserts a NaN gap into the current series. A
        /// step change is acted on first; repeat is checked only when StepGroup is None or the step
        /// is unchanged. When yAxis is None no point is added, but the final series is still
        /// created.
        /// </summary>
        internal void AddDataToGraph(XAxisOptions xAxis, YAxisOptions yAxis, PlotModel pm, List<XYDataPoint> points, string seriesName, 
            string xAxisKey, string yAxisKey, GraphGroup stepGroup, GraphGroup repeatGroup, AxisType xAxisType, AxisType yAxisType, ref int seriesNumber, Expression yAxisExpression)
        {
            List<DataPoint> dataPoints = new List<DataPoint>();
            List<TimePlotItem> timePlotItems = new List<TimePlotItem>();
            // X value at which the current elapsed-time series started. It is subtracted so that
            // each new series begins at zero.
            double xOffset = 0;

            // Step and repeat of the group being collected, starting at 0. They name each series
            // when it is flushed, and they advance only when a split or new series happens.
            uint lastStep = 0;
            uint lastRepeat = 0;

            //generate series
            string newSeriesName;

            foreach (XYDataPoint point in points)
            {

                double x = point.X;

                // Log axes take the magnitude, so negative readings plot at their absolute value.
                if (xAxisType == AxisType.Log)
                    x = Math.Abs(x);

                if (yAxis != YAxisOptions.None)
                {

                    double y = point.Y;

                    if (yAxisType == AxisType.Log)
                        y = Math.Abs(y);

                    bool split = false;
                    bool newSeriesTemp = false;

                    //check if we are grouping by step or repeat
                    if (stepGroup != GraphGroup.None && point.Step != lastStep)
                    {
                        switch (stepGroup)
                        {
                            case GraphGroup.None:
                                break;
                            case GraphGroup.Split:
                                split = true;
                                break;
                            case GraphGroup.NewSeries:
                                newSeriesTemp = true;
                                break;
                        }
                    }
                    else if (point.Repeat != lastRepeat)
                    {
                        switch (repeatGroup)
                        {
                            case GraphGroup.None:
                                break;
                            case GraphGroup.Split:
                                split = true;
                                break;
                            case GraphGroup.NewSeries:
                                newSeriesTemp = true;
                                break;
                        }
                    }


                    // Absolute-time points all go into one time series. The split and new-series
                    // flags are not acted on in this branch, and lastStep and lastRepeat stay
                    // unchanged.
                    if (xAxis == XAxisOptions.AbsoluteTime)
                    {
                        timePlotItems.Add(new TimePlotItem(point.DtX, y));
                    }
                    else if (xAxis == XAxisOptions.ElapsedTime)
                    {
                        //subtract the xOffset to get to 0
                        // Add a time series, reset the values and start anew
                        if (newSeriesTemp)
                        {
                            // The series being closed is named from lastStep and lastRepeat, the
                            // group it holds, before they move on to this point's values.
                            newSeriesName = FormatSeriesName(xAxis, seriesName, stepGroup, repeatGroup, lastStep, lastRepeat);
                            AddXYSeries(pm, dataPoints, xAxisKey, yAxisKey, newSeriesName, yAxis, ref seriesNumber, yAxisExpression.Value);
                            dataPoints = new List<DataPoint>();
                            timePlotItems = new List<TimePlotItem>();
                            // Example: with NewSeries on steps, X values 3 and 4 of step 2 that
                            // follow step 1 become 0 and 1 in the new series, because xOffset
                            // becomes 3.
                            xOffset = point.X;
                            lastRepeat = point.Repeat;
                            lastStep = point.Step;
                        }
                        else if (split)
                        {
                            //goto the next series, but we have to insert a breakpoint first.
                            dataPoints.Add(new DataPoint(double.NaN, double.NaN));
                            lastRepeat = point.Repeat;
                            lastStep = point.Step;
                        }

                        // This uses point.X, not the log-adjusted x, so on the elapsed-time path
                        // the absolute value taken above is not applied to X.
                        dataPoints.Add(new DataPoint(point.X - xOffset, y));

                    }
                    else
                    {
                        // For other X choices the values stay as they are, apart from the log
                        // absolute value, and no offset is applied.
                        if (newSeriesTemp)
                        {
                            newSeriesName = FormatSeriesName(xAxis, seriesName, stepGroup, repeatGroup, lastStep, lastRepeat);
                            AddXYSeries(pm, dataPoints, xAxisKey, yAxisKey, newSeriesName, yAxis, ref seriesNumber, yAxisExpression.Value);
                            dataPoints = new List<DataPoint>();

                            lastRepeat = point.Repeat;
                            lastStep = point.Step;
                        }
                        else if (split)
                        {
                            //goto the next series, but we have to insert a breakpoint first.
                            dataPoints.Add(new DataPoint(double.NaN, double.NaN));
                            lastRepeat = point.Repeat;
                            lastStep = point.Step;
                        }
                        dataPoints.Add(new DataPoint(x, y));
                    }
                }
            }


            //generate series
            newSeriesName = FormatSeriesName(xAxis, seriesName, stepGroup, repeatGroup, lastStep, lastRepeat);

            // add a series
            if (xAxis == XAxisOptions.AbsoluteTime)
            {
                // Absolute-time data becomes a single time series. Otherwise the remaining
                // dataPoints are flushed; they hold the last group, or every point if no new
                // series was started.
                AddTimeSeries(pm, timePlotItems, xAxisKey, yAxisKey, newSeriesName, yAxis, ref seriesNumber, yAxisExpression.Value);
            }
            else
            {
                AddXYSeries(pm, dataPoints, xAxisKey, yAxisKey, newSeriesName, yAxis, ref seriesNumber, yAxisExpression.Value);
            }
        }


        /// <summary>
        /// Joins two datasets point by point. The outer loop walks longList, which ends up holding
        /// whichever dataset has fewer points (the X dataset when the counts tie). For each outer
        /// point, the inner loop scans the other dataset, takes the first point whose join value
        /// lies within ±tolerance, and stops. Outer points with no match are left out, so the
        /// result never holds more entries than the smaller dataset, which is why that size sets
        /// the list's capacity. The work grows with the product of the two sizes.
        /// </summary>
        public List<XYDataPoint> BuildDataSet(DataViewModel xData, DataViewModel yData,
            JoinOptions join, double tolerance, bool groupUsingXAxis, YAxisOptions yAxis, Expression xAxisExpression, Expression yAxisExpression)
        {
            // A negative tolerance is treated as its magnitude, so the window is always symmetric
            // around the outer point's join value.
            tolerance = Math.Abs(tolerance);

            DataViewModel longList = xData;
            DataViewModel shortList = yData;

            bool xIsLong = true;

            int longerSize = xData.Points.Points.Count;

            // The comparison is strictly less than, so on equal counts the X dataset stays the
            // outer one.
            if (yData.Points.Points.Count < longerSize)
            {
                longerSize = yData.Points.Points.Count;
                longList = yData;
                shortList = xData;
                xIsLong = false;
            }

            List<XYDataPoint> points = new List<XYDataPoint>(longerSize);
            uint index;
            DateTime timeX, timeY;
            double valueX, valueY;

            foreach (SMUDataPoint point in longList.Points.Points)
            {
                // These defaults are never emitted: every added point has taken its tags, values
                // and times from either the outer point or its matched partner.
                index = 0;
                uint step = 0;
                uint repeat = 0;

                timeX = DateTime.Now;
                timeY = DateTime.Now;
                valueX = 0;
                valueY = 0;

                if (xIsLong)
                {
                    // Tags come from the side that GroupUsingXAxis selects; here the outer point
                    // is the X side.
                    if (groupUsingXAxis)
                    {
                        index = point.Index;
                        step = point.Step;
                        repeat = point.Repeat;
                    }

                    //get the X Value
                    valueX = ExtractValue(XAxis, point, xAxisExpression);
                    timeX = point.Time;
                }
                else
                {
                    // Here the outer point is the Y side, so it supplies the tags only when
                    // grouping does not follow the X dataset.
                    if(!groupUsingXAxis)
                    {
                        index = point.Index;
                        step = point.Step;
                        repeat = point.Repeat;
                    }
                    valueY = ExtractValue(yAxis, point, yAxisExpression);
                    timeY = point.Time;
                }

                //Get value to join over
                DateTime joinTime;
                double joinValue;

                // Absolute-time joins compare timestamps. Every other option compares a number
                // from ExtractValue; for example, MeasNum compares Index.
                if (join == JoinOptions.AbsoluteTime)
                {
                    joinTime = point.Time;
                    joinValue = 0;
                }
                else
                {
                    joinTime = DateTime.Now;
                    joinValue = ExtractValue(join, point);
                }

                foreach (SMUDataPoint point1 in shortList.Points.Points)
                {
                    if (join == JoinOptions.AbsoluteTime)
                    {

                        DateTime t = point1.Time;
                        // The window is inclusive and measured in seconds. With tolerance 0.5 and
                        // outer time t, any inner point from t − 0.5 s to t + 0.5 s matches.
                        if (joinTime.AddSeconds(-tolerance) <= t && joinTime.AddSeconds(tolerance) >= t)
                        {
                            if (xIsLong)
                            {
                                if (!groupUsingXAxis)
                                {
                                    index = point1.Index;
                                    step = point1.Step;
                                    repeat = point1.Repeat;
                                }
                                valueY = ExtractValue(yAxis, point1, yAxisExpression);
                                timeY = point1.Time;

                            }
                            else
                            {
                                if (groupUsingXAxis)
                                {
                                    index = point1.Index;
                                    step = point1.Step;
                                    repeat = point1.Repeat;
                                }
                                valueX = ExtractValue(XAxis, point1, xAxisExpression);
                                timeX = point1.Time;
                            }
                            XYDataPoint pt = new XYDataPoint(index, step, repeat, valueX, valueY, timeX, timeY);
                            points.Add(pt);
                            // The first match wins, and later inner points in the window are
                            // ignored even if they are closer.
                            break;
                        }
                    }
                    else
                    {
                        double v = ExtractValue(join, point1);

                        // Example: with an ElapsedTime join, tolerance 0.2 and an outer value of
                        // 5.0, the first inner point between 4.8 and 5.2 inclusive is paired.
                        if (joinValue - tolerance <= v && joinValue + tolerance >= v)
                        {
                            if (!xIsLong)
                            {
                                if(groupUsingXAxis)
                                {
                                    index = point1.Index;
                                    step = point1.Step;
                                    repeat = point1.Repeat;
                                }

                                valueX = ExtractValue(XAxis, point1, xAxisExpression);
                                timeX = point1.Time;
                            }
                            else
                            {
                                if(!groupUsingXAxis)
                                {
                                    index = point1.Index;
                                    step = point1.Step;
                                    repeat = point1.Repeat;
                                }
                                valueY = ExtractValue(yAxis, point1, yAxisExpression);
                                timeY = point1.Time;
                            }

                            XYDataPoint pt = new XYDataPoint(index, step, repeat, valueX, valueY, timeX, timeY);
                            points.Add(pt);
                            break;
                        }
                    }
                }
            }
            return points;
        }


        /// <summary>
        /// Reads the join quantity from a point. Options without their own case, such as
        /// AbsoluteTime, fall back to elapsed seconds, although BuildDataSet compares AbsoluteTime
        /// by timestamp without calling this.
        /// </summary>
        private double ExtractValue(JoinOptions join, SMUDataPoint point)
        {
            switch (join)
            {
                case JoinOptions.MeasNum:
                    return point.Index;
                case JoinOptions.ElapsedTime:
                    return point.ElapsedTimeS;
                case JoinOptions.Voltage:
                    return point.VoltageV.Value;
                case JoinOptions.Current:
                    return point.CurrentA.Value;
                case JoinOptions.Resistance:
                    return point.ResistanceOhm.Value;
                case JoinOptions.Power:
                    return point.PowerW.Value;
            }
            return point.ElapsedTimeS;
        }

        /// <summary>
        /// Reads the X-axis quantity of one point. The passed Expression's DataPoints is replaced
        /// by a list holding only this point, whatever the axis choice, and keeps that list after
        /// the call returns.
        /// </summary>
        private double ExtractValue(XAxisOptions join, SMUDataPoint point, Expression expression)
        {
            List<SMUDataPoint> pointList = new List<SMUDataPoint>()
            {
                point
            };

            expression.DataPoints = pointList;

            double x = 0;
            switch (join)
            {
                case XAxisOptions.ElapsedTime:
                    x = point.ElapsedTimeS;
                    break;
                case XAxisOptions.Voltage:
                    x = point.VoltageV.Value;
                    break;
                case XAxisOptions.Current:
                    x = point.CurrentA.Value;
                    break;
                case XAxisOptions.Power:
                    x = point.PowerW.Value;
                    break;
                case XAxisOptions.Resistance:
                    x = point.ResistanceOhm.Value;
                    break;
                case XAxisOptions.Expression:
                    // An expression with no Function yields 0.
                    if(expression.Function != null)
                        x = expression.Function.Evaluate(0);
                    break;
                // Choices without their own case, such as AbsoluteTime, yield elapsed seconds.
                default:
                    x = point.ElapsedTimeS;
                    break;
            }

            return x;
        }

        /// <summary>
        /// Y-axis counterpart of the method above. It has no ElapsedTime case, so any choice
        /// without its own case returns elapsed seconds through the default.
        /// </summary>
        private double ExtractValue(YAxisOptions join, SMUDataPoint point, Expression expression)
        {
            List<SMUDataPoint> pointList = new List<SMUDataPoint>()
            {
                point
            };

            expression.DataPoints = pointList;


            double x = 0;
            switch (join)
            {
                case YAxisOptions.Voltage:
                    x = point.VoltageV.Value;
                    break;
                case YAxisOptions.Current:
                    x = point.CurrentA.Value;
                    break;
                case YAxisOptions.Power:
                    x = point.PowerW.Value;
                    break;
                case YAxisOptions.Resistance:
                    x = point.ResistanceOhm.Value;
                    break;
                case YAxisOptions.Expression:
                    if(expression.Function != null)
                        x = expression.Function.Evaluate(0);
                    break;
                default:
                    x = point.ElapsedTimeS;
                    break;
            }

            return x;
        }

        /// <summary>
        /// Fills the left and right tables from the same joins that BuildGraph uses, giving one
        /// TableData per axis named after the X dataset's file. Both tables' DataSets are replaced
        /// first, so an axis that is off or lacks a dataset ends up with an empty table.
        /// </summary>
        public override void BuildTable(TableAxisViewModel tavm1, TableAxisViewModel tavm2, int plotNumber)
        {
            tavm1.DataSets = new ObservableCollection<TableData>();
            tavm2.DataSets = new ObservableCollection<TableData>();

            //Add Left Axis First
            if (DataSets.Count > 0 && YAxis1 != YAxisOptions.None && XDataSet != null && Y1DataSet != null)
            {
                //First check if the datasets are the same.
                if (XDataSet == Y1DataSet)
                {
                    //Add Series from XDataSet
                    AddDataToTable(XAxis, YAxis1, XDataSet.Points.Points, XDataSet.Filename, XDataSet.Points.StartTime, tavm1, yAxis1Expression);
                }
                else
                {
                    //Build the List
                    List<XYDataPoint> points = BuildDataSet(XDataSet, Y1DataSet, Type1, Tolerance1, GroupUsingXAxis1, YAxis1, xAxisExpression, yAxis1Expression);
                    //Add the Data
                    AddDataToTable(XAxis, YAxis1, points, XDataSet.Filename, XDataSet.Points.StartTime, tavm1, yAxis1Expression);
                }
            }
            if (DataSets.Count > 0 && YAxis2 != YAxisOptions.None && XDataSet != null && Y2DataSet != null)
            {
                //first check the easy route where the datasets are the same
                if (XDataSet == Y2DataSet)
                {
                    //Data is already in order. Go ahead and add it.
                    AddDataToTable(XAxis, YAxis2, XDataSet.Points.Points, XDataSet.Filename, XDataSet.Points.StartTime, tavm2, yAxis2Expression);
                }
                else
                {
                    //have to rebuild the list
                    List<XYDataPoint> points = BuildDataSet(XDataSet, Y2DataSet, Type2, Tolerance2, GroupUsingXAxis2, YAxis2, xAxisExpression, yAxis2Expression);

                    //Add the data
                    AddDataToTable(XAxis, YAxis2, points, XDataSet.Filename, XDataSet.Points.StartTime, tavm2, yAxis2Expression);
                }
            }

            // Runs only after both tables have received all their rows.
            tavm1.UpdateMaxIndex();
            tavm2.UpdateMaxIndex();
        }

        /// <summary>
        /// Adds one TableData with a row per point, or with no rows when yAxis is None. The table
        /// is added to gvm even when it is empty.
        /// </summary>
        internal void AddDataToTable(XAxisOptions xAxis, YAxisOptions yAxis, List<XYDataPoint> points, string seriesName, DateTime startDate, TableAxisViewModel gvm, Expression yAxisExpression)
        {
            // The X expression is the inherited xAxisExpression, while the Y expression is the one
            // passed in.
            TableData td = new TableData(xAxis, yAxis, seriesName, xAxisExpression, yAxisExpression);
            foreach (XYDataPoint point in points)
            {

                double x = point.X;

                if (yAxis != YAxisOptions.None)
                {

                    double y = point.Y;

                    if (xAxis == XAxisOptions.AbsoluteTime)
                    {
                        // Absolute-time rows carry the X timestamp instead of a number.
                        td.AddRow(point.Index, point.Step, point.Repeat, point.DtX, y);
                    }
                    else if (xAxis == XAxisOptions.ElapsedTime)
                    {
                        // Elapsed time is stored unshifted, unlike the graph, which restarts each
                        // new series at zero.
                        td.AddRow(point.Index, point.Step, point.Repeat, point.X, y, xAxis, yAxis);
                    }
                    else
                    {
                        td.AddRow(point.Index, point.Step, point.Repeat, x, y, xAxis, yAxis);
                    }
                }
            }
            // Add the table data set 
            gvm.DataSets.Add(td);
        }
    }
}
