/*
 * Turns a raw measurement into a derived MATH result chosen by the user: none, deviation from a
 * reference, percent deviation, percent ratio, or m times the measurement plus b. MathBase holds
 * the measurement type and instrument settings and gives GetValue, GetCalculatedUnits and
 * ReferenceText pass-through defaults, which each subclass overrides with its own formula. Every
 * subclass except MathNone owns a SteadySource holding the reference or b level. It forwards
 * range, instrument and measurement-type changes to that source, takes its Min, Max and validation
 * from it, and relays its Value, ValidationRequired and HasChanged notifications as its own.
 * Duplicate builds a fresh object of the same kind from the current levels and ranges.
 */
using System;
using Instrument;
using Utility;

namespace SMU.Model {
    /// <summary>
    /// Shared base for the MATH options in this file; subclasses supply the formula, the
    /// SteadySource wiring and the abstract members below.
    /// </summary>
    public abstract class MathBase : ModelBase, IMath {
        /// <summary>
        /// Backing store for MeasurementType; the property setter writes it so that
        /// SetMeasurementType also runs.
        /// </summary>
        private MeasurementType measurementType;
        /// <summary>
        /// Internal so the subclasses' SetInstrument can replace it; MathMXPlusB also reads its m
        /// limits from it.
        /// </summary>
        internal GenericInstrument settings;

        public abstract string Info { get; }

        public abstract string Name { get; }

        public abstract void ResetHasChanged();

        /// <summary>
        /// Called from the MeasurementType setter, including from this class's constructor before
        /// any subclass field is assigned, so overrides must cope with their own fields still being
        /// null.
        /// </summary>
        internal abstract void SetMeasurementType(MeasurementType type);

        /// <summary>
        /// Returns a message from switching to new settings: empty for MathNone, otherwise whatever
        /// the owned SteadySource returns.
        /// </summary>
        public abstract string SetInstrument(GenericInstrument settings);

        public abstract void SetCurrentRange(CurrentRange range, bool raiseEvents);

        public abstract void SetVoltageRange(VoltageRange range, bool raiseEvents);

        /// <summary>
        /// Builds a new object of the same kind from the current settings and levels.
        /// </summary>
        public abstract IMath Duplicate();

        public MathBase(MeasurementType measurementType, GenericInstrument settings) {
            // Assigning through the property runs the virtual SetMeasurementType before the
            // subclass constructor body, which is why the overrides check their SteadySource for
            // null.
            this.MeasurementType = measurementType;
            this.settings = settings;
        }

        /// <summary>
        /// Adds a HasChanged notification to the base change event so listeners of HasChanged are
        /// told too.
        /// </summary>
        public override void RaiseChangeEvent() {
            base.RaiseChangeEvent();
            this.RaisePropertyChanged(nameof(HasChanged), false);
        }

        /// <summary>
        /// Any change reported by a child object becomes a change event of this object, which in
        /// turn announces HasChanged.
        /// </summary>
        public override void ChildPropertyChanged(object sender, EventArgs e) {
            base.ChildPropertyChanged(sender, e);
            this.RaiseChangeEvent();
        }

        public GenericInstrument Settings {
            get => this.settings;
        }

        /// <summary>
        /// Combined label, for example "Deviation: MATH = (meas - ref)".
        /// </summary>
        public string FullInfo {
            get => $"{this.Name}: {this.Info}";
        }

        public MeasurementType MeasurementType {
            get => this.measurementType;
            // Stores the type first and then lets the subclass pass it on to its SteadySource.
            set {
                this.measurementType = value;
                this.SetMeasurementType(value);
            }
        }

        public virtual string ReferenceText {
            get => "";
        }

        /// <summary>
        /// Default formula: the measured level is returned unchanged.
        /// </summary>
        public virtual double GetValue(double level) {
            return level;
        }

        /// <summary>
        /// Default keeps the measurement's own units; the percent options return "%" and mx + b
        /// returns an empty string.
        /// </summary>
        public virtual string GetCalculatedUnits(string measurementUnits) {
            return measurementUnits;
        }
    }

    /// <summary>
    /// Pass-through option: no reference source, Min and Max are zero, any value is accepted, and
    /// range and measurement-type changes are ignored.
    /// </summary>
    public class MathNone : MathBase {
        public MathNone(MeasurementType type, GenericInstrument settings) : base(type, settings) {
        }

        public override double Min {
            get => 0.0;
        }

        public override double Max {
            get => 0.0;
        }

        public override string Info {
            get => $"The MATH result is not evaluated";
        }

        public override string Name {
            get => $"None";
        }

