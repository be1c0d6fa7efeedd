/*
 * Decodes one sequence step, and the DIO pin configuration, from a binary sequence layout by
 * reading fields in file order from a shared BinaryReaderExtended. LoadSequenceStep reads an
 * 18-byte header and parses the setup file through ModeFileLoader. It pads later setup blocks to
 * the first step's length via the ref max_bytes value, then reads three condition records and a
 * 31-byte tail that includes 26 raw step_info bytes. Level measurements go through LoadLevel,
 * which reads a unit byte and a float for each of the two levels. Each field's end position is
 * appended to the debug string.
 */
using Utility;
using Instrument;

namespace SMU.Model.Sequence
{
    internal static class LoadSeqenceV8
    {
        /// <summary>
        /// firstStep must be true on the first call so max_bytes is set, and the same max_bytes
        /// variable must be passed on every later call. Each field has a fixed position in the read
        /// sequence, so moving one read misaligns everything after it.
        /// </summary>
        internal static SEQUENCE_STEP LoadSequenceStep(BinaryReaderExtended binReader, ref string debug, bool firstStep, ref long max_bytes)
        {
            byte rByte;

            long pos_start = binReader.BaseStream.Position;

            long temp_size = 0;
            // step_info is not preset here; it is filled from the stream further down.
            var seq_step = new SEQUENCE_STEP();

            // 0: item operation mode - it is used only for sequence step1
            // 1: item opration V
            // 2: item_operation_I
            seq_step.item_opt_seq_type = new OPT_ITEM_SEQ_TYPE[3];
            // Enum.ToObject takes any byte, so an unnamed type value is stored without an
            // exception.
            for (int i = 0; i < seq_step.item_opt_seq_type.Length; i++)
            {
                rByte = binReader.ReadByte();
                seq_step.item_opt_seq_type[i] = (OPT_ITEM_SEQ_TYPE)Enum.ToObject(typeof(OPT_ITEM_SEQ_TYPE), rByte);
            }

            // Debug positions are after each field: a step at offset 50 logs 53, 58, 62, 63 and 68
            // across the header.
            debug += $"{binReader.BaseStream.Position}: item_opt_seq_type\r\n";

            // item operation mode - it is enabled only for sequence step1
            seq_step.item_opt_ext_trigger_DIO_enb = new bool[5];
            for (int i = 0; i < seq_step.item_opt_ext_trigger_DIO_enb.Length; i++)
            {
                rByte = binReader.ReadByte();
                // Only byte 1 means enabled.
                seq_step.item_opt_ext_trigger_DIO_enb[i] = rByte == 1;
            }

            debug += $"{binReader.BaseStream.Position}: item_opt_ext_trigger_DIO_enb\r\n";

            // 0: item operation mode - it is used only for sequence step1
            seq_step.item_delay_val = binReader.ReadUInt32();

            debug += $"{binReader.BaseStream.Position}: item_delay_val\r\n";
            // 0: item operation mode - it is used only for sequence step1
            rByte = binReader.ReadByte();
            seq_step.item_delay_unit = (MEAS_DELAY_UNITS)Enum.ToObject(typeof(MEAS_DELAY_UNITS), rByte);
            debug += $"{binReader.BaseStream.Position}: item_delay_unit\r\n";

            // item operation mode - it is enabled only for sequence step1
            // 0: "ignore", 1: "low", 2: "high"
            seq_step.item_opt_dio_output_lvl_mask = new DIO_OUTPUT_SEQ[5];
            for (int i = 0; i < seq_step.item_opt_dio_output_lvl_mask.Length; i++)
            {
                rByte = binReader.ReadByte();

                // Each output byte becomes a DIO_OUTPUT_SEQ by direct cast, keeping unnamed values
                // as they are.
                seq_step.item_opt_dio_output_lvl_mask[i] = (DIO_OUTPUT_SEQ)Enum.ToObject(typeof(DIO_OUTPUT_SEQ), rByte);
            }

            debug += $"{binReader.BaseStream.Position}: item_opt_dio_output_lvl\r\n";

            // For the first time array size of step[0].setup_file.loaded_data is set (it becomes max_bytes var) 
            // For the next steps, the size of step[0].setup_file.loaded_data is fixed (it equals to max_bytes var) 
            temp_size = binReader.BaseStream.Position;
            // The setup file shares the stream; its length is the position difference around this
            // call.
            seq_step.setup_file = ModeFileLoader.LoadBinaryIntoStructure(binReader, true);
            if (firstStep == true)
            {
                // Example: a block from 68 to 1068 sets max_bytes to 1000.
                max_bytes = binReader.BaseStream.Position - temp_size;
            }
            // The code below make fixed size model data for sequence step. The size is equal to size of the first step
            else
            {
                // A later 960-byte block against 1000 gets 40 bytes skipped so the conditions line
                // up with the first step's. Blocks of 1000 or more are not trimmed.
                if (max_bytes > (binReader.BaseStream.Position - temp_size))
                {
                    // Skip till max_bytes
                    binReader.ReadBytes((int)(max_bytes - (binReader.BaseStream.Position - temp_size)));
                }
            }

            debug += $"{binReader.BaseStream.Position}: setup_file\r\n";

            // For each step, 3 condition items are defined
            seq_step.item_condition = new ITEM_CONDITION[3];
            // Each condition is 32 bytes with 4-byte floats and UInt32 values (1 type, 12 level, 6
            // input, 5 timeout, 8 action), 96 bytes for all three.
            for (int i = 0; i < seq_step.item_condition.Length; i++)
            {
                seq_step.item_condition[i] = LoadItemCondition(binReader);
                debug += $"{binReader.BaseStream.Position}: item_condition\r\n";
            }

            // dio_initialised and start_step are true only for byte 1.
            seq_step.dio_initialised = binReader.ReadByte() == 1;
            debug += $"{binReader.BaseStream.Position}: dio_initialised\r\n";

            seq_step.repeat_enabled = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: repeat_enabled\r\n";

            seq_step.repeat_step_times = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: repeat_step_times\r\n";

            // 26-bytes long sequence step info
            seq_step.step_info = binReader.ReadBytes(26);
            // step_info was read as 26 raw bytes between repeat_step_times and next_step. If the
            // stream ends early, ReadBytes returns a shorter array instead of throwing, so this
            // position shows how much arrived.
            debug += $"{binReader.BaseStream.Position}: step_info\r\n";

            seq_step.next_step = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: next_step\r\n";

            seq_step.start_step = binReader.ReadByte() == 1; ;
            debug += $"{binReader.BaseStream.Position}: start_step\r\n";

            temp_size = binReader.BaseStream.Position - pos_start;

            return seq_step;
        }
        internal static DIO_GENERAL_CONFIG LoadDioConfig(BinaryReaderExtended binReader)
        {
            // Five direction bytes, one per pin in order; dio_action is always DIO_ACTIVE_HIGH and
            // never read.
            DIO_GENERAL_CONFIG dio_config = new();
            dio_config.dio_pin_config = new DIO_PIN_CONFIG[5];
            for (int i = 0; i < dio_config.dio_pin_config.Length; i++)
            {
                dio_config.dio_pin_config[i] = LoadDioPinConfig(binReader);
            }

            dio_config.dio_action = DIO_ACTION.DIO_ACTIVE_HIGH;

            return dio_config;
        }

