/*
 * GRAPH_TYPE and GRAPH_FORMAT each list two choices plus a count member. The packed struct stores
 * the type and format as bytes, followed by x and y AXIS structs.
 */
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	enum GRAPH_TYPE : int
	{
		YT_GRAPH = 0,
		SCATTER,
		NUM_GRAPH_TYPES,
	};

	enum GRAPH_FORMAT : int
	{
		GRAPH_LINEAR = 0,
		GRAHP_LOG,
		NUM_GRAPH_FORMATS,
	};
	
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct GRAPH_CONFIG
	{
		public byte graph_type;
		public byte graph_format;
		public AXIS x_axis;
		public AXIS y_axis;
	}
}
