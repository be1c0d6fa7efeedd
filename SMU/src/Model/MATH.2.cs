/*
 * Math equation and reference choices, plus a packed MATH record: an equation byte, two reference
 * choices, two reference values, and the m and b terms named for MATH_mx_b.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	public enum MATH_CHOICE : byte
	{
		MATH_NONE = 0,
		MATH_DEVIATION,
		MATH_PCT_DEVIATION,
		MATH_PCT_RATIO,
		MATH_mx_b,
		NUM_MATH_EQUATIONS
	};

	public enum MATH_REF_CHOICE : byte
	{
		MATH_REF_NONE = 0,
		MATH_REF_CUSTOM,
		MATH_REF_LIVE,
		NUM_REF_CHOICES
	}
	
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct MATH
	{
		public byte equation;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public byte[] math_ref_choice;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public float[] ref_val;

		public float math_mxb_b_term;
		public float math_mxb_m_term;
	}

}
