/*
 * Measurement period codes and units, plus a packed struct made of a special byte, a unit byte and
 * a float. PLC appears both as special code 5 and as unit 0.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	enum MEAS_PERIOD_SPECIAL : int
	{
		MEAS_PERIOD_SPECIAL_NONE = 0,
		MEAS_PERIOD_SPECIAL_AUTO,
		MEAS_PERIOD_SPECIAL_MIN,
		MEAS_PERIOD_SPECIAL_MAX,
		MEAS_PERIOD_SPECIAL_DEF,
		MEAS_PERIOD_SPECIAL_PLC,
	};
	enum MEAS_PERIOD_UNIT : int
	{
		MEAS_PERIOD_UNIT_PLC = 0,
		MEAS_PERIOD_UNIT_sec,
		MEAS_PERIOD_UNIT_ms,
		MEAS_PERIOD_UNIT_us,
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct MEAS_PERIOD
	{
		public byte special;
		public byte unit;
		public float value;
	}

}
