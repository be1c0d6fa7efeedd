/*
 * Range mode codes, manual or auto, and a packed three-byte RANGE made of a special code, an index
 * and an auto index.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	enum RANGE_SPECIAL : int
	{
		RANGE_MANUAL = 0,
		RANGE_AUTO,
		NUM_RANGES_SPECIAL,
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct RANGE
	{
		public byte special;
		public byte idx;
		public byte auto_idx;
	}
}
