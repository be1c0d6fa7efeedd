/*
 * Delay settings: special codes (auto, min, default) and time units. The packed struct holds
 * special and unit as single bytes ahead of a float value, six bytes in all.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	enum MEAS_DELAY_SPECIAL : int
	{
		MEAS_DELAY_SPECIAL_NONE = 0,
		MEAS_DELAY_SPECIAL_AUTO,
		MEAS_DELAY_SPECIAL_MIN,
		MEAS_DELAY_SPECIAL_DEF,
	};

	public enum MEAS_DELAY_UNITS : int
	{
		MEAS_DELAY_UNIT_sec = 0,
		MEAS_DELAY_UNIT_ms,
		MEAS_DELAY_UNIT_us,
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct MEAS_DELAY
	{
		public byte special;
		public byte unit;
		public float value;
	}
}
