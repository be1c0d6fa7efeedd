/*
 * Packed float value, multiplier index byte and scaled float value: nine bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct MIN_POS
	{
		public float value;
		public byte multiplier_idx;
		public float scaled_value;
	}
}
