/*
 * Rebuilds a SAVED_CONFIG from a binary stream whose layout matches LoadBinaryV4 up to the sorting
 * block, which here also carries LEVEL records for both tolerances. LoadSavedConfig calls
 * LoadConfig, and LoadConfig passes each nested record to a small reader that takes its fields
 * straight off the shared BinaryReaderExtended. The stream position is the only state they share.
 * Nothing here checks values or lengths, so the sequence of calls is the format: a read out of
 * place shifts everything after it.
 */
using System;

namespace SMU.Model {
    internal static class LoadBinaryV6 {
        /// <summary>
        /// Reads the configuration block, then the mode byte, then the 12-byte name. The
        /// initializer's assignments run in source order, and that fixes the read order.
        /// </summary>
        internal static SAVED_CONFIG LoadSavedConfig(BinaryReaderExtended binReader) {
            // The fixed 12-byte name field is decoded in full with Encoding.Default. Trailing
            // padding is not trimmed from list_name.
            SAVED_CONFIG configuration =
                new SAVED_CONFIG() {
                    config = LoadConfig(binReader),
                    mode = binReader.ReadByte(),
                    list_name = System.Text.Encoding.Default.GetString(binReader.ReadBytes(12))
                };
            return configuration;
        }

        /// <summary>
        /// The block starts straight at terminals, with no length prefix, and follows the same
        /// field order as LoadBinaryV4.LoadConfig. What differs comes later, in LoadSorting.
        /// </summary>
        private static MODE_CONFIG LoadConfig(BinaryReaderExtended binReader) {
            MODE_CONFIG config = new MODE_CONFIG();
            config.terminals = binReader.ReadByte();
            // Each count is a special byte followed by a UInt32 value.
            config.action_count.special = binReader.ReadByte();
            config.action_count.value = binReader.ReadUInt32();
            config.num_shapes.special = binReader.ReadByte();
            config.num_shapes.value = binReader.ReadUInt32();
            config.source_shape = binReader.ReadByte();
            config.off_state = binReader.ReadByte();
            // off_state_meas_sel follows off_state directly. It comes before the level pair.
            config.off_state_meas_sel = binReader.ReadByte();
            // Level index 0 and index 1 are read as two back-to-back LEVEL records into an array
            // sized to two.
            config.level = new LEVEL[2];
            config.level[0] = LoadLevel(binReader);
            config.level[1] = LoadLevel(binReader);
            config.volt_range = LoadRange(binReader);
            config.curr_range = LoadRange(binReader);
            // Five period records are read one after another, each a special byte, a unit byte and
            // a single. Their order is their only identity in the stream.
            config.meas_period = LoadMeasPeriod(binReader);
            config.pulse_first_lvl_period = LoadMeasPeriod(binReader);
            config.pulse_second_lvl_period = LoadMeasPeriod(binReader);
            config.pulsed_sweep_lvl_period = LoadMeasPeriod(binReader);
            config.pulsed_sweep_steady_lvl_period = LoadMeasPeriod(binReader);
            config.meas_delay = LoadMeasDelay(binReader);
            // Both sweeps use the LoadLinLogSweep layout. The pulsed sweep's steady LEVEL and a
            // single byte come next.
            config.lin_log_sweep = LoadLinLogSweep(binReader);
            config.lin_log_pulsed_sweep = LoadLinLogSweep(binReader);
            config.lin_log_pulsed_sweep_steady_lvl = LoadLevel(binReader);
            config.pulsed_sweep_steady_lvl_receive_measurement = binReader.ReadByte();
            config.limits = LoadLimits(binReader);
            config.primary_measurement = binReader.ReadByte();
            config.secondary_measurement = binReader.ReadByte();
            config.math = LoadMath(binReader);
            config.graph_config = LoadGraphConfig(binReader);
            config.measurement_control = binReader.ReadByte();
            config.sorting = LoadSorting(binReader);
            // Last field of the configuration block. The mode byte follows in LoadSavedConfig.
            config.trigger_measurement_mode = binReader.ReadByte();
            return config;
        }

        /// <summary>
        /// A LEVEL is a unit byte followed by a single. This reader is also used for the tolerance
        /// LEVELs in LoadSorting.
        /// </summary>
        private static LEVEL LoadLevel(BinaryReaderExtended binReader) {
            LEVEL level = new LEVEL();
            level.unit = binReader.ReadByte();
            level.value = binReader.ReadSingle();
            return level;
        }

