/*
 * Reads a saved channel configuration and a digital I/O configuration from a binary stream, field
 * by field in a fixed order. LoadSavedConfig and LoadDioConfig are the entry points. Each calls
 * nested loaders that all read in sequence from the same reader, so the reader's position is the
 * only state they share. The order of calls inside every loader is the stored layout: moving,
 * adding or dropping one read shifts every later field. Byte-coded enums go through Enum.ToObject,
 * which accepts values the enum does not define rather than rejecting them.
 */
using System;
using System.Text;
using Instrument;
using SMU.Model.Sequence;

namespace SMU.Model
{
	static class LoadBinaryV7
	{
		/// <summary>
		/// The mode configuration block comes first, then one mode byte, then a fixed 12-byte list
		/// name decoded with the process default encoding; GetString does not trim padding, so any
		/// filler bytes inside the 12 remain in the string as characters.
		/// </summary>
		internal static SAVED_CONFIG LoadSavedConfig(BinaryReaderExtended binReader)
		{
			SAVED_CONFIG data = new SAVED_CONFIG();

			data.config = LoadConfig(binReader);
			data.mode = binReader.ReadByte();
			data.list_name = System.Text.Encoding.Default.GetString(binReader.ReadBytes(12));

			return data;
		}

		/// <summary>
		/// Each paired count field (action_count, num_shapes) stores its special byte before its
		/// 32-bit value. A swap would not fail; it would misread every field that follows.
		/// </summary>
		private static MODE_CONFIG LoadConfig(BinaryReaderExtended binReader)
		{
			MODE_CONFIG data = new MODE_CONFIG();

			data.terminals = binReader.ReadByte();
			data.action_count.special = binReader.ReadByte();
			data.action_count.value = binReader.ReadUInt32();
			data.num_shapes.special = binReader.ReadByte();
			data.num_shapes.value = binReader.ReadUInt32();
			data.source_shape = binReader.ReadByte();
			data.off_state = binReader.ReadByte();
			data.off_state_meas_sel = binReader.ReadByte();
			// The two levels are stored back to back, index 0 first, and the array is allocated
			// here before they are read.
			data.level = new LEVEL[2];
			data.level[0] = LoadLevel(binReader);
			data.level[1] = LoadLevel(binReader);
			data.volt_range = LoadRange(binReader);
			data.curr_range = LoadRange(binReader);
			// Five period records follow in exactly this order. All five share one layout, so
			// swapping two would still load, but each value would land in the wrong field.
			data.meas_period = LoadMeasPeriod(binReader);
			data.pulse_first_lvl_period = LoadMeasPeriod(binReader);
			data.pulse_second_lvl_period = LoadMeasPeriod(binReader);
			data.pulsed_sweep_lvl_period = LoadMeasPeriod(binReader);
			data.pulsed_sweep_steady_lvl_period = LoadMeasPeriod(binReader);
			data.meas_delay = LoadMeasDelay(binReader);
			data.lin_log_sweep = LoadLinLogSweep(binReader);
			data.lin_log_pulsed_sweep = LoadLinLogSweep(binReader);
			// A single level for the pulsed sweep's steady level sits after both sweeps and before
			// its own receive-measurement byte.
			data.lin_log_pulsed_sweep_steady_lvl = LoadLevel(binReader);
			data.pulsed_sweep_steady_lvl_receive_measurement = binReader.ReadByte();
			data.limits = LoadLimits(binReader);
			data.primary_measurement = binReader.ReadByte();
			data.secondary_measurement = binReader.ReadByte();
			data.math = LoadMath(binReader);
			data.graph_config = LoadGraphConfig(binReader);
			data.measurement_control = binReader.ReadByte();
			data.sorting = LoadSorting(binReader);
			data.trigger_measurement_mode = binReader.ReadByte();

			return data;
		}

		/// <summary>
		/// Shared record of a unit byte followed by a single-precision value. Levels, sweep points,
		/// limits and sorting bounds all reuse it, so changing it changes all of those layouts.
		/// </summary>
		private static LEVEL LoadLevel(BinaryReaderExtended binReader)
		{
			LEVEL data = new LEVEL();

			data.unit = binReader.ReadByte();
			data.value = binReader.ReadSingle();

			return data;
		}

		/// <summary>
		/// Three bytes in this order: special flag, range index, auto-range index.
		/// </summary>
		private static RANGE LoadRange(BinaryReaderExtended binReader)
		{
			RANGE data = new RANGE();

			data.special = binReader.ReadByte();
			data.idx = binReader.ReadByte();
			data.auto_idx = binReader.ReadByte();

			return data;
		}

