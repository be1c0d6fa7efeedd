// Stand-in for the SMU instrument (a device): the state and command set of the simulated
// instrument. The transport (SimulatedSmuServer) cuts the byte stream into commands and hands
// each one to Execute; Execute gives the reply bytes, or null for a command that has none.

using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace SimulatedSMU
{
    /// <summary>
    /// A one-channel SMU. It keeps what is uploaded (setup image, sequence image, lists), answers
    /// the program's queries from the applied setup (mode, shape, levels, limit, off state,
    /// measurements, math), computes readings through a fixed load resistor and fills its results
    /// buffer while the output runs. Unknown commands queue -113 "Undefined header" and set the
    /// CME bit (32) of *ESR?; bad parameters queue -224 and set EXE (16).
    /// </summary>
    public class SimulatedInstrument
    {
        /// <summary>
        /// The device under test: a resistor on the output. In the load modes and in measure
        /// voltage/current it hangs off a SupplyVoltage source; in measure resistance the
        /// instrument drives TestCurrent through it.
        /// </summary>
        public const double LoadResistance = 1000.0;
        public const double SupplyVoltage = 10.0;
        public const double TestCurrent = 1e-3;
        public const int BufferSize = 100000;
        public const int SetupImageSize = 356;
        /// <summary>
        /// One results-buffer record: index u32, elapsed s f64, step u16, repeat u32, current f64,
        /// voltage f64, mode u8, status u16 (little-endian).
        /// </summary>
        public const int RecordSize = 37;

        // Offsets in a version 7 setup image.
        private const int OffsetModel = 1;
        private const int OffsetShape = 32;
        private const int OffsetOffState = 33;
        private const int OffsetLevel1 = 35;
        private const int OffsetLevel2 = 40;
        private const int OffsetVoltRange = 45;
        private const int OffsetMaxIsrce = 174;
        private const int OffsetMaxVpos = 185;
        private const int OffsetPrimary = 230;
        private const int OffsetSecondary = 231;
        private const int OffsetMath = 232;
        private const int OffsetMode = 330;

        private const int ModeSV = 0, ModeSC = 1, ModeLC = 2, ModeLR = 3, ModeLP = 4, ModeMV = 5, ModeMC = 6;

        private static readonly string[] ModeNames = { "SOURCEVOLT", "SOURCECURR", "LOADCURR", "LOADRES", "LOADPOW", "MEASUREVOLT", "MEASURECURR", "MEASURERES", "MEASUREHRES" };
        private static readonly string[] ShapeNames = { "STEADY", "PULSED", "SWEEP", "LIST", "PULSEDSWEEP" };
        private static readonly string[] MeasurementNames = { "VOLT", "CURR", "POW", "RES" };
        private static readonly string[] OffStateNames = { "OPEN", "HIZ", "LIMCURR", "ZERO" };
        private static readonly string[] MathNames = { "NONE", "DEV", "DEVP", "RATP", "MXPB" };

        private readonly object sync = new object();
        private readonly double sampleInterval_s;

        private byte[] setup;
        private byte[] sequence;
        private bool sequenceLoaded;
        private readonly Dictionary<int, byte[]> binaryLists = new Dictionary<int, byte[]>();
        private readonly Dictionary<string, double[]> asciiLists = new Dictionary<string, double[]>();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private string listName = "";

        private byte[] transfer;
        private int transferFile;
        private bool transferIsList;

        private int mode;
        private int shape;
        private int offState;
        private int primary;
        private int secondary;
        private double level1;
        private double level2;
        private double limit;
        private bool hv;

        private bool outputOn;
        private DateTime runStart;
        private long runPoints;
        private bool newDataPending;
        private readonly List<byte[]> buffer = new List<byte[]>();
        private DateTime bufferStart;

        private int esr;
        private readonly Queue<string> errors = new Queue<string>();
        private long lastCommandMs;

        /// <summary>
        /// model is what *IDN? names (the description file knows "SMU4201" and "SMU4001"); one
        /// results-buffer point is taken every sampleInterval_ms while the output runs.
        /// </summary>
        public SimulatedInstrument(string model = "SMU4201", double sampleInterval_ms = 1.0)
        {
            Model = model;
            sampleInterval_s = sampleInterval_ms / 1000.0;
            setup = DefaultSetup(model == "SMU4001" ? (byte)1 : (byte)0);
            Decode();
        }

        public string Model { get; }

        /// <summary>
        /// Serial number and firmware are fixed, and *IDN? names "SIMULATED" as maker, so every
        /// simulated unit identifies alike, whereas a real instrument reports its own maker, serial
        /// number and firmware.
        /// </summary>
        public string SerialNumber => "100001";

        public string Firmware => "1.00";

        /// <summary>
        /// The payload length when line (received up to and including a ',') is the header of a
        /// binary upload, else -1: "MEMory:DATA:SETup:BINary n,", "MEMory:DATA:SEQuence:BINary n,",
        /// "MEMory:DATA:TRANsfer offset,n," and "MEMory:DATA:BINARY2 name,n,".
        /// </summary>
        public int GetBinaryLength(string line)
        {
            string text = line.Trim();
            int space = text.IndexOf(' ');
            if (space < 0)
            {
                return -1;
            }
            string header = text.Substring(0, space);
            string[] p = text.Substring(space + 1).Split(',');
            int length;
            if ((Is(header, "MEMory:DATA:SETup:BINary") || Is(header, "MEMory:DATA:SEQuence:BINary")) && p.Length == 2
                && int.TryParse(p[0].Trim(), out length))
            {
                return length;
            }
            if ((Is(header, "MEMory:DATA:TRANsfer") || Is(header, "MEMory:DATA:BINARY2")) && p.Length == 3
                && int.TryParse(p[1].Trim(), out length))
            {
                return length;
            }
            return -1;
        }

        /// <summary>
        /// A binary upload whose header GetBinaryLength recognised.
        /// </summary>
        public byte[] Execute(string header, byte[] payload)
        {
            lock (sync)
            {
                DateTime started = DateTime.Now;
                Advance();
                string text = header.Trim();
                int space = text.IndexOf(' ');
                string command = text.Substring(0, space);
                string[] p = text.Substring(space + 1).Split(',');
                if (Is(command, "MEMory:DATA:SETup:BINary"))
                {
                    setup = payload;
                    sequenceLoaded = false;
                    Decode();
                }
                else if (Is(command, "MEMory:DATA:SEQuence:BINary"))
                {
                    sequence = payload;
                    sequenceLoaded = true;
                }
                else if (Is(command, "MEMory:DATA:TRANsfer"))
                {
                    if (transfer != null && int.TryParse(p[0].Trim(), out int offset) && offset >= 0 && offset + payload.Length <= transfer.Length)
                    {
                        Array.Copy(payload, 0, transfer, offset, payload.Length);
                    }
                    else
                    {
                        AddError(-224, "Illegal parameter value", 16);
                    }
                }
                else
                {
                    files[p[0].Trim()] = payload;
                }
                lastCommandMs = (long)(DateTime.Now - started).TotalMilliseconds;
                return null;
            }
        }

        /// <summary>
        /// One text command (without its line end).
        /// </summary>
        public byte[] Execute(string line)
        {
            lock (sync)
            {
                DateTime started = DateTime.Now;
                Advance();
                string text = line.Trim();
                int space = text.IndexOfAny(new[] { ' ', '\t' });
                string header = (space < 0 ? text : text.Substring(0, space)).TrimEnd(',');
                string rest = space < 0 ? "" : text.Substring(space + 1).Trim();
                byte[] reply = Run(header, rest);
                if (!Is(header, "SPEEDMS?"))
                {
                    lastCommandMs = (long)(DateTime.Now - started).TotalMilliseconds;
                }
                return reply;
            }
        }

        private byte[] Run(string header, string rest)
        {
            string[] p = rest.Split(',');
            if (Is(header, "*IDN?")) return Line($"SIMULATED,{Model},{SerialNumber},{Firmware}");
            if (Is(header, "*ESR?"))
            {
                int value = esr;
                esr = 0;
                return Line(value.ToString(CultureInfo.InvariantCulture));
            }
            if (Is(header, "*OPC?")) return Line("1");
            // *OPC is accepted but sets nothing, so *ESR? never shows the Operation Complete bit
            // (1) that IEEE 488.2 has an instrument set once pending operations finish; only the
            // bits 16 and 32 from AddError ever appear.
            if (Is(header, "*OPC")) return null;
            if (Is(header, "*CLS"))
            {
                esr = 0;
                errors.Clear();
                return null;
            }
            if (Is(header, "*RST"))
            {
                outputOn = false;
                sequenceLoaded = false;
                setup = DefaultSetup(setup[OffsetModel]);
                Decode();
                return null;
            }
            if (Is(header, "SYSTem:ERRor?")) return Line(errors.Count > 0 ? errors.Dequeue() : "0,\"No Error\"");
            if (Is(header, "SYSTem:LOCal")) return null;
            if (Is(header, "SYSTem:MODE?")) return Line(ModeNames[mode]);
            if (Is(header, "SYSTem:MODE:HV:STATe?")) return Line(hv ? "1" : "0");
            if (Is(header, "STATus:OPERation:CONDition?")) return Line(OperationCondition().ToString(CultureInfo.InvariantCulture));
            if (Is(header, "STATus:QUEStionable:CONDition?")) return Line(Reading(level1).status.ToString(CultureInfo.InvariantCulture));
            if (Is(header, "OUTPut:STATe?")) return Line(outputOn ? "1" : "0");
            if (Is(header, "OUTPut:STATe"))
            {
                if (rest == "1" || rest.Equals("ON", StringComparison.OrdinalIgnoreCase)) Run();
                else if (rest == "0" || rest.Equals("OFF", StringComparison.OrdinalIgnoreCase)) Stop();
                else AddError(-224, "Illegal parameter value", 16);
                return null;
            }
            if (Is(header, "OUTPut:OFF:MODE?")) return Line(OffStateNames[offState]);
            if (Is(header, "SOURce:SHAPe?")) return Line(ShapeNames[shape]);
            if (Is(header, "SOURce:LEVel?")) return Line(Number(level1));
            if (Is(header, "SOURce:LEVel2?")) return Line(Number(level2));
            if (Is(header, "SOURce:LIMit?")) return Line(Number(limit));
            if (Is(header, "SOURce:LEVel")) return SetValue(rest, v => { level1 = v; WriteLevel(OffsetLevel1, v, mode == ModeLR); });
            if (Is(header, "SOURce:LEVel2")) return SetValue(rest, v => { level2 = v; WriteLevel(OffsetLevel2, v, mode == ModeLR); });
            if (Is(header, "SOURce:LIMit")) return SetValue(rest, v => { limit = v; WriteLevel(mode == ModeSC ? OffsetMaxVpos : OffsetMaxIsrce, v, false); });
            if (Is(header, "LIST:NAMe"))
            {
                listName = rest;
                return null;
            }
            if (Is(header, "MEASure:PRIMary?")) return Line(MeasurementNames[primary]);
            if (Is(header, "MEASure:SECondary?")) return Line(MeasurementNames[secondary]);
            if (Is(header, "FETCh:PRIMary?")) return Line(Number(Pick(primary, Reading(level1))));
            if (Is(header, "FETCh:SECondary?")) return Line(Number(Pick(secondary, Reading(level1))));
            if (Is(header, "CALCulate:MATH:TYPE?")) return Line(MathNames[MathEquation()]);
            if (Is(header, "CALCulate:MATH:REFerence?")) return Line(Number(ReadFloat(OffsetMath + 5 + 4 * primary)));
            if (Is(header, "CALCulate:MATH:MXPB:BTERm?")) return Line(Number(ReadFloat(OffsetMath + 21)));
            if (Is(header, "CALCulate:MATH:MXPB:MTERm?")) return Line(Number(ReadFloat(OffsetMath + 25)));
            if (Is(header, "MEMory:DATA:SETup:BINary?")) return Block(setup);
            if (Is(header, "MEMory:DATA:SEQuence:BINary?")) return Block(sequence ?? Array.Empty<byte>());
            if (Is(header, "MEMory:DATA:STARt"))
            {
                if (p.Length == 3 && int.TryParse(p[0].Trim(), out int file) && int.TryParse(p[2].Trim(), out int length) && length >= 0)
                {
                    transferFile = file;
                    transferIsList = p[1].Trim() == "1";
                    transfer = new byte[length];
                }
                else
                {
                    AddError(-224, "Illegal parameter value", 16);
                }
                return null;
            }
            if (Is(header, "MEMory:DATA:COMPlete"))
            {
                if (transfer == null)
                {
                    AddError(-224, "Illegal parameter value", 16);
                }
                else if (transferIsList)
                {
                    binaryLists[transferFile] = transfer;
                }
                else
                {
                    sequence = transfer;
                    sequenceLoaded = true;
                }
                transfer = null;
                return null;
            }
            if (Is(header, "MEMory:DATA:LIST:OVERwrite") || Is(header, "MEMory:DATA:LIST:SHAPe:OVERwrite"))
            {
                StoreAsciiList(p);
                return null;
            }
            if (Is(header, "MEMory:DATA:BUFFer:INFO?"))
            {
                if (buffer.Count == 0)
                {
                    return Line("no data,0");
                }
                return Line(bufferStart.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "," + buffer.Count.ToString(CultureInfo.InvariantCulture));
            }
            if (Is(header, "MEMory:DATA:BUFFer:READ?")) return ReadBuffer(p);
            if (Is(header, "MEMory:DATA:BUFFer:CLEar"))
            {
                buffer.Clear();
                newDataPending = false;
                return null;
            }
            if (Is(header, "MEMory:DATA:STREAMCURRSTP"))
            {
                byte[] head = Encoding.ASCII.GetBytes($"OK,{setup.Length},");
                return head.Concat(setup).ToArray();
            }
            if (Is(header, "MEMory:DATA:STREAMBUFFTEST")) return Line(string.Concat(Enumerable.Range(0, 100).Select(i => "0123456789")));
            if (Is(header, "MEMory:DATA:STREAMTESTV5"))
            {
                if (!int.TryParse(rest, out int count) || count < 0)
                {
                    AddError(-224, "Illegal parameter value", 16);
                    return null;
                }
                byte[] data = new byte[count + 2];
                for (int i = 0; i < count; i++)
                {
                    data[i] = (byte)((i + 1) % 256);
                }
                data[count] = 13;
                data[count + 1] = 10;
                return data;
            }
            if (Is(header, "SPEEDMS?")) return Line(lastCommandMs.ToString(CultureInfo.InvariantCulture));
            if (Is(header, "DEVMode")) return null;

            AddError(-113, "Undefined header", 32);
            return null;
        }

        private void Run()
        {
            if (!outputOn)
            {
                outputOn = true;
                runStart = DateTime.Now;
                runPoints = 0;
            }
        }

        private void Stop()
        {
            if (outputOn)
            {
                outputOn = false;
                if (runPoints > 0)
                {
                    newDataPending = true;
                }
            }
        }

        /// <summary>
        /// 0x400 sequence loaded, 0x800 sequence running, 0x1000 new data: set once the output has
        /// stopped after taking points, and reported once.
        /// </summary>
        private int OperationCondition()
        {
            int value = 0;
            if (sequenceLoaded)
            {
                value |= 0x400;
                if (outputOn)
                {
                    value |= 0x800;
                }
            }
            if (newDataPending && !outputOn)
            {
                value |= 0x1000;
                newDataPending = false;
            }
            return value;
        }

        /// <summary>
        /// Takes the points due since the output started, one every sample interval, until the
        /// buffer is full.
        /// </summary>
        private void Advance()
        {
            if (!outputOn)
            {
                return;
            }
            // Unlike an instrument sampling on its own clock, points are made only when a command
            // is executed, with times back-filled from runStart; the buffer does not grow between
            // commands, but each query sees every point due so far because Advance runs first.
            long due = (long)((DateTime.Now - runStart).TotalSeconds / sampleInterval_s) + 1;
            while (runPoints < due && buffer.Count < BufferSize)
            {
                DateTime time = runStart.AddSeconds(runPoints * sampleInterval_s);
                if (buffer.Count == 0)
                {
                    bufferStart = time;
                }
                var r = Reading(LevelAt(runPoints));
                byte[] record = new byte[RecordSize];
                Span<byte> s = record;
                BinaryPrimitives.WriteUInt32LittleEndian(s, (uint)buffer.Count);
                BinaryPrimitives.WriteDoubleLittleEndian(s.Slice(4), (time - bufferStart).TotalSeconds);
                BinaryPrimitives.WriteUInt16LittleEndian(s.Slice(12), (ushort)(sequenceLoaded ? 1 : 0));
                BinaryPrimitives.WriteUInt32LittleEndian(s.Slice(14), (uint)(sequenceLoaded ? 1 : 0));
                BinaryPrimitives.WriteDoubleLittleEndian(s.Slice(18), r.i);
                BinaryPrimitives.WriteDoubleLittleEndian(s.Slice(26), r.v);
                record[34] = (byte)mode;
                BinaryPrimitives.WriteUInt16LittleEndian(s.Slice(35), (ushort)r.status);
                buffer.Add(record);
                runPoints++;
            }
        }

        /// <summary>
        /// The source level of point k: pulses alternate level 1 and 2, sweeps go from level 1 to
        /// level 2 in 100 points.
        /// </summary>
        private double LevelAt(long k)
        {
            switch (shape)
            {
                case 1:
                    return k % 2 == 0 ? level1 : level2;
                case 2:
                case 4:
                    return level1 + (level2 - level1) * (k % 100) / 99.0;
                default:
                    return level1;
            }
        }

        /// <summary>
        /// Voltage, current and LSR status bits (0x1 CV, 0x2 CC) for the given source level. The
        /// source and load modes give nothing while the output is off.
        /// </summary>
        private (double v, double i, int status) Reading(double level)
        {
            const double R = LoadResistance;
            if (mode <= ModeLP && !outputOn)
            {
                return (0, 0, 0);
            }
            // Readings are exact values from the fixed resistor, with no noise, so repeated
            // fetches at the same level give identical numbers where real measurements would
            // scatter.
            double v, i;
            switch (mode)
            {
                case ModeSV:
                    v = level;
                    i = v / R;
                    if (limit > 0 && Math.Abs(i) > limit)
                    {
                        i = Math.Sign(i) * limit;
                        return (i * R, i, 0x2);
                    }
                    return (v, i, 0x1);
                case ModeSC:
                    i = level;
                    v = i * R;
                    if (limit > 0 && Math.Abs(v) > limit)
                    {
                        v = Math.Sign(v) * limit;
                        return (v, v / R, 0x1);
                    }
                    return (v, i, 0x2);
                case ModeLC:
                    i = Math.Min(level, SupplyVoltage / R);
                    return (SupplyVoltage - i * R, i, 0x2);
                case ModeLR:
                    i = SupplyVoltage / (R + level);
                    return (i * level, i, 0);
                case ModeLP:
                    double disc = SupplyVoltage * SupplyVoltage - 4 * R * level;
                    i = disc < 0 ? SupplyVoltage / (2 * R) : (SupplyVoltage - Math.Sqrt(disc)) / (2 * R);
                    return (SupplyVoltage - i * R, i, 0);
                case ModeMV:
                    return (SupplyVoltage, 0, 0);
                case ModeMC:
                    return (0, SupplyVoltage / R, 0);
                default:
                    return (TestCurrent * R, TestCurrent, 0);
            }
        }

        private static double Pick(int measurement, (double v, double i, int status) r)
        {
            switch (measurement)
            {
                case 1:
                    return r.i;
                case 2:
                    return r.v * r.i;
                case 3:
                    return r.v / r.i;
                default:
                    return r.v;
            }
        }

        /// <summary>
        /// "first,count" (first from 0) as a #-block of records; a range past the end is cut short.
        /// </summary>
        private byte[] ReadBuffer(string[] p)
        {
            if (p.Length != 2 || !int.TryParse(p[0].Trim(), out int first) || !int.TryParse(p[1].Trim(), out int count) || first < 0 || count < 0)
            {
                AddError(-224, "Illegal parameter value", 16);
                return Block(Array.Empty<byte>());
            }
            first = Math.Min(first, buffer.Count);
            count = Math.Min(count, buffer.Count - first);
            return Block(buffer.Skip(first).Take(count).SelectMany(r => r).ToArray());
        }

        /// <summary>
        /// "name,n,v1,...,vn": n must equal the number of values.
        /// </summary>
        private void StoreAsciiList(string[] p)
        {
            if (p.Length < 2 || !int.TryParse(p[1].Trim(), out int n) || p.Length != n + 2)
            {
                AddError(-224, "Illegal parameter value", 16);
                return;
            }
            double[] values = new double[n];
            for (int i = 0; i < n; i++)
            {
                if (!double.TryParse(p[i + 2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    AddError(-224, "Illegal parameter value", 16);
                    return;
                }
            }
            asciiLists[p[0].Trim()] = values;
        }

        /// <summary>
        /// A value sent in the program's culture may carry a decimal comma.
        /// </summary>
        private byte[] SetValue(string text, Action<double> set)
        {
            if (double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                set(value);
            }
            else
            {
                AddError(-224, "Illegal parameter value", 16);
            }
            return null;
        }

        private void AddError(int code, string text, int esrBit)
        {
            esr |= esrBit;
            errors.Enqueue($"{code},\"{text}\"");
        }

        /// <summary>
        /// Reads mode, shape, off state, levels, limit, voltage range and measurements from a
        /// version 7 setup image; anything else leaves them as they were.
        /// </summary>
        private void Decode()
        {
            if (!IsSetupImage())
            {
                return;
            }
            mode = Math.Min((int)setup[OffsetMode], ModeNames.Length - 1);
            shape = Math.Min((int)setup[OffsetShape], ShapeNames.Length - 1);
            offState = Math.Min((int)setup[OffsetOffState], OffStateNames.Length - 1);
            primary = setup[OffsetPrimary] & 3;
            secondary = setup[OffsetSecondary] & 3;
            level1 = ReadLevel(OffsetLevel1, mode == ModeLR);
            level2 = ReadLevel(OffsetLevel2, mode == ModeLR);
            limit = mode == ModeSV ? ReadLevel(OffsetMaxIsrce, false) : mode == ModeSC ? ReadLevel(OffsetMaxVpos, false) : 0;
            // A fixed (not auto, special 1) 200V range (index 0) is the HV mode.
            hv = setup[OffsetVoltRange] != 1 && setup[OffsetVoltRange + 1] == 0;
        }

        private bool IsSetupImage()
        {
            return setup != null && setup.Length == SetupImageSize && setup[0] == 7;
        }

        private int MathEquation()
        {
            return IsSetupImage() ? Math.Min((int)setup[OffsetMath], MathNames.Length - 1) : 0;
        }

        private double ReadFloat(int offset)
        {
            return IsSetupImage() ? BinaryPrimitives.ReadSingleLittleEndian(setup.AsSpan(offset)) : 0;
        }

        /// <summary>
        /// A LEVEL is a unit byte and a float: units 0..3 are base, milli, micro, nano; for a
        /// resistance Mega, kilo, base, milli.
        /// </summary>
        private double ReadLevel(int offset, bool resistance)
        {
            double[] scale = resistance ? new[] { 1e6, 1e3, 1, 1e-3 } : new[] { 1, 1e-3, 1e-6, 1e-9 };
            int unit = Math.Min((int)setup[offset], 3);
            return BinaryPrimitives.ReadSingleLittleEndian(setup.AsSpan(offset + 1)) * scale[unit];
        }

        /// <summary>
        /// A level set by command goes into the active setup too, in base units, so a later
        /// download shows it.
        /// </summary>
        private void WriteLevel(int offset, double value, bool resistance)
        {
            if (!IsSetupImage())
            {
                return;
            }
            setup = (byte[])setup.Clone();
            setup[offset] = (byte)(resistance ? 2 : 0);
            BinaryPrimitives.WriteSingleLittleEndian(setup.AsSpan(offset + 1), (float)value);
            WriteChecksum(setup);
        }

        /// <summary>
        /// The XOR of all bytes but the last four, stored in them as a little-endian int.
        /// </summary>
        private static void WriteChecksum(byte[] image)
        {
            int checksum = 0;
            for (int i = 0; i < image.Length - 4; i++)
            {
                checksum ^= image[i];
            }
            BinaryPrimitives.WriteInt32LittleEndian(image.AsSpan(image.Length - 4), checksum);
        }

        /// <summary>
        /// The setup the instrument starts with: source voltage, steady 1 V, 100 mA current limit,
        /// open off state, measuring current (primary) and voltage (secondary).
        /// </summary>
        private static byte[] DefaultSetup(byte model)
        {
            byte[] image = new byte[SetupImageSize];
            Span<byte> s = image;
            image[0] = 7;
            image[OffsetModel] = model;
            Encoding.ASCII.GetBytes("DEFAULT").CopyTo(s.Slice(2));
            BinaryPrimitives.WriteUInt32LittleEndian(s.Slice(23), 1);
            BinaryPrimitives.WriteUInt32LittleEndian(s.Slice(28), 1);
            image[34] = 1;
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(OffsetLevel1 + 1), 1.0f);
            image[OffsetVoltRange] = 1;
            image[48] = 1;
            for (int period = 51; period < 81; period += 6)
            {
                BinaryPrimitives.WriteSingleLittleEndian(s.Slice(period + 2), 1.0f);
            }
            image[81] = 1;
            image[167] = 1;
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(OffsetMaxIsrce + 1), 0.1f);
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(180), 0.1f);
            image[184] = 1;
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(OffsetMaxVpos + 1), 20f);
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(191), 20f);
            image[195] = 1;
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(202), 20f);
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(208), 0.1f);
            image[212] = 1;
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(214), 3.15f);
            image[218] = 1;
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(220), 210f);
            image[224] = 1;
            BinaryPrimitives.WriteSingleLittleEndian(s.Slice(226), 26.25f);
            image[OffsetPrimary] = 1;
            image[OffsetSecondary] = 0;
            image[289] = 1;
            image[351] = 1;
            WriteChecksum(image);
            return image;
        }

        private static string Number(double value)
        {
            return value.ToString("G10", CultureInfo.InvariantCulture);
        }

        private static byte[] Line(string text)
        {
            return Encoding.ASCII.GetBytes(text + "\n");
        }

        /// <summary>
        /// "#" + digit count + length + payload, with nothing after it.
        /// </summary>
        private static byte[] Block(byte[] payload)
        {
            string length = payload.Length.ToString(CultureInfo.InvariantCulture);
            return Encoding.ASCII.GetBytes($"#{length.Length}{length}").Concat(payload).ToArray();
        }

        /// <summary>
        /// SCPI header match: each node may be given in its short form (the capitals of the
        /// pattern) or long form, in any case, with any numeric suffix of the pattern.
        /// </summary>
        private static bool Is(string header, string pattern)
        {
            string[] h = header.Split(':');
            string[] p = pattern.Split(':');
            if (h.Length != p.Length)
            {
                return false;
            }
            for (int i = 0; i < h.Length; i++)
            {
                if (!NodeIs(h[i], p[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool NodeIs(string node, string pattern)
        {
            if (node.EndsWith('?') != pattern.EndsWith('?'))
            {
                return false;
            }
            node = node.TrimEnd('?').ToUpperInvariant();
            pattern = pattern.TrimEnd('?');
            string suffix = new string(pattern.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            if (!node.EndsWith(suffix, StringComparison.Ordinal))
            {
                return false;
            }
            node = node.Substring(0, node.Length - suffix.Length);
            pattern = pattern.Substring(0, pattern.Length - suffix.Length);
            string shortForm = new string(pattern.TakeWhile(c => !char.IsLower(c)).ToArray());
            return node == shortForm || node == pattern.ToUpperInvariant();
        }
    }
}
