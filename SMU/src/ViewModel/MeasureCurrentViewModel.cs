/*
 * Wraps a MeasureCurrent model for the UI. It exposes the model's measurement count, timing,
 * protection limits and current/voltage ranges as bindable properties, reports per-field errors
 * through the string indexer, and builds the model's binary file. The Mode setter subscribes to
 * the model's PropertyChanged, and Mode_PropertyChanged turns model-side changes into
 * notifications for the matching view-model properties. The auto-min visibility flags are
 * recomputed whenever a range changes, whether through this view model or in the model. GetIsValid
 * combines the rule checks, the Math and Sorting child view models and the indexer's messages into
 * one result.
 */
using MahApps.Metro.Controls;
using MvvmHelper;
using SMU.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SMU.ViewModel
{
    public class MeasureCurrentViewModel : ManualSetupModeViewModel, IDataErrorInfo, INotifyDataErrorInfo
    {

        #region Constructors
        public MeasureCurrentViewModel(MeasureCurrent mode)
        {
            // Mode is assigned first because Math and Sorting are built from its members, and
            // because the setter hooks the model's change events.
            this.Mode = mode;
            this.Math = new MathViewModel(Mode.Math, this.Mode);
            this.Sorting = new SortingViewModel(Mode.Sorting, Mode.PrimaryMeasurement, this.Mode);

            // The visibility flags are plain auto-properties, so they must be derived from the
            // initial ranges here. The test compares exact types, so only an instance of
            // CurrentRangeAuto itself makes the slider visible.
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
        /// Attached to the model in the Mode setter. Every model change calls RaiseChangeEvent
        /// first. The model's property name is then mapped to the view-model names that the view
        /// binds to, and a name not listed here triggers only RaiseChangeEvent.
        /// </summary>
        private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseChangeEvent();

            switch (e.PropertyName)
            {
                case "AllowedCurrentRanges":
                    RaisePropertyChanged(nameof(CurrentRanges));
                    break;

                case "AllowedVoltageRanges":
                    RaisePropertyChanged(nameof(VoltageRanges));
                    break;

                case "AllowedAutoCurrentRanges":
                    RaisePropertyChanged(nameof(AutoCurrentRanges));
                    break;

                case "AllowedAutoVoltageRanges":
                    RaisePropertyChanged(nameof(AutoVoltageRanges));
                    break;

                case "CurrentRange":
                    // CurrentRange reads Mode.CurrentRange, so the slider visibility follows range
                    // changes made directly in the model as well as those made through this view
                    // model.
                    AutoMinCurrentRangeVisible = CurrentRange.GetType() == typeof(CurrentRangeAuto);
                    RaisePropertyChanged(nameof(CurrentRange));
                    RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
                    break;

                case "VoltageRange":
                    AutoMinVoltageRangeVisible = this.VoltageRange.GetType() == typeof(VoltageRangeAuto);
                    RaisePropertyChanged(nameof(VoltageRange));
                    RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible)); 
                    break;

                case "AutoMinCurrentRange":
                    RaisePropertyChanged(nameof(AutoMinCurrentRange));
                    break;

                case "AutoMinVoltageRange":
                    RaisePropertyChanged(nameof(AutoMinVoltageRange)); 
                    break;

                // One settings change can alter all three protection limits, so all three are
                // re-announced.
                case "Settings":
                    RaisePropertyChanged(nameof(OCPValue));
                    RaisePropertyChanged(nameof(OVPValue));
                    RaisePropertyChanged(nameof(OPPValue));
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

            }
        }

        #endregion

        #region String Paraser
        /// <summary>
        /// Returns an error text for the named property, or an empty string when the value is valid
        /// or the name is not handled. Count and timing messages embed the model's Limits text,
        /// while protection messages come from the model. GetIsValid queries this indexer through
        /// ValidItem, using the same names.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "ModeMeasCountValue":
                        if (!Mode.MeasCount.IsValidValue(ModeMeasCountValue))
                            return string.Format("Measurement Count, please enter a value in the range: {0}", Mode.MeasCount.Limits);

                        break;

                    case "ModeMeasureValue":
                        if (!Mode.Measure.IsValidValue(ModeMeasureValue))
                            return string.Format("Measurement Timing, please enter a value in the range: {0}", Mode.Measure.Limits);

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
                }

                return "";
            }
        }
        #endregion

        #region Viewmodel properties

        /// <summary>
        /// These text properties pass the raw string to the model without parsing. A setter writes
        /// and notifies only when the text differs, and the indexer reports validity separately, so
        /// the model stores invalid text too.
        /// </summary>
        public string ModeMeasCountValue
        {
            get
            {
                return Mode.MeasCount.Value;
            }
            set
            {
                if (ModeMeasCountValue != value)
                {
                    Mode.MeasCount.Value = value;
                    RaisePropertyChanged(nameof(ModeMeasCountValue));
                }
            }
        }
        public string ModeMeasureValue
        {
            get
            {
                return Mode.Measure.Value;
            }
            set
            {
                if (ModeMeasureValue != value)
                {
                    Mode.Measure.Value = value;
                    RaisePropertyChanged(nameof(ModeMeasureValue));
                }
            }
        }


        public string OCPValue
        {
            get
            {
                return Mode.Protection.OCP.Value;
            }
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
            get
            {
                return Mode.Protection.OVP.Value;
            }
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
            get
            {
                return Mode.Protection.OPP.Value;
            }
            set
            {
                if (OPPValue != value)
                {
                    Mode.Protection.OPP.Value = value;
                    RaisePropertyChanged(nameof(OPPValue));
                }
            }
        }


        /// <summary>
        /// The list is always the model's allowed types. Assigning to this property only re-raises
        /// the change notification and leaves the model's collection in place.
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

        #endregion

        #region Model access

        /// <summary>
        /// Exposes the same model instance to the base class through the IManualSetupMode
        /// interface.
        /// </summary>
        public override IManualSetupMode ModeInterface
        {
            get
            {
                return this.mode;
            }
        }

        private MeasureCurrent mode;
        public MeasureCurrent Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                // The handler is detached from the previous model so that a replaced model no
                // longer drives this view model. The new value is subscribed to at once, so it
                // must not be null.
                if (mode is not null)
                    mode.PropertyChanged -= Mode_PropertyChanged;

                this.mode = value;
                mode.PropertyChanged += Mode_PropertyChanged;

                RaiseChangeEvent();
                RaisePropertyChanged(nameof(Mode));
            }
        }


		/// <summary>
		/// Name and Info read static members of MeasureCurrent, so they are the same for every
		/// instance.
		/// </summary>
		public string Name
		{
			get
			{
				return MeasureCurrent.Name;
			}
		}

		public string Info
		{
			get
			{
				return MeasureCurrent.Info;
			}
		}
        public override bool HasChanges
        {
            get
            {
                // Change tracking is left entirely to the model.
                return Mode.Changed();
            }
        }
        public override string Value
        {
            get
            {
                return $"{MeasureCurrent.Name}";
            }
        }

        #region Map to model
        public ObservableCollection<CurrentRange> CurrentRanges { get { return Mode.AllowedCurrentRanges; } }
        public ObservableCollection<CurrentRange> AutoCurrentRanges { get { return Mode.AllowedAutoCurrentRanges; } }
        /// <summary>
        /// The setter writes the model, recomputes the slider visibility with the same exact-type
        /// test, notifies the view, and then asks the model to raise its validation request.
        /// </summary>
        public CurrentRange CurrentRange
        {
            get
            {
                return Mode.CurrentRange;
            }
            set
            {
                Mode.CurrentRange = value;

                AutoMinCurrentRangeVisible = value.GetType() == typeof(CurrentRangeAuto);


                RaisePropertyChanged(nameof(CurrentRange));
                RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));

                Mode.RaiseValidationRequired();
            }
        }

        /// <summary>
        /// Unlike CurrentRange, this setter does not request revalidation and does not change any
        /// visibility flag.
        /// </summary>
        public CurrentRange AutoMinCurrentRange
        {
            get => Mode.AutoMinCurrentRange;
            set
            {
                Mode.AutoMinCurrentRange = value;
                RaisePropertyChanged(nameof(AutoMinCurrentRange));
            }
        }

        /// <summary>
        /// Indicates wether or not the auto min current range slider has to be visible
        /// </summary>

        public bool AutoMinCurrentRangeVisible { get; private set; }





        public ObservableCollection<VoltageRange> VoltageRanges { get { return Mode.AllowedVoltageRanges; } }
        public ObservableCollection<VoltageRange> AutoVoltageRanges { get { return Mode.AllowedAutoVoltageRanges; } }
        public VoltageRange VoltageRange
        {
            get
            {
                return Mode.VoltageRange;
            }
            set
            {
                Mode.VoltageRange = value;

                AutoMinVoltageRangeVisible = value.GetType() == typeof(VoltageRangeAuto);


                RaisePropertyChanged(nameof(VoltageRange));
                RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));

                Mode.RaiseValidationRequired();
            }
        }


        public VoltageRange AutoMinVoltageRange
        {
            get => Mode.AutoMinVoltageRange;
            set
            {
                Mode.AutoMinVoltageRange = value;
                RaisePropertyChanged(nameof(AutoMinVoltageRange));
            }
        }


        /// <summary>
        /// Indicates wether or not the auto min voltage range slider has to be visible
        /// </summary>

        public bool AutoMinVoltageRangeVisible { get; private set; }





        #endregion


        #endregion


        #region - ValidateSetup -

        /// <summary>
        /// A measure-current mode never produces a sequence, so the flag is cleared.
        /// ModeFileBuilder builds the file from the model and receives the shared lists by
        /// reference.
        /// </summary>
        public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
        {
            sequence = false;
            return ModeFileBuilder.BuildFile(Mode, ref lists);
        }

        /// <summary>
        /// The path is extended to "...Measure Current&gt;" for the nested checks. The &amp;=
        /// operator does not short-circuit, so every check still runs and adds its messages after
        /// an earlier one has failed.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool rVal = true;
            path += "Measure Current>";




            rVal &= CheckRules(ref ErrorMessages, path);

            rVal &= Math.GetIsValid(ref ErrorMessages, path);
            rVal &= Sorting.GetIsValid(ref ErrorMessages, path);

            // These names must match the cases of the indexer, or ValidItem checks nothing for
            // them.
            rVal &= ValidItem("OCPValue", ref ErrorMessages, path);
            rVal &= ValidItem("OVPValue", ref ErrorMessages, path);
            rVal &= ValidItem("OPPValue", ref ErrorMessages, path);

            rVal &= ValidItem("ModeMeasureValue", ref ErrorMessages, path);
            rVal &= ValidItem("ModeMeasCountValue", ref ErrorMessages, path);
            return rVal;
        }
        #endregion
    }




}