        /// <summary>
        /// Only swaps the settings inside BeginInit/EndInit; nothing else depends on them here, so
        /// the message is empty.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings) {
            this.BeginInit();
            this.settings = settings;
            this.EndInit();
            return "";
        }

        public override void ResetHasChanged() {
            this.HasChanged = false;
        }

        public override string ToString() {
            return "None";
        }

        /// <summary>
        /// True while an edit is pending or the object is still new; the other options use the same
        /// rule.
        /// </summary>
        public override bool Changed() {
            return this.HasChanged || this.New;
        }

        /// <summary>
        /// Every input counts as valid because this option has nothing to enter.
        /// </summary>
        public override bool IsValidValue(object value) {
            return true;
        }

        internal override void SetMeasurementType(MeasurementType type) {
        }

        public override void SetCurrentRange(CurrentRange range, bool raiseEvents) {
        }

        public override void SetVoltageRange(VoltageRange range, bool raiseEvents) {
        }

        public override double GetValue(double level) {
            return level;
        }

        public override IMath Duplicate() {
            return new MathNone(this.MeasurementType, this.Settings);
        }
    }

    /// <summary>
    /// MATH = measurement minus a reference level held in a SteadySource labelled "Deviation".
    /// </summary>
    public class MathDeviation : MathBase {
        private SteadySource reference;

        public MathDeviation(MeasurementType type, IMultiplier multiplier, double level, GenericInstrument settings, CHNL_MODE mode, CurrentRange currentRange, VoltageRange voltageRange) : base(type, settings) {
            // The reference takes the caller's multiplier, level, mode and ranges; from here on
            // the reference limits and validation are delegated to it.
            this.reference = new SteadySource(type, multiplier, level, currentRange, voltageRange, settings, "Deviation", mode, false, true, true, "", SourceType.Math, true);
            // The reference field is never replaced, so this single subscription lasts for the
            // object's life.
            this.reference.PropertyChanged += this.Reference_PropertyChanged;
        }

        /// <summary>
        /// Relays three of the reference's notifications under the same names and ignores the rest;
        /// ValidationRequired is passed on with both flags equal to !initialise.
        /// </summary>
        private void Reference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "Value":
                    this.RaisePropertyChanged("Value", false);
                    break;
                case nameof(this.ValidationRequired):
                    this.RaisePropertyChanged(nameof(ValidationRequired), !this.initialise, !this.initialise);
                    break;
                case nameof(this.HasChanged):
                    this.RaisePropertyChanged(nameof(HasChanged), false);
                    break;
            }
        }

        public override double Min {
            get => this.Reference.Min;
        }

        public override double Max {
            get => this.Reference.Max;
        }

        public override string Info {
            get => $"MATH = (meas - ref)";
        }

        public override string Name {
            get => $"Deviation";
        }

        public SteadySource Reference {
            get => this.reference;
        }

        public string Limits {
            get => this.Reference.Limits;
        }

        /// <summary>
        /// Wraps the reference's Value text for display next to the result.
        /// </summary>
        public override string ReferenceText {
            get => "(Ref:  " + this.Reference.Value + " )";
        }

        /// <summary>
        /// The settings swap and the reference update run inside BeginInit/EndInit, and the
        /// reference's message is passed back to the caller.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings) {
            this.BeginInit();
            this.settings = settings;
            string message = this.Reference.SetInstrument(settings);
            this.EndInit();
            return message;
        }

        /// <summary>
        /// Clears the flag here and on the reference, because the reference's HasChanged is relayed
        /// as this object's own.
        /// </summary>
        public override void ResetHasChanged() {
            this.HasChanged = false;
            this.Reference.ResetHasChanged();
        }

        public override string ToString() {
            return "Deviation";
        }

        /// <summary>
        /// Sets the reference level through SteadySource.SetLevel with the given multiplier; the
        /// resulting Value change reaches listeners through the relay handler.
        /// </summary>
        public void SetRef(double newReference, IMultiplier multiplier) {
            this.Reference.SetLevel(newReference, multiplier);
        }

        public override bool Changed() {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value) {
            return this.Reference.IsValidValue(value);
        }

        /// <summary>
        /// The null check is needed because the base constructor calls this before reference is
        /// assigned.
        /// </summary>
        internal override void SetMeasurementType(MeasurementType type) {
            if (this.Reference != null)
                this.Reference.MeasurementType = type;
        }

        public override void SetCurrentRange(CurrentRange range, bool raiseEvents) {
            this.Reference.SetCurrentRange(range, raiseEvents);
        }

        public override void SetVoltageRange(VoltageRange range, bool raiseEvents) {
            this.Reference.SetVoltageRange(range, raiseEvents);
        }

        /// <summary>
        /// Uses the numeric Level, not the Value text: 1.05 measured against a reference of 1.00
        /// gives about 0.05 in the measurement's units.
        /// </summary>
        public override double GetValue(double level) {
            return (level - this.Reference.Level);
        }

        /// <summary>
        /// Rebuilds from Reference.Level paired with MultiplierNone, whose Value is 1.0, plus the
        /// reference's mode and ranges.
        /// </summary>
        public override IMath Duplicate() {
            return new MathDeviation(this.MeasurementType, new MultiplierNone(), this.Reference.Level, this.Settings, this.Reference.Mode, this.Reference.CurrentRange, this.Reference.VoltageRange);
        }
    }

    /// <summary>
    /// MATH = 100 * (measurement - reference) / reference, reported in percent.
    /// </summary>
    public class MathPercentDeviation : MathBase {
        private SteadySource reference;

        public MathPercentDeviation(MeasurementType type, IMultiplier multiplier, double level, GenericInstrument settings, CHNL_MODE mode, CurrentRange currentRange, VoltageRange voltageRange) : base(type, settings) {
            // Same wiring as MathDeviation, with the source labelled "% Deviation".
            this.reference = new SteadySource(type, multiplier, level, currentRange, voltageRange, settings, "% Deviation", mode, false, true, false, "", SourceType.Math, true);
            this.reference.PropertyChanged += this.Reference_PropertyChanged;
        }

        /// <summary>
        /// Same relay as in MathDeviation.
        /// </summary>
        private void Reference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "Value":
                    this.RaisePropertyChanged("Value", false);
                    break;
                case nameof(this.ValidationRequired):
                    this.RaisePropertyChanged(nameof(ValidationRequired), !this.initialise, !this.initialise);
                    break;
                case nameof(this.HasChanged):
                    this.RaisePropertyChanged(nameof(HasChanged), false);
                    break;
            }
        }

        public override double Min {
            get => this.Reference.Min;
        }

        public override double Max {
            get => this.Reference.Max;
        }

        public override string Info {
            get => $"MATH = 100 * (meas - ref) / ref";
        }

        public override string Name {
            get => $"% Deviation";
        }

        public SteadySource Reference {
            get => this.reference;
        }

        public string Limits {
            get => this.Reference.Limits;
        }

        public override string ReferenceText {
            get => "(Ref: " + this.Reference.Value + ")";
        }

        public override string SetInstrument(GenericInstrument settings) {
            this.BeginInit();
            this.settings = settings;
            string message = this.Reference.SetInstrument(settings);
            this.EndInit();
            return message;
        }

        public override void ResetHasChanged() {
            this.HasChanged = false;
            this.Reference.ResetHasChanged();
        }

        public override string ToString() {
            return "% Deviation";
        }

        public void SetRef(double newReference, IMultiplier multiplier) {
            this.Reference.SetLevel(newReference, multiplier);
        }

        public override bool Changed() {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value) {
            return this.Reference.IsValidValue(value);
        }

        /// <summary>
        /// The null check covers the base constructor's call, made before reference is assigned.
        /// </summary>
        internal override void SetMeasurementType(MeasurementType type) {
            if (this.Reference != null)
                this.Reference.MeasurementType = type;
        }

        public override void SetCurrentRange(CurrentRange range, bool raiseEvents) {
            this.Reference.SetCurrentRange(range, raiseEvents);
        }

        public override void SetVoltageRange(VoltageRange range, bool raiseEvents) {
            this.Reference.SetVoltageRange(range, raiseEvents);
        }

        /// <summary>
        /// Example: 1.02 measured against a reference of 1.00 gives about 2. A reference Level of
        /// zero divides by zero, which in double arithmetic yields infinity or NaN rather than an
        /// exception.
        /// </summary>
        public override double GetValue(double level) {
            return 100.0 * (level - this.Reference.Level) / this.Reference.Level;
        }

        /// <summary>
        /// The measurement units are ignored because the result is a percentage.
        /// </summary>
        public override string GetCalculatedUnits(string measurementUnits) {
            return "%";
        }

        /// <summary>
        /// Rebuilds from Reference.Level with MultiplierNone and the reference's mode and ranges.
        /// </summary>
        public override IMath Duplicate() {
            return new MathPercentDeviation(this.MeasurementType, new MultiplierNone(), this.Reference.Level, this.Settings, this.Reference.Mode, this.Reference.CurrentRange, this.Reference.VoltageRange);
        }
    }

    /// <summary>
    /// MATH = 100 * measurement / reference, reported in percent.
    /// </summary>
    public class MathPercentRatio : MathBase {
        private SteadySource reference;

        public MathPercentRatio(MeasurementType type, IMultiplier multiplier, double level, GenericInstrument settings, CHNL_MODE mode, CurrentRange currentRange, VoltageRange voltageRange) : base(type, settings) {
            this.reference = new SteadySource(type, multiplier, level, currentRange, voltageRange, settings, "% Level", mode, false, true, false, "", SourceType.Math, true);
            this.reference.PropertyChanged += this.Reference_PropertyChanged;
        }

        /// <summary>
        /// Same relay as the deviation options.
        /// </summary>
        private void Reference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "Value":
                    this.RaisePropertyChanged("Value", false);
                    break;
                case nameof(this.ValidationRequired):
                    this.RaisePropertyChanged(nameof(ValidationRequired), !this.initialise, !this.initialise);
                    break;
                case nameof(this.HasChanged):
                    this.RaisePropertyChanged(nameof(HasChanged), false);
                    break;
            }
        }

        public override double Min {
            get => this.Reference.Min;
        }

        public override double Max {
            get => this.Reference.Max;
        }

        public override string Info {
            get => $"MATH = 100 * meas / ref";
        }

        public override string Name {
            get => $"% Ratio";
        }

        public SteadySource Reference {
            get => this.reference;
        }

        public string Limits {
            get => this.Reference.Limits;
        }

        public override string ReferenceText {
            get => $"(Ref: {this.Reference.Value})";
        }

        public override string SetInstrument(GenericInstrument settings) {
            this.BeginInit();
            this.settings = settings;
            string message = this.Reference.SetInstrument(settings);
            this.EndInit();
            return message;
        }

        public override void ResetHasChanged() {
            this.HasChanged = false;
            this.Reference.ResetHasChanged();
        }

        public override string ToString() {
            return "% Ratio";
        }

        public void SetRef(double newReference, IMultiplier multiplier) {
            this.Reference.SetLevel(newReference, multiplier);
        }

        public override bool Changed() {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value) {
            return this.Reference.IsValidValue(value);
        }

        internal override void SetMeasurementType(MeasurementType type) {
            if (this.Reference != null)
                this.Reference.MeasurementType = type;
        }

        public override void SetCurrentRange(CurrentRange range, bool raiseEvents) {
            this.Reference.SetCurrentRange(range, raiseEvents);
        }

        public override void SetVoltageRange(VoltageRange range, bool raiseEvents) {
            this.Reference.SetVoltageRange(range, raiseEvents);
        }

        /// <summary>
        /// Example: 0.5 measured against a reference of 2 gives 25. A zero reference Level gives
        /// infinity or NaN.
        /// </summary>
        public override double GetValue(double level) {
            return 100.0 * level / this.Reference.Level;
        }

        public override string GetCalculatedUnits(string measurementUnits) {
            return "%";
        }

        public override IMath Duplicate() {
            return new MathPercentRatio(this.MeasurementType, new MultiplierNone(), this.Reference.Level, this.Settings, this.Reference.Mode, this.Reference.CurrentRange, this.Reference.VoltageRange);
        }
    }

    /// <summary>
    /// MATH = m * measurement + b, where m is a plain number checked against the instrument's
    /// limits and b is a SteadySource level.
    /// </summary>
    public class MathMXPlusB : MathBase {
        /// <summary>
        /// Slope; edited as text through MValue.
        /// </summary>
        private double m;
        /// <summary>
        /// Offset source; Min, Max and BLimits come from it.
        /// </summary>
        private SteadySource b;

        public MathMXPlusB(MeasurementType type, IMultiplier multiplier, double m, double b, GenericInstrument settings, CHNL_MODE mode, CurrentRange currentRange, VoltageRange voltageRange) : base(type, settings) {
            // Set through the M property, so an M change is raised during construction.
            this.M = m;
            // Assigned to the field, not the B property, so no B change is raised; the handler is
            // attached directly here instead.
            this.b = new SteadySource(type, multiplier, b, currentRange, voltageRange, settings, "B", mode, false, true, true, "", SourceType.Math, true);
            this.b.PropertyChanged += this.B_PropertyChanged;
        }

        /// <summary>
        /// Relays b's notifications the same way the reference options relay theirs.
        /// </summary>
        private void B_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "Value":
                    this.RaisePropertyChanged("Value", false);
                    break;
                case nameof(this.ValidationRequired):
                    this.RaisePropertyChanged(nameof(ValidationRequired), !this.initialise, !this.initialise);
                    break;
                case nameof(this.HasChanged):
                    this.RaisePropertyChanged(nameof(HasChanged), false);
                    break;
            }
        }

        public override double Min {
            get => this.B.Min;
        }

        public override double Max {
            get => this.B.Max;
        }

        /// <summary>
        /// The m limits are read live from the current settings, so they follow SetInstrument.
        /// </summary>
        public double MinM {
            get => this.settings.Limits.MathMinM;
        }

        public double MaxM {
            get => this.settings.Limits.MathMaxM;
        }

        public override string Info {
            get => $"MATH = (m * meas) + b";
        }

        public override string Name {
            get => $"mx + b";
        }

        public double M {
            get => this.m;
            set {
                this.m = value;
                this.RaisePropertyChanged(nameof(M), false);
            }
        }

        /// <summary>
        /// For example "-10 to 10" if the limits were -10 and 10.
        /// </summary>
        public string MLimits {
            get => $"{this.MinM} to {this.MaxM}";
        }

        public string MValue {
            get {
                // Shows the rejected text while an invalid entry is pending, otherwise the number
                // M.
                if (this.invalidValue == "")
                    return this.M.ToString();
                return this.invalidValue;
            }
            set {
                // Only parsing happens here; the range is checked in IsValidValue. On failure the
                // raw text is kept for display, M is overwritten with -999999999, listeners are
                // told, and the exception text carries the valid range.
                if (double.TryParse(value, out double newM)) {
                    this.invalidValue = "";
                    this.M = newM;
                } else {
                    this.invalidValue = value;
                    this.M = -999999999;
                    this.RaisePropertyChanged(nameof(MValue), true, true, true);
                    throw new Exception("Invalid number found, please use values in the range " + this.MLimits);
                }

                this.RaisePropertyChanged(nameof(MValue), true, true, true);
            }
        }

        public SteadySource B {
            get => this.b;
            set {
                // Replacing b moves the handler from the old source to the new one, so only the
                // current source is relayed; value must not be null because the handler is
                // attached to it.
                if (this.b != null) {
                    this.b.PropertyChanged -= B_PropertyChanged;
                }
                this.b = value;
                this.b.PropertyChanged += B_PropertyChanged;
                this.RaisePropertyChanged(nameof(B), false);
            }
        }

        public string BLimits {
            get => this.B.Limits;
        }

        public override string ReferenceText {
            // Shows both coefficients: M as a number and b as its source's Value text.
            get => $"(M: {this.M} B: {this.B.Value})";
        }

        /// <summary>
        /// Only b depends on the instrument here, because M's limits are read live from settings.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings) {
            this.BeginInit();
            this.settings = settings;
            string message = this.B.SetInstrument(settings);
            this.EndInit();
            return message;
        }

        public override void ResetHasChanged() {
            this.HasChanged = false;
            this.B.ResetHasChanged();
        }

        public override string ToString() {
            return "mx + b";
        }

        public void SetB(double newReference, IMultiplier multiplier) {
            this.B.SetLevel(newReference, multiplier);
        }

        public override bool Changed() {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value) {
            // The text must parse and lie within MinM..MaxM inclusive; with limits -10 and 10,
            // "2.5" is valid and "11" is not. A non-string argument makes the cast throw, and null
            // casts to null, which TryParse rejects.
            if (double.TryParse((string)value, out double num) && (num >= this.MinM && num <= this.MaxM))
                return true;
            return false;
        }

        internal override void SetMeasurementType(MeasurementType type) {
            // The null check covers the base constructor's call, made before b is assigned.
            if (this.B != null)
                this.B.MeasurementType = type;
        }

        public override void SetCurrentRange(CurrentRange range, bool raiseEvents) {
            this.B.SetCurrentRange(range, raiseEvents);
        }

        public override void SetVoltageRange(VoltageRange range, bool raiseEvents) {
            this.B.SetVoltageRange(range, raiseEvents);
        }

        public override double GetValue(double level) {
            // Example: M 2, measured 0.3 and B.Level 0.1 give 0.7.
            return this.M * level + this.B.Level;
        }

        public override string GetCalculatedUnits(string measurementUnits) {
            // The result is shown without units.
            return "";
        }

        public override IMath Duplicate() {
            // Copies M and B.Level, with MultiplierNone (Value 1.0) and b's mode and ranges.
            return new MathMXPlusB(this.MeasurementType, new MultiplierNone(), this.M, this.B.Level, this.Settings, this.B.Mode, this.B.CurrentRange, this.B.VoltageRange);
        }
    }
}
