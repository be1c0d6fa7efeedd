/*
 * Pairs a COUNT_SPECIAL code byte with a 32-bit value in a packed, five-byte struct.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	public enum COUNT_SPECIAL : int
	{
		COUNT_SPECIAL_NONE = 0,
		COUNT_SPECIAL_SNAPSHOT,
		COUNT_SPECIAL_INFINITE,
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct COUNT
	{
		public byte special;
		public UInt32 value;
	}
}
