/*
 * Models one connected source-measure instrument as an observable object. It holds the
 * instrument's identity, port settings and one Channel per configured channel, and it talks to the
 * device through an IComsClient using text commands and binary blocks. SetPortAndConnect opens the
 * client, reads *IDN? into Fullname and, unless told otherwise, queries each channel's state
 * through CheckInstrument. Connect then starts a background PollLoop that reads measurements,
 * status registers, buffer info and the error queue, taking at least 500 ms per pass. Exchanges
 * are serialised through comsLock: methods ending in NoLock expect the caller to hold it, while
 * the Locked and public wrappers take it themselves.
 */
using Instrument;
using Microsoft.Win32;
using MvvmHelper;
using SMU.Model.Sequence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Utility;

namespace SMU.Model
{
	/// <summary>
	/// Channel-level accessors take 1-based channel numbers and read Channels[chanNum - 1]. The
	/// Get* members return cached channel values. The Query* members ask the instrument and store
	/// the reply on the channel.
	/// </summary>
	public class SMUModel : ObservableObject
	{
		private InstrumentType instType;

		private string instName;

		private string instFullname;

		private string firmware;

		/// <summary>
		/// Command templates and lookups for the selected instrument type. It is replaced through
		/// InstrumentSettings or SetInstrument, and both of those rebuild Channels when the channel
		/// count changes.
		/// </summary>
		private GenericInstrument instSetings;

		private ObservableCollection<GenericInstrument> allInstrumentSettings;

		private int id;

		private bool isRunning;

		private bool cmdExecutionError;

		private bool cmdError;

		/// <summary>
		/// Null until SetPortAndConnect and again after DoDisconnect; while it is null,
		/// IsConnected, Port and PortNumber fall back to stored fields.
		/// </summary>
		private IComsClient comsClient;

		/// <summary>
		/// Trimmed reply of the last mode query, starting as "None"; it keys both the top-level
		/// modes dictionary and InstrumentSettings.GetLookup.
		/// </summary>
		private string modeName;

		private string liveMode;

		private string port;

		private int portNumber;

		private int bufferCount;

		private PortType portType;

		private IManualSetupMode mode;

		private ChannelNumber selectedChannel;

		private ObservableCollection<Channel> channels;

		/// <summary>
		/// Thread running PollLoop, created by Connect; the loop ends once runningFlag is false.
		/// </summary>
		protected Thread _pollLoop;

		/// <summary>
		/// Transcript of traffic, with "--&gt; " marking sent lines and "&lt;-- " marking received
		/// ones, created with Limit set to 10000.
		/// </summary>
		protected FixedSizeConcurrentQueue<string> _messagesInDebug = new FixedSizeConcurrentQueue<string>
		{
			Limit = 10000
		};

		/// <summary>
		/// User-facing status and error messages added through AddMessageToESR, created with the
		/// same limit of 10000.
		/// </summary>
		protected FixedSizeConcurrentQueue<string> _messagesESR = new FixedSizeConcurrentQueue<string>
		{
			Limit = 10000
		};

		/// <summary>
		/// Keeps PollLoop going. It is cleared by Disconnect and DoDisconnect, and by socket
		/// handling when no client exists.
		/// </summary>
		private bool runningFlag;

		private bool commsError;

		/// <summary>
		/// Last numeric *ESR? reply; while it is nonzero, ESRUpdateNoLock drains the error queue.
		/// </summary>
		private int errorStatus;

		private string serialNumber = "";

		private string model = "None";

		private bool showMessages = true;

		/// <summary>
		/// Serialises every exchange on the client so that queries from the poll thread and
		/// commands from callers do not interleave on the wire.
		/// </summary>
		protected readonly object comsLock = new object();

		[XmlIgnore]
		public bool ShowMessages
		{
			get
			{
				return showMessages;
			}
			set
			{
				showMessages = value;
			}
		}

		[XmlIgnore]
		public bool ValidationRequired { get; set; }

		/// <summary>
		/// Set by BufferStatus to whether the instrument reports any buffered points.
		/// </summary>
		[XmlIgnore]
		public bool DataWaiting { get; private set; }

		/// <summary>
		/// True only while a client exists and reports itself open.
		/// </summary>
		[XmlIgnore]
		public bool IsConnected
		{
			get
			{
				if (comsClient != null)
				{
					return comsClient.IsOpen;
				}
				return false;
			}
		}

		[XmlIgnore]
		public IComsClient COMSClient => comsClient;

		public string InstName
		{
			get
			{
				return instName;
			}
			set
			{
				instName = value;
				RaisePropertyChanged("InstName");
			}
		}

		public string InstFullname
		{
			get
			{
				return instFullname;
			}
			set
			{
				instFullname = value;
				// Parses an *IDN?-style comma list. With at least four fields, field 1 becomes the
				// model, field 2 the serial number and field 3 the firmware; for example
				// "Make,M1,42,1.0" gives model M1, serial 42 and firmware 1.0. With fewer fields
				// those three keep their old values.
				string[] fields = value.Split(',');
				if (fields.Length >= 4)
				{
					model = fields[1];
					serialNumber = fields[2];
					firmware = fields[3];
				}
			}
		}

		[XmlIgnore]
		public string SerialNumber
		{
			get
			{
				return serialNumber;
			}
			set
            {
                serialNumber = value;
			}
		}

		[XmlIgnore]
		public string Firmware
		{
			get
			{
				return firmware;
			}
			set
			{
				firmware = value;
			}
		}

		[XmlIgnore]
		public string Model
		{
			get
			{
				return model;
			}
			set
			{
				model = value;
			}
		}

