/*
 * Byte-sized measurement choices, volts to resistance; NUM_PS_MEAS_CHOICES equals 4.
 */
using Instrument;

namespace SMU.Model
{
    public enum PRIM_SEC_MEAS : byte
    {
        PS_MEAS_VOLTS = 0,
        PS_MEAS_CURR,
        PS_MEAS_POWER,
        PS_MEAS_RESISTANCE,
        NUM_PS_MEAS_CHOICES
    };
}