        internal static DIO_PIN_CONFIG LoadDioPinConfig(BinaryReaderExtended binReader)
        {
            byte rByte;
            rByte = binReader.ReadByte();
            return new DIO_PIN_CONFIG()
            {
                dio_direction = (DIO_DIRECTION)Enum.ToObject(typeof(DIO_DIRECTION), rByte),
            };
        }

        internal static ITEM_CONDITION LoadItemCondition(BinaryReaderExtended binReader)
        {
            // Initializer order fixes the read order of the type byte and the four sub-records.
            return new ITEM_CONDITION()
            {
                cond_item_type = (COND_ITEM_TYPE)Enum.ToObject(typeof(COND_ITEM_TYPE), binReader.ReadByte()),
                item_cond_level_meas = LoadItemCondLevelMeas(binReader),
                item_cond_external_input = LoadItemCondExternalInput(binReader),
                item_cond_timeout = LoadItemCondTimeout(binReader),
                item_conditional_action = LoadItemCondAction(binReader)
            };
        }

        internal static ITEM_CONDITIONAL_ACTION LoadItemCondAction(BinaryReaderExtended binReader)
        {
            // Three one-byte fields then five cast output bytes: 8 bytes.
            var item_cond_action = new ITEM_CONDITIONAL_ACTION
            {
                item_conditional_action_type = (ITEM_CONDITIONAL_ACTION_TYPE)Enum.ToObject(typeof(ITEM_CONDITIONAL_ACTION_TYPE), binReader.ReadByte()),
                item_conditional_action_step_type = (ITEM_CONDITIONAL_ACTION_STEP_TYPE)Enum.ToObject(typeof(ITEM_CONDITIONAL_ACTION_STEP_TYPE), binReader.ReadByte()),
                step_no = binReader.ReadByte(),
                dio_output_cond_action_mask = new DIO_OUTPUT_SEQ[5]
            };
            for (int i = 0; i < item_cond_action.dio_output_cond_action_mask.Length; i++)
            {
                item_cond_action.dio_output_cond_action_mask[i] = (DIO_OUTPUT_SEQ)Enum.ToObject(typeof(DIO_OUTPUT_SEQ), binReader.ReadByte());
            }

            return item_cond_action;
        }

