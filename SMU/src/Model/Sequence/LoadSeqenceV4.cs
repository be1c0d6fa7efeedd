/*
 * Decodes one sequence step, and the DIO pin configuration, from a binary sequence layout by
 * reading fields strictly in file order. The only cursor is the position of the shared
 * BinaryReaderExtended. LoadSequenceStep reads an 18-byte step header and hands the embedded setup
 * file to ModeFileLoader. It pads each later step's setup block out to the first step's size
 * through the ref max_bytes value, then reads three condition records and a 4-byte tail.
 * LoadItemCondition builds each record from four nested loaders called in a fixed order. The debug
 * string gains one line per field, holding the stream position after that field.
 */
using Utility;
using Instrument;

namespace SMU.Model.Sequence
{
    internal static class LoadSeqenceV4
    {
        /// <summary>
        /// Callers must pass firstStep true for the first step of a file so max_bytes is measured
        /// there, and must hand the same max_bytes variable to every later call. Nothing in the
        /// stream marks field boundaries, so any read added, removed or reordered here shifts every
        /// field after it.
        /// </summary>
        internal static SEQUENCE_STEP LoadSequenceStep(BinaryReaderExtended binReader, ref string debug, bool firstStep, ref long max_bytes)
        {
            byte rByte;

            long pos_start = binReader.BaseStream.Position;

            long temp_size = 0;
            // This layout carries no step info bytes, so step_info is a fresh 26-byte array that
            // no read below fills.
            var seq_step = new SEQUENCE_STEP()
            {
                step_info = new byte[26]
            };

            // 0: item operation mode - it is used only for sequence step1
            // 1: item opration V
            // 2: item_operation_I
            seq_step.item_opt_seq_type = new OPT_ITEM_SEQ_TYPE[3];
            // One type byte per slot; Enum.ToObject does not check the value, so a byte matching
            // no named member still becomes an OPT_ITEM_SEQ_TYPE without an exception.
            for (int i = 0; i < seq_step.item_opt_seq_type.Length; i++)
            {
                rByte = binReader.ReadByte();
                seq_step.item_opt_seq_type[i] = (OPT_ITEM_SEQ_TYPE)Enum.ToObject(typeof(OPT_ITEM_SEQ_TYPE), rByte);
            }

            // Each debug line holds the position after the named field: a step starting at offset
            // 100 logs 103 here, 108 after the trigger flags, 112 after the delay value and 113
            // after the delay unit.
            debug += $"{binReader.BaseStream.Position}: item_opt_seq_type\r\n";

            // item operation mode - it is enabled only for sequence step1
            seq_step.item_opt_ext_trigger_DIO_enb = new bool[5];
            for (int i = 0; i < seq_step.item_opt_ext_trigger_DIO_enb.Length; i++)
            {
                rByte = binReader.ReadByte();
                // Only a byte equal to 1 counts as enabled; 0, 2 or any other value reads as
                // false.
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

                // The byte is taken as a DIO_LEVEL. DIO_LOW and DIO_HIGH map to the matching
                // DIO_OUTPUT_SEQ value, and any other value, including one with no named member,
                // becomes DIO_OUTPUT_SEQ_IGNORE.
                DIO_OUTPUT_SEQ dio_out_level = ((DIO_LEVEL)Enum.ToObject(typeof(DIO_LEVEL), rByte)) switch
                {
                    DIO_LEVEL.DIO_LOW => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_LOW,
                    DIO_LEVEL.DIO_HIGH => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_HIGH,
                    _ => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_IGNORE,
                };
                seq_step.item_opt_dio_output_lvl_mask[i] = dio_out_level;
            }

            debug += $"{binReader.BaseStream.Position}: item_opt_dio_output_lvl\r\n";

            // For the first time array size of step[0].setup_file.loaded_data is set (it becomes max_bytes var) 
            // For the next steps, the size of step[0].setup_file.loaded_data is fixed (it equals to max_bytes var) 
            temp_size = binReader.BaseStream.Position;
            // The setup file is parsed in place from the same stream, so its length is known only
            // from the position difference around this call.
            seq_step.setup_file = ModeFileLoader.LoadBinaryIntoStructure(binReader, true);
            if (firstStep == true)
            {
                // Example: with the step at offset 100 the setup block starts at 118; if parsing
                // ends at 1318, max_bytes becomes 1200.
                max_bytes = binReader.BaseStream.Position - temp_size;
            }
            // The code below make fixed size model data for sequence step. The size is equal to size of the first step
            else
            {
                // If a later block took 1150 bytes against a max_bytes of 1200, the remaining 50
                // are read and discarded, so the conditions start at the same relative offset as
                // in the first step. A block of 1200 bytes or more is left as read, with no
                // rewind.
                if (max_bytes > (binReader.BaseStream.Position - temp_size))
                {
                    // Skip till max_bytes
                    binReader.ReadBytes((int)(max_bytes - (binReader.BaseStream.Position - temp_size)));
                }
            }

            debug += $"{binReader.BaseStream.Position}: setup_file\r\n";

            // For each step, 3 condition items are defined
            seq_step.item_condition = new ITEM_CONDITION[3];
            // With 4-byte floats and UInt32 values, each condition here takes 31 bytes (1 type, 11
            // level, 6 external input, 5 timeout, 8 action), so the three occupy 93 bytes.
            for (int i = 0; i < seq_step.item_condition.Length; i++)
            {
                seq_step.item_condition[i] = LoadItemCondition(binReader);
                debug += $"{binReader.BaseStream.Position}: item_condition\r\n";
            }

            // A 4-byte tail follows: repeat_enabled, repeat_step_times, next_step and start_step.
            // This layout has no dio_initialised byte, so that field is not set here.
            seq_step.repeat_enabled = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: repeat_enabled\r\n";

            seq_step.repeat_step_times = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: repeat_step_times\r\n";

            seq_step.next_step = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: next_step\r\n";

            seq_step.start_step = binReader.ReadByte() == 1; ;
            debug += $"{binReader.BaseStream.Position}: start_step\r\n";

            temp_size = binReader.BaseStream.Position - pos_start;

            return seq_step;

        }

