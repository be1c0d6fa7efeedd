/*
 * Gathers a mode's whole setup into one packed struct. It covers terminals, counts, shape choices,
 * two levels, ranges, measurement periods and delay, and both sweep records. It also covers
 * limits, measurement picks, math, graph, sorting and trigger settings.
 */
using SMU.Model.Sequence;
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[Serializable]
	public struct MODE_CONFIG
	{
		/// <summary>
		/// Field order defines the byte layout, so adding or moving a field changes every later
		/// offset.
		/// </summary>
		public byte terminals;
		public COUNT action_count;
		public NUM_SHAPES num_shapes;
		public byte source_shape;
		public byte off_state;
		public byte off_state_meas_sel;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public LEVEL[] level;
		public RANGE volt_range;
		public RANGE curr_range;
		public MEAS_PERIOD meas_period;
		public MEAS_PERIOD pulse_first_lvl_period;
		public MEAS_PERIOD pulse_second_lvl_period;
		public MEAS_PERIOD pulsed_sweep_lvl_period;
		public MEAS_PERIOD pulsed_sweep_steady_lvl_period;
		public MEAS_DELAY meas_delay;
		public LIN_LOG_SWEEP lin_log_sweep;
		public LIN_LOG_SWEEP lin_log_pulsed_sweep;
		public LEVEL lin_log_pulsed_sweep_steady_lvl;
		public byte pulsed_sweep_steady_lvl_receive_measurement;
		public LIMITS limits;
		public byte primary_measurement;
		public byte secondary_measurement;
		public MATH math;
		public GRAPH_CONFIG graph_config;
		public byte measurement_control;
		public SORTING_CONF sorting;
		public byte trigger_measurement_mode;
	}
}
