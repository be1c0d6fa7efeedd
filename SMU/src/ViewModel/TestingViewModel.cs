/*
 * Backs a test and diagnostics panel for an SMU instrument. Its bound commands send queries,
 * writes, lists and raw binary blocks over a ComsClient connection or an EthernetClient, and time
 * them with SPEEDMS? queries. They also pull setup binaries from the instrument and compare them
 * byte by byte with ones rebuilt locally. Most handlers open a connection on COMSTestPort with the
 * shared timeouts, work on the calling thread, append to the COMSAllResults log and close the
 * connection in a finally block. Longer throughput tests run on the one BackgroundWorker:
 * OnComsTest or OnRunSpeedTest snapshot the settings, ComsTestWorker_DoWork talks to the device,
 * and most results come back through ReportProgress for ComsTestWorker_ProgressChanged to route
 * into COMSTestResults, COMSAllResults or OPCResult.
 */
using MvvmHelper;
using SMU.Model;
using SMU.View;
using SMU.ViewModel.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Utility;

namespace SMU.ViewModel
{
    public class TestingViewModel : ViewModelBase
    {
        private bool canApply = false;
        /// <summary>
        /// Number of points the list-sending handlers build, and the number of rounds ASCIIReadTest
        /// runs; starts at 10 and notifies on change.
        /// </summary>
        private int comsTestListPoints = 10;
        /// <summary>
        /// The only background worker; OnComsTest and OnRunSpeedTest both start it, and their
        /// IsBusy check turns a second start into a no-op while a run is active.
        /// </summary>
        private BackgroundWorker comsTestWorker;
        private string comsTestCmd = "";
        /// <summary>
        /// Comparison text accumulates here across CompareBinaries calls until a handler resets it,
        /// and each call writes the whole accumulated text to its output file.
        /// </summary>
        private string debugText = "";
        private SMUViewModelEditor smuViewModel;

        public TestingViewModel()
        {
            // Timeouts in milliseconds handed to ComsClient.GetConnection by most handlers;
            // OnLoadFromSMUCommand uses its own fixed 20000 ms values instead.
            SendTimeout = 2000;
            ReceiveTimeout = 2000;
            // Builds the editor around a fresh SMUViewModel using the instrument types known to
            // TopLevelModel; the load, testing and packet handlers read its VM and the instrument
            // settings of its SMUModel.
            this.SMUViewModel = new SMUViewModelEditor(new SMUViewModel("", TopLevelModel.Instance.KnownInstrumentTypes, new Data.SMUDataViewModel()));
            CanApply = false;
            // The event handlers are attached here, before any command can call RunWorkerAsync, so
            // the first run already reports to ComsTestWorker_ProgressChanged.
            comsTestWorker = new BackgroundWorker();
            comsTestWorker.DoWork += ComsTestWorker_DoWork;
            comsTestWorker.ProgressChanged += ComsTestWorker_ProgressChanged;
            // BackgroundWorker requires both flags: without the first, ReportProgress throws
            // InvalidOperationException, and without the second, CancelAsync in OnComsTestAbort
            // throws.
            comsTestWorker.WorkerReportsProgress = true;
            comsTestWorker.WorkerSupportsCancellation = true;
            // COMSTestPoints is the byte count for the worker's binary send or streamed receive,
            // so a default run moves 50000 bytes.
            COMSTestPoints = 50000;
            COMSTestPort = "COM3";
            // Prompts bindings to re-read GraphColours, whose getter builds a new
            // GraphColourViewModel on each read.
            RaisePropertyChanged("GraphColours");
            // Default paths for the file comparison: OnBinaryCompare reads the first two files
            // whole and writes the difference table to the third path.
            CompareFilesFile1 = @"c:\temp\4201SOAK3.seq";
            CompareFilesFile2 = @"c:\temp\SOAK5.seq";
            CompareFilesOutputFile = @"c:\temp\Differences.txt";
            // LanSendCommand reads these LAN defaults each time it runs: 10000 ms timeouts, one
            // list of 10 points, a 100 ms pause after each list, and a post command sent last.
            LanSendTimeout = 10000;
            LanReceiveTimeout = 10000;
            LanIPAddress = "10.0.0.";
            LanListSize = 10;
            LanListTimes = 1;
            LanPostSendListDelay_ms = 100;
            LanChunkSize = 1460;
            LanPostCommand = "devmode, 1";
            LanNoWait = true;
            LanChunking = false;
            LanLogging = false;
        }

        /// <summary>
        /// Returns an empty string whatever column name is asked for.
        /// </summary>
        public override string this[string columnName] { get { return ""; } }

        /// <summary>
        /// A new instance is built on each read, so nothing set on one read is kept for the next.
        /// </summary>
        public GraphColourViewModel GraphColours
        {
            get { return new GraphColourViewModel(); }
        }

        /// <summary>
        /// The setter notifies the view and then calls UpdateCommands on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool CanApply
        {
            get
            {
                return canApply;
            }
            set
            {
                canApply = value;
                RaisePropertyChanged("CanApply");
                UpdateCommands();
            }
        }

        public int COMSTestListPoints
        {
            get
            {
                return comsTestListPoints;
            }
            set
            {
                comsTestListPoints = value;
                RaisePropertyChanged("COMSTestListPoints");
            }
        }

        /// <summary>
        /// These auto-properties raise no change notification. OnComsTest and OnRunSpeedTest copy
        /// COMSTestPoints, COMSTestPort and COMSSend into COMTestArguments, so a later edit does
        /// not change what the worker's send or receive path uses. OnSpeedTest reads COMSTestPort
        /// again when it connects.
        /// </summary>
        public int COMSTestPoints { get; set; }
        public bool COMSUseSerial { get; set; } = false;
        public bool COMSSend { get; set; } = false;
        public string COMSTestCmd { get { return comsTestCmd; } set { comsTestCmd = value; RaisePropertyChanged("COMSTestCmd"); } }
        /// <summary>
        /// COMSTestResults holds the latest reply or progress line, and COMSAllResults is only ever
        /// appended to; neither notifies by itself, so most writers raise the change themselves.
        /// </summary>
        public string COMSTestResults { get; set; }
        public string COMSAllResults { get; set; }
        public string COMSTestPort { get; set; }

        public string DebugText
        {
            get
            {
                return debugText;
            }
            set
            {
                debugText = value;
                RaisePropertyChanged("DebugText");
            }
        }

        public int SendTimeout { get; set; }
        public int ReceiveTimeout { get; set; }
        /// <summary>
        /// OPCResult is set directly by the two-argument GetOPCResult, and during worker runs by
        /// ComsTestWorker_ProgressChanged from OPCResult messages.
        /// </summary>
        public string OPCResult { get; set; }
        public string CompareFilesFile1 { get; set; }
        public string CompareFilesFile2 { get; set; }
        public string CompareFilesOutputFile { get; set; }

        /// <summary>
        /// Settings read by LanSendCommand; LanMessage is cleared at the start of each send and
        /// receives the text of any exception that send catches.
        /// </summary>
        public string LanIPAddress { get; set; }
        public int LanListSize { get; set; }
        public int LanListTimes { get; set; }
        public int LanPostSendListDelay_ms { get; set; }
        public int LanChunkSize { get; set; }
        public string LanPostCommand { get; set; }
        public bool LanNoWait { get; set; }
        public bool LanChunking { get; set; }
        public string LanMessage { get; set; }
        public bool LanLogging { get; set; }
        public int LanSendTimeout { get; set; }
        public int LanReceiveTimeout { get; set; }

