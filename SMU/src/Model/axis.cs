/*
 * Declares an axis record packed without padding for interop, and enumerations of axis scaling
 * modes and units.
 */
namespace SMU.Model
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct AXIS
    {
        public GRID_UNIT_DIVIDER grid_unit_divider;
        public MIN_POS min_pos;
        public byte axis_scaling;
    }

    enum AXIS_SCALING : int
    {
        SCALING_AUTO_RANGE,
        SCALING_AUTO_FIT,
        SCALING_MANUAL,
        /// <summary>
        /// Auto-numbered, so NUM_SCALING equals the three modes above it, 3.
        /// </summary>
        NUM_SCALING
    }

    enum AXIS_UNIT : int
    {
        AXIS_UNIT_VOLTS,
        AXIS_UNIT_AMPS,
        AXIS_UNIT_MATH_POW,
        AXIS_UNIT_MATH_RES,
        AXIS_UNIT_SECONDS,
        NUM_AXIS_UNITS
    }
}
