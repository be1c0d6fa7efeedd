/*
 * Slew rate is held as a special code, a time unit and a float, with special codes for NONE, MAX,
 * MIN and DEF. Here special and unit are int-sized enums, so the packed struct takes 12 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	enum MAX_DUTY_CYCLE_UNIT : int
	{
		MAX_DUTY_CYCLE_UNIT_LEVEL_1 = 0,
		MAX_DUTY_CYCLE_UNIT_LEVEL_2
	};

	public enum MAX_SLEW_RATE_SPECIAL : int
	{
		MAX_SLEW_RATE_SPECIAL_NONE = 0,
		MAX_SLEW_RATE_SPECIAL_MAX,
		MAX_SLEW_RATE_SPECIAL_MIN,
		MAX_SLEW_RATE_SPECIAL_DEF,
	};

	public enum MAX_SLEW_RATE_UNIT : int
	{
		MAX_SLEW_RATE_UNIT_sec = 0,
		MAX_SLEW_RATE_UNIT_ms,
		MAX_SLEW_RATE_UNIT_us,
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct MAX_SLEW_RATE
	{
		public MAX_SLEW_RATE_SPECIAL special;
		public MAX_SLEW_RATE_UNIT unit;
		public float value;
	}
}
