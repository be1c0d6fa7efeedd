/*
 * Exposes a SourceVoltage model to the view for binding: its string-valued settings, its range
 * lists, and a child SourceViewModel whose limits follow the selected ranges and power limit.
 * Changes flow in two directions. Setters write to the model and push ranges to Source, while
 * model PropertyChanged events come back through Mode_PropertyChanged, which marks a change and
 * renames them to this class's property names. Construction must assign Mode before Source, Math
 * and Sorting. Validation joins the per-field indexer messages with the children's own checks.
 * GetBinary serializes the mode through ModeFileBuilder.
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
    /// View model for the source voltage mode: it ties the mode's ranges, limit, protection, slew
    /// rate and delay to the view and to its source shape.
    /// </summary>
    public class SourceVoltageViewModel : ManualSetupModeViewModel
    {
        /// <summary>
        /// Backing field for Mode; the Mode setter moves the PropertyChanged subscription from the
        /// old instance to the new one.
        /// </summary>
        private SourceVoltage mode;
        /// <summary>
        /// Backing field for Source; the Source setter keeps this instance's validation, property
        /// and shape event subscriptions attached to whichever child is stored here.
        /// </summary>
        private SourceViewModel source;
        
        public SourceVoltageViewModel(SourceVoltage mode)
        {
            // Mode must be set first: Source, Math and Sorting are all built from it, and the
            // Source setter reads Mode.Limit and the ranges.
            this.Mode = mode;

            // Assigning through the property, not the field, runs the setter, which subscribes to
            // the child's events, gives its shape to the mode and pushes the power limit and both
            // ranges.
            Source = new SourceViewModel(Mode);
            Math = new MathViewModel(Mode.Math, Mode);
            Sorting = new SortingViewModel(Mode.Sorting, Mode.SecondaryMeasurement, Mode);

            // The auto minimum range selectors are shown only when an auto range type is selected.
            AutoMinCurrentRangeVisible = Mode.CurrentRange.GetType() == typeof(CurrentRangeAuto);
            AutoMinVoltageRangeVisible = Mode.VoltageRange.GetType() == typeof(VoltageRangeAuto);

            // The Mode setter only raises "Mode", so bindings on range and auto-minimum properties
            // are refreshed here once everything derived from the new mode exists.
            RaisePropertyChanged("VoltageRange");
            RaisePropertyChanged("CurrentRange");
            RaisePropertyChanged("AutoMinVoltageRangeVisible");
            RaisePropertyChanged("AutoMinCurrentRangeVisible");
            RaisePropertyChanged("AutoMinVoltageRange");
            RaisePropertyChanged("AutoMinCurrentRange");
        }

        #region ViewModel Value Changed

        /// <summary>
        /// Every model change counts as a change, whatever the property, and is then mapped to the
        /// bound view model names.
        /// </summary>
        void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This runs before the switch, so a model property with no case below still counts as
            // a change but raises no view property.
            RaiseChangeEvent();

            switch (e.PropertyName)
            {
                case "AllowedCurrentRanges":
                    RaisePropertyChanged("CurrentRanges");
                    break;
                case "AllowedVoltageRanges":
                    RaisePropertyChanged("VoltageRanges");
                    break;
                case "AllowedAutoCurrentRanges":
                    RaisePropertyChanged("AutoCurrentRanges");
                    break;
                case "AllowedAutoVoltageRanges":
                    RaisePropertyChanged("AutoVoltageRanges");
                    break;
                case "CurrentRange":
                    // Range changes from the model are passed to the source shapes so their limits
                    // follow the range.
                    AutoMinCurrentRangeVisible = CurrentRange.GetType() == typeof(CurrentRangeAuto);
                    // Only the current range is pushed here; like the Source setter's current
                    // range call, it passes true.
                    Source.SetCurrentRange(CurrentRange, true);
                    RaisePropertyChanged("CurrentRange");
                    RaisePropertyChanged("AutoMinCurrentRangeVisible");
                    break;
                case "VoltageRange":
                    AutoMinVoltageRangeVisible = VoltageRange.GetType() == typeof(VoltageRangeAuto);
                    Source.SetVoltageRange(VoltageRange, true);
                    RaisePropertyChanged("VoltageRange");
                    RaisePropertyChanged("AutoMinVoltageRangeVisible");
                    break;
                case "AutoMinCurrentRange":
                    RaisePropertyChanged("AutoMinCurrentRange");
                    break;
                case "AutoMinVoltageRange":
                    RaisePropertyChanged("AutoMinVoltageRange");
                    break;
                // A settings load can change any of these values, so all of them are refreshed.
                case "Settings":
                    RaisePropertyChanged("LimitValue");
                    RaisePropertyChanged("OCPValue");
                    RaisePropertyChanged("OVPValue"); 
                    RaisePropertyChanged("OPPValue");
                    RaisePropertyChanged("SlewRateValue");
                    break;
                case "LimitValue":
                    // Source stays null until the constructor assigns it, and Mode subscribes to
                    // this handler before then, so the guard covers a limit event raised in that
                    // window.
                    Source?.SetPowerLimit(Mode.Limit.Value);
                    RaisePropertyChanged("LimitValue");
                    break;
                case "ProtectionOCPValue":
                    RaisePropertyChanged("OCPValue");
                    break;
                case "ProtectionOVPValue":
                    RaisePropertyChanged("OVPValue");
                    break;
                case "ProtectionOPPValue":
                    RaisePropertyChanged("OPPValue");
                    break;
                case "SlewRateValue":
                    RaisePropertyChanged("SlewRateValue");
                    break;
                case "DelayValue":
                    RaisePropertyChanged("DelayValue");
                    break;
                case "Math":
                    RaisePropertyChanged("Math");
                    break;
            }
        }

        /// <summary>
        /// Subscribed in the Source setter, but it does nothing.
        /// </summary>
        void Source_SourceShapeChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Validation
        /// <summary>
        /// The limit uses a fixed message with its allowed range; the other fields use the message
        /// their model parameter carries.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                // An empty result means the field is valid; names without a case, such as the
                // range properties, always return "".
                switch (columnName)
                {
                    case "LimitValue":
                        // The check uses the model's parsed Value rather than the bound string, so
                        // text the model cannot accept is reported through its validity check.
                        if (!Mode.Limit.IsValidValue(Mode.Limit.Value))
                            return string.Format("Current Limit, please enter a value in the range: {0}", Mode.Limit.Limits);
                        break;
                    case "SlewRateValue":
                        if (!Mode.SlewRate.IsValidValue(Mode.SlewRate.Value))
                            return Mode.SlewRate.ErrorMessage;
                        break;
                    case "OCPValue":
                        if (!Mode.Protection.OCP.IsValidValue(Mode.Protection.OCP.Value))
                            return Mode.Protection.OCP.ErrorMessage;
                        break;
                    case "OVPValue":
                        if (!Mode.Protection.OVP.IsValidValue(Mode.Protection.OVP.Value))
                            return Mode.Protection.OVP.ErrorMessage;
                        break;
                    case "OPPValue":
                        if (!Mode.Protection.OPP.IsValidValue(Mode.Protection.OPP.Value))
                            return Mode.Protection.OPP.ErrorMessage;
                        break;
                    case "DelayValue":
                        if (!Mode.Delay.IsValidValue(Mode.Delay.Value))
                            return Mode.Delay.ErrorMessage;
                        break;
                }
                return "";
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The model stores the text; the setter writes it only when it differs, so setting the
        /// same text again raises nothing. If the model also raises "DelayValue",
        /// Mode_PropertyChanged raises it a second time.
        /// </summary>
        public string DelayValue
        {
            get { return Mode.DelayValue; }
            set
            {
                if (DelayValue != value)
                {
                    Mode.DelayValue = value;
                    RaisePropertyChanged("DelayValue");
                }
            }
        }

        public string SlewRateValue
        {
            get { return Mode.SlewRateValue; }
            set
            {
                if (SlewRateValue != value)
                {
                    Mode.SlewRateValue = value;
                    RaisePropertyChanged("SlewRateValue");
                }
            }
        }

        public string OCPValue
        {
            get { return Mode.ProtectionOCPValue; }
            set
            {
                if (OCPValue != value)
                {
                    Mode.ProtectionOCPValue = value;
                    RaisePropertyChanged("OCPValue");
                }
            }
        }

        public string OVPValue
        {
            get { return Mode.ProtectionOVPValue; }
            set
            {
                if (OVPValue != value)
                {
                    Mode.ProtectionOVPValue = value;
                    RaisePropertyChanged("OVPValue");
                }
            }
        }

        public string OPPValue
        {
            get { return Mode.ProtectionOPPValue; }
            set
            {
                if (OPPValue != value)
                {
                    Mode.ProtectionOPPValue = value;
                    RaisePropertyChanged("OPPValue");
                }
            }
        }

        /// <summary>
        /// This setter does not call Source.SetPowerLimit itself; the source only gets the new
        /// limit when the model raises "LimitValue" and Mode_PropertyChanged handles it.
        /// </summary>
        public string LimitValue
        {
            get { return Mode.LimitValue; }
            set
            {
                if (LimitValue != value)
                {
                    Mode.LimitValue = value;
                    RaisePropertyChanged("LimitValue");
                }
            }
        }

        /// <summary>
        /// The setter ignores the value it is given and only raises the change.
        /// </summary>
        public ObservableCollection<MeasurementType> MeasurementTypes
        {
            get { return Mode.AllowedMeasurementTypes; }
            set
            {
                RaisePropertyChanged("MeasurementTypes");
            }
        }

        public override IManualSetupMode ModeInterface
        {
            // The "as" cast yields null rather than throwing if the stored mode does not implement
            // IManualSetupMode.
            get { return mode as IManualSetupMode; }
        }

        public SourceVoltage Mode
        {
            get { return mode; }
            set
            {
                // The old instance is null only on the first assignment in the constructor. The
                // new value must be non-null because it is subscribed to immediately.
                if (mode != null)
                {
                    mode.PropertyChanged -= new PropertyChangedEventHandler(Mode_PropertyChanged);
                }
                mode = value;
                mode.PropertyChanged += new PropertyChangedEventHandler(Mode_PropertyChanged);
                RaiseChangeEvent();
                RaisePropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Name and Info are static on SourceVoltage, so every instance of this view model shows
        /// the same text.
        /// </summary>
        public string Name
        {
            get { return SourceVoltage.Name; }
        }

        public string Info
        {
            get { return SourceVoltage.Info; }
        }

        public override bool HasChanges
        {
            get
            {
                // Change tracking belongs to the model. RaiseChangeEvent only signals that
                // something moved; it does not decide this result.
                return Mode.Changed();
            }
        }

        public override string Value
        {
            get
            {
                // The summary value is the mode name alone and shows no setting values.
                return string.Format("{0}", SourceVoltage.Name);
            }
        }

        public ObservableCollection<CurrentRange> CurrentRanges
        {
            get { return Mode.AllowedCurrentRanges; }
        }

        public ObservableCollection<CurrentRange> AutoCurrentRanges
        {
            get { return Mode.AllowedAutoCurrentRanges; }
        }

        /// <summary>
        /// Picking an auto range carries over the chosen auto minimum as its lower limit before it
        /// reaches the model.
        /// </summary>
        public CurrentRange CurrentRange
        {
            get { return Mode.CurrentRange; }
            set
            {
                // The value must be non-null. If it is an auto range and an auto minimum exists
                // with Min 1e-6, the chosen range object gets AutoMinLimit 1e-6 before the model
                // stores it. A fixed range is passed unchanged.
                if (AutoMinCurrentRange != null && value.GetType() == typeof(CurrentRangeAuto))
                    value.AutoMinLimit = AutoMinCurrentRange.Min;
                Mode.CurrentRange = value;
                // The visibility flag has a private setter and raises nothing by itself, so its
                // change is announced by hand below.
                AutoMinCurrentRangeVisible = value.GetType() == typeof(CurrentRangeAuto);
                Source.SetCurrentRange(value, true);
                RaisePropertyChanged("CurrentRange");
                RaisePropertyChanged("AutoMinCurrentRangeVisible");
                // Asks the model to revalidate, because a new range can make values that were
                // valid before go out of bounds.
                Mode.RaiseValidationRequired();
            }
        }

        public CurrentRange AutoMinCurrentRange
        {
            get { return Mode.AutoMinCurrentRange; }
            // Changing the auto minimum reapplies the current range to the source, so its limits
            // are recalculated.
            set
            {
                Mode.AutoMinCurrentRange = value;
                // The range object passed here is unchanged; its AutoMinLimit is copied from the
                // minimum only when CurrentRange is set.
                Source.SetCurrentRange(CurrentRange, true);
                RaisePropertyChanged("AutoMinCurrentRange");
            }
        }

        /// <summary>
        /// Computed by exact type comparison, so a subclass of CurrentRangeAuto would not show the
        /// selector.
        /// </summary>
        public bool AutoMinCurrentRangeVisible { get; private set; }

        public ObservableCollection<VoltageRange> VoltageRanges
        {
            get { return Mode.AllowedVoltageRanges; }
        }

        public ObservableCollection<VoltageRange> AutoVoltageRanges
        {
            get { return Mode.AllowedAutoVoltageRanges; }
        }

        /// <summary>
        /// Mirrors CurrentRange: it copies the auto minimum, stores the range in the model, updates
        /// visibility, pushes the range to the source and asks for revalidation.
        /// </summary>
        public VoltageRange VoltageRange
        {
            get { return Mode.VoltageRange; }
            set
            {
                // With an auto voltage range and an auto minimum whose Min is 0.2, the chosen
                // range gets AutoMinLimit 0.2; otherwise it passes through as given.
                if (AutoMinVoltageRange != null && value.GetType() == typeof(VoltageRangeAuto))
                    value.AutoMinLimit = AutoMinVoltageRange.Min;
                Mode.VoltageRange = value;
                AutoMinVoltageRangeVisible = value.GetType() == typeof(VoltageRangeAuto);
                Source.SetVoltageRange(value, true);
                RaisePropertyChanged("VoltageRange");
                RaisePropertyChanged("AutoMinVoltageRangeVisible");
                Mode.RaiseValidationRequired();
            }
        }

        public VoltageRange AutoMinVoltageRange
        {
            get { return Mode.AutoMinVoltageRange; }
            set
            {
                Mode.AutoMinVoltageRange = value;
                // As with the current minimum, the existing VoltageRange object is passed again
                // without its AutoMinLimit being updated.
                Source.SetVoltageRange(VoltageRange, true);
                RaisePropertyChanged("AutoMinVoltageRange");
            }
        }

        /// <summary>
        /// Same exact type test as the current visibility flag, applied to VoltageRangeAuto.
        /// </summary>
        public bool AutoMinVoltageRangeVisible { get; private set; }

        public SourceViewModel Source
        {
            get { return source; }
            // Hands the source's selected shape to the mode, applies the power limit, then sets
            // both ranges. Only the current range call raises events, so listeners react once,
            // after both are set.
            set
            {
                // ClearRules on the outgoing child removes its validation rules once its handlers
                // are detached, so it no longer reports into this view model.
                if (source != null)
                {
                    source.IsValidChanged -= new IsValidChangedHandler(ViewModel_ValidationDone);
                    source.PropertyChanged -= new PropertyChangedEventHandler(ChildPropertyChanged);
                    source.SourceShapeChanged -= new EventHandler(Source_SourceShapeChanged);
                    source.ClearRules();
                }
                source = value;
                // The shape reaches the mode before any handler is attached, so any model event
                // this raises goes only through Mode_PropertyChanged, whose "LimitValue" case is
                // null-guarded while Source is still unset.
                Mode.Shape = value.Shape;
                source.SetPowerLimit(Mode.Limit.Value);
                source.IsValidChanged += new IsValidChangedHandler(ViewModel_ValidationDone);
                source.PropertyChanged += new PropertyChangedEventHandler(ChildPropertyChanged);
                source.SourceShapeChanged += new EventHandler(Source_SourceShapeChanged);
                // Voltage goes first with false and current second with true, so the source's
                // limits already reflect both ranges when it reacts.
                source.SetVoltageRange(VoltageRange, false);
                source.SetCurrentRange(CurrentRange, true);
                RaisePropertyChanged("Source");
            }
        }

        #endregion

        /// <summary>
        /// Never part of a sequence; the file is built from the mode alone and may add entries to
        /// the shared lists.
        /// </summary>
        public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
        {
            // Written through ref so the caller learns this mode never belongs to a sequence,
            // whatever value it passed in.
            sequence = false;
            // The shared lists are passed by reference, so entries added while building this file
            // are seen by the caller and by later builds.
            return ModeFileBuilder.BuildFile(Mode, ref lists);
        }

        #region Validation

        /// <summary>
        /// All checks run so every message is collected, each under a "Source Voltage&gt;" prefix.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            // Each line uses &= instead of &&, so a failed check does not skip the rest. If both
            // Source and LimitValue fail, both messages are added and false is returned.
            bool IsValid = true;

            // The string is a local copy, so the caller's path is unchanged. A caller path
            // "Setup>" becomes "Setup>Source Voltage>" for every message below.
            path += "Source Voltage>";
            IsValid &= CheckRules(ref ErrorMessages, path);
            IsValid &= Source.GetIsValid(ref ErrorMessages, path);
            IsValid &= Math.GetIsValid(ref ErrorMessages, path);
            IsValid &= Sorting.GetIsValid(ref ErrorMessages, path);
            // These names match the indexer's cases, which supply the text for each failing field.
            IsValid &= ValidItem("LimitValue", ref ErrorMessages, path);
            IsValid &= ValidItem("SlewRateValue", ref ErrorMessages, path);
            IsValid &= ValidItem("OCPValue", ref ErrorMessages, path);
            IsValid &= ValidItem("OVPValue", ref ErrorMessages, path);
            IsValid &= ValidItem("OPPValue", ref ErrorMessages, path);
            IsValid &= ValidItem("DelayValue", ref ErrorMessages, path);
            return IsValid;
        }

        #endregion

        public override void OpenAllExpanders(bool open)
        {
            base.OpenAllExpanders(open);
            // The base call handles this view model's own expanders; Source's expanders are opened
            // or closed separately here.
            Source.OpenAllExpanders(open);
        }
    }
}
