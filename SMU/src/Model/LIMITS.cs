/*
 * Packed limit settings built from nested structs: slew rate, CLOAD, source and sink current,
 * voltage bounds, and OCP, OVP and OPP levels, each preceded by a disable byte.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct LIMITS
	{
		/// <summary>
		/// Field order is the byte layout, since the struct is sequential with Pack 1.
		/// </summary>
		public MAX_SLEW_RATE max_slew_rate;
		public CLOAD cload;

		public LEVEL max_Isrce;
		public LEVEL max_Isink;
		public byte max_Isink_as_Isrce;

		public LEVEL max_Vpos;
		public LEVEL max_Vneg;
		public byte max_Vneg_as_Vpos;
		public LEVEL Vdropout;

		public LEVEL Vlimit;
		public byte disable_Alimit;
		public LEVEL Alimit;

		public byte ocp_disable;
		public LEVEL ocp_level;

		public byte ovp_disable;
		public LEVEL ovp_level;

		public byte opp_disable;
		public LEVEL opp_level;
	}
}