		/// <summary>
		/// The setter moves the PropertyChanged subscription from the old mode to the new one, so
		/// mode changes are re-raised from this model under the same name. It then hands the mode
		/// the current InstrumentSettings. The new value must not be null, because SetInstrument is
		/// called on it.
		/// </summary>
		[XmlIgnore]
		public IManualSetupMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				if (mode != value)
				{
					if (mode != null)
					{
						mode.PropertyChanged -= Mode_PropertyChanged;
					}
					mode = value;
					mode.SetInstrument(InstrumentSettings);
					mode.PropertyChanged += Mode_PropertyChanged;
					RaisePropertyChanged("Mode");
				}
			}
		}

		/// <summary>
		/// Alias of InstName; a changed value raises notifications for both InstName and Name.
		/// </summary>
		public string Name
		{
			get
			{
				return InstName;
			}
			set
			{
				if (InstName != value)
				{
					InstName = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		private int selectedPortIndex = -1;

		[XmlIgnore]
		public int SelectedPortIndex
		{
			get
			{
				return selectedPortIndex;
			}
			set
			{
				if (selectedPortIndex != value)
				{
					selectedPortIndex = value;
					RaisePropertyChanged("SelectedPortIndex");
				}
			}
		}

		[XmlIgnore]
		public string LiveMode
		{
			get
			{
				return liveMode;
			}
			set
			{
				liveMode = value;
				RaisePropertyChanged("LiveMode");
			}
		}

		/// <summary>
		/// Alias of InstFullname that notifies only on change; assigning it also re-parses the
		/// model, serial number and firmware.
		/// </summary>
		public string Fullname
		{
			get
			{
				return InstFullname;
			}
			set
			{
				if (InstFullname != value)
				{
					InstFullname = value;
					RaisePropertyChanged("Fullname");
				}
			}
		}

		/// <summary>
		/// While a client exists, the client's port name is returned and writes are ignored. The
		/// stored port is used only before connecting or after DoDisconnect.
		/// </summary>
		public string Port
		{
			get
			{
				if (comsClient != null)
				{
					return comsClient.PortName;
				}
				return port;
			}
			set
			{
				if (comsClient == null)
				{
					port = value;
					RaisePropertyChanged("Port");
				}
			}
		}

		/// <summary>
		/// Only a client whose exact type is EthernetClient is consulted. The getter reads that
		/// client's port number, and the setter changes it only while the client is closed;
		/// otherwise the write is dropped with no notification. Without such a client the value is
		/// simply stored.
		/// </summary>
		public int PortNumber
		{
			get
			{
				if (comsClient != null && comsClient.GetType() == typeof(EthernetClient))
				{
					return ((EthernetClient)comsClient).PortNumber;
				}
				return portNumber;
			}
			set
			{
				if (comsClient != null && comsClient.GetType() == typeof(EthernetClient))
				{
					EthernetClient ethernetClient = (EthernetClient)comsClient;
					if (!ethernetClient.IsOpen)
					{
						ethernetClient.PortNumber = value;
						portNumber = value;
						RaisePropertyChanged("PortNumber");
					}
				}
				else
				{
					portNumber = value;
					RaisePropertyChanged("PortNumber");
				}
			}
		}

		public PortType PortType
		{
			get
			{
				return portType;
			}
			set
			{
				if (portType != value)
				{
					portType = value;
					RaisePropertyChanged("PortType");
				}
			}
		}

		public InstrumentType Type
		{
			get
			{
				return instType;
			}
			set
			{
				if (instType != value)
				{
					// InstTypeColor depends on the type, so its notification is raised together
					// with this one.
					instType = value;
					RaisePropertyChanged("Type");
					RaisePropertyChanged("InstTypeColor");
				}
			}
		}

		/// <summary>
		/// The brush is chosen by type: None gets a brush converted from the "#ff303030" string,
		/// created anew on each read; HCPS gets yellow, HVPSMini purple, and any other type black.
		/// </summary>
		[XmlIgnore]
		public SolidColorBrush InstTypeColor
		{
			get
			{
				switch (instType)
				{
				case InstrumentType.None:
					return (SolidColorBrush)new BrushConverter().ConvertFrom("#ff303030");
				case InstrumentType.HCPS:
					return Brushes.Yellow;
				case InstrumentType.HVPSMini:
					return Brushes.Purple;
				default:
					return Brushes.Black;
				}
			}
		}

		/// <summary>
		/// The setter copies Type from the new settings and rebuilds channels through
		/// UpdateInstrument when the count differs, then re-targets Mode if one is set. The value
		/// must not be null, because value.Type is read first.
		/// </summary>
		[XmlIgnore]
		public GenericInstrument InstrumentSettings
		{
			get
			{
				return instSetings;
			}
			set
			{
				if (instSetings != value)
				{
					instSetings = value;
					Type = value.Type;
					UpdateInstrument();
					Mode?.SetInstrument(instSetings);
					RaisePropertyChanged("InstrumentSettings");
				}
			}
		}

		[XmlIgnore]
		public ObservableCollection<GenericInstrument> AllInstrumentSettings
		{
			get
			{
				return allInstrumentSettings;
			}
			set
			{
				if (allInstrumentSettings != value)
				{
					allInstrumentSettings = value;
					RaisePropertyChanged("AllInstrumentSettings");
				}
			}
		}

		/// <summary>
		/// A change raises UpdateSelected through ForceUpdate rather than a notification under its
		/// own name.
		/// </summary>
		[XmlIgnore]
		public ChannelNumber SelectedChannel
		{
			get
			{
				return selectedChannel;
			}
			set
			{
				if (selectedChannel != value)
				{
					selectedChannel = value;
					ForceUpdate();
				}
			}
		}

		public ObservableCollection<Channel> Channels
		{
			get
			{
				return channels;
			}
			set
			{
				channels = value;
			}
		}

		[XmlIgnore]
		public bool NewStepFlag { get; set; }

		[XmlIgnore]
		public FixedSizeConcurrentQueue<string> MessagesInDebug
		{
			get
			{
				return _messagesInDebug;
			}
			set
			{
				_messagesInDebug = value;
			}
		}

		[XmlIgnore]
		public FixedSizeConcurrentQueue<string> MessagesESR
		{
			get
			{
				return _messagesESR;
			}
			set
			{
				_messagesESR = value;
			}
		}

		[XmlIgnore]
		public double MaxSequenceDuration { get; private set; }

		/// <summary>
		/// Tick, CheckState and UpdateSelected always return false, so only the raised notification
		/// carries information. PollLoop raises Tick on every pass, and CheckState at most every
		/// two seconds or whenever a protection trip is seen.
		/// </summary>
		[XmlIgnore]
		public bool Tick => false;

		[XmlIgnore]
		public bool CheckState => false;

		/// <summary>
		/// True when bit 0x400 of the operation condition register is set; QueryIsSequence and
		/// GetStatusOperation update it.
		/// </summary>
		[XmlIgnore]
		public bool Sequence { get; private set; }

		[XmlIgnore]
		public bool UpdateSelected => false;

		/// <summary>
		/// Stores the last *ESR? number without raising a change notification.
		/// </summary>
		[XmlIgnore]
		public int ErrorStatus
		{
			get
			{
				return errorStatus;
			}
			set
			{
				if (errorStatus != value)
				{
					errorStatus = value;
				}
			}
		}

		[XmlIgnore]
		public bool CmdExecutionError
		{
			get
			{
				return cmdExecutionError;
			}
			set
			{
				cmdExecutionError = value;
				RaisePropertyChanged("CmdExecutionError");
			}
		}

		[XmlIgnore]
		public bool CmdError
		{
			get
			{
				return cmdError;
			}
			set
			{
				cmdError = value;
				RaisePropertyChanged("CmdError");
			}
		}

		public int Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		/// <summary>
		/// GetStatusOperation is the only writer. The private setter logs before and after each
		/// step and notifies only when the value changes.
		/// </summary>
		[XmlIgnore]
		public bool IsRunning
		{
			get
			{
				return isRunning;
			}
			private set
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "IsRunning", $"Set:{IsRunning}");
				if (isRunning != value)
				{
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "IsRunning", "Before isRunning = value");
					isRunning = value;
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "IsRunning", "Before RaisePropertyChanged(nameof(IsRunning))");
					RaisePropertyChanged("IsRunning");
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "IsRunning", $"Set Complete:{IsRunning}");
				}
			}
		}

		[XmlIgnore]
		internal bool RunningFlag => runningFlag;

		/// <summary>
		/// Read straight from the client, so it needs a connection.
		/// </summary>
		[XmlIgnore]
		public int DataPointCount => comsClient.DataPointCount;

		/// <summary>
		/// Written by BufferStatus from the buffer info reply, with a notification on every write.
		/// </summary>
		[XmlIgnore]
		public int BufferCount
		{
			get
			{
				return bufferCount;
			}
			private set
			{
				bufferCount = value;
				RaisePropertyChanged("BufferCount");
			}
		}

		[XmlIgnore]
		public bool CommsError
		{
			get
			{
				return commsError;
			}
			set
			{
				if (commsError != value)
				{
					commsError = value;
					RaisePropertyChanged("CommsError");
				}
			}
		}

		/// <summary>
		/// Starts with an empty channel collection. Item_CollectionChanged subscribes each channel
		/// added later. The collection's own PropertyChanged is also routed to
		/// Channel_PropertyChanged, which ignores it because the sender is not a Channel.
		/// </summary>
		public SMUModel()
		{
			Channels = new ObservableCollection<Channel>();
			((INotifyPropertyChanged)Channels).PropertyChanged += Channel_PropertyChanged;
			Channels.CollectionChanged += Item_CollectionChanged;
			modeName = "None";
			Model = "None";
			SerialNumber = "";
			DataWaiting = false;
			CommsError = false;
		}

		/// <summary>
		/// Channels and its CollectionChanged handler must exist before InstrumentSettings is
		/// assigned: that assignment adds the channels through UpdateInstrument, and the handler is
		/// what subscribes to each one. The first entry of settings is selected, so settings must
		/// hold at least one item.
		/// </summary>
		public SMUModel(ObservableCollection<GenericInstrument> settings)
		{
			Channels = new ObservableCollection<Channel>();
			Channels.CollectionChanged += Item_CollectionChanged;
			modeName = "None";
			AllInstrumentSettings = settings;
			InstrumentSettings = settings[0];
			Model = "None";
			SerialNumber = "";
			DataWaiting = false;
			CommsError = false;
		}

		/// <summary>
		/// Re-raises each property change of the mode under the same name from this model.
		/// </summary>
		private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(e.PropertyName);
		}

		public event EventHandler NewData;

		internal void RaiseNewDataEvent()
		{
			this.NewData?.Invoke(this, new EventArgs());
		}

		public event EventHandler IsValidChanged;

		internal void RaiseIsValidChangedEvent()
		{
			this.IsValidChanged?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Keeps per-channel subscriptions in step with the collection: added items are subscribed
		/// and removed items are unsubscribed.
		/// </summary>
		private void Item_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (INotifyPropertyChanged newItem in e.NewItems)
				{
					newItem.PropertyChanged += Channel_PropertyChanged;
				}
			}
			if (e.OldItems != null)
			{
				foreach (INotifyPropertyChanged oldItem in e.OldItems)
				{
					oldItem.PropertyChanged -= Channel_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// Turns channel flag changes into ESR messages and one UpdateSelected notification. A
		/// message is added only when a flag turns on. IsHV is the exception: it logs both HV and
		/// LV and does not raise UpdateSelected. IsOverloadOhms raises UpdateSelected without a
		/// message, and unknown property names do nothing.
		/// </summary>
		private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Exact type comparison, so the collection itself and any subclass of Channel are
			// ignored.
			if (sender.GetType() != typeof(Channel))
			{
				return;
			}
			Channel channel = (Channel)sender;
			bool updateSelected = false;
			switch (e.PropertyName)
			{
			case "IsCVChanged":
				if (channel.IsCV)
				{
					AddMessageToESR("Entered CV mode.");
				}
				updateSelected = true;
				break;
			case "IsCLVChanged":
				if (channel.IsCLV)
				{
					AddMessageToESR("Entered CLV mode.");
				}
				updateSelected = true;
				break;
			case "IsLVTripChanged":
				if (channel.IsLVTrip)
				{
					AddMessageToESR("LVTRIP trip detected.");
				}
				updateSelected = true;
				break;
			case "IsCCChanged":
				if (channel.IsCC)
				{
					AddMessageToESR("Entered CC mode.");
				}
				updateSelected = true;
				break;
			case "IsOVPChanged":
				if (channel.IsOVP)
				{
					AddMessageToESR("OVP trip detected.");
				}
				updateSelected = true;
				break;
			case "IsOCPChanged":
				if (channel.IsOCP)
				{
					AddMessageToESR("OCP trip detected.");
				}
				updateSelected = true;
				break;
			case "IsOPPChanged":
				if (channel.IsOPP)
				{
					AddMessageToESR("OPP trip detected.");
				}
				updateSelected = true;
				break;
			case "IsOTPChanged":
				if (channel.IsOTP)
				{
					AddMessageToESR("OTP trip detected.");
				}
				updateSelected = true;
				break;
			case "IsHWTripChanged":
				if (channel.IsHWTrip)
				{
					AddMessageToESR("HW trip detected.");
				}
				updateSelected = true;
				break;
			case "IsVDropOutChanged":
				if (channel.IsVDropOut)
				{
					AddMessageToESR("V Dropout active.");
				}
				updateSelected = true;
				break;
			case "IsPowerFlexChanged":
				if (channel.IsPowerFlex)
				{
					AddMessageToESR("PFX limit active.");
				}
				updateSelected = true;
				break;
			case "IsOverloadOhmsChanged":
				updateSelected = true;
				break;
			case "IsHVChanged":
				if (channel.IsHV)
				{
					AddMessageToESR("Entered HV mode.");
				}
				else
				{
					AddMessageToESR("Entered LV mode.");
				}
				break;
			}
			if (updateSelected)
			{
				RaisePropertyChanged("UpdateSelected");
			}
		}

		/// <summary>
		/// Works like the InstrumentSettings setter but returns the text from Mode.SetInstrument.
		/// It returns an empty string when there is no mode or the settings are unchanged.
		/// </summary>
		public string SetInstrument(GenericInstrument settings)
		{
			string text = "";
			if (instSetings != settings)
			{
				instSetings = settings;
				Type = settings.Type;
				UpdateInstrument();
				if (Mode != null)
				{
					text = Mode.SetInstrument(instSetings);
				}
				RaisePropertyChanged("InstrumentSettings");
			}
			return text;
		}

		/// <summary>
		/// Sends the settings' ModeQueryCommand and stores the trimmed reply in modeName. The reply
		/// is then mapped through the top-level modes dictionary to the channel's LiveMode. A reply
		/// missing from the dictionary throws KeyNotFoundException, which reaches the general
		/// handler and sets CommsError.
		/// </summary>
		public void QueryLiveMode(int chanNum)
		{
			try
			{
				string command = InstrumentSettings.ModeQueryCommand + "\n";
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryLiveMode", "Tx " + command);
				modeName = SendQueryLocked(command).Trim();
				Dictionary<string, CHNL_MODE> modesDictionary = TopLevelModel.Instance.GetModesDictionary(true);
				Channels[chanNum - 1].LiveMode = modesDictionary[modeName];
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "QueryLiveMode");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryLiveMode", "General Exception: " + ex2.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// Sends nothing to the instrument; it picks the lookup for the given mode name from the
		/// settings.
		/// </summary>
		public void QueryLookup(string mode, int chanNum)
		{
			Channels[chanNum - 1].LookUp = InstrumentSettings.GetLookup(mode);
		}

		/// <summary>
		/// Rebuilds Channels only when the count differs from the settings' NumChannels. New
		/// channels are numbered from 1 and share one lookup chosen by the current modeName. An
		/// equal count keeps the existing channels and their lookups.
		/// </summary>
		public void UpdateInstrument()
		{
			if (Channels.Count != InstrumentSettings.NumChannels)
			{
				Channels.Clear();
				LookUp lookup = InstrumentSettings.GetLookup(modeName);
				for (int i = 1; i <= InstrumentSettings.NumChannels; i++)
				{
					Channel channel = new Channel(i, lookup);
					channels.Add(channel);
				}
				// Clear and Add already raise collection events; this adds the UpdateSelected
				// signal.
				ForceUpdate();
			}
		}

		internal void ForceUpdate()
		{
			RaisePropertyChanged("UpdateSelected");
		}

		/// <summary>
		/// The channel number is not used, because connection state belongs to the whole
		/// instrument.
		/// </summary>
		public bool IsBadConnection(int chanNum)
		{
			return IsBadConnection();
		}

		public bool IsBadConnection()
		{
			if (comsClient == null)
			{
				return true;
			}
			return !comsClient.IsOpen;
		}

		/// <summary>
		/// With SendChannel, ToggleChannelCommand is formatted with the channel and 0 or 1;
		/// otherwise only the 0 or 1 is inserted. For a template "X{0} {1}", channel 2 and true
		/// give "X2 1". After sending, the state is read back, so the channel holds what the
		/// instrument reports.
		/// </summary>
		internal void SetChannelIsOn(int chanNum, bool value)
		{
			try
			{
				if (IsBadConnection(chanNum))
				{
					return;
				}
				string command;
				int state = 0;
				if (value)
				{
					state = 1;
				}
				if (InstrumentSettings.SendChannel)
				{
					command = string.Format(InstrumentSettings.ToggleChannelCommand, chanNum, state);
				}
				else
				{
					command = string.Format(InstrumentSettings.ToggleChannelCommand, state);
				}
				SendCommand(command);
				QueryChannelIsOn(chanNum);
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "setChannelIsOn");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "setChannelIsOn", "General Exception: " + ex2.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// Returns the cached value only; out-of-range numbers, including 0, give false.
		/// </summary>
		internal bool GetChannelIsOn(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsOn;

		}

		/// <summary>
		/// Builds the query from the same toggle template by putting a space where the state goes,
		/// trimming, and appending "?". For template "X{0} {1}", channel 1 gives "X1  ", then "X1",
		/// then "X1?". The result is stored on the channel; a bad connection or an exception
		/// returns false.
		/// </summary>
		internal bool QueryChannelIsOn(int chanNum)
		{
			bool isOn = false;
			try
			{
				if (IsBadConnection(chanNum))
				{
					return false;
				}
				string command;
				if (InstrumentSettings.SendChannel)
				{
					command = string.Format(InstrumentSettings.ToggleChannelCommand, chanNum, " ");
				}
				else
				{
					command = string.Format(InstrumentSettings.ToggleChannelCommand, " ");
				}
				command = command.Trim() + "?";
				// Uses Contains, not equality, so a reply such as "1\n" still counts as on.
				isOn = SendQueryLocked(command).Contains("1");
				Channels[chanNum - 1].IsOn = isOn;
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "queryChannelIsOn");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "queryChannelIsOn", "General Exception: " + ex2.Message);
				CommsError = true;
			}
			return isOn;
		}

		internal bool HasOpAll()
		{
			return InstrumentSettings.HasOpall;
		}

		/// <summary>
		/// Does nothing when the settings have no op-all command. Otherwise it sends that command
		/// with 0 or 1 and then re-reads every channel's on state, because the one command affects
		/// them all.
		/// </summary>
		internal void SetOpAll(bool value)
		{
			try
			{
				if (InstrumentSettings.HasOpall)
				{
					int state = 0;
					if (value)
					{
						state = 1;
					}
					string command = string.Format(InstrumentSettings.OpAllCommand, state);
					SendCommand(command);
					for (int i = 1; i <= Channels.Count; i++)
					{
						QueryChannelIsOn(i);
					}
				}
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "SetOpAll");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SetOpAll", "General Exception: " + ex2.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// Sends a fixed OUTPut:STATe with 1 to run or 0 to stop, independent of the instrument
		/// settings. When no sequence is loaded, GetStatusOperation later reads the same state back
		/// into IsRunning.
		/// </summary>
		public void RunStop(bool run)
		{
			try
			{
				int state = 0;
				if (run)
				{
					state = 1;
				}
				string command = $"OUTPut:STATe {state}";
				SendCommand(command);
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "RunStop");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "RunStop", "General Exception: " + ex2.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// This getter and several like it check only that channels exist, not the range, so
		/// chanNum must lie between 1 and Channels.Count.
		/// </summary>
		internal string GetLevelShape(int chanNum)
		{
			if (Channels.Count > 0)
			{
				return Channels[chanNum - 1].LevelShape;
			}
			return "";
		}

		internal string GetLiveMode(int chanNum)
		{
			if (Channels.Count > 0)
			{
				return Helpers.GetStringValue(Channels[chanNum - 1].LiveMode);
			}
			return "";
		}

		internal string GetVoltageMode(int chanNum)
		{
			if (Channels.Count > 0)
			{
				return Channels[chanNum - 1].VoltageMode;
			}
			return "";
		}

		internal IMath GetMath(int chanNum)
		{
			if (Channels.Count > 0)
			{
				return Channels[chanNum - 1].Math;
			}
			return null;
		}

		/// <summary>
		/// Range-checked: out-of-range channel numbers give 0.0.
		/// </summary>
		internal double GetPrimary(int chanNum)
		{
			if (chanNum > 0 && chanNum <= Channels.Count)
			{
				return Channels[chanNum - 1].PrimaryValue;
			}
			return 0.0;
		}

		internal string GetPrimaryUnit(int chanNum)
		{
			if (chanNum > 0 && chanNum <= Channels.Count)
			{
				return Channels[chanNum - 1].PrimaryUnit;
			}
			return "";
		}

		internal MeasurementType GetPrimaryMeasurement(int chanNum)
		{
			if (chanNum > 0 && chanNum <= Channels.Count)
			{
				return Channels[chanNum - 1].PrimaryMeasurement;
			}
			return MeasurementType.Voltage;
		}

		/// <summary>
		/// Skipped while the channel's off state is OffStateMeasOff. Otherwise it asks
		/// MEASure:PRIMary? under the lookup's header, and the trimmed reply sets both the unit and
		/// the measurement type. Exceptions are not caught here, so they reach the caller, such as
		/// CheckInstrument.
		/// </summary>
		internal void QueryPrimaryMeasurement(int chanNum)
		{
			if (Channels[chanNum - 1].OffState.GetType() != typeof(OffStateMeasOff))
			{
				string channelText = "";
				// Without SendChannel, the [c] placeholder in the header is removed, so the same
				// header also serves instruments addressed without a channel number.
				if (InstrumentSettings.SendChannel)
				{
					channelText = $"{chanNum}";
				}
				LookUp lookUp = Channels[chanNum - 1].LookUp;
				string command = lookUp.ModeCmdHeader.Replace("[c]", channelText) + "MEASure:PRIMary?";
				string stringValue = SendQueryLocked(command).Trim();
				Channels[chanNum - 1].PrimaryUnit = lookUp.GetUnit(stringValue);
				Channels[chanNum - 1].PrimaryMeasurement = GetMeasurement(stringValue);
			}
		}

		/// <summary>
		/// Returns the first enum member, in declaration order, whose string value starts with the
		/// reply; no match gives Voltage. An empty reply matches the first member, because every
		/// string starts with the empty string.
		/// </summary>
		private MeasurementType GetMeasurement(string stringValue)
		{
			foreach (MeasurementType item in Enum.GetValues(typeof(MeasurementType)).Cast<MeasurementType>().ToList())
			{
				if (Helpers.GetStringValue(item).StartsWith(stringValue))
				{
					return item;
				}
			}
			return MeasurementType.Voltage;
		}

		/// <summary>
		/// Uses a fixed command with no channel header, so the same instrument-wide reply is stored
		/// on whichever channel is asked. Only an exact "1" after trimming means HV.
		/// </summary>
		internal void QueryHVState(int chanNum)
		{
			try
			{
				string command = "SYSTEM:MODE:HV:STATe?\n";
				string reply = SendQueryLocked(command).Trim();
				Channels[chanNum - 1].IsHV = reply == "1";
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "QueryHVState");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryHVState", "General Exception: " + ex2.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// Maps the OUTput:OFF:MODE? reply to a new off-state object. An unrecognised reply keeps
		/// the channel's current off state, and no OffStateMeasOff is created here.
		/// </summary>
		internal void QueryOffState(int chanNum)
		{
			try
			{
				string channelText = "";
				if (InstrumentSettings.SendChannel)
				{
					channelText = $"{chanNum}";
				}
				string command = Channels[chanNum - 1].LookUp.ModeCmdHeader.Replace("[c]", channelText) + "OUTput:OFF:MODE?";
				string reply = SendQueryLocked(command).Trim();
				Channel channel = Channels[chanNum - 1];
				IOffState offState;
				switch (reply)
				{
				case "OPEN":
					offState = new OpenOffState();
					break;
				case "HIZ":
					offState = new HiZOffState();
					break;
				case "LIMCURR":
					offState = new ZeroV100uAOffState();
					break;
				case "ZERO":
					offState = new ZeroOffState();
					break;
				default:
					offState = channel.OffState;
					break;
				}
				channel.OffState = offState;
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "QueryOffState");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryHVState", "General Exception: " + ex2.Message);
				CommsError = true;
			}
		}

		internal void QueryLevelMode(int chanNum)
		{
			try
			{
				string channelText = "";
				if (InstrumentSettings.SendChannel)
				{
					channelText = $"{chanNum}";
				}
				LookUp lookUp = Channels[chanNum - 1].LookUp;
				// A lookup without output sets the level mode to the literal "None" without any
				// query.
				if (lookUp.HasOutput)
				{
					string command = lookUp.ModeCmdHeader.Replace("[c]", channelText) + lookUp.ModeCmd + "?";
					string reply = SendQueryLocked(command).Trim();
					Channels[chanNum - 1].LevelMode = lookUp.GetLevel(reply).Mode;
				}
				else
				{
					Channels[chanNum - 1].LevelMode = "None";
				}
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "QueryLevelMode");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryLevelMode", "General Exception: " + ex2.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// The unit applies only when the channel's current level mode has a level; otherwise the
		/// result is an empty string.
		/// </summary>
		internal string GetLevelUnit(int chanNum)
		{
			LookUp lookUp = Channels[chanNum - 1].LookUp;
			LevelLookup level = lookUp.GetLevel(Channels[chanNum - 1].LevelMode);
			if (level != null && level.HasLevel)
			{
				return lookUp.LevelUnit;
			}
			return "";
		}

		/// <summary>
		/// Formats SoftKeyOne's command with the invariant culture, so 1.5 is sent as "1.5" even
		/// where the system culture writes 1,5. After sending, the value read back by QueryLevel is
		/// stored, which is 0.0 when the level cannot be read.
		/// </summary>
		internal void SetLevel(int chanNum, double value)
		{
			try
			{
				if (IsBadConnection(chanNum))
				{
					return;
				}
				string command;
				if (InstrumentSettings.SendChannel)
				{
					command = string.Format(CultureInfo.InvariantCulture, InstrumentSettings.SoftKeyOne.Command, chanNum, value);
				}
				else
				{
					command = string.Format(CultureInfo.InvariantCulture, InstrumentSettings.SoftKeyOne.Command, value);
				}
				SendCommand(command);
				Channels[chanNum - 1].SetLevel1 = QueryLevel(chanNum);
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "SetLevel");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SetLevel", "General Exception: " + ex2.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// Out-of-range channels return the generic text "Source"; GetLimitName does the same with
		/// "Limit".
		/// </summary>
		internal string GetSourceName(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return "Source";

return Channels[idx].SourceName;

		}

		internal string GetLimitName(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return "Limit";

return Channels[idx].LimitName;

		}

		internal double GetLevel1(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return 0.0;

return Channels[idx].SetLevel1;

		}

		internal double GetLevel2(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return 0.0;

return Channels[idx].SetLevel2;

		}

		/// <summary>
		/// Checks only for a non-empty collection and a non-null lookup, so chanNum must still be
		/// in range.
		/// </summary>
		internal bool HasOutput(int chanNum)
		{
			if (Channels.Count > 0)
			{
				LookUp lookUp = Channels[chanNum - 1].LookUp;
				if (lookUp != null)
				{
					return lookUp.HasOutput;
				}
			}
			return false;
		}

		internal bool HasLevel(int chanNum)
		{
			if (Channels.Count > 0)
			{
				LevelLookup level = Channels[chanNum - 1].LookUp.GetLevel(Channels[chanNum - 1].LevelMode);
				if (level != null)
				{
					return level.HasLevel;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the level for the channel's current level lookup and stores it in SetLevel1. When
		/// the lookup also defines a second level command, the second level goes into SetLevel2.
		/// Unparsable replies become 0.0. A missing level, no connection or any exception also
		/// returns 0.0.
		/// </summary>
		internal double QueryLevel(int chanNum)
		{
			try
			{
				LookUp lookUp = Channels[chanNum - 1].LookUp;
				LevelLookup level = Channels[chanNum - 1].GetLevelLookup();
				if (level != null && level.HasLevel)
				{
					if (IsBadConnection(chanNum))
					{
						return 0.0;
					}
					string channelText = "";
					if (InstrumentSettings.SendChannel)
					{
						channelText = $"{chanNum}";
					}
					// For example, header "S[c]:" on channel 2 with SendChannel and level command
					// "V" gives "S2:V?".
					string command = lookUp.ModeCmdHeader.Replace("[c]", channelText) + level.LevelCmd + "?";
					string reply = SendQueryLocked(command).Trim();
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "GetLevel", comsClient.PortName + " : " + reply);
					// NumberStyles.Any with the invariant culture also accepts forms such as
					// "+1.25E+01", which parses to 12.5.
					if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out var level1))
					{
						level1 = 0.0;
					}
					Channels[chanNum - 1].SetLevel1 = level1;
					// An empty Level2Cmd means the lookup has a single level, and SetLevel2 is
					// left as it was.
					if (level.Level2Cmd != "")
					{
						command = lookUp.ModeCmdHeader.Replace("[c]", channelText) + level.Level2Cmd + "?";
						reply = SendQueryLocked(command).Trim();
						DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "GetLevel2", comsClient.PortName + " : " + reply);
						if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out var level2))
						{
							level2 = 0.0;
						}
						Channels[chanNum - 1].SetLevel2 = level2;
					}
					return level1;
				}
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "QueryLevel");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryLevel", "General Exception: " + ex2.Message);
				CommsError = true;
			}
			return 0.0;
		}

		internal bool HasSecondaryMeasurement(int chanNum)
		{
			if (Channels.Count > 0)
			{
				return Channels[chanNum - 1].LookUp.HasSecondary;
			}
			return false;
		}

		internal double GetSecondary(int chanNum)
		{
			if (chanNum > 0 && chanNum <= Channels.Count)
			{
				return Channels[chanNum - 1].SecondaryValue;
			}
			return 0.0;
		}

		internal string GetSecondaryUnit(int chanNum)
		{
			if (chanNum > 0 && chanNum <= Channels.Count)
			{
				return Channels[chanNum - 1].SecondaryUnit;
			}
			return "";
		}

		internal bool GetCanShowOffMeasurements(int chanNum)
		{
			if (chanNum > 0 && chanNum <= Channels.Count)
			{
				return Channels[chanNum - 1].CanShowOffMeasurements;
			}
			return false;
		}

		/// <summary>
		/// Reads only the secondary unit; PollLoop fills in the value itself. Skipped for
		/// OffStateMeasOff or when the lookup has no secondary measurement.
		/// </summary>
		internal void QuerySecondaryMeasurement(int chanNum)
		{
			string channelText = "";
			if (Channels[chanNum - 1].OffState.GetType() != typeof(OffStateMeasOff))
			{
				if (InstrumentSettings.SendChannel)
				{
					channelText = $"{chanNum}";
				}
				LookUp lookUp = Channels[chanNum - 1].LookUp;
				if (lookUp != null && lookUp.HasSecondary)
				{
					string command = lookUp.ModeCmdHeader.Replace("[c]", channelText) + "MEASure:SECondary?";
					string reply = SendQueryLocked(command).Trim();
					Channels[chanNum - 1].SecondaryUnit = lookUp.GetUnit(reply);
				}
			}
		}

		internal string GetLimitUnit(int chanNum)
		{
			LookUp lookUp = Channels[chanNum - 1].LookUp;
			if (lookUp.HasLimit)
			{
				return lookUp.LimitUnit;
			}
			return "";
		}

		/// <summary>
		/// Builds SoftKeyTwo's command under comsLock. Sending and reading back happen afterwards,
		/// with SendCommand and QueryLimit taking the lock themselves. A bad connection returns
		/// from inside the lock and nothing is sent. If the command stays empty because formatting
		/// failed, nothing is sent, but the limit is still queried.
		/// </summary>
		internal void SetLimit(int chanNum, double value)
		{
			string command = "";
			lock (comsLock)
			{
				try
				{
					if (IsBadConnection(chanNum))
					{
						return;
					}
					if (InstrumentSettings.SendChannel)
					{
						command = string.Format(CultureInfo.InvariantCulture, InstrumentSettings.SoftKeyTwo.Command, chanNum, value);
					}
					else
					{
						command = string.Format(CultureInfo.InvariantCulture, InstrumentSettings.SoftKeyTwo.Command, value);
					}
				}
				catch (SocketException sock)
				{
					HandleSocketException(sock, "SetLimit");
				}
				catch (Exception ex)
				{
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SetLimit", "General Exception: " + ex.Message);
					CommsError = true;
				}
			}
			try
			{
				if (command != "")
				{
					SendCommand(command);
				}
				Channels[chanNum - 1].SetLimit = QueryLimit(chanNum);
			}
			catch (SocketException sock)
			{
				HandleSocketException(sock, "SetLimit");
			}
			catch (Exception ex)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SetLimit", "General Exception: " + ex.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// Logs the socket error, sets CommsError, then closes the client if it is open and reopens
		/// it. With no client, it stops the poll loop and clears CommsError again. Any failure
		/// while reopening is swallowed after a 50 ms pause, leaving CommsError set.
		/// </summary>
		private void HandleSocketException(SocketException sock, string methodName)
		{
			try
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, methodName, "Network Exception: " + sock.Message);
				CommsError = true;
				if (comsClient == null)
				{
					runningFlag = false;
					CommsError = false;
				}
				else
				{
					if (comsClient.IsOpen)
					{
						comsClient.Close();
					}
					comsClient.Open();
				}
			}
			catch
			{
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Same recovery as the overload above, but a message is logged only when it differs from
		/// the last one, tracked through the ref argument. A fault that repeats every PollLoop pass
		/// is therefore logged once.
		/// </summary>
		private void HandleSocketException(SocketException sock, string methodName, ref string lastExceptionMessage)
		{
			try
			{
				if (lastExceptionMessage != sock.Message)
				{
					lastExceptionMessage = sock.Message;
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, methodName, "Network Exception: " + sock.Message);
				}
				CommsError = true;
				if (comsClient == null)
				{
					runningFlag = false;
					CommsError = false;
				}
				else
				{
					if (comsClient.IsOpen)
					{
						comsClient.Close();
					}
					comsClient.Open();
				}
			}
			catch
			{
				Thread.Sleep(50);
			}
		}

		internal double GetLimit(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return 0.0;

return Channels[idx].SetLimit;

		}

		/// <summary>
		/// Unlike QueryLevel, it catches nothing, so socket and other errors reach the caller;
		/// SetLimit and CheckInstrument catch them. No limit or no connection gives 0.0, and an
		/// unparsable reply is stored as 0.0.
		/// </summary>
		internal double QueryLimit(int chanNum)
		{
			LookUp lookUp = Channels[chanNum - 1].LookUp;
			if (lookUp.HasLimit)
			{
				if (IsBadConnection(chanNum))
				{
					return 0.0;
				}
				string channelText = "";
				if (InstrumentSettings.SendChannel)
				{
					channelText = $"{chanNum}";
				}
				string command = lookUp.ModeCmdHeader.Replace("[c]", channelText) + lookUp.LimitCmd + "?";
				string reply = SendQueryLocked(command).Trim();
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryLimit", comsClient.PortName + " : " + reply);
				if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
				{
					result = 0.0;
				}
				Channels[chanNum - 1].SetLimit = result;
				return result;
			}
			return 0.0;
		}

		internal bool HasLimit(int chanNum)
		{
			if (Channels.Count > 0)
			{
				LookUp lookUp = Channels[chanNum - 1].LookUp;
				if (lookUp != null)
				{
					return lookUp.HasLimit;
				}
			}
			return false;
		}

		/// <summary>
		/// Empty for no math or MathNone; otherwise the text begins with a space, for example "
		/// Math:&lt;name&gt; &lt;reference&gt;".
		/// </summary>
		internal string GetMathTypeText(int chanNum)
		{
			if (Channels[chanNum - 1].Math != null && Channels[chanNum - 1].Math.GetType() != typeof(MathNone))
			{
				return " Math:" + Channels[chanNum - 1].Math.Name + " " + Channels[chanNum - 1].Math.ReferenceText;
			}
			return "";
		}

		/// <summary>
		/// Reads CALC:MATH:TYPE? and rebuilds the channel's math object. Deviation, percent
		/// deviation and percent ratio also read CALC:MATH:REF?, MXPB reads the M and B terms, and
		/// any other reply, including an empty one, gives MathNone. The new object takes the
		/// channel's PrimaryMeasurement and LiveMode, so those should already be current.
		/// Unparsable numbers become 0.0, and errors are not caught here.
		/// </summary>
		internal void QueryMath(int chanNum)
		{
			LookUp lookUp = Channels[chanNum - 1].LookUp;
			if (!IsBadConnection(chanNum))
			{
				string channelText = "";
				if (InstrumentSettings.SendChannel)
				{
					channelText = $"{chanNum}";
				}
				string header = lookUp.ModeCmdHeader.Replace("[c]", channelText);
				string command = header + "CALC:MATH:TYPE?";
				string reply = SendQueryLocked(command).Trim();
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryMathType", comsClient.PortName + " : " + reply);
				switch (reply)
				{
				// The default label comes first but still only handles replies not matched by the
				// later cases; long and short reply forms share each case.
				default:
					Channels[chanNum - 1].Math = new MathNone(Channels[chanNum - 1].PrimaryMeasurement, instSetings);
					break;
				case "DEViation":
				case "DEV":
				{
					command = header + "CALC:MATH:REF?";
					reply = SendQueryLocked(command).Trim();
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryMathReference", comsClient.PortName + " : " + reply);
					if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out var reference))
					{
						reference = 0.0;
					}
					Channels[chanNum - 1].Math = new MathDeviation(Channels[chanNum - 1].PrimaryMeasurement, new MultiplierNone(), reference, instSetings, Channels[chanNum - 1].LiveMode, new CurrentRangeAuto(Channels[chanNum - 1].LiveMode), new VoltageRangeAuto(instSetings));
					break;
				}
				case "DEVP":
				case "DEVPct":
				{
					command = header + "CALC:MATH:REF?";
					reply = SendQueryLocked(command).Trim();
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryMathReference", comsClient.PortName + " : " + reply);
					if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out var reference))
					{
						reference = 0.0;
					}
					Channels[chanNum - 1].Math = new MathPercentDeviation(Channels[chanNum - 1].PrimaryMeasurement, new MultiplierNone(), reference, instSetings, Channels[chanNum - 1].LiveMode, new CurrentRangeAuto(Channels[chanNum - 1].LiveMode), new VoltageRangeAuto(instSetings));
					break;
				}
				case "RATP":
				case "RATPct":
				{
					command = header + "CALC:MATH:REF?";
					reply = SendQueryLocked(command).Trim();
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryMathReference", comsClient.PortName + " : " + reply);
					if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out var reference))
					{
						reference = 0.0;
					}
					Channels[chanNum - 1].Math = new MathPercentRatio(Channels[chanNum - 1].PrimaryMeasurement, new MultiplierNone(), reference, instSetings, Channels[chanNum - 1].LiveMode, new CurrentRangeAuto(Channels[chanNum - 1].LiveMode), new VoltageRangeAuto(instSetings));
					break;
				}
				case "MXPB":
				{
					command = header + "CALC:MATH:MXPB:MTER?";
					reply = SendQueryLocked(command).Trim();
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryMathMTerm", comsClient.PortName + " : " + reply);
					if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out var mTerm))
					{
						mTerm = 0.0;
					}
					command = header + "CALC:MATH:MXPB:BTER?";
					reply = SendQueryLocked(command).Trim();
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "QueryMathBTerm", comsClient.PortName + " : " + reply);
					if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out var bTerm))
					{
						bTerm = 0.0;
					}
					Channels[chanNum - 1].Math = new MathMXPlusB(Channels[chanNum - 1].PrimaryMeasurement, new MultiplierNone(), mTerm, bTerm, instSetings, Channels[chanNum - 1].LiveMode, new CurrentRangeAuto(Channels[chanNum - 1].LiveMode), new VoltageRangeAuto(instSetings));
					break;
				}
				}
			}
		}

		/// <summary>
		/// This getter and the flag getters below return cached channel flags, filled by LsrUpdate
		/// or, for HV, by QueryHVState. An out-of-range number, including 0, gives false.
		/// </summary>
		internal bool GetHV(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsHV;

		}

		internal bool GetCV(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsCV;

		}

		internal bool GetCLV(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsCLV;

		}

		internal bool GetLVTrip(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsLVTrip;

		}

		internal bool GetCC(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsCC;

		}

		internal bool GetOVP(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsOVP;

		}

		internal bool GetOCP(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsOCP;

		}

		internal bool GetOPP(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsOPP;

		}

		internal bool GetOTP(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsOTP;

		}

		internal bool GetIsHWTrip(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsHWTrip;

		}

		internal bool GetIsVDropOut(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsVDropOut;

		}

		internal bool GetIsPowerFlex(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsPowerFlex;

		}

		internal bool GetIsOverloadOhms(int chanNum)
		{
    int idx = chanNum - 1;
    if (idx < 0 || idx >= Channels.Count)
        return false;

    return Channels[idx].IsOverloadOhms;

		}

		/// <summary>
		/// Returns the same flag as GetOTP.
		/// </summary>
		internal bool GetIsOTP(int chanNum)
		{
int idx = chanNum - 1;
if (idx < 0 || idx >= Channels.Count)
    return false;

return Channels[idx].IsOTP;

		}

		/// <summary>
		/// Writes the command and, by default, follows it with *ESR? so that execution or command
		/// errors are recorded against that command. With waitForOPC, an *OPC? round trip comes
		/// first. The whole sequence runs under comsLock.
		/// </summary>
		public void SendCommand(string command, bool checkESR = true, bool waitForOPC = false, bool addToComsQueue = true)
		{
			lock (comsLock)
			{
				WriteLine(command, addToComsQueue);
				if (waitForOPC)
				{
					WaitForOPC();
				}
				if (checkESR)
				{
					ESRUpdateNoLock(command);
				}
			}
		}

		/// <summary>
		/// Takes comsLock, then SendQuery runs the exchange and, unless checkESR is false, the ESR
		/// check. The lock is re-entrant, so this can be called while comsLock is already held.
		/// PollLoop passes false for its frequent measurement queries.
		/// </summary>
		public string SendQueryLocked(string command, int delay_ms = 0, int readTimeout = -1, bool checkESR = true)
		{
			lock (comsLock)
			{
				return SendQuery(command, delay_ms, readTimeout, checkESR);
			}
		}

		private string SendQuery(string command, int delay_ms = 0, int readTimeout = -1, bool checkESR = true)
		{
			string reply = SendQueryNoLock(command, delay_ms, readTimeout);
			if (checkESR)
			{
				ESRUpdateNoLock(command);
			}
			return reply;
		}

		/// <summary>
		/// Clears stale input first, so the reply that is read belongs to this query. A null reply
		/// becomes an empty string, so callers can Trim without a null check.
		/// </summary>
		private string SendQueryNoLock(string command, int delay_ms = 0, int readTimeout = -1, bool addToComsQueue = true)
		{
			DiscardInBuffer();
			if (addToComsQueue)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "WriteLine", "Tx " + command);
				_messagesInDebug.Enqueue("--> " + command.Trim());
			}

			string reply = comsClient.Query(command, readTimeout) ?? string.Empty;
			if (addToComsQueue)
			{
				_messagesInDebug.Enqueue("<-- " + reply.Trim());
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "ReadTo", "Rx " + reply);
			}
			return reply;
		}

		/// <summary>
		/// Reads a definite-length binary block. It skips bytes until '#' (byte 35), reads one
		/// digit giving the number of length digits, reads those digits as the payload length, then
		/// reads exactly that many bytes. Up to 1001 bytes are examined for the '#'. Any failure
		/// returns an empty array, and a socket error also triggers a reconnect.
		/// </summary>
		public byte[] SendBinaryQuery(string command, int readTimeout = -1)
		{
			int received = 0;
			byte[] oneByte = new byte[1];
			byte[] lengthDigits = new byte[20];
			byte[] result = Array.Empty<byte>();
			lock (comsLock)
			{
				try
				{
					DiscardInBuffer();
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SendBinaryQuery", "Tx " + command);
					comsClient.Write(command);
					Thread.Sleep(25);
					bool headerFound = false;
					for (int skipped = 0; skipped <= 1000; skipped++)
					{
						comsClient.Read(oneByte, 0, 1, readTimeout);
						if (oneByte[0] == 35)
						{
							headerFound = true;
							break;
						}
					}
					if (!headerFound)
					{
						throw new TimeoutException("Timeout waiting for a response to " + command + ".");
					}
					comsClient.Read(oneByte, 0, 1, readTimeout);
					// A non-digit here throws FormatException, which the general handler below
					// catches.
					int count = Convert.ToInt32(Encoding.UTF8.GetString(oneByte, 0, 1));
					comsClient.Read(lengthDigits, 0, count, readTimeout);
					// For example, header "#3512" gives count 3, and length then parses "512" as the
					// payload length.
					int length = Convert.ToInt32(Encoding.UTF8.GetString(lengthDigits, 0, count));
					received = 0;
					result = new byte[length];
					// One read may return only part of the block, so reading goes on until all length
					// bytes are in.
					while (received < length)
					{
						int read = comsClient.Read(result, received, length - received, readTimeout);
						if (read <= 0)
						{
							throw new TimeoutException("Connection closed while reading the response to " + command + ".");
						}
						received += read;
					}
					// Drops anything left after the block, such as a terminator, before the ESR
					// check.
					DiscardInBuffer();
					ESRUpdateNoLock(command);
				}
				catch (SocketException sock)
				{
					result = Array.Empty<byte>();
					HandleSocketException(sock, "SendBinaryQuery");
				}
				catch (Exception ex2)
				{
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SendBinaryQuery", "General Exception: " + ex2.Message + "\r\n" + ex2.StackTrace);
					result = Array.Empty<byte>();
					CommsError = true;
					DiscardInBuffer();
				}
				return result;
			}
		}

		/// <summary>
		/// Uploads the current Mode to the instrument. A Sequence is built into a sequence file and
		/// any other mode into a setup array; both collect their lists. Lists go first, then the
		/// main data, then *OPC?, and for non-sequence setups with lists a LIST:NAMe command.
		/// Returns 1 on success and -6 when LAN list points exceed the limit. Failures return -5
		/// for a list, -7 for the chunked transfer, and -4 or -3 when *OPC? does not answer 1. A
		/// socket error returns -2, and any other exception -1.
		/// </summary>
		public int SendBinary(BackgroundWorker worker)
		{
			lock (comsLock)
			{
				try
				{
					worker?.ReportProgress(0);
					byte[] data;
					ListGroup lists;
					string command;
					if (Mode.GetType() == typeof(Sequence.Sequence))
					{
						lists = new ListGroup(sequence: true);
						data = SequenceFileBuilder.BuildFile((Sequence.Sequence)Mode, ref lists);
						command = $"MEMory:DATA:SEQuence:BINary {data.Length},";
					}
					else
					{
						lists = new ListGroup(sequence: false);
						data = ModeFileBuilder.BuildSetupArray(ModeFileBuilder.BuildSetup(Mode, ref lists));
						command = $"MEMory:DATA:SETup:BINary {data.Length},";
					}
					// One progress step for the main data plus one per list; for example, two
					// lists give 3 steps.
					int steps = 1 + lists.Count;
					ProgressReporter progressReporter = null;
					if (worker != null)
					{
						progressReporter = new ProgressReporter(worker, steps);
					}
					if (!CheckOKToSend(lists))
					{
						return -6;
					}
					if (!SendListsNoLock(lists, progressReporter))
					{
						return -5;
					}
					comsClient.NoDelay = false;
					// Sequences over Ethernet are sent in 1200-byte chunks. Everything else goes
					// as one header carrying the byte count, followed by the raw data.
					if (Mode.GetType() == typeof(Sequence.Sequence) && comsClient.ConnectionType == PortType.Ethernet)
					{
						// The last four bytes of the built file are read as an Int32 and only
						// printed to the console with the file version.
						int checksum = BitConverter.ToInt32(data, data.Length - 4);
						Console.WriteLine($"Version {SMUConstants.SEQUENCE_FILE_VERSION}, Checksum {checksum}");
						if (!ChunkedBinaryTransferNoLock(data, list: false, 0, overwrite: true, progressReporter))
						{
							return -7;
						}
					}
					else
					{
						DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SendOriginal", "Tx " + command);
						_messagesInDebug.Enqueue("--> " + command.Trim());
						comsClient.Write(command);
						comsClient.Write(data, 0, data.Length);
						progressReporter?.Increment();
					}
					Thread.Sleep(100);
					if (!WaitForOPC())
					{
						return -4;
					}
					ESRUpdateNoLock(command + " ...");
					if (Mode.GetType() != typeof(Sequence.Sequence) && lists.Count > 0)
					{
						LookUp lookup = instSetings.GetLookup(Helpers.GetModeReturned(Mode.Mode));
						if (lookup != null && lookup.HasOutput)
						{
							// The list header is used with [c] removed, so no channel number is
							// inserted.
							command = lookup.ModeCmdHeader.Replace("[c]", "") + "LIST:NAMe LIST0.CSV\n";
							DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SendOriginal", "Tx " + command);
							_messagesInDebug.Enqueue("--> " + command.Trim());
							comsClient.Write(command);
							if (!WaitForOPC())
							{
								return -3;
							}
							ESRUpdateNoLock(lookup.ModeCmdHeader.Replace("[c]", "") + "LIST:NAMe LIST0.CSV ...");
						}
					}
					comsClient.NoDelay = false;
				}
				catch (SocketException ex)
				{
					HandleSocketException(ex, "SendBinary");
					return -2;
				}
				catch (Exception ex2)
				{
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SendBinary", "General Exception: " + ex2.Message);
					CommsError = true;
					return -1;
				}
				return 1;
			}
		}
		
		/// <summary>
		/// Writes a command and then its data under comsLock, with no ESR check, no OPC wait and no
		/// logging.
		/// </summary>
		public void SendBinaryData(string command, byte[] data)
		{
			lock (comsLock)
			{
				comsClient.Write(command);
				comsClient.Write(data, 0, data.Length);
			}
		}

		public bool ChunkedBinaryTransfer(byte[] data, bool list, int filenumber, bool overwrite, ProgressReporter progress, int length = -1)
		{
			lock (comsLock)
			{
				return ChunkedBinaryTransferNoLock(data, list, filenumber, overwrite, progress, length);
			}
		}

		/// <summary>
		/// Announces the transfer with MEMory:DATA:STARt, giving the file number, the list flag (1
		/// for a list) and the total length. It then sends the data in pieces of up to 1200 bytes,
		/// each preceded by a TRANsfer header with its offset and length and followed by an *OPC?
		/// wait. MEMory:DATA:COMPlete ends the transfer. For example, 2500 bytes go at offsets 0,
		/// 1200 and 2400 with lengths 1200, 1200 and 100. The first unconfirmed chunk returns
		/// false, and COMPlete is not sent.
		/// </summary>
		private bool ChunkedBinaryTransferNoLock(byte[] data, bool list, int filenumber, bool overwrite, ProgressReporter progress, int length = -1)
		{
			int chunkSize = 1200;
			// The section total is one per full chunk plus three; for example, 2500 bytes give 2 +
			// 2 + 1 = 5.
			progress?.SetSectionTotal(2 + data.Length / chunkSize + 1);
			// A caller can announce a length other than data.Length; -1 means the array length is
			// used.
			if (length == -1)
			{
				length = data.Length;
			}
			int listFlag = 0;
			if (list)
			{
				listFlag = 1;
			}
			string command = $"MEMory:DATA:STARt {filenumber},{listFlag},{length}\n";
			comsClient.Write(command);
			// NoDelay is switched on only for the chunk loop and switched off again once the loop
			// finishes.
			comsClient.NoDelay = true;
			progress?.IncrementSection();
			int i = 0;
			while (i < data.Length)
			{
				int chunkLength = chunkSize;
				if (data.Length - i < chunkSize)
				{
					chunkLength = data.Length - i;
				}
				command = $"MEMory:DATA:TRANsfer {i},{chunkLength},";
				comsClient.Write(command);
				comsClient.Write(data, i, chunkLength);
				progress?.IncrementSection();
				i += chunkLength;
				// On Ethernet, each chunk is followed by a 50 ms pause before the *OPC? check.
				if (COMSClient.ConnectionType == PortType.Ethernet)
				{
					Thread.Sleep(50);
				}
				if (!WaitForOPC())
				{
					return false;
				}
			}
			comsClient.NoDelay = false;
			command = "MEMory:DATA:COMPlete";
			comsClient.Write(command + "\n");
			progress?.Increment();
			return true;
		}

		/// <summary>
		/// Only Ethernet with lists is limited. The points of all lists are summed and compared
		/// with MAX_LIST_POINTS_LAN_CAN_TRANSMIT. Above that limit the send is refused, and the
		/// user is told if ShowMessages is on.
		/// </summary>
		private bool CheckOKToSend(ListGroup lists)
		{
			if (comsClient.ConnectionType == PortType.Ethernet && lists.Count > 0)
			{
				int points = 0;
				foreach (Sequence.LIST item in lists.Items)
				{
					points += item.values.Length;
				}
				if (points > SMUConstants.MAX_LIST_POINTS_LAN_CAN_TRANSMIT)
				{
					string message = "It is only possible to transmit 100000 list points via LAN.\r\n";
					message += "Please use memory stick or USB to send this setup.\r\n";
					message += $"Points to send {points}";
					if (ShowMessages)
					{
						MessageBox.Show(message, "Can't send setup/sequence", MessageBoxButton.OK, MessageBoxImage.Hand);
					}
					return false;
				}
			}
			return true;
		}

		public bool SendLists(ListGroup lists, ProgressReporter progress)
		{
			lock (comsLock)
			{
				return SendListsNoLock(lists, progress);
			}
		}

		/// <summary>
		/// Over Ethernet each list is sent as a chunked binary file; otherwise the group builds an
		/// ASCII overwrite command for it. Each list is then followed by an *OPC? wait and an ESR
		/// check. The first unconfirmed list stops the rest and returns false, while an empty group
		/// returns true with no traffic.
		/// </summary>
		private bool SendListsNoLock(ListGroup lists, ProgressReporter progress)
		{
			comsClient.NoDelay = false;
			if (lists.Count > 0)
			{
				foreach (LIST item in lists.Items)
				{
					if (comsClient.ConnectionType == PortType.Ethernet)
					{
						byte[] bytes = item.GetBytes();
						// This calls the locking ChunkedBinaryTransfer; the lock is re-entrant, so
						// this still works while SendBinary already holds comsLock.
						if (!ChunkedBinaryTransfer(bytes, list: true, item.number, overwrite: true, progress))
						{
							return false;
						}
					}
					else
					{
						string textData = lists.BuildASCIICommand(item);
						DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SendOriginal", "Tx MEMory:DATA:LIST:OVERwrite ...");
						_messagesInDebug.Enqueue("--> MEMory:DATA:LIST:OVERwrite ...");
						// Written with 10000 as the timeout argument, then followed by a 100 ms
						// pause before the *OPC? query.
						comsClient.Write(textData, 10000);
						Thread.Sleep(100);
					}
					if (!WaitForOPC())
					{
						return false;
					}
					ESRUpdateNoLock("MEMory:DATA:LIST:OVERwrite ...");
					Console.WriteLine("Sent " + item.name + " to SMU.");
					progress?.Increment();
				}
			}
			comsClient.NoDelay = false;
			return true;
		}

		/// <summary>
		/// True only when *OPC? answers exactly 1, with 20000 passed as the read timeout. It takes
		/// no lock and logs nothing, so callers hold comsLock.
		/// </summary>
		private bool WaitForOPC()
		{
			return comsClient.Query("*OPC?\n", 20000).Trim() == "1";
		}

		/// <summary>
		/// Reads the instrument's sequence as a binary block using the large-data timeout. An empty
		/// array means failure, because SendBinaryQuery handles its own errors.
		/// </summary>
		public byte[] LoadSequenceFromSMU()
		{
			byte[] result = Array.Empty<byte>();
			try
			{
				string command = "MEMory:DATA:SEQuence:BINary?\n";
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "LoadSequenceFromSMU", "Tx " + command);
				result = SendBinaryQuery(command, SMUConstants.LARGE_DATA_TIMEOUT);
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "LoadSequenceFromSMU");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "LoadSequenceFromSMU", "General Exception: " + ex2.Message);
				CommsError = true;
			}
			return result;
		}

		/// <summary>
		/// Same as LoadSequenceFromSMU, but reads the setup block.
		/// </summary>
		public byte[] LoadModeFromSMU()
		{
			byte[] result = Array.Empty<byte>();
			try
			{
				string command = "MEMory:DATA:SETup:BINary?\n";
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "LoadFromSMU", "Tx " + command);
				result = SendBinaryQuery(command, SMUConstants.LARGE_DATA_TIMEOUT);
			}
			catch (SocketException ex)
			{
				HandleSocketException(ex, "LoadFromSMU");
			}
			catch (Exception ex2)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "LoadFromSMU", "General Exception: " + ex2.Message);
				CommsError = true;
			}
			return result;
		}

		/// <summary>
		/// Trims the command and appends CR LF, so callers may pass commands with or without their
		/// own newline.
		/// </summary>
		private void WriteLine(string command, bool addToComsQueue = true)
		{
			if (addToComsQueue)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "WriteLine", "Tx " + command);
				_messagesInDebug.Enqueue("--> " + command.Trim());
			}
			comsClient.Write(command.Trim() + "\r\n");
		}

		private string ReadTo(string endMarker, int readTimeout = -1, bool addToComsQueue = true)
		{
			string reply = comsClient.ReadTo(endMarker, readTimeout);
			if (addToComsQueue)
			{
				_messagesInDebug.Enqueue("<-- " + reply.Trim());
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "ReadTo", "Rx " + reply);
			}
			return reply;
		}

		/// <summary>
		/// Does nothing when there is no client.
		/// </summary>
		private void DiscardInBuffer()
		{
			comsClient?.ClearBuffer();
		}

		/// <summary>
		/// Builds a network client or, for any non-Ethernet port, a USB-style connection from the
		/// port description, passing 20000 and 2000 as its timing arguments. It then connects
		/// through the overload below.
		/// </summary>
		public void SetPortAndConnect(PortInterfaceBase port)
		{
			if (port.PortType == PortType.Ethernet)
			{
				PortType = PortType.Ethernet;
				// The port must be an EthernetPortInterface here; otherwise the cast gives null
				// and reading PortNumber throws.
				SetPortAndConnect(ComsClient.GetNetConnection(port.PortName, (port as EthernetPortInterface).PortNumber, 20000, 2000, false));
			}
			else
			{
				PortType = PortType.USB;
				SetPortAndConnect(ComsClient.GetConnection(port.PortName, 20000, 2000, false));
			}
			RaisePropertyChanged("IsConnected");
		}

		/// <summary>
		/// Under comsLock, it installs the client, opens it if needed, and reads *IDN? into
		/// Fullname, which also sets the model, serial number and firmware. It then notifies the
		/// identity properties. Unless getMinimal is set, it reads whether a sequence is loaded and
		/// queries each channel's state. Connect then registers the instrument and starts the poll
		/// loop when startBackground is true. Failures are logged and set CommsError; a socket
		/// error also triggers a reconnect attempt.
		/// </summary>
		public void SetPortAndConnect(IComsClient newComsClient, bool startBackground = true, bool getMinimal = false)
		{
			try
			{
				lock (comsLock)
				{
					comsClient = newComsClient;
					if (!comsClient.IsOpen)
					{
						comsClient.Open();
					}
					string command = "*IDN?";
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SetPortAndConnect", "Tx " + command);
					// The query goes straight to the client, so it does not appear in the debug
					// transcript.
					Fullname = comsClient.Query(command);
					ESRUpdateNoLock(command);
				}
				DebugQueue.Instance.AddIDN(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "Connect", Fullname + ", " + comsClient.ConnectionInfo);
				RaisePropertyChanged("SerialNumber");
				RaisePropertyChanged("Name");
				RaisePropertyChanged("Fullname");
				RaisePropertyChanged("Port");
				RaisePropertyChanged("Type");
				RaisePropertyChanged("InstTypeColor");
				RaisePropertyChanged("InstrumentSettings");
				if (!getMinimal)
				{
					QueryIsSequence();
					CheckInstrument();
				}
				Connect(startBackground);
				ForceUpdate();
				RaiseIsValidChangedEvent();
			}
			catch (SocketException sock)
			{
				HandleSocketException(sock, "SetPortAndConnect");
			}
			catch (Exception ex)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "SetPortAndConnect", "General Exception: " + ex.Message);
				CommsError = true;
			}
		}

		/// <summary>
		/// Reads the operation condition register; a set bit 0x400 means a sequence is loaded. The
		/// whole reply is parsed, so any text other than whitespace around the number makes
		/// Sequence false.
		/// </summary>
		internal void QueryIsSequence()
		{
			string command = "STATus:OPERation:CONDition?\n";
			DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "UpdateLiveInfo", "Tx " + command);
			if (int.TryParse(SendQueryLocked(command), out var result))
			{
				Sequence = (result & 0x400) > 0;
			}
			else
			{
				Sequence = false;
			}
			RaisePropertyChanged("Sequence");
		}

		/// <summary>
		/// runningFlag is set before the thread starts, so PollLoop's first while check sees it as
		/// true.
		/// </summary>
		internal virtual void Connect(bool startBackground)
		{
			if (startBackground)
			{
				runningFlag = true;
				_pollLoop = new Thread(PollLoop);
				// STA on Windows; where threads have no apartments the loop starts without one.
				_pollLoop.TrySetApartmentState(ApartmentState.STA);
				_pollLoop.Start();
			}
			TopLevelModel.Instance.ConnectedInstruments.Add(this);
			RaisePropertyChanged("IsConnected");
		}

		/// <summary>
		/// Clears runningFlag and waits 500 ms, the minimum length of a poll pass, before
		/// DoDisconnect closes the client.
		/// </summary>
		public void Disconnect()
		{
			runningFlag = false;
			Thread.Sleep(500);
			DoDisconnect();
		}

		/// <summary>
		/// Under comsLock, so no exchange is in progress, it sends SYSTem:LOCAl, closes the client
		/// and drops it. It then resets the identity fields, clears CommsError and removes the
		/// instrument from the connected list. The reset also runs when there is no client.
		/// </summary>
		internal void DoDisconnect()
		{
			runningFlag = false;
			lock (comsLock)
			{
				if (comsClient != null)
				{
					comsClient.Write("SYSTem:LOCAl\r\n");
					comsClient.Close();
					comsClient = null;
				}
			}
			runningFlag = false;
			Name = "None";
			Type = InstrumentType.None;
			Model = "None";
			SerialNumber = "";
			InstFullname = "";
			CommsError = false;
			TopLevelModel.Instance.ConnectedInstruments.Remove(this);
			RaiseIsValidChangedEvent();
			RaisePropertyChanged("IsConnected");
		}

		/// <summary>
		/// Runs on _pollLoop until runningFlag clears. Each pass reads the primary value of every
		/// channel not in OffStateMeasOff, plus the secondary value where the lookup has one. It
		/// then refreshes limit status bits, reads the operation status and buffer info, drains the
		/// error queue and raises Tick. CheckState is raised at most every 2 s. A 500 ms task
		/// started at the top sets the minimum pass length; the finally block waits for it only
		/// while still running, so a stop request is not delayed.
		/// </summary>
		private void PollLoop()
{
    DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", "loop starting");

    string command = string.Empty;
    double result = 0.0;
    DateTime lsrLastUpdate = DateTime.Now;
    DateTime now2 = DateTime.Now;
    string lastExceptionMessage = string.Empty;

    while (runningFlag)
    {
        DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", "start");

        Task waitTask = Task.Run(async () =>
        {
            await Task.Delay(500);
            return 42;
        });

        try
        {
            foreach (Channel channel in Channels)
            {
                if (!runningFlag)
                    break;

                if (channel.OffState.GetType() != typeof(OffStateMeasOff))
                {
                    if (InstrumentSettings.SendChannel)
                        command = string.Format(InstrumentSettings.GetPrimaryValue, channel.Number);
                    else
                        command = InstrumentSettings.GetPrimaryValue;

                    // ESR checking is off for these frequent queries; the error queue is drained
                    // once per pass instead.
                    string rawResult = SendQueryLocked(command, 0, -1, false).Trim();
                    // A successful reply clears any earlier CommsError.
                    CommsError = false;

                    DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", comsClient.PortName + " 1st : " + rawResult);

                    // An unparsable reply leaves the previous value in place.
                    if (double.TryParse(rawResult, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                        channel.PrimaryValue = result;

                    if (!runningFlag)
                        break;

                    if (channel.LookUp.HasSecondary)
                    {
                        if (InstrumentSettings.SendChannel)
                            command = string.Format(InstrumentSettings.GetSecondaryValue, channel.Number);
                        else
                            command = InstrumentSettings.GetSecondaryValue;

                        rawResult = SendQueryLocked(command, 0, -1, false).Trim();
                        DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", comsClient.PortName + " 2nd : " + rawResult);

                        if (double.TryParse(rawResult, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                            channel.SecondaryValue = result;
                    }
                }

                if (!runningFlag)
                    break;

                // One timestamp is shared by all channels, so within a pass only the first channel
                // that finds more than 0.8 s elapsed is refreshed.
                if (InstrumentSettings.CanGetLSR && DateTime.Now.AddSeconds(-0.8) > lsrLastUpdate)
                    LsrUpdate(channel, ref lsrLastUpdate);
            }

            if (!runningFlag)
                break;

            if (!runningFlag)
                break;

            GetStatusOperation();

            if (!runningFlag)
                break;

            int totalPoints = 0;
            DateTime startDate = DateTime.Now;
            BufferStatus(ref totalPoints, ref startDate);

            // ReadErrorQueue expects comsLock to be held, so the lock is taken here.
            lock (comsLock)
                ReadErrorQueue();

            RaisePropertyChanged("Tick");

            if (DateTime.Now.AddSeconds(-2.0) > now2)
            {
                now2 = DateTime.Now;
                RaisePropertyChanged("CheckState");
            }
        }
        catch (InvalidOperationException sock)
        {
            // Treated as a serial fault: logged once per distinct message, CommsError set, and the
            // client reopened without being closed first. With no client, the loop stops.
            try
            {
                if (lastExceptionMessage != sock.Message)
                {
                    lastExceptionMessage = sock.Message;
                    DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", "Serial Exception: " + lastExceptionMessage);
                }

                CommsError = true;

                if (comsClient == null)
                {
                    runningFlag = false;
                    CommsError = false;
                }
                else
                {
                    comsClient.Open();
                }
            }
            catch
            {
                Thread.Sleep(50);
            }
        }
        catch (SocketException sock)
        {
            HandleSocketException(sock, "PollLoop", ref lastExceptionMessage);
        }
        catch (Exception ex)
        {
            if (lastExceptionMessage != ex.Message)
            {
                lastExceptionMessage = ex.Message;
                DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", "General Exception: " + lastExceptionMessage);
            }

            CommsError = true;
            Thread.Sleep(50);
        }
        finally
        {
            if (runningFlag)
            {
                waitTask.Wait();
            }
        }

        DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", "end");
    }

    DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", "loop exiting");
}

		/// <summary>
		/// Parses a reply of the form "start,count". A first field of "no data" leaves startDate as
		/// passed in; otherwise that field is parsed as a date. The second field is the point
		/// count. A reply of three characters or fewer means zero points. For example, "no data,0"
		/// gives 0 points and DataWaiting false.
		/// </summary>
		public void BufferStatus(ref int totalPoints, ref DateTime startDate)
		{
			string command = "MEMory:DATA:BUFFer:INFO?\n";
			string reply = SendQueryLocked(command, 0, -1, false);
			DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", $"{comsClient.PortName} {command.Trim()} : {reply.Trim()}");
			if (reply.Length > 3)
			{
				string[] fields = reply.Split(',');
				if (fields[0].ToLower() != "no data")
				{
					startDate = Helpers.ParseDateTimeString(fields[0].Trim());
				}
				totalPoints = Convert.ToInt32(fields[1]);
			}
			else
			{
				totalPoints = 0;
			}
			DataWaiting = totalPoints > 0;
			BufferCount = totalPoints;
		}

		public ESRStatus ESRUpdate(string lastCommand)
		{
			lock (comsLock)
			{
				return ESRUpdateNoLock(lastCommand);
			}
		}

		/// <summary>
		/// Sends *ESR? without a transcript entry and extracts the first number in the reply. A
		/// parsed value updates ErrorStatus and the execution and command error flags, and adds EXE
		/// or CME messages naming the preceding command. A nonzero ErrorStatus, including one left
		/// from an earlier call when this reply does not parse, drains the error queue. Returns
		/// null when no number is found.
		/// </summary>
		private ESRStatus ESRUpdateNoLock(string lastCommand)
		{
			string command = "*ESR?";
			string reply = SendQueryNoLock(command, 0, -1, false);
			DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "ESRUpdate", $"{comsClient.PortName} {command} : {reply} : Last Command {lastCommand}");
			// The pattern takes the first signed integer or decimal; for example, "+32\n" gives
			// "+32", which parses to 32, while a decimal then fails int.TryParse.
			reply = Regex.Match(reply, "[+-]?([0-9]*[.])?[0-9]+").Value;
			ESRStatus status = null;
			if (int.TryParse(reply, out var result))
			{
				ErrorStatus = result;
				status = new ESRStatus(result);
				CmdExecutionError = status.CmdExecutionError;
				CmdError = status.CmdError;
				if (CmdExecutionError && command != "")
				{
					AddMessageToESR("EXE " + lastCommand);
				}
				if (CmdError && command != "")
				{
					AddMessageToESR("CME " + lastCommand);
				}
			}
			if (ErrorStatus != 0)
			{
				ReadErrorQueue();
			}
			return status;
		}

		/// <summary>
		/// Caller must hold comsLock. Drains SYSTem:ERRor? until the exact reply 0,"No Error". The
		/// empty starting value counts as an error, so at least one query is always sent. An empty
		/// reply to a sent query (a silent instrument) ends the drain; any other text keeps it going.
		/// </summary>
		private void ReadErrorQueue()
		{
			string command = "SYSTem:ERRor?";
			string reply = "";
			List<string> errors = new List<string>();
			while (IsError(reply))
			{
				reply = SendQueryNoLock(command, 0, -1, false).Trim();
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "ReadErrorQueue", $"{comsClient.PortName} {command} : {reply}");
				if (reply == "")
				{
					break;
				}
				if (IsError(reply))
				{
					errors.Add(reply);
				}
			}
			if (errors.Count <= 0)
			{
				return;
			}
			// The collected replies are reversed, so the last one read is added first.
			errors.Reverse();
			foreach (string item in errors)
			{
				if (item.Contains(','))
				{
					// Only the second comma-separated field is kept, with quotes removed; for
					// example, -113,"Undefined header" gives Undefined header.
					string message = item.Split(',')[1].Replace("\"", "");
					AddMessageToESR(message);
				}
				else
				{
					AddMessageToESR(item);
				}
			}
		}

		/// <summary>
		/// The comparison is exact and case-sensitive, so a variant such as 0,"No error" still
		/// counts as an error.
		/// </summary>
		private bool IsError(string errorMsg)
		{
			if (!(errorMsg != "0,\"No Error\""))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the operation condition register once per poll pass. Bit 0x400 sets Sequence. With
		/// a sequence loaded, bit 0x800 sets IsRunning; otherwise IsRunning follows whether
		/// OUTPut:STATe? answers 1. Both queries run with ESR checking on, and a reply with no
		/// number changes nothing.
		/// </summary>
		public void GetStatusOperation()
		{
			string command = "STATus:OPERation:CONDition?";
			string reply = SendQueryLocked(command);
			DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", $"{comsClient.PortName} {command} : {reply}");
			reply = Regex.Match(reply, "[+-]?([0-9]*[.])?[0-9]+").Value;
			if (int.TryParse(reply, out var condition))
			{
				Sequence = (condition & 0x400) > 0;
				RaisePropertyChanged("Sequence");
				if (Sequence)
				{
					IsRunning = (condition & 0x800) > 0;
				}
				else
				{
					command = "OUTPut:STATe?";
					reply = SendQueryLocked(command);
					DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", $"{comsClient.PortName} {command} : {reply}");
					reply = Regex.Match(reply, "[+-]?([0-9]*[.])?[0-9]+").Value;
					if (int.TryParse(reply, out var outputState) && IsRunning != (outputState == 1))
					{
						IsRunning = outputState == 1;
					}
				}
				// New data is announced only while not running. For example, condition 0x1400
				// (sequence loaded, data ready, not running) raises NewData.
				if ((condition & 0x1000) > 0 && !IsRunning)
				{
					RaiseNewDataEvent();
				}
			}
		}

		/// <summary>
		/// Queries the limit status register for the channel and maps each bit to a channel flag.
		/// For example, 0x0A sets IsCC and IsOVP and clears the other flags; bit 0x20 is not
		/// mapped. Any OVP, OCP, OPP or HW trip also raises CheckState at once.
		/// </summary>
		private void LsrUpdate(Channel channel, ref DateTime lsrLastUpdate)
		{
			lsrLastUpdate = DateTime.Now;
			string command;
			if (InstrumentSettings.SendChannel)
			{
				command = string.Format(InstrumentSettings.GetLSR, channel.Number);
			}
			else
			{
				command = InstrumentSettings.GetLSR;
			}
			string reply = SendQueryLocked(command, 0, -1, false);
			DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "PollLoop", comsClient.PortName + " LSR : " + reply);
			reply = Regex.Match(reply, "[+-]?([0-9]*[.])?[0-9]+").Value;
			if (int.TryParse(reply, out var result))
			{
				channel.IsCV = (result & 1) > 0;
				channel.IsCC = (result & 2) > 0;
				channel.IsOPP = (result & 4) > 0;
				channel.IsOVP = (result & 8) > 0;
				channel.IsOCP = (result & 0x10) > 0;
				channel.IsHWTrip = (result & 0x40) > 0;
				channel.IsCLV = (result & 0x80) > 0;
				channel.IsLVTrip = (result & 0x100) > 0;
				channel.IsVDropOut = (result & 0x200) > 0;
				channel.IsPowerFlex = (result & 0x400) > 0;
				channel.IsOverloadOhms = (result & 0x800) > 0;
				channel.IsOTP = (result & 0x1000) > 0;
				if (channel.IsOVP || channel.IsOCP || channel.IsOPP || channel.IsHWTrip)
				{
					RaisePropertyChanged("CheckState");
				}
			}
		}

		/// <summary>
		/// Full per-channel state refresh used at connect. The live mode is read first because it
		/// sets modeName, which selects the lookup whose headers the later queries use. Then come
		/// the on state, levels, limit, off state, level mode and HV state, then the measurements,
		/// and last the math, which reads the PrimaryMeasurement and LiveMode set earlier. The
		/// first exception not caught inside a query stops the remaining channels.
		/// </summary>
		internal void CheckInstrument()
		{
			DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "CheckInstrument", "Start");
			try
			{
				for (int i = 1; i <= Channels.Count; i++)
				{
					QueryLiveMode(i);
					QueryLookup(modeName, i);
					QueryChannelIsOn(i);
					QueryLevel(i);
					QueryLimit(i);
					QueryOffState(i);
					QueryLevelMode(i);
					QueryHVState(i);
					QueryPrimaryMeasurement(i);
					QuerySecondaryMeasurement(i);
					QueryMath(i);
				}
				RaisePropertyChanged("UpdateSelected");
			}
			catch (SocketException sock)
			{
				HandleSocketException(sock, "CheckInstrument");
			}
			catch (Exception ex)
			{
				DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "CheckInstrument", "General Exception: " + ex.Message);
				CommsError = true;
			}
			DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "CheckInstrument", "End");
		}

		/// <summary>
		/// Receives messages from channel flag changes, ESR checks and the error queue drain.
		/// </summary>
		internal void AddMessageToESR(string msg)
		{
			_messagesESR.Enqueue(msg);
		}
	}
}
