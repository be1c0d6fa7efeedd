/*
 * Sweep shapes, single or dual and linear or log, plus a packed sweep record. When marshalled,
 * start, end, step and def_by_step are fixed two-element arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	public enum LIN_LOG : int
	{
		SINGLE_LIN_SWEEP = 0,
		SINGLE_LOG_SWEEP,
		DUAL_LIN_SWEEP,
		DUAL_LOG_SWEEP,
		NUM_LIN_LOG_SWEEPS
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct LIN_LOG_SWEEP
	{
		public LIN_LOG shape;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public LEVEL[] start;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public LEVEL[] end;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public LEVEL[] step;
		public UInt32 points;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public byte[] def_by_step;
	};
}