        /// <summary>
        /// Three bytes in a row: special, idx, auto_idx.
        /// </summary>
        private static RANGE LoadRange(BinaryReaderExtended binReader) {
            RANGE range = new RANGE();
            range.special = binReader.ReadByte();
            range.idx = binReader.ReadByte();
            range.auto_idx = binReader.ReadByte();
            return range;
        }

        /// <summary>
        /// Period and delay records have the same layout: special byte, unit byte, single.
        /// </summary>
        private static MEAS_PERIOD LoadMeasPeriod(BinaryReaderExtended binReader) {
            MEAS_PERIOD measPeriod = new MEAS_PERIOD();
            measPeriod.special = binReader.ReadByte();
            measPeriod.unit = binReader.ReadByte();
            measPeriod.value = binReader.ReadSingle();
            return measPeriod;
        }

        private static MEAS_DELAY LoadMeasDelay(BinaryReaderExtended binReader) {
            MEAS_DELAY measDelay = new MEAS_DELAY();
            measDelay.special = binReader.ReadByte();
            measDelay.unit = binReader.ReadByte();
            measDelay.value = binReader.ReadSingle();
            return measDelay;
        }

        /// <summary>
        /// Shape byte, then start, end and step as LEVEL pairs (each pair index 0 then 1), a UInt32
        /// point count, and two def_by_step bytes.
        /// </summary>
        private static LIN_LOG_SWEEP LoadLinLogSweep(BinaryReaderExtended binReader) {
            LIN_LOG_SWEEP linlogSweep = new LIN_LOG_SWEEP();
            linlogSweep.start = new LEVEL[2];
            linlogSweep.end = new LEVEL[2];
            linlogSweep.step = new LEVEL[2];
            linlogSweep.def_by_step = new byte[2];

            byte tempByte = binReader.ReadByte();
            // Enum.ToObject does no validation. An out-of-range byte becomes an undefined LIN_LOG
            // value with no error raised.
            linlogSweep.shape = (LIN_LOG)Enum.ToObject(typeof(LIN_LOG), tempByte);
            linlogSweep.start[0] = LoadLevel(binReader);
            linlogSweep.start[1] = LoadLevel(binReader);
            linlogSweep.end[0] = LoadLevel(binReader);
            linlogSweep.end[1] = LoadLevel(binReader);
            linlogSweep.step[0] = LoadLevel(binReader);
            linlogSweep.step[1] = LoadLevel(binReader);
            linlogSweep.points = binReader.ReadUInt32();
            linlogSweep.def_by_step[0] = binReader.ReadByte();
            linlogSweep.def_by_step[1] = binReader.ReadByte();
            
            return linlogSweep;
        }

        /// <summary>
        /// Slew-rate record, then the cload byte, then LEVELs and flag bytes. Each disable flag
        /// comes right before its level, and each "as" flag comes after its pair.
        /// </summary>
        private static LIMITS LoadLimits(BinaryReaderExtended binReader) {
            LIMITS limits = new LIMITS();
            limits.max_slew_rate = LoadSlewRate(binReader);
            limits.cload.max_cload = binReader.ReadByte();
            limits.max_Isrce = LoadLevel(binReader);
            limits.max_Isink = LoadLevel(binReader);
            limits.max_Isink_as_Isrce = binReader.ReadByte();
            limits.max_Vpos = LoadLevel(binReader);
            limits.max_Vneg = LoadLevel(binReader);
            limits.max_Vneg_as_Vpos = binReader.ReadByte();
            limits.Vdropout = LoadLevel(binReader);
            limits.Vlimit = LoadLevel(binReader);
            limits.disable_Alimit = binReader.ReadByte();
            limits.Alimit = LoadLevel(binReader);
            limits.ocp_disable = binReader.ReadByte();
            limits.ocp_level = LoadLevel(binReader);
            limits.ovp_disable = binReader.ReadByte();
            limits.ovp_level = LoadLevel(binReader);
            limits.opp_disable = binReader.ReadByte();
            limits.opp_level = LoadLevel(binReader);
            return limits;
        }

