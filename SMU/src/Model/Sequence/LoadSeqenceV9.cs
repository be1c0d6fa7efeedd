/*
 * Reads one sequence step from a binary stream, field by field, in the order the file stores them.
 * After each field it appends the stream position reached to a debug string. Enumerations are
 * stored as single bytes and converted with Enum.ToObject, and flags are single bytes where only 1
 * reads as true. The embedded setup goes to ModeFileLoader.LoadBinaryIntoStructure, and the size
 * of the first step's setup becomes the size that later steps are padded up to. Conditions are
 * built from helpers that each consume one fixed-size block.
 */
using SMU.ViewModel;
using System;

namespace SMU.Model.Sequence
{
    /// <summary>
    /// Keeps no state. Each method reads from the reader's current position and leaves it just past
    /// what it read, so calls must follow the file's field order.
    /// </summary>
    internal static class LoadSeqenceV9
    {

        #region Testing

        // True if new file and it counts the bytes
        internal static SEQUENCE_STEP LoadSequenceStep(BinaryReaderExtended binReader, ref string debug, bool firstStep, ref long max_bytes)
        {
            // Sometimes a bool is stored inside an array as a byte
            byte byteTemp;

            long oldPos = binReader.BaseStream.Position;
            long bytesFromHere = 0;

            SEQUENCE_STEP step = new SEQUENCE_STEP();
            // Three type bytes. Enum.ToObject accepts any byte, so a value with no named member
            // becomes an unnamed enum value rather than failing.
            step.item_opt_seq_type = new OPT_ITEM_SEQ_TYPE[3];
            for (int i = 0; i < step.item_opt_seq_type.Length; i++)
            {
                byteTemp = binReader.ReadByte();
                step.item_opt_seq_type[i] = (OPT_ITEM_SEQ_TYPE)Enum.ToObject(typeof(OPT_ITEM_SEQ_TYPE), byteTemp);
            }
            debug += $"{binReader.BaseStream.Position}: item_opt_seq_type\r\n";

            // Five trigger flags, one byte each; a byte of 2 or 255 reads as false.
            step.item_opt_ext_trigger_DIO_enb = new bool[5];
            for (int i = 0; i < step.item_opt_ext_trigger_DIO_enb.Length; i++)
            {
                byteTemp = binReader.ReadByte();
                step.item_opt_ext_trigger_DIO_enb[i] = byteTemp == 1;
            }
            debug += $"{binReader.BaseStream.Position}: item_opt_ext_trigger_DIO_enb\r\n";

            // The delay is a 4-byte unsigned value followed by a 1-byte unit, 5 bytes in all. The
            // fixed part before the setup therefore totals 3 + 5 + 5 + 5 = 18 bytes.
            step.item_delay_val = binReader.ReadUInt32();
            debug += $"{binReader.BaseStream.Position}: item_delay_val\r\n";

            byteTemp = binReader.ReadByte();
            step.item_delay_unit = (MEAS_DELAY_UNITS)Enum.ToObject(typeof(MEAS_DELAY_UNITS), byteTemp);
            debug += $"{binReader.BaseStream.Position}: item_delay_unit\r\n";

            step.item_opt_dio_output_lvl_mask = new DIO_OUTPUT_SEQ[5];
            for (int i = 0; i < step.item_opt_dio_output_lvl_mask.Length; i++)
            {
                byteTemp = binReader.ReadByte();
                step.item_opt_dio_output_lvl_mask[i] = (DIO_OUTPUT_SEQ)Enum.ToObject(typeof(DIO_OUTPUT_SEQ), byteTemp);
            }
            debug += $"{binReader.BaseStream.Position}: item_opt_dio_output_lvl\r\n";

            // During this new file load, check if we need padding after the setup
            // All following steps can then load the same amount of bytes
            bytesFromHere = binReader.BaseStream.Position;
            // Example: if the first step's setup took 120 bytes and this one takes 112, then 8
            // bytes are read and dropped. A later setup that consumes more than max_bytes gets no
            // adjustment, so the fields after it shift.
            step.setup_file = ModeFileLoader.LoadBinaryIntoStructure(binReader, true);
            if (firstStep)
            {
                // max_bytes travels by ref between calls. The caller must pass the same variable
                // for every step and make the first call with firstStep true.
                max_bytes = binReader.BaseStream.Position - bytesFromHere;
            }
            else
            {
                if (max_bytes > (binReader.BaseStream.Position - bytesFromHere))
                {
                    // Add the extra padding from changes to the setup file
                    binReader.ReadBytes((int)(max_bytes - (binReader.BaseStream.Position - bytesFromHere)));
                }
            }
            debug += $"{binReader.BaseStream.Position}: setup_file\r\n";

            // Each condition block is 32 bytes: 1 type byte, 12 for the level block, 6 for the
            // external input, 5 for the timeout and 8 for the action. The three blocks take 96
            // bytes.
            step.item_condition = new ITEM_CONDITION[3];
            for (int i = 0; i < step.item_condition.Length; i++)
            {
                step.item_condition[i] = LoadItemCondition(binReader);
                debug += $"{binReader.BaseStream.Position}: item_condition\r\n";
            }
            byteTemp = binReader.ReadByte();
            // dio_initialised becomes a bool, whereas repeat_enabled below is kept as the raw
            // byte.
            step.dio_initialised = (byteTemp == 1);
            debug += $"{binReader.BaseStream.Position}: dio_initialised\r\n";

            step.repeat_enabled = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: repeat_enabled\r\n";

            step.repeat_step_times = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: repeat_step_times\r\n";

            // A fixed 26-byte field is always consumed, whatever text it holds. This is the same
            // count as the description limit in SequenceStep.
            step.step_info = binReader.ReadBytes(26);
            debug += $"{binReader.BaseStream.Position}: step_info\r\n";

            step.next_step = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: next_step\r\n";

            step.start_step = (binReader.ReadByte() == 1);
            debug += $"{binReader.BaseStream.Position}: start_step\r\n";

            // Re-check the size of the step
            bytesFromHere = binReader.BaseStream.Position - oldPos;

            return step;
        }

