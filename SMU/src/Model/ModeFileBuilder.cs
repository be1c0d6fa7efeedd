/*
 * Turns a manual setup mode into the binary setup image that ModeFileLoader reads back. BuildSetup
 * starts from GetDefaultSetup for the mode's CHNL_MODE and copies each setting into a
 * SETUP_FILE_LIST through small Build helpers that choose enum codes, range indexes and
 * unit-scaled levels. A list shape also adds its points to the caller's ListGroup. BuildSetupArray
 * then serialises the structure with WriteSetup and the Write helpers in a fixed field order, and
 * AppendChecksum closes the image. No state is shared between calls; the order that matters is the
 * writers' field order, which must match the reader byte for byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SMU.Model.Sequence;

namespace SMU.Model
{
    /// <summary>
    /// Writes a setup in the binary layout that ModeFileLoader and LoadBinaryV7 read: the .stp file,
    /// the image sent to and read from the instrument, and the setup embedded in each sequence step.
    /// The last 4 bytes hold the XOR of all the bytes before them.
    /// </summary>
    public static class ModeFileBuilder
    {
        /// <summary>
        /// Version codes a setup image can carry. In this class the version byte that is written
        /// comes from SMUConstants.SETUP_FILE_VERSION, not from these constants or from
        /// setup.version.
        /// </summary>
        public const byte SETUP_FILE_VERSION_3 = 3;
        public const byte SETUP_FILE_VERSION_4 = 4;
        public const byte SETUP_FILE_VERSION_5 = 5;
        public const byte SETUP_FILE_VERSION_6 = 6;
        public const byte SETUP_FILE_VERSION_7 = 7;

        /// <summary>
        /// The binary image of a mode; lists it uses are added to lists.
        /// </summary>
        public static byte[] BuildFile(IManualSetupMode mode, ref ListGroup lists)
        {
            // Both steps in one call: first the structure is filled from the mode, then it is
            // serialised with its checksum. The ref ListGroup is passed through so that a list
            // shape can register its points on the way.
            return BuildSetupArray(BuildSetup(mode, ref lists));
        }

        /// <summary>
        /// Fills the setup structure from a mode, field for field as ModeFileLoader reads it back.
        /// A list shape adds its points to lists and stores the list name.
        /// </summary>
        public static SETUP_FILE_LIST BuildSetup(IManualSetupMode mode, ref ListGroup lists)
        {
            // The cast throws InvalidCastException for any IManualSetupMode that is not a
            // ManualSetupMode, so every mode reaching this method must derive from that class.
            ManualSetupMode manual = (ManualSetupMode)mode;
            // Starting from the mode's defaults means every field that no branch below sets keeps
            // its plain value. Examples are the zero level, auto delay, disabled protection and
            // the default sweep arrays.
            SETUP_FILE_LIST setup = GetDefaultSetup(mode.Mode);
            setup.compatible_model = mode.GetFileModel();
            // The description plus ".STP" goes through BuildFileName, so a long description is cut
            // to FILENAME_LENGTH bytes, and the extension can be lost with it.
            setup.file_name = BuildFileName(mode.Description, ".STP");
            setup.dio_general_config = BuildDIOConfig(mode.DIOConfig);

            // All edits below are made on this local config and are only stored into the setup at
            // the end.
            MODE_CONFIG config = setup.saved_config.config;
            config.terminals = (byte)BuildTerminals(manual.Terminals);
            config.off_state = (byte)BuildOffState(manual.OffState);
            config.off_state_meas_sel = (byte)(manual.OffStateMeas is OffStateMeasOn ? OFF_STATE_MEAS_SEL.OFF_MEAS_ON : OFF_STATE_MEAS_SEL.OFF_MEAS_OFF);
            // For an auto range, CurrentRangeIndex returns 0 for the range itself, but BuildRange
            // then ignores that value and stores the minimum auto range index in both fields.
            config.curr_range = BuildRange(manual.CurrentRange is CurrentRangeAuto, CurrentRangeIndex(manual.CurrentRange), CurrentRangeIndex(manual.AutoMinCurrentRange));
            config.volt_range = BuildRange(manual.VoltageRange is VoltageRangeAuto, VoltageRangeIndex(manual.VoltageRange), VoltageRangeIndex(manual.AutoMinVoltageRange));
            config.primary_measurement = (byte)MeasurementIndex(manual.PrimaryMeasurement);
            // The secondary measurement equals the primary unless the mode has a source, which
            // overrides it just below. MeasureVoltage or MeasureCurrent modes therefore store the
            // same code twice.
            config.secondary_measurement = config.primary_measurement;
            config.math = BuildMath(manual.Math, manual.PrimaryMeasurement);
            config.limits = BuildProtection(config.limits, manual.Protection);

            // Sorting needs a measurement type for its secondary limits. Without a source, the
            // secondary limits are scaled as the primary.
            MeasurementType secondary = manual.PrimaryMeasurement;
            string listName = "";
            if (manual is ModeWithSource source)
            {
                secondary = source.SecondaryMeasurement;
                config.secondary_measurement = (byte)MeasurementIndex(secondary);
                config.meas_delay = BuildDelay(source.Delay);
                config.limits.max_slew_rate = BuildSlewRate(source.SlewRate);
                config.limits.cload.max_cload = (byte)(source.HighReactance ? CLOAD_LIMITS.CLOAD_ON : CLOAD_LIMITS.CLOAD_OFF);
                config.measurement_control = (byte)(source.MeasurementControl is MeasurementControlConstantLevel ? MEASUREMENT_CONTROL.MEAS_CONTROL_CONTINUOUS : MEASUREMENT_CONTROL.MEAS_CONTROL_AUTO_OFF);
                // BuildShape also overwrites action_count from the shape's own count. Its levels
                // use the mode's source quantity, such as current for a current source, not the
                // measured one.
                listName = BuildShape(ref config, source.Shape, GetShapeMeasurementType(mode.Mode), ref lists);
            }

            // This switch runs after BuildShape, so a count or measurement period set here
            // replaces anything the shape wrote.
            switch (manual)
            {
                case SourceVoltage sv:
                    // A voltage source stores one current limit as both the source and the sink
                    // limit, and the flag set to 1 marks the sink limit as mirroring the source
                    // limit.
                    config.limits.max_Isrce = BuildLevel(MeasurementType.Current, sv.Limit.Level);
                    config.limits.max_Isink = config.limits.max_Isrce;
                    config.limits.max_Isink_as_Isrce = 1;
                    break;
                case SourceCurrent sc:
                    // A current source mirrors its voltage limit the same way: the positive limit
                    // is copied to the negative one and flagged.
                    config.limits.max_Vpos = BuildLevel(MeasurementType.Voltage, sc.Limit.Level);
                    config.limits.max_Vneg = config.limits.max_Vpos;
                    config.limits.max_Vneg_as_Vpos = 1;
                    break;
                case LoadCurrent lc:
                    config.limits.Vdropout = BuildLevel(MeasurementType.Voltage, lc.VDropout.Level);
                    break;
                case LoadResistance lr:
                    config.limits.Vdropout = BuildLevel(MeasurementType.Voltage, lr.VDropout.Level);
                    config.limits.Alimit = BuildLevel(MeasurementType.Current, lr.Limit.Level);
                    // The current limit level is written even when it is disabled, so turning it
                    // back on restores the last value.
                    config.limits.disable_Alimit = (byte)(lr.Limit.Disabled ? 1 : 0);
                    break;
                case LoadPower lp:
                    config.limits.Vdropout = BuildLevel(MeasurementType.Voltage, lp.VDropout.Level);
                    config.limits.Alimit = BuildLevel(MeasurementType.Current, lp.Limit.Level);
                    config.limits.disable_Alimit = (byte)(lp.Limit.Disabled ? 1 : 0);
                    break;
                case MeasureResistance mr:
                    config.limits.max_Vpos = BuildLevel(MeasurementType.Voltage, mr.Limit.Level);
                    config.limits.max_Vneg = config.limits.max_Vpos;
                    config.limits.max_Vneg_as_Vpos = 1;
                    break;
                case MeasureHighResistance mhr:
                    config.limits.max_Isrce = BuildLevel(MeasurementType.Current, mhr.Limit.Level);
                    config.limits.max_Isink = config.limits.max_Isrce;
                    config.limits.max_Isink_as_Isrce = 1;
                    break;
                case MeasureVoltage mv:
                    // The measure-only modes take their count and period from the mode itself
                    // rather than from a shape.
                    config.action_count = BuildCount(mv.MeasCount);
                    config.meas_period = BuildMeasPeriod(mv.Measure);
                    break;
                case MeasureCurrent mc:
                    config.action_count = BuildCount(mc.MeasCount);
                    config.meas_period = BuildMeasPeriod(mc.Measure);
                    break;
            }
            // Sorting is built last because it needs the final secondary measurement type chosen
            // above.
            config.sorting = BuildSorting(manual.Sorting, manual.PrimaryMeasurement, secondary);

            // The mode byte and list name sit beside the config in SAVED_CONFIG. The list name
            // stays "" unless BuildShape stored a list.
            setup.saved_config.config = config;
            setup.saved_config.mode = (byte)mode.Mode;
            setup.saved_config.list_name = listName;
            return setup;
        }

        /// <summary>
        /// Writes the structure in the version SETUP_FILE_VERSION layout with its checksum, whatever
        /// version it was read from.
        /// </summary>
        public static byte[] BuildSetupArray(SETUP_FILE_LIST setup)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // WriteSetup writes everything but the checksum. AppendChecksum then XORs exactly
                // those bytes and appends the result, so the checksum covers the whole image
                // before it.
                WriteSetup(writer, setup);
                return AppendChecksum(ms);
            }
        }

        /// <summary>
        /// A setup of the given mode with plain values: steady 0 level, auto ranges, 1 PLC, auto
        /// delay, maximum slew rate and no math, sorting or protection. Outside a sequence it
        /// measures without end, in a sequence 100 times (as the mode models start).
        /// </summary>
        public static SETUP_FILE_LIST GetDefaultSetup(CHNL_MODE mode, bool sequence = false)
        {
            SETUP_FILE_LIST setup = new SETUP_FILE_LIST();
            // The default model flag and file name set here are replaced by BuildSetup. A setup
            // taken straight from this method keeps them.
            setup.version = SMUConstants.SETUP_FILE_VERSION;
            setup.compatible_model = MODEL_FLAG.MODEL_SMU4201;
            // The default name is the mode's string value with no extension, NUL-padded to
            // FILENAME_LENGTH.
            setup.file_name = BuildFileName(Helpers.GetStringValue(mode), "");
            setup.pad_1 = new byte[SMUConstants.PAD_1_LENGTH];
            setup.dio_general_config = GetDefaultDIO_GENERAL_CONFIG();

            MODE_CONFIG config = new MODE_CONFIG();
            config.terminals = (byte)CHNL_TERMINALS.TERMINALS_2w;
            // Outside a sequence the count is flagged infinite and value 1 is only a filler. In a
            // sequence the special byte stays 0 and 100 measurements are stored.
            config.action_count = sequence ? new COUNT() { value = 100 } : new COUNT() { special = (byte)COUNT_SPECIAL.COUNT_SPECIAL_INFINITE, value = 1 };
            config.num_shapes = new NUM_SHAPES() { value = 1 };
            config.source_shape = (byte)SOURCE_SHAPE.SHAPE_STEADY;
            config.off_state = (byte)OFF_STATE.OFF_OPEN;
            config.off_state_meas_sel = (byte)OFF_STATE_MEAS_SEL.OFF_MEAS_OFF;
            // Two zeroed levels, because WriteConfig always writes level[0] and level[1] and would
            // throw on a shorter array.
            config.level = new LEVEL[2];
            config.volt_range = new RANGE() { special = (byte)RANGE_SPECIAL.RANGE_AUTO };
            config.curr_range = new RANGE() { special = (byte)RANGE_SPECIAL.RANGE_AUTO };
            // The same 1 PLC period is used for all five period fields, so a shape that sets only
            // some of them leaves the others at 1 PLC.
            MEAS_PERIOD onePLC = new MEAS_PERIOD() { unit = (byte)MEAS_PERIOD_UNIT.MEAS_PERIOD_UNIT_PLC, value = 1 };
            config.meas_period = onePLC;
            config.pulse_first_lvl_period = onePLC;
            config.pulse_second_lvl_period = onePLC;
            config.pulsed_sweep_lvl_period = onePLC;
            config.pulsed_sweep_steady_lvl_period = onePLC;
            config.meas_delay = new MEAS_DELAY() { special = (byte)MEAS_DELAY_SPECIAL.MEAS_DELAY_SPECIAL_AUTO };
            config.lin_log_sweep = NewSweep();
            config.lin_log_pulsed_sweep = NewSweep();
            // The slew rate code is MAX, and over-current, over-voltage and over-power protection
            // are all disabled (1) by default. Their levels stay zero.
            config.limits.max_slew_rate.special = MAX_SLEW_RATE_SPECIAL.MAX_SLEW_RATE_SPECIAL_MAX;
            config.limits.ocp_disable = 1;
            config.limits.ovp_disable = 1;
            config.limits.opp_disable = 1;
            config.primary_measurement = (byte)DefaultMeasurement(mode, true);
            config.secondary_measurement = (byte)DefaultMeasurement(mode, false);
            // The four-slot arrays are required because WriteConfig writes exactly four reference
            // choices and four reference values.
            config.math = new MATH() { math_ref_choice = new byte[4], ref_val = new float[4] };

            setup.saved_config = new SAVED_CONFIG() { config = config, mode = (byte)mode, list_name = "" };
            return setup;
        }

        /// <summary>
        /// Pins 2 to 6 disabled, active high.
        /// </summary>
        public static DIO_GENERAL_CONFIG GetDefaultDIO_GENERAL_CONFIG()
        {
            // The pin array has NUM_DIO_PINS default entries, one per pin starting at
            // FIRST_DIO_PIN_NUMBER.
            return new DIO_GENERAL_CONFIG()
            {
                dio_pin_config = new DIO_PIN_CONFIG[SMUConstants.NUM_DIO_PINS],
                dio_action = DIO_ACTION.DIO_ACTIVE_HIGH
            };
        }

        /// <summary>
        /// The pin directions and action of a DIO configuration, pin 2 first.
        /// </summary>
        internal static DIO_GENERAL_CONFIG BuildDIOConfig(DIOConfig dioConfig)
        {
            // Pins missing from dioConfig.Pins keep their default entry from this call.
            DIO_GENERAL_CONFIG dio = GetDefaultDIO_GENERAL_CONFIG();
            foreach (Pin pin in dioConfig.Pins)
            {
                // Any status other than Input or Output, including values added later, is stored
                // as disabled.
                DIO_DIRECTION direction = pin.Status switch
                {
                    PinStatus.Input => DIO_DIRECTION.DIO_INPUT,
                    PinStatus.Output => DIO_DIRECTION.DIO_OUTPUT,
                    _ => DIO_DIRECTION.DIO_DISABLED,
                };
                // Pin numbers are shifted so the first DIO pin lands in slot 0. A number outside
                // the configured range throws IndexOutOfRangeException.
                dio.dio_pin_config[pin.Number - SMUConstants.FIRST_DIO_PIN_NUMBER].dio_direction = direction;
            }
            dio.dio_action = dioConfig.Action;
            return dio;
        }

        /// <summary>
        /// A level in the largest unit the value reaches, as ModeFileLoader scales the unit codes
        /// for this measurement, so the float keeps its digits (0.0005 A is stored as 500 µA).
        /// </summary>
        internal static LEVEL BuildLevel(MeasurementType measType, double value)
        {
            // The unit codes 0 to 3 are paired with the multipliers ModeFileLoader uses for this
            // measurement and sorted from the largest factor down. The level therefore round-trips
            // through the loader's own scaling.
            var units = Enumerable.Range(0, 4)
                .Select(u => new { unit = (byte)u, factor = ModeFileLoader.GetMultiplier(measType, (byte)u).Value })
                .OrderByDescending(u => u.factor).ToList();
            // Zero takes the unit whose factor is 1. Any other value takes the first (largest)
            // factor not above its magnitude. A value below every factor takes the smallest one.
            // For example, 0.0005 is below 1e-3, so the first fitting factor is 1e-6 and the
            // stored float is 500.
            var chosen = value == 0 ? units.First(u => u.factor == 1) : units.FirstOrDefault(u => Math.Abs(value) >= u.factor) ?? units.Last();
            // The sign of the value is kept, because only the comparison uses Math.Abs.
            return new LEVEL() { unit = chosen.unit, value = (float)(value / chosen.factor) };
        }

        /// <summary>
        /// A time in seconds as a whole number of s, ms or µs, the coarsest unit that holds it
        /// exactly to the microsecond.
        /// </summary>
        internal static void BuildTime(double seconds, out uint value, out MEAS_DELAY_UNITS unit)
        {
            // The checks run from coarse to fine. A whole number of seconds within 1e-9 wins
            // first. Next is a whole number of milliseconds within 1e-6 ms. Anything else is
            // rounded to microseconds. For example, 0.25 s becomes 250 ms and 1.5e-5 s becomes 15
            // µs.
            if (Math.Abs(seconds - Math.Round(seconds)) < 1e-9)
            {
                value = (uint)Math.Round(seconds);
                unit = MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_sec;
            }
            else if (Math.Abs(seconds * 1e3 - Math.Round(seconds * 1e3)) < 1e-6)
            {
                value = (uint)Math.Round(seconds * 1e3);
                unit = MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_ms;
            }
            else
            {
                value = (uint)Math.Round(seconds * 1e6);
                unit = MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_us;
            }
        }

        /// <summary>
        /// The file name field: the text and extension, NUL-padded (or cut) to FILENAME_LENGTH.
        /// </summary>
        internal static byte[] BuildFileName(string name, string extension)
        {
            // Encoding.Default is the platform's default encoding, so the number of bytes per
            // character depends on the runtime before Fixed pads or cuts the result.
            return Fixed(Encoding.Default.GetBytes(name + extension), SMUConstants.FILENAME_LENGTH);
        }

        /// <summary>
        /// Ends the stream with the XOR of all its bytes as a little-endian int32 and returns the
        /// whole image.
        /// </summary>
        internal static byte[] AppendChecksum(MemoryStream ms)
        {
            // XOR of bytes never sets bits above the lowest 8. The int therefore lies between 0
            // and 255, and its upper three bytes are always written as zero. For example, bytes 03
            // 01 give checksum 02, written as 02 00 00 00.
            int checksum = 0;
            // ToArray copies the bytes written so far. The stream position is already at the end,
            // so the Write below appends after them.
            foreach (byte b in ms.ToArray())
            {
                checksum ^= b;
            }
            ms.Write(BitConverter.GetBytes(checksum), 0, 4);
            // A second ToArray returns the image including the 4 checksum bytes.
            return ms.ToArray();
        }

        /// <summary>
        /// The setup image without its checksum, in the field order of LoadBinaryV7.
        /// </summary>
        private static void WriteSetup(BinaryWriter writer, SETUP_FILE_LIST setup)
        {
            // The current version constant is written regardless of setup.version, so an older
            // setup is always saved in the current layout.
            writer.Write((byte)SMUConstants.SETUP_FILE_VERSION);
            writer.Write((byte)setup.compatible_model);
            // Every fixed-length field goes through Fixed, so a null or wrong-sized array still
            // writes exactly the expected number of bytes and later fields keep their offsets.
            writer.Write(Fixed(setup.file_name, SMUConstants.FILENAME_LENGTH));
            writer.Write(Fixed(setup.pad_1, SMUConstants.PAD_1_LENGTH));
            // The field order from here on must match the loader exactly. Moving, adding or
            // removing one write shifts every field after it.
            WriteConfig(writer, setup.saved_config.config);
            writer.Write(setup.saved_config.mode);
            // A null list name is written as an all-NUL field, the same as "".
            writer.Write(Fixed(Encoding.Default.GetBytes(setup.saved_config.list_name ?? ""), SMUConstants.LIST_NAME_LENGTH));
            WriteDioConfig(writer, setup.dio_general_config);
            writer.Write(setup.setup_location);
            writer.Write(setup.corrupted);
            writer.Write(setup.stored);
        }

        /// <summary>
        /// Five pin directions, then the action byte.
        /// </summary>
        internal static void WriteDioConfig(BinaryWriter writer, DIO_GENERAL_CONFIG dio)
        {
            for (int i = 0; i < SMUConstants.NUM_DIO_PINS; i++)
            {
                // A null or short pin array is padded with disabled directions, so this always
                // writes NUM_DIO_PINS bytes.
                writer.Write((byte)(dio.dio_pin_config != null && i < dio.dio_pin_config.Length ? dio.dio_pin_config[i].dio_direction : DIO_DIRECTION.DIO_DISABLED));
            }
            writer.Write((byte)dio.dio_action);
        }

        /// <summary>
        /// A level is a unit code byte followed by the value as a 4-byte float.
        /// </summary>
        internal static void WriteLevel(BinaryWriter writer, LEVEL level)
        {
            writer.Write(level.unit);
            writer.Write(level.value);
        }

        /// <summary>
        /// The bytes, NUL-padded or cut to the length.
        /// </summary>
        internal static byte[] Fixed(byte[] bytes, int length)
        {
            // The zero-filled array supplies the NUL padding. A null input yields a field of NULs,
            // and only the first length bytes of a longer input are copied.
            byte[] result = new byte[length];
            if (bytes != null)
            {
                Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            }
            return result;
        }

        private static void WriteConfig(BinaryWriter writer, MODE_CONFIG config)
        {
            writer.Write(config.terminals);
            writer.Write(config.action_count.special);
            writer.Write(config.action_count.value);
            writer.Write(config.num_shapes.special);
            writer.Write(config.num_shapes.value);
            writer.Write(config.source_shape);
            writer.Write(config.off_state);
            writer.Write(config.off_state_meas_sel);
            // Both level slots are always written, even when a shape uses one or none of them.
            WriteLevel(writer, config.level[0]);
            WriteLevel(writer, config.level[1]);
            WriteRange(writer, config.volt_range);
            WriteRange(writer, config.curr_range);
            WriteMeasPeriod(writer, config.meas_period);
            WriteMeasPeriod(writer, config.pulse_first_lvl_period);
            WriteMeasPeriod(writer, config.pulse_second_lvl_period);
            WriteMeasPeriod(writer, config.pulsed_sweep_lvl_period);
            WriteMeasPeriod(writer, config.pulsed_sweep_steady_lvl_period);
            // The delay is written field by field: special flag, unit, then value.
            writer.Write(config.meas_delay.special);
            writer.Write(config.meas_delay.unit);
            writer.Write(config.meas_delay.value);
            WriteSweep(writer, config.lin_log_sweep);
            WriteSweep(writer, config.lin_log_pulsed_sweep);
            WriteLevel(writer, config.lin_log_pulsed_sweep_steady_lvl);
            writer.Write(config.pulsed_sweep_steady_lvl_receive_measurement);
            WriteLimits(writer, config.limits);
            writer.Write(config.primary_measurement);
            writer.Write(config.secondary_measurement);
            // The math block is the equation byte, then four reference choices, four reference
            // floats, then the b term before the m term.
            writer.Write(config.math.equation);
            // The choice and value arrays must each have at least four entries. The byte-array
            // overload throws on a shorter array.
            writer.Write(config.math.math_ref_choice, 0, 4);
            for (int i = 0; i < 4; i++)
            {
                writer.Write(config.math.ref_val[i]);
            }
            writer.Write(config.math.math_mxb_b_term);
            writer.Write(config.math.math_mxb_m_term);
            writer.Write(config.graph_config.graph_type);
            writer.Write(config.graph_config.graph_format);
            WriteAxis(writer, config.graph_config.x_axis);
            WriteAxis(writer, config.graph_config.y_axis);
            writer.Write(config.measurement_control);
            WriteSorting(writer, config.sorting);
            // The trigger mode is the last config field. The mode byte and list name that
            // WriteSetup writes next follow directly after it.
            writer.Write(config.trigger_measurement_mode);
        }

        private static void WriteRange(BinaryWriter writer, RANGE range)
        {
            writer.Write(range.special);
            writer.Write(range.idx);
            writer.Write(range.auto_idx);
        }

        private static void WriteMeasPeriod(BinaryWriter writer, MEAS_PERIOD period)
        {
            writer.Write(period.special);
            writer.Write(period.unit);
            writer.Write(period.value);
        }

        private static void WriteSweep(BinaryWriter writer, LIN_LOG_SWEEP sweep)
        {
            // A sweep is the shape code, three pairs of levels for start, end and step, the point
            // count, and two def_by_step bytes.
            writer.Write((byte)sweep.shape);
            WriteLevel(writer, sweep.start[0]);
            WriteLevel(writer, sweep.start[1]);
            WriteLevel(writer, sweep.end[0]);
            WriteLevel(writer, sweep.end[1]);
            WriteLevel(writer, sweep.step[0]);
            WriteLevel(writer, sweep.step[1]);
            writer.Write(sweep.points);
            writer.Write(sweep.def_by_step, 0, 2);
        }

        private static void WriteLimits(BinaryWriter writer, LIMITS limits)
        {
            // The slew rate comes first in the limits, with its special code and unit cast to one
            // byte each.
            writer.Write((byte)limits.max_slew_rate.special);
            writer.Write((byte)limits.max_slew_rate.unit);
            writer.Write(limits.max_slew_rate.value);
            writer.Write(limits.cload.max_cload);
            WriteLevel(writer, limits.max_Isrce);
            WriteLevel(writer, limits.max_Isink);
            // Each mirror flag is written directly after the pair of limits it links.
            writer.Write(limits.max_Isink_as_Isrce);
            WriteLevel(writer, limits.max_Vpos);
            WriteLevel(writer, limits.max_Vneg);
            writer.Write(limits.max_Vneg_as_Vpos);
            WriteLevel(writer, limits.Vdropout);
            WriteLevel(writer, limits.Vlimit);
            // Each disable flag is written before its level, both for the current limit and for
            // the three protections.
            writer.Write(limits.disable_Alimit);
            WriteLevel(writer, limits.Alimit);
            writer.Write(limits.ocp_disable);
            WriteLevel(writer, limits.ocp_level);
            writer.Write(limits.ovp_disable);
            WriteLevel(writer, limits.ovp_level);
            writer.Write(limits.opp_disable);
            WriteLevel(writer, limits.opp_level);
        }

        private static void WriteAxis(BinaryWriter writer, AXIS axis)
        {
            // An axis is the grid divider's three fields, then the minimum position's value,
            // multiplier and scaled value, then the scaling byte.
            writer.Write(axis.grid_unit_divider.number_idx);
            writer.Write(axis.grid_unit_divider.multiplier_idx);
            writer.Write(axis.grid_unit_divider.axis_unit);
            writer.Write(axis.min_pos.value);
            writer.Write(axis.min_pos.multiplier_idx);
            writer.Write(axis.min_pos.scaled_value);
            writer.Write(axis.axis_scaling);
        }

        private static void WriteSorting(BinaryWriter writer, SORTING_CONF sorting)
        {
            // The primary tolerance block comes before the secondary one, and within each block
            // the raw bands come before the scaled levels.
            writer.Write(sorting.method);
            writer.Write(sorting.prim_meas_tolerance_active);
            writer.Write(sorting.prim_meas_tolerance_upper_band);
            writer.Write(sorting.prim_meas_tolerance_bottom_band);
            WriteLevel(writer, sorting.prim_meas_tolerance_upper_ui);
            WriteLevel(writer, sorting.prim_meas_tolerance_lower_ui);
            writer.Write(sorting.sec_meas_tolerance_active);
            writer.Write(sorting.sec_meas_tolerance_upper_band);
            writer.Write(sorting.sec_meas_tolerance_bottom_band);
            WriteLevel(writer, sorting.sec_meas_tolerance_upper_ui);
            WriteLevel(writer, sorting.sec_meas_tolerance_lower_ui);
        }

        private static LIN_LOG_SWEEP NewSweep()
        {
            // All arrays are sized 2 so WriteSweep can index both slots of every level pair and
            // write two def_by_step bytes.
            return new LIN_LOG_SWEEP() { start = new LEVEL[2], end = new LEVEL[2], step = new LEVEL[2], def_by_step = new byte[2] };
        }

        /// <summary>
        /// The measurement type of a mode's source levels, as ModeFileLoader reads them.
        /// </summary>
        private static MeasurementType GetShapeMeasurementType(CHNL_MODE mode)
        {
            // Current source, current load and the MR mode set their levels in current. The
            // resistance and power loads use their own quantity. Every other mode, including
            // voltage source and MHR, falls back to voltage.
            switch (mode)
            {
                case CHNL_MODE.CHNL_MODE_SC:
                case CHNL_MODE.CHNL_MODE_LC:
                case CHNL_MODE.CHNL_MODE_MR:
                    return MeasurementType.Current;
                case CHNL_MODE.CHNL_MODE_LR:
                    return MeasurementType.Resistance;
                case CHNL_MODE.CHNL_MODE_LP:
                    return MeasurementType.Power;
                default:
                    return MeasurementType.Voltage;
            }
        }

        /// <summary>
        /// What a mode measures first and second when first made.
        /// </summary>
        private static PRIM_SEC_MEAS DefaultMeasurement(CHNL_MODE mode, bool primary)
        {
            // MV and MC measure one quantity, so primary and secondary get the same code. Modes
            // not listed fall back to current first and voltage second.
            switch (mode)
            {
                case CHNL_MODE.CHNL_MODE_SV:
                    return primary ? PRIM_SEC_MEAS.PS_MEAS_VOLTS : PRIM_SEC_MEAS.PS_MEAS_CURR;
                case CHNL_MODE.CHNL_MODE_LR:
                case CHNL_MODE.CHNL_MODE_MR:
                    return primary ? PRIM_SEC_MEAS.PS_MEAS_RESISTANCE : PRIM_SEC_MEAS.PS_MEAS_VOLTS;
                case CHNL_MODE.CHNL_MODE_MHR:
                    return primary ? PRIM_SEC_MEAS.PS_MEAS_RESISTANCE : PRIM_SEC_MEAS.PS_MEAS_CURR;
                case CHNL_MODE.CHNL_MODE_LP:
                    return primary ? PRIM_SEC_MEAS.PS_MEAS_POWER : PRIM_SEC_MEAS.PS_MEAS_VOLTS;
                case CHNL_MODE.CHNL_MODE_MV:
                    return PRIM_SEC_MEAS.PS_MEAS_VOLTS;
                case CHNL_MODE.CHNL_MODE_MC:
                    return PRIM_SEC_MEAS.PS_MEAS_CURR;
                default:
                    return primary ? PRIM_SEC_MEAS.PS_MEAS_CURR : PRIM_SEC_MEAS.PS_MEAS_VOLTS;
            }
        }

        /// <summary>
        /// Writes the shape and its counts, timings, levels and trigger; returns the list name a
        /// list shape was stored under, else "".
        /// </summary>
        private static string BuildShape(ref MODE_CONFIG config, ISourceShape shape, MeasurementType measType, ref ListGroup lists)
        {
            // The shape's count replaces the default action count for every shape type, including
            // one not matched below.
            string listName = "";
            config.action_count = BuildCount(shape.MeasCount);
            // A shape type not matched here keeps the default steady shape with a zero level.
            switch (shape)
            {
                case SteadySourceShape steady:
                    config.source_shape = (byte)SOURCE_SHAPE.SHAPE_STEADY;
                    // The steady shape uses only slot 0 and the main measurement period.
                    config.level[0] = BuildLevel(measType, steady.Level.Level);
                    config.meas_period = BuildMeasPeriod(steady.Timing);
                    break;
                case PulseSourceShape pulse:
                    config.source_shape = (byte)SOURCE_SHAPE.SHAPE_PULSED;
                    config.level[0] = BuildLevel(measType, pulse.Level1.Level);
                    config.level[1] = BuildLevel(measType, pulse.Level2.Level);
                    // Each pulse level has its own period field. The main meas_period keeps its
                    // previous value.
                    config.pulse_first_lvl_period = BuildMeasPeriod(pulse.Timing1);
                    config.pulse_second_lvl_period = BuildMeasPeriod(pulse.Timing2);
                    config.num_shapes = BuildNumShapes(pulse.NumberOfShapes);
                    config.trigger_measurement_mode = (byte)BuildTrigger(pulse.Trigger);
                    break;
                case SweepSourceShape sweep:
                    config.source_shape = (byte)SOURCE_SHAPE.SHAPE_SWEEP;
                    config.lin_log_sweep = BuildSweep(measType, sweep.Shape);
                    config.meas_period = BuildMeasPeriod(sweep.Timing);
                    config.num_shapes = BuildNumShapes(sweep.NumberOfShapes);
                    config.trigger_measurement_mode = (byte)BuildTrigger(sweep.Trigger);
                    break;
                case ListSourceShape list:
                    config.source_shape = (byte)SOURCE_SHAPE.SHAPE_LIST;
                    config.meas_period = BuildMeasPeriod(list.Timing);
                    config.num_shapes = BuildNumShapes(list.NumberOfShapes);
                    config.trigger_measurement_mode = (byte)BuildTrigger(list.Trigger);
                    // The list's points are stored in the shared ListGroup, and only the name it
                    // returns goes into the setup. Writing the image alone does not carry the
                    // points.
                    listName = lists.AddList(list.Points);
                    break;
                case PulsedSweepSourceShape pulsedSweep:
                    config.source_shape = (byte)SOURCE_SHAPE.SHAPE_PULSED_SWEEP;
                    config.lin_log_pulsed_sweep = BuildSweep(measType, pulsedSweep.Shape);
                    config.lin_log_pulsed_sweep_steady_lvl = BuildLevel(measType, pulsedSweep.SteadyLevel.Level);
                    // This filter flag is stored as 1 or 0.
                    config.pulsed_sweep_steady_lvl_receive_measurement = (byte)(pulsedSweep.FilterSteadyMeasurements ? 1 : 0);
                    config.pulsed_sweep_lvl_period = BuildMeasPeriod(pulsedSweep.SweepTiming);
                    config.pulsed_sweep_steady_lvl_period = BuildMeasPeriod(pulsedSweep.SteadyTiming);
                    config.num_shapes = BuildNumShapes(pulsedSweep.NumberOfShapes);
                    config.trigger_measurement_mode = (byte)BuildTrigger(pulsedSweep.Trigger);
                    break;
            }
            return listName;
        }

        /// <summary>
        /// Start and end go in slot 0; a dual sweep's way back goes in slot 1. Linear sweeps also
        /// store their step size.
        /// </summary>
        private static LIN_LOG_SWEEP BuildSweep(MeasurementType measType, ISweepShape shape)
        {
            LIN_LOG_SWEEP sweep = NewSweep();
            // Any shape other than the three named types, including a plain linear sweep, is
            // stored as a single linear sweep.
            sweep.shape = shape switch
            {
                LogSweepShape => LIN_LOG.SINGLE_LOG_SWEEP,
                DualLinearSweepShape => LIN_LOG.DUAL_LIN_SWEEP,
                DualLogSweepShape => LIN_LOG.DUAL_LOG_SWEEP,
                _ => LIN_LOG.SINGLE_LIN_SWEEP,
            };
            sweep.start[0] = BuildLevel(measType, shape.Start.Level);
            sweep.end[0] = BuildLevel(measType, shape.End.Level);
            if (sweep.shape == LIN_LOG.DUAL_LIN_SWEEP || sweep.shape == LIN_LOG.DUAL_LOG_SWEEP)
            {
                // The return leg mirrors the outward one. For example, a dual sweep from 0 to 5 V
                // stores 0 to 5 in slot 0 and 5 to 0 in slot 1.
                sweep.start[1] = sweep.end[0];
                sweep.end[1] = sweep.start[0];
            }
            // Only linear sweeps get a step, copied into both slots. Log sweeps keep zeroed steps
            // and are defined by their point count.
            if (shape is LinearSweepShapeBase linear)
            {
                sweep.step[0] = BuildLevel(measType, linear.StepSize.Level);
                sweep.step[1] = sweep.step[0];
            }
            // The point count is the length of the shape's TotalPoints collection, which may
            // include both legs of a dual sweep.
            sweep.points = (uint)shape.TotalPoints.Count;
            return sweep;
        }

        private static COUNT BuildCount(MeasurementCount count)
        {
            // The number is stored even when the count is infinite, so it survives a switch back
            // to a finite count.
            return new COUNT()
            {
                special = (byte)(count.Infinite ? COUNT_SPECIAL.COUNT_SPECIAL_INFINITE : COUNT_SPECIAL.COUNT_SPECIAL_NONE),
                value = (uint)count.Number
            };
        }

        private static NUM_SHAPES BuildNumShapes(NumberCount count)
        {
            // As with counts, the shape number is kept alongside the infinite flag.
            return new NUM_SHAPES()
            {
                special = (byte)(count.Infinite ? NUM_SHAPES_SPECIAL.SHAPE_SPECIAL_INFINITE : NUM_SHAPES_SPECIAL.SHAPE_SPECIAL_NONE),
                value = (uint)count.Count
            };
        }

        /// <summary>
        /// PLC periods are stored as line cycles; times in s, ms or µs, whichever keeps the value
        /// at 1 or above.
        /// </summary>
        private static MEAS_PERIOD BuildMeasPeriod(MeasurePeriod period)
        {
            double number = period.Number;
            // A PLC period is stored as the number of line cycles with no scaling.
            if (period.PLC)
                return new MEAS_PERIOD() { unit = (byte)MEAS_PERIOD_UNIT.MEAS_PERIOD_UNIT_PLC, value = (float)number };
            // Seconds are kept from 1 upward. From 1 ms upward the value is milliseconds, and
            // anything smaller, including 0, is microseconds. For example, 0.02 s becomes 20 ms
            // and 5e-5 s becomes 50 µs.
            if (number >= 1)
                return new MEAS_PERIOD() { unit = (byte)MEAS_PERIOD_UNIT.MEAS_PERIOD_UNIT_sec, value = (float)number };
            if (number >= 1e-3)
                return new MEAS_PERIOD() { unit = (byte)MEAS_PERIOD_UNIT.MEAS_PERIOD_UNIT_ms, value = (float)(number * 1e3) };
            return new MEAS_PERIOD() { unit = (byte)MEAS_PERIOD_UNIT.MEAS_PERIOD_UNIT_us, value = (float)(number * 1e6) };
        }

        private static MEAS_DELAY BuildDelay(Delay delay)
        {
            // The delay time is stored even when the delay is auto, so it returns when auto is
            // turned off.
            MEAS_DELAY result = new MEAS_DELAY() { special = (byte)(delay.Auto ? MEAS_DELAY_SPECIAL.MEAS_DELAY_SPECIAL_AUTO : MEAS_DELAY_SPECIAL.MEAS_DELAY_SPECIAL_NONE) };
            double time = delay.Time;
            // Zero is stored as 0 s rather than falling through to microseconds. Otherwise the
            // thresholds match BuildMeasPeriod, so 0.0025 s becomes 2.5 ms.
            if (time >= 1 || time == 0)
            {
                result.unit = (byte)MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_sec;
                result.value = (float)time;
            }
            else if (time >= 1e-3)
            {
                result.unit = (byte)MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_ms;
                result.value = (float)(time * 1e3);
            }
            else
            {
                result.unit = (byte)MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_us;
                result.value = (float)(time * 1e6);
            }
            return result;
        }

        /// <summary>
        /// Max and Min are stored as special codes; a typed rate in units per second.
        /// </summary>
        private static MAX_SLEW_RATE BuildSlewRate(SlewRate slewRate)
        {
            switch (slewRate.ValueType)
            {
                case SlewRateValueType.Max:
                    return new MAX_SLEW_RATE() { special = MAX_SLEW_RATE_SPECIAL.MAX_SLEW_RATE_SPECIAL_MAX };
                case SlewRateValueType.Min:
                    return new MAX_SLEW_RATE() { special = MAX_SLEW_RATE_SPECIAL.MAX_SLEW_RATE_SPECIAL_MIN };
                default:
                    // A typed rate leaves the special code at its default and stores the rate
                    // unscaled with the per-second unit.
                    return new MAX_SLEW_RATE() { unit = MAX_SLEW_RATE_UNIT.MAX_SLEW_RATE_UNIT_sec, value = (float)slewRate.Rate };
            }
        }

        private static LIMITS BuildProtection(LIMITS limits, Protection protection)
        {
            // Each protection stores its disable flag and its level independently, so the level is
            // kept while the protection is off.
            limits.ocp_disable = (byte)(protection.OCP.Disabled ? 1 : 0);
            limits.ocp_level = BuildLevel(MeasurementType.Current, protection.OCP.Current);
            limits.ovp_disable = (byte)(protection.OVP.Disabled ? 1 : 0);
            limits.ovp_level = BuildLevel(MeasurementType.Voltage, protection.OVP.Voltage);
            limits.opp_disable = (byte)(protection.OPP.Disabled ? 1 : 0);
            limits.opp_level = BuildLevel(MeasurementType.Power, protection.OPP.Power);
            return limits;
        }

        /// <summary>
        /// The reference goes in the slot of the primary measurement (V 0, I 1, P 2, R 3), where
        /// ModeFileLoader looks for it.
        /// </summary>
        private static MATH BuildMath(IMath math, MeasurementType primary)
        {
            MATH result = new MATH() { math_ref_choice = new byte[4], ref_val = new float[4] };
            // The index comes from casting the PRIM_SEC_MEAS code. This relies on the enum values
            // 0 to 3 matching the slot order named in the summary.
            int index = (int)MeasurementIndex(primary);
            switch (math)
            {
                case MathDeviation deviation:
                    result.equation = (byte)MATH_CHOICE.MATH_DEVIATION;
                    result.ref_val[index] = (float)deviation.Reference.Level;
                    break;
                case MathPercentDeviation percentDeviation:
                    result.equation = (byte)MATH_CHOICE.MATH_PCT_DEVIATION;
                    result.ref_val[index] = (float)percentDeviation.Reference.Level;
                    break;
                case MathPercentRatio percentRatio:
                    result.equation = (byte)MATH_CHOICE.MATH_PCT_RATIO;
                    result.ref_val[index] = (float)percentRatio.Reference.Level;
                    break;
                case MathMXPlusB mxb:
                    result.equation = (byte)MATH_CHOICE.MATH_mx_b;
                    result.math_mxb_m_term = (float)mxb.M;
                    result.math_mxb_b_term = (float)mxb.B.Level;
                    // mx+b returns early: it uses the m and b terms only and leaves all reference
                    // choices at zero.
                    return result;
                default:
                    // Unknown math returns the empty MATH, with equation 0 and four zeroed slots.
                    return result;
            }
            // Only the three reference-based equations mark their slot as a custom reference. The
            // other three slots stay zero.
            result.math_ref_choice[index] = (byte)MATH_REF_CHOICE.MATH_REF_CUSTOM;
            return result;
        }

        private static SORTING_CONF BuildSorting(ISorting sorting, MeasurementType primary, MeasurementType secondary)
        {
            SORTING_CONF result = new SORTING_CONF();
            // Any sorting other than a tolerance sorting leaves the whole SORTING_CONF zeroed.
            if (sorting is SortingTolerance tolerance)
            {
                result.method = (byte)SORTING_CHOICE.SORTING_TOLERANCE;
                result.prim_meas_tolerance_active = (byte)(tolerance.PrimaryEnabled ? 1 : 0);
                // Each limit is stored twice: once as a raw float band and once as a unit-scaled
                // LEVEL for display. The secondary pair is scaled in the secondary measurement's
                // units.
                result.prim_meas_tolerance_upper_band = (float)tolerance.PrimaryUpperLimitLevel;
                result.prim_meas_tolerance_bottom_band = (float)tolerance.PrimaryLowerLimitLevel;
                result.prim_meas_tolerance_upper_ui = BuildLevel(primary, tolerance.PrimaryUpperLimitLevel);
                result.prim_meas_tolerance_lower_ui = BuildLevel(primary, tolerance.PrimaryLowerLimitLevel);
                result.sec_meas_tolerance_active = (byte)(tolerance.SecondaryEnabled ? 1 : 0);
                result.sec_meas_tolerance_upper_band = (float)tolerance.SecondaryUpperLimitLevel;
                result.sec_meas_tolerance_bottom_band = (float)tolerance.SecondaryLowerLimitLevel;
                result.sec_meas_tolerance_upper_ui = BuildLevel(secondary, tolerance.SecondaryUpperLimitLevel);
                result.sec_meas_tolerance_lower_ui = BuildLevel(secondary, tolerance.SecondaryLowerLimitLevel);
            }
            return result;
        }

        private static RANGE BuildRange(bool auto, byte idx, byte autoIdx)
        {
            // In auto mode the range index also holds the minimum auto range. For example, a
            // manual 20mA range with a 200nA auto minimum stores manual, idx 3 and auto_idx 8.
            return new RANGE()
            {
                special = (byte)(auto ? RANGE_SPECIAL.RANGE_AUTO : RANGE_SPECIAL.RANGE_MANUAL),
                idx = auto ? autoIdx : idx,
                auto_idx = autoIdx
            };
        }

        /// <summary>
        /// 3A is 0 and each smaller range one more, down to 200nA (8); auto gives 0.
        /// </summary>
        private static byte CurrentRangeIndex(CurrentRange range)
        {
            // The 3A range, the auto range and any unknown type all map to 0.
            switch (range)
            {
                case CurrentRange1A: return 1;
                case CurrentRange200mA: return 2;
                case CurrentRange20mA: return 3;
                case CurrentRange2mA: return 4;
                case CurrentRange200µA: return 5;
                case CurrentRange20µA: return 6;
                case CurrentRange2µA: return 7;
                case CurrentRange200nA: return 8;
                default: return 0;
            }
        }

        /// <summary>
        /// 200V is 0 and each smaller range one more, down to 20mV (4); auto gives 0.
        /// </summary>
        private static byte VoltageRangeIndex(VoltageRange range)
        {
            // The 200V range, the auto range and any unknown type all map to 0.
            switch (range)
            {
                case VoltageRange20V: return 1;
                case VoltageRange2V: return 2;
                case VoltageRange200mV: return 3;
                case VoltageRange20mV: return 4;
                default: return 0;
            }
        }

        private static CHNL_TERMINALS BuildTerminals(ITerminals terminals)
        {
            // Anything that is not a guarded two-wire or a four-wire connection is stored as plain
            // two-wire.
            switch (terminals)
            {
                case TwoWireGuard: return CHNL_TERMINALS.TERMINALS_2w_G;
                case FourWire: return CHNL_TERMINALS.TERMINALS_4w;
                default: return CHNL_TERMINALS.TERMINALS_2w;
            }
        }

        private static OFF_STATE BuildOffState(IOffState offState)
        {
            // An unknown off-state type is stored as open, the same as the default.
            switch (offState)
            {
                case HiZOffState: return OFF_STATE.OFF_HiZ;
                case ZeroV100uAOffState: return OFF_STATE.OFF_WEAK_0V;
                case ZeroOffState: return OFF_STATE.OFF_ZERO;
                default: return OFF_STATE.OFF_OPEN;
            }
        }

        private static TRIGGER_MEAS_MODE BuildTrigger(ITrigger trigger)
        {
            // An unknown trigger type is stored as disabled.
            switch (trigger)
            {
                case TriggerLevel: return TRIGGER_MEAS_MODE.TRIGGER_MEAS_PER_LEVEL;
                case TriggerRepeatShape: return TRIGGER_MEAS_MODE.TRIGGER_MEAS_PER_SHAPE_REPEAT;
                default: return TRIGGER_MEAS_MODE.TRIGGER_MEAS_DISABLED;
            }
        }

        /// <summary>
        /// The PRIM_SEC_MEAS code, also the math reference slot: V 0, I 1, P 2, R 3.
        /// </summary>
        private static PRIM_SEC_MEAS MeasurementIndex(MeasurementType type)
        {
            // Voltage and any other measurement type not listed map to the volts code, which is
            // slot 0 for math.
            switch (type)
            {
                case MeasurementType.Current: return PRIM_SEC_MEAS.PS_MEAS_CURR;
                case MeasurementType.Power: return PRIM_SEC_MEAS.PS_MEAS_POWER;
                case MeasurementType.Resistance: return PRIM_SEC_MEAS.PS_MEAS_RESISTANCE;
                default: return PRIM_SEC_MEAS.PS_MEAS_VOLTS;
            }
        }
    }
}
