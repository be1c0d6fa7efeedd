/*
 * Shape count: a special byte (none or infinite) and a 32-bit value, packed into five bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	enum NUM_SHAPES_SPECIAL : int
	{
		SHAPE_SPECIAL_NONE = 0,
		SHAPE_SPECIAL_INFINITE,
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct NUM_SHAPES
	{
		public byte special;
		public UInt32 value;
	};
}
