/*
 * Drives the instrument link end to end against a simulated SMU that each test starts in-process,
 * either on a loopback TCP port picked by the OS or on one end of a socat pseudo-terminal pair.
 * Most tests build a port and let TopLevelModel.IdentifyPort match the *IDN? reply against the
 * shipped descriptions. The port then goes to Connect, which copies the matched settings into a
 * new SMUModel before connecting. Connected models are disconnected in finally blocks, so a failed
 * assertion does not leave a model in ConnectedInstruments for later tests. WaitFor polls for
 * state that the model's background polling sets.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Instrument;
using SimulatedSMU;
using SMU.Model;
using Xunit;

namespace SMU.Tests
{
    /// <summary>
    /// The instrument link through SMUModel and the classes it drives, against the simulated
    /// instrument started in-process on a free loopback port (or behind a socat pseudo-terminal
    /// pair for the serial path). The simulated load is 1 kOhm; its start-up setup sources a
    /// steady 1 V with a 100 mA limit, measuring current (primary) and voltage.
    /// </summary>
    public class InstrumentLinkTests
    {
        /// <summary>
        /// Runs before any test body, so the instrument-types file shipped beside the test assembly
        /// is set before TopLevelModel.Instance first reads the known instrument types.
        /// </summary>
        static InstrumentLinkTests()
        {
            SMUConstants.InstrumentTypes = Path.Combine(AppContext.BaseDirectory, "SydaNiaInstrumentControl.tbx");
        }

        /// <summary>
        /// Checks condition every 20 ms. It returns true as soon as the condition holds, even on
        /// the first check. It returns false rather than throwing once more than timeout_ms have
        /// passed, so callers wrap it in Assert.True.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int timeout_ms = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeout_ms)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// A port that IdentifyPort filled in hands its description to the model before
        /// SetPortAndConnect. An unidentified port, such as the missing serial device, keeps the
        /// model's own settings. The model is returned even when connecting failed, so tests read
        /// IsConnected and CommsError afterwards.
        /// </summary>
        private static SMUModel Connect(PortInterfaceBase port)
        {
            SMUModel model = new SMUModel(TopLevelModel.Instance.KnownInstrumentTypes);
            if (port.InstSetings != null)
            {
                model.InstrumentSettings = port.InstSetings;
            }
            model.SetPortAndConnect(port);
            return model;
        }

        [Fact]
        public void ShippedDescriptionsMatchTheModeQueryAndNameTheRanges()
        {
            Dictionary<string, CHNL_MODE> modes = TopLevelModel.Instance.GetModesDictionary(true);
            // The descriptions are expected to load in this order, and each IdnKey is the model
            // name the simulator reports.
            Assert.Equal(new[] { "SMU4201", "SMU4001" }, TopLevelModel.Instance.KnownInstrumentTypes.Select(i => i.IdnKey));
            foreach (GenericInstrument instrument in TopLevelModel.Instance.KnownInstrumentTypes)
            {
                Assert.Equal(9, instrument.ModeLookup.Count);
                // Every mode an instrument can report must be a key of GetModesDictionary(true)
                // and must carry a command header.
                Assert.All(instrument.ModeLookup, l => Assert.True(modes.ContainsKey(l.ModeReturned) && l.ModeCmdHeader != null));
                Assert.Contains("200nA", instrument.Limits.CurrentRanges);
                Assert.Contains("2µA", instrument.Limits.CurrentRanges);
                Assert.Contains("200V", instrument.Limits.VoltageRanges);
            }
        }

        [Fact]
        public async Task ConnectIdentifiesReadsTheLiveStateAndDisconnects()
        {
            using SimulatedSmuServer server = new SimulatedSmuServer(new SimulatedInstrument("SMU4201"));
            // Start(0) binds any free port and returns the one chosen, so tests running side by
            // side get separate simulators.
            EthernetPortInterface port = new EthernetPortInterface() { PortName = "127.0.0.1", PortNumber = server.Start(0) };

            // On a known model IdentifyPort fills InstSetings and InstType on the port itself;
            // Connect relies on both.
            Assert.True(TopLevelModel.Instance.IdentifyPort(port));
            Assert.Equal("SMU4201", port.InstSetings.Name);
            Assert.Equal(InstrumentType.SMU, port.InstType);

            SMUModel model = Connect(port);
            try
            {
                Assert.True(model.IsConnected);
                Assert.False(model.CommsError);
                Assert.Equal("SMU4201", model.Model);
                Assert.Equal("100001", model.SerialNumber);
                Assert.Contains(model, TopLevelModel.Instance.ConnectedInstruments);

                Channel channel = model.Channels[0];
                Assert.Equal(CHNL_MODE.CHNL_MODE_SV, channel.LiveMode);
                Assert.Equal("Steady", channel.LevelShape);
                Assert.Equal(1.0, channel.SetLevel1);
                Assert.Equal(0.1, channel.SetLimit, 6);
                Assert.Equal("Voltage", channel.SourceName);
                Assert.Equal(MeasurementType.Current, channel.PrimaryMeasurement);
                Assert.Equal("A", channel.PrimaryUnit);
                Assert.Equal("V", channel.SecondaryUnit);
                Assert.IsType<OpenOffState>(channel.OffState);
                Assert.IsType<MathNone>(channel.Math);
                Assert.False(channel.IsOn);

                // A command the instrument does not know comes back through *ESR? and the error queue.
                model.SendCommand("SOURce:BOGus 1");
                Assert.Contains("CME SOURce:BOGus 1", model.MessagesESR);
                Assert.Contains("Undefined header", model.MessagesESR);
            }
            finally
            {
                // Disconnect must also remove the model from ConnectedInstruments and reset Model
                // to "None", which the checks after the finally block confirm.
                model.Disconnect();
            }
            Assert.False(model.IsConnected);
            Assert.Equal("None", model.Model);
            Assert.DoesNotContain(model, TopLevelModel.Instance.ConnectedInstruments);

            // A peer that closes in the middle of a reply ends the query with an error, not a wait
            // that never ends.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Open can succeed before AcceptSocket runs because the listener queues the
                // pending connection.
                var client = new EthernetClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 1000, 60000, false);
                Assert.True(client.Open());
                using var peer = listener.AcceptSocket();
                // The query runs on a task so this thread can act as the peer while the query
                // waits for its reply.
                var query = Task.Run(() => client.Query("*IDN?"));
                // Receive takes the *IDN? command off the socket. Then three bytes are sent and
                // both directions are shut down before any end of line.
                peer.Receive(new byte[100]);
                peer.Send(System.Text.Encoding.ASCII.GetBytes("SMU"));
                peer.Shutdown(SocketShutdown.Both);
                // WaitAsync caps the wait at 5 s: a hang ends in TimeoutException, so the test
                // passes only if the query itself fails with a SocketException.
                await Assert.ThrowsAsync<SocketException>(() => query.WaitAsync(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AnIdnNamingNoKnownModelLeavesThePortUnconnectable()
        {
            using SimulatedSmuServer server = new SimulatedSmuServer(new SimulatedInstrument("XYZ9000"));
            EthernetPortInterface port = new EthernetPortInterface() { PortName = "127.0.0.1", PortNumber = server.Start(0) };

            // No description matches the reported model, so the port is left with
            // InstrumentType.None and no settings, and Connect would install none.
            Assert.False(TopLevelModel.Instance.IdentifyPort(port));
            Assert.Equal(InstrumentType.None, port.InstType);
            Assert.Null(port.InstSetings);
        }

        [Fact]
        public void ASerialPortThatCannotBeOpenedEndsInTheCommsError()
        {
            // A plain PortInterfaceBase takes the serial path. The device file does not exist, so
            // the open fails and the model reports CommsError and stays unconnected instead of
            // throwing.
            SMUModel model = Connect(new PortInterfaceBase() { PortName = "/dev/no-such-smu-port" });

            Assert.True(model.CommsError);
            Assert.False(model.IsConnected);
        }

        [Fact]
        public void EveryMenuSoftKeyOfTheShippedDescriptionsIsAnsweredWithoutError()
        {
            // Each description runs against a simulator of its own model, so every soft key is
            // tried on the instrument it describes.
            foreach (GenericInstrument instrument in TopLevelModel.Instance.KnownInstrumentTypes)
            {
                using SimulatedSmuServer server = new SimulatedSmuServer(new SimulatedInstrument(instrument.IdnKey));
                EthernetPortInterface port = new EthernetPortInterface() { PortName = "127.0.0.1", PortNumber = server.Start(0) };
                Assert.True(TopLevelModel.Instance.IdentifyPort(port));
                SMUModel model = Connect(port);
                try
                {
                    // Same, not Equal: Connect must install the very description object that
                    // IdentifyPort matched.
                    Assert.Same(instrument, model.InstrumentSettings);
                    List<SoftKey> keys = model.InstrumentSettings.Menu.SelectMany(m => m.OtherSettings).ToList();
                    Assert.NotEmpty(keys);
                    foreach (SoftKey key in keys)
                    {
                        // Each example is a whole command line: the text after its first space is
                        // the parameter typed in the Menu dialog, which builds the command as here.
                        Assert.NotEmpty(key.ExampleList);
                        foreach (Example example in key.ExampleList)
                        {
                            // IndexOf returns -1 when there is no space, and Substring(0) then
                            // keeps the whole text. An example "CMD 2.5" gives parameter "2.5",
                            // and string.Format on the key's command must rebuild "CMD 2.5"
                            // exactly.
                            string parameter = key.ParameterType == SoftKeyParameterType.None ? "" : example.Command.Substring(example.Command.IndexOf(' ') + 1);
                            string command = string.Format(key.Command, parameter);
                            Assert.Equal(example.Command, command);
                            if (key.Query)
                            {
                                // Queries must return non-blank text. Commands do not report
                                // failure here; their errors show up in MessagesESR, which is
                                // checked after the loop.
                                Assert.NotEqual("", model.SendQueryLocked(command + "\n").Trim());
                            }
                            else
                            {
                                model.SendCommand(command);
                            }
                        }
                    }
                    // CME and EXE are the command and execution error bits of the IEEE 488.2 event
                    // status register.
                    Assert.DoesNotContain(model.MessagesESR, m => m.StartsWith("CME") || m.StartsWith("EXE"));
                    Assert.False(model.CommsError);
                }
                finally
                {
                    model.Disconnect();
                }
            }
        }

        [Fact]
        public void PollLoopRunStopAndResultsReadBack()
        {
            // One point every 0.1 ms, so the buffer outgrows one read of DataPointCount (1000) points.
            using SimulatedSmuServer server = new SimulatedSmuServer(new SimulatedInstrument("SMU4201", 0.1));
            SMUModel model = Connect(new EthernetPortInterface() { PortName = "127.0.0.1", PortNumber = server.Start(0) });
            // The GUID keeps parallel runs from writing the same results file.
            string file = Path.Combine(Path.GetTempPath(), $"smu-results-{Guid.NewGuid()}.csv");
            try
            {
                bool newData = false;
                model.NewData += (s, e) => newData = true;
                Channel channel = model.Channels[0];

                // RunStop(true) starts the measurement. From then on the poll loop updates the
                // channel readings, the CV/CC flags and BufferCount in the background, and WaitFor
                // watches for those updates.
                model.RunStop(true);
                // The status (LSR) is read at most every 0.8 s.
                Assert.True(WaitFor(() => model.IsRunning && channel.PrimaryValue > 0 && channel.IsCV && model.BufferCount > 2500));
                // Over the 1 kOhm load at 1 V the current is 1 / 1000 = 0.001 A, and the channel
                // regulates voltage, so CV is set and CC is not.
                Assert.Equal(0.001, channel.PrimaryValue, 9);
                Assert.Equal(1.0, channel.SecondaryValue, 9);
                Assert.False(channel.IsCC);

                model.RunStop(false);
                // Both the run flag dropping and at least one NewData event are awaited before the
                // buffer is read.
                Assert.True(WaitFor(() => !model.IsRunning && newData));

                int count = 0;
                DateTime start = DateTime.MinValue;
                // BufferStatus returns the point count and start time through its ref parameters;
                // these are the totals the read must match.
                model.BufferStatus(ref count, ref start);
                List<int> progress = new List<int>();
                BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
                worker.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);

                SMUDataPoints points = new ResultsReader(model, worker).Read(true);

                Assert.Equal(count, points.Points.Count);
                Assert.Equal(start, points.StartTime);
                // One progress report per read of up to 1000 points: for example, 2600 points give
                // (2600 + 999) / 1000 = 3 reports.
                Assert.Equal((count + 999) / 1000, progress.Count);
                Assert.All(progress, p => Assert.InRange(p, 1, 99));
                // Indexes run from 0 to count - 1 with no gap or repeat across read boundaries.
                Assert.Equal(Enumerable.Range(0, count).Select(i => (uint)i), points.Points.Select(p => p.Index));
                Assert.All(points.Points, p => Assert.True(p.VoltageV == 1.0 && p.CurrentA == 0.001 && p.CV && !p.CC && p.Mode == CHNL_MODE.CHNL_MODE_SV));
                SMUDataPoint last = points.Points[count - 1];

                // The read emptied the buffer.
                model.BufferStatus(ref count, ref start);
                Assert.Equal(0, count);
                Assert.False(model.DataWaiting);

                // The file carries the columns the data import looks for, and one row per point.
                points.WriteData(file, ",", true);
                string[] lines = File.ReadAllLines(file);
                // lines[0] holds the start-time line written before the header, so the header is
                // lines[1] and the data rows follow it, giving Count + 2 lines.
                string[] header = lines[1].Split(',');
                foreach (string column in new[] { "Index", "Time Stamp", "Elapsed Time", "Step", "Repeat", "Voltage", "Current", "Mode" })
                {
                    Assert.Contains(header, h => h.StartsWith(column));
                }
                Assert.Equal(points.Points.Count + 2, lines.Length);
                string[] row = lines[^1].Split(',');
                Assert.Equal(last.Index.ToString(CultureInfo.InvariantCulture), row[Array.FindIndex(header, h => h.StartsWith("Index"))]);
                // The time stamp text must parse back to the exact DateTime of the last point.
                Assert.Equal(last.Time, Helpers.ParseDateTimeString(row[Array.FindIndex(header, h => h.StartsWith("Time Stamp"))]));
                Assert.Equal("SV", row[Array.FindIndex(header, h => h.StartsWith("Mode"))]);
            }
            finally
            {
                model.Disconnect();
                File.Delete(file);
            }
        }

        [Fact]
        public async Task AnInstrumentThatGoesAwayLeavesThePollPassingAndTheLinkFreeToDisconnect()
        {
            using SimulatedSmuServer server = new SimulatedSmuServer(new SimulatedInstrument("SMU4201"));
            SMUModel model = Connect(new EthernetPortInterface() { PortName = "127.0.0.1", PortNumber = server.Start(0) });
            int ticks = 0;
            // Each "Tick" change marks a pass of the poll loop, so counting them shows whether the
            // loop is still running.
            model.PropertyChanged += (s, e) => ticks += e.PropertyName == "Tick" ? 1 : 0;
            Assert.True(WaitFor(() => ticks > 0));

            // The reopen fails, so from then on every query is answered with no reply at all.
            server.Stop();
            int before = ticks;
            // Three more ticks after the server stops show that the poll keeps passing while
            // queries get no reply.
            Assert.True(WaitFor(() => ticks > before + 2));
            // Disconnect runs on a task capped at 5 s, so a blocked link fails the test instead of
            // hanging it.
            await Task.Run(model.Disconnect).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(model.IsConnected);
        }

        [Fact]
        public void SetupAndChunkedSequenceImagesComeBackUnchangedOverLan()
        {
            using SimulatedSmuServer server = new SimulatedSmuServer(new SimulatedInstrument("SMU4201"));
            SMUModel model = Connect(new EthernetPortInterface() { PortName = "127.0.0.1", PortNumber = server.Start(0) });
            try
            {
                byte[] setup = SourceCurrentSetup();
                // The setup image goes up as a header carrying its byte length, then the raw
                // bytes, and must read back byte for byte.
                model.SendBinaryData($"MEMory:DATA:SETup:BINary {setup.Length},", setup);
                Assert.Equal(setup, model.LoadModeFromSMU());

                // Three TRANsfer chunks of at most 1200 bytes.
                byte[] sequence = SequenceImage(3000);
                // With 3000 bytes and at most 1200 per chunk the pieces are 1200, 1200 and 600.
                Assert.True(model.ChunkedBinaryTransfer(sequence, false, 0, true, null));
                // Refreshes the operation status, which is where model.Sequence is read from.
                model.GetStatusOperation();
                Assert.True(model.Sequence);
                Assert.Equal(sequence, model.LoadSequenceFromSMU());
                Assert.False(model.CommsError);
            }
            finally
            {
                model.Disconnect();
            }
        }

        [Fact]
        public void SerialPortThroughAPseudoTerminalPair()
        {
            // The "N" format leaves the hyphens out of the folder name.
            string folder = Path.Combine(Path.GetTempPath(), $"smu-tty-{Guid.NewGuid():N}");
            Directory.CreateDirectory(folder);
            string programEnd = Path.Combine(folder, "program");
            string instrumentEnd = Path.Combine(folder, "instrument");
            using Process socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={programEnd} pty,raw,echo=0,link={instrumentEnd}") { UseShellExecute = false });
            using SimulatedSmuServer server = new SimulatedSmuServer(new SimulatedInstrument("SMU4001"));
            SMUModel model = null;
            try
            {
                // The links appear only once socat has started, so the test waits for them before
                // anything opens either end.
                Assert.True(WaitFor(() => File.Exists(programEnd) && File.Exists(instrumentEnd)));
                // The simulator holds the instrument end, and the model gets the program end.
                server.StartSerial(instrumentEnd);

                PortInterfaceBase port = new PortInterfaceBase() { PortName = programEnd };
                Assert.True(TopLevelModel.Instance.IdentifyPort(port));
                Assert.Equal("SMU4001", port.InstSetings.Name);

                model = Connect(port);
                Assert.True(model.IsConnected);
                // The client reports this serial link as PortType.USB.
                Assert.Equal(PortType.USB, model.COMSClient.ConnectionType);
                Assert.Equal("SMU4001", model.Model);
                Assert.Equal(CHNL_MODE.CHNL_MODE_SV, model.Channels[0].LiveMode);

                // Over USB both images go up as a header and the raw bytes.
                byte[] setup = SourceCurrentSetup();
                model.SendBinaryData($"MEMory:DATA:SETup:BINary {setup.Length},", setup);
                Assert.Equal(setup, model.LoadModeFromSMU());
                byte[] sequence = SequenceImage(1500);
                // Unlike the LAN test, the sequence goes up in a single header-and-bytes call
                // rather than through ChunkedBinaryTransfer.
                model.SendBinaryData($"MEMory:DATA:SEQuence:BINary {sequence.Length},", sequence);
                Assert.Equal(sequence, model.LoadSequenceFromSMU());
                Assert.False(model.CommsError);
            }
            finally
            {
                // model is still null if an assertion fails before Connect. socat is killed before
                // the folder holding its links is deleted.
                model?.Disconnect();
                server.Stop();
                socat.Kill();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The program's default source-current setup with a 2 mA level.
        /// </summary>
        private static byte[] SourceCurrentSetup()
        {
            SETUP_FILE_LIST setup = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_SC);
            setup.saved_config.config.level[0] = new LEVEL() { unit = 1, value = 2f };
            // The edited structure is turned into the byte image that the round-trip tests
            // compare.
            return ModeFileBuilder.BuildSetupArray(setup);
        }

        /// <summary>
        /// A sequence-file image: version 11, a byte pattern, the XOR checksum in the last 4 bytes.
        /// </summary>
        private static byte[] SequenceImage(int length)
        {
            // length must be more than 4: the last four bytes hold the checksum, and a shorter
            // array makes CopyTo throw.
            byte[] image = new byte[length];
            image[0] = SMUConstants.SEQUENCE_FILE_VERSION;
            for (int i = 1; i < length - 4; i++)
            {
                // The pattern wraps at 256; for example, i = 37 gives 259, stored as 3.
                image[i] = (byte)(i * 7);
            }
            int checksum = 0;
            for (int i = 0; i < length - 4; i++)
            {
                // The XOR covers the version byte and the pattern but not the checksum bytes. Its
                // value stays below 256, so only one of the four bytes BitConverter writes is
                // nonzero.
                checksum ^= image[i];
            }
            BitConverter.GetBytes(checksum).CopyTo(image, length - 4);
            return image;
        }
    }
}
