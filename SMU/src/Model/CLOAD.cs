/*
 * CLOAD_LIMITS gives the off and on choices, and the packed CLOAD struct holds the max_cload byte.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	enum CLOAD_LIMITS : int
	{
		CLOAD_OFF = 0,
		CLOAD_ON,
		NUM_CLOAD_CHOICES
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct CLOAD
	{
		public byte max_cload;
	}
}
