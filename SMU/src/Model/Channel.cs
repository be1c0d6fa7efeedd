using Instrument;
using MvvmHelper;

namespace SMU.Model
{
    /// <summary>
    /// Live state of one instrument channel as the poll loop and CheckInstrument read it: the
    /// running mode and its lookup, the set levels, the readings with their units and the status
    /// flags. A status flag raises "Is...Changed" (for example "IsCVChanged") only when its value
    /// changes; the other properties raise their own names.
    /// </summary>
    public class Channel : ObservableObject
    {
        private LookUp lookUp;
        private CHNL_MODE liveMode = CHNL_MODE.NONE;
        private string levelMode = "";
        private bool isOn;
        private double setLevel1;
        private double setLevel2;
        private double setLimit;
        private double primaryValue;
        private double secondaryValue;
        private string primaryUnit = "";
        private string secondaryUnit = "";
        private MeasurementType primaryMeasurement = MeasurementType.Voltage;
        private IMath math;
        private IOffState offState = new OpenOffState();

        private bool isCV;
        private bool isCC;
        private bool isCLV;
        private bool isLVTrip;
        private bool isOVP;
        private bool isOCP;
        private bool isOPP;
        private bool isOTP;
        private bool isHWTrip;
        private bool isVDropOut;
        private bool isPowerFlex;
        private bool isOverloadOhms;
        private bool isHV;

        /// <summary>
        /// number is 1-based; lookUp may be null until the live mode has been read.
        /// </summary>
        public Channel(int number, LookUp lookUp)
        {
            Number = number;
            this.lookUp = lookUp;
        }

        public int Number { get; }

        /// <summary>
        /// The description of the mode the channel is running, which names its commands and units.
        /// </summary>
        public LookUp LookUp
        {
            get => lookUp;
            set
            {
                lookUp = value;
                RaisePropertyChanged("LookUp");
            }
        }

        public CHNL_MODE LiveMode
        {
            get => liveMode;
            set
            {
                liveMode = value;
                RaisePropertyChanged("LiveMode");
            }
        }

        /// <summary>
        /// The level shape as the instrument names it (a LevelLookup.Mode), "None" when the mode has
        /// no output.
        /// </summary>
        public string LevelMode
        {
            get => levelMode;
            set
            {
                levelMode = value;
                RaisePropertyChanged("LevelMode");
            }
        }

        /// <summary>
        /// The level entry of the lookup for LevelMode, null when there is none.
        /// </summary>
        public LevelLookup GetLevelLookup()
        {
            if (lookUp == null)
            {
                return null;
            }
            return lookUp.GetLevel(levelMode);
        }

        /// <summary>
        /// The display name of the level shape ("Steady", "Pulsed", "Sweep", "List", "Pulsed
        /// Sweep"), empty when unknown.
        /// </summary>
        public string LevelShape => GetLevelLookup()?.Name ?? "";

        /// <summary>
        /// "HV" or "LV", after the instrument's HV state.
        /// </summary>
        public string VoltageMode => isHV ? "HV" : "LV";

        public string SourceName => lookUp?.SourceName ?? "Source";

        public string LimitName => lookUp?.LimitName ?? "Limit";

        public bool IsOn
        {
            get => isOn;
            set
            {
                isOn = value;
                RaisePropertyChanged("IsOn");
            }
        }

        public double SetLevel1
        {
            get => setLevel1;
            set
            {
                setLevel1 = value;
                RaisePropertyChanged("SetLevel1");
            }
        }

        public double SetLevel2
        {
            get => setLevel2;
            set
            {
                setLevel2 = value;
                RaisePropertyChanged("SetLevel2");
            }
        }

        public double SetLimit
        {
            get => setLimit;
            set
            {
                setLimit = value;
                RaisePropertyChanged("SetLimit");
            }
        }

        public double PrimaryValue
        {
            get => primaryValue;
            set
            {
                primaryValue = value;
                RaisePropertyChanged("PrimaryValue");
            }
        }

        public double SecondaryValue
        {
            get => secondaryValue;
            set
            {
                secondaryValue = value;
                RaisePropertyChanged("SecondaryValue");
            }
        }

        public string PrimaryUnit
        {
            get => primaryUnit;
            set
            {
                primaryUnit = value;
                RaisePropertyChanged("PrimaryUnit");
            }
        }

        public string SecondaryUnit
        {
            get => secondaryUnit;
            set
            {
                secondaryUnit = value;
                RaisePropertyChanged("SecondaryUnit");
            }
        }

        public MeasurementType PrimaryMeasurement
        {
            get => primaryMeasurement;
            set
            {
                primaryMeasurement = value;
                RaisePropertyChanged("PrimaryMeasurement");
            }
        }

        public IMath Math
        {
            get => math;
            set
            {
                math = value;
                RaisePropertyChanged("Math");
            }
        }

        /// <summary>
        /// Never null: an off state the instrument did not name (null) keeps the last known one,
        /// which starts as Open.
        /// </summary>
        public IOffState OffState
        {
            get => offState;
            set
            {
                if (value != null)
                {
                    offState = value;
                    RaisePropertyChanged("OffState");
                }
            }
        }

        /// <summary>
        /// Readings mean something while the output is on, or when off in a state that still
        /// monitors the terminals (every off state but Open).
        /// </summary>
        public bool CanShowOffMeasurements => isOn || offState.GetType() != typeof(OpenOffState);

        public bool IsCV { get => isCV; set => SetFlag(ref isCV, value, "IsCVChanged"); }

        public bool IsCC { get => isCC; set => SetFlag(ref isCC, value, "IsCCChanged"); }

        public bool IsCLV { get => isCLV; set => SetFlag(ref isCLV, value, "IsCLVChanged"); }

        public bool IsLVTrip { get => isLVTrip; set => SetFlag(ref isLVTrip, value, "IsLVTripChanged"); }

        public bool IsOVP { get => isOVP; set => SetFlag(ref isOVP, value, "IsOVPChanged"); }

        public bool IsOCP { get => isOCP; set => SetFlag(ref isOCP, value, "IsOCPChanged"); }

        public bool IsOPP { get => isOPP; set => SetFlag(ref isOPP, value, "IsOPPChanged"); }

        public bool IsOTP { get => isOTP; set => SetFlag(ref isOTP, value, "IsOTPChanged"); }

        public bool IsHWTrip { get => isHWTrip; set => SetFlag(ref isHWTrip, value, "IsHWTripChanged"); }

        public bool IsVDropOut { get => isVDropOut; set => SetFlag(ref isVDropOut, value, "IsVDropOutChanged"); }

        public bool IsPowerFlex { get => isPowerFlex; set => SetFlag(ref isPowerFlex, value, "IsPowerFlexChanged"); }

        public bool IsOverloadOhms { get => isOverloadOhms; set => SetFlag(ref isOverloadOhms, value, "IsOverloadOhmsChanged"); }

        public bool IsHV { get => isHV; set => SetFlag(ref isHV, value, "IsHVChanged"); }

        private void SetFlag(ref bool field, bool value, string changedName)
        {
            if (field != value)
            {
                field = value;
                RaisePropertyChanged(changedName);
            }
        }
    }
}
