/*
 * Connects one instrument holder in the WPF view to an SMUModel and to the port list shared
 * through TopLevelModel. Most bindable properties (name, port, type, channel on/off states,
 * readings, setpoints, status flags) read straight through to the model on every get. Model events
 * arrive in InstrumentBase_PropertyChanged and become batches of change notifications: "Tick"
 * refreshes readings and "UpdateSelected" refreshes the whole display. Choosing a combo entry runs
 * SelectedPortIndex, then HandleSelected, then SelectedPort. That path either releases the port
 * this holder owns or claims a free one and connects, then queues the index back to -1. Port
 * ownership between holders is tracked on each PortInterfaceBase through InstrumentHolderId and
 * IsConnected.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using Instrument;
using System.Windows.Media;
using System.IO.Ports;
using System.Linq;
using SMU.Model;
using MvvmHelper;
using System.Collections.Specialized;
using System.Threading;

namespace SMU.ViewModel
{
    /// <summary>
    /// RaisePropertyChanged comes from ObservableObject and takes property names as strings
    /// throughout, so renaming a property also means changing every matching string, or its
    /// bindings stop refreshing.
    /// </summary>
    class InstrumentHolderViewModelOld : ObservableObject
    {
        /// <summary>
        /// Shared top-level model; supplies the PortNames collection and the FlagPortsUpdated
        /// notification handled in MainModel_PropertyChanged.
        /// </summary>
        TopLevelModel mainModel;
        /// <summary>
        /// Backing instrument model that nearly every getter and setter reads or writes through; it
        /// is assigned in the SMUModel constructor body, after the chained constructor has already
        /// run.
        /// </summary>
        SMUModel instrumentBase;
        /// <summary>
        /// Port entry this holder last claimed; it starts as a blank PortInterfaceBase so
        /// CanReNameExecute and the SelectedPort setter can read its members before any port has
        /// been chosen.
        /// </summary>
        PortInterfaceBase selectedPort;
        /// <summary>
        /// Combo box index behind SelectedPortIndex; any negative value means nothing is selected
        /// and is ignored by HandleSelected.
        /// </summary>
        int selectedPortIndex;

        /// <summary>
        /// Chains to the TopLevelModel constructor first, so mainModel exists before PortNames
        /// (which reads mainModel.ComPortsAll) is used in this body.
        /// </summary>
        public InstrumentHolderViewModelOld(SMUModel pInstrumentBase) : this(TopLevelModel.Instance)
        {
            instrumentBase = pInstrumentBase;
            // Every model property change is routed through InstrumentBase_PropertyChanged, which
            // turns it into view-model notifications.
            instrumentBase.PropertyChanged += InstrumentBase_PropertyChanged;
            ((INotifyPropertyChanged)PortNames).PropertyChanged += PortNames_Changed;
            // Added and removed port entries are hooked and unhooked in
            // PortNames_CollectionChanged as the shared list changes.
            PortNames.CollectionChanged += PortNames_CollectionChanged;
        }

        /// <summary>
        /// Receives both the collection's own property changes and each port entry's property
        /// changes; it takes no action on either.
        /// </summary>
        private void PortNames_Changed(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps one PortNames_Changed subscription per port entry as entries come and go, so
        /// removed entries are unhooked rather than left attached.
        /// </summary>
        private void PortNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals and moves without new items, hence the check before
            // iterating.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                   ((PortInterfaceBase)(item)).PropertyChanged += PortNames_Changed;
                }
            }
            // OldItems is null for plain additions, so only removals and replacements unhook
            // handlers.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    ((PortInterfaceBase)(item)).PropertyChanged -= PortNames_Changed;
                }
            }
        }

        #region InstrumentBase Events

        /// <summary>
        /// Translates model notifications into view-model ones. Example: a "Tick" from the model
        /// raises only the reading and status properties, while "UpdateSelected" raises the full
        /// set in UpdateDisplay.
        /// </summary>
        void InstrumentBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // Periodic reading update; uses the lighter UpdateReadings list instead of
                // UpdateDisplay.
                case "Tick":
                    UpdateReadings();
                    break;
                // Selection or configuration change in the model; every display property,
                // including colours, setpoints and soft-key labels, is re-read.
                case "UpdateSelected":
                    UpdateDisplay();
                    break;
                // The model asks for a state check and the call goes straight back to the model's
                // CheckInstrument; nothing is raised here.
                case "CheckState":
                    instrumentBase.CheckInstrument();
                    break;
                case "CommsError":
                    RaisePropertyChanged("CommsError");
                    break;
                // Any other name is forwarded unchanged, so a model property only refreshes the UI
                // if this class has a property with exactly the same name.
                default:
                    RaisePropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Raises every property that depends on the selected channel, the channel on states, the
        /// setpoints, the soft-key labels or the channel count. It covers everything UpdateReadings
        /// raises except Primary1 and Secondary1.
        /// </summary>
        void UpdateDisplay()
        {
            // The SelectedChannel setter raises nothing itself, so this is one of the places its
            // bindings are refreshed.
            RaisePropertyChanged("SelectedChannel");
            RaisePropertyChanged("SelectedChannelNumber");

            RaisePropertyChanged("SelectedChannelColor");
            RaisePropertyChanged("SelectedChannelIsOnColor");
            RaisePropertyChanged("Channel1IsOn");
            RaisePropertyChanged("Channel2IsOn");
            RaisePropertyChanged("Channel3IsOn");
            RaisePropertyChanged("Channel4IsOn");

            RaisePropertyChanged("AnyOn");
            RaisePropertyChanged("OnColour");
            RaisePropertyChanged("IconOnColour");

            RaisePropertyChanged("Channel1IsOnColor");
            RaisePropertyChanged("Channel2IsOnColor");
            RaisePropertyChanged("Channel3IsOnColor");
            RaisePropertyChanged("Channel4IsOnColor");

            // Vset and Iset query the model on each get, so raising them makes the bindings pull
            // fresh setpoints for the newly selected channel.
            RaisePropertyChanged("Vset");
            RaisePropertyChanged("Iset");

            RaisePropertyChanged("SelectedPrimary");
            RaisePropertyChanged("SelectedSecondary");
            
            RaisePropertyChanged("SoftKey1Label");
            RaisePropertyChanged("SoftKey1Unit");
            RaisePropertyChanged("SoftKey2Label");
            RaisePropertyChanged("SoftKey2Unit");

            // Channel-count flags refresh here because a different instrument may have a different
            // number of channels.
            RaisePropertyChanged("IsChannel2");
            RaisePropertyChanged("IsChannel3");
            RaisePropertyChanged("IsChannel4");

            RaisePropertyChanged("IsCV1");
            RaisePropertyChanged("IsCV2");
            RaisePropertyChanged("IsCV3");
            RaisePropertyChanged("IsCV4");

            RaisePropertyChanged("IsCC1");
            RaisePropertyChanged("IsCC2");
            RaisePropertyChanged("IsCC3");
            RaisePropertyChanged("IsCC4");

            RaisePropertyChanged("IsOVP1");
            RaisePropertyChanged("IsOVP2");
            RaisePropertyChanged("IsOVP3");
            RaisePropertyChanged("IsOVP4");

            RaisePropertyChanged("IsOCP1");
            RaisePropertyChanged("IsOCP2");
            RaisePropertyChanged("IsOCP3");
            RaisePropertyChanged("IsOCP4");

            RaisePropertyChanged("IsFault1");
            RaisePropertyChanged("IsFault2");
            RaisePropertyChanged("IsFault3");
            RaisePropertyChanged("IsFault4");

            RaisePropertyChanged("IsDropOut1");
            RaisePropertyChanged("IsDropOut2");
            RaisePropertyChanged("IsDropOut3");
            RaisePropertyChanged("IsDropOut4");

            RaisePropertyChanged("SelectedChannelIsCV");
            RaisePropertyChanged("SelectedChannelIsCC");
            RaisePropertyChanged("SelectedChannelIsOVP");
            RaisePropertyChanged("SelectedChannelIsOCP");
            RaisePropertyChanged("SelectedChannelIsFault");
            RaisePropertyChanged("SelectedChannelIsDropOut");
        }

        /// <summary>
        /// Raises only measurement-driven properties: the selected and channel-one readings plus
        /// every status flag for all four channels and for the selected channel.
        /// </summary>
        void UpdateReadings()
        {
            RaisePropertyChanged("SelectedPrimary");
            RaisePropertyChanged("SelectedSecondary");

            RaisePropertyChanged("Primary1");
            RaisePropertyChanged("Secondary1");

            RaisePropertyChanged("IsCV1");
            RaisePropertyChanged("IsCV2");
            RaisePropertyChanged("IsCV3");
            RaisePropertyChanged("IsCV4");

            RaisePropertyChanged("IsCC1");
            RaisePropertyChanged("IsCC2");
            RaisePropertyChanged("IsCC3");
            RaisePropertyChanged("IsCC4");

            RaisePropertyChanged("IsOVP1");
            RaisePropertyChanged("IsOVP2");
            RaisePropertyChanged("IsOVP3");
            RaisePropertyChanged("IsOVP4");

            RaisePropertyChanged("IsOCP1");
            RaisePropertyChanged("IsOCP2");
            RaisePropertyChanged("IsOCP3");
            RaisePropertyChanged("IsOCP4");

            RaisePropertyChanged("IsFault1");
            RaisePropertyChanged("IsFault2");
            RaisePropertyChanged("IsFault3");
            RaisePropertyChanged("IsFault4");

            RaisePropertyChanged("IsDropOut1");
            RaisePropertyChanged("IsDropOut2");
            RaisePropertyChanged("IsDropOut3");
            RaisePropertyChanged("IsDropOut4");

            RaisePropertyChanged("SelectedChannelIsCV");
            RaisePropertyChanged("SelectedChannelIsCC");
            RaisePropertyChanged("SelectedChannelIsOVP");
            RaisePropertyChanged("SelectedChannelIsOCP");
            RaisePropertyChanged("SelectedChannelIsFault");
            RaisePropertyChanged("SelectedChannelIsDropOut");
        }
        #endregion InstrumentBase Events

        #region Constructor and EventHandlers

        /// <summary>
        /// Sets up the shared model link and a blank selectedPort; instrumentBase is still
        /// unassigned here, so nothing in this body may touch it.
        /// </summary>
        public InstrumentHolderViewModelOld(TopLevelModel pMainModel)
        {
            mainModel = pMainModel;
            // Placeholder entry so SelectedPort is never null before the first real selection.
            selectedPort = new PortInterfaceBase();
            PortInterfaceBase futurePortSelect = new PortInterfaceBase()
            {
                PortName = "",
                InstType = Instrument.InstrumentType.None
            };

            // Queued at ApplicationIdle so it runs after the view has finished loading;
            // selectedPortIndex starts at 0, so setting -1 changes it and raises SelectedPortIndex
            // and NameToolTip, leaving the combo with no selection.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SelectedPortIndex = -1;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            // Lets the shared model notify this holder when the set of available ports changes.
            mainModel.PropertyChanged += MainModel_PropertyChanged;
        }

        /// <summary>
        /// Only "FlagPortsUpdated" is acted on; both the port list and the current selection are
        /// re-read so the combo box reflects the new entries.
        /// </summary>
        void MainModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FlagPortsUpdated")
            {
                RaisePropertyChanged("PortNames");
                RaisePropertyChanged("SelectedPort");
            }
        }
        #endregion Constructor and EventHandlers


        #region PublicProperties2

        /// <summary>
        /// Instrument definition (units, soft keys, menus, settings) taken from the claimed port
        /// entry; the setter only writes and notifies when the new value differs.
        /// </summary>
        public GenericInstrument InstrumentSettings
        {
            get { return instrumentBase.InstrumentSettings; }
            set 
            {
                if (instrumentBase.InstrumentSettings != value)
                {
                    instrumentBase.InstrumentSettings = value;
                    RaisePropertyChanged("InstrumentSettings");
                }
            }
        }
        #endregion

        #region PublicProperties
        /// <summary>
        /// Display name held in the model; changed by the rename dialog and reset to "None" on
        /// disconnect.
        /// </summary>
        public string Name
        {
            get { return instrumentBase.Name; }
            set 
            { 
                if(instrumentBase.Name != value)
                {
                    instrumentBase.Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Fullname
        {
            get { return instrumentBase.Fullname; }
            set 
            { 
                if(instrumentBase.Fullname != value)
                {
                    instrumentBase.Fullname = value;
                    RaisePropertyChanged("Fullname");
                }
            }
        }

        /// <summary>
        /// Combo box tooltip chosen from the model's full name. Example: after DisconnectExecute
        /// sets Fullname to "None", the prompt to select an instrument is shown; any other name
        /// than "None" or "Not Connected" gets the reselect-to-disconnect hint appended.
        /// </summary>
        public string NameToolTip
        {
            get
            {
                if (instrumentBase.Fullname != "Not Connected" && instrumentBase.Fullname != "None")
                {
                    return instrumentBase.Fullname + "\r\nRe-select to disconnect.";
                }

                return "Select instrument to open connection.";
            }
        }

        /// <summary>
        /// Port name copied from the claimed port entry; DisconnectExecute sets it to "None".
        /// </summary>
        public string Port
        {
            get { return instrumentBase.Port; }
            set 
            { 
                if(instrumentBase.Port != value)
                {
                    instrumentBase.Port = value;
                    RaisePropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// Black when an instrument type is set, otherwise a dark grey brush parsed from a hex
        /// colour string on every read.
        /// </summary>
        public Brush ConnectedColor
        {
            get 
            {
                if(Type != InstrumentType.None)
                    return Brushes.Black;
                else
                    return (SolidColorBrush)(new BrushConverter().ConvertFrom("#ff303030"));
            }
        }

        /// <summary>
        /// Setting the type also raises the properties derived from it: InstTypeColor,
        /// ConnectedColor and CommsError.
        /// </summary>
        public InstrumentType Type
        {
            get { return instrumentBase.Type; }
            set 
            { 
                if(instrumentBase.Type != value)
                {
                    instrumentBase.Type = value;
                    RaisePropertyChanged("Type");
                    RaisePropertyChanged("InstTypeColor");
                    RaisePropertyChanged("ConnectedColor");
                    RaisePropertyChanged("CommsError");
                }
            }
        }

        /// <summary>
        /// The setter passes the value to the model and raises nothing; ConnectExecute and
        /// DisconnectExecute raise SelectedChannel themselves, and UpdateDisplay does so on
        /// "UpdateSelected".
        /// </summary>
        public ChannelNumber SelectedChannel
        {
            get { return instrumentBase.SelectedChannel; }
            set { instrumentBase.SelectedChannel = value; }
        }

        /// <summary>
        /// Yellow (Channel1Color) when channel one is selected, grey for any other selection.
        /// </summary>
        public SolidColorBrush SelectedChannelColor
        {
            get { return SelectedChannel == ChannelNumber.Channel1 ? Channel1Color : Brushes.Gray; }
        }

        /// <summary>
        /// Uses the selection colour only while the selected channel is on; otherwise grey.
        /// </summary>
        public SolidColorBrush SelectedChannelIsOnColor
        {
            get { return SelectedChannelIsOn == true ? SelectedChannelColor : Brushes.Gray; }
        }

        public SolidColorBrush Channel1IsOnColor
        {
            get { return Channel1IsOn == true ? Channel1Color : Brushes.Gray; }
        }

        public SolidColorBrush Channel2IsOnColor
        {
            get { return Channel2IsOn == true ? Channel2Color : Brushes.Gray; }
        }

        public SolidColorBrush Channel3IsOnColor
        {
            get { return Channel3IsOn == true ? Channel3Color : Brushes.Gray; }
        }

        public SolidColorBrush Channel4IsOnColor
        {
            get { return Channel4IsOn == true ? Channel4Color : Brushes.Gray; }
        }

        /// <summary>
        /// Label from the channel's integer value. Example: a channel whose integer value is 2
        /// shows "Ch2", while a value of 0 or below shows "Ch-".
        /// </summary>
        public string SelectedChannelNumber
        {
            get { return (int)SelectedChannel > 0 ? "Ch" + (int)SelectedChannel : "Ch-"; }
        }

        public SolidColorBrush Channel1Color
        {
            get { return Brushes.Yellow; }
        }

        public SolidColorBrush Channel2Color
        {
            get { return Brushes.LightGreen; }
        }

        /// <summary>
        /// Channel-count visibility flags. Example: with two channels in the model, IsChannel2 is
        /// true and IsChannel3 and IsChannel4 are false.
        /// </summary>
        public bool IsChannel2
        {
            get { return instrumentBase.Channels.Count > 1; }
        }

        public SolidColorBrush Channel3Color
        {
            get { return Brushes.Pink; }
        }

        public bool IsChannel3
        {
            get { return instrumentBase.Channels.Count > 2; }
        }

        public SolidColorBrush Channel4Color
        {
            get { return Brushes.LightBlue; }
        }

        public bool IsChannel4
        {
            get { return instrumentBase.Channels.Count > 3; }
        }

        public SolidColorBrush InstTypeColor
        {
            get { return instrumentBase.InstTypeColor; }
        }

        /// <summary>
        /// Soft-key captions and unit labels come from the claimed instrument's definition, so they
        /// change when a different port is claimed.
        /// </summary>
        public string SoftKey1Label
        {
            get { return InstrumentSettings.SoftKeyOne.Label; }
        }

        public string SoftKey1Unit
        {
            get { return InstrumentSettings.SoftKeyOne.UnitsLabel; }
        }

        public string SoftKey2Label
        {
            get { return InstrumentSettings.SoftKeyTwo.Label; }
        }

        public string SoftKey2Unit
        {
            get { return InstrumentSettings.SoftKeyTwo.UnitsLabel; }
        }

        /// <summary>
        /// The channel number is passed through unchanged; callers give either a fixed 1 or the
        /// selected channel's integer value.
        /// </summary>
        private double GetPrimary(int channelNumber)
        {
            return instrumentBase.GetPrimary(channelNumber);
        }

        /// <summary>
        /// Returns 0 for channels without a secondary measurement, so the display shows "0.000"
        /// rather than asking the model for a value it does not have.
        /// </summary>
        private double GetSecondary(int channelNumber)
        {
            return instrumentBase.HasSecondaryMeasurement(channelNumber) ? instrumentBase.GetSecondary(channelNumber) : 0;
        }


        public string SelectedPrimary
        {
            // Reading formatted to three decimals with the first element of PrimaryUnits appended.
            // Example: a reading of 1.23456 becomes "1.235" followed by that unit; the decimal
            // separator follows the current culture.
            get { return $"{GetPrimary((int)SelectedChannel).ToString("0.000")}{instrumentBase.InstrumentSettings.PrimaryUnits[0]}"; }
        }

        public string SelectedSecondary
        {
            get { return $"{GetSecondary((int)SelectedChannel).ToString("0.000")}{instrumentBase.InstrumentSettings.SecondaryUnits[0]}"; }
        }

        public string Primary1
        {
            // Channel one only, with fixed "V" and "A" suffixes instead of the instrument's unit
            // lists.
            get { return GetPrimary(1).ToString("0.000") + "V"; }
        }

        public string Secondary1
        {
            get { return GetSecondary(1).ToString("0.000") + "A"; }
        }

        /// <summary>
        /// The getter queries the model's level for the selected channel on each read; the setter
        /// writes the level and raises Vset so the binding reads it back from the model.
        /// </summary>
        public double Vset
        {
            get { return instrumentBase.QueryLevel((int)SelectedChannel); }
            set
            {
                instrumentBase.SetLevel((int)SelectedChannel, value);
                RaisePropertyChanged("Vset");
            }
        }

        double VIncrement { get; set; }

        double IIncrement { get; set; }

        /// <summary>
        /// Same pattern as Vset, but for the limit: QueryLimit on read, SetLimit then re-notify on
        /// write.
        /// </summary>
        public double Iset
        {
            get { return instrumentBase.QueryLimit((int)SelectedChannel); }
            set
            {
                instrumentBase.SetLimit((int)SelectedChannel, value);
                RaisePropertyChanged("Iset");
            }
        }

        /// <summary>
        /// Per-channel status flags for fixed channels 1 to 4; each getter calls the model on every
        /// read and is refreshed by UpdateReadings and UpdateDisplay.
        /// </summary>
        public bool IsCV1
        {
            get { return GetChannelIsCV(1); }
        }

        public bool IsCV2
        {
            get { return GetChannelIsCV(2); }
        }

        public bool IsCV3
        {
            get { return GetChannelIsCV(3); }
        }

        public bool IsCV4
        {
            get { return GetChannelIsCV(4); }
        }

        public bool IsCC1
        {
            get { return GetChannelIsCC(1); }
        }

        public bool IsCC2
        {
            get { return GetChannelIsCC(2); }
        }

        public bool IsCC3
        {
            get { return GetChannelIsCC(3); }
        }

        public bool IsCC4
        {
            get { return GetChannelIsCC(4); }
        }

        public bool IsOVP1
        {
            get { return GetChannelIsOVP(1); }
        }
        public bool IsOVP2
        {
            get { return GetChannelIsOVP(2); }
        }
        public bool IsOVP3
        {
            get { return GetChannelIsOVP(3); }
        }
        public bool IsOVP4
        {
            get { return GetChannelIsOVP(4); }
        }

        public bool IsOCP1
        {
            get { return GetChannelIsOCP(1); }
        }
        public bool IsOCP2
        {
            get { return GetChannelIsOCP(2); }
        }
        public bool IsOCP3
        {
            get { return GetChannelIsOCP(3); }
        }
        public bool IsOCP4
        {
            get { return GetChannelIsOCP(4); }
        }

        public bool IsFault1
        {
            get { return GetChannelIsFault(1); }
        }
        public bool IsFault2
        {
            get { return GetChannelIsFault(2); }
        }
        public bool IsFault3
        {
            get { return GetChannelIsFault(3); }
        }
        public bool IsFault4
        {
            get { return GetChannelIsFault(4); }
        }

        public bool IsDropOut1
        {
            get { return GetChannelIsDropOut(1); }
        }
        public bool IsDropOut2
        {
            get { return GetChannelIsDropOut(2); }
        }
        public bool IsDropOut3
        {
            get { return GetChannelIsDropOut(3); }
        }
        public bool IsDropOut4
        {
            get { return GetChannelIsDropOut(4); }
        }
        #region Status Info 

        /// <summary>
        /// Thin per-channel wrappers over the model's status queries, used by the numbered flag
        /// properties.
        /// </summary>
        private bool GetChannelIsCV(int channelNumber)
        {
            return instrumentBase.GetCV(channelNumber);
        }

        private bool GetChannelIsCC(int channelNumber)
        {
            return instrumentBase.GetCC(channelNumber);
        }

        private bool GetChannelIsOVP(int channelNumber)
        {
            return instrumentBase.GetOVP(channelNumber);
        }

        private bool GetChannelIsOCP(int channelNumber)
        {
            return instrumentBase.GetOCP(channelNumber);
        }

        /// <summary>
        /// "Fault" in the UI maps to the model's hardware-trip state, and "DropOut" below maps to
        /// its voltage drop-out state.
        /// </summary>
        private bool GetChannelIsFault(int channelNumber)
        {
            return instrumentBase.GetIsHWTrip(channelNumber);
        }

        private bool GetChannelIsDropOut(int channelNumber)
        {
            return instrumentBase.GetIsVDropOut(channelNumber);
        }



        /// <summary>
        /// Selected-channel flags call the model directly with the selected channel's integer value
        /// instead of going through the helpers above.
        /// </summary>
        public bool SelectedChannelIsCV
        {
            get
            {
                return instrumentBase.GetCV((int)SelectedChannel);
            }
        }

        public bool SelectedChannelIsCC
        {
            get
            {
                return instrumentBase.GetCC((int)SelectedChannel);
            }
        }

        public bool SelectedChannelIsOVP
        {
            get
            {
                return instrumentBase.GetOVP((int)SelectedChannel);
            }
        }

        public bool SelectedChannelIsOCP
        {
            get
            {
                return instrumentBase.GetOCP((int)SelectedChannel);
            }
        }

        public bool SelectedChannelIsFault
        {
            get
            {
                return instrumentBase.GetIsHWTrip((int)SelectedChannel);
            }
        }

        public bool SelectedChannelIsDropOut
        {
            get
            {
                return instrumentBase.GetIsVDropOut((int)SelectedChannel);
            }
        }

        #endregion

        /// <summary>
        /// Pass-through of the model's flag; raised on the model's "CommsError" event and whenever
        /// Type changes.
        /// </summary>
        public bool CommsError
        {
            get
            {
                return instrumentBase.CommsError;
            }
        }

        #endregion

        #region SelectCommand

        /// <summary>
        /// SelectChannel1Execute is the action to be taken when SelectChannel1 command is run 
        /// </summary>
        public void SelectChannel1Execute()
        {
            SelectedChannel = ChannelNumber.Channel1;
        }

        /// <summary>
        /// CanSelectChannel1Execute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the SelectChannel1 command can be run</returns>
        private bool CanSelectChannel1Execute()
        {
            return true;
        }

        /// <summary>
        /// SelectChannel1 is the command that will be bound to the UI
        /// </summary>
        public ICommand SelectChannel1
        {
            // Each read of a command property builds a new RelayCommand around the Execute and
            // CanExecute methods; selecting channel one is always allowed.
            get { return new RelayCommand(p => SelectChannel1Execute(), p => CanSelectChannel1Execute()); }
        }
        #endregion SelectCommand


        #region ToggleChannelCommand

        /// <summary>
        /// ToggleChannel1Execute is the action to be taken when ToggleChannel1 command is run 
        /// </summary>
        public void ToggleChannel1Execute()
        {
            Channel1IsOn = !Channel1IsOn;
        }

        /// <summary>
        /// CanToggleChannel1Execute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the ToggleChannel1 command can be run</returns>
        private bool CanToggleChannel1Execute()
        {
            // Toggling is only enabled once an instrument type other than None has been set.
            return (Type != InstrumentType.None);
        }

        /// <summary>
        /// ToggleChannel1 is the command that will be bound to the UI
        /// </summary>
        public ICommand ToggleChannel1
        {
            get { return new RelayCommand(p => ToggleChannel1Execute(), p => CanToggleChannel1Execute()); }
        }
        #endregion ToggleChannelCommand



        #region SimpleControlCommands

        /// <summary>
        /// AllOnExecute is the action to be taken when AllOn command is run 
        /// </summary>
        public void AllOnExecute()
        {
            // Shows the busy indicator before any instrument traffic.
            UIServices.SetBusyState();

            // Instruments with an all-outputs command get a single SetOpAll call; others fall back
            // to switching channels 1 to 4 one by one through the channel setters.
            if(instrumentBase.HasOpAll())
            {
                instrumentBase.SetOpAll(true);
                // Blocks the calling thread for 500 ms between SetOpAll and CheckInstrument.
                Thread.Sleep(500);
                instrumentBase.CheckInstrument();
            }
            else
            {
                // Each setter writes only if the model's current state differs and raises its own
                // notifications.
                Channel1IsOn = true;
                Channel2IsOn = true;
                Channel3IsOn = true;
                Channel4IsOn = true;
            }
            // Needed on the SetOpAll path, where no channel setter ran, so the on-state bindings
            // still refresh.
            UpdateSelectedChannelState();
        }

        /// <summary>
        /// CanAllOnExecute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the AllOn command can be run</returns>
        private bool CanAllOnExecute()
        {
            return true;
        }

        /// <summary>
        /// Derived from channel one's on state; OnColour and IconOnColour swap white and black
        /// based on it.
        /// </summary>
        public bool AnyOn
        {
            get { return Channel1IsOn; }
        }

        public SolidColorBrush OnColour
        {
            get { return (AnyOn) ? Brushes.White : Brushes.Black; }
        }

        public SolidColorBrush IconOnColour
        {
            get { return (AnyOn) ? Brushes.Black : Brushes.White; }
        }

        /// <summary>
        /// AllOn is the command that will be bound to the UI
        /// </summary>
        public ICommand AllOn
        {
            get { return new RelayCommand(p => AllOnExecute(), p => CanAllOnExecute()); }
        }

        /// <summary>
        /// AllOffExecute is the action to be taken when AllOff command is run 
        /// </summary>
        public void AllOffExecute()
        {
            // Mirror of AllOnExecute with false: one SetOpAll(false), a 500 ms wait and
            // CheckInstrument, or each channel switched off individually.
            UIServices.SetBusyState();

            if (instrumentBase.HasOpAll())
            {
                instrumentBase.SetOpAll(false);
                Thread.Sleep(500);
                instrumentBase.CheckInstrument();
            }
            else
            {
                Channel1IsOn = false;
                Channel2IsOn = false;
                Channel3IsOn = false;
                Channel4IsOn = false;
            }
            UpdateSelectedChannelState();
        }


        /// <summary>
        /// CanAllOffExecute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the AllOff command can be run</returns>
        private bool CanAllOffExecute()
        {
            return true;
        }

        /// <summary>
        /// AllOff is the command that will be bound to the UI
        /// </summary>
        public ICommand AllOff
        {
            get { return new RelayCommand(p => AllOffExecute(), p => CanAllOffExecute()); }
        }

        /// <summary>
        /// SettingsExecute is the action to be taken when Settings command is run 
        /// </summary>
        public void SettingsExecute()
        {
            // Opens the shared menu dialog in Settings mode for this model inside the main
            // window's dialog host; a close request just closes the dialog.
            new OtherMenuViewModel(instrumentBase, ShowControls.Settings)
            {
                OnCloseRequest = sender =>
                {
                    sender.Close();
                }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }

        /// <summary>
        /// CanSettingsExecute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the Settings command can be run</returns>
        private bool CanSettingsExecute()
        {
            // Enabled only when the instrument definition lists at least one setting, so an
            // instrument with an empty list gets a disabled button.
            return InstrumentSettings.Settings.Count > 0;
        }

        /// <summary>
        /// Settings is the command that will be bound to the UI
        /// </summary>
        public ICommand Settings
        {
            get { return new RelayCommand(p => SettingsExecute(), p => CanSettingsExecute()); }
        }

        /// <summary>
        /// SoftKey1Execute is the action to be taken when SoftKey1 command is run 
        /// </summary>
        public void SoftKey1Execute()
        {
        }

        /// <summary>
        /// CanSoftKey1Execute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the SoftKey1 command can be run</returns>
        private bool CanSoftKey1Execute()
        {
            return true;
        }

        /// <summary>
        /// SoftKey1 is the command that will be bound to the UI
        /// </summary>
        public ICommand SoftKey1
        {
            get { return new RelayCommand(p => SoftKey1Execute(), p => CanSoftKey1Execute()); }
        }

        /// <summary>
        /// SoftKey2Execute is the action to be taken when SoftKey2 command is run 
        /// </summary>
        public void SoftKey2Execute()
        {
        }

        /// <summary>
        /// CanSoftKey2Execute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the SoftKey2 command can be run</returns>
        private bool CanSoftKey2Execute()
        {
            return true;
        }

        /// <summary>
        /// SoftKey2 is the command that will be bound to the UI
        /// </summary>
        public ICommand SoftKey2
        {
            get { return new RelayCommand(p => SoftKey2Execute(), p => CanSoftKey2Execute()); }
        }

        /// <summary>
        /// OtherMenuExecute is the action to be taken when OtherMenu command is run 
        /// </summary>
        public void OtherMenuExecute()
        {
            // Same dialog as Settings but opened in Menu mode.
            new OtherMenuViewModel(instrumentBase, ShowControls.Menu)
            {
                OnCloseRequest = sender =>
                {
                    sender.Close();
                }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }

        /// <summary>
        /// CanOtherMenuExecute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the OtherMenu command can be run</returns>
        private bool CanOtherMenuExecute()
        {
            // Enabled only when the instrument definition has menu entries.
            return InstrumentSettings.Menu.Count > 0;
        }

        /// <summary>
        /// OtherMenu is the command that will be bound to the UI
        /// </summary>
        public ICommand OtherMenu
        {
            get { return new RelayCommand(p => OtherMenuExecute(), p => CanOtherMenuExecute()); }
        }

        /// <summary>
        /// ReNameExecute is the action to be taken when ReName command is run 
        /// </summary>
        public void ReNameExecute()
        {
            // Opens a rename dialog prefilled with the current name and the model's full name;
            // nothing changes unless OK is pressed.
            new SetInstrumentNameViewModel
            {
                LabelText = $"Enter new name for:\r\n{Name}",
                Fullname = "Full name:\r\n" + instrumentBase.Fullname,
                NewName = Name,
                OnOK = sender =>
                {
                    Name = sender.NewName;
                    // The matching port entry is found by full name, not by selection index.
                    // FindIndex returns -1 when no entry matches, and indexing with -1 throws, so
                    // an entry with this full name is expected to exist.
                    var index = PortNames.ToList().FindIndex(x => x.InstFullname == instrumentBase.Fullname);
                    PortNames[index].InstName = sender.NewName;

                    // Raised so bound views re-read the port list and show the updated InstName.
                    RaisePropertyChanged("PortNames");
                    sender.Close();
                },
                OnCloseRequest = sender =>
                {
                    sender.Close();
                }
            }.Show(MainWindowViewModel.Instance.Dialogs);
        }

        /// <summary>
        /// CanReNameExecute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the ReName command can be run</returns>
        private bool CanReNameExecute()
        {
            // Renaming is allowed only while the selected port entry is marked connected.
            return SelectedPort.IsConnected;
        }

        /// <summary>
        /// ReName is the command that will be bound to the UI
        /// </summary>
        public ICommand ReName
        {
            get { return new RelayCommand(p => ReNameExecute(), p => CanReNameExecute()); }
        }

        /// <summary>
        /// ConnectExecute is the action to be taken when Connect command is run 
        /// </summary>
        public void ConnectExecute()
        {
            // Connects using the currently claimed port entry, then selects channel one and
            // refreshes the selection and setpoint bindings, since Vset and Iset read from the
            // selected channel.
            instrumentBase.SetPortAndConnect(SelectedPort);
            SelectedChannel = ChannelNumber.Channel1;
            RaisePropertyChanged("SelectedChannel");
            RaisePropertyChanged("Vset");
            RaisePropertyChanged("Iset");
        }

        /// <summary>
        /// CanConnectExecute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the ConnectCommand command can be run</returns>
        private bool CanConnectExecute()
        {
            return true;
        }

        /// <summary>
        /// Connect is the command that will be bound to the UI
        /// </summary>
        public ICommand Connect
        {
            get { return new RelayCommand(p => ConnectExecute(), p => CanConnectExecute()); }
        }

        /// <summary>
        /// DisconnectExecute is the action to be taken when Disconnect command is run 
        /// </summary>
        public void DisconnectExecute()
        {
            // Disconnects the model and clears the selection; the "None" values here are what
            // NameToolTip checks for.
            instrumentBase.Disconnect();
            SelectedChannel = ChannelNumber.None;
            // These setters each raise their own notification only when the value actually
            // changes.
            Port = "None";
            Name = "None";
            Fullname = "None";
            RaisePropertyChanged("SelectedChannel");

            RaisePropertyChanged("Vset");
            RaisePropertyChanged("Iset");

            RaisePropertyChanged("ConnectedColor");
        }

        /// <summary>
        /// CanDisconnectExecute is the function that determines if the command can currently be run.
        /// </summary>
        /// <returns>True if the DisconnectCommand command can be run</returns>
        private bool CanDisconnectExecute()
        {
            return true;
        }

        /// <summary>
        /// Disconnect is the command that will be bound to the UI
        /// </summary>
        public ICommand Disconnect
        {
            get { return new RelayCommand(p => DisconnectExecute(), p => CanDisconnectExecute()); }
        }
        #endregion SimpleControlCommands

        #region State

        /// <summary>
        /// Subroutine for getting the ChannelIsOn property for the given channel
        /// </summary>
        /// <param name="chanNum">Channel number</param>
        /// <returns>Channel boolean value</returns>
        private bool getChannelIsOn(int chanNum)
        {
            // Reads the model's on state for the given channel number, with no range check here.
            return instrumentBase.GetChannelIsOn(chanNum);
        }       

        /// <summary>
        /// Subroutine for setting the ChannelIsOn property for the given channel
        /// </summary>
        /// <param name="chanNum">Channel number</param>
        /// <param name="value">Value to set</param>
        private void setChannelIsOn(int chanNum, bool value)
        {
            instrumentBase.SetChannelIsOn(chanNum, value);
        }

        /// <summary>
        /// On state of the selected channel, read through the same helper as the numbered
        /// properties.
        /// </summary>
        public bool SelectedChannelIsOn
        {
            get
            {
                return getChannelIsOn((int)SelectedChannel);
            }
        }

        /// <summary>
        /// Raises every property derived from the channel on states, including the AnyOn colour
        /// pair; called after each on/off change and after the all-on and all-off commands.
        /// </summary>
        private void UpdateSelectedChannelState()
        {
            RaisePropertyChanged("SelectedChannelIsOn");
            RaisePropertyChanged("SelectedChannelIsOnColor");

            RaisePropertyChanged("Channel1IsOn");
            RaisePropertyChanged("Channel2IsOn");
            RaisePropertyChanged("Channel3IsOn");
            RaisePropertyChanged("Channel4IsOn");

            RaisePropertyChanged("Channel1IsOnColor");
            RaisePropertyChanged("Channel2IsOnColor");
            RaisePropertyChanged("Channel3IsOnColor");
            RaisePropertyChanged("Channel4IsOnColor");

            RaisePropertyChanged("AnyOn");
            RaisePropertyChanged("OnColour");
            RaisePropertyChanged("IconOnColour");
        }

        /// <summary>
        /// Gets and sets the channel one on/off state
        /// </summary>
        public bool Channel1IsOn
        {
            get { return getChannelIsOn(1); }
            set 
            { 
                // Reads the model's current state first, so writing the same value sends nothing
                // to the instrument and raises nothing.
                if(getChannelIsOn(1) != value)
                {
                    setChannelIsOn(1, value);

                    RaisePropertyChanged("Channel1IsOn");
                    RaisePropertyChanged("Channel1IsOnColor");
                    // Also refreshes the selected-channel and AnyOn-derived properties, because
                    // channel one may be the selected one and drives AnyOn.
                    UpdateSelectedChannelState();
                }
            }
        }

        /// <summary>
        /// Gets and sets the channel two on/off state
        /// </summary>
        public bool Channel2IsOn
        {
            get { return getChannelIsOn(2); }
            set 
            { 
                if(getChannelIsOn(2) != value)
                {
                    setChannelIsOn(2, value);

                    RaisePropertyChanged("Channel2IsOn");
                    RaisePropertyChanged("Channel2IsOnColor");
                    UpdateSelectedChannelState();
                }
            }
        }

        /// <summary>
        /// Gets and sets the channel three on/off state
        /// </summary>
        public bool Channel3IsOn
        {
            get { return getChannelIsOn(3); }
            set 
            { 
                if(getChannelIsOn(3) != value)
                {
                    setChannelIsOn(3, value);

                    RaisePropertyChanged("Channel3IsOn");
                    RaisePropertyChanged("Channel3IsOnColor");
                    UpdateSelectedChannelState();
                }
            }
        }

        /// <summary>
        /// Gets and sets the channel four on/off state
        /// </summary>
        public bool Channel4IsOn
        {
            get { return getChannelIsOn(4); }
            set 
            { 
                if(getChannelIsOn(4) != value)
                {
                    setChannelIsOn(4, value);

                    RaisePropertyChanged("Channel4IsOn");
                    RaisePropertyChanged("Channel4IsOnColor");
                    UpdateSelectedChannelState();
                }
            }
        }
        #endregion State

        /// <summary>
        /// The collection lives on the shared TopLevelModel, so every holder built from the same
        /// model sees the same port entries and ownership flags.
        /// </summary>
        public ObservableCollection<PortInterfaceBase> PortNames
        {
            get 
            {
                return mainModel.ComPortsAll;
            }
            set 
            { 
                mainModel.ComPortsAll = value;
                RaisePropertyChanged("PortNames");
            }
        }

        /// <summary>
        /// Bound to the combo box's selected index; the setter only acts when the index changes.
        /// </summary>
        public int SelectedPortIndex
        {
            get { return selectedPortIndex; }
            set 
            {
                // Because equal values are ignored, choosing the same entry twice in a row would
                // do nothing; the queued reset to -1 in SelectedPort makes the next pick always
                // count as a change.
                if(selectedPortIndex != value)
                {
                    selectedPortIndex = value;
                    // Runs the claim or release logic before the index change is announced.
                    HandleSelected();
                    RaisePropertyChanged("SelectedPortIndex");
                    RaisePropertyChanged("NameToolTip");
                }
            }
        }

        /// <summary>
        /// Action when selecting port in combo box.
        /// </summary>
        void HandleSelected()
        {
            // A negative index means no selection, which keeps the -1 resets from triggering any
            // selection logic.
            if(selectedPortIndex < 0)
                return;
            SelectedPort = PortNames[selectedPortIndex];
        }

        /// <summary>
        /// Selecting a port entry toggles ownership. Example: if this holder's Id is 3 and the
        /// entry's InstrumentHolderId is 3, it disconnects and frees the entry; if the entry is
        /// owned by another holder and IsConnected is true, nothing happens; if it is free, the
        /// previous port is released and the new one is claimed and connected.
        /// </summary>
        public PortInterfaceBase SelectedPort
        {
            get { return selectedPort; }
            set
            {
                try
                {
                    // Entries with an empty port name are ignored; the finally block still queues
                    // the index reset.
                    if (value.PortName == "")
                        return;
                    // The entry is already claimed by this holder, so selecting it again
                    // disconnects.
                    if (instrumentBase.Id == value.InstrumentHolderId)
                    {
                        //Handle Already Connected
                        DisconnectExecute();
                        // Releases the entry at the current combo index so another holder can
                        // claim it.
                        PortNames[selectedPortIndex].InstrumentHolderId = -1; // Id stays the same so need to set to -1 to free instrument
                        PortNames[selectedPortIndex].IsConnected = false;
                        return;
                    }
                    else
                    {
                        // Owned by a different holder: leave both that holder and this one
                        // untouched.
                        if (value.IsConnected) //Handle Already Connected but not by ours
                            return;

                        // Drops whatever this holder had before switching: disconnects the model
                        // and marks the previously claimed entry as free and unconnected.
                        if (instrumentBase.Id != value.InstrumentHolderId)
                        {
                            // Handle not Connected
                            DisconnectExecute();
                            SelectedPort.InstrumentHolderId = -1; // Id stays the same so need to set to -1 to free instrument
                            SelectedPort.IsConnected = false;
                        }
                        // The new entry becomes the claimed one only after the old entry has been
                        // released through SelectedPort.
                        selectedPort = value;
                    }

                    // Marks ownership and copies the entry's definition, port, names and type into
                    // the model before connecting, so ConnectExecute works from the new port's
                    // details.
                    SelectedPort.InstrumentHolderId = instrumentBase.Id;
                    InstrumentSettings = SelectedPort.InstSetings;
                    Port = SelectedPort.PortName;
                    Name = SelectedPort.InstName;
                    Fullname = SelectedPort.InstFullname;
                    // The Type setter also refreshes InstTypeColor, ConnectedColor and CommsError.
                    Type = SelectedPort.InstType;

                    // Connects through SetPortAndConnect, selects channel one and refreshes the
                    // setpoints; the entry is flagged connected only after this call returns.
                    ConnectExecute();
                    // Other holders check this flag to skip ports that are already in use.
                    SelectedPort.IsConnected = true;

                    RaisePropertyChanged("SelectedPort");
                }
                finally
                {
                    // Runs on every path, including early returns and exceptions; it is queued at
                    // idle priority so the combo box finishes its own update before its selection
                    // is cleared.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SelectedPortIndex = -1;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
            }
        }
    }
}
