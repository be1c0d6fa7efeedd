using System.IO.Ports;

namespace SMU.Model
{
    /// <summary>
    /// Makes the client for a connection: a SerialClient for a USB (COM) port, an EthernetClient
    /// for a network instrument. Neither is opened here.
    /// </summary>
    public static class ComsClient
    {
        /// <summary>
        /// The USB port is a virtual COM port, so the line settings only have to match each other:
        /// 115200 baud, 8 data bits, no parity, one stop bit.
        /// </summary>
        public const int BaudRate = 115200;

        public static IComsClient GetConnection(string portName, int sendTimeout_ms = 20000, int receiveTimeout_ms = 2000, bool chunkBinaryWrite = false)
        {
            return new SerialClient(portName, BaudRate, Parity.None, 8, StopBits.One, sendTimeout_ms, receiveTimeout_ms, chunkBinaryWrite);
        }

        public static IComsClient GetNetConnection(string host, int port, int sendTimeout_ms, int receiveTimeout_ms, bool chunkBinaryWrite)
        {
            return new EthernetClient(host, port, sendTimeout_ms, receiveTimeout_ms, chunkBinaryWrite);
        }
    }
}
