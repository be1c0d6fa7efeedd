/*
 * Sorting method choices and a packed tolerance record. For the primary and then the secondary
 * measurement, it holds an active flag, upper and bottom float bands, and upper and lower LEVEL
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	enum SORTING_CHOICE : int
	{
		SORTING_NONE = 0,
		SORTING_TOLERANCE,
		NUM_SORTING_METHODS
	};


	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct SORTING_CONF
	{
		/// <summary>
		/// MarshalAs I1 marshals these flags as one-byte integers, matching their byte type.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)]
		public byte method;
		
		[MarshalAs(UnmanagedType.I1)]
		public byte prim_meas_tolerance_active;
		public float prim_meas_tolerance_upper_band;
		public float prim_meas_tolerance_bottom_band;
		public LEVEL prim_meas_tolerance_upper_ui;
		public LEVEL prim_meas_tolerance_lower_ui;

		[MarshalAs(UnmanagedType.I1)]
		public byte sec_meas_tolerance_active;
		public float sec_meas_tolerance_upper_band;
		public float sec_meas_tolerance_bottom_band;
		public LEVEL sec_meas_tolerance_upper_ui;
		public LEVEL sec_meas_tolerance_lower_ui;
	}
}
