using System;

namespace SMU.Model
{
    /// <summary>
    /// One reading from the instrument's result buffer: where it was taken (index, sequence step
    /// and repeat), when, the measured current and voltage, the channel mode and the status flags
    /// at that moment. Power and resistance are worked out from the voltage and current.
    /// </summary>
    public class SMUDataPoint
    {
        /// <summary>
        /// The status flags follow the order of the instrument's status bits: CV, CC, OPP, OVP,
        /// OCP, then HW trip. math is the reading after the channel's math, null without one.
        /// </summary>
        public SMUDataPoint(uint index, DateTime time, double elapsedTimeS, ushort step, uint repeat,
            double currentA, double voltageV, CHNL_MODE mode, bool cv, bool cc, bool opp, bool ovp, bool ocp, bool hwTrip,
            double? math = null)
        {
            Index = index;
            Time = time;
            ElapsedTimeS = elapsedTimeS;
            Step = step;
            Repeat = repeat;
            CurrentA = currentA;
            VoltageV = voltageV;
            Mode = mode;
            CV = cv;
            CC = cc;
            OPP = opp;
            OVP = ovp;
            OCP = ocp;
            HWTrip = hwTrip;
            Math = math;
        }

        public uint Index { get; private set; }

        /// <summary>
        /// The time stamp of the reading.
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// Seconds from the start of the measurement.
        /// </summary>
        public double ElapsedTimeS { get; private set; }

        /// <summary>
        /// The sequence step, 0 outside a sequence.
        /// </summary>
        public ushort Step { get; private set; }

        public uint Repeat { get; private set; }

        public double? CurrentA { get; private set; }

        public double? VoltageV { get; private set; }

        /// <summary>
        /// V × I.
        /// </summary>
        public double? PowerW
        {
            get { return VoltageV * CurrentA; }
        }

        /// <summary>
        /// V / I; a current of 0 gives an infinite (or, with 0 V, undefined) resistance.
        /// </summary>
        public double? ResistanceOhm
        {
            get { return VoltageV / CurrentA; }
        }

        public CHNL_MODE Mode { get; private set; }

        public bool CV { get; private set; }

        public bool CC { get; private set; }

        public bool OPP { get; private set; }

        public bool OVP { get; private set; }

        public bool OCP { get; private set; }

        public bool HWTrip { get; private set; }

        public double? Math { get; private set; }
    }
}