		private static MEAS_PERIOD LoadMeasPeriod(BinaryReaderExtended binReader)
		{
			MEAS_PERIOD data = new MEAS_PERIOD();

			data.special = binReader.ReadByte();
			data.unit = binReader.ReadByte();
			data.value = binReader.ReadSingle();

			return data;
		}

		/// <summary>
		/// Same layout as LoadMeasPeriod: special byte, unit byte, then value.
		/// </summary>
		private static MEAS_DELAY LoadMeasDelay(BinaryReaderExtended binReader)
		{
			MEAS_DELAY data = new MEAS_DELAY();

			data.special = binReader.ReadByte();
			data.unit = binReader.ReadByte();
			data.value = binReader.ReadSingle();

			return data;
		}

		/// <summary>
		/// The shape byte comes first, then the start, end and step pairs, grouped by role rather
		/// than by index: start[0], start[1], end[0] and so on. After them come the point count and
		/// the two def-by-step flags. All four arrays are given two slots before reading.
		/// </summary>
		private static LIN_LOG_SWEEP LoadLinLogSweep(BinaryReaderExtended binReader)
		{
			LIN_LOG_SWEEP data = new LIN_LOG_SWEEP();

			data.start = new LEVEL[2];
			data.end = new LEVEL[2];
			data.step = new LEVEL[2];
			data.def_by_step = new Byte[2];
			byte lin_log = binReader.ReadByte();
			// A byte outside the LIN_LOG members still converts, giving an undefined enum value
			// rather than an exception.
			data.shape = (LIN_LOG)Enum.ToObject(typeof(LIN_LOG), lin_log);
			data.start[0] = LoadLevel(binReader);
			data.start[1] = LoadLevel(binReader);
			data.end[0] = LoadLevel(binReader);
			data.end[1] = LoadLevel(binReader);
			data.step[0] = LoadLevel(binReader);
			data.step[1] = LoadLevel(binReader);
			data.points = binReader.ReadUInt32();
			data.def_by_step[0] = binReader.ReadByte();
			data.def_by_step[1] = binReader.ReadByte();

			return data;
		}

		/// <summary>
		/// The slew-rate record leads, followed by the cload byte and then level/flag groups.
		/// </summary>
		private static LIMITS LoadLimits(BinaryReaderExtended binReader)
		{

			LIMITS data = new LIMITS();

			data.max_slew_rate = LoadSlewRate(binReader);
			data.cload.max_cload = binReader.ReadByte();
			data.max_Isrce = LoadLevel(binReader);
			data.max_Isink = LoadLevel(binReader);
			// This flag follows the two levels it relates to, while the disable flags further down
			// each precede the level they govern.
			data.max_Isink_as_Isrce = binReader.ReadByte();
			data.max_Vpos = LoadLevel(binReader);
			data.max_Vneg = LoadLevel(binReader);
			data.max_Vneg_as_Vpos = binReader.ReadByte();
			data.Vdropout = LoadLevel(binReader);
			data.Vlimit = LoadLevel(binReader);
			data.disable_Alimit = binReader.ReadByte();
			data.Alimit = LoadLevel(binReader);
			data.ocp_disable = binReader.ReadByte();
			data.ocp_level = LoadLevel(binReader);
			data.ovp_disable = binReader.ReadByte();
			data.ovp_level = LoadLevel(binReader);
			data.opp_disable = binReader.ReadByte();
			data.opp_level = LoadLevel(binReader);

			return data;
		}
		/// <summary>
		/// Both enum bytes are converted with Enum.ToObject, so unknown codes pass through as
		/// undefined values, and the value follows as a single.
		/// </summary>
		private static MAX_SLEW_RATE LoadSlewRate(BinaryReaderExtended binReader)
		{
			MAX_SLEW_RATE data = new MAX_SLEW_RATE();

			byte sr_special = binReader.ReadByte();
			data.special = (MAX_SLEW_RATE_SPECIAL)Enum.ToObject(typeof(MAX_SLEW_RATE_SPECIAL), sr_special);
			sr_special = binReader.ReadByte();
			data.unit = (MAX_SLEW_RATE_UNIT)Enum.ToObject(typeof(MAX_SLEW_RATE_UNIT), sr_special);
			data.value = binReader.ReadSingle();

			return data;
		}

