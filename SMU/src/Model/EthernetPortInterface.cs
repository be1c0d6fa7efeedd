namespace SMU.Model
{
    /// <summary>
    /// A port-list entry for a network instrument: PortName is its address or host name and
    /// PortNumber its TCP port.
    /// </summary>
    public class EthernetPortInterface : PortInterfaceBase
    {
        private int portNumber;

        public EthernetPortInterface()
        {
            PortType = PortType.Ethernet;
        }

        public int PortNumber
        {
            get => portNumber;
            set
            {
                portNumber = value;
                RaisePropertyChanged("PortNumber");
            }
        }
    }
}