        /// <summary>
        /// Reads one direction byte per pin for five pins in order; dio_action is not taken from
        /// the stream and is always set to DIO_ACTIVE_HIGH.
        /// </summary>
        internal static DIO_GENERAL_CONFIG LoadDioConfig(BinaryReaderExtended binReader)
        {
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
            // Object initializer members are evaluated in the order written, so the type byte and
            // the four sub-records are read in exactly this sequence. Moving a line changes the
            // layout the method expects.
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
            // Reads 8 bytes: action type, step type and step number in initializer order, then
            // five DIO output bytes mapped the same way as the step header's output mask.
            var item_cond_action = new ITEM_CONDITIONAL_ACTION
            {
                item_conditional_action_type = (ITEM_CONDITIONAL_ACTION_TYPE)Enum.ToObject(typeof(ITEM_CONDITIONAL_ACTION_TYPE), binReader.ReadByte()),
                item_conditional_action_step_type = (ITEM_CONDITIONAL_ACTION_STEP_TYPE)Enum.ToObject(typeof(ITEM_CONDITIONAL_ACTION_STEP_TYPE), binReader.ReadByte()),
                step_no = binReader.ReadByte(),
                dio_output_cond_action_mask = new DIO_OUTPUT_SEQ[5]
            };
            for (int i = 0; i < item_cond_action.dio_output_cond_action_mask.Length; i++)
            {
                byte r_byte = binReader.ReadByte();

                DIO_OUTPUT_SEQ dio_out_level = ((DIO_LEVEL)Enum.ToObject(typeof(DIO_LEVEL), r_byte)) switch
                {
                    DIO_LEVEL.DIO_LOW => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_LOW,
                    DIO_LEVEL.DIO_HIGH => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_HIGH,
                    _ => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_IGNORE,
                };
                item_cond_action.dio_output_cond_action_mask[i] = dio_out_level;
            }

            return item_cond_action;
        }

        internal static ITEM_COND_LEVEL_MEAS LoadItemCondLevelMeas(BinaryReaderExtended binReader)
        {
            var item_cond_lvl_meas = new ITEM_COND_LEVEL_MEAS
            {
                item_cond_level_meas_dir = (ITEM_COND_LEVEL_MEAS_DIR)Enum.ToObject(typeof(ITEM_COND_LEVEL_MEAS_DIR), binReader.ReadByte()),
                item_cond_level_meas_unit = (ITEM_COND_LEVEL_MEAS_UNIT)Enum.ToObject(typeof(ITEM_COND_LEVEL_MEAS_UNIT), binReader.ReadByte())
            };
            // Level 1
            float item_cond_first_level_meas = binReader.ReadSingle();
            // This byte is consumed but not stored, which keeps the second float aligned. The
            // second level has no unit byte, so the record is 11 bytes: two enum bytes, float,
            // byte, float.
            var item_cond_first_level_unit = (ITEM_COND_LEVEL_MEAS_UNIT)Enum.ToObject(typeof(ITEM_COND_LEVEL_MEAS_UNIT), binReader.ReadByte());
            // Level 2
            float item_cond_second_level_meas = binReader.ReadSingle();

            // Only the two floats come from the stream; both level units are set to 0 whatever the
            // file holds.
            item_cond_lvl_meas.item_cond_first_lvl_meas.unit = 0;
            item_cond_lvl_meas.item_cond_first_lvl_meas.value = item_cond_first_level_meas;

            item_cond_lvl_meas.item_cond_second_lvl_meas.unit = 0;
            item_cond_lvl_meas.item_cond_second_lvl_meas.value = item_cond_second_level_meas;                        

            return item_cond_lvl_meas;
        }

        internal static ITEM_COND_EXTERNAL_INPUT LoadItemCondExternalInput(BinaryReaderExtended binReader)
        {
            var item_ext_input = new ITEM_COND_EXTERNAL_INPUT
            {
                item_cond_external_input_type = (ITEM_COND_EXTERNAL_INPUT_TYPE)Enum.ToObject(typeof(ITEM_COND_EXTERNAL_INPUT_TYPE), binReader.ReadByte()),
                item_cond_external_input_pin_enb = new bool[5]
            };
            // One type byte then five pin bytes, each true only when equal to 1, for 6 bytes in
            // all.
            for (int i = 0; i < item_ext_input.item_cond_external_input_pin_enb.Length; i++)
            {
                item_ext_input.item_cond_external_input_pin_enb[i] = binReader.ReadByte() == 1;
            }

            return item_ext_input;
        }

        internal static ITEM_COND_TIMEOUT LoadItemCondTimeout(BinaryReaderExtended binReader)
        {
            // Initializer order reads the 4-byte value before the unit byte, 5 bytes in all.
            return new ITEM_COND_TIMEOUT()
            {
                item_cond_timeout_val = binReader.ReadUInt32(),
                item_cond_timeout_unit = (MEAS_DELAY_UNITS)Enum.ToObject(typeof(MEAS_DELAY_UNITS), binReader.ReadByte())
            };
        }
    }
}