        internal static DIO_GENERAL_CONFIG LoadDioConfig(BinaryReaderExtended binReader)
        {
            // The DIO configuration block is read by LoadBinaryV7's reader, so the two layouts
            // share that format.
            return LoadBinaryV7.LoadDioConfig(binReader);
        }

        internal static ITEM_CONDITION LoadItemCondition(BinaryReaderExtended binReader)
        {
            // Object initialisers run in the order written, so the members below are read in file
            // order. Reordering them would change which bytes each member gets.
            return new ITEM_CONDITION()
            {
                cond_item_type = (COND_ITEM_TYPE)Enum.ToObject(typeof(COND_ITEM_TYPE), binReader.ReadByte()),
                item_cond_level_meas = LoadItemCondLevelMeas(binReader),
                item_cond_external_input = LoadItemCondExternalInput(binReader),
                item_cond_timeout = LoadItemCondTimeout(binReader),
                item_conditional_action = LoadItemCondAction(binReader),
            };
        }

        internal static ITEM_CONDITIONAL_ACTION LoadItemCondAction(BinaryReaderExtended binReader)
        {
            ITEM_CONDITIONAL_ACTION action = new ITEM_CONDITIONAL_ACTION();
            // Action block: a type byte, a step-type byte and a step number byte, then five DIO
            // output bytes, 8 bytes in all.
            action.item_conditional_action_type = (ITEM_CONDITIONAL_ACTION_TYPE)Enum.ToObject(typeof(ITEM_CONDITIONAL_ACTION_TYPE), binReader.ReadByte());
            action.item_conditional_action_step_type = (ITEM_CONDITIONAL_ACTION_STEP_TYPE)Enum.ToObject(typeof(ITEM_CONDITIONAL_ACTION_STEP_TYPE), binReader.ReadByte());
            action.step_no = binReader.ReadByte();

            action.dio_output_cond_action_mask = new DIO_OUTPUT_SEQ[5];
            for (int i = 0; i < action.dio_output_cond_action_mask.Length; i++)
            {
                action.dio_output_cond_action_mask[i] = (DIO_OUTPUT_SEQ)Enum.ToObject(typeof(DIO_OUTPUT_SEQ), binReader.ReadByte());
            }
            return action;
        }

        internal static ITEM_COND_LEVEL_MEAS LoadItemCondLevelMeas(BinaryReaderExtended binReader)
        {
            // Direction and unit bytes, then two 5-byte levels, 12 bytes in all.
            return new ITEM_COND_LEVEL_MEAS()
            {
                item_cond_level_meas_dir = (ITEM_COND_LEVEL_MEAS_DIR)Enum.ToObject(typeof(ITEM_COND_LEVEL_MEAS_DIR), binReader.ReadByte()),
                item_cond_level_meas_unit = (ITEM_COND_LEVEL_MEAS_UNIT)Enum.ToObject(typeof(ITEM_COND_LEVEL_MEAS_UNIT), binReader.ReadByte()),
                item_cond_first_lvl_meas = LoadLevel(binReader),
                item_cond_second_lvl_meas = LoadLevel(binReader),
            };
        }

        internal static LEVEL LoadLevel(BinaryReaderExtended binReader)
        {
            // A level is a raw unit byte followed by a 4-byte float.
            return new LEVEL()
            {
                unit = binReader.ReadByte(),
                value = binReader.ReadSingle(),
            };
        }

        internal static ITEM_COND_EXTERNAL_INPUT LoadItemCondExternalInput(BinaryReaderExtended binReader)
        {
            ITEM_COND_EXTERNAL_INPUT ext_input = new ITEM_COND_EXTERNAL_INPUT();
            // One type byte, then five pin flags where only 1 means enabled; 6 bytes in all.
            ext_input.item_cond_external_input_type = (ITEM_COND_EXTERNAL_INPUT_TYPE)Enum.ToObject(typeof(ITEM_COND_EXTERNAL_INPUT_TYPE), binReader.ReadByte());

            ext_input.item_cond_external_input_pin_enb = new bool[5];
            for (int i = 0; i < ext_input.item_cond_external_input_pin_enb.Length; i++)
            {
                ext_input.item_cond_external_input_pin_enb[i] = (binReader.ReadByte() == 1);
            }
            return ext_input;
        }

        internal static ITEM_COND_TIMEOUT LoadItemCondTimeout(BinaryReaderExtended binReader)
        {
            // A 4-byte timeout value, then its one-byte unit, read with the same enum as the step
            // delay.
            return new ITEM_COND_TIMEOUT()
            {
                item_cond_timeout_val = binReader.ReadUInt32(),
                item_cond_timeout_unit = (MEAS_DELAY_UNITS)Enum.ToObject(typeof(MEAS_DELAY_UNITS), binReader.ReadByte())
            };
        }

        #endregion
    }
}
