using Instrument;
using MvvmHelper;

namespace SMU.Model
{
    /// <summary>
    /// One entry of the port list: a serial port (PortName is the COM port) and, once identified,
    /// the instrument that answers on it. InstrumentHolderId is the Id of the SMU that holds the
    /// port, -1 while free.
    /// </summary>
    public class PortInterfaceBase : ObservableObject
    {
        private string portName = "";
        private PortType portType = PortType.USB;
        private string instName = "";
        private string instFullname = "";
        private InstrumentType instType = InstrumentType.None;
        private GenericInstrument instSetings;
        private int instrumentHolderId = -1;
        private bool isConnected;

        public string PortName
        {
            get => portName;
            set
            {
                portName = value;
                RaisePropertyChanged("PortName");
            }
        }

        public PortType PortType
        {
            get => portType;
            set
            {
                portType = value;
                RaisePropertyChanged("PortType");
            }
        }

        public string InstName
        {
            get => instName;
            set
            {
                instName = value;
                RaisePropertyChanged("InstName");
            }
        }

        /// <summary>
        /// The whole *IDN? reply of the instrument.
        /// </summary>
        public string InstFullname
        {
            get => instFullname;
            set
            {
                instFullname = value;
                RaisePropertyChanged("InstFullname");
            }
        }

        /// <summary>
        /// None while no known instrument answers on the port.
        /// </summary>
        public InstrumentType InstType
        {
            get => instType;
            set
            {
                instType = value;
                RaisePropertyChanged("InstType");
            }
        }

        /// <summary>
        /// The description (from the instrument description file) of the instrument on the port.
        /// </summary>
        public GenericInstrument InstSetings
        {
            get => instSetings;
            set
            {
                instSetings = value;
                RaisePropertyChanged("InstSetings");
            }
        }

        public int InstrumentHolderId
        {
            get => instrumentHolderId;
            set
            {
                instrumentHolderId = value;
                RaisePropertyChanged("InstrumentHolderId");
            }
        }

        public bool IsConnected
        {
            get => isConnected;
            set
            {
                isConnected = value;
                RaisePropertyChanged("IsConnected");
            }
        }
    }
}
