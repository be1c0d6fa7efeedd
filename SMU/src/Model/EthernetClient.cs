/*
 * Wraps one IPv4 TCP socket to exchange text commands and raw bytes with the host and port given
 * at construction. Open connects, building a new socket if Close has discarded the old one. Write
 * and SendMessage send UTF-8 bytes either in one piece or in ChunkSize pieces, and Query sends a
 * newline-terminated command, then reads until the reply ends in a newline. Read and ReadTo pull
 * raw or marker-terminated data. A per-call timeout argument overrides the socket timeout only for
 * that call, and a finally block restores the constructor value.
 */
namespace SMU.Model
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// Define a class to simplify ethernet TCPIP socket communications.
    /// </summary>
    public class EthernetClient : IComsClient
    { 
        #region Private Data

        /// <summary>
        /// Can only be changed through PortNumber while a socket exists and is not connected; Open
        /// reads it when connecting.
        /// </summary>
        private int port;
        private readonly string filename = "TB SMU LAN Log.txt";
        private readonly string host;
        private Socket socket;
        /// <summary>
        /// Baseline timeouts that are restored after any per-call override and applied again when
        /// Open rebuilds the socket.
        /// </summary>
        private readonly int receiveTimeout_ms;
        private readonly int sendTimeout_ms;
        /// <summary>
        /// Fixed at construction; when true, Write sends in ChunkSize pieces instead of with a
        /// single Send call.
        /// </summary>
        private readonly bool chunkBinaryWrite;
        private bool logToFile;
        /// <summary>
        /// Piece size for chunked writes, adjustable through ChunkSize; it must be positive for the
        /// chunk loop to advance.
        /// </summary>
        private int chunkSize = 1460;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the socket but does not connect it, so Open must succeed before Write, Query or
        /// SendMessage do anything. NoDelay starts false, so the TCP stack may coalesce small
        /// sends.
        /// </summary>
        public EthernetClient(string host, int port, int sendTimeout_ms, int receiveTimeout_ms, bool chunkBinaryWrite, bool logToFile = false)
        {
            this.LogToFile              = logToFile;
            this.receiveTimeout_ms      = receiveTimeout_ms;
            this.sendTimeout_ms         = sendTimeout_ms;
            this.socket                 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = receiveTimeout_ms, SendTimeout = sendTimeout_ms, NoDelay = false };
            this.host                   = host;
            this.port                   = port;
            this.chunkBinaryWrite       = chunkBinaryWrite;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads and writes the live socket, so a value set here is lost when Close drops the
        /// socket and Open builds a new one from the constructor timeouts. A Write(string) call
        /// with a timeout argument also puts back the constructor value.
        /// </summary>
        public int SendTimeout_ms
        {
            get
            {
                return this.socket.SendTimeout;
            }

            set
            {
                this.socket.SendTimeout = value;
            }
        }

        /// <summary>
        /// Has the same lifetime as SendTimeout_ms; ReadTo resets it to the constructor value on
        /// every call, and Read and Query reset it after an override.
        /// </summary>
        public int ReceiveTimeout_ms
        {
            get
            {
                return this.socket.ReceiveTimeout;
            }

            set
            {
                this.socket.ReceiveTimeout = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                if (this.socket == null)
                {
                    return false;
                }

                return this.socket.Connected;
            }
        }

        /// <summary>
        /// Returns false and ignores assignments while no socket exists; a value set here is not
        /// carried over when Open rebuilds the socket.
        /// </summary>
        public bool NoDelay
        {
            get
            {
                if (this.socket == null)
                {
                    return false;
                }
                return this.socket.NoDelay;
            }
            set
            {
                if (this.socket != null)
                {
                    this.socket.NoDelay = value;
                }
            }
        }

        public bool LogToFile
        {
            get
            {
                return this.logToFile;
            }

            set
            {
                this.logToFile = value;
            }
        }

        public int ChunkSize
        {
            get
            {
                return this.chunkSize;
            }

            set
            {
                this.chunkSize = value;
            }
        }

        public string PortName
        {
            get
            {
                return this.host;
            }
        }

        /// <summary>
        /// The setter is ignored while connected and also after Close, because the socket stays
        /// null until Open rebuilds it.
        /// </summary>
        public int PortNumber
        {
            get
            {
                return port;
            }

            set
            {
                if (this.socket != null && this.socket.Connected == false)
                {
                    this.port = value;
                }
            }
        }

        public int DataPointCount
        {
            get
            {
                return 1000;
            }
        }

        public PortType ConnectionType
        {
            get
            {
                return PortType.Ethernet;
            }
        }

        public string ConnectionInfo
        {
            get
            {
                return "LAN : " + host + " Port " + port;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connect blocks until it succeeds or throws; the return value reports Connected
        /// afterwards.
        /// </summary>
        public bool Open()
        {
            this.WriteLog("\n\nOpen:Starting\n");
            if (this.socket == null)
            {
                this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = this.receiveTimeout_ms, SendTimeout = this.sendTimeout_ms, NoDelay = false };
            }
            this.socket.Connect(this.host, this.port);
            this.WriteLog("Open:Finished\n");

            return this.socket.Connected;
        }

        /// <summary>
        /// Must follow a successful Open: a second call in a row finds the socket null and throws
        /// NullReferenceException.
        /// </summary>
        public void Close()
        {
            this.socket.Close();
            this.socket = null;

            this.WriteLog("Close:Socket Closed\n");
        }

        /// <summary>
        /// Encodes the string as UTF-8 and sends it through the byte overload, so the returned
        /// count is bytes, not characters. The finally block restores the constructor send timeout
        /// even when the send throws.
        /// </summary>
        public int Write(string data, int writeTimeout = -1)
        {
            if (this.socket == null || this.socket.Connected == false)
            {
                Console.WriteLine("\tSocket has not been opened. Call 'OpenSocket()' first. (Write(string data))");
                return 0;
            }

            if (writeTimeout != -1)
            {
                this.socket.SendTimeout = writeTimeout;
            }
            try
            {
                return this.Write(Encoding.UTF8.GetBytes(data));
            }
            catch
            {
                throw;
            }
            finally
            {
                if (writeTimeout != -1)
                {
                    this.socket.SendTimeout = this.sendTimeout_ms;
                }
            }
        }

        public int Write(byte[] data)
        {
            return this.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Copies count bytes starting at offset into a private array, so data must hold at least
        /// offset + count bytes; the copy is what gets sent.
        /// </summary>
        public int Write(byte[] data, int offset, int count)
        {
            this.WriteLog("Write:Start\n");
            if (this.socket == null || this.socket.Connected == false)
            {
                Console.WriteLine("\tSocket has not been opened. Call 'OpenSocket()' first.");
                return 0;
            }

            byte[] cachedData = new byte[count];

            for (int i = 0; i < count; i++)
            {
                cachedData[i] = data[offset + i];
            }

            int bytesWritten = 0;

            // With ChunkSize 1460 and 3000 bytes, the loop sends 1460, 1460 and then the remaining
            // 80. bytesWritten adds up the requested lengths, not the values Send returns.
            if (this.chunkBinaryWrite == true)
            {
                this.WriteLog("Write:Chunking Write " + this.chunkSize + " bytes at a time.\n");
                int index = 0;
                while (index < cachedData.Length)
                {
                    int currentOffset = index;

                    // When fewer than ChunkSize bytes remain, send only the remainder so the slice
                    // never runs past the array.
                    if (currentOffset + this.chunkSize > cachedData.Length)
                    {
                        this.socket.Send(cachedData, currentOffset, cachedData.Length - currentOffset, SocketFlags.None);
                        bytesWritten += (cachedData.Length - currentOffset);
                        index += (cachedData.Length - currentOffset);
                        this.WriteLog("Write:Sent:\n========\n" +  System.Text.Encoding.UTF8.GetString(Helpers.RangeSubset(cachedData, currentOffset, cachedData.Length - currentOffset)) + "\n========\n");
                        this.WriteLog("Write:Written bytes " + currentOffset + " to " + cachedData.Length + "\n");
                    }
                    else
                    {
                        this.socket.Send(cachedData, currentOffset, this.chunkSize, SocketFlags.None);
                        bytesWritten += this.chunkSize;
                        index += this.chunkSize;
                        this.WriteLog("Write:Sent:\n========\n"  + Encoding.UTF8.GetString(Helpers.RangeSubset(cachedData, currentOffset, this.chunkSize)) + "\n========\n");
                        this.WriteLog("Write:Written bytes " + currentOffset + " to " + (currentOffset + this.chunkSize) + "\n");
                    }
                }
                this.WriteLog("Write:Finished\n");
            }
            else
            {
                bytesWritten = this.socket.Send(cachedData);
                this.WriteLog("Write:Send" + bytesWritten + "\n");
                this.WriteLog("Write:Finished\n");
            }
            return bytesWritten;
        }

        /// <summary>
        /// Makes one Receive call for at most count bytes into a scratch array, then copies what
        /// arrived into buffer at offset; the result can be smaller than count. The socket must
        /// already exist.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int readTimeout = -1)
        {
            this.WriteLog("Read:Start\n");

            if (readTimeout != -1)
            {
                this.socket.ReceiveTimeout = readTimeout;
            }

            int bytesRead = 0;

            byte[] cachedBuffer = new byte[count];

            try
            {
                // Blocks until data arrives; a receive timeout surfaces as an exception, which is
                // logged and rethrown.
                bytesRead = this.socket.Receive(cachedBuffer);

                for (int i = 0; i < bytesRead; i++)
                {
                    buffer[offset + i] = cachedBuffer[i];
                }
                this.WriteLog("Read:Read " + bytesRead + " bytes\n");
            }
            catch (Exception e)
            {
                this.WriteLog("Read:Exception:\n" + e + "\n");
                throw;
            }
            finally
            {
                if (readTimeout != -1)
                {
                    this.socket.ReceiveTimeout = this.receiveTimeout_ms;
                    this.WriteLog("Read:Finished\n");
                }
            }
            return bytesRead;
        }

        /// <summary>
        /// Returns null instead of throwing when the socket is not connected. The command is
        /// trimmed and sent with one trailing newline, and the reply is built up over several
        /// Receive calls until it ends in a newline.
        /// </summary>
        public string Query(string message, int readTimeout = -1)
        {
            if (this.socket == null || this.socket.Connected == false)
            {
                Console.WriteLine("\tSocket has not been opened. Call 'OpenSocket()' first. (Query(string message, int readTimeout = -1))");
                return null;
            }

            if (readTimeout != -1)
            {
                this.socket.ReceiveTimeout = readTimeout;
            }

            string result;
            try
            {
                this.WriteLog("Query:\nWrite:\n");
                this.Write(Encoding.UTF8.GetBytes(message.Trim() + "\n"));
                this.WriteLog(message.Trim() + "\n");

                result = "";
                System.Threading.Thread.Sleep(5);

                // Scratch buffer; after each Receive only the bytes actually received are copied
                // out and decoded.
                byte[] rawBuffer = new byte[1000000];

                this.WriteLog("Query:Starting Read:\n");
                while (true)
                {
                    // Blocks until data arrives or the receive timeout throws; a closed peer
                    // returns 0 bytes, which ends the read with an exception.
                    int received = this.socket.Receive(rawBuffer);
                    if (received == 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }

                    byte[] receiveBuffer = new byte[received];
                    Array.Copy(rawBuffer, receiveBuffer, received);

                    string partialResult = Encoding.UTF8.GetString(receiveBuffer);

                    result += partialResult;

                    this.WriteLog(partialResult);

                    // Strips the newline and then one carriage return if present: a reply of 1.23
                    // followed by CR LF is returned as 1.23, and a bare newline becomes an empty
                    // string.
                    if (CheckEom("\n", result))
                    {
                        result = result.Substring(0, result.Length - 1);
                        if (result.Length > 0 && result.Last() == '\r')
                        {
                            result = result.Substring(0, result.Length - 1);
                        }
                        this.WriteLog("Query:Found EOM\n");
                        break;
                    }
                    System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception e)
            {
                this.WriteLog("Exception:\n"+e+"\n");
                throw;
            }
            finally
            {
                if (readTimeout != -1)
                {
                    this.socket.ReceiveTimeout = this.receiveTimeout_ms;
                }
                this.WriteLog("Query:Finished\n");
            }

            return result;
        }

        /// <summary>
        /// Uses the same framing as the send step of Query, trimmed text plus one newline, but
        /// reads nothing back.
        /// </summary>
        public void SendMessage(string message)
        {
            if (this.socket == null || this.socket.Connected == false)
            {
                Console.WriteLine("\tSocket has not been opened. Call 'OpenSocket()' first. (SendMessage(string message))");
                return;
            }

            this.WriteLog("SendMessage:Start\n");

            this.Write(Encoding.UTF8.GetBytes(message.Trim() + "\n"));
            this.WriteLog("SendMessage:Sent:" + message.Trim() +"\n");
            this.WriteLog("SendMessage:Finished\n");
        }

        /// <summary>
        /// Receives up to 1460 bytes at a time until the accumulated text ends with endMarker, and
        /// returns it with the marker still attached. Unlike Query it does not check the socket
        /// first, and its finally block restores the constructor receive timeout even when no
        /// readTimeout was given.
        /// </summary>
        public string ReadTo(string endMarker, int readTimeout = -1)
        {
            string result = "";

            if (readTimeout != -1)
            {
                this.socket.ReceiveTimeout = readTimeout;
            }

            try
            {
                this.WriteLog("ReadTo:\n");
                byte[] rawBuffer = new byte[1460];

                do
                {
                    int received = this.socket.Receive(rawBuffer);
                    if (received == 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }

                    byte[] receiveBuffer = new byte[received];
                    Array.Copy(rawBuffer, receiveBuffer, received);

                    string partialresult = Encoding.UTF8.GetString(receiveBuffer);
                    result += partialresult;

                    this.WriteLog(partialresult);
                }
                while (CheckEom(endMarker, result) == false);
                this.WriteLog("ReadTo:Found EOM\n");
                return result;
            }
            catch (Exception e)
            {
                this.WriteLog("ReadTo:Exception:\n"+e+"\n");
                throw;
            }
            finally
            {
                this.socket.ReceiveTimeout = this.receiveTimeout_ms;
                this.WriteLog("ReadTo:Finished\n");
            }
        }

        /// <summary>
        /// Applies string.EndsWith to the whole accumulated text; an empty endMarker always
        /// matches, which ends ReadTo after its first receive.
        /// </summary>
        public static bool CheckEom(string endMarker, string message)
        {
            return message.EndsWith(endMarker);
        }

        public void ClearBuffer()
        {
        }

        /// <summary>
        /// No file is touched unless LogToFile is true.
        /// </summary>
        private void WriteLog(string text)
        {
            if(this.logToFile == true)
            {
                WriteToLogFile(text);
            }      
        }

        /// <summary>
        /// Opens the desktop log file in append mode, writes, and closes it on every call; the file
        /// is created on first use.
        /// </summary>
        private void WriteToLogFile(string text)
        {
            using (FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\" + this.filename, FileMode.Append, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.Write(text);
            }
        }
        #endregion
    }
}
