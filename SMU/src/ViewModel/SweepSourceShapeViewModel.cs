/*
 * Connects a sweep-source model (`SweepSourceShape`) to the UI and exposes its measurement count,
 * shape count and timing as bindable strings. The constructor builds one child view model per
 * allowed sweep shape and selects the one whose type matches the model's current shape. Selecting
 * a child through `SweepShapeVM` swaps the model's shape, carries the point buffer limit over, and
 * pushes the stored ranges and power limit to the child. Validation reports through the column
 * indexer and `GetIsValid`, and the graph commands act on the selected child's plot.
 */
using MvvmHelper;
using SMU.Model;
using SMU.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace SMU.ViewModel
{
    public class SweepSourceShapeViewModel : ViewModelBase, ISourceShapeViewModel
    {
        private SweepSourceShape shape;
        private ISweepShapeViewModel sweepShapeVM;
        private ObservableCollection<ISweepShapeViewModel> items;
        /// <summary>
        /// These three values are kept so that every child chosen later in the `SweepShapeVM`
        /// setter gets the latest range and power limit, not only the ones given at construction.
        /// </summary>
        private CurrentRange currentRange;
        private VoltageRange voltageRange;
        private string powerLimit;

        public SweepSourceShapeViewModel(SweepSourceShape shape, MeasurementType measType, CurrentRange currentRange, VoltageRange voltageRange, CHNL_MODE modeType, bool allowNegative, bool allowZero, string powerLimit)
        {
            // `Shape` must be set before the loop, because the `SweepShapeVM` setter writes
            // `Shape.Shape` and `Shape.NumberOfShapes`. The range and power fields must also be
            // set first, because that setter pushes them to the selected child.
            Shape = shape;
            this.currentRange = currentRange;
            this.voltageRange = voltageRange;
            this.powerLimit = powerLimit;
            Items = new ObservableCollection<ISweepShapeViewModel>();
            // Types are matched exactly, so an allowed shape of any other type, or of a subclass,
            // gets no child view model. If no allowed shape has the model's current shape type,
            // `SweepShapeVM` stays null. If two have it, the later one is selected.
            foreach (ISweepShape item in shape.AllowedSweepShapes)
            {
                if (item.GetType() == typeof(LinearSweepShape))
                {
                    LinearSweepShapeViewModel temp = new LinearSweepShapeViewModel(item as LinearSweepShape);
                    Items.Add(temp);
                    // Selection passes through the `SweepShapeVM` setter, which sets `Shape.Shape`
                    // to this list entry. The model's previous shape object of the same type is
                    // replaced by the allowed-list instance.
                    if (item.GetType() == shape.Shape.GetType()) SweepShapeVM = temp;
                }
                else if (item.GetType() == typeof(LogSweepShape))
                {
                    LogSweepShapeViewModel temp = new LogSweepShapeViewModel(item as LogSweepShape);
                    Items.Add(temp);
                    if (item.GetType() == shape.Shape.GetType()) SweepShapeVM = temp;
                }
                else if (item.GetType() == typeof(DualLinearSweepShape))
                {
                    DualLinearSweepShapeViewModel temp = new DualLinearSweepShapeViewModel(item as DualLinearSweepShape);
                    Items.Add(temp);
                    if (item.GetType() == shape.Shape.GetType()) SweepShapeVM = temp;
                }
                else if (item.GetType() == typeof(DualLogSweepShape))
                {
                    DualLogSweepShapeViewModel temp = new DualLogSweepShapeViewModel(item as DualLogSweepShape);
                    Items.Add(temp);
                    if (item.GetType() == shape.Shape.GetType()) SweepShapeVM = temp;
                }
            }
            // This raises the event again after filling, since the `Items` setter raised it while
            // the collection was still empty.
            RaisePropertyChanged("Items");
        }

        /// <summary>
        /// Each read of these properties builds a new `RelayCommand`; all three can-execute checks
        /// return true.
        /// </summary>
        public RelayCommand ResetZoom { get { return new RelayCommand(p => ResetZoomExecute(), p => CanResetZoom()); } }
        public RelayCommand PrintGraph { get { return new RelayCommand(p => PrintGraphExecute(), p => CanPrintGraph()); } }
        public RelayCommand SaveGraphAs { get { return new RelayCommand(p => SaveGraphAsExecute(), p => CanSaveGraphAs()); } }
        private void ChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseChangeEvent();
        }
        public event EventHandler SourceShapeChanged;
        /// <summary>
        /// Runs the base behaviour first, then notifies `SourceShapeChanged` subscribers with empty
        /// `EventArgs`.
        /// </summary>
        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();
            if (SourceShapeChanged != null) SourceShapeChanged(this, new EventArgs());
        }

        /// <summary>
        /// Maps model property names to this class's wrapper names so bindings refresh. A
        /// "Settings" change refreshes all three wrappers, and any other name is ignored.
        /// </summary>
        private void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NumberOfShapesValue":
                    RaisePropertyChanged("ShapeNumberOfShapesValue");
                    break;
                case "Settings":
                    RaisePropertyChanged("ShapeMeasCountValue");
                    RaisePropertyChanged("ShapeNumberOfShapesValue");
                    RaisePropertyChanged("ShapeTimingValue");
                    break;
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Returns an error text naming the allowed limits when the bound value fails
        /// `IsValidValue`. An empty string means valid, and property names not listed here also
        /// give an empty string.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "ShapeMeasCountValue":
                        if (!Shape.MeasCount.IsValidValue(ShapeMeasCountValue)) return string.Format("Measurement Count, please enter a value in the range: {0}", Shape.MeasCount.Limits);
                        break;
                    case "ShapeNumberOfShapesValue":
                        if (!Shape.NumberOfShapes.IsValidValue(ShapeNumberOfShapesValue)) return string.Format("Number of Shapes, please enter a value in the range: {0}", Shape.NumberOfShapes.Limits);
                        break;
                    case "ShapeTimingValue":
                        if (!Shape.Timing.IsValidValue(ShapeTimingValue)) return string.Format("Measurement Timing, please enter a value in the range: {0}", Shape.Timing.Limits);
                        break;
                }
                return "";
            }
        }
        /// <summary>
        /// The wrappers read and write the model's string values directly and store invalid text as
        /// well. Errors surface only through the indexer, and setting an unchanged value raises no
        /// notification.
        /// </summary>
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
        public string ShapeTimingValue
        {
            get { return Shape.Timing.Value; }
            set
            {
                if (ShapeTimingValue != value)
                {
                    Shape.Timing.Value = value;
                    RaisePropertyChanged("ShapeTimingValue");
                }
            }
        }
        public SweepSourceShape Shape
        {
            get { return shape; }
            set
            {
                // Unsubscribing the old model stops its changes from refreshing this view model
                // after it has been replaced.
                if (shape != null) shape.PropertyChanged -= Shape_PropertyChanged;
                shape = value;
                shape.PropertyChanged += Shape_PropertyChanged;
                RaisePropertyChanged("Shape");
            }
        }
        /// <summary>
        /// Values of any other type, including subclasses, are ignored silently. This path goes
        /// through Shape, so change events come from the new model.
        /// </summary>
        public ISourceShape ExtShape
        {
            get { return shape; }
            set
            {
                if (value.GetType() == typeof(SweepSourceShape))
                {
                    Shape = (SweepSourceShape)value;
                }
            }
        }
        public ISweepShapeViewModel SweepShapeVM
        {
            get { return sweepShapeVM; }
            set
            {
                // The previous child's `TotalPoints` buffer limit is carried to the new child; for
                // example, 5000 on the old child becomes 5000 on the new one. On the first
                // selection there is no previous child, so the new child's limit is set to 0.
                int saveLimit = 0;
                if (sweepShapeVM != null)
                {
                    // The old child is detached and its rules cleared, so it no longer reports
                    // validity changes here.
                    sweepShapeVM.IsValidChanged -= this.ViewModel_ValidationDone;
                    sweepShapeVM.ClearRules();
                    saveLimit = sweepShapeVM.iSweepShape.TotalPoints.BufferLimit;
                }
                sweepShapeVM = value;
                Shape.Shape = value.iSweepShape;
                sweepShapeVM.iSweepShape.TotalPoints.BufferLimit = saveLimit;
                // The new shape's point count becomes the buffer limit for the number of shapes;
                // for example, a `Count` of 200 gives `NumberOfShapes.BufferLimit` 200.
                Shape.NumberOfShapes.BufferLimit = sweepShapeVM.iSweepShape.TotalPoints.Count;
                sweepShapeVM.IsValidChanged += ViewModel_ValidationDone;
                RaisePropertyChanged("SweepShapeVM");
                // This is skipped when no WPF `Application` exists. The empty action queued at
                // `ApplicationIdle` runs only after the dispatcher has handled pending
                // higher-priority work, such as binding updates from the notification above, and
                // `Wait` blocks until it has run.
                if (Application.Current != null)
                {
                    var result = Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() => { }));
                    result.Wait();
                }
                // The new child receives the stored power limit and ranges, with `false` passed
                // for `raiseEvents` on both ranges.
                sweepShapeVM.SetPowerLimit(powerLimit);
                sweepShapeVM.SetCurrentRange(currentRange, false);
                sweepShapeVM.SetVoltageRange(voltageRange, false);
            }
        }
        public ObservableCollection<ISweepShapeViewModel> Items { get { return items; } set { items = value; RaisePropertyChanged("Items"); } }
        #endregion

        #region Graph Commands

        private bool CanResetZoom()
        {
            return true;
        }

        private void ResetZoomExecute()
        {
            // Acts on the selected child's plot, so it needs `SweepShapeVM` to be non-null. Axes
            // are reset before the plot is invalidated so the redraw uses the reset view.
            SweepShapeVM.PlotModel.ResetAllAxes();
            SweepShapeVM.PlotModel.InvalidatePlot(true);
            RaisePropertyChanged("PlotModel");
        }
        private bool CanPrintGraph()
        {
            return true;
        }

        private void PrintGraphExecute()
        {
            ViewModelHelpers.printGraphCommonExecute(SweepShapeVM.PlotModel);
        }
        private bool CanSaveGraphAs()
        {
            return true;
        }

        private void SaveGraphAsExecute()
        {
            ViewModelHelpers.saveGraphAsCommonExecute(SweepShapeVM.PlotModel);
        }
        #endregion

        #region Validation Helpers

        /// <summary>
        /// The non-short-circuit `&amp;` runs every check, so each failing part adds its messages
        /// even after an earlier one has failed. "Sweep&gt;" is appended to the path, so a caller
        /// path "A&gt;" becomes "A&gt;Sweep&gt;" for this section and the child.
        /// </summary>
        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool isValid = true;
            path += "Sweep>";
            isValid &=
                CheckRules(ref ErrorMessages, path) &
                SweepShapeVM.GetIsValid(ref ErrorMessages, path) &
                ValidItem("ShapeMeasCountValue", ref ErrorMessages, path) &
                ValidItem("ShapeTimingValue", ref ErrorMessages, path) &
                ValidItem("ShapeNumberOfShapesValue", ref ErrorMessages, path);
            return isValid;
        }

        /// <summary>
        /// The range is stored for later child switches in the `SweepShapeVM` setter and forwarded
        /// through `ExtShape`, which returns the same model object as `Shape`.
        /// </summary>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            currentRange = range;
            ExtShape.SetCurrentRange(range, raiseEvents);
        }
        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            voltageRange = range;
            ExtShape.SetVoltageRange(range, raiseEvents);
        }
        /// <summary>
        /// The power limit is stored for later child switches and forwarded to the model; the
        /// current child is not updated here.
        /// </summary>
        public void SetPowerLimit(string value)
        {
            powerLimit = value;
            ExtShape.SetPowerLimit(value);
        }

        /// <summary>
        /// Expander state belongs entirely to the selected child, so this only delegates to it.
        /// </summary>
        public override void OpenAllExpanders(bool open)
        {
            SweepShapeVM.OpenAllExpanders(open);
        }
        #endregion
    }
}