        public SMUViewModelEditor SMUViewModel
        {
            get
            {
                return smuViewModel;
            }
            set
            {
                smuViewModel = value;
                RaisePropertyChanged("SMUViewModel");
            }
        }

        /// <summary>
        /// Each getter builds a new RelayCommand on every read and ignores the command parameter;
        /// the handler runs synchronously on whatever thread executes the command.
        /// </summary>
        public RelayCommand LoadFromSMUCommand { get { return new RelayCommand(p => OnLoadFromSMUCommand()); } }
        public RelayCommand TestingCommand { get { return new RelayCommand(p => OnTestingCommand()); } }
        public RelayCommand PacketTestCommand { get { return new RelayCommand(p => OnPacketTest()); } }
        public RelayCommand COMSTestCommand { get { return new RelayCommand(p => OnComsTest()); } }
        public RelayCommand COMSTestAbortCommand { get { return new RelayCommand(p => OnComsTestAbort()); } }
        public RelayCommand COMSTestID { get { return new RelayCommand(p => OnComsTestID()); } }
        public RelayCommand COMSTestQueryCmdCommand { get { return new RelayCommand(p => OnCOMSTestQueryCmdCommand()); } }
        public RelayCommand COMSTestWriteCmdCommand { get { return new RelayCommand(p => OnCOMSTestWriteCmdCommand()); } }
        public RelayCommand COMSTestSendListCmdCommand { get { return new RelayCommand(p => OnCOMSTestSendListCmdCommand()); } }
        public RelayCommand COMSRunSpeedTestsCommand { get { return new RelayCommand(p => OnRunSpeedTest()); } }
        public RelayCommand OpenXMLBuilder { get { return new RelayCommand(p => OnOpenXMLBuilder()); } }
        public RelayCommand BinaryCompareCommand { get { return new RelayCommand(p => OnBinaryCompare()); } }
        public RelayCommand WriteListPacketFileCommand { get { return new RelayCommand(p => WriteListPacket()); } }
        public RelayCommand DefaultSetupToXMLCommand { get { return new RelayCommand(p => DefaultSetupToXML()); } }
        public RelayCommand CompareDefaultsCommand { get { return new RelayCommand(p => OnTestCompareDefaults()); } }
        public RelayCommand COMSSendASCIIListCommand { get { return new RelayCommand(p => OnSendASCIIList()); } }
        public RelayCommand COMSSendsetupWithListCommand { get { return new RelayCommand(p => SendSetupWithList()); } }
        public RelayCommand LanSend { get { return new RelayCommand(p => LanSendCommand()); } }

        /// <summary>
        /// Opens an EthernetClient on TCP port 5025 of LanIPAddress and applies NoDelay and
        /// ChunkSize. It then sends LanListTimes ASCII list commands of LanListSize points each,
        /// pausing LanPostSendListDelay_ms after each one, and finally sends LanPostCommand if that
        /// is not empty. Exception text goes to LanMessage, and any constructed client is closed.
        /// </summary>
        private void LanSendCommand()
        {
            EthernetClient client = null;
            try
            {
                // Clearing the message first means a stale error from a previous send is not left
                // on screen after a successful one.
                LanMessage = "";
                RaisePropertyChanged("LanMessage");
                client = new EthernetClient(LanIPAddress, 5025, LanSendTimeout, LanReceiveTimeout, LanChunking, LanLogging);
                client.NoDelay = LanNoWait;
                client.ChunkSize = LanChunkSize;
                client.Open();

                //Build the list
                if (LanListTimes > 0)
                {
                    // The same group receives every list of this send through one AddList call per
                    // pass, and each pass reads its list back from lg.Items.
                    ListGroup lg = new ListGroup(true);
                    // Each list repeats one value that starts at 2.0 and rises by 0.2 per list, so
                    // three lists hold 2.0, about 2.2 and about 2.4; float addition makes the
                    // later values approximate.
                    float data = 2.0f;
                    for (int t = 0; t < LanListTimes; t++)
                    {
                        float[] x = new float[LanListSize];
                        for (int j = 0; j < x.Length; j++)
                        {
                            x[j] = data;
                        }
                        lg.AddList(x);

                        // Indexing with t assumes each AddList call appends exactly one entry, so
                        // Items[t] is the list just added.
                        string msg2 = lg.BuildASCIICommand(lg.Items[t]);

                        client.SendMessage(msg2);
                        // The pause blocks the calling thread for LanPostSendListDelay_ms after
                        // every list, 100 ms by default.
                        System.Threading.Thread.Sleep(LanPostSendListDelay_ms);
                        data += 0.2f;
                    }
                }

                // An empty LanPostCommand skips the final command; any other value is sent with a
                // newline appended.
                if (LanPostCommand != "")
                {
                    client.SendMessage(LanPostCommand + "\n");
                }
            }
            catch (Exception e)
            {
                LanMessage = e.Message;
                RaisePropertyChanged("LanMessage");
            }
            finally
            {
                // client is still null only if the EthernetClient constructor threw, so Close runs
                // for any client that was constructed, including one whose Open failed.
                if (client != null) { client.Close(); }
            }
        }

        private void UpdateCommands()
        {
        }

        /// <summary>
        /// Shows the XMLBuilder window modally, owned by the application's main window, and returns
        /// only after it is closed.
        /// </summary>
        private void OnOpenXMLBuilder()
        {
            XMLBuilder x = new XMLBuilder
            {
                Owner = System.Windows.Application.Current.MainWindow
            };

            x.ShowDialog();
        }

        /// <summary>
        /// Builds a voltage source setup whose list shape holds COMSTestListPoints points of 1.0,
        /// with 200us timing, one measurement and a 100us delay. It makes that the model's mode and
        /// sends it as binary over COMSTestPort. Errors are logged, and the model is disconnected
        /// in the finally block.
        /// </summary>
        private void SendSetupWithList()
        {
            SMUModel comsModel = new SMUModel(TopLevelModel.Instance.KnownInstrumentTypes);
            // The connection is made before the try, so an exception here reaches the caller
            // without being logged and without the Disconnect call.
            comsModel.SetPortAndConnect(ComsClient.GetConnection(COMSTestPort, this.SendTimeout, this.ReceiveTimeout), false, true);

            try
            {
                SourceVoltage v = new SourceVoltage(comsModel.InstrumentSettings, false);
                foreach (SMU.Model.ISourceShape s in v.AllowedShapes)
                {
                    // This is an exact type match, so a subclass of ListSourceShape is not picked.
                    // If no allowed shape matches, v keeps the shape it was constructed with and
                    // is sent that way.
                    if (s.GetType() == typeof(SMU.Model.ListSourceShape))
                    {
                        v.Shape = s;
                        ListSourceShape lss = (ListSourceShape)s;
                        for (int i = 0; i < COMSTestListPoints; i++)
                        {
                            lss.AddPoint(1.0);
                        }

                        // Timing, measurement count and delay are given as text with unit
                        // suffixes, such as 200us, rather than as numbers.
                        lss.Timing.Value = "200us";
                        lss.MeasCount.Value = "1";
                        v.Delay.Value = "100us";
                    }
                }

                comsModel.Mode = v;
                comsModel.SendBinary(null);
            }
            catch (Exception e)
            {
                COMSAllResults += $"Send List 1,2 Error!\r\n{e.ToString()}\r\n";
                RaisePropertyChanged("COMSAllResults");
            }
            finally
            {
                comsModel.Disconnect();
            }
        }

