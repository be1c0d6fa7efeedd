/*
 * View models that let the user edit a sorting tolerance and four kinds of sweep shape (linear,
 * log, dual linear, dual log), and that draw each sweep as an OxyPlot chart. Each view model wraps
 * one model object: edits from bound properties are written into it, and its PropertyChanged
 * events are translated back into the view model's own property names so bindings refresh. Field
 * errors come from the string indexer, which returns an empty string when a value is valid.
 * GetIsValid walks the same fields and collects messages under a path prefix. The sweep classes
 * share one chart builder in the abstract base, which each subclass feeds with its shape's point
 * count, start and end levels and graph points.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Markup;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SMU.Model;
using SMU.View;

namespace SMU.ViewModel
{
    /// <summary>
    /// Binds the four text limits of a SortingTolerance and validates each one against the limit
    /// definitions held in the tolerance's Primary and Secondary parts.
    /// </summary>
    public class SortingToleranceViewModel : ViewModelBase, IDataErrorInfo, INotifyDataErrorInfo, ISortingViewModel
    {
        /// <summary>
        /// Backing field for Sorting; only the Sorting setter assigns it, so that the
        /// PropertyChanged subscription moves along with it.
        /// </summary>
        private SortingTolerance sorting;

        public SortingToleranceViewModel(SortingTolerance sorting)
        {
            Sorting = sorting;
        }

        /// <summary>
        /// Maps model property names (ending in "Value") to the names the view binds to. A change
        /// to either secondary value re-raises both secondary properties, so both fields re-read
        /// their values and errors. "Settings" re-raises all four limits. Any other name is
        /// ignored.
        /// </summary>
        private void Sorting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PrimaryUpperLimitValue":
                    RaisePropertyChanged("PrimaryUpperLimit");
                    break;

                case "PrimaryLowerLimitValue":
                    RaisePropertyChanged("PrimaryLowerLimit");
                    break;

                case "SecondaryUpperLimitValue":
                    RaisePropertyChanged("SecondaryUpperLimit");
                    RaisePropertyChanged("SecondaryLowerLimit");
                    break;

                case "SecondaryLowerLimitValue":
                    RaisePropertyChanged("SecondaryUpperLimit");
                    RaisePropertyChanged("SecondaryLowerLimit");
                    break;

                case "Settings":
                    RaisePropertyChanged("PrimaryUpperLimit");
                    RaisePropertyChanged("PrimaryLowerLimit");
                    RaisePropertyChanged("SecondaryUpperLimit");
                    RaisePropertyChanged("SecondaryLowerLimit");
                    break;
            }
        }

        /// <summary>
        /// Called to retrieve an error message for a property with the specified name
        /// </summary>
        /// <param name="columnName">name of property to retrieve error message about</param>
        /// <returns>An error message string describing why property is not valid. Returns empty string if property is valid.</returns>
        public override string this[string columnName]
        {
            // A name other than the four limit properties falls through the switch and is reported
            // as valid.
            get
            {
                switch (columnName)
                {
                    case "PrimaryUpperLimit":
                        // The value is checked against its own limit definition, and the error
                        // text comes from that same definition rather than being built here.
                        if (!Sorting.Primary.UpperLimit.IsValidValue(Sorting.PrimaryUpperLimitValue))
                            return Sorting.Primary.UpperLimit.ErrorMessage;
                        break;

                    case "PrimaryLowerLimit":
                        if (!Sorting.Primary.LowerLimit.IsValidValue(Sorting.PrimaryLowerLimitValue))
                            return Sorting.Primary.LowerLimit.ErrorMessage;
                        break;

                    case "SecondaryUpperLimit":
                        if (!Sorting.Secondary.UpperLimit.IsValidValue(Sorting.SecondaryUpperLimitValue))
                            return Sorting.Secondary.UpperLimit.ErrorMessage;
                        break;

                    case "SecondaryLowerLimit":
                        if (!Sorting.Secondary.LowerLimit.IsValidValue(Sorting.SecondaryLowerLimitValue))
                            return Sorting.Secondary.LowerLimit.ErrorMessage;
                        break;
                }

                // An empty string is the IDataErrorInfo signal that the property has no error.
                return "";
            }
        }

        /// <summary>
        /// Setters compare first, so writing back an unchanged string does not touch the model.
        /// Change notification comes from the model's event through Sorting_PropertyChanged, not
        /// from the setter.
        /// </summary>
        public string PrimaryUpperLimit
        {
            get { return Sorting.PrimaryUpperLimitValue; }
            set
            {
                if (PrimaryUpperLimit != value)
                {
                    Sorting.PrimaryUpperLimitValue = value;
                }
            }
        }

        public string PrimaryLowerLimit
        {
            get { return Sorting.PrimaryLowerLimitValue; }
            set
            {
                if (PrimaryLowerLimit != value)
                {
                    Sorting.PrimaryLowerLimitValue = value;
                }
            }
        }

        public string SecondaryUpperLimit
        {
            get { return Sorting.SecondaryUpperLimitValue; }
            set
            {
                if (SecondaryUpperLimit != value)
                {
                    Sorting.SecondaryUpperLimitValue = value;
                }
            }
        }

        public string SecondaryLowerLimit
        {
            get { return Sorting.SecondaryLowerLimitValue; }
            set
            {
                if (SecondaryLowerLimit != value)
                {
                    Sorting.SecondaryLowerLimitValue = value;
                }
            }
        }

        /// <summary>
        /// Replacing the tolerance moves the event handler from the old object to the new one, so
        /// the old object no longer drives this view model.
        /// </summary>
        public SortingTolerance Sorting
        {
            get { return sorting; }
            set
            {
                // The null check only guards the first assignment from the constructor, when no
                // tolerance has been attached yet.
                if (sorting != null) sorting.PropertyChanged -= Sorting_PropertyChanged;
                sorting = value;
                // Assigning null throws a NullReferenceException at this point, because the
                // handler is attached without a null check.
                sorting.PropertyChanged += Sorting_PropertyChanged;
                RaisePropertyChanged("Sorting", false, true, false);
            }
        }

        /// <summary>
        /// Exposes the same object as the ISorting interface, for callers that work through
        /// ISortingViewModel.
        /// </summary>
        public ISorting iSorting
        {
            get { return Sorting; }
        }

        public string Name
        {
            get { return Sorting.Name; }
        }

        public string Info
        {
            get { return Sorting.Info; }
        }

        public string FullInfo
        {
            get { return Sorting.FullInfo; }
        }

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp; so that every check runs even after one fails. The
        /// result is true only if all five checks pass.
        /// </summary>
        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;
            // Extends the caller's path. For example, "Setup>" becomes "Setup>Tolerance>" for
            // every message collected here.
            path += "Tolerance>";

            valid &= CheckRules(ref ErrorMessages, path);
            valid &= ValidItem("PrimaryUpperLimit", ref ErrorMessages, path);
            valid &= ValidItem("PrimaryLowerLimit", ref ErrorMessages, path);
            valid &= ValidItem("SecondaryUpperLimit", ref ErrorMessages, path);
            valid &= ValidItem("SecondaryLowerLimit", ref ErrorMessages, path);

            return valid;
        }

        /// <summary>
        /// A tolerance has no expanders, so this override does nothing.
        /// </summary>
        public override void OpenAllExpanders(bool open)
        {
        }
    }

    /// <summary>
    /// Shared base for the sweep-shape view models. Subclasses supply the model through iSweepShape
    /// and the chart through BuildPlotModel. The base builds the display text, forwards range and
    /// power-limit settings to the shape, and provides the common chart builder.
    /// </summary>
    public abstract class SweepShapeViewModelBase : ViewModelBase, ISweepShapeViewModel
    {
        /// <summary>
        /// Each subclass returns its typed Shape here, so every member of the base reads from and
        /// writes to the same model object.
        /// </summary>
        public abstract ISweepShape iSweepShape { get; }

        public string Name
        {
            get { return iSweepShape.Name; }
        }

        public string Info
        {
            get { return iSweepShape.Info; }
        }

        /// <summary>
        /// Built from Name and Info on each read. For example, Name "Linear" and Info "0 to 5" give
        /// "Linear: 0 to 5".
        /// </summary>
        public string FullInfo
        {
            get { return Name + ": " + Info;  }
        }

        public MeasurementType MeasurementType { get; private set; }

        /// <summary>
        /// A new PlotModel is built on every read. Raising a change for "PlotModel" therefore makes
        /// a binding fetch a freshly drawn chart.
        /// </summary>
        public PlotModel PlotModel
        {
            get { return BuildPlotModel();  }
        }

        internal abstract PlotModel BuildPlotModel();

        public abstract bool GetIsValid(ref List<string> ErrorMessages, string path);

        /// <summary>
        /// Builds a dark-themed chart that shows the sweep as unconnected diamond markers: a
        /// point-index axis from xMin to xMax along the bottom, and a level axis on the left. The
        /// subclasses pass 1 and the total point count for the x range. The point list is used as
        /// the series' ItemsSource, not copied.
        /// </summary>
        internal static PlotModel BuildModel(int xMin, int xMax, double yMin, double yMax, List<DataPoint> points, string title)
        {
            OxyColor color = OxyColor.FromRgb(255, 0, 0);
            OxyColor borderColor = OxyColor.FromRgb(255, 255, 255);
            OxyColor bgColor = OxyColor.FromRgb(51, 51, 51);

            // White border, text and legend colors on a dark grey background; the legend is hidden
            // because there is only one series.
            PlotModel model = new PlotModel
            {
                PlotAreaBorderColor = borderColor,
                LegendTextColor = borderColor,
                IsLegendVisible = false,
                Background = bgColor,
                TextColor = borderColor
            };

            // Key "X" ties this axis to the series through XAxisKey below. For example, 11 total
            // points give an axis from 1 to 11.
            LinearAxis xAxis = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                Maximum = xMax,
                Minimum = xMin,
                Title = "Point",
                Key = "X",
                TextColor = borderColor,
                TicklineColor = borderColor
            };

            // The axis needs its minimum below its maximum, but a sweep may fall from start to
            // end. For example, start 5 and end -2 arrive as yMin 5 and yMax -2 and are swapped to
            // yMin -2 and yMax 5.
            if(yMax < yMin)
            {
                double tMin = yMin;
                yMin = yMax;
                yMax = tMin;
            }

            // Key "Y" ties this axis to the series through YAxisKey below.
            LinearAxis yaxis = new LinearAxis()
            {
                Position = AxisPosition.Left,
                Maximum = yMax,
                Minimum = yMin,
                Title = "Level",
                Key = "Y",
                TextColor = borderColor,
                TicklineColor = borderColor
            };

            xAxis.TitleColor = borderColor;
            yaxis.TitleColor = borderColor;

            // Axes are matched to the series by key, so the order in which they are added does not
            // choose which one is horizontal; Position does that.
            model.Axes.Add(yaxis);
            model.Axes.Add(xAxis);

            // LineStyle None together with Diamond markers draws only the points, without joining
            // lines. With CanTrackerInterpolatePoints off, the tracker snaps to real points. In
            // the tracker format, {0} is the series title, {1} and {3} are the axis titles, and
            // {2} and {4} are the x and y values, each shown with at most three decimals.
            LineSeries line = new MyLineSeries
            {
                Title = title,
                Color = color,

                XAxisKey = "X",
                YAxisKey = "Y",
                CanTrackerInterpolatePoints = false,
                LineStyle = LineStyle.None,
                Background = bgColor,
                MarkerType = MarkerType.Diamond,
                MarkerStroke = color,
                Aliased = true,


                TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.###}"
            };
            // The series reads its points from this list when the chart is rendered.
            line.ItemsSource = points;

            model.Series.Add(line);
            return model;
        }

        /// <summary>
        /// These three methods pass range and power-limit settings straight through to the wrapped
        /// shape; raiseEvents is handed on unchanged.
        /// </summary>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            iSweepShape.SetCurrentRange(range, raiseEvents);
        }
        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            iSweepShape.SetVoltageRange(range, raiseEvents);
        }
        public void SetPowerLimit(string value)
        {
            iSweepShape.SetPowerLimit(value);
        }

		/// <summary>
		/// Sweep shapes have no expanders, so this override does nothing.
		/// </summary>
		public override void OpenAllExpanders(bool open)
		{
		}
	}

    /// <summary>
    /// Binds a linear sweep's start level, end level and point count as text, and shows the step
    /// size and the point-count limits.
    /// </summary>
    public class LinearSweepShapeViewModel : SweepShapeViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        private LinearSweepShape shape;

        /// <summary>
        /// Shape must be set before BuildPlotModel runs, because the builder reads the shape's
        /// levels and points. The model returned here is not kept; the call raises the StepSize
        /// notification.
        /// </summary>
        public LinearSweepShapeViewModel(LinearSweepShape shape)
        {
            Shape = shape;
            BuildPlotModel();
        }

        /// <summary>
        /// Relays model changes into the names the view binds to. "Value" also raises PlotModel so
        /// the chart is rebuilt.
        /// </summary>
        private void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    {
                        RaisePropertyChanged("ShapeStartValue");
                        RaisePropertyChanged("ShapeEndValue");
                        RaisePropertyChanged("StepSize");
                        RaisePropertyChanged("TotalPointsValue");
                        RaisePropertyChanged("PlotModel");
                        break;
                    }
                // For "Settings" the built model is discarded; the call's effect here is the
                // StepSize notification raised inside BuildPlotModel.
                case "Settings":
                {
                    RaisePropertyChanged("ShapeStartValue");
                    RaisePropertyChanged("ShapeEndValue");
                        BuildPlotModel();
                        break;
                    }
            }
        }

        /// <summary>
        /// Validates each field against the limits of its matching shape part and includes those
        /// limits in the message. Any other name returns an empty string.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "ShapeStartValue":
                        if (!Shape.Start.IsValidValue(Shape.Start.Value))
                            return $"Linear Sweep Start Level, please enter a value in the range: {Shape.Start.Limits}";
                        break;

                    case "ShapeEndValue":
                        if (!Shape.End.IsValidValue(Shape.End.Value))
                            return $"Linear Sweep End Level, please enter a value in the range: {Shape.End.Limits}";
                        break;

                    case "TotalPointsValue":
                        if (!Shape.TotalPoints.IsValidValue(Shape.TotalPoints.Value))
                            return $"Linear Sweep Total Points, please enter a value in the range: {Shape.TotalPoints.Limits}";
                        break;

                }

                return "";
            }
        }

        /// <summary>
        /// Setter order: write the text to the model, rebuild (which raises StepSize), then tell
        /// the view that this field changed. Nothing happens if the text is unchanged.
        /// </summary>
        public string ShapeStartValue
        {
            get { return Shape.StartValue; }
            set
            {
                if (ShapeStartValue != value)
                {
                    Shape.StartValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("ShapeStartValue");
                }
            }
        }
        public string ShapeEndValue
        {
            get { return Shape.EndValue; }
            set
            {
                if (ShapeEndValue != value)
                {
                    Shape.EndValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("ShapeEndValue");
                }
                
            }
        }
        public string TotalPointsValue
        {
            get { return Shape.TotalPointsValue; }
            set
            {
                if (TotalPointsValue != value)
                {
                    Shape.TotalPointsValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("TotalPointsValue");
                }
                
            }
        }

        /// <summary>
        /// Moves the PropertyChanged handler from the old shape to the new one. Assigning null
        /// throws at the subscribe step.
        /// </summary>
        public LinearSweepShape Shape
        {
            get { return shape; }
            set
            {
                if (shape != null) shape.PropertyChanged -= Shape_PropertyChanged;
                shape = value;
                shape.PropertyChanged += Shape_PropertyChanged;
                RaisePropertyChanged("Shape");
            }
        }

        public override ISweepShape iSweepShape
        {
            get { return Shape; }
        }

        /// <summary>
        /// The step size is read from the shape and is not calculated here.
        /// </summary>
        public string StepSize
        {
            get { return shape.StepSizeValue; }
        }

        /// <summary>
        /// Text such as "2 to 1000" when the shape's Min is 2 and its Max is 1000.
        /// </summary>
        public string TotalPointsLimits
        {
            get { return $"{shape.Min} to {shape.Max}"; }
        }

        /// <summary>
        /// The x range runs from 1 to TotalPoints.Count, and the y range is set by the start and
        /// end levels, swapped inside BuildModel if needed. StepSize is raised because every caller
        /// reaches here after a value has changed.
        /// </summary>
        internal override PlotModel BuildPlotModel()
        {
            PlotModel model = BuildModel(1, Shape.TotalPoints.Count, Shape.Start.Level, Shape.End.Level, Shape.GraphPoints, "Linear Sweep Shape");
            RaisePropertyChanged("StepSize");
            return model;
        }

        /// <summary>
        /// Same pattern as the tolerance: &amp;= keeps every check running, and "Linear&gt;" is
        /// appended to the caller's path.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;
            path += "Linear>";

            valid &= CheckRules(ref ErrorMessages, path);
            valid &= ValidItem("ShapeStartValue", ref ErrorMessages, path);
            valid &= ValidItem("ShapeEndValue", ref ErrorMessages, path);
            valid &= ValidItem("TotalPointsValue", ref ErrorMessages, path);
            
            return valid;
        }
    }

    /// <summary>
    /// Binds a log sweep's start level, end level and point count. Unlike the linear view model, it
    /// refreshes the shape's points before each chart build and has no StepSize property.
    /// </summary>
    public class LogSweepShapeViewModel : SweepShapeViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        private LogSweepShape shape;

        public LogSweepShapeViewModel(LogSweepShape shape)
        {
            Shape = shape;
            BuildPlotModel();
        }

        /// <summary>
        /// Same relay as the linear view model, minus StepSize. "Settings" calls BuildPlotModel for
        /// its point refresh and notifications; the model it returns is not kept.
        /// </summary>
        private void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                {
                    RaisePropertyChanged("ShapeStartValue");
                    RaisePropertyChanged("ShapeEndValue");
                    RaisePropertyChanged("TotalPointsValue");
                    RaisePropertyChanged("PlotModel");
                    break;
                    }
                case "Settings":
                    {
                        RaisePropertyChanged("ShapeStartValue");
                        RaisePropertyChanged("ShapeEndValue");
                        BuildPlotModel();
                        break;
                    }
            }
        }

        /// <summary>
        /// Validates each field against the limits of its matching shape part and includes those
        /// limits in the message. Any other name returns an empty string.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "ShapeStartValue":
                        if (!Shape.Start.IsValidValue(Shape.Start.Value))
                            return $"Log Sweep Start Level, please enter a value in the range: {Shape.Start.Limits}";
                        break;

                    case "ShapeEndValue":
                        if (!Shape.End.IsValidValue(Shape.End.Value))
                            return $"Log Sweep End Level, please enter a value in the range: {Shape.End.Limits}";
                        break;

                    case "TotalPointsValue":
                        if (!Shape.TotalPoints.IsValidValue(Shape.TotalPoints.Value))
                            return $"Log Sweep Total Points, please enter a value in the range: {Shape.TotalPoints.Limits}";
                        break;

                }

                return "";
            }
        }

        /// <summary>
        /// Same write, rebuild, notify order as the linear setters. The rebuild here also
        /// recomputes the shape's points through UpdatePoints.
        /// </summary>
        public string ShapeStartValue
        {
            get { return Shape.StartValue; }
            set
            {
                if (ShapeStartValue != value)
                {
                    Shape.StartValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("ShapeStartValue");
                }

            }
        }
        public string ShapeEndValue
        {
            get { return Shape.EndValue; }
            set
            {
                if (ShapeEndValue != value)
                {
                    Shape.EndValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("ShapeEndValue");
                }

            }
        }
        public string TotalPointsValue
        {
            get { return Shape.TotalPointsValue; }
            set
            {
                if (TotalPointsValue != value)
                {
                    Shape.TotalPointsValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("TotalPointsValue");
                }

            }
        }

        /// <summary>
        /// Moves the PropertyChanged handler from the old shape to the new one. Assigning null
        /// throws at the subscribe step.
        /// </summary>
        public LogSweepShape Shape
        {
            get { return shape; }
            set
            {
                if (shape != null) shape.PropertyChanged -= Shape_PropertyChanged;
                shape = value;
                shape.PropertyChanged += Shape_PropertyChanged;
                RaisePropertyChanged("Shape");
            }
        }

        public override ISweepShape iSweepShape
        {
            get { return Shape; }
        }

        /// <summary>
        /// Text such as "2 to 1000" when the shape's Min is 2 and its Max is 1000.
        /// </summary>
        public string TotalPointsLimits
        {
            get { return $"{shape.Min} to {shape.Max}"; }
        }

        internal override PlotModel BuildPlotModel()
        {
            // Points are recalculated before GraphPoints is read, so the chart matches the current
            // start, end and point count.
            shape.UpdatePoints();
            PlotModel model = BuildModel(1, Shape.TotalPoints.Count, Shape.Start.Level, Shape.End.Level, Shape.GraphPoints, "Log Sweep Shape");
            // All three input fields are re-raised so the view re-reads them and re-runs their
            // validation after the rebuild.
            RaisePropertyChanged("ShapeStartValue");
            RaisePropertyChanged("ShapeEndValue");
            RaisePropertyChanged("TotalPointsValue");
            return model;
        }

        /// <summary>
        /// Every check runs, and messages are filed under the caller's path plus "Log&gt;".
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;
            path += "Log>";

            valid &= CheckRules(ref ErrorMessages, path);
            valid &= ValidItem("ShapeStartValue", ref ErrorMessages, path);
            valid &= ValidItem("ShapeEndValue", ref ErrorMessages, path);
            valid &= ValidItem("TotalPointsValue", ref ErrorMessages, path);
            
            return valid;
        }
    }

    /// <summary>
    /// Binds a dual linear sweep the same way as the linear view model, including step size, but
    /// its chart build re-raises all the input fields as well.
    /// </summary>
    public class DualLinearSweepShapeViewModel : SweepShapeViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        private DualLinearSweepShape shape;

        public DualLinearSweepShapeViewModel(DualLinearSweepShape shape)
        {
            Shape = shape;
            BuildPlotModel();
        }

        /// <summary>
        /// Relays model changes into the names the view binds to. "Value" also raises PlotModel so
        /// the chart is rebuilt.
        /// </summary>
        private void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    {
                        RaisePropertyChanged("ShapeStartValue");
                        RaisePropertyChanged("ShapeEndValue");
                        RaisePropertyChanged("StepSize");
                        RaisePropertyChanged("TotalPointsValue");
                        RaisePropertyChanged("PlotModel");
                        break;
                    }
                case "Settings":
                    {
                        RaisePropertyChanged("ShapeStartValue");
                        RaisePropertyChanged("ShapeEndValue");
                        BuildPlotModel();
                        break;
                    }
            }
        }

        /// <summary>
        /// Validates each field against the limits of its matching shape part and includes those
        /// limits in the message. Any other name returns an empty string.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "ShapeStartValue":
                        if (!Shape.Start.IsValidValue(Shape.Start.Value))
                            return $"Dual Linear Sweep Start Level, please enter a value in the range: {Shape.Start.Limits}";
                        break;

                    case "ShapeEndValue":
                        if (!Shape.End.IsValidValue(Shape.End.Value))
                            return $"Dual Linear Sweep End Level, please enter a value in the range: {Shape.End.Limits}";
                        break;

                    case "TotalPointsValue":
                        if (!Shape.TotalPoints.IsValidValue(Shape.TotalPoints.Value))
                            return $"Dual Linear Sweep Total Points, please enter a value in the range: {Shape.TotalPoints.Limits}";
                        break;

                }

                return "";
            }
        }

        /// <summary>
        /// Write, rebuild, then notify. Nothing happens if the text is unchanged.
        /// </summary>
        public string ShapeStartValue
        {
            get { return Shape.StartValue; }
            set
            {
                if (ShapeStartValue != value)
                {
                    Shape.StartValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("ShapeStartValue");
                }
                
            }
        }
        public string ShapeEndValue
        {
            get { return Shape.EndValue; }
            set
            {
                if (ShapeEndValue != value)
                {
                    Shape.EndValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("ShapeEndValue");
                }
                
            }
        }
        public string TotalPointsValue
        {
            get { return Shape.TotalPointsValue; }
            set
            {
                if (TotalPointsValue != value)
                {
                    Shape.TotalPointsValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("TotalPointsValue");
                }
                
            }
        }

        /// <summary>
        /// Moves the PropertyChanged handler from the old shape to the new one. Assigning null
        /// throws at the subscribe step.
        /// </summary>
        public DualLinearSweepShape Shape
        {
            get { return shape; }
            set
            {
                if (shape != null) shape.PropertyChanged -= Shape_PropertyChanged;
                shape = value;
                shape.PropertyChanged += Shape_PropertyChanged;
                RaisePropertyChanged("Shape");
            }
        }

        public override ISweepShape iSweepShape
        {
            get { return Shape; }
        }

        public string StepSize
        {
            get { return shape.StepSizeValue; }
        }

        public string TotalPointsLimits
        {
            get { return $"{shape.Min} to {shape.Max}"; }
        }

        /// <summary>
        /// Unlike the linear build, this does not refresh the points first, and it re-raises the
        /// three inputs and StepSize after building.
        /// </summary>
        internal override PlotModel BuildPlotModel()
        {
            PlotModel model = BuildModel(1, Shape.TotalPoints.Count, Shape.Start.Level, Shape.End.Level, Shape.GraphPoints, "Dual Linear Sweep Shape");
            RaisePropertyChanged("ShapeStartValue");
            RaisePropertyChanged("ShapeEndValue");
            RaisePropertyChanged("StepSize");
            RaisePropertyChanged("TotalPointsValue");
            return model;
        }

        /// <summary>
        /// Every check runs, and messages are filed under the caller's path plus "Dual Log" when it
        /// is the dual log class, or "Dual Linear&gt;" here.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;
            path += "Dual Linear>";

            valid &= CheckRules(ref ErrorMessages, path);
            valid &= ValidItem("ShapeStartValue", ref ErrorMessages, path);
            valid &= ValidItem("ShapeEndValue", ref ErrorMessages, path);
            valid &= ValidItem("TotalPointsValue", ref ErrorMessages, path);
            
            return valid;
        }
    }

    /// <summary>
    /// Binds a dual log sweep. Like the log view model, it refreshes the shape's points before each
    /// chart build and has no StepSize property.
    /// </summary>
    public class DualLogSweepShapeViewModel : SweepShapeViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        private DualLogSweepShape shape;

        public DualLogSweepShapeViewModel(DualLogSweepShape shape)
        {
            Shape = shape;
            BuildPlotModel();
        }

        /// <summary>
        /// "Value" re-raises the inputs and PlotModel. "Settings" calls BuildPlotModel for its
        /// point refresh and notifications, without keeping the model it returns.
        /// </summary>
        private void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    {
                        RaisePropertyChanged("ShapeStartValue");
                        RaisePropertyChanged("ShapeEndValue");
                        RaisePropertyChanged("TotalPointsValue");
                        RaisePropertyChanged("PlotModel");
                        break;
                    }
                case "Settings":
                    {
                        RaisePropertyChanged("ShapeStartValue");
                        RaisePropertyChanged("ShapeEndValue");
                        BuildPlotModel();
                        break;
                    }
            }
        }

        /// <summary>
        /// Validates each field against the limits of its matching shape part and includes those
        /// limits in the message. Any other name returns an empty string.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "ShapeStartValue":
                        if (!Shape.Start.IsValidValue(Shape.Start.Value))
                            return $"Dual Log Sweep Start Level, please enter a value in the range: {Shape.Start.Limits}";
                        break;

                    case "ShapeEndValue":
                        if (!Shape.End.IsValidValue(Shape.End.Value))
                            return $"Dual Log Sweep End Level, please enter a value in the range: {Shape.End.Limits}";
                        break;

                    case "TotalPointsValue":
                        if (!Shape.TotalPoints.IsValidValue(Shape.TotalPoints.Value))
                            return $"Dual Log Sweep Total Points, please enter a value in the range: {Shape.TotalPoints.Limits}";
                        break;

                }

                return "";
            }
        }

        public string ShapeStartValue
        {
            get { return Shape.StartValue; }
            set
            {
                if (ShapeStartValue != value)
                {
                    Shape.StartValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("ShapeStartValue");
                }

            }
        }
        /// <summary>
        /// The getter reads End.Value from the shape, while the setter writes through EndValue.
        /// </summary>
        public string ShapeEndValue
        {
            get { return Shape.End.Value; }
            set
            {
                if (ShapeEndValue != value)
                {
                    Shape.EndValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("ShapeEndValue");
                }

            }
        }
        public string TotalPointsValue
        {
            get { return Shape.TotalPointsValue; }
            set
            {
                if (TotalPointsValue != value)
                {
                    Shape.TotalPointsValue = value;
                    BuildPlotModel();
                    RaisePropertyChanged("TotalPointsValue");
                }

            }
        }

        /// <summary>
        /// Moves the PropertyChanged handler from the old shape to the new one. Assigning null
        /// throws at the subscribe step.
        /// </summary>
        public DualLogSweepShape Shape
        {
            get { return shape; }
            set
            {
                if (shape != null) shape.PropertyChanged -= Shape_PropertyChanged;
                shape = value;
                shape.PropertyChanged += Shape_PropertyChanged;
                RaisePropertyChanged("Shape");
            }
        }

        public override ISweepShape iSweepShape
        {
            get { return Shape; }
        }

        /// <summary>
        /// Text such as "2 to 1000" when the shape's Min is 2 and its Max is 1000.
        /// </summary>
        public string TotalPointsLimits
        {
            get { return $"{shape.Min} to {shape.Max}"; }
        }

        internal override PlotModel BuildPlotModel()
        {
            // Points are recalculated before GraphPoints is read, so the chart matches the current
            // start, end and point count.
            shape.UpdatePoints();
            PlotModel model = BuildModel(1, Shape.TotalPoints.Count, Shape.Start.Level, Shape.End.Level, Shape.GraphPoints, "Dual Log Sweep Shape");
            RaisePropertyChanged("ShapeStartValue");
            RaisePropertyChanged("ShapeEndValue");
            RaisePropertyChanged("TotalPointsValue");
            return model;
        }

        /// <summary>
        /// Every check runs, and messages are filed under the caller's path plus "Dual Log&gt;".
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;
            path += "Dual Log>";

            valid &= CheckRules(ref ErrorMessages, path);
            valid &= ValidItem("ShapeStartValue", ref ErrorMessages, path);
            valid &= ValidItem("ShapeEndValue", ref ErrorMessages, path);
            valid &= ValidItem("TotalPointsValue", ref ErrorMessages, path);
            
            return valid;
        }
    }

}
