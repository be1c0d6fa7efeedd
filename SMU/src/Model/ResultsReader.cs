using System;
using System.ComponentModel;
using System.IO;

namespace SMU.Model
{
    /// <summary>
    /// Reads the instrument's results buffer. MEMory:DATA:BUFFer:INFO? (BufferStatus) gives the
    /// time of the first point and the point count; then "MEMory:DATA:BUFFer:READ? first,count"
    /// (first counted from 0, at most DataPointCount points) answers with a #-block of count
    /// records of RecordSize bytes, little-endian:
    /// index u32, elapsed time s f64 (from the first point), sequence step u16, repeat u32,
    /// current A f64, voltage V f64, mode u8 (CHNL_MODE), status u16 (the LSR bits: 0x1 CV, 0x2 CC,
    /// 0x4 OPP, 0x8 OVP, 0x10 OCP, 0x40 HW trip). MEMory:DATA:BUFFer:CLEar empties the buffer.
    /// </summary>
    public class ResultsReader
    {
        public const int RecordSize = 37;

        private readonly SMUModel model;
        private readonly BackgroundWorker worker;

        public ResultsReader(SMUModel model, BackgroundWorker worker)
        {
            this.model = model;
            this.worker = worker;
        }

        /// <summary>
        /// Reads every buffered point of channel 1, reporting progress from 1 to 99 to the worker.
        /// With clearBuffer the buffer is emptied once all points have been read, so the next read
        /// gives only newer points. Returns null when there is nothing to read. A block that does
        /// not arrive whole ends the read with the points read so far.
        /// </summary>
        public SMUDataPoints Read(bool clearBuffer)
        {
            int count = 0;
            DateTime start = DateTime.Now;
            model.BufferStatus(ref count, ref start);
            if (count <= 0)
            {
                return null;
            }

            MeasurementType type = model.GetPrimaryMeasurement(1);
            IMath math = model.GetMath(1);
            SMUDataPoints points = new SMUDataPoints(start, math, type);
            int chunk = model.DataPointCount;
            for (int first = 0; first < count; first += chunk)
            {
                int n = System.Math.Min(chunk, count - first);
                byte[] block = model.SendBinaryQuery($"MEMory:DATA:BUFFer:READ? {first},{n}\n", SMUConstants.LARGE_DATA_TIMEOUT);
                if (block.Length != n * RecordSize)
                {
                    break;
                }
                AddPoints(points, block, start, math, type);
                worker?.ReportProgress(System.Math.Clamp(points.Points.Count * 100 / count, 1, 99));
            }

            if (points.Points.Count == 0)
            {
                return null;
            }
            if (clearBuffer && points.Points.Count == count)
            {
                model.SendCommand("MEMory:DATA:BUFFer:CLEar");
            }
            return points;
        }

        private static void AddPoints(SMUDataPoints points, byte[] block, DateTime start, IMath math, MeasurementType type)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(block)))
            {
                for (int i = 0; i < block.Length / RecordSize; i++)
                {
                    uint index = reader.ReadUInt32();
                    double elapsed = reader.ReadDouble();
                    ushort step = reader.ReadUInt16();
                    uint repeat = reader.ReadUInt32();
                    double current = reader.ReadDouble();
                    double voltage = reader.ReadDouble();
                    CHNL_MODE mode = (CHNL_MODE)reader.ReadByte();
                    int status = reader.ReadUInt16();
                    double? mathValue = null;
                    if (points.HasMath)
                    {
                        mathValue = math.GetValue(Primary(type, voltage, current));
                    }
                    points.Points.Add(new SMUDataPoint(index, start.AddSeconds(elapsed), elapsed, step, repeat, current, voltage, mode,
                        (status & 0x1) > 0, (status & 0x2) > 0, (status & 0x4) > 0, (status & 0x8) > 0, (status & 0x10) > 0, (status & 0x40) > 0,
                        mathValue));
                }
            }
        }

        /// <summary>
        /// The reading the math works on.
        /// </summary>
        private static double Primary(MeasurementType type, double voltage, double current)
        {
            switch (type)
            {
                case MeasurementType.Current:
                    return current;
                case MeasurementType.Power:
                    return voltage * current;
                case MeasurementType.Resistance:
                    return voltage / current;
                default:
                    return voltage;
            }
        }
    }
}