        /// <summary>
        /// Sends one ASCII list command of COMSTestListPoints alternating +1 and -1 points. Each
        /// point is formatted at a fixed width, so string.Create can write the whole command into a
        /// buffer of known size. The log gets the byte count, the PC time for the write, the
        /// SPEEDMS? reply and the time spent building the text.
        /// </summary>
        private void OnSendASCIIList()
        {
            IComsClient comsClient = ComsClient.GetConnection(COMSTestPort, this.SendTimeout, this.ReceiveTimeout);
            try
            {
                comsClient.Open();
                // pcTime marks the start of building; start, taken after string.Create, gives the
                // build time logged as Processing Time.
                DateTime pcTime = DateTime.Now;
                string fileName = "TEMP.CSV";
                double[] data = new double[COMSTestListPoints];
                bool positive = true;
                // Points alternate starting with the positive value, so five points give 1, -1, 1,
                // -1, 1.
                for (int i = 0; i < COMSTestListPoints; i++)
                {
                    if (positive)
                    {
                        data[i] = 1.0;
                        positive = false;
                    }
                    else
                    {
                        data[i] = -1;
                        positive = true;
                    }
                }

                
                // The header carries the file name and point count; the points and a zero write
                // position travel with it as the string.Create state.
                ContextData context = new ContextData { Command = $"MEMory:DATA:LIST:SHAPe:OVERwrite {fileName}, {COMSTestListPoints}",
                                                            Points = data,
                                                            position=0 };

                // Each point takes 16 characters, a comma plus a 15-character number, and the
                // first takes one more for the space after its comma. The total is therefore the
                // header plus 16 per point plus 2 including the closing newline; for 10 points the
                // 45-character header gives 207.
                var chars = context.Command.Length + 1 + 16 * context.Points.Length+1;

                // string.Create hands the lambda the new string's buffer. Text is read from state,
                // a copy of the struct, while the write cursor lives in the captured local
                // context.
                var sb = string.Create(chars, context, (chars, state) => 
                { 
                    context.position = 0;
                    // The header goes in first, and the cursor moves past it before any point is
                    // written.
                    state.Command.AsSpan().CopyTo(chars);
                    context.position += state.Command.Length;
                    bool first = true;
                    foreach (double d in state.Points)
                    {
                        // Both format sections write an explicit sign, four integer digits, a
                        // point, five decimals and a signed two-digit exponent, 15 characters. The
                        // cursor steps and buffer size rely on that width, which holds while the
                        // exponent fits in two digits, as it does for these ±1 points.
                        if (first)
                        {
                            first = false;
                            $", {d:+0000.00000e+00;-0000.00000e+00}".AsSpan().CopyTo(chars.Slice(context.position));
                            // Moves past the comma, the space and the 15-character first number
                            // just copied.
                            context.position += 17;
                        }
                        else
                        {
                            $",{d:+0000.00000e+00;-0000.00000e+00}".AsSpan().CopyTo(chars.Slice(context.position));
                            // Every later number follows a bare comma, 16 characters each.
                            context.position += 16;
                        }
                    }

                    // The newline fills the last slot of the buffer, at the header length plus 16
                    // per point plus 1.
                    chars[context.position] = '\n';
                });

                // SPEEDMS? is queried once before and once after the write; only the reply after
                // the write is logged as SMU Time.
                var start = DateTime.Now;
                string result = comsClient.Query("SPEEDMS?");
                var sendStart = DateTime.Now;
                comsClient.Write(sb);
                result = comsClient.Query("SPEEDMS?");

                // PC Timing runs from just before the write until after the second SPEEDMS? reply,
                // so it includes that query's round trip.
                COMSAllResults += $"List,Bytes Sent,{sb.Length},Points Sent,{COMSTestListPoints},PC Timing,{DateTime.Now - sendStart},SMU Time,{result.Trim()},Processing Time {start - pcTime}\r\n";
                // chars here is the buffer length computed above, not the lambda's span.
                COMSAllResults += $"Points {context.Points}, Length {chars}, Processing Time {start - pcTime}, Cmd:\r\n";
                // Only the first 2000 characters of the command are echoed into the log, so a long
                // list does not flood it.
                if (sb.Length < 2000)
                {
                    COMSAllResults += $"{sb}\r\n";
                }
                else
                {
                    COMSAllResults += $"{sb.Substring(0, 2000)}\r\n";
                }

                RaisePropertyChanged("COMSAllResults");
                GetOPCResult(comsClient, COMSTestCmd);
            }
            catch(Exception e)
            {
                COMSAllResults += $"Send List 1,2 Error!\r\n{e.ToString()}\r\n";
                RaisePropertyChanged("COMSAllResults");
            }
            finally
            {
                comsClient.Close();
            }
        }

        /// <summary>
        /// Sends MEMory:DATA:STREAMCURRSTP on COMSTestPort with fixed 20000 ms timeouts, reads the
        /// reply header one byte at a time, then reads the announced number of data bytes and loads
        /// them into the SMU view model as channel 1. Any exception reaches the caller.
        /// </summary>
        private void OnLoadFromSMUCommand()
        {
            int channelID = 1;
            int size;
            int index = 0;
            byte[] bytes = new byte[1];
            byte[] sizeBytes = new byte[20];
            IComsClient comsClient = ComsClient.GetConnection(COMSTestPort, 20000, 20000);

            comsClient.Open();
            //Send read command
            comsClient.Write("MEMory:DATA:STREAMCURRSTP\n");
            // The reply starts with a comma-terminated token, read byte by byte; the comma is
            // consumed and not stored. sizeBytes holds 20 bytes, so a longer token throws
            // IndexOutOfRangeException.
            while (true)
            {
                //Check for keepalive messages
                comsClient.Read(bytes, 0, 1);
                if (bytes[0] == ',')
                {
                    break;
                }
                sizeBytes[index] = bytes[0];
                index++;
            }
            string message = System.Text.Encoding.UTF8.GetString(sizeBytes, 0, index).Trim();

            //Get the byte count
            index = 0;
            // The second comma-terminated token is the decimal byte count. A reply starting
            // ABC,1024, gives message ABC and size 1024, and the data begins right after that
            // comma.
            while (true)
            {
                //Check for keepalive messages
                comsClient.Read(bytes, 0, 1);
                if (bytes[0] == ',')
                {
                    break;
                }
                sizeBytes[index] = bytes[0];
                index++;
            }

            // Convert.ToInt32 throws FormatException if the count text is not an integer.
            size = Convert.ToInt32(System.Text.Encoding.UTF8.GetString(sizeBytes, 0, index));
            index = 0;
            byte[] data = new byte[size];
            // A single Read call is relied on to deliver all size bytes into data.
            comsClient.Read(data, index, size);
            comsClient.Close();

            // The bytes are loaded with the instrument settings of the editor's own SMUModel.
            this.SMUViewModel.VM.LoadModeBinary(data, channelID, false, this.SMUViewModel.VM.SMUModel.InstrumentSettings);
        }

