/*
 * Axis scaling choices, Linear (0) and Log (1), each with a display string.
 */
using System;
using System.Windows;

namespace SMU.Model.Data
{
	#region Axis Type
	public enum AxisType : int
	{
		[StringValue("Linear")]
		Linear = 0,
		[StringValue("Log")]
		Log
	};
	#endregion
}
