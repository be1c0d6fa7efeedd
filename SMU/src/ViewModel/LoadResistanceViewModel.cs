/*
 * Presents a LoadResistance mode to the manual setup UI by exposing its settings as bindable
 * string properties and reporting their validity through the string indexer. Child view models
 * Source, Math and Sorting are built from the same mode object. Mode_PropertyChanged translates
 * model notifications into this class's property names. Range selection keeps the auto-minimum
 * range, the visibility flags and Source in step. GetIsValid gathers every error message from this
 * class and its children, and GetBinary hands the mode to ModeFileBuilder for serialization.
 */
using SMU.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SMU.ViewModel
{
    public class LoadResistanceViewModel : ManualSetupModeViewModel, IDataErrorInfo, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for Mode; it is assigned only through the Mode setter so the
        /// PropertyChanged subscription always follows the current object.
        /// </summary>
        private LoadResistance mode;

        /// <summary>
        /// Mode must be assigned first, because the Source setter writes Mode.Shape and the child
        /// view models read parts of the mode. The notifications at the end make bindings read the
        /// initial ranges and visibility flags.
        /// </summary>
        public LoadResistanceViewModel(LoadResistance mode)
        {
            Mode = mode;
            Source = new SourceViewModel(Mode);
            Math = new MathViewModel(Mode.Math, Mode);
            Sorting = new SortingViewModel(Mode.Sorting, Mode.SecondaryMeasurement, Mode);
            // Exact type comparison, not an "is" test, so a type derived from CurrentRangeAuto
            // would leave the auto-minimum selector hidden.
            AutoMinCurrentRangeVisible = Mode.CurrentRange.GetType() == typeof(CurrentRangeAuto);
            AutoMinVoltageRangeVisible = Mode.VoltageRange.GetType() == typeof(VoltageRangeAuto);
            RaisePropertyChanged(nameof(VoltageRange));
            RaisePropertyChanged(nameof(CurrentRange));
            RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
            RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
            RaisePropertyChanged(nameof(AutoMinVoltageRange));
            RaisePropertyChanged(nameof(AutoMinCurrentRange));
        }

        /// <summary>
        /// Returns an empty string when a value is valid and an error text otherwise. VDropout and
        /// Limit build their text from their Limits; the other settings use the model's own
        /// ErrorMessage. Any unlisted column name returns an empty string and is treated as valid.
        /// For example, "LimitValue" with an out-of-range value yields "Current Limit, please enter
        /// a value in the range: " followed by Limit.Limits.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {

                    case nameof(VDropoutValue):
                        if (Mode.VDropout.IsValidValue(Mode.VDropout.Value))
                        {
                            return "";
                        }
                        else
                        {
                            return $"V Dropout, please enter a value in the range: {Mode.VDropout.Limits}";
                        }
                    case nameof(LimitValue):
                        if (Mode.Limit.IsValidValue(Mode.Limit.Value))
                        {
                            return "";
                        }
                        else
                        {
                            return $"Current Limit, please enter a value in the range: {Mode.Limit.Limits}";
                        }
                    case nameof(SlewRateValue):
                        if (Mode.SlewRate.IsValidValue(Mode.SlewRate.Value))
                        {
                            return "";
                        }
                        else
                        {
                            return Mode.SlewRate.ErrorMessage;
                        }
                    case nameof(OCPValue):
                        if (Mode.Protection.OCP.IsValidValue(Mode.Protection.OCP.Value))
                        {
                            return "";
                        }
                        else
                        {
                            return Mode.Protection.OCP.ErrorMessage;
                        }
                    case nameof(OVPValue):
                        if (Mode.Protection.OVP.IsValidValue(Mode.Protection.OVP.Value))
                        {
                            return "";
                        }
                        else
                        {
                            return Mode.Protection.OVP.ErrorMessage;
                        }
                    case nameof(OPPValue):
                        if (Mode.Protection.OPP.IsValidValue(Mode.Protection.OPP.Value))
                        {
                            return "";
                        }
                        else
                        {
                            return Mode.Protection.OPP.ErrorMessage;
                        }
                    case nameof(DelayValue):
                        if (Mode.Delay.IsValidValue(Mode.Delay.Value))
                        {
                            return "";
                        }
                        else
                        {
                            return Mode.Delay.ErrorMessage;
                        }
                    default:
                        return "";
                }

            }
        }

        /// <summary>
        /// Like the other setting properties, the setter writes to the model and raises a
        /// notification only when the text differs, so assigning the same string does nothing.
        /// </summary>
        public string DelayValue
        {
            get { return Mode.Delay.Value; }
            set
            {
                if (DelayValue != value)
                {
                    Mode.Delay.Value = value;
                    RaisePropertyChanged(nameof(DelayValue));
                }
            }
        }


        public string SlewRateValue
        {
            get { return Mode.SlewRate.Value; }
            set
            {
                if (SlewRateValue != value)
                {
                    Mode.SlewRate.Value = value;
                    RaisePropertyChanged(nameof(SlewRateValue));
                }
            }
        }

        public string OCPValue
        {
            get { return Mode.Protection.OCP.Value; }
            set
            {
                if (OCPValue != value)
                {
                    Mode.Protection.OCP.Value = value;
                    RaisePropertyChanged(nameof(OCPValue));
                }
            }
        }

        public string OVPValue
        {
            get { return Mode.Protection.OVP.Value; }
            set
            {
                if (OVPValue != value)
                {
                    Mode.Protection.OVP.Value = value;
                    RaisePropertyChanged(nameof(OVPValue));
                }
            }
        }

        public string OPPValue
        {
            get { return Mode.Protection.OPP.Value; }
            set
            {
                if (OPPValue != value)
                {
                    Mode.Protection.OPP.Value = value;
                    RaisePropertyChanged(nameof(OPPValue));
                }
            }
        }

        public string VDropoutValue
        {
            get { return Mode.VDropout.Value; }
            set
            {
                if (VDropoutValue != value)
                {
                    Mode.VDropout.Value = value;
                    RaisePropertyChanged(nameof(VDropoutValue));
                }
            }
        }

        public string LimitValue
        {
            get { return Mode.Limit.Value; }
            set
            {
                if (LimitValue != value)
                {
                    Mode.Limit.Value = value;
                    RaisePropertyChanged(nameof(LimitValue));
                }
            }
        }

        /// <summary>
        /// The getter always returns the model's collection. The setter stores nothing and only
        /// tells bindings to re-read that collection.
        /// </summary>
        public ObservableCollection<MeasurementType> MeasurementTypes
        {
            get
            {
                return Mode.AllowedMeasurementTypes;
            }
            set
            {   
                RaisePropertyChanged(nameof(MeasurementTypes));
            }
        }

        /// <summary>
        /// Gives the base class the same mode object as Mode, through its interface type.
        /// </summary>
        public override IManualSetupMode ModeInterface => mode;

        /// <summary>
        /// Detaching the handler from the previous mode keeps a replaced model from still driving
        /// this view model. A null value reaches the subscription line after the field is set and
        /// throws NullReferenceException.
        /// </summary>
        public LoadResistance Mode
        {
            get { return mode; }
            set
            {
                if (mode != null)
                {
                    mode.PropertyChanged -= Mode_PropertyChanged;
                }

                mode = value;
                mode.PropertyChanged += Mode_PropertyChanged;

                RaiseChangeEvent();
                RaisePropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Every model change calls RaiseChangeEvent before the name mapping. Model property names
        /// are mapped to view property names. Some cases compare against this class's own names,
        /// and the protection values arrive as "ProtectionOCPValue", "ProtectionOVPValue" and
        /// "ProtectionOPPValue", so the model must raise exactly those strings. A Settings change
        /// refreshes six values but not DelayValue.
        /// </summary>
        private void Mode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {   
            RaiseChangeEvent();

            switch (e.PropertyName)
            {
                case nameof(Mode.AllowedCurrentRanges):
                    RaisePropertyChanged(nameof(CurrentRanges));
                    break;
                case nameof(Mode.AllowedVoltageRanges):
                    RaisePropertyChanged(nameof(VoltageRanges));
                    break;
                case nameof(Mode.AllowedAutoCurrentRanges):
                    RaisePropertyChanged(nameof(AutoCurrentRanges));
                    break;
                case nameof(Mode.AllowedAutoVoltageRanges):
                    RaisePropertyChanged(nameof(AutoVoltageRanges));
                    break;
                case nameof(Mode.CurrentRange):
                    // Repeats the visibility and Source work of the CurrentRange setter for
                    // changes that start in the model. It does not copy AutoMinLimit and does not
                    // request validation.
                    AutoMinCurrentRangeVisible = CurrentRange.GetType() == typeof(CurrentRangeAuto);
                    Source.SetCurrentRange(CurrentRange, true);
                    RaisePropertyChanged(nameof(CurrentRange));
                    RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
                    break;
                case nameof(Mode.VoltageRange):
                    AutoMinVoltageRangeVisible = VoltageRange.GetType() == typeof(VoltageRangeAuto);
                    Source.SetVoltageRange(VoltageRange, true);
                    RaisePropertyChanged(nameof(VoltageRange));
                    RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
                    break;
                case nameof(Mode.AutoMinCurrentRange):
                    RaisePropertyChanged(nameof(AutoMinCurrentRange));
                    break;
                case nameof(Mode.AutoMinVoltageRange):
                    RaisePropertyChanged(nameof(AutoMinVoltageRange));
                    break;
                case nameof(Mode.Settings):
                    RaisePropertyChanged(nameof(VDropoutValue));
                    RaisePropertyChanged(nameof(LimitValue));
                    RaisePropertyChanged(nameof(OCPValue));
                    RaisePropertyChanged(nameof(OVPValue));
                    RaisePropertyChanged(nameof(OPPValue));
                    RaisePropertyChanged(nameof(SlewRateValue));
                    break;
                case nameof(LimitValue):
                    RaisePropertyChanged(nameof(LimitValue));
                    break;
                case nameof(VDropoutValue):
                    RaisePropertyChanged(nameof(VDropoutValue));
                    break;
                case "ProtectionOCPValue":
                    RaisePropertyChanged(nameof(OCPValue));
                    break;
                case "ProtectionOVPValue":
                    RaisePropertyChanged(nameof(OVPValue));
                    break;
                case "ProtectionOPPValue":
                    RaisePropertyChanged(nameof(OPPValue));
                    break;
                case nameof(SlewRateValue):
                    RaisePropertyChanged(nameof(SlewRateValue));
                    break;
                case nameof(DelayValue):
                    RaisePropertyChanged(nameof(DelayValue));
                    break;
            }
        }

        /// <summary>
        /// Name and Info read static members of LoadResistance, so every instance shows the same
        /// text.
        /// </summary>
        public string Name
        {
            get { return LoadResistance.Name; }
        }

        public string Info
        {
            get { return LoadResistance.Info; }
        }

        /// <summary>
        /// The answer comes entirely from the model's Changed method.
        /// </summary>
        public override bool HasChanges  
        {
            get {
                return Mode.Changed();
            }
        }
    
        /// <summary>
        /// Display text is the static mode name, not any setting value.
        /// </summary>
        public override string Value
        {
            get
            {
                return $"{LoadResistance.Name}";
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
        /// If the new range is the auto type and an auto-minimum range is selected, its Min is
        /// copied into value.AutoMinLimit before the model stores it. For example, choosing an auto
        /// range while AutoMinCurrentRange.Min is 0.001 leaves the stored auto range with
        /// AutoMinLimit 0.001. A null value throws at GetType. The setter ends by asking the model
        /// to revalidate.
        /// </summary>
        public CurrentRange CurrentRange
        {
            get { return Mode.CurrentRange; }
            set
            {
                // If the model raises CurrentRange when it is assigned, Mode_PropertyChanged
                // repeats the visibility update and the Source call.
                if (AutoMinCurrentRange != null && value.GetType() == typeof(CurrentRangeAuto))
                {
                    value.AutoMinLimit = AutoMinCurrentRange.Min;
                }
                Mode.CurrentRange = value;
                AutoMinCurrentRangeVisible = value.GetType() == typeof(CurrentRangeAuto);
                Source.SetCurrentRange(value, true);

                RaisePropertyChanged(nameof(CurrentRange));
                RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
                Mode.RaiseValidationRequired();
            }
        }

        /// <summary>
        /// This class copies the minimum into the range only when CurrentRange is assigned.
        /// Changing this property later leaves the current auto range's AutoMinLimit as it was.
        /// </summary>
        public CurrentRange AutoMinCurrentRange
        {
            get { return Mode.AutoMinCurrentRange; }
            set
            {
                Mode.AutoMinCurrentRange = value;
                RaisePropertyChanged(nameof(AutoMinCurrentRange));
            }
        }

        /// <summary>
        /// The private setter raises nothing, so each place that changes it raises
        /// AutoMinCurrentRangeVisible itself afterward.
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
        /// Mirrors CurrentRange. For an auto voltage range it takes AutoMinLimit from the selected
        /// AutoMinVoltageRange, then updates visibility, Source and validation.
        /// </summary>
        public VoltageRange VoltageRange
        {
            get { return Mode.VoltageRange; }
            set
            {
                if (AutoMinVoltageRange != null && value.GetType() == typeof(VoltageRangeAuto))
                {
                    value.AutoMinLimit = AutoMinVoltageRange.Min;
                }
                Mode.VoltageRange = value;
                AutoMinVoltageRangeVisible = value.GetType() == typeof(VoltageRangeAuto);
                Source.SetVoltageRange(value, true);

                RaisePropertyChanged(nameof(VoltageRange));
                RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
                Mode.RaiseValidationRequired();
            }
        }

        public VoltageRange AutoMinVoltageRange
        {
            get { return Mode.AutoMinVoltageRange; }
            set
            {
                Mode.AutoMinVoltageRange = value;
                RaisePropertyChanged(nameof(AutoMinVoltageRange));
            }
        }

        /// <summary>
        /// Like the current flag, it is set only in the constructor, the VoltageRange setter and
        /// Mode_PropertyChanged.
        /// </summary>
        public bool AutoMinVoltageRangeVisible { get; private set; }


        private SourceViewModel source;

        /// <summary>
        /// The old source is unsubscribed from validation and its rules are cleared before the
        /// replacement takes over. The new source's Shape is written into the mode and its power
        /// limit is set to an empty string. A null value throws at value.Shape after the field has
        /// already been replaced.
        /// </summary>
        public SourceViewModel Source
        {
            get { return source; }
            set
            {
                if (source != null)
                {
                    source.IsValidChanged -= ViewModel_ValidationDone;
                    source.ClearRules();
                }

                source = value;

                Mode.Shape = value.Shape;
                source.SetPowerLimit("");

                source.IsValidChanged += ViewModel_ValidationDone;

                RaisePropertyChanged(nameof(Source));
            }
        }


        /// <summary>
        /// Always reports a non-sequence. The lists group is passed by reference to the builder
        /// together with the mode.
        /// </summary>
        public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
        {
            sequence = false;
            return ModeFileBuilder.BuildFile(Mode, ref lists);
        }


        /// <summary>
        /// Non-short-circuit "&amp;" makes every check run, so each one appends its messages even
        /// after an earlier failure. The appended "Load Resistance&gt;" prefixes the path passed to
        /// every check.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool valid = true;

            path += "Load Resistance>";

            return valid
                & CheckRules(ref ErrorMessages, path)
                & Source.GetIsValid(ref ErrorMessages, path)
                & Math.GetIsValid(ref ErrorMessages, path)
                & Sorting.GetIsValid(ref ErrorMessages, path)
                & ValidItem(nameof(LimitValue), ref ErrorMessages, path)
                & ValidItem(nameof(VDropoutValue), ref ErrorMessages, path)
                & ValidItem(nameof(SlewRateValue), ref ErrorMessages, path)
                & ValidItem(nameof(OCPValue), ref ErrorMessages, path)
                & ValidItem(nameof(OVPValue), ref ErrorMessages, path)
                & ValidItem(nameof(OPPValue), ref ErrorMessages, path)
                & ValidItem(nameof(DelayValue), ref ErrorMessages, path);
        }

        /// <summary>
        /// The base expanders get the caller's flag, while Source always receives true.
        /// </summary>
        public override void OpenAllExpanders(bool open)
        {
            base.OpenAllExpanders(open);
            Source.OpenAllExpanders(true);
        }

    }
}