        /// <summary>
        /// Reads a setup from the instrument with the same exchange as OnLoadFromSMUCommand, then
        /// checks two round trips. First, the raw bytes are parsed into a setup structure and
        /// rebuilt with BuildSetupArray. Second, they are loaded into a ManualSetupModeViewModel
        /// and regenerated through GetBinary.
        /// </summary>
        private void OnTestingCommand()
        {
            int channelID = 1;
            int size;
            int index = 0;
            byte[] bytes = new byte[1];
            byte[] sizeBytes = new byte[20];
            // The port here is fixed to COM3 rather than COMSTestPort, with the shared timeouts.
            IComsClient comsClient = ComsClient.GetConnection("COM3", this.SendTimeout, this.ReceiveTimeout);

            comsClient.Open();
            //Send read command
            comsClient.Write("MEMory:DATA:STREAMCURRSTP\n");
            while (true)
            {
                //Check for keepalive messages
                comsClient.Read(bytes, 0, 1);
                if (bytes[0] == ',')
                {
                    break;
                }
                sizeBytes[index] = bytes[0];
                index++;
            }
            string message = System.Text.Encoding.UTF8.GetString(sizeBytes, 0, index).Trim();

            //Get the byte count
            index = 0;
            while (true)
            {
                //Check for keepalive messages
                comsClient.Read(bytes, 0, 1);
                if (bytes[0] == ',')
                {
                    break;
                }
                sizeBytes[index] = bytes[0];
                index++;
            }

            size = Convert.ToInt32(System.Text.Encoding.UTF8.GetString(sizeBytes, 0, index));
            index = 0;
            byte[] data = new byte[size];
            comsClient.Read(data, index, size);
            comsClient.Close();

            // DebugText is cleared so this run starts fresh. The second CompareBinaries call
            // rewrites the file with both comparisons, separated by the After building classes
            // line.
            DebugText = "";
            var smd = ModeFileLoader.LoadBinaryIntoStructure(data, true, channelID);
            byte[] b = ModeFileBuilder.BuildSetupArray(smd);
            CompareBinaries(data, b);

            ManualSetupModeViewModel x = ModeFileLoader.LoadFile(data, true, channelID, this.SMUViewModel.VM.SMUModel.InstrumentSettings, false);
            ListGroup listGroup = new ListGroup(false);
            bool hasList = false;
            // GetBinary also fills listGroup and hasList through ref; only the returned bytes are
            // compared here.
            byte[] v = x.GetBinary(ref listGroup, ref hasList);

            DebugText += "After building classes\r\n";
            CompareBinaries(data, v, true);
        }

        /// <summary>
        /// Appends both lengths and a header to DebugText, then an index,original,modified line for
        /// each byte that differs within the shorter length. With IncludeAllBytes it also lists
        /// every index up to the longer length, writing xx for the side that has run out, and then
        /// overwrites outputFile with all of DebugText. For {1,2,3} against {1,5}: lengths 3,2,
        /// difference 1,2,5, full listing 0,1,1 then 1,2,5 then 2,3,xx.
        /// </summary>
        private void CompareBinaries(byte[] original, byte[] modified, bool IncludeAllBytes = false, string outputFile = @".\Differences.txt", string filename1 = "", string filename2 = "")
        {
            DebugText += $"Byte Array Length:{original.Length},{modified.Length}\r\n";
            // filename1 and filename2 only label the columns, and they are empty unless a caller
            // passes them, as OnBinaryCompare does.
            DebugText += $"Un-equal bytes:,{filename1},{filename2}\r\n";

            // minLength keeps the difference pass inside both arrays; maxLength lets the full
            // listing cover the longer one.
            int minLength = original.Length;
            int maxLength= original.Length;
            if (minLength > modified.Length)
            {
                minLength = modified.Length;
            }
            if (maxLength < modified.Length)
            {
                maxLength = modified.Length;
            }

            string s;
            s = "";
            for (int i = 0; i < minLength; i++)
            {
                if (original[i] != modified[i])
                {
                    s += $"{i},{original[i]},{modified[i]}\r\n";
                }
            }

            DebugText += s;

            if (IncludeAllBytes)
            {
                s = "";
                s += $"All bytes:,{filename1},{filename2}\r\n";
                for (int i = 0; i < maxLength; i++)
                {
                    if(original.Length > i && modified.Length > i)
                    {
                        s += $"{i},{original[i]},{modified[i]}\r\n";
                    }
                    else if(original.Length > i)
                    {
                        s += $"{i},{original[i]},xx\r\n";
                    }
                    else
                    {
                        s += $"{i},xx,{modified[i]}\r\n";
                    }
                }
                DebugText += s;
            }
            // The default path .\Differences.txt is relative to the process's current directory,
            // and WriteAllText replaces the file rather than appending to it.
            File.WriteAllText(outputFile, DebugText);
        }

        /// <summary>
        /// Starts a worker run that sends or receives COMSTestPoints bytes; a request made while
        /// the worker is busy is ignored without a message.
        /// </summary>
        private void OnComsTest()
        {
            if (comsTestWorker.IsBusy != true)
            {
                this.COMSTestResults = "";
                comsTestWorker.RunWorkerAsync(new COMTestArguments { points = COMSTestPoints, port = COMSTestPort, send = COMSSend, speedTest = false });
            }
        }

        private void OnRunSpeedTest()
        {
            if (comsTestWorker.IsBusy != true)
            {
                this.COMSTestResults = "";
                comsTestWorker.RunWorkerAsync(new COMTestArguments { points = COMSTestPoints, port = COMSTestPort, send = COMSSend, speedTest = true });
            }
        }