		/// <summary>
		/// All four reference-choice bytes are read before any of the four reference values, so the
		/// stored layout is not interleaved per reference.
		/// </summary>
		private static MATH LoadMath(BinaryReaderExtended binReader)
		{
			MATH data = new MATH();

			data.math_ref_choice = new Byte[4];
			data.ref_val = new float[4];

			data.equation = binReader.ReadByte();
			data.math_ref_choice[0] = binReader.ReadByte();
			data.math_ref_choice[1] = binReader.ReadByte();
			data.math_ref_choice[2] = binReader.ReadByte();
			data.math_ref_choice[3] = binReader.ReadByte();
			data.ref_val[0] = binReader.ReadSingle();
			data.ref_val[1] = binReader.ReadSingle();
			data.ref_val[2] = binReader.ReadSingle();
			data.ref_val[3] = binReader.ReadSingle();
			// The b term is stored before the m term.
			data.math_mxb_b_term = binReader.ReadSingle();
			data.math_mxb_m_term = binReader.ReadSingle();

			return data;
		}

		private static GRAPH_CONFIG LoadGraphConfig(BinaryReaderExtended binReader)
		{
			GRAPH_CONFIG data = new GRAPH_CONFIG();

			data.graph_type = binReader.ReadByte();
			data.graph_format = binReader.ReadByte();
			data.x_axis = LoadAxis(binReader);
			data.y_axis = LoadAxis(binReader);

			return data;
		}

		/// <summary>
		/// Grid divider bytes come first. The minimum position follows as value, multiplier byte,
		/// scaled value; a scaling byte ends the record.
		/// </summary>
		private static AXIS LoadAxis(BinaryReaderExtended binReader)
		{
			AXIS data = new AXIS();

			data.grid_unit_divider.number_idx = binReader.ReadByte();
			data.grid_unit_divider.multiplier_idx = binReader.ReadByte();
			data.grid_unit_divider.axis_unit = binReader.ReadByte();
			data.min_pos.value = binReader.ReadSingle();
			data.min_pos.multiplier_idx = binReader.ReadByte();
			data.min_pos.scaled_value = binReader.ReadSingle();
			data.axis_scaling = binReader.ReadByte();

			return data;
		}

		/// <summary>
		/// A primary block then a secondary block, each read as: active flag, upper band, bottom
		/// band, upper UI level, lower UI level.
		/// </summary>
		private static SORTING_CONF LoadSorting(BinaryReaderExtended binReader)
		{
			SORTING_CONF data = new SORTING_CONF();

			data.method = binReader.ReadByte();
			data.prim_meas_tolerance_active = binReader.ReadByte();
			data.prim_meas_tolerance_upper_band = binReader.ReadSingle();
			data.prim_meas_tolerance_bottom_band = binReader.ReadSingle();
			data.prim_meas_tolerance_upper_ui = LoadLevel(binReader);
			data.prim_meas_tolerance_lower_ui = LoadLevel(binReader);
			data.sec_meas_tolerance_active = binReader.ReadByte();
			data.sec_meas_tolerance_upper_band = binReader.ReadSingle();
			data.sec_meas_tolerance_bottom_band = binReader.ReadSingle();
			data.sec_meas_tolerance_upper_ui = LoadLevel(binReader);
			data.sec_meas_tolerance_lower_ui = LoadLevel(binReader);

			return data;
		}

		/// <summary>
		/// Always reads exactly five pin records, then one action byte; the pin count is fixed by
		/// the array size here rather than read from the stream.
		/// </summary>
		internal static DIO_GENERAL_CONFIG LoadDioConfig(BinaryReaderExtended binReader)
		{
			DIO_GENERAL_CONFIG data = new DIO_GENERAL_CONFIG();

			data.dio_pin_config = new DIO_PIN_CONFIG[5];

			for (int i = 0; i < data.dio_pin_config.Length; i++)
			{
				data.dio_pin_config[i] = LoadDioPinConfig(binReader);
			}

			byte dio_action = binReader.ReadByte();
			data.dio_action = (DIO_ACTION)Enum.ToObject(typeof(DIO_ACTION), dio_action);

			return data;
		}

		/// <summary>
		/// A pin record is a single direction byte converted to DIO_DIRECTION.
		/// </summary>
		internal static DIO_PIN_CONFIG LoadDioPinConfig(BinaryReaderExtended binReader)
		{
			DIO_PIN_CONFIG data = new DIO_PIN_CONFIG();

			byte dio_pin_direction = binReader.ReadByte();
			data.dio_direction = (DIO_DIRECTION)Enum.ToObject(typeof(DIO_DIRECTION), dio_pin_direction);
			
			return data;
		}


	}
}
