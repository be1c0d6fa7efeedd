/*
 * Drives the connection dialog: it pings a network address or host name, sends the SCPI "*IDN?"
 * query to a reachable instrument and matches the reply against the model's known instrument
 * types. A match fills FoundType, FoundName, FoundFullname and the matched settings. Use Device
 * registers those as a network device in the top-level model, and Connect copies them into the SMU
 * view model behind the selected control. The instrument list is built once in the constructor,
 * reusing the main window's SMU panel view models where they wrap the same model. A second,
 * smaller dialog view model exposes only the model's full port list and a cancel command.
 */
using Instrument;
using MvvmDialogs.ViewModels;
using MvvmHelper;
using SMU.Model;
using SMU.ViewModel.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SMU.ViewModel
{
    public class ConfigureConnectionViewModel : ObservableObject, IUserDialogViewModel
    {
        private readonly TopLevelModel mainModel;
        private ObservableCollection<string> comPorts;
        private readonly ObservableCollection<ObservableObject> instrumentUserControls;

        /// <summary>
        /// TCP port used both for the identification query in PingExecute and for the device
        /// registered through Use Device; it stays 5025 until the user changes it.
        /// </summary>
        private int portNumber = 5025;


        // Commands
        public RelayCommand CancelCommand { get { return new RelayCommand(p => CancelExecute(), p => CanCancelExecute()); } }
        /// <summary>
        /// Every read of a command property builds a fresh RelayCommand whose can-execute lambda
        /// reads the dialog's current state.
        /// </summary>
        public ICommand Ping { get { return new RelayCommand(p => PingExecute(), p => CanPingExecute()); } }
        public ICommand UseDevice { get { return new RelayCommand(p => UseDeviceExecute(), p => CanUseDeviceExecute()); } }
        public ICommand Connect { get { return new RelayCommand(p => ConnectExecute(), p => CanConnectExecute()); } }
        public ICommand DisConnect { get { return new RelayCommand(p => DisConnectExecute(), p => CanDisConnectExecute()); } }


        // Dialog control properties
        public Action<ConfigureConnectionViewModel> OnCloseRequest { get; set; }
        public SMU.Model.PortInterfaceBase Port { get; set; }
        public ObservableCollection<string> ComPorts { get => comPorts; set => comPorts = value; }
        public ObservableCollection<ObservableObject> Instruments
        {
            get => instrumentUserControls;
        }


        private string lastCommand;

        private string lastReply;

        public string LastCommand { get => lastCommand; set { if (lastCommand != value) { lastCommand = value; RaisePropertyChanged(); } } }
        public string LastReply { get => lastReply; set { if (lastReply != value) { lastReply = value; RaisePropertyChanged(); } } }

        private InstrumentType foundType;
        private string foundName;
        private string foundFullname;

        public InstrumentType FoundType { get => foundType; set { if (foundType != value) { foundType = value; RaisePropertyChanged(); } } }
        public string FoundName { get => foundName; set { if (foundName != value) { foundName = value; RaisePropertyChanged(); } } }
        public string FoundFullname { get => foundFullname; set { if (foundFullname != value) { foundFullname = value; RaisePropertyChanged(); } } }



        /// <summary>
        /// The setter raises no change notification; ConnectBaseInst reads this value as the COM
        /// port name to connect to.
        /// </summary>
        public string SelectedPort { get => selectedPort; set { selectedPort = value; } }

        public string AddressText { get; set; }

        private string selectedPort;

        private UserControl selectedInst;

        public UserControl SelectedInst
        {
            get => selectedInst;
            set
            {
                if (value != selectedInst)
                {
                    UIServices.SetBusyState();
                    selectedInst = value;
                    RaisePropertyChanged();
                }
            }
        }

        private int selectedIndex;

        /// <summary>
        /// Settings of the known instrument type matched by the last query, or null before any
        /// ping, after a failed ping or after a reply that matched nothing.
        /// </summary>
        private GenericInstrument foundInstSetings;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value != selectedIndex)
                {
                    UIServices.SetBusyState();
                    selectedIndex = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool isIpAdressMode = true;

        /// <summary>
        /// Switching modes resets FoundType to None, which disables Use Device until a ping
        /// succeeds again under the new mode.
        /// </summary>
        public bool IsIpAddressMode
        {
            get => isIpAdressMode;
            set
            {
                if (isIpAdressMode != value)
                {
                    isIpAdressMode = value;
                    
                    FoundType = InstrumentType.None;
                    RaisePropertyChanged();
                }
            }
        }

        public string HostName { get; set; }
        public ObservableCollection<PortInterfaceBase> PortNames { get => mainModel.ComPortsAll; }


        private bool pingSuccess;
        public bool PingSuccess { get=> pingSuccess; set { if (pingSuccess != value) { pingSuccess = value; RaisePropertyChanged(); } } }
        public int PortNumber
        {
            get => portNumber;
            set
            {
                if (portNumber != value)
                {
                    portNumber = value;
                    RaisePropertyChanged();
                }
            }
        }



        /// <summary>
        /// Pings first: a failed ping, or one that throws PingException, sets PingSuccess false and
        /// clears the matched settings, type and name without opening a connection, leaving
        /// FoundFullname as it was. On success an Ethernet client opens to address and PortNumber
        /// and sends "*IDN?". The first known type whose IdnKey occurs in the reply wins. Any other
        /// exception from the query is shown in an error box that suggests checking the port
        /// number.
        /// </summary>
        public void PingExecute()
        {
            bool success = false;
            Ping? ping = null;

            string address;
            if (IsIpAddressMode)
            {
                // In IP mode only a null address stops the ping here, whereas host-name mode also
                // stops on an empty string.
                if (AddressText == null)
                {
                    return;
                }

                address = AddressText;
            }
            else
            {
                if (string.IsNullOrEmpty(HostName))
                {
                    return;
                }

                address = HostName;
            }

            try
            {
                ping = new Ping();
                success = ping.Send(address).Status == IPStatus.Success;
            }
            catch (PingException)
            {
                //set to fail
            }
            finally
            {
                ping?.Dispose();
            }

            PingSuccess = success;

            try
            {
                //if server has connected
                if (success)
                {
                    EthernetClient client1 = new(address, PortNumber, 2000, 2000, false);

                    client1.Open();


                    LastCommand = "*IDN?";
                    LastReply = client1.Query(LastCommand);
                    // Results are reset before matching, so a reply that matches nothing cannot
                    // leave an earlier instrument's settings in place; FoundType stays None and
                    // both names read "None".
                    foundInstSetings = null;
                    FoundType = InstrumentType.None;


                    FoundName = "None";
                    FoundFullname = "None";

                    // This is a substring match in list order: if the IdnKeys of two known types
                    // both occur in the reply, the one earlier in KnownInstrumentTypes is chosen,
                    // and FoundFullname takes the whole reply text.
                    foreach (GenericInstrument inst in mainModel.KnownInstrumentTypes)
                    {
                        if (lastReply.Contains(inst.IdnKey))
                        {
                            foundInstSetings = inst;
                            FoundType = inst.Type;
                            FoundName = inst.Name;
                            FoundFullname = LastReply;
                            break;
                        }
                    }



                    client1.Close();
                }
                else
                {
                    foundInstSetings = null;
                    FoundType = InstrumentType.None;
                    FoundName = "";
                }
            }
            catch (Exception ex)
            {

                // The message is added to the main window's dialog collection; PingSuccess keeps
                // the value already set from the ping.
                MessageBoxViewModel mbvm1 = new("Comms error:" +
                    "\n   " + ex.Message + "\nCheck the port number", "Ping Error")
                {
                    Buttons = MessageBoxButton.OK,
                    Image = MessageBoxImage.Error

                };
                mbvm1.Show(MainWindowViewModel.Instance.Dialogs);
                return;
            }
        }

        /// <summary>
        /// Mirrors the guard in PingExecute for each mode but also rejects an empty AddressText;
        /// for example, IP mode with only a host name filled in gives false.
        /// </summary>
        bool CanPingExecute()
        {
            if ((IsIpAddressMode && !string.IsNullOrEmpty(AddressText))
                || (!IsIpAddressMode && !string.IsNullOrEmpty(HostName)))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Registers whatever the last identification left in the found fields, taking the address
        /// from the current mode; CanUseDeviceExecute allows this only when FoundType is not None.
        /// </summary>
        public void UseDeviceExecute()
        {
            string address;
            if (IsIpAddressMode)
            {
                address = AddressText;
            }
            else
            {
                address = HostName;
            }

            mainModel.AddNetworkDevice(address, PortNumber, foundInstSetings, FoundType, FoundName, FoundFullname);

            // PortNames reads straight through to the model's ComPortsAll, so raising this change
            // lets bound lists show the newly added device.
            RaisePropertyChanged(nameof(PortNames));
        }
        bool CanUseDeviceExecute()
        {
            return FoundType != InstrumentType.None;
        }


        /// <summary>
        /// Every FoundType, None included, falls through to ConnectBaseInst; nothing happens when
        /// no instrument control is selected.
        /// </summary>
        public void ConnectExecute()
        {
            if (SelectedInst != null)
            {

                UIServices.SetBusyState();

                switch (FoundType)
                {
                    case InstrumentType.None:
                    default:
                        ConnectBaseInst();
                        break;
                }
            }
        }
        bool CanConnectExecute()
        {
            return true;
        }
        /// <summary>
        /// Copies the identification results into the selected view's SMU model and only then
        /// connects it to SelectedPort, the chosen COM port name, not the network address; no port
        /// chosen connects nothing. Without a ping the chosen port is identified here, as the port
        /// list does, and a port that names no known instrument connects nothing. SelectedInst must
        /// be a FrameworkElement whose DataContext is an SMUViewModel, otherwise a cast gives null
        /// and the access throws.
        /// </summary>
        void ConnectBaseInst()
        {
            PortInterfaceBase port = new() { PortName = SelectedPort, PortType = PortType.USB, InstSetings = foundInstSetings, InstName = FoundName, InstFullname = FoundFullname, InstType = FoundType };
            if (foundInstSetings == null && (string.IsNullOrEmpty(SelectedPort) || !mainModel.IdentifyPort(port)))
            {
                return;
            }
            ((SelectedInst as FrameworkElement).DataContext as SMUViewModel).SMUModel.InstrumentSettings = port.InstSetings;
            ((SelectedInst as FrameworkElement).DataContext as SMUViewModel).SMUModel.Port = SelectedPort;
            ((SelectedInst as FrameworkElement).DataContext as SMUViewModel).SMUModel.Name = port.InstName;
            ((SelectedInst as FrameworkElement).DataContext as SMUViewModel).SMUModel.Fullname = port.InstFullname;
            ((SelectedInst as FrameworkElement).DataContext as SMUViewModel).SMUModel.Type = port.InstType;
            ((SelectedInst as FrameworkElement).DataContext as SMUViewModel).Connect(SelectedPort ?? "");
        }



        /// <summary>
        /// Forwards to the selected control's SMU view model with true; as in ConnectBaseInst, the
        /// control's DataContext must be an SMUViewModel.
        /// </summary>
        public void DisConnectExecute()
        {
            if (SelectedInst != null)
            {
                ((SelectedInst as FrameworkElement).DataContext as SMUViewModel).DisconnectExecute(true);
            }
        }

        bool CanDisConnectExecute() { return true; }


        /// <summary>
        /// Closes through the caller's OnCloseRequest handler if one was supplied, otherwise
        /// through Close, which raises DialogClosing; RequestClose follows the same rule.
        /// </summary>
        private void CancelExecute()
        {
            if (OnCloseRequest != null)
            {
                this.OnCloseRequest(this);
            }
            else
            {
                this.Close();
            }
        }
        private bool CanCancelExecute() => true;


        public ConfigureConnectionViewModel(SMUDataViewModel smuDataViewModel) : this(TopLevelModel.Instance, smuDataViewModel)
        {
        }
        public ConfigureConnectionViewModel(TopLevelModel pMainModel, SMUDataViewModel smuDataViewModel)
        {
            this.mainModel = pMainModel;

            this.comPorts = new ObservableCollection<string>();

            // The serial port names are read once here, so ports that appear later are not listed
            // until a new dialog is created.
            foreach (string c in SerialPort.GetPortNames())
            {
                this.comPorts.Add(c);
            }

            this.instrumentUserControls = new ObservableCollection<ObservableObject>();
            // The SMU panels' own view models are listed, so opening the dialog leaves their
            // connections alone; any other model instrument gets one built over the shared data
            // view-model.
            foreach (SMUModel inst in mainModel.Instruments)
            {
                // Matching is by model reference against the main window's SMU1 and then SMU2; a
                // new SMUViewModel over smuDataViewModel is created only when neither wraps inst.
                SMUViewModel vmt = new[] { MainWindowViewModel.Instance.SMU1, MainWindowViewModel.Instance.SMU2 }.FirstOrDefault(panel => panel.SMUModel == inst) ?? new(inst, smuDataViewModel);
                this.instrumentUserControls.Add(vmt);
            }
            // This writes the field directly, so construction raises no change notification and no
            // busy state.
            selectedIndex = 0;
        }

        public void Close()
        {
            this.DialogClosing?.Invoke(this, new EventArgs());
        }

        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        public virtual void RequestClose()
        {
            if (this.OnCloseRequest != null)
            {
                this.OnCloseRequest(this);
            }
            else
            {
                this.Close();
            }
        }


        public event EventHandler DialogClosing;
    }
    /// <summary>
    /// Minimal dialog view model that lists the top-level model's ports and closes on cancel by the
    /// same rule as the connection dialog.
    /// </summary>
    class ConnectedInstrumentsViewModel : ObservableObject, IUserDialogViewModel
    {

        private TopLevelModel mainModel;


        public RelayCommand CancelCommand { get { return new RelayCommand(p => CancelExecute(), p => CanCancelExecute()); } }


        // Dialog control properties
        public Action<ConnectedInstrumentsViewModel> OnCloseRequest { get; set; }
        public PortInterfaceBase Port { get; set; }
        public ObservableCollection<PortInterfaceBase> PortNames { get => mainModel.ComPortsAll; }


        private void CancelExecute()
        {
            if (OnCloseRequest != null)
            {
                this.OnCloseRequest(this);
            }
            else
            {
                this.Close();
            }
        }
        private bool CanCancelExecute() => true;
        public ConnectedInstrumentsViewModel() : this(TopLevelModel.Instance) { }
        public ConnectedInstrumentsViewModel(TopLevelModel pMainModel)
        {
            this.mainModel = pMainModel;
        }

        public void Close()
        {
            this.DialogClosing?.Invoke(this, new EventArgs());
        }

        public void Show(IList<IDialogViewModel> collection)
        {
            collection.Add(this);
        }

        public bool IsModal { get; private set; }

        public virtual void RequestClose()
        {
            if (this.OnCloseRequest != null)
            {
                this.OnCloseRequest(this);
            }
            else
            {
                this.Close();
            }
        }


        public event EventHandler DialogClosing;
    }
}
