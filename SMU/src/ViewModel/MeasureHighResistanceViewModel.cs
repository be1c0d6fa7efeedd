using MvvmHelper;
using SMU.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SMU.ViewModel
{
    /// <summary>
    /// View model for the Measure High Resistance page; like Measure Current but it also owns a
    /// source section whose ranges follow the measurement ranges.
    /// </summary>
    public class MeasureHighResistanceViewModel : ManualSetupModeViewModel, IDataErrorInfo, INotifyDataErrorInfo
    {
        #region Constructors
        /// <summary>
        /// Mode must be set before Source, because the Source setter copies the shape to Mode and
        /// reads Mode.Limit.
        /// </summary>
        public MeasureHighResistanceViewModel(MeasureHighResistance mode)
        {
            this.Mode = mode;
            this.Source = new SourceViewModel(Mode);

            this.Math = new MathViewModel(Mode.Math, this.Mode);
            this.Sorting = new SortingViewModel(Mode.Sorting, Mode.SecondaryMeasurement, this.Mode);

            AutoMinCurrentRangeVisible = Mode.CurrentRange.GetType() == typeof(CurrentRangeAuto);
            AutoMinVoltageRangeVisible = Mode.VoltageRange.GetType() == typeof(VoltageRangeAuto);

            RaisePropertyChanged(nameof(VoltageRange));
            RaisePropertyChanged(nameof(CurrentRange));
            RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
            RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
            RaisePropertyChanged(nameof(AutoMinVoltageRange));
            RaisePropertyChanged(nameof(AutoMinCurrentRange));



        }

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

                // The source is kept in step with the measurement current range whenever the model
                // changes it.
                case "CurrentRange":
                    AutoMinCurrentRangeVisible = CurrentRange.GetType() == typeof(CurrentRangeAuto);


                    this.Source.SetCurrentRange(CurrentRange, true);

                    RaisePropertyChanged(nameof(CurrentRange));
                    RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));
                    break;

                case "VoltageRange":
                    AutoMinVoltageRangeVisible = this.VoltageRange.GetType() == typeof(VoltageRangeAuto);

                    this.Source.SetVoltageRange(VoltageRange, true);


                    RaisePropertyChanged(nameof(VoltageRange));
                    RaisePropertyChanged(nameof(AutoMinVoltageRangeVisible));
                    break;

                case "AutoMinCurrentRange":
                    RaisePropertyChanged(nameof(AutoMinCurrentRange));
                    break;

                case "AutoMinVoltageRange":
                    RaisePropertyChanged(nameof(AutoMinVoltageRange));
                    break;

                // A settings change can alter limit, protection and slew rate together, so all of
                // them are refreshed.
                case "Settings":
                    RaisePropertyChanged(nameof(LimitValue));
                    RaisePropertyChanged(nameof(OCPValue));
                    RaisePropertyChanged(nameof(OVPValue));
                    RaisePropertyChanged(nameof(OPPValue));
                    RaisePropertyChanged(nameof(SlewRateValue));
                    break;
                case "LimitValue":
                    Source?.SetPowerLimit(Mode.Limit.Value);
                    RaisePropertyChanged(nameof(LimitValue));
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
                case "SlewRateValue":
                    RaisePropertyChanged(nameof(SlewRateValue));
                    break;
                case "DelayValue":
                    RaisePropertyChanged(nameof(DelayValue)); ;
                    break;

            }
        }
        #endregion

        #region String Paraser
        /// <summary>
        /// Error text per bound property; an empty string means valid, and unlisted names always
        /// pass.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "LimitValue":
                        if (!Mode.Limit.IsValidValue(Mode.Limit.Value))
                        {
                            return string.Format("Current Limit, please enter a value in the range: {0}", Mode.Limit.Limits);
                        }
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

        #region Viewmodel properties


        public string DelayValue
        {
            get
            {
                return Mode.Delay.Value;
            }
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
            get
            {
                return Mode.SlewRate.Value;
            }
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
        /// Only the model value changes here; the source takes the new power limit when the mode
        /// raises LimitValue.
        /// </summary>
        public string LimitValue
        {
            get
            {
                return Mode.Limit.Value;
            }
            set
            {
                if (LimitValue != value)
                {
                    Mode.Limit.Value = value;
                    RaisePropertyChanged(nameof(LimitValue));
                }
            }
        }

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

        public override IManualSetupMode ModeInterface
        {
            get
            {
                return this.mode;
            }
        }

        private MeasureHighResistance mode;
        public MeasureHighResistance Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                if (mode is not null)
                    mode.PropertyChanged -= Mode_PropertyChanged;

                this.mode = value;
                mode.PropertyChanged += Mode_PropertyChanged;

                RaiseChangeEvent();
                RaisePropertyChanged(nameof(Mode));
            }
        }


		public string Name
		{
			get
			{
				return MeasureHighResistance.Name;
			}
		}

		public string Info
		{
			get
			{
				return MeasureHighResistance.Info;
			}
		}
        public override bool HasChanges
        {
            get
            {
                return Mode.Changed();
            }
        }
        public override string Value
        {
            get
            {
                return $"{MeasureHighResistance.Name}";
            }
        }
        #region Map to model
        public ObservableCollection<CurrentRange> CurrentRanges { get { return Mode.AllowedCurrentRanges; } }
        public ObservableCollection<CurrentRange> AutoCurrentRanges { get { return Mode.AllowedAutoCurrentRanges; } }
        /// <summary>
        /// When switching to an auto range, the chosen auto minimum is carried into the new range
        /// object before it reaches the model, so the minimum is not lost; this mutates the passed
        /// range.
        /// </summary>
        public CurrentRange CurrentRange
        {
            get
            {
                return Mode.CurrentRange;
            }
            set
            {
                if (AutoMinCurrentRange != null && value.GetType() == typeof(CurrentRangeAuto))
                    value.AutoMinLimit = AutoMinCurrentRange.Min;

                Mode.CurrentRange = value;

                AutoMinCurrentRangeVisible = value.GetType() == typeof(CurrentRangeAuto);


                // The source range follows the measurement range set from the view as well as from
                // model changes.
                this.Source.SetCurrentRange(value, true);




                RaisePropertyChanged(nameof(CurrentRange));
                RaisePropertyChanged(nameof(AutoMinCurrentRangeVisible));


                Mode.RaiseValidationRequired();
            }
        }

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
                if (AutoMinVoltageRange != null && value.GetType() == typeof(VoltageRangeAuto))
                    value.AutoMinLimit = AutoMinVoltageRange.Min;

                Mode.VoltageRange = value;
                AutoMinVoltageRangeVisible = value.GetType() == typeof(VoltageRangeAuto);

                this.Source.SetVoltageRange(value, true);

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





        private SourceViewModel source;
        /// <summary>
        /// Replacing the source detaches the old one from validation and clears its rules so it no
        /// longer reports into this page; the new source then supplies the shape and gets the
        /// current limit as its power limit.
        /// </summary>
        public SourceViewModel Source
        {
            get => source;
            set
            {
                if (source is not null)
                {
                    source.IsValidChanged -= ViewModel_ValidationDone;
                    source.ClearRules();
                }

                source = value;
                Mode.Shape = value.Shape;
                source.SetPowerLimit(Mode.Limit.Value);
                source.IsValidChanged += ViewModel_ValidationDone;
                RaisePropertyChanged(nameof(Source));
            }
        }
        #endregion


        #endregion




        #region - ValidateSetup -


        public override byte[] GetBinary(ref ListGroup lists, ref bool sequence)
        {
            sequence = false;
            return ModeFileBuilder.BuildFile(Mode, ref lists);
        }
        /// <summary>
        /// Non-short-circuit &amp;= collects errors from all parts, including the source, in a
        /// single pass.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool rVal = true;
            path += "Measure High Resistance>";




            rVal &= CheckRules(ref ErrorMessages, path);

            rVal &= Source.GetIsValid(ref ErrorMessages, path);

            rVal &= Math.GetIsValid(ref ErrorMessages, path);
            rVal &= Sorting.GetIsValid(ref ErrorMessages, path);

            rVal &= ValidItem("LimitValue", ref ErrorMessages, path);
            rVal &= ValidItem("SlewRateValue", ref ErrorMessages, path);
            rVal &= ValidItem("OCPValue", ref ErrorMessages, path);
            rVal &= ValidItem("OVPValue", ref ErrorMessages, path);
            rVal &= ValidItem("OPPValue", ref ErrorMessages, path);

            rVal &= ValidItem("DelayValue", ref ErrorMessages, path);

            return rVal;
        }
        /// <summary>
        /// The source expanders are always opened, whatever value is passed.
        /// </summary>
        public override void OpenAllExpanders(bool open)
        {
            base.OpenAllExpanders(open);

            Source.OpenAllExpanders(true);

        }
        #endregion
    }




}
