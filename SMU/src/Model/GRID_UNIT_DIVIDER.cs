/*
 * Packed three-byte struct holding two index bytes and an axis unit byte.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct GRID_UNIT_DIVIDER
	{
		public byte number_idx;
		public byte multiplier_idx;
		public byte axis_unit;
	}
}
