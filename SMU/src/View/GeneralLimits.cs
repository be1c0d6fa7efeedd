/*
 * Holds the settings a validation rule reads, as WPF dependency properties so XAML can set or bind
 * each one. Every property is a static registered DependencyProperty with a default, plus a
 * wrapper that only passes its value through GetValue and SetValue. A new instance has empty
 * Units, ErrorName, AllowedText and PowerLimit, the full double range for Min, Max and PLCMax with
 * PLCMin at zero, zero allowed, infinity, PLC times and positive-only refused, and Mode NONE.
 */
using SMU.Model;
using System.Windows;

namespace SMU.View
{
    /// <summary>
    /// The limits a GeneralValidationRule checks a typed value against: the units, the range, the
    /// other texts it accepts and the power limit of the mode. Dependency properties, like
    /// IntLimits and DoubleLimits, so the XAML can set or bind them.
    /// </summary>
    public class GeneralLimits : DependencyObject
    {
        /// <summary>
        /// The name passed to Register, the field name (that name plus "Property") and the wrapper
        /// name have to stay in step, because WPF looks the property up by them.
        /// </summary>
        public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register(
            "Units", typeof(string), typeof(GeneralLimits), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Bindings and styles write through UnitsProperty directly, not through this setter, so
        /// logic added to any wrapper setter here would be skipped for bound values.
        /// </summary>
        public string Units
        {
            // GetValue returns object; the cast holds because SetValue refuses a value that is not
            // a string, and the default is one.
            get { return (string)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        public static readonly DependencyProperty ErrorNameProperty = DependencyProperty.Register(
            "ErrorName", typeof(string), typeof(GeneralLimits), new FrameworkPropertyMetadata(""));

        public string ErrorName
        {
            get { return (string)GetValue(ErrorNameProperty); }
            set { SetValue(ErrorNameProperty, value); }
        }

        /// <summary>
        /// Min and Max default to the whole double range, so an unset bound does not narrow it.
        /// </summary>
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(
            "Min", typeof(double), typeof(GeneralLimits), new FrameworkPropertyMetadata(double.MinValue));

        public double Min
        {
            // DependencyObject checks the calling thread in GetValue and SetValue, so the limits
            // must be read and written on the thread that created them, normally the UI thread.
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(
            "Max", typeof(double), typeof(GeneralLimits), new FrameworkPropertyMetadata(double.MaxValue));

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// A word accepted besides a number, for example "AUTO"; empty accepts none.
        /// </summary>
        public static readonly DependencyProperty AllowedTextProperty = DependencyProperty.Register(
            "AllowedText", typeof(string), typeof(GeneralLimits), new FrameworkPropertyMetadata(""));

        public string AllowedText
        {
            get { return (string)GetValue(AllowedTextProperty); }
            set { SetValue(AllowedTextProperty, value); }
        }

        /// <summary>
        /// Off by default, so an infinite value is refused unless the XAML turns this on.
        /// </summary>
        public static readonly DependencyProperty AllowInfiniteProperty = DependencyProperty.Register(
            "AllowInfinite", typeof(bool), typeof(GeneralLimits), new FrameworkPropertyMetadata(false));

        public bool AllowInfinite
        {
            get { return (bool)GetValue(AllowInfiniteProperty); }
            set { SetValue(AllowInfiniteProperty, value); }
        }

        /// <summary>
        /// This is the only flag that defaults to true, so zero passes until the XAML sets it
        /// false.
        /// </summary>
        public static readonly DependencyProperty AllowZeroProperty = DependencyProperty.Register(
            "AllowZero", typeof(bool), typeof(GeneralLimits), new FrameworkPropertyMetadata(true));

        public bool AllowZero
        {
            get { return (bool)GetValue(AllowZeroProperty); }
            set { SetValue(AllowZeroProperty, value); }
        }

        /// <summary>
        /// Defaults to false, leaving negative numbers to the Min bound alone.
        /// </summary>
        public static readonly DependencyProperty PositiveOnlyProperty = DependencyProperty.Register(
            "PositiveOnly", typeof(bool), typeof(GeneralLimits), new FrameworkPropertyMetadata(false));

        public bool PositiveOnly
        {
            get { return (bool)GetValue(PositiveOnlyProperty); }
            set { SetValue(PositiveOnlyProperty, value); }
        }

        /// <summary>
        /// Whether a time may also be given in power-line cycles, for example "10PLC".
        /// </summary>
        public static readonly DependencyProperty PLCAllowedProperty = DependencyProperty.Register(
            "PLCAllowed", typeof(bool), typeof(GeneralLimits), new FrameworkPropertyMetadata(false));

        public bool PLCAllowed
        {
            get { return (bool)GetValue(PLCAllowedProperty); }
            set { SetValue(PLCAllowedProperty, value); }
        }

        /// <summary>
        /// The default is written as 0.0 because WPF rejects a default whose type differs from the
        /// registered type; a plain 0 would throw when the class is first used.
        /// </summary>
        public static readonly DependencyProperty PLCMinProperty = DependencyProperty.Register(
            "PLCMin", typeof(double), typeof(GeneralLimits), new FrameworkPropertyMetadata(0.0));

        public double PLCMin
        {
            get { return (double)GetValue(PLCMinProperty); }
            set { SetValue(PLCMinProperty, value); }
        }

        /// <summary>
        /// With this default only PLCMin bounds a time given in power-line cycles unless the XAML
        /// sets a maximum.
        /// </summary>
        public static readonly DependencyProperty PLCMaxProperty = DependencyProperty.Register(
            "PLCMax", typeof(double), typeof(GeneralLimits), new FrameworkPropertyMetadata(double.MaxValue));

        public double PLCMax
        {
            get { return (double)GetValue(PLCMaxProperty); }
            set { SetValue(PLCMaxProperty, value); }
        }

        /// <summary>
        /// The compliance limit as text, for example "100mA"; empty means no power check.
        /// </summary>
        public static readonly DependencyProperty PowerLimitProperty = DependencyProperty.Register(
            "PowerLimit", typeof(string), typeof(GeneralLimits), new FrameworkPropertyMetadata(""));

        public string PowerLimit
        {
            get { return (string)GetValue(PowerLimitProperty); }
            set { SetValue(PowerLimitProperty, value); }
        }

        /// <summary>
        /// The default CHNL_MODE.NONE is what a rule sees when no mode is bound.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            "Mode", typeof(CHNL_MODE), typeof(GeneralLimits), new FrameworkPropertyMetadata(CHNL_MODE.NONE));

        public CHNL_MODE Mode
        {
            // The stored value is boxed, so it is unboxed back to the enum here.
            get { return (CHNL_MODE)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
    }
}
