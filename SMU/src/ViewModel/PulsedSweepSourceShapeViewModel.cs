/*
 * Edits a pulsed sweep source shape for the view. The model's steady level, measurement count,
 * number of shapes and two timing values are exposed as string properties with range checks, and a
 * child view model edits the sweep inside the pulse. The constructor builds one child per allowed
 * sweep shape and selects the one that matches the model's current sweep type. Selecting a child
 * through SweepShapeVM points the model at that child's sweep, carries the buffer limit over and
 * reapplies the stored current range, voltage range and power limit. Model change notifications
 * are mapped to this class's property names so bindings refresh.
 */
using MvvmHelper;
using SMU.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace SMU.ViewModel
{
    /// <summary>
    /// Implements ISourceShapeViewModel so SourceViewModel can hold it in the same list as the
    /// other source shapes.
    /// </summary>
    public class PulsedSweepSourceShapeViewModel : ViewModelBase, ISourceShapeViewModel
    {
        /// <summary>
        /// Model being edited; it is only replaced through Shape, so its PropertyChanged
        /// subscription always follows the current model.
        /// </summary>
        private PulsedSweepSourceShape shape;
        /// <summary>
        /// Selected child; only this child is subscribed to, so events from the other Items are not
        /// observed.
        /// </summary>
        private ISweepShapeViewModel sweepShapeVM;
        private ObservableCollection<ISweepShapeViewModel> items;

        /// <summary>
        /// The ranges and power limit are kept so that each newly selected child receives them in
        /// the SweepShapeVM setter.
        /// </summary>
        private CurrentRange currentRange;
        private VoltageRange voltageRange;
        private string powerLimit;

        public PulsedSweepSourceShapeViewModel(PulsedSweepSourceShape shape, MeasurementType measType, CurrentRange currentRange, VoltageRange voltageRange, CHNL_MODE modeType, bool allowNegative, bool allowZero, string powerLimit)
        {
            // Shape, the ranges, the power limit and Items must be set before the loop, because
            // selecting a child inside it reads all of them.
            Shape = shape;
            this.currentRange = currentRange;
            this.voltageRange = voltageRange;
            this.powerLimit = powerLimit;
            Items = new ObservableCollection<ISweepShapeViewModel>();
            // Only the four listed sweep types get a child, and any other allowed type is skipped.
            // A child is selected when its type equals the model's current sweep type, so if none
            // matches, SweepShapeVM stays unset.
            foreach (ISweepShape s in shape.AllowedSweepShapes)
            {
                if (s.GetType() == typeof(LinearSweepShape))
                {
                    LinearSweepShapeViewModel vm = new LinearSweepShapeViewModel(s as LinearSweepShape);
                    Items.Add(vm);
                    if (s.GetType() == shape.Shape.GetType())
                    {
                        SweepShapeVM = vm;
                    }
                }
                else if (s.GetType() == typeof(LogSweepShape))
                {
                    LogSweepShapeViewModel vm = new LogSweepShapeViewModel(s as LogSweepShape);
                    Items.Add(vm);
                    if (s.GetType() == shape.Shape.GetType())
                    {
                        SweepShapeVM = vm;
                    }
                }
                else if (s.GetType() == typeof(DualLinearSweepShape))
                {
                    DualLinearSweepShapeViewModel vm = new DualLinearSweepShapeViewModel(s as DualLinearSweepShape);
                    Items.Add(vm);
                    if (s.GetType() == shape.Shape.GetType())
                    {
                        SweepShapeVM = vm;
                    }
                }
                else if (s.GetType() == typeof(DualLogSweepShape))
                {
                    DualLogSweepShapeViewModel vm = new DualLogSweepShapeViewModel(s as DualLogSweepShape);
                    Items.Add(vm);
                    if (s.GetType() == shape.Shape.GetType())
                    {
                        SweepShapeVM = vm;
                    }
                }
            }
            RaisePropertyChanged("Items");
        }

        public event EventHandler SourceShapeChanged;

        /// <summary>
        /// Runs the base change handling first, then notifies SourceShapeChanged listeners, which
        /// include SourceViewModel for the selected shape.
        /// </summary>
        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();

            if (SourceShapeChanged != null)
                SourceShapeChanged(this, EventArgs.Empty);
        }

        #region Pulsed Sweep Properties

        /// <summary>
        /// Maps model property names to this class's property names. A "Settings" change can alter
        /// every value, so all five are refreshed, while a plain "Value" change is treated as a
        /// change to the steady level only.
        /// </summary>
        void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NumberOfShapesValue":
                    RaisePropertyChanged("ShapeNumberOfShapesValue");
                    break;
                case "Value":
                    RaisePropertyChanged("ShapeSteadyLevelValue");
                    break;
                case "Settings":
                    RaisePropertyChanged("ShapeSteadyLevelValue");
                    RaisePropertyChanged("ShapeMeasCountValue");
                    RaisePropertyChanged("ShapeNumberOfShapesValue");
                    RaisePropertyChanged("ShapeSweepTimingValue");
                    RaisePropertyChanged("ShapeSteadyTimingValue");
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        #region Validation
        /// <summary>
        /// Returns an error text for an out-of-range value of one of the five shape properties,
        /// quoting the model's Limits. It returns an empty string, meaning no error, for valid
        /// values or any other name.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "ShapeSteadyLevelValue":
                        if (!Shape.SteadyLevel.IsValidValue(ShapeSteadyLevelValue))
                            return string.Format("Pulsed Sweep Steady Level, please enter a value in the range: {0}", Shape.SteadyLevel.Limits);
                        break;
                    case "ShapeMeasCountValue":
                        if (!Shape.MeasCount.IsValidValue(ShapeMeasCountValue))
                            return string.Format("Measurement Count, please enter a value in the range: {0}", Shape.MeasCount.Limits);
                        break;
                    case "ShapeNumberOfShapesValue":
                        if (!Shape.NumberOfShapes.IsValidValue(ShapeNumberOfShapesValue))
                            return string.Format("Number of Shapes, please enter a value in the range: {0}", Shape.NumberOfShapes.Limits);
                        break;
                    case "ShapeSweepTimingValue":
                        if (!Shape.SweepTiming.IsValidValue(ShapeSweepTimingValue))
                            return string.Format("Sweep Measurement Timing, please enter a value in the range: {0}", Shape.SweepTiming.Limits);
                        break;
                    case "ShapeSteadyTimingValue":
                        if (!Shape.SteadyTiming.IsValidValue(ShapeSteadyTimingValue))
                            return string.Format("Steady Measurement Timing, please enter a value in the range: {0}", Shape.SteadyTiming.Limits);
                        break;
                }
                return "";
            }
        }

        #endregion

        #region Shape Values

        /// <summary>
        /// Each value property below follows the same pattern: the getter reads the model's string,
        /// and the setter writes and raises only when the text differs, so re-entering the same
        /// text fires nothing.
        /// </summary>
        public string ShapeSteadyLevelValue
        {
            get { return Shape.SteadyLevel.Value; }
            set
            {
                if (ShapeSteadyLevelValue != value)
                {
                    Shape.SteadyLevel.Value = value;
                    RaisePropertyChanged("ShapeSteadyLevelValue");
                }
            }
        }

        public string ShapeMeasCountValue
        {
            get { return Shape.MeasCount.Value; }
            set
            {
                if (ShapeMeasCountValue != value)
                {
                    Shape.MeasCount.Value = value;
                    RaisePropertyChanged("ShapeMeasCountValue");
                }
            }
        }

        public string ShapeNumberOfShapesValue
        {
            get { return Shape.NumberOfShapes.Value; }
            set
            {
                if (ShapeNumberOfShapesValue != value)
                {
                    Shape.NumberOfShapes.Value = value;
                    RaisePropertyChanged("ShapeNumberOfShapesValue");
                }
            }
        }

        public string ShapeSweepTimingValue
        {
            get { return Shape.SweepTiming.Value; }
            set
            {
                if (ShapeSweepTimingValue != value)
                {
                    Shape.SweepTiming.Value = value;
                    RaisePropertyChanged("ShapeSweepTimingValue");
                }
            }
        }

        public string ShapeSteadyTimingValue
        {
            get { return Shape.SteadyTiming.Value; }
            set
            {
                if (ShapeSteadyTimingValue != value)
                {
                    Shape.SteadyTiming.Value = value;
                    RaisePropertyChanged("ShapeSteadyTimingValue");
                }
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one. The value must
        /// not be null, because it is subscribed to at once.
        /// </summary>
        public PulsedSweepSourceShape Shape
        {
            get { return shape; }
            set
            {
                if (shape != null)
                    shape.PropertyChanged -= new PropertyChangedEventHandler(Shape_PropertyChanged);
                shape = value;
                shape.PropertyChanged += new PropertyChangedEventHandler(Shape_PropertyChanged);
                RaisePropertyChanged("Shape");
            }
        }

        /// <summary>
        /// Setting this goes through Shape, so change events come from the new model. Any value
        /// that is not exactly a PulsedSweepSourceShape is ignored.
        /// </summary>
        public ISourceShape ExtShape
        {
            get
            {
                return shape;
            }
            set
            {
                if (value.GetType() == typeof(PulsedSweepSourceShape))
                {
                    Shape = value as PulsedSweepSourceShape;
                }
            }
        }

        /// <summary>
        /// Switching the child detaches the handlers and rules from the old child and remembers its
        /// buffer limit, then makes the model use the new child's sweep.
        /// </summary>
        public ISweepShapeViewModel SweepShapeVM
        {
            get { return sweepShapeVM; }
            set
            {
                // Stays 0 on the first selection, when there is no previous child to copy from.
                int bufferLimit = 0;
                if (sweepShapeVM != null)
                {
                    sweepShapeVM.IsValidChanged -= new IsValidChangedHandler(ViewModel_ValidationDone);
                    sweepShapeVM.PropertyChanged -= new PropertyChangedEventHandler(ChildPropertyChanged);
                    sweepShapeVM.ClearRules();
                    bufferLimit = sweepShapeVM.iSweepShape.TotalPoints.BufferLimit;
                }

                sweepShapeVM = value;
                Shape.Shape = value.iSweepShape;
                // The new child inherits the old buffer limit, so a limit of 2000 stays 2000
                // across a switch from a linear to a log sweep.
                sweepShapeVM.iSweepShape.TotalPoints.BufferLimit = bufferLimit;
                // The shape count limit follows the new sweep's point count, so a sweep of 50
                // points gives NumberOfShapes a buffer limit of 50.
                Shape.NumberOfShapes.BufferLimit = sweepShapeVM.iSweepShape.TotalPoints.Count;

                sweepShapeVM.IsValidChanged += new IsValidChangedHandler(ViewModel_ValidationDone);
                sweepShapeVM.PropertyChanged += new PropertyChangedEventHandler(ChildPropertyChanged);

                RaisePropertyChanged("SweepShapeVM");

                if (Application.Current != null)
                {
                    // Waits on an empty operation queued at Normal priority, so dispatcher work
                    // already queued, such as binding updates from the notification above, runs
                    // before the limits are pushed. This step is skipped when no Application is
                    // running.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { })).Wait();
                }

                // Only the voltage range call raises events, so the three settings produce a
                // single notification round at the end.
                sweepShapeVM.SetPowerLimit(powerLimit);

                sweepShapeVM.SetCurrentRange(currentRange, false);
                sweepShapeVM.SetVoltageRange(voltageRange, true);
            }
        }

        public ObservableCollection<ISweepShapeViewModel> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged("Items");
            }
        }

        #endregion

        #endregion

        #region Reset Zoom Command
        /// <summary>
        /// Can-execute returns true for all three graph commands.
        /// </summary>
        private bool CanResetZoom()
        {
            return true;
        }
        private void ResetZoomExecute()
        {
            // Acts on the selected child's plot; passing true to InvalidatePlot also refreshes the
            // plot data.
            SweepShapeVM.PlotModel.ResetAllAxes();
            SweepShapeVM.PlotModel.InvalidatePlot(true);
            RaisePropertyChanged("PlotModel");
        }

        /// <summary>
        /// Each get builds a new RelayCommand, and the command acts on whichever child is selected
        /// when it runs.
        /// </summary>
        public RelayCommand ResetZoom
        {
            get
            {
                return new RelayCommand(p => ResetZoomExecute(), p => CanResetZoom());
            }
        }
        #endregion

        #region Print Graph Command

        private bool CanPrintGraph()
        {
            return true;
        }
        private void PrintGraphExecute()
        {
            ViewModelHelpers.printGraphCommonExecute(SweepShapeVM.PlotModel);
        }

        public RelayCommand PrintGraph
        {
            get
            {
                return new RelayCommand(p => PrintGraphExecute(), p => CanPrintGraph());
            }
        }

        #endregion

        #region Save Graph Command

        private bool CanSaveGraphAs()
        {
            return true;
        }
        private void SaveGraphAsExecute()
        {
            ViewModelHelpers.saveGraphAsCommonExecute(SweepShapeVM.PlotModel);
        }

        public RelayCommand SaveGraphAs
        {
            get
            {
                return new RelayCommand(p => SaveGraphAsExecute(), p => CanSaveGraphAs());
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Appends this shape's segment to the path, so "Source&gt;" becomes "Source&gt;Pulsed
        /// Sweep&gt;". Results are combined with &amp;=, so every check runs and all messages are
        /// collected even after a failure.
        /// </summary>
        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool IsValid = true;

            path += "Pulsed Sweep>";
            IsValid &= CheckRules(ref ErrorMessages, path);
            IsValid &= SweepShapeVM.GetIsValid(ref ErrorMessages, path);
            IsValid &= ValidItem("ShapeSteadyLevelValue", ref ErrorMessages, path);
            IsValid &= ValidItem("ShapeMeasCountValue", ref ErrorMessages, path);
            IsValid &= ValidItem("ShapeNumberOfShapesValue", ref ErrorMessages, path);
            IsValid &= ValidItem("ShapeSweepTimingValue", ref ErrorMessages, path);
            IsValid &= ValidItem("ShapeSteadyTimingValue", ref ErrorMessages, path);

            return IsValid;
        }

        #endregion

        /// <summary>
        /// Stores the range for future child selections and forwards it to the current child.
        /// </summary>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            currentRange = range;
            sweepShapeVM.SetCurrentRange(range, raiseEvents);
        }

        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            voltageRange = range;
            sweepShapeVM.SetVoltageRange(range, raiseEvents);
        }

        /// <summary>
        /// The power limit is stored so the SweepShapeVM setter can apply it to a newly
        /// selected child.
        /// </summary>
        public void SetPowerLimit(string value)
        {
            powerLimit = value;
            sweepShapeVM.SetPowerLimit(value);
        }

        /// <summary>
        /// Forwards to the selected child.
        /// </summary>
        public override void OpenAllExpanders(bool open)
        {
            SweepShapeVM.OpenAllExpanders(open);
        }
    }
}