        /// <summary>
        /// Reads the setup bytes from the instrument through the view model, builds the packet
        /// binary for the same model, and compares them with the full listing; an empty read skips
        /// the comparison.
        /// </summary>
        private void OnPacketTest()
        {
            //Load the data from the SMU
            byte[] loadBytes = SMUViewModel.VM.LoadFromSMU();

            //Get the packet binary
            byte[] packetBytes = SMUViewModel.VM.GetPacketBinary();
            if (loadBytes.Length != 0)
            {
                CompareBinaries(loadBytes, packetBytes, true);
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending. The worker loops check it after each read or
        /// round, so a blocked read still has to return or time out before the run stops.
        /// </summary>
        private void OnComsTestAbort()
        {
            comsTestWorker.CancelAsync();
        }

        /// <summary>
        /// The loop makes a single pass. The *IDN? reply goes to COMSTestResults and the log, and
        /// *OPC? is then queried on the same open connection.
        /// </summary>
        private void OnComsTestID()
        {
            for (int i = 0; i < 1; i++)
            {
                IComsClient comsClient = ComsClient.GetConnection(COMSTestPort, this.SendTimeout, this.ReceiveTimeout);
                try
                {
                    comsClient.Open();
                    this.COMSTestResults = comsClient.Query("*IDN?");
                    GetOPCResult(comsClient, "*IDN?");

                    COMSAllResults += $"{this.COMSTestResults}\r\n";
                    RaisePropertyChanged("COMSAllResults");
                    RaisePropertyChanged("COMSTestResults");
                }
                catch (Exception e)
                {
                    COMSAllResults += $"IDN Error!\r\n{e.ToString()}\r\n";
                    RaisePropertyChanged("COMSAllResults");
                }
                finally
                {
                    comsClient.Close();
                }
            }
        }

        /// <summary>
        /// Reads both files whole, labels the columns with their names without extension, and
        /// writes the differences to CompareFilesOutputFile; a missing file makes ReadAllBytes
        /// throw to the caller.
        /// </summary>
        private void OnBinaryCompare()
        {
            byte[] bytes1 = File.ReadAllBytes(CompareFilesFile1);
            byte[] bytes2 = File.ReadAllBytes(CompareFilesFile2);
            string filename1 = Path.GetFileNameWithoutExtension(CompareFilesFile1);
            string filename2 = Path.GetFileNameWithoutExtension(CompareFilesFile2);
            CompareBinaries(bytes1, bytes2, true, CompareFilesOutputFile, filename1, filename2);
        }

        /// <summary>
        /// Puts the float decoded by OnTestBinaryToDataValues into DebugText, then compares a
        /// stored setup file with the default CHNL_MODE_SV setup, listing every byte.
        /// </summary>
        private void OnTestCompareDefaults2()
        {
            OnTestBinaryToDataValues();

            SETUP_FILE_LIST sl = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_SV);
            byte[] b = ModeFileBuilder.BuildSetupArray(sl);

            byte[] testFile = File.ReadAllBytes(@"C:\Temp\SMU\Version 4\sv1.stp");
            CompareBinaries(testFile, b, true);
        }

        /// <summary>
        /// Reads one single-precision value from a fixed four-byte array through
        /// BinaryReaderExtended and shows its text in DebugText.
        /// </summary>
        private void OnTestBinaryToDataValues()
        {
            byte[] bytes = new byte[] { 0xCD, 0xCC, 0xCC, 0x3D };
            // A MemoryStream built over an array has a fixed size and writes into that array. The
            // loop therefore copies the four bytes over themselves and leaves the position at 4;
            // resetting it to 0 lets ReadSingle read them back.
            MemoryStream stream = new MemoryStream(bytes);
            foreach (byte b in bytes)
            {
                stream.WriteByte(b);
            }

            stream.Position = 0;
            BinaryReaderExtended reader = new BinaryReaderExtended(stream, 1);
            float f = reader.ReadSingle();
            DebugText = $"{f}";
        }

        /// <summary>
        /// Builds the default CHNL_MODE_SV setup and reads the bytes the instrument streams for
        /// MEMory:DATA:STREAMCURRSTP, using the comma-delimited exchange of OnLoadFromSMUCommand.
        /// It then compares the two byte for byte; errors go to the log and the connection is
        /// closed in finally.
        /// </summary>
        private void OnTestCompareDefaults()
        {
            IComsClient comsClient = ComsClient.GetConnection(COMSTestPort, this.SendTimeout, this.ReceiveTimeout);
            try
            {
                SETUP_FILE_LIST sl = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_SV);
                byte[] b = ModeFileBuilder.BuildSetupArray(sl);

                int size;
                int index = 0;
                byte[] bytes = new byte[1];
                byte[] sizeBytes = new byte[20];

                comsClient.Open();
                //Send read command
                comsClient.Write("MEMory:DATA:STREAMCURRSTP\n");
                while (true)
                {
                    //Check for keepalive messages
                    comsClient.Read(bytes, 0, 1);
                    if (bytes[0] == ',')
                    {
                        break;
                    }
                    sizeBytes[index] = bytes[0];
                    index++;
                }
                string message = System.Text.Encoding.UTF8.GetString(sizeBytes, 0, index).Trim();

                //Get the byte count
                index = 0;
                while (true)
                {
                    //Check for keepalive messages
                    comsClient.Read(bytes, 0, 1);
                    if (bytes[0] == ',')
                    {
                        break;
                    }
                    sizeBytes[index] = bytes[0];
                    index++;
                }

                size = Convert.ToInt32(System.Text.Encoding.UTF8.GetString(sizeBytes, 0, index));
                index = 0;
                byte[] data = new byte[size];
                comsClient.Read(data, index, size);
                // The instrument's bytes form the first column and the generated default setup the
                // second.
                CompareBinaries(data, b, true);
            }
            catch (Exception e)
            {
                COMSAllResults += $"Compare Defaults Error!\r\n{e.ToString()}\r\n";
                RaisePropertyChanged("COMSAllResults");
            }
            finally
            {
                comsClient.Close();
            }
        }

        /// <summary>
        /// Builds a version 1 packet holding one nine-point list and no other data, then writes it
        /// under C:\temp twice: as text with one decimal byte value per line, and as raw bytes.
        /// Both files are overwritten.
        /// </summary>
        private void WriteListPacket()
        {
            PacketLoader.PACKET packet;
            packet = new() { version = 1, sequence = false };
            ListGroup l = new ListGroup(false);
            float[] data = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            l.AddList(data);
            packet.list_data = PacketBuilder.BuildListFile(l);
            // The list length comes from the built list bytes and the data section length is zero,
            // set before BuildPacketArray serialises the packet.
            packet.list_data_length_bytes = packet.list_data.Length;
            packet.data_length_bytes = 0;
            byte[] packetData = PacketBuilder.BuildPacketArray(packet);
            string s = "";
            foreach (byte b in packetData)
            {
                s += $"{b}\n";
            }
            File.WriteAllText(@"C:\temp\test.txt", s);
            File.WriteAllBytes(@"C:\temp\test.smp", packetData);
        }

        /// <summary>
        /// Sends COMSTestCmd as a query, shows the reply in COMSTestResults and the log, and
        /// queries *OPC? on the same connection before closing it.
        /// </summary>
        private void OnCOMSTestQueryCmdCommand()
        {
            IComsClient comsClient = ComsClient.GetConnection(COMSTestPort, this.SendTimeout, this.ReceiveTimeout);
            try
            {
                comsClient.Open();
                this.COMSTestResults = comsClient.Query($"{COMSTestCmd}");
                GetOPCResult(comsClient, COMSTestCmd);

                COMSAllResults += $"{this.COMSTestResults}\r\n";
                RaisePropertyChanged("COMSAllResults");
                RaisePropertyChanged("COMSTestResults");
            }
            catch (Exception e)
            {
                COMSAllResults += $"Query Error!\r\n{e.ToString()}\r\n";
                RaisePropertyChanged("COMSAllResults");
            }
            finally
            {
                comsClient.Close();
            }
        }

        /// <summary>
        /// Writes COMSTestCmd terminated by CR LF, then queries *OPC?; on success nothing is added
        /// to the log and only OPCResult changes.
        /// </summary>
        private void OnCOMSTestWriteCmdCommand()
        {
            IComsClient comsClient = ComsClient.GetConnection(COMSTestPort, this.SendTimeout, this.ReceiveTimeout);
            try
            {
                comsClient.Open();
                comsClient.Write($"{COMSTestCmd}\r\n");
                GetOPCResult(comsClient, COMSTestCmd);
            }
            catch (Exception e)
            {
                COMSAllResults += $"Write Error!\r\n{e.ToString()}\r\n";
                RaisePropertyChanged("COMSAllResults");
            }
            finally
            {
                comsClient.Close();
            }
        }