        private static MAX_SLEW_RATE LoadSlewRate(BinaryReaderExtended binReader) {
            MAX_SLEW_RATE slewRate = new MAX_SLEW_RATE();
            byte tempByte = binReader.ReadByte();
            // Both enum bytes are stored without checking them against the defined members.
            slewRate.special = (MAX_SLEW_RATE_SPECIAL)Enum.ToObject(typeof(MAX_SLEW_RATE_SPECIAL), tempByte);
            tempByte = binReader.ReadByte();
            slewRate.unit = (MAX_SLEW_RATE_UNIT)Enum.ToObject(typeof(MAX_SLEW_RATE_UNIT), tempByte);
            slewRate.value = binReader.ReadSingle();
            return slewRate;
        }

        /// <summary>
        /// Four choice bytes, then four ref_val singles, then the b term before the m term.
        /// </summary>
        private static MATH LoadMath(BinaryReaderExtended binReader) {
            MATH math = new MATH();
            math.math_ref_choice = new byte[4];
            math.ref_val = new float[4];

            math.equation = binReader.ReadByte();
            math.math_ref_choice[0] = binReader.ReadByte();
            math.math_ref_choice[1] = binReader.ReadByte();
            math.math_ref_choice[2] = binReader.ReadByte();
            math.math_ref_choice[3] = binReader.ReadByte();
            math.ref_val[0] = binReader.ReadSingle();
            math.ref_val[1] = binReader.ReadSingle();
            math.ref_val[2] = binReader.ReadSingle();
            math.ref_val[3] = binReader.ReadSingle();
            math.math_mxb_b_term = binReader.ReadSingle();
            math.math_mxb_m_term = binReader.ReadSingle();
            return math;
        }

        /// <summary>
        /// Two header bytes, then the x axis and the y axis in that order.
        /// </summary>
        private static GRAPH_CONFIG LoadGraphConfig(BinaryReaderExtended binReader) {
            GRAPH_CONFIG colors = new GRAPH_CONFIG();
            colors.graph_type = binReader.ReadByte();
            colors.graph_format = binReader.ReadByte();
            colors.x_axis = LoadAxis(binReader);
            colors.y_axis = LoadAxis(binReader);

            return colors;
        }

        /// <summary>
        /// Three divider bytes, min_pos as single, byte, single, then the scaling byte.
        /// </summary>
        private static AXIS LoadAxis(BinaryReaderExtended binReader) {
            AXIS axis = new AXIS();
            axis.grid_unit_divider.number_idx = binReader.ReadByte();
            axis.grid_unit_divider.multiplier_idx = binReader.ReadByte();
            axis.grid_unit_divider.axis_unit = binReader.ReadByte();
            axis.min_pos.value = binReader.ReadSingle();
            axis.min_pos.multiplier_idx = binReader.ReadByte();
            axis.min_pos.scaled_value = binReader.ReadSingle();
            axis.axis_scaling = binReader.ReadByte();
            return axis;
        }
        /// <summary>
        /// Each tolerance block is now an active byte, the upper and bottom band singles, and then
        /// two LEVELs. The upper LEVEL is read before the lower one. The primary block is fully
        /// read before the secondary block starts.
        /// </summary>
        private static SORTING_CONF LoadSorting(BinaryReaderExtended binReader) {
            SORTING_CONF sort = new SORTING_CONF();
            sort.method = binReader.ReadByte();
            sort.prim_meas_tolerance_active = binReader.ReadByte();
            sort.prim_meas_tolerance_upper_band = binReader.ReadSingle();
            sort.prim_meas_tolerance_bottom_band = binReader.ReadSingle();
            // These two LEVELs are where this layout differs from LoadBinaryV4's. Each block is
            // ten bytes of LEVEL reads longer by call count: two LoadLevel calls, each one byte
            // read and one single read.
            sort.prim_meas_tolerance_upper_ui = LoadLevel(binReader);
            sort.prim_meas_tolerance_lower_ui = LoadLevel(binReader);
            sort.sec_meas_tolerance_active = binReader.ReadByte();
            sort.sec_meas_tolerance_upper_band = binReader.ReadSingle();
            sort.sec_meas_tolerance_bottom_band = binReader.ReadSingle();
            // The secondary block mirrors the primary one. Its LEVELs are the last data in the
            // configuration block before trigger_measurement_mode.
            sort.sec_meas_tolerance_upper_ui = LoadLevel(binReader);
            sort.sec_meas_tolerance_lower_ui = LoadLevel(binReader);

            return sort;
        }
    }
}
