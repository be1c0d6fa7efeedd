/*
 * Provides WPF validation rules that check a bound value against integer bounds, double bounds, or
 * a model object's own IsValidValue test. Each rule reports its outcome twice: as the
 * ValidationResult returned to the binding engine, and through a ValidationDone event that carries
 * IsValid and Result. Validate first clears IsValid, then sets it and the stored result in the
 * success, out-of-range or exception branch, and raises the event just before returning.
 * Subscribers therefore see the same result the binding receives. The limit and model holders are
 * DependencyObjects so their values can be data-bound, and the rules read them only when Validate
 * runs.
 */
using SMU.Model;
using SMU.ViewModel;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SMU.View
{
    class ValidationRules
    {
    }
    /// <summary>
    /// Accepts any value Convert.ToInt32 can turn into an int lying inclusively between Limits.Min
    /// and Limits.Max.
    /// </summary>
    public class IntRangeValidationRule : ValidationRule, IViewModelUIRule
    {
        /// <summary>
        /// Backing field for Result, which Validate writes directly rather than through the
        /// property setter.
        /// </summary>
        private ValidationResult result;
        public IntRangeValidationRule()
        { }
        public IntLimits Limits { get; set; }
        /// <summary>
        /// Reads true until the first Validate call, after which it mirrors the latest outcome.
        /// </summary>
        public bool IsValid { set; get; } = true;

        public ValidationResult Result
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// Example: with Min 0, Max 10 and ErrorName "Voltage", the input "12" converts to 12,
        /// fails the upper bound, and yields "Voltage: Please enter a value in the range: 0 to 10".
        /// Convert.ToInt32 rounds a boxed double to the nearest even integer, so 10.5 becomes 10
        /// and passes. A null value converts to 0 and is range-checked like any other number.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Cleared first so a result left over from an earlier call can never be reported for
            // this one.
            this.IsValid = false;
            try
            {
                int i = 0;
                i = Convert.ToInt32(value);
                if (i >= this.Limits.Min && i <= this.Limits.Max)
                {
                    this.IsValid = true;
                    this.result = new ValidationResult(true, "");
                }
                else
                {
                    this.IsValid = false;
                    string str = "";
                    // The prefix is added only when ErrorName is set; its default "" gives the
                    // bare range message.
                    if (this.Limits.ErrorName != "")
                        str += this.Limits.ErrorName + ": ";
                    str += String.Format("Please enter a value in the range: {0} to {1}", this.Limits.Min, this.Limits.Max);
                    this.result = new ValidationResult(false, str);
                }
            }
            catch
            {
                // A conversion failure, such as "abc" or "3000000000" (beyond the int range),
                // produces the same message as an out-of-range number. The user therefore cannot
                // tell bad format from bad magnitude.
                this.IsValid = false;
                string str = "";
                if (this.Limits.ErrorName != "")
                    str += this.Limits.ErrorName + ": ";
                str += String.Format("Please enter a value in the range: {0} to {1}", this.Limits.Min, this.Limits.Max);
                this.result = new ValidationResult(false, str);
            }
            // Raised after result is assigned, so a handler reading the sender's Result sees this
            // call's outcome.
            OnValidationDone();
            return result;
        }

        private void OnValidationDone()
        {
            // With no subscribers the event is skipped and only the returned result matters.
            if (ValidationDone != null)
            {
                ValidationDone(this, new ViewModelUIValidationEventArgs(this.IsValid, this.Result));
            }
        }

        public event ViewModelValidationHandler ValidationDone;
    }

    /// <summary>
    /// Supplies the bounds and label for IntRangeValidationRule; as dependency properties they can
    /// be bound in XAML rather than fixed.
    /// </summary>
    public class IntLimits : DependencyObject
    {
        /// <summary>
        /// Defaults to Int32.MaxValue, so an unset upper bound never rejects a convertible int.
        /// </summary>
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(
            "Max", typeof(int), typeof(IntLimits), new FrameworkPropertyMetadata(Int32.MaxValue));

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// Defaults to Int32.MinValue, so an unset lower bound never rejects a convertible int.
        /// </summary>
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(
            "Min", typeof(int), typeof(IntLimits), new FrameworkPropertyMetadata(Int32.MinValue));

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public static readonly DependencyProperty ErrorNameProperty = DependencyProperty.Register(
            "ErrorName", typeof(string), typeof(IntLimits), new FrameworkPropertyMetadata(""));

        public string ErrorName
        {
            get { return (string)GetValue(ErrorNameProperty); }
            set { SetValue(ErrorNameProperty, value); }
        }
    }

    /// <summary>
    /// The double counterpart of IntRangeValidationRule, with the same three result paths and the
    /// same event.
    /// </summary>
    public class DoubleRangeValidationRule : ValidationRule, IViewModelUIRule
    {
        private ValidationResult result;
        public DoubleRangeValidationRule()
        {
            // Created here so Limits is non-null and open-ended until XAML assigns a configured
            // instance.
            Limits = new DoubleLimits();
        }
        public DoubleLimits Limits { get; set; }
        public bool IsValid { set; get; } = true;

        public ValidationResult Result
        {
            get { return result; }
            set { result = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            this.IsValid = false;
            try
            {
                double i = 0;
                // The cultureInfo argument is not passed, so string parsing follows Convert's
                // default culture handling rather than the binding's culture.
                i = Convert.ToDouble(value);
                // NaN fails both comparisons, so it takes the out-of-range branch even with
                // default limits.
                if (i >= this.Limits.Min && i <= this.Limits.Max)
                {
                    this.IsValid = true;
                    this.result = new ValidationResult(true, "");
                }
                else
                {
                    this.IsValid = false;
                    string str = "";
                    if (this.Limits.ErrorName != "")
                        str += this.Limits.ErrorName + ": ";
                    str += String.Format("Please enter a value in the range: {0} to {1}", this.Limits.Min, this.Limits.Max);
                    this.result = new ValidationResult(false, str);
                }
            }
            catch
            {
                this.IsValid = false;
                string str = "";
                if (this.Limits.ErrorName != "")
                    str += this.Limits.ErrorName + ": ";
                str += String.Format("Please enter a value in the range: {0} to {1}", this.Limits.Min, this.Limits.Max);
                this.result = new ValidationResult(false, str);
            }
            OnValidationDone();
            return result;
        }

        private void OnValidationDone()
        {
            if (ValidationDone != null)
            {
                ValidationDone(this, new ViewModelUIValidationEventArgs(this.IsValid, this.Result));
            }
        }

        public event ViewModelValidationHandler ValidationDone;
    }

    public class DoubleLimits : DependencyObject
    {
        /// <summary>
        /// Double.MaxValue and Double.MinValue bound every finite double, so unset limits accept
        /// any finite value but still reject the infinities.
        /// </summary>
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(
            "Max", typeof(double), typeof(DoubleLimits), new FrameworkPropertyMetadata(Double.MaxValue));

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(
            "Min", typeof(double), typeof(DoubleLimits), new FrameworkPropertyMetadata(Double.MinValue));

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public static readonly DependencyProperty ErrorNameProperty = DependencyProperty.Register(
            "ErrorName", typeof(string), typeof(DoubleLimits), new FrameworkPropertyMetadata(""));

        public string ErrorName
        {
            get { return (string)GetValue(ErrorNameProperty); }
            set { SetValue(ErrorNameProperty, value); }
        }
    }

    /// <summary>
    /// Leaves the range decision to the bound Delay model's IsValidValue and builds its message
    /// from that model's Min and Max.
    /// </summary>
    public class DelayValidationRule : ValidationRule, IViewModelUIRule
    {
        private ValidationResult result;
        public DelayValidationRule()
        { }
        public DelayObject DelayObj { get; set; }
        public bool IsValid { set; get; } = true;
        public bool AllowZero { get; set; }

        public ValidationResult Result
        {
            get { return result; }
            set { result = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            this.IsValid = false;
            try
            {
                // Any exception thrown inside IsValidValue ends in the catch branch and is
                // reported as an ordinary range error.
                if (DelayObj.Delay.IsValidValue(value))
                {
                    this.IsValid = true;
                    this.result = new ValidationResult(true, "");
                }
                else
                {
                    this.IsValid = false;
                    this.result = new ValidationResult(false, String.Format("Please enter a value in the range: {0} to {1}", DelayObj.Delay.Min, DelayObj.Delay.Max));
                }
            }
            catch
            {
                this.IsValid = false;
                this.result = new ValidationResult(false, String.Format("Please enter a value in the range: {0} to {1}", DelayObj.Delay.Min, DelayObj.Delay.Max));
            }
            OnValidationDone();
            return result;
        }

        private void OnValidationDone()
        {
            if (ValidationDone != null)
            {
                ValidationDone(this, new ViewModelUIValidationEventArgs(this.IsValid, this.Result));
            }
        }

        public event ViewModelValidationHandler ValidationDone;
    }

    public class DelayObject : DependencyObject
    {
        /// <summary>
        /// The default is a single Delay instance created once at registration, so every
        /// DelayObject whose Delay is never set shares that same object.
        /// </summary>
        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register(
            "Delay", typeof(SMU.Model.Delay), typeof(DelayObject), new FrameworkPropertyMetadata(new SMU.Model.Delay(new Instrument.GenericInstrument(), true, false, true, true, false)));

        public SMU.Model.Delay Delay
        {
            get { return (SMU.Model.Delay)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }
    }

    /// <summary>
    /// A general rule for any model implementing IIsValueValid; both the pass/fail decision and the
    /// error text come from that model.
    /// </summary>
    public class IsValueValidValidationRule : ValidationRule, IViewModelUIRule
    {
        private ValidationResult result;
        string bindingPath;
        public IsValueValidValidationRule()
        {
            // Makes WPF also run the rule when the target is updated from the source, so an
            // invalid initial or model-pushed value is flagged without user edits.
            this.ValidatesOnTargetUpdated = true;
            this.bindingPath = "";

        }
        public IsValueValidObject IsValidObj { get; set; }
        public bool IsValid { set; get; } = true;
        public bool AllowZero { get; set; }

        public ValidationResult Result
        {
            get { return result; }
            set { result = value; }
        }

        public string BindingPath { get => bindingPath; set => bindingPath = value; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            this.IsValid = false;
            try
            {
                // The model decides validity, so its rules, not this class, define what input is
                // accepted.
                if (IsValidObj.IIsValueValid.IsValidValue(value))
                {
                    this.IsValid = true;
                    this.result = new ValidationResult(true, "");
                }
                else
                {
                    this.IsValid = false;
                    // The failure message is the model's ErrorMessage, read at validation time so
                    // it can reflect the model's current state.
                    this.result = new ValidationResult(false, IsValidObj.IIsValueValid.ErrorMessage);
                }
            }
            catch
            {
                this.IsValid = false;
                this.result = new ValidationResult(false, IsValidObj.IIsValueValid.ErrorMessage);
            }
            OnValidationDone();
            return result;
        }

        private void OnValidationDone()
        {
            if (ValidationDone != null)
            {
                ValidationDone(this, new ViewModelUIValidationEventArgs(this.IsValid, this.Result));
            }
        }

        public event ViewModelValidationHandler ValidationDone;
    }

    public class IsValueValidObject : DependencyObject
    {
        /// <summary>
        /// A property typed IIsValueValid but defaulting to a Delay instance. Like DelayObject,
        /// every holder left unset shares that one default object.
        /// </summary>
        public static readonly DependencyProperty IIsValueValidProperty = DependencyProperty.Register(
            "IIsValueValid", typeof(SMU.Model.IIsValueValid), typeof(IsValueValidObject), new FrameworkPropertyMetadata(new SMU.Model.Delay(new Instrument.GenericInstrument(), true, false, true, true, false)));

        public SMU.Model.IIsValueValid IIsValueValid
        {
            get { return (SMU.Model.IIsValueValid)GetValue(IIsValueValidProperty); }
            set { SetValue(IIsValueValidProperty, value); }
        }
    }
}
