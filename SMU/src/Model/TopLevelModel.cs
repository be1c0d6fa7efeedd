using Instrument;
using MvvmHelper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace SMU.Model
{
    /// <summary>
    /// The program's single top-level model: the known instrument types (read from the instrument
    /// description file), the SMUs, the connected ones, and the port list. Serial ports are
    /// watched every PortWatchInterval_ms; a new one is asked "*IDN?" and, if the reply holds a
    /// known IdnKey, marked with that instrument. A changed port list raises "FlagPortsUpdated";
    /// a network device given again with new details raises "ConfigUpdated".
    /// </summary>
    public class TopLevelModel : ObservableObject
    {
        public const int PortWatchInterval_ms = 2000;
        public const int IdentifyTimeout_ms = 1000;

        private static readonly object instanceLock = new object();
        private static TopLevelModel instance;

        private readonly SynchronizationContext context;
        private readonly object portsLock = new object();
        private readonly Timer portWatch;
        private int portWatchBusy;
        private List<string> knownSerialPorts = new List<string>();
        private ObservableCollection<PortInterfaceBase> comPortsAll;

        /// <summary>
        /// Made on first use, which in the program is on the UI thread: port list changes found by
        /// the watch are then applied on that thread.
        /// </summary>
        public static TopLevelModel Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new TopLevelModel();
                    }
                    return instance;
                }
            }
        }

        private TopLevelModel()
        {
            context = SynchronizationContext.Current;
            KnownInstrumentTypes = LoadInstrumentTypes(SMUConstants.InstrumentTypes);
            Instruments = new ObservableCollection<SMUModel>();
            ConnectedInstruments = new ObservableCollection<SMUModel>();
            comPortsAll = new ObservableCollection<PortInterfaceBase>();
            portWatch = new Timer(p => WatchSerialPorts(), null, 0, PortWatchInterval_ms);
        }

        public ObservableCollection<GenericInstrument> KnownInstrumentTypes { get; }

        /// <summary>
        /// The SMUs the program shows.
        /// </summary>
        public ObservableCollection<SMUModel> Instruments { get; }

        /// <summary>
        /// Each SMUModel adds itself on connecting and removes itself on disconnecting.
        /// </summary>
        public ObservableCollection<SMUModel> ConnectedInstruments { get; }

        /// <summary>
        /// Serial ports and the network devices added by AddNetworkDevice.
        /// </summary>
        public ObservableCollection<PortInterfaceBase> ComPortsAll
        {
            get => comPortsAll;
            set
            {
                comPortsAll = value;
                RaisePropertyChanged("FlagPortsUpdated");
            }
        }

        /// <summary>
        /// Reads the XML list of GenericInstrument and unescapes its strings once. When the named
        /// file is missing, the copy shipped beside the program is read.
        /// </summary>
        private static ObservableCollection<GenericInstrument> LoadInstrumentTypes(string fileName)
        {
            if (!File.Exists(fileName))
            {
                string shipped = Path.Combine(AppContext.BaseDirectory, fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1));
                if (File.Exists(shipped))
                {
                    fileName = shipped;
                }
            }
            List<GenericInstrument> list;
            XmlSerializer serializer = new XmlSerializer(typeof(List<GenericInstrument>));
            using (FileStream stream = File.OpenRead(fileName))
            {
                list = (List<GenericInstrument>)serializer.Deserialize(stream);
            }
            foreach (GenericInstrument instrument in list)
            {
                instrument.UnEscapeStrings();
            }
            return new ObservableCollection<GenericInstrument>(list);
        }

        /// <summary>
        /// The first known instrument whose IdnKey occurs in the *IDN? reply (ordinal,
        /// case-sensitive), or null.
        /// </summary>
        public GenericInstrument FindInstrumentType(string idn)
        {
            if (idn == null)
            {
                return null;
            }
            return KnownInstrumentTypes.FirstOrDefault(i => idn.Contains(i.IdnKey));
        }

        /// <summary>
        /// Asks the instrument on the port "*IDN?" and, when the reply names a known instrument,
        /// fills the port's instrument fields. A port that does not answer, or answers with no
        /// known IdnKey, keeps InstType None and cannot be connected to.
        /// </summary>
        public bool IdentifyPort(PortInterfaceBase port)
        {
            IComsClient client;
            if (port.PortType == PortType.Ethernet)
            {
                client = ComsClient.GetNetConnection(port.PortName, ((EthernetPortInterface)port).PortNumber, IdentifyTimeout_ms, IdentifyTimeout_ms, false);
            }
            else
            {
                client = ComsClient.GetConnection(port.PortName, IdentifyTimeout_ms, IdentifyTimeout_ms);
            }
            try
            {
                client.Open();
                string idn = client.Query("*IDN?");
                GenericInstrument instrument = FindInstrumentType(idn);
                if (instrument == null)
                {
                    return false;
                }
                port.InstSetings = instrument;
                port.InstType = instrument.Type;
                port.InstName = instrument.Name;
                port.InstFullname = idn;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (client.IsOpen)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Lists a network instrument found by address and TCP port. The same address and port
        /// given again updates that entry instead.
        /// </summary>
        public void AddNetworkDevice(string address, int port, GenericInstrument settings, InstrumentType type, string name, string fullname)
        {
            bool added = false;
            lock (portsLock)
            {
                EthernetPortInterface device = comPortsAll.OfType<EthernetPortInterface>().FirstOrDefault(p => p.PortName == address && p.PortNumber == port);
                if (device == null)
                {
                    device = new EthernetPortInterface() { PortName = address, PortNumber = port };
                    comPortsAll.Add(device);
                    added = true;
                }
                device.InstSetings = settings;
                device.InstType = type;
                device.InstName = name;
                device.InstFullname = fullname;
            }
            RaisePropertyChanged(added ? "FlagPortsUpdated" : "ConfigUpdated");
        }

        /// <summary>
        /// Runs on the timer; a pass still busy identifying ports makes the next one skip.
        /// </summary>
        private void WatchSerialPorts()
        {
            if (Interlocked.Exchange(ref portWatchBusy, 1) == 1)
            {
                return;
            }
            try
            {
                List<string> names = SerialPort.GetPortNames().ToList();
                List<string> gone = knownSerialPorts.Except(names).ToList();
                List<PortInterfaceBase> found = new List<PortInterfaceBase>();
                foreach (string name in names.Except(knownSerialPorts))
                {
                    PortInterfaceBase port = new PortInterfaceBase() { PortName = name, PortType = PortType.USB };
                    IdentifyPort(port);
                    found.Add(port);
                }
                knownSerialPorts = names;
                if (gone.Count > 0 || found.Count > 0)
                {
                    OnContext(() => UpdateSerialPorts(gone, found));
                }
            }
            catch (Exception)
            {
                // A failed look at the ports is tried again on the next pass.
            }
            finally
            {
                Interlocked.Exchange(ref portWatchBusy, 0);
            }
        }

        /// <summary>
        /// A port still held by an SMU stays listed after it goes; a port already listed is not
        /// added twice.
        /// </summary>
        private void UpdateSerialPorts(List<string> gone, List<PortInterfaceBase> found)
        {
            lock (portsLock)
            {
                foreach (PortInterfaceBase port in comPortsAll.Where(p => p.PortType == PortType.USB && gone.Contains(p.PortName) && !p.IsConnected).ToList())
                {
                    comPortsAll.Remove(port);
                }
                foreach (PortInterfaceBase port in found)
                {
                    if (!comPortsAll.Any(p => p.PortType == PortType.USB && p.PortName == port.PortName))
                    {
                        comPortsAll.Add(port);
                    }
                }
            }
            RaisePropertyChanged("FlagPortsUpdated");
        }

        private void OnContext(Action action)
        {
            if (context != null)
            {
                context.Post(p => action(), null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// The display names ("SV Mode" ... "MHR Mode"), with "Sequence" last when asked for.
        /// </summary>
        public ObservableCollection<string> GetModesList(bool withSequence)
        {
            return new ObservableCollection<string>(GetModesEnumList(withSequence).Select(m => m.GetStringValue()));
        }

        public ObservableCollection<CHNL_MODE> GetModesEnumList(bool withSequence)
        {
            ObservableCollection<CHNL_MODE> modes = new ObservableCollection<CHNL_MODE>();
            foreach (CHNL_MODE mode in Enum.GetValues(typeof(CHNL_MODE)))
            {
                if (mode == CHNL_MODE.NONE || (mode == CHNL_MODE.SEQUENCE && !withSequence))
                {
                    continue;
                }
                modes.Add(mode);
            }
            return modes;
        }

        /// <summary>
        /// The modes keyed by the text the instrument's mode query answers (ModeReturned, for
        /// example "SOURCEVOLT"); Sequence, which has none, by its display name.
        /// </summary>
        public Dictionary<string, CHNL_MODE> GetModesDictionary(bool withSequence)
        {
            Dictionary<string, CHNL_MODE> modes = new Dictionary<string, CHNL_MODE>();
            foreach (CHNL_MODE mode in GetModesEnumList(withSequence))
            {
                string key = Helpers.GetModeReturned(mode);
                modes.Add(key != "" ? key : mode.GetStringValue(), mode);
            }
            return modes;
        }
    }
}
