/*
 * Unit codes and a packed LEVEL struct made of a unit byte plus a float value.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	public enum LEVEL_UNIT : int
	{
		LEVEL_UNIT_V = 0,
		LEVEL_UNIT_mV,
		LEVEL_UNIT_uV,

		/// <summary>
		/// Each group restarts at 0, so LEVEL_UNIT_A equals LEVEL_UNIT_V, and LEVEL_UNIT_mA equals
		/// LEVEL_UNIT_mV (1). A raw value alone doesn't name its group.
		/// </summary>
		LEVEL_UNIT_A  = 0,
		LEVEL_UNIT_mA,
		LEVEL_UNIT_uA,
		LEVEL_UNIT_nA,

		LEVEL_UNIT_MR = 0,
		LEVEL_UNIT_kR,
		LEVEL_UNIT_R,
		LEVEL_UNIT_mR,

		LEVEL_UNIT_W  = 0,
		LEVEL_UNIT_mW,
		LEVEL_UNIT_uW,
		LEVEL_UNIT_nW,
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct LEVEL
	{
		public byte unit;
		public float value;
	}
}
