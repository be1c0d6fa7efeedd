/*
 * Measured quantities, each tagged with a unit name, such as V or Ohm, and a string value, such as
 * VOLTage.
 */
using Instrument;

namespace SMU.Model
{
    public enum MeasurementType : int
    {
        [UnitName("V"), StringValue("VOLTage")]
        Voltage = 0,
        [UnitName("A"), StringValue("CURRent")]
        Current,
        [UnitName("W"), StringValue("POWer")]
        Power,
        [UnitName("Ohm"), StringValue("RESistance")]
        Resistance,
    };
}
