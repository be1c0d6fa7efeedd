/*
 * Wraps a System.IO.Ports serial port to exchange text commands and raw bytes through the same
 * member set as the Ethernet client. Open opens the port and discards any bytes already waiting.
 * Write sends strings or byte ranges, optionally in fixed pieces with a pause after each, and
 * Query clears stale input, sends a line and polls for a newline-terminated reply until the read
 * timeout has passed. Read, ReadTo and ReadBytesTo pull raw or marker-terminated data, and each of
 * them, along with Query and Write(string), restores the constructor timeout in a finally block.
 */
namespace SMU.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Text;
    using System.Threading;

    public class SerialClient : IComsClient
    {
        #region Private Data

        private readonly SerialPort port;
        private readonly int receiveTimeout_ms;
        private readonly int sendTimeout_ms;
        private readonly bool chunkBinaryWrite;
        /// <summary>
        /// Fixed piece size for chunked writes; unlike the Ethernet client, it cannot be changed
        /// after construction.
        /// </summary>
        private readonly int chunkSize = 1000;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the port but does not open it; Open must succeed before Write or Query do
        /// anything.
        /// </summary>
        public SerialClient(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, int sendTimeout_ms, int receiveTimeout_ms, bool chunkBinaryWrite)
        {
            this.receiveTimeout_ms = receiveTimeout_ms;
            this.sendTimeout_ms = sendTimeout_ms;

            this.port = new SerialPort(portName, baudRate, parity, dataBits, stopBits) { ReadTimeout = receiveTimeout_ms, WriteTimeout = sendTimeout_ms };

            this.chunkBinaryWrite = chunkBinaryWrite;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Closes and disposes the port when the garbage collector finalizes this object.
        /// </summary>
        ~SerialClient()
        {
            if (this.port != null)
            {
                this.port.Close();
                this.port.Dispose();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Write(string) resets this to the constructor value on every call, so a value set here
        /// lasts only until the next string write.
        /// </summary>
        public int SendTimeout_ms
        {
            get
            {
                return this.port.WriteTimeout;
            }

            set
            {
                this.port.WriteTimeout = value;
            }
        }

        /// <summary>
        /// Read, ReadTo, ReadBytesTo and Query reset this to the constructor value on every call,
        /// so a value set here is replaced after the next read.
        /// </summary>
        public int ReceiveTimeout_ms
        {
            get
            {
                return this.port.ReadTimeout;
            }

            set
            {
                this.port.ReadTimeout = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                if (this.port == null)
                {
                    return false;
                }

                return this.port.IsOpen;
            }
        }

        /// <summary>
        /// Always false; assignments are discarded.
        /// </summary>
        public bool NoDelay
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        public string PortName
        {
            get
            {
                return this.port.PortName;
            }
        }

        public int DataPointCount
        {
            get
            {
                return 500;
            }
        }

        public PortType ConnectionType
        {
            get
            {
                return PortType.USB;
            }
        }

        public string ConnectionInfo
        {
            get
            {
                return "USB : " + PortName;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Clearing right after opening drops bytes the device sent earlier, so they are not read
        /// as part of the first reply.
        /// </summary>
        public bool Open()
        {
            this.port.Open();
            
            ClearBuffer();

            return this.port.IsOpen;
        }

        public void Close()
        {
            this.port.Close();
        }

        /// <summary>
        /// Sends through SerialPort.Write, which encodes with the port's Encoding, and returns
        /// data.Length, a character count rather than a byte count.
        /// </summary>
        public int Write(string data, int writeTimeout = -1)
        {
            if (this.port == null || this.port.IsOpen == false)
            {
                Console.WriteLine("\tPort has not been opened. Call 'Open()' first.");
                return 0;
            }

            if (writeTimeout != -1)
            {
                this.port.WriteTimeout = writeTimeout;
            }
            try
            {
                this.port.Write(data);

                return data.Length;
            }
            catch
            {
                throw;
            }
            finally
            {
                this.port.WriteTimeout = this.sendTimeout_ms;
            }
        }

        public int Write(byte[] buffer)
        {
            return this.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes straight from the caller's buffer without copying. With chunking on, 2500 bytes
        /// from offset 0 go out as 1000, 1000 and 500, each followed by a 10 ms sleep, so the call
        /// takes at least 30 ms.
        /// </summary>
        public int Write(byte[] buffer, int offset, int count)
        {
            if (this.port == null || this.port.IsOpen == false)
            {
                Console.WriteLine("\tPort has not been opened. Call 'Open()' first.");
                return 0;
            }

            if (this.chunkBinaryWrite == true)
            {
                int index = offset;
                int bytesWritten = 0;
                int end = offset + count;

                while (index < end)
                {
                    int currentOffset = index;

                    if (currentOffset + this.chunkSize > end)
                    {
                        this.port.Write(buffer, currentOffset, end - currentOffset);
                        bytesWritten += (end - currentOffset);
                        index += (end - currentOffset);
                    }
                    else
                    {
                        this.port.Write(buffer, currentOffset, this.chunkSize);
                        bytesWritten += this.chunkSize;
                        index += this.chunkSize;
                    }

                    // The pause follows every piece, including the last.
                    Thread.Sleep(10);
                }
                return bytesWritten;
            }
            else
            {
                this.port.Write(buffer, offset, count);
                return count;
            }
        }
        /// <summary>
        /// Returns whatever a single SerialPort.Read delivers, which may be fewer than count bytes;
        /// a timeout surfaces as the port's exception.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int readTimeout = -1)
        {
            if (readTimeout != -1)
            {
                this.port.ReadTimeout = readTimeout;
            }

            int bytesRead = 0;
            try
            {
                bytesRead = this.port.Read(buffer, offset, count);

            }
            catch
            {
                throw;
            }
            finally
            {
                this.port.ReadTimeout = this.receiveTimeout_ms;
            }

            return bytesRead;
        }

        /// <summary>
        /// Reads up to 256 bytes per call, decodes each batch as UTF-8 and appends it, looping
        /// until the text ends with endMarker; the marker stays on the result.
        /// </summary>
        public string ReadTo(string endMarker, int readTimeout = -1)
        {
            string result = "";

            if (readTimeout != -1)
            {
                this.port.ReadTimeout = readTimeout;
            }

            try
            {
                do
                {
                    int bufferLength = 256;
                    byte[] rawBuffer = new byte[bufferLength];
                    // SerialPort.Read blocks until at least one byte is available or throws on
                    // timeout.
                    int received = this.port.Read(rawBuffer, 0, bufferLength);

                    byte[] receiveBuffer = new byte[received];
                    Array.Copy(rawBuffer, receiveBuffer, received);

                    result += Encoding.UTF8.GetString(receiveBuffer);

                } while (CheckEom(endMarker, result) == false);

                return result;
            }
            catch
            {
                throw;
            }
            finally
            {
                this.port.ReadTimeout = this.receiveTimeout_ms;
            }
        }

        /// <summary>
        /// Runs the same loop as ReadTo but collects the raw bytes, so binary payloads come back
        /// undecoded; the decoded returnString is used only to detect endMarker.
        /// </summary>
        public byte[] ReadBytesTo(string endMarker, int readTimeout = -1)
        {
            string returnString = "";

            List<byte> returnValue = new List<byte>();

            if (readTimeout != -1)
            {
                this.port.ReadTimeout = readTimeout;
            }

            try
            {
                do
                {
                    int bufferLength = 256;
                    byte[] rawBuffer = new byte[bufferLength];
                    int received = this.port.Read(rawBuffer, 0, bufferLength);

                    byte[] receiveBuffer = new byte[received];
                    Array.Copy(rawBuffer, receiveBuffer, received);

                    returnValue.AddRange(receiveBuffer);

                    returnString += Encoding.UTF8.GetString(receiveBuffer);

                } while (CheckEom(endMarker, returnString) == false);

                return returnValue.ToArray();
            }
            catch
            {
                throw;
            }
            finally
            {
                this.port.ReadTimeout = this.receiveTimeout_ms;
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when the port is closed, and also when no newline
        /// arrives before the timeout.
        /// </summary>
        public string Query(string message, int readTimeout = -1)
        {
            if (this.port == null || this.port.IsOpen == false)
            {
                Console.WriteLine("\tPort has not been opened. Call 'Open()' first. (Query(string message, int readTimeout = -1))");
                return "";
            }

            // Discarding unread input first keeps a leftover reply to an earlier command from
            // being taken as the answer to this one.
            ClearBuffer();

            if (readTimeout != -1)
            {
                this.port.ReadTimeout = readTimeout;
            }

            try
            {
                // WriteLine appends the port's NewLine setting to the trimmed message.
                this.port.WriteLine(message.Trim());
                Thread.Sleep(5);
                string result = "";

                int bufferLength = 100000;
                byte[] rawBuffer = new byte[bufferLength];
                DateTime start = DateTime.Now;
                // Measures elapsed wall-clock time against ReadTimeout instead of relying on the
                // port's blocking timeout; with ReadTimeout 2000 the loop polls for about two
                // seconds.
                while ((DateTime.Now - start).TotalMilliseconds < this.port.ReadTimeout)
                {
                    int readLength = bufferLength;
                    // Limits each read to the bytes already buffered, capped at the size of the
                    // scratch array.
                    if (this.port.BytesToRead < readLength)
                    {
                        readLength = this.port.BytesToRead;
                    }

                    int received = this.port.Read(rawBuffer, 0, readLength);

                    byte[] receiveBuffer = new byte[received];
                    Array.Copy(rawBuffer, receiveBuffer, received);

                    result += Encoding.UTF8.GetString(receiveBuffer);
                    // On a trailing newline the reply is returned through Trim, which strips the
                    // newline, any carriage return and any leading or trailing spaces.
                    if (CheckEom("\n", result) == true)
                    {
                        return result.Trim();
                    }
                }
                return "";
            }
            catch
            {
                throw;
            }
            finally
            {
                this.port.ReadTimeout = this.receiveTimeout_ms;
            }
        }

        /// <summary>
        /// Applies the same EndsWith test as the Ethernet client; an empty marker matches any text.
        /// </summary>
        public static bool CheckEom(string endMarker, string message)
        {
            return message.EndsWith(endMarker);
        }

        /// <summary>
        /// Reads and discards exactly the bytes reported as waiting when the call is made; bytes
        /// that arrive afterwards remain.
        /// </summary>
        public void ClearBuffer()
        {
            if (this.port.BytesToRead > 0)
            {
                byte[] buffer = new byte[this.port.BytesToRead];
                this.port.Read(buffer, 0, buffer.Length);
            }
        }
        #endregion
    }
}