        /// <summary>
        /// Sends a list command of COMSTestListPoints points, all 1.0, built by string
        /// concatenation, and times the write between two SPEEDMS? queries. It logs sizes and
        /// timings plus an index,value line per point. With three points the command is
        /// MEMory:DATA:LIST:SHAPe:OVERwrite TEMP.CSV, 3, 1,1,1 followed by a newline.
        /// </summary>
        private void OnCOMSTestSendListCmdCommand()
        {
            IComsClient comsClient = ComsClient.GetConnection(COMSTestPort, this.SendTimeout, this.ReceiveTimeout);
            try
            {
                comsClient.Open();
                string fileName = "TEMP.CSV";
                string pointsCSVs = "";
                string points = "";
                double[] data = new double[COMSTestListPoints];
                bool first = true;
                for (int i = 0; i < COMSTestListPoints; i++)
                {
                    double d = 0;
                    d = 1.0;
                    data[i] = d;
                    if (first)
                    {
                        pointsCSVs += $", {d}";
                        first = false;
                    }
                    else
                    {
                        pointsCSVs += $",{d}";
                    }
                    points += $"{i},{d}\r\n";
                }

                string msg = $"MEMory:DATA:LIST:SHAPe:OVERwrite {fileName}, {COMSTestListPoints}{pointsCSVs}\n";
                string result = comsClient.Query("SPEEDMS?");
                var sendStart = DateTime.Now;
                comsClient.Write(msg);
                result = comsClient.Query("SPEEDMS?");
                COMSAllResults += $"List,Bytes Sent,{msg.Length},Points Sent,{COMSTestListPoints},PC Timing,{DateTime.Now - sendStart},SMU Time,{result.Trim()}\r\n";
                COMSAllResults += $"Points\r\n{points}";
                RaisePropertyChanged("COMSAllResults");
                GetOPCResult(comsClient, COMSTestCmd);
            }
            catch (Exception e)
            {
                COMSAllResults += $"Send List Error!\r\n{e.ToString()}\r\n";
                RaisePropertyChanged("COMSAllResults");
            }
            finally
            {
                comsClient.Close();
            }
        }

        /// <summary>
        /// Runs on the worker thread from ComsTestWorker_DoWork. It opens its own connection on
        /// COMSTestPort as read at that moment, runs ASCIIReadTest, and logs any exception directly
        /// into COMSAllResults.
        /// </summary>
        private void OnSpeedTest(BackgroundWorker worker)
        {
            IComsClient comsClient = ComsClient.GetConnection(COMSTestPort, this.SendTimeout, this.ReceiveTimeout);
            try
            {
                comsClient.Open();
                this.ASCIIReadTest(comsClient, worker);
            }
            catch (Exception e)
            {
                COMSAllResults += $"Speed Test Error!\r\n{e.ToString()}\r\n";
                RaisePropertyChanged("COMSAllResults");
            }
            finally
            {
                comsClient.Close();
            }
        }

        /// <summary>
        /// Runs COMSTestListPoints rounds. Each round queries SPEEDMS?, times a
        /// MEMory:DATA:STREAMBUFFTEST query, queries SPEEDMS? again, fetches *OPC? through the
        /// worker and reports a CSV timing line.
        /// </summary>
        private void ASCIIReadTest(IComsClient comsClient, BackgroundWorker worker)
        {
            string result;
            DateTime start;
            for (int i = 0; i < COMSTestListPoints; i++)
            {
                {
                    result = comsClient.Query("SPEEDMS?");
                    start = DateTime.Now;
                        string resultBytes = comsClient.Query("MEMory:DATA:STREAMBUFFTEST");
                        result = comsClient.Query("SPEEDMS?");
                        GetOPCResult(comsClient, "MEMory:DATA:STREAMBUFFTEST", worker);
                        string msg = $"ASCII Read,{comsClient.ConnectionType},Bytes Read,{resultBytes.Length},Bytes Written,{5},PC Timing,{DateTime.Now - start},SMU Time,{result}\r\n";
                        // The percentage is the round index divided by 10 with integer division,
                        // so rounds 0 to 9 report 0 and round 250 reports 25; COMTestMessage
                        // reports are handled the same at any percentage.
                        worker.ReportProgress(i/10, new COMTestMessage("ASCIIRead", msg));
                    // Cancellation is checked after each full round, so an abort takes effect only
                    // once the current round's queries have returned.
                    if (worker.CancellationPending)
                    {
                        return;
                    }
                }
            }
            RaisePropertyChanged("COMSTestResults");
        }

        /// <summary>
        /// pointsCSV is a comma-separated list of point counts. For each count, one list command
        /// with that many points of 1 is sent ten times, and each send's size and timings are
        /// reported. A count of 3 gives MEMory:DATA:LIST:SHAPe:OVERwrite slst, 3, 1,1,1 with a
        /// newline; a non-numeric entry makes Convert.ToInt32 throw.
        /// </summary>
        private void ASCIIWriteTest(IComsClient comsClient, string pointsCSV, BackgroundWorker worker)
        {
            string result;
            DateTime start;
            foreach (string p in pointsCSV.Split(","))
            {
                int numPoints = Convert.ToInt32(p);
                string fileName = "slst";
                string pointsCSVs = "";
                for (int i = 0; i < numPoints; i++)
                {
                    if (i == 0)
                    {
                        pointsCSVs += $", 1";
                    }
                    else
                    {
                        pointsCSVs += $",1";
                    }
                }

                string msg = $"MEMory:DATA:LIST:SHAPe:OVERwrite {fileName}, {numPoints}{pointsCSVs}\n";
                for (int i = 0; i < 10; i++)
                {
                    result = comsClient.Query("SPEEDMS?");
                    start = DateTime.Now;
                    comsClient.Write(msg);
                    result = comsClient.Query("SPEEDMS?");
                    string retVal = $"ASCII Write,{comsClient.ConnectionType},Bytes Read,{0},Bytes Written,{msg.Length},PC Timing,{DateTime.Now - start},SMU Time,{result}\r\n";
                    worker.ReportProgress(100, new COMTestMessage("ASCIIWrite", retVal)) ;
                    GetOPCResult(comsClient, "MEMory:DATA:LIST:SHAPe", worker);
                    // Checked after every send, so cancelling stops within the current count.
                    if (worker.CancellationPending)
                    {
                        return;
                    }
                }
            }
            RaisePropertyChanged("COMSTestResults");
        }

