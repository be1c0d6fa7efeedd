/*
 * Offers one view model for each math kind and tracks which one is selected, keeping the mode's
 * model in step with that selection. The constructor wraps the given model object for the kind
 * whose exact runtime type matches it and creates default objects for every other kind, so a
 * selector can switch between them. Setting Math carries the measurement type over from the
 * previous selection and writes the new model object into the mode. Validation and expander calls
 * are passed to the selected math view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SMU.Model;

namespace SMU.ViewModel
{
    public class MathViewModel : ViewModelBase
    {
        #region Properties
        private readonly IManualSetupMode mode;

        private IMathViewModel math;
        private ObservableCollection<IMathViewModel> items;
        #endregion

        #region Constructor
        public MathViewModel(IMath math, IManualSetupMode mode)
        {
            // mode must be stored before Math is set below, because the Math setter writes into
            // mode.Math.
            this.mode = mode;
            Items = new ObservableCollection<IMathViewModel>();

            // The comparison uses the exact runtime type, so a subclass of a listed kind would
            // match none of them and Math would stay null.
            if (math.GetType() == typeof(MathNone))
            {
                Math = new MathNoneViewModel(math as MathNone);
                Items.Add(Math);
            }
            else Items.Add(new MathNoneViewModel(new MathNone(math.MeasurementType, math.Settings)));

            if (math.GetType() == typeof(MathDeviation))
            {
                Math = new MathDeviationViewModel(math as MathDeviation);
                Items.Add(Math);
            }
            else Items.Add(new MathDeviationViewModel(new MathDeviation(math.MeasurementType, new MultiplierNone(), 1, math.Settings, mode.Mode, mode.CurrentRange, mode.VoltageRange)));

            if (math.GetType() == typeof(MathPercentDeviation))
            {
                Math = new MathPercentDeviationViewModel(math as MathPercentDeviation);
                Items.Add(Math);
            }
            else Items.Add(new MathPercentDeviationViewModel(new MathPercentDeviation(math.MeasurementType, new MultiplierNone(), 1, math.Settings, mode.Mode, mode.CurrentRange, mode.VoltageRange)));

            if (math.GetType() == typeof(MathPercentRatio))
            {
                Math = new MathPercentRatioViewModel(math as MathPercentRatio);
                Items.Add(Math);
            }
            else Items.Add(new MathPercentRatioViewModel(new MathPercentRatio(math.MeasurementType, new MultiplierNone(), 1, math.Settings, mode.Mode, mode.CurrentRange, mode.VoltageRange)));

            if (math.GetType() == typeof(MathMXPlusB))
            {
                Math = new MathMXPlusBViewModel(math as MathMXPlusB);
                Items.Add(Math);
            }
            else Items.Add(new MathMXPlusBViewModel(new MathMXPlusB(math.MeasurementType, new MultiplierNone(), 1, 0, math.Settings, mode.Mode, mode.CurrentRange, mode.VoltageRange)));

            RaisePropertyChanged(nameof(Items));
        }
        #endregion

        /// <summary>
        /// Returns the same empty text for every column name; validation runs through GetIsValid
        /// instead.
        /// </summary>
        public override string this[string columnName] => "";

        public IMathViewModel Math
        {
            get { return math; }
            set
            {
                // On the first assignment math is null, so nothing is copied. Later changes, such
                // as picking MathPercentRatio after MathDeviation, keep the earlier measurement
                // type.
                if(math != null)
                {
                    math.IsValidChanged -= ViewModel_ValidationDone;
                    value.iMath.MeasurementType = math.iMath.MeasurementType;
                }

                math = value;
                mode.Math = value.iMath;
                math.IsValidChanged += ViewModel_ValidationDone;
                RaisePropertyChanged(nameof(Math));
            }
        }

        public ObservableCollection<IMathViewModel> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        #region GetIsValid
        public bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool result = true;
            // A path of "SV>" becomes "SV>Math>", so errors from the math rules are prefixed with
            // that path.
            path += "Math>";

            // The non-short-circuit & makes both checks run and both add their messages even if
            // the first check fails. result is always true and never changes the outcome.
            return result &
                   CheckRules(ref ErrorMessages, path) &
                   Math.GetIsValid(ref ErrorMessages, path);
        }
        #endregion

        #region GUI
        public override void OpenAllExpanders(bool open)
        {
            // Only the selected math view model is expanded or collapsed; the other items are left
            // as they are.
            Math.OpenAllExpanders(open);
        }
        #endregion
    }
}
