/*
 * Quantities from measurement index through resistance, each with a display label. MeasNum is
 * labelled Index, and the values run from 0 to 6 in order.
 */
using System;

namespace SMU.Model.Data
{
    #region JoinOptions
    public enum JoinOptions : int
    {
        [StringValue("Index")]
        MeasNum = 0,
        [StringValue("Absolute Time")]
        AbsoluteTime,
        [StringValue("Elapsed Time (s)")]
        ElapsedTime,
        [StringValue("Voltage (V)")]
        Voltage,
        [StringValue("Current (A)")]
        Current,
        [StringValue("Power (W)")]
        Power,
        [StringValue("Resistance (Ohms)")]
        Resistance
    }
    #endregion
}
