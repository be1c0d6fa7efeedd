/*
 * Defines the port kinds and the contract for a communications client that opens, writes text or
 * bytes, reads bytes or up to a marker, and queries. The read, write and query calls take an
 * optional timeout that defaults to -1. This is separate from the SendTimeout_ms and
 * ReceiveTimeout_ms properties.
 */
namespace SMU.Model
{
    public enum PortType
    {
        USB,
        Ethernet,
        GPIB
    }

    public interface IComsClient
    {
        int DataPointCount { get; }
        PortType ConnectionType { get; }
        string PortName { get; }
        bool IsOpen { get; }
        int SendTimeout_ms { get; set; }
        int ReceiveTimeout_ms { get; set; }
        string ConnectionInfo { get; }
        bool NoDelay { get; set; }

        bool Open();
        void Close();
        int Write(string data, int writeTimeout = -1);
        int Write(byte[] data);
        int Write(byte[] buffer, int offset, int count);
        int Read(byte[] buffer, int offset, int count, int readTimeout = -1);
        string ReadTo(string endMarker, int readTimeout = -1);
        string Query(string command, int readTimeout = -1);
        void ClearBuffer();
    }
}