        /// <summary>
        /// For each count in pointsCSV, asks ten times for MEMory:DATA:STREAMTESTV5 with that count
        /// and reads the reply one byte at a time until a CR LF pair. Each byte is checked against
        /// a counter running 1, 2 … 255, 0, 1, and each round reports bytes read and timings.
        /// </summary>
        private void BinaryReadTest(IComsClient comsClient, string pointsCSV, BackgroundWorker worker)
        {
            string result;
            DateTime start;
            byte[] textBytes = new byte[1];
            bool first = true;
            int totalErrors = 0;
            int totalBytes = 0;
            // byteVal, lastByte and totalErrors are declared outside both loops, so the expected
            // counter and the error count carry over from one request to the next, while
            // totalBytes restarts each round.
            byte byteVal = 1;
            byte lastByte = 0;
            foreach (string p in pointsCSV.Split(","))
            {
                int numPoints = Convert.ToInt32(p);
                for (int c = 0; c < 10; c++)
                {
                    totalBytes = 0;

                    result = comsClient.Query("SPEEDMS?");
                    start = DateTime.Now;
                    string msg = $"MEMory:DATA:STREAMTESTV5 {numPoints}\n";
                    comsClient.Write(msg);
                    while (true)
                    {
                        int r = comsClient.Read(textBytes, 0, 1);
                        // A read that returns no bytes falls through to the cancellation check and
                        // loops again.
                        if (r > 0)
                        {
                            if (first)
                            {
                                first = false;
                            }

                            totalBytes++;
                            {
                                // Every byte, including the final CR and LF, is counted and
                                // compared with the expected value before the counter advances.
                                if (textBytes[0] != byteVal)
                                {
                                    totalErrors++;
                                }

                                if (byteVal == 255)
                                {
                                    byteVal = 0;
                                }
                                else
                                {
                                    byteVal++;
                                }

                                // The stream ends at a CR followed by an LF; lastByte is updated
                                // only until that pair is seen.
                                if (lastByte == 13 && textBytes[0] == 10)
                                {
                                    result = comsClient.Query("SPEEDMS?");
                                    break;
                                }
                                else
                                {
                                    lastByte = textBytes[0];
                                }
                            }
                        }
                        if (worker.CancellationPending)
                        {
                            return;
                        }
                    }
                    result = comsClient.Query("SPEEDMS?");
                    GetOPCResult(comsClient, "MEMory:DATA:STREAMTESTV5", worker);
                    msg = $"Binary Read,{comsClient.ConnectionType},Bytes Read,{totalBytes},Bytes Written,{msg.Length},PC Timing,{DateTime.Now - start},SMU Time,{result},Bytes Requested,{numPoints}\r\n";
                    worker.ReportProgress(100, new COMTestMessage("BinaryRead", msg));
                }
            }
            RaisePropertyChanged("COMSTestResults");
        }

        /// <summary>
        /// Queries *OPC? on the caller's thread and sets OPCResult directly, with the command label
        /// and the local time; handlers run from commands use this overload.
        /// </summary>
        private void GetOPCResult(IComsClient comsClient, string cmd)
        {
            this.OPCResult = "OPC Result:" + comsClient.Query("*OPC?");
            this.OPCResult += string.Format("Cmd:{0} Time:{1}", cmd, DateTime.Now);
            RaisePropertyChanged("OPCResult");
        }

        /// <summary>
        /// Worker-thread variant: it sends the OPC text through ReportProgress as an OPCResult
        /// message, so ComsTestWorker_ProgressChanged sets the property. The RaisePropertyChanged
        /// here fires without changing OPCResult itself.
        /// </summary>
        private void GetOPCResult(IComsClient comsClient, string cmd, BackgroundWorker worker)
        {
            string tmp;
            tmp = "OPC Result:" + comsClient.Query("*OPC?");
            tmp += string.Format("Cmd:{0} Time:{1}", cmd, DateTime.Now);
            worker.ReportProgress(100, new COMTestMessage("OPCResult", tmp));
            RaisePropertyChanged("OPCResult");
        }

        /// <summary>
        /// For each byte count in pointsCSV, sends ten frames of random bytes, each made of the
        /// ASCII header MEMory:DATA:BINARY2 test.stp,count, the raw block and a newline. Each write
        /// is bracketed by SPEEDMS? queries, and sizes and timings are reported.
        /// </summary>
        private void BinaryWriteTest(IComsClient comsClient, string pointsCSV, BackgroundWorker worker)
        {
            DateTime start;
            foreach (string pointsCSVs in pointsCSV.Split(","))
            {
                int numBytes = Convert.ToInt32(pointsCSVs);
                for (int c = 0; c < 10; c++)
                {
                    Random random = new Random();
                    byte[] data = new byte[numBytes];
                    random.NextBytes(data);
                    int checksum = 0;
                    // The checksum is the XOR of every byte except the last four, so it never
                    // exceeds 255; those four bytes are then overwritten with it.
                    for (int i = 0; i < numBytes - 4; i++)
                    {
                        checksum ^= data[i];
                    }

                    // BitConverter.GetBytes uses the machine's byte order. On a little-endian PC,
                    // taking indices 3, 2, 1, 0 stores the value most significant byte first, so a
                    // checksum of 0x5A ends the block with 00 00 00 5A. A count below 4 makes
                    // these indices negative and throws.
                    byte[] checkSumBytes = BitConverter.GetBytes(checksum);
                    data[numBytes - 4] = checkSumBytes[3];
                    data[numBytes - 3] = checkSumBytes[2];
                    data[numBytes - 2] = checkSumBytes[1];
                    data[numBytes - 1] = checkSumBytes[0];

                    start = DateTime.Now;
                    string msg = $"MEMory:DATA:BINARY2 test.stp,{numBytes},";
                    List<byte> sendBytes = new List<byte>();
                    foreach (byte b in System.Text.Encoding.UTF8.GetBytes(msg))
                    {
                        sendBytes.Add(b);
                    }

                    foreach (byte b in data)
                    {
                        sendBytes.Add(b);
                    }

                    // A single LF byte follows the raw block to end the frame.
                    sendBytes.Add(System.Text.Encoding.UTF8.GetBytes("\n")[0]);
                    byte[] sendArr = sendBytes.ToArray();
                    string result = comsClient.Query($"SPEEDMS?");

                    comsClient.Write(sendArr);
                    result = comsClient.Query("SPEEDMS?");
                    GetOPCResult(comsClient, "MEMory:DATA:BINARY2", worker);
                    worker.ReportProgress(100, new COMTestMessage("BinaryWrite", $"Binary Write,{comsClient.ConnectionType},Bytes Read,{0},Bytes Written,{sendArr.Length},PC Timing,{DateTime.Now - start},SMU Time,{result}\r\n"));
                }
            }
        }

        /// <summary>
        /// Writes the default CHNL_MODE_SV setup to two XML files under c:\temp, one built with the
        /// second GetDefaultSetup argument true and one with it false.
        /// </summary>
        private void DefaultSetupToXML()
        {
            SETUP_FILE_LIST sl = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_SV, true);
            FileControl.SaveDataXml(@"c:\temp\SETUP_FILE.xml", sl);

