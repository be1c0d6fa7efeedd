using System;

namespace SMU.Model.Sequence
{
    /// <summary>
    /// Reads one step in the layout SequenceFileBuilder writes (version 11). The fields are
    /// those of V9: the embedded setup is a complete setup image (version 7 from this program), and
    /// the conditions and DIO configuration are read as V9 reads them.
    /// </summary>
    internal static class LoadSeqenceV11
    {
        /// <summary>
        /// The first step sets max_bytes, the size of its setup block; a later step whose setup is
        /// shorter is skipped forward to that size. debug gets the stream position after each field.
        /// </summary>
        internal static SEQUENCE_STEP LoadSequenceStep(BinaryReaderExtended binReader, ref string debug, bool firstStep, ref long max_bytes)
        {
            SEQUENCE_STEP step = new SEQUENCE_STEP();

            // Three option slots: trigger, delay and DIO output, each present or none.
            step.item_opt_seq_type = new OPT_ITEM_SEQ_TYPE[3];
            for (int i = 0; i < step.item_opt_seq_type.Length; i++)
            {
                step.item_opt_seq_type[i] = (OPT_ITEM_SEQ_TYPE)Enum.ToObject(typeof(OPT_ITEM_SEQ_TYPE), binReader.ReadByte());
            }
            debug += $"{binReader.BaseStream.Position}: item_opt_seq_type\r\n";

            // One trigger flag per pin 2 to 6; only 1 means enabled.
            step.item_opt_ext_trigger_DIO_enb = new bool[5];
            for (int i = 0; i < step.item_opt_ext_trigger_DIO_enb.Length; i++)
            {
                step.item_opt_ext_trigger_DIO_enb[i] = binReader.ReadByte() == 1;
            }
            debug += $"{binReader.BaseStream.Position}: item_opt_ext_trigger_DIO_enb\r\n";

            step.item_delay_val = binReader.ReadUInt32();
            step.item_delay_unit = (MEAS_DELAY_UNITS)Enum.ToObject(typeof(MEAS_DELAY_UNITS), binReader.ReadByte());
            debug += $"{binReader.BaseStream.Position}: item_delay\r\n";

            step.item_opt_dio_output_lvl_mask = new DIO_OUTPUT_SEQ[5];
            for (int i = 0; i < step.item_opt_dio_output_lvl_mask.Length; i++)
            {
                step.item_opt_dio_output_lvl_mask[i] = (DIO_OUTPUT_SEQ)Enum.ToObject(typeof(DIO_OUTPUT_SEQ), binReader.ReadByte());
            }
            debug += $"{binReader.BaseStream.Position}: item_opt_dio_output_lvl\r\n";

            long setupStart = binReader.BaseStream.Position;
            step.setup_file = ModeFileLoader.LoadBinaryIntoStructure(binReader, true);
            if (firstStep)
            {
                max_bytes = binReader.BaseStream.Position - setupStart;
            }
            else if (max_bytes > (binReader.BaseStream.Position - setupStart))
            {
                binReader.ReadBytes((int)(max_bytes - (binReader.BaseStream.Position - setupStart)));
            }
            debug += $"{binReader.BaseStream.Position}: setup_file\r\n";

            step.item_condition = new ITEM_CONDITION[3];
            for (int i = 0; i < step.item_condition.Length; i++)
            {
                step.item_condition[i] = LoadSeqenceV9.LoadItemCondition(binReader);
                debug += $"{binReader.BaseStream.Position}: item_condition\r\n";
            }

            step.dio_initialised = binReader.ReadByte() == 1;
            step.repeat_enabled = binReader.ReadByte();
            step.repeat_step_times = binReader.ReadByte();
            debug += $"{binReader.BaseStream.Position}: repeat\r\n";

            step.step_info = binReader.ReadBytes(26);
            step.next_step = binReader.ReadByte();
            step.start_step = binReader.ReadByte() == 1;
            debug += $"{binReader.BaseStream.Position}: start_step\r\n";

            return step;
        }

        internal static DIO_GENERAL_CONFIG LoadDioConfig(BinaryReaderExtended binReader)
        {
            return LoadBinaryV7.LoadDioConfig(binReader);
        }
    }
}
