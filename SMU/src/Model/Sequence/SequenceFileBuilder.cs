/*
 * Turns a Sequence model into the fixed-size binary image of a sequence file. BuildSequence fills
 * a STORED_SEQ_LIST: the steps, sorted by step number, take the first slots and BuildStep
 * translates each one (options, setup through ModeFileBuilder, three condition and action pairs),
 * while every other slot gets GetEmptyStep. BuildSequenceArray then writes the header, every step
 * slot through WriteStep, the DIO configuration and the two flags, and hands the stream to
 * ModeFileBuilder.AppendChecksum. The ListGroup passed by ref gathers the lists that the step
 * setups use, so the caller receives them beside the returned image.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SMU.Model.Sequence
{
    /// <summary>
    /// Writes a sequence in the SEQUENCE_FILE_VERSION layout that SequenceFileLoader reads
    /// with LoadSeqenceV9: the .seq file and the image sent to the instrument. The header is
    /// followed by all MAX_SEQUENCE_MODE_STEPS step slots (unused slots have next_step EMPTY_STEP),
    /// the DIO configuration and the XOR checksum of everything before it in the last 4 bytes.
    /// </summary>
    public static class SequenceFileBuilder
    {
        /// <summary>
        /// The binary image of a sequence; the lists of its steps are added to lists.
        /// </summary>
        public static byte[] BuildFile(Sequence sequence, ref ListGroup lists)
        {
            // The two stages run in this order, so lists is filled while the structure is built,
            // before any bytes are written.
            return BuildSequenceArray(BuildSequence(sequence, ref lists));
        }

        /// <summary>
        /// Fills the sequence structure from the model, steps in step-number order, so jump targets
        /// name the slots they point at.
        /// </summary>
        public static STORED_SEQ_LIST BuildSequence(Sequence sequence, ref ListGroup lists)
        {
            STORED_SEQ_LIST seq = new STORED_SEQ_LIST();
            seq.version = SMUConstants.SEQUENCE_FILE_VERSION;
            seq.compatible_model = sequence.GetFileModel();
            seq.mode = CHNL_MODE.SEQUENCE;
            // The file name comes from the sequence description, with the .SEQ extension.
            seq.file_name = ModeFileBuilder.BuildFileName(sequence.Description, ".SEQ");
            // A new array of PAD_1_LENGTH bytes, so the padding is all zero bytes.
            seq.pad_1 = new byte[SMUConstants.PAD_1_LENGTH];
            seq.sequence_file_location = (byte)SEQUENCE_FILE_LOCATION.SEQUENCE_FILE_SD;
            seq.sequence_dio_config = ModeFileBuilder.BuildDIOConfig(sequence.DIOConfig);

            // Only the first MAX_SEQUENCE_MODE_STEPS of the sorted steps get a slot, because the
            // slot array below has that fixed length.
            SequenceStep[] steps = sequence.Steps.OrderBy(s => s.StepNumber).ToArray();
            // The array always has the full slot count, so the image has the same length however
            // many steps the sequence has.
            seq.sequence_step = new SEQUENCE_STEP[SMUConstants.MAX_SEQUENCE_MODE_STEPS];
            for (int i = 0; i < seq.sequence_step.Length; i++)
            {
                // The slot index and the used-step count are passed so that BuildStep can chain
                // each slot to the next one and mark the first.
                seq.sequence_step[i] = i < steps.Length ? BuildStep(steps[i], i, steps.Length, ref lists) : GetEmptyStep();
            }
            return seq;
        }

        /// <summary>
        /// Writes the structure with its checksum.
        /// </summary>
        public static byte[] BuildSequenceArray(STORED_SEQ_LIST seq)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // The write order must match the field order that LoadSeqenceV9 reads; a field
                // moved or resized here shifts everything after it.
                writer.Write(seq.version);
                // The model and mode enums are each written as a single byte.
                writer.Write((byte)seq.compatible_model);
                writer.Write((byte)seq.mode);
                writer.Write(ModeFileBuilder.Fixed(seq.file_name, SMUConstants.FILENAME_LENGTH));
                writer.Write(ModeFileBuilder.Fixed(seq.pad_1, SMUConstants.PAD_1_LENGTH));
                writer.Write(seq.sequence_file_location);
                // Empty slots are written in full as well, which is why GetEmptyStep gives them a
                // complete setup.
                foreach (SEQUENCE_STEP step in seq.sequence_step)
                {
                    WriteStep(writer, step);
                }
                ModeFileBuilder.WriteDioConfig(writer, seq.sequence_dio_config);
                // BuildSequence sets neither corrupted nor stored, so both are written with their
                // STORED_SEQ_LIST defaults.
                writer.Write(seq.corrupted);
                writer.Write(seq.stored);
                // This must be the last write, because the checksum covers every byte already in
                // the stream.
                return ModeFileBuilder.AppendChecksum(ms);
            }
        }

        /// <summary>
        /// An unused slot: no options, conditions or actions, and a default setup so that every
        /// slot's setup block has the same length.
        /// </summary>
        public static SEQUENCE_STEP GetEmptyStep()
        {
            // NewStep allocates every per-step array at its full length, so an empty slot writes
            // the same number of bytes as a used one.
            SEQUENCE_STEP step = NewStep();
            step.setup_file = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_SV, true);
            step.next_step = SMUConstants.EMPTY_STEP;
            return step;
        }

        /// <summary>
        /// One step in slot index of count used slots. The option slots hold, in this order, its
        /// trigger, its delay and its DIO output levels, each only when set.
        /// </summary>
        private static SEQUENCE_STEP BuildStep(SequenceStep step, int index, int count, ref ListGroup lists)
        {
            // option counts the option slots in use, and each feature that is present takes the
            // next free slot. For example, a DIO trigger, a 2 s delay and one pin set High fill
            // slots 0, 1 and 2 with TRIGGER_DIO, DELAY and DIO_OUTPUT; the remaining slots keep
            // their default value.
            SEQUENCE_STEP result = NewStep();
            int option = 0;
            // A trigger that is neither a command trigger nor a DIO trigger adds no option.
            switch (step.Trigger)
            {
                case SequenceTriggerCommand:
                    result.item_opt_seq_type[option++] = OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_TRIGGER_CMD;
                    break;
                case SequenceTriggerDIO dio:
                    result.item_opt_seq_type[option++] = OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_TRIGGER_DIO;
                    result.item_opt_ext_trigger_DIO_enb = PinsEnabled(dio.Pins);
                    break;
            }
            // A delay of zero or less adds no option and leaves the delay value and unit at their
            // defaults.
            if (step.Delay.Time > 0)
            {
                result.item_opt_seq_type[option++] = OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_DELAY;
                ModeFileBuilder.BuildTime(step.Delay.Time, out result.item_delay_val, out result.item_delay_unit);
            }
            // The level mask is stored even when every pin is Ignore; the DIO output option is
            // added only when at least one pin is Low or High.
            result.item_opt_dio_output_lvl_mask = PinLevels(step.DioSetup.Pins);
            if (result.item_opt_dio_output_lvl_mask.Any(level => level != DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_IGNORE))
            {
                result.item_opt_seq_type[option++] = OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_DIO_OUTPUT;
            }

            // BuildSetup receives lists so that it can add any lists this step's mode uses.
            result.setup_file = ModeFileBuilder.BuildSetup(step.Mode, ref lists);

            // Conditions and actions are paired by position: Cond1 with Action1, and so on.
            ICondition[] conditions = { step.Cond1, step.Cond2, step.Cond3 };
            IAction[] actions = { step.Action1, step.Action2, step.Action3 };
            for (int i = 0; i < result.item_condition.Length; i++)
            {
                result.item_condition[i] = BuildCondition(conditions[i], actions[i]);
            }

            result.dio_initialised = step.DioSetup.FirstStep;
            // A repeat count of zero or less turns repeat off and stores 0 times; a count of 5
            // turns it on and stores 5.
            result.repeat_enabled = (byte)(step.Repeat.Count > 0 ? 1 : 0);
            result.repeat_step_times = (byte)Math.Max(step.Repeat.Count, 0);
            // The description is encoded with the system default encoding and cut to the length of
            // step_info. A shorter text leaves the rest of the freshly allocated array as zero
            // bytes.
            Array.Copy(Encoding.Default.GetBytes(step.Description), result.step_info, Math.Min(Encoding.Default.GetByteCount(step.Description), result.step_info.Length));
            // Step numbers stored here count from 1. With 3 steps, slot 0 gets 2, slot 1 gets 3,
            // and slot 2 gets END_STEP.
            result.next_step = (byte)(index + 1 < count ? index + 2 : SMUConstants.END_STEP);
            // Only slot 0 is marked as the start step.
            result.start_step = index == 0;
            return result;
        }

        /// <summary>
        /// A condition with the action taken when it is met. A level is stored with the unit of
        /// what it measures; a timeout as whole s, ms or µs.
        /// </summary>
        private static ITEM_CONDITION BuildCondition(ICondition condition, IAction action)
        {
            // NewCondition allocates the pin arrays, so a condition type that matches no case
            // below, including null, still writes arrays of full size with the default type.
            ITEM_CONDITION result = NewCondition();
            switch (condition)
            {
                case ConditionSingleLevel single:
                    result.cond_item_type = COND_ITEM_TYPE.COND_ITEM_TYPE_COND_LEVEL_MEAS;
                    // A greater-or-equal condition is stored as EQ_MORE; any other single-level
                    // condition is stored as LESS_EQ.
                    result.item_cond_level_meas.item_cond_level_meas_dir = single is ConditionLevelGtEq ? ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_EQ_MORE : ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_LESS_EQ;
                    result.item_cond_level_meas.item_cond_level_meas_unit = LevelUnit(single.units.Type);
                    result.item_cond_level_meas.item_cond_first_lvl_meas = ModeFileBuilder.BuildLevel(single.units.Type, single.Number);
                    break;
                case ConditionDoubleLevel range:
                    result.cond_item_type = COND_ITEM_TYPE.COND_ITEM_TYPE_COND_LEVEL_MEAS;
                    // An exclusive range is stored as EXCLUSIVE_RANGE and any other double-level
                    // condition as RANGE, with Number1 as the first level and Number2 as the
                    // second.
                    result.item_cond_level_meas.item_cond_level_meas_dir = range is ConditionLevelExclusiveRange ? ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_EXCLUSIVE_RANGE : ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_RANGE;
                    result.item_cond_level_meas.item_cond_level_meas_unit = LevelUnit(range.units.Type);
                    result.item_cond_level_meas.item_cond_first_lvl_meas = ModeFileBuilder.BuildLevel(range.units.Type, range.Number1);
                    result.item_cond_level_meas.item_cond_second_lvl_meas = ModeFileBuilder.BuildLevel(range.units.Type, range.Number2);
                    break;
                case ConditionExternalInputCmd:
                    result.cond_item_type = COND_ITEM_TYPE.COND_ITEM_TYPE_COND_EXTERNAL_INPUT;
                    result.item_cond_external_input.item_cond_external_input_type = ITEM_COND_EXTERNAL_INPUT_TYPE.ITEM_COND_EXTERNAL_INPUT_CMD;
                    break;
                case ConditionExternalInputDIO dio:
                    result.cond_item_type = COND_ITEM_TYPE.COND_ITEM_TYPE_COND_EXTERNAL_INPUT;
                    result.item_cond_external_input.item_cond_external_input_type = ITEM_COND_EXTERNAL_INPUT_TYPE.ITEM_COND_EXTERNAL_INPUT_DIO;
                    result.item_cond_external_input.item_cond_external_input_pin_enb = PinsEnabled(dio.Pins);
                    break;
                case ConditionTimeout timeout:
                    result.cond_item_type = COND_ITEM_TYPE.COND_ITEM_TYPE_COND_TIMEOUT;
                    ModeFileBuilder.BuildTime(timeout.Time, out result.item_cond_timeout.item_cond_timeout_val, out result.item_cond_timeout.item_cond_timeout_unit);
                    break;
            }

            // An action that matches no case leaves the action type at its default.
            switch (action)
            {
                case ActionStop:
                    result.item_conditional_action.item_conditional_action_type = ITEM_CONDITIONAL_ACTION_TYPE.CONDITIONAL_ACTION_STOP;
                    break;
                case ActionJumpToStep jump:
                    result.item_conditional_action.item_conditional_action_type = ITEM_CONDITIONAL_ACTION_TYPE.CONDITIONAL_ACTION_STEP;
                    // The target is stored as given and compared against the 1-based step numbers
                    // that next_step uses.
                    result.item_conditional_action.step_no = (byte)jump.Step;
                    break;
                case ActionDIO dio:
                    result.item_conditional_action.item_conditional_action_type = ITEM_CONDITIONAL_ACTION_TYPE.CONDITIONAL_ACTION_DIO_OUTPUT;
                    result.item_conditional_action.dio_output_cond_action_mask = PinLevels(dio.Pins);
                    break;
            }
            return result;
        }

        /// <summary>
        /// One flag per pin 2 to 6: set for a pin whose state is not Ignore.
        /// </summary>
        private static bool[] PinsEnabled(System.Collections.Generic.IEnumerable<Pin> pins)
        {
            bool[] enabled = new bool[SMUConstants.NUM_DIO_PINS];
            foreach (Pin pin in pins)
            {
                // Pin numbers are shifted by FIRST_DIO_PIN_NUMBER to find the array index, so pin
                // 2 goes to index 0 and pin 6 to index 4. A pin that appears twice keeps the state
                // of its last entry.
                enabled[pin.Number - SMUConstants.FIRST_DIO_PIN_NUMBER] = pin.State != PinState.Ignore;
            }
            return enabled;
        }

        /// <summary>
        /// One output level per pin 2 to 6; pins not listed or ignored stay unchanged.
        /// </summary>
        private static DIO_OUTPUT_SEQ[] PinLevels(System.Collections.Generic.IEnumerable<Pin> pins)
        {
            DIO_OUTPUT_SEQ[] levels = new DIO_OUTPUT_SEQ[SMUConstants.NUM_DIO_PINS];
            foreach (Pin pin in pins)
            {
                // Any state other than Low or High, Ignore included, is stored as IGNORE.
                levels[pin.Number - SMUConstants.FIRST_DIO_PIN_NUMBER] = pin.State switch
                {
                    PinState.Low => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_LOW,
                    PinState.High => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_HIGH,
                    _ => DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_IGNORE,
                };
            }
            return levels;
        }

        /// <summary>
        /// The level unit follows the measured quantity; voltage and any other type map to volts.
        /// </summary>
        private static ITEM_COND_LEVEL_MEAS_UNIT LevelUnit(MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.Current: return ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_AMPS;
                case MeasurementType.Power: return ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_WATTS;
                case MeasurementType.Resistance: return ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_OHMS;
                default: return ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_VOLTS;
            }
        }

        private static SEQUENCE_STEP NewStep()
        {
            // The array lengths come from the SMUConstants sizes, and WriteStep writes one byte
            // per element, so these sizes fix the size of each slot in the image.
            SEQUENCE_STEP step = new SEQUENCE_STEP()
            {
                item_opt_seq_type = new OPT_ITEM_SEQ_TYPE[SMUConstants.NUMBER_OPTIONAL_ITEMS_PER_STEP],
                item_opt_ext_trigger_DIO_enb = new bool[SMUConstants.NUM_DIO_PINS],
                item_opt_dio_output_lvl_mask = new DIO_OUTPUT_SEQ[SMUConstants.NUM_DIO_PINS],
                item_condition = new ITEM_CONDITION[SMUConstants.MAX_TOTAL_CONDITIONAL_ITEMS_PER_STEP],
                step_info = new byte[SMUConstants.STEP_INFO_CHAR_SIZE],
            };
            // Each condition gets its own nested arrays, because WriteStep iterates over them and
            // needs them to exist before it writes.
            for (int i = 0; i < step.item_condition.Length; i++)
            {
                step.item_condition[i] = NewCondition();
            }
            return step;
        }

        private static ITEM_CONDITION NewCondition()
        {
            ITEM_CONDITION condition = new ITEM_CONDITION();
            condition.item_cond_external_input.item_cond_external_input_pin_enb = new bool[SMUConstants.NUM_DIO_PINS];
            condition.item_conditional_action.dio_output_cond_action_mask = new DIO_OUTPUT_SEQ[SMUConstants.NUM_DIO_PINS];
            return condition;
        }

        /// <summary>
        /// One step in the field order of LoadSeqenceV9.
        /// </summary>
        private static void WriteStep(BinaryWriter writer, SEQUENCE_STEP step)
        {
            // Every option slot is written as one byte, used or not.
            foreach (OPT_ITEM_SEQ_TYPE type in step.item_opt_seq_type)
            {
                writer.Write((byte)type);
            }
            foreach (bool enabled in step.item_opt_ext_trigger_DIO_enb)
            {
                // Each boolean is written as a single byte, 1 or 0.
                writer.Write((byte)(enabled ? 1 : 0));
            }
            writer.Write(step.item_delay_val);
            writer.Write((byte)step.item_delay_unit);
            foreach (DIO_OUTPUT_SEQ level in step.item_opt_dio_output_lvl_mask)
            {
                writer.Write((byte)level);
            }
            // The setup is serialised by ModeFileBuilder inside the step block, between the DIO
            // output levels and the conditions.
            writer.Write(ModeFileBuilder.BuildSetupArray(step.setup_file));
            foreach (ITEM_CONDITION condition in step.item_condition)
            {
                writer.Write((byte)condition.cond_item_type);
                writer.Write((byte)condition.item_cond_level_meas.item_cond_level_meas_dir);
                writer.Write((byte)condition.item_cond_level_meas.item_cond_level_meas_unit);
                ModeFileBuilder.WriteLevel(writer, condition.item_cond_level_meas.item_cond_first_lvl_meas);
                ModeFileBuilder.WriteLevel(writer, condition.item_cond_level_meas.item_cond_second_lvl_meas);
                writer.Write((byte)condition.item_cond_external_input.item_cond_external_input_type);
                foreach (bool enabled in condition.item_cond_external_input.item_cond_external_input_pin_enb)
                {
                    writer.Write((byte)(enabled ? 1 : 0));
                }
                writer.Write(condition.item_cond_timeout.item_cond_timeout_val);
                writer.Write((byte)condition.item_cond_timeout.item_cond_timeout_unit);
                writer.Write((byte)condition.item_conditional_action.item_conditional_action_type);
                // BuildCondition never sets the step type, so it is written with its default
                // value.
                writer.Write((byte)condition.item_conditional_action.item_conditional_action_step_type);
                writer.Write(condition.item_conditional_action.step_no);
                foreach (DIO_OUTPUT_SEQ level in condition.item_conditional_action.dio_output_cond_action_mask)
                {
                    writer.Write((byte)level);
                }
            }
            writer.Write((byte)(step.dio_initialised ? 1 : 0));
            writer.Write(step.repeat_enabled);
            writer.Write(step.repeat_step_times);
            writer.Write(ModeFileBuilder.Fixed(step.step_info, SMUConstants.STEP_INFO_CHAR_SIZE));
            // next_step is a byte, either a 1-based slot number, END_STEP or EMPTY_STEP, and it
            // links the slots into the order the steps run.
            writer.Write(step.next_step);
            writer.Write((byte)(step.start_step ? 1 : 0));
        }
    }
}
