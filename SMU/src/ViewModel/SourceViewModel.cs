/*
 * Lets the user choose how a mode drives its source. The constructor builds one view model per
 * shape the mode allows and selects the one whose type matches the mode's current shape. Selecting
 * a view model through ShapeVM wires its events, hands its model shape back to the mode with
 * SetShape, and applies the mode's current range, voltage range and power limit. Validation
 * requests and shape changes from the selected child are passed up to this class's listeners.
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
    public class SourceViewModel : ViewModelBase
    {
        /// <summary>
        /// Owning mode; the ShapeVM setter writes the chosen shape to it and reads the limits from
        /// it.
        /// </summary>
        private ManualSetupMode modelParent;
        private ISourceShape shape;
        private ISourceShapeViewModel shapeVM;
        private ObservableCollection<ISourceShapeViewModel> shapeVMs;

        public SourceViewModel(ModeWithSource mode)
        {
            modelParent = mode;
            // Set before the loop, because each iteration compares an allowed shape's type with
            // it.
            this.Shape = mode.Shape;

            ObservableCollection<ISourceShapeViewModel> vms = new ObservableCollection<ISourceShapeViewModel>();
            ISourceShapeViewModel vm = null;
            foreach (ISourceShape ss in mode.allowedShapes)
            {
                if (ss.GetType() == typeof(SteadySourceShape))
                {
                    vm = new SteadySourceShapeViewModel(ss as SteadySourceShape);
                }
                else if (ss.GetType() == typeof(PulseSourceShape))
                {
                    vm = new PulseSourceShapeViewModel(ss as PulseSourceShape);
                }
                else if (ss.GetType() == typeof(SweepSourceShape))
                {
                    // Only the two sweep-based shapes receive the mode's ranges, measurement
                    // settings and power limit at construction.
                    vm = new SweepSourceShapeViewModel(ss as SweepSourceShape, mode.MeasType, mode.CurrentRange, mode.VoltageRange, mode.Mode, mode.AllowNegative, mode.AllowZero, mode.LimitPowerLimit);
                }
                else if (ss.GetType() == typeof(ListSourceShape))
                {
                    vm = new ListSourceShapeViewModel(ss as ListSourceShape);
                }
                else if (ss.GetType() == typeof(PulsedSweepSourceShape))
                {
                    vm = new PulsedSweepSourceShapeViewModel(ss as PulsedSweepSourceShape, mode.MeasType, mode.CurrentRange, mode.VoltageRange, mode.Mode, mode.AllowNegative, mode.AllowZero, mode.LimitPowerLimit);
                }
                vms.Add(vm);
                // Selecting here runs the full ShapeVM setter, including SetShape on the mode.
                if (Shape.GetType() == ss.GetType())
                {
                    ShapeVM = vm;
                }
            }
            ShapeVMs = vms;
        }

        #region ViewModel Value Changed

        /// <summary>
        /// Only "ValidationRequired" is passed on from the selected child; its other property
        /// changes are not re-raised.
        /// </summary>
        void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValidationRequired")
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }

        #endregion

        public event EventHandler SourceShapeChanged;

        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();

            if (SourceShapeChanged != null)
                SourceShapeChanged(this, EventArgs.Empty);
        }

        #region Validation
        /// <summary>
        /// This class has no editable values of its own, so no property name reports an error.
        /// </summary>
        public override string this[string columnName]
        {
            get { return ""; }
        }

        #endregion

        #region Properties

        public ISourceShape Shape
        {
            get { return shape; }
            set
            {
                shape = value;
                RaisePropertyChanged("Shape");
            }
        }

        public ISourceShapeViewModel ShapeVM
        {
            get { return shapeVM; }
            set
            {
                // Detaches every handler and the rules from the previous child so it no longer
                // drives this view model.
                if (shapeVM != null)
                {
                    shapeVM.IsValidChanged -= new IsValidChangedHandler(ViewModel_ValidationDone);
                    shapeVM.PropertyChanged -= new PropertyChangedEventHandler(Shape_PropertyChanged);
                    shapeVM.SourceShapeChanged -= new EventHandler(OnSourceShapeChanged);
                    shapeVM.ClearRules();
                }
                shapeVM = value;
                shapeVM.IsValidChanged += new IsValidChangedHandler(ViewModel_ValidationDone);
                shapeVM.PropertyChanged += new PropertyChangedEventHandler(Shape_PropertyChanged);
                shapeVM.SourceShapeChanged += new EventHandler(OnSourceShapeChanged);

                // The mode is switched to the new child's shape before the limits are applied
                // below.
                Shape = value.ExtShape;
                modelParent.SetShape(Shape);

                RaisePropertyChanged("ShapeVM");

                // Lets queued dispatcher work, such as binding updates for ShapeVM, finish before
                // the limits are applied.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { })).Wait();
                }

                // The values come from the mode rather than from arguments, and none of these
                // calls raise events.
                shapeVM.SetCurrentRange(modelParent.CurrentRange, false);
                shapeVM.SetVoltageRange(modelParent.VoltageRange, false);
                shapeVM.SetPowerLimit(modelParent.LimitPowerLimit);
            }
        }

        /// <summary>
        /// Re-raises a child's shape change through RaiseChangeEvent, so this class's own listeners
        /// hear it as well.
        /// </summary>
        private void OnSourceShapeChanged(object sender, EventArgs e)
        {
            RaiseChangeEvent();
        }

        public ObservableCollection<ISourceShapeViewModel> ShapeVMs
        {
            get { return shapeVMs; }
            set
            {
                shapeVMs = value;
                RaisePropertyChanged("ShapeVMs");
            }
        }

        public ManualSetupMode ModelParent
        {
            get { return modelParent; }
        }

        #endregion

        #region Validation

        /// <summary>
        /// The path is passed on unchanged, and the child adds its own segment.
        /// </summary>
        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool IsValid = true;

            IsValid &= CheckRules(ref ErrorMessages, path);
            IsValid &= ShapeVM.GetIsValid(ref ErrorMessages, path);
            return IsValid;
        }

        #endregion

        /// <summary>
        /// Forwarded to the current child only; a later selection reads these values from the mode
        /// instead.
        /// </summary>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents)
        {
            shapeVM.SetCurrentRange(range, raiseEvents);
        }

        public void SetVoltageRange(VoltageRange range, bool raiseEvents)
        {
            shapeVM.SetVoltageRange(range, raiseEvents);
        }

        public void SetPowerLimit(string powerlimit)
        {
            shapeVM.SetPowerLimit(powerlimit);
        }

        public override void OpenAllExpanders(bool open)
        {
            ShapeVM.OpenAllExpanders(open);
        }
    }
}