        internal static ITEM_COND_LEVEL_MEAS LoadItemCondLevelMeas(BinaryReaderExtended binReader)
        {
            // Two enum bytes, then two LEVEL records of 5 bytes each: 12 bytes, read in
            // initializer order.
            var item_cond_lvl_meas = new ITEM_COND_LEVEL_MEAS
            {
                item_cond_level_meas_dir = (ITEM_COND_LEVEL_MEAS_DIR)Enum.ToObject(typeof(ITEM_COND_LEVEL_MEAS_DIR), binReader.ReadByte()),
                item_cond_level_meas_unit = (ITEM_COND_LEVEL_MEAS_UNIT)Enum.ToObject(typeof(ITEM_COND_LEVEL_MEAS_UNIT), binReader.ReadByte()),
                item_cond_first_lvl_meas = LoadLevel(binReader),
                item_cond_second_lvl_meas = LoadLevel(binReader)
            };

            return item_cond_lvl_meas;
        }

        internal static LEVEL LoadLevel(BinaryReaderExtended binReader)
        {
            // Unit byte first, then the 4-byte float, because initializer members are evaluated in
            // the order written.
            return new LEVEL()
            {
                unit = binReader.ReadByte(),
                value = binReader.ReadSingle()
            };
        }

        internal static ITEM_COND_EXTERNAL_INPUT LoadItemCondExternalInput(BinaryReaderExtended binReader)
        {
            // Type byte plus five pin flags, true only for byte 1: 6 bytes.
            var item_ext_input = new ITEM_COND_EXTERNAL_INPUT
            {
                item_cond_external_input_type = (ITEM_COND_EXTERNAL_INPUT_TYPE)Enum.ToObject(typeof(ITEM_COND_EXTERNAL_INPUT_TYPE), binReader.ReadByte()),
                item_cond_external_input_pin_enb = new bool[5]
            };
            for (int i = 0; i < item_ext_input.item_cond_external_input_pin_enb.Length; i++)
            {
                item_ext_input.item_cond_external_input_pin_enb[i] = binReader.ReadByte() == 1;
            }

            return item_ext_input;
        }

        internal static ITEM_COND_TIMEOUT LoadItemCondTimeout(BinaryReaderExtended binReader)
        {
            // Value before unit byte: 5 bytes.
            return new ITEM_COND_TIMEOUT()
            {
                item_cond_timeout_val = binReader.ReadUInt32(),
                item_cond_timeout_unit = (MEAS_DELAY_UNITS)Enum.ToObject(typeof(MEAS_DELAY_UNITS), binReader.ReadByte())
            };
        }
    }
}
