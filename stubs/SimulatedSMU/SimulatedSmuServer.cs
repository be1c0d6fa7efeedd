// Stand-in for the SMU instrument (a device): the transport. It serves the simulated instrument
// on a TCP port of 127.0.0.1 (one thread per connection) or on a serial port, with the same loop.

using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SimulatedSMU
{
    /// <summary>
    /// Cuts the incoming bytes into commands: a text command ends at "\n" (a "\r" before it is
    /// dropped); a binary upload is its header up to the ',' before the payload (see
    /// SimulatedInstrument.GetBinaryLength) followed by exactly that many bytes. Each reply goes
    /// out in one write; nothing is sent unasked.
    /// </summary>
    public sealed class SimulatedSmuServer : IDisposable
    {
        /// <summary>
        /// Binary upload headers are short; longer lines (ASCII lists) are not checked for one.
        /// </summary>
        private const int MaxBinaryHeader = 80;

        private readonly object sync = new object();
        private readonly List<Stream> streams = new List<Stream>();
        private TcpListener listener;
        private SerialPort serialPort;

        public SimulatedSmuServer(SimulatedInstrument instrument)
        {
            Instrument = instrument;
        }

        public SimulatedInstrument Instrument { get; }

        /// <summary>
        /// The TCP port listened on, once started.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes a free port. Returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "SimulatedSMU accept" }.Start();
            return Port;
        }

        /// <summary>
        /// Serves on a serial port (for example one end of a pseudo-terminal pair) until stopped.
        /// </summary>
        public void StartSerial(string portName)
        {
            serialPort = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            serialPort.Open();
            Stream stream = serialPort.BaseStream;
            new Thread(() => Serve(stream)) { IsBackground = true, Name = "SimulatedSMU serial" }.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                client.NoDelay = true;
                new Thread(() =>
                {
                    using (client)
                    {
                        Serve(client.GetStream());
                    }
                }) { IsBackground = true, Name = "SimulatedSMU connection" }.Start();
            }
        }

        /// <summary>
        /// Serves one connection until it closes or the server stops.
        /// </summary>
        public void Serve(Stream stream)
        {
            lock (sync)
            {
                streams.Add(stream);
            }
            try
            {
                byte[] input = new byte[65536];
                int position = 0;
                int length = 0;
                List<byte> line = new List<byte>();
                while (true)
                {
                    if (position == length)
                    {
                        length = stream.Read(input, 0, input.Length);
                        position = 0;
                        if (length <= 0)
                        {
                            return;
                        }
                    }
                    byte b = input[position++];
                    if (b == (byte)'\n')
                    {
                        string text = Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                        line.Clear();
                        if (text.Trim() != "")
                        {
                            Send(stream, Instrument.Execute(text));
                        }
                        continue;
                    }
                    line.Add(b);
                    if (b == (byte)',' && line.Count <= MaxBinaryHeader)
                    {
                        string header = Encoding.UTF8.GetString(line.ToArray());
                        int size = Instrument.GetBinaryLength(header);
                        if (size >= 0)
                        {
                            byte[] payload = new byte[size];
                            int got = Math.Min(size, length - position);
                            Array.Copy(input, position, payload, 0, got);
                            position += got;
                            while (got < size)
                            {
                                int read = stream.Read(payload, got, size - got);
                                if (read <= 0)
                                {
                                    return;
                                }
                                got += read;
                            }
                            line.Clear();
                            Send(stream, Instrument.Execute(header, payload));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed or the server stopped.
            }
            finally
            {
                lock (sync)
                {
                    streams.Remove(stream);
                }
            }
        }

        private static void Send(Stream stream, byte[] reply)
        {
            if (reply != null)
            {
                stream.Write(reply, 0, reply.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Stops listening and closes every connection and the serial port.
        /// </summary>
        public void Stop()
        {
            listener?.Stop();
            lock (sync)
            {
                foreach (Stream stream in streams)
                {
                    stream.Dispose();
                }
                streams.Clear();
            }
            serialPort?.Close();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