            sl = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_SV, false);
            FileControl.SaveDataXml(@"c:\temp\SETUP_DEFAULT.xml", sl);
        }

        /// <summary>
        /// Runs for each ReportProgress call, on the thread that started the worker when that
        /// thread has a synchronization context such as the UI thread. A string at 100 is appended
        /// to COMSTestResults after a 100, prefix and to the log with CR LF; a string below 100
        /// replaces COMSTestResults with percent,text. At any percentage, a COMTestMessage of type
        /// OPCResult replaces OPCResult and any other COMTestMessage is appended to the log.
        /// </summary>
        private void ComsTestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100)
            {
                // Types are matched exactly, and a null UserState would throw on GetType; every
                // ReportProgress call in this class passes a string or a COMTestMessage.
                if (e.UserState.GetType() == typeof(string))
                {
                    // No line break is added here, so successive final strings run together in
                    // COMSTestResults.
                    this.COMSTestResults += $"100,{(string)e.UserState}";
                    this.COMSAllResults += (string)e.UserState + "\r\n";
                    RaisePropertyChanged("COMSAllResults");
                }
                else if (e.UserState.GetType() == typeof(COMTestMessage))
                {
                    COMTestMessage m = (COMTestMessage)e.UserState;
                    if(m.MsgType == "OPCResult")
                    {
                        this.OPCResult = $"{m.Message}";
                        RaisePropertyChanged("OPCResult");
                    }
                    else
                    {
                        this.COMSAllResults += m.Message;
                        RaisePropertyChanged("COMSAllResults");
                    }
                }
            }
            else
            {
                if (e.UserState.GetType() == typeof(string))
                {
                    this.COMSTestResults = $"{e.ProgressPercentage},{(string)e.UserState}\r\n";
                }
                else if(e.UserState.GetType() == typeof(COMTestMessage))
                {
                    COMTestMessage m = (COMTestMessage)e.UserState;
                    if (m.MsgType == "OPCResult")
                    {
                        this.OPCResult = $"{m.Message}";
                        RaisePropertyChanged("OPCResult");
                    }
                    else
                    {
                        this.COMSAllResults += m.Message;
                        RaisePropertyChanged("COMSAllResults");
                    }
                }
            }
            // COMSTestResults is announced after every report, whichever branch ran.
            RaisePropertyChanged("COMSTestResults");
        }
        /// <summary>
        /// Runs on a thread-pool thread with the COMTestArguments snapshot, and hands a speed test
        /// to OnSpeedTest. Otherwise, with send set, it writes one framed block of args.points
        /// random bytes ending in a checksum. Without send, it requests that many streamed test
        /// bytes and checks them one by one. Either way it reports a final string at 100 unless
        /// cancelled first.
        /// </summary>
        private void ComsTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            COMTestArguments args = (COMTestArguments)e.Argument;
            bool send = args.send;
            IComsClient comsClient = ComsClient.GetConnection(args.port, this.SendTimeout, this.ReceiveTimeout, true);
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (args.speedTest == true)
            {
                OnSpeedTest(worker);
            }
            else
            {

                // Both times start as now, so the catch block can report elapsed values even if
                // the failure comes before they are reset.
                DateTime timeStart = DateTime.Now;
                DateTime firstPointTime = DateTime.Now;
                string returnStr = "";
                int totalErrors = 0;
                int totalBytes = 0;
                byte byteVal = 1;
                byte lastByte = 0;
                byte[] textBytes = new byte[1];
                try
                {
                    int numPoints = args.points;
                    if (send == true)
                    {
                        Random random = new Random();
                        byte[] data = new byte[numPoints];
                        random.NextBytes(data);
                        int checksum = 0;
                        // Same checksum layout as BinaryWriteTest: the XOR of all but the last
                        // four bytes, stored in those four; args.points below 4 throws and ends in
                        // the catch block's report.
                        for (int i = 0; i < numPoints - 4; i++)
                        {
                            checksum ^= data[i];
                        }

                        byte[] checkSumBytes = BitConverter.GetBytes(checksum);
                        data[numPoints - 4] = checkSumBytes[3];
                        data[numPoints - 3] = checkSumBytes[2];
                        data[numPoints - 2] = checkSumBytes[1];
                        data[numPoints - 1] = checkSumBytes[0];
                        timeStart = DateTime.Now;
                        int bytesSent = 0;
                        comsClient.Open();
                        var result = comsClient.Query("SPEEDMS?");
                        // With writeChunks at 1, the whole frame is assembled in a list and
                        // written in one call.
                        int writeChunks = 1;
                        if (writeChunks == 1)
                        {
                            string msg = $"MEMory:DATA:BINARY2 test.stp,{numPoints},";
                            List<byte> sendBytes = new List<byte>();
                            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(msg))
                            {
                                sendBytes.Add(b);
                            }

                            foreach (byte b in data)
                            {
                                sendBytes.Add(b);
                            }

                            sendBytes.Add(System.Text.Encoding.UTF8.GetBytes("\n")[0]);
                            byte[] sendArr = sendBytes.ToArray();
                            comsClient.Write(sendArr);
                        }
                        else
                        {
                            bytesSent += comsClient.Write($"MEMory:DATA:BINARY2 test.stp,{numPoints},");
                            int offset = 0;
                            while (offset < data.Length)
                            {
                                int len = offset;
                                if ((len + writeChunks) > data.Length)
                                {
                                    bytesSent += comsClient.Write(data, len, data.Length - len);
                                    offset += data.Length - len;
                                }
                                else
                                {
                                    bytesSent += comsClient.Write(data, len, writeChunks);
                                    offset += writeChunks;
                                }

                                System.Threading.Thread.Sleep(10);
                            }
                            bytesSent += comsClient.Write($"\n");
                        }

                        //Command to check speed
                        result = comsClient.Query("SPEEDMS?");

                        // Elapsed time runs from just before Open to after the closing SPEEDMS?
                        // reply, so connection set-up is included; the checksum value is reported
                        // alongside.
                        worker.ReportProgress(100, $"Finished,{DateTime.Now - timeStart},sent,{bytesSent},checksum,{checksum},SMU Time,{result}");
                    }
                    else
                    {
                        comsClient.Open();
                        string result = comsClient.Query("SPEEDMS?");
                        string text = $"MEMory:DATA:STREAMTESTV5 {numPoints}\n";
                        comsClient.Write(text);
                        // Timing starts after the request is written, so First Point Time measures
                        // the wait for the first reply byte.
                        timeStart = DateTime.Now;
                        bool first = true;
                        while (true)
                        {
                            int r = comsClient.Read(textBytes, 0, 1);
                            if (r > 0)
                            {
                                if (first)
                                {
                                    firstPointTime = DateTime.Now;
                                    first = false;
                                }

                                totalBytes++;
                                {
                                    // Expected bytes start at 1 and wrap from 255 to 0; a mismatch
                                    // adds to totalErrors, but reading continues.
                                    if (textBytes[0] != byteVal)
                                    {
                                        totalErrors++;
                                    }

                                    if (byteVal == 255)
                                    {
                                        byteVal = 0;
                                    }
                                    else
                                    {
                                        byteVal++;
                                    }

                                    // The CR LF pair ends the stream; the Expected value reported
                                    // is the counter after it has already advanced past the LF.
                                    if (lastByte == 13 && textBytes[0] == 10)
                                    {
                                        result = comsClient.Query("SPEEDMS?");
                                        returnStr = $"Expected,{byteVal}, Recieved,{textBytes[0]}, Total Errors,{totalErrors}, Total Bytes,{totalBytes}, Bytes Requested,{numPoints},First Point Time,{firstPointTime - timeStart},SMUTime,{result}";
                                        worker.ReportProgress(100, $"Finished: {DateTime.Now - timeStart},{returnStr}");
                                        break;
                                    }
                                    else
                                    {
                                        lastByte = textBytes[0];
                                    }
                                }
                            }
                            // Cancelling returns without a final report, and the finally block
                            // still closes the connection.
                            if (worker.CancellationPending)
                            {
                                return;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure report reuses the counters gathered so far, so a timeout
                    // mid-stream shows how many bytes arrived and how many mismatched.
                    worker.ReportProgress(100, $"Finished: {DateTime.Now - timeStart},Expected:{byteVal}, Recieved: {textBytes[0]}, Total Errors:{totalErrors}, Total Bytes:{totalBytes}, Bytes Requested:{args.points},First Point Time:{firstPointTime - timeStart},Error {ex}");
                }
                finally
                {
                    comsClient.Close();
                }
            }
        }

        public override void OpenAllExpanders(bool open)
        {
        }

        /// <summary>
        /// State for string.Create in OnSendASCIIList: the command header, the point values, and
        /// position, the write cursor into the buffer.
        /// </summary>
        internal struct ContextData
        {
            public string Command{ get; set; }
            public double[] Points{ get; set; }
            public int position { get; set; }
        }
    }
}
