using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Instrument;
using SMU.ViewModel;
using SMU.ViewModel.Sequence;

namespace SMU.Model.Sequence
{
    /// <summary>
    /// Reads a sequence file or the sequence image from the instrument: the header, all step slots
    /// through the step reader of the file's version, the DIO configuration and the checksum. Then
    /// turns the stored steps into the sequence model.
    /// </summary>
    public static class SequenceFileLoader
    {
        private delegate SEQUENCE_STEP StepReader(BinaryReaderExtended binReader, ref string debug, bool firstStep, ref long max_bytes);

        /// <summary>
        /// Loads a sequence into its view model; null when the checksum or the header is wrong or
        /// the version is unknown.
        /// </summary>
        public static SequenceViewModel LoadFile(byte[] data, List<LIST> lists, bool checkChecksum, int packing, GenericInstrument settings)
        {
            STORED_SEQ_LIST seq = LoadBinaryIntoStructure(data, checkChecksum, packing);
            if (seq.file_name == null)
                return null;
            return new SequenceViewModel(LoadSequence(seq, lists, settings), settings, false);
        }

        /// <summary>
        /// As ModeFileLoader.LoadBinaryIntoStructure: a failed checksum (the XOR of all bytes but
        /// the last four, against the little-endian int32 in them) gives a default structure, whose
        /// null file_name marks the failure.
        /// </summary>
        public static STORED_SEQ_LIST LoadBinaryIntoStructure(byte[] data, bool checkChecksum, int packing)
        {
            if (checkChecksum)
            {
                int running_checksum = 0;
                for (int i = 0; i < data.Length - 4; i++)
                {
                    running_checksum ^= data[i];
                }
                if (running_checksum != BitConverter.ToInt32(data, data.Length - 4))
                {
                    return new STORED_SEQ_LIST();
                }
            }
            return LoadBinaryIntoStructure(new BinaryReaderExtended(new MemoryStream(data), packing));
        }

        /// <summary>
        /// Reads version, model, mode, file name, padding and location, then every step slot, the
        /// DIO configuration, the flags and the checksum. A header whose mode is not SEQUENCE, or an
        /// unknown version, gives the structure read so far with a null file_name; an unknown
        /// version also shows the error dialog unless ignoreError is set.
        /// </summary>
        public static STORED_SEQ_LIST LoadBinaryIntoStructure(BinaryReaderExtended binReader, bool ignoreError = false)
        {
            STORED_SEQ_LIST seq = new STORED_SEQ_LIST();
            seq.version = binReader.ReadByte();

            StepReader loadStep;
            Func<BinaryReaderExtended, DIO_GENERAL_CONFIG> loadDioConfig;
            switch (seq.version)
            {
                case 4:
                    loadStep = LoadSeqenceV4.LoadSequenceStep;
                    loadDioConfig = LoadSeqenceV4.LoadDioConfig;
                    break;
                case 6:
                    loadStep = LoadSeqenceV6.LoadSequenceStep;
                    loadDioConfig = LoadSeqenceV6.LoadDioConfig;
                    break;
                case 8:
                    loadStep = LoadSeqenceV8.LoadSequenceStep;
                    loadDioConfig = LoadSeqenceV8.LoadDioConfig;
                    break;
                case 9:
                case SMUConstants.SEQUENCE_FILE_VERSION:
                    // Version 11 keeps the V9 step layout.
                    loadStep = LoadSeqenceV9.LoadSequenceStep;
                    loadDioConfig = LoadSeqenceV9.LoadDioConfig;
                    break;
                default:
                    if (!ignoreError)
                    {
                        ShowVersionError(seq.version);
                    }
                    return seq;
            }

            seq.compatible_model = ModeFileLoader.ByteToModel(binReader.ReadByte());
            seq.mode = (CHNL_MODE)Enum.ToObject(typeof(CHNL_MODE), binReader.ReadByte());
            if (seq.mode != CHNL_MODE.SEQUENCE)
            {
                return seq;
            }
            byte[] file_name = binReader.ReadBytes(SMUConstants.FILENAME_LENGTH);
            seq.pad_1 = binReader.ReadBytes(SMUConstants.PAD_1_LENGTH);
            seq.sequence_file_location = binReader.ReadByte();

            string debug = "";
            long max_bytes = 0;
            seq.sequence_step = new SEQUENCE_STEP[SMUConstants.MAX_SEQUENCE_MODE_STEPS];
            for (int i = 0; i < seq.sequence_step.Length; i++)
            {
                seq.sequence_step[i] = loadStep(binReader, ref debug, i == 0, ref max_bytes);
            }
            seq.sequence_dio_config = loadDioConfig(binReader);
            seq.corrupted = binReader.ReadByte();
            seq.stored = binReader.ReadByte();
            seq.checksum = binReader.ReadInt32();
            seq.file_name = file_name;
            return seq;
        }

        /// <summary>
        /// The sequence model of the stored steps, up to the first unused slot. Each step's mode is
        /// loaded with the list its setup names.
        /// </summary>
        public static Sequence LoadSequence(STORED_SEQ_LIST seq, List<LIST> lists, GenericInstrument settings)
        {
            Sequence sequence = new Sequence(settings);
            sequence.DIOConfig = ModeFileLoader.BuildDIOConfig(seq.sequence_dio_config);
            string name = Encoding.Default.GetString(seq.file_name).Trim('\0');
            if (name.ToUpperInvariant().EndsWith(".SEQ"))
                name = name.Substring(0, name.Length - ".SEQ".Length);
            if (name != "")
                sequence.Description = name;

            SEQUENCE_STEP[] steps = seq.sequence_step.TakeWhile(s => s.next_step != SMUConstants.EMPTY_STEP).ToArray();
            for (int i = 0; i < steps.Length; i++)
            {
                sequence.Steps.Add(LoadStep(steps[i], i + 1, steps.Length, sequence.DIOConfig, lists, settings));
            }
            return sequence;
        }

        /// <summary>
        /// One stored step as step number of count: trigger, delay and DIO output levels from the
        /// option slots, then mode, conditions with their actions, repeat and description.
        /// </summary>
        private static SequenceStep LoadStep(SEQUENCE_STEP stored, int number, int count, DIOConfig dioConfig, List<LIST> lists, GenericInstrument settings)
        {
            SequenceStep step = new SequenceStep(number, dioConfig, settings);

            string listName = (stored.setup_file.saved_config.list_name ?? "").Trim('\0');
            List<double> values = new List<double>();
            foreach (LIST list in lists)
            {
                if (listName != "" && list.name == listName)
                {
                    values = list.values.Select(v => (double)v).ToList();
                    break;
                }
            }
            IManualSetupMode mode = ModeFileLoader.LoadSetup(stored.setup_file, values, listName, settings, true);
            if (mode != null)
            {
                step.Mode = mode;
            }

            foreach (OPT_ITEM_SEQ_TYPE option in stored.item_opt_seq_type)
            {
                switch (option)
                {
                    case OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_TRIGGER_CMD:
                        step.Trigger = new SequenceTriggerCommand();
                        break;
                    case OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_TRIGGER_DIO:
                        SequenceTriggerDIO trigger = new SequenceTriggerDIO(dioConfig);
                        SetEnabledPins(trigger.Pins, stored.item_opt_ext_trigger_DIO_enb, dioConfig.Action);
                        step.Trigger = trigger;
                        break;
                    case OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_DELAY:
                        step.Delay = new Delay(stored.item_delay_val, GetTimeUnit(stored.item_delay_unit), settings, true, false, true, true);
                        break;
                    case OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_DIO_OUTPUT:
                        SetPinLevels(step.DioSetup.Pins, stored.item_opt_dio_output_lvl_mask);
                        break;
                }
            }

            step.Cond1 = BuildCondition(stored.item_condition[0], step.Mode, dioConfig, settings);
            step.Cond2 = BuildCondition(stored.item_condition[1], step.Mode, dioConfig, settings);
            step.Cond3 = BuildCondition(stored.item_condition[2], step.Mode, dioConfig, settings);
            step.Action1 = BuildAction(stored.item_condition[0].item_conditional_action, number, count, dioConfig);
            step.Action2 = BuildAction(stored.item_condition[1].item_conditional_action, number, count, dioConfig);
            step.Action3 = BuildAction(stored.item_condition[2].item_conditional_action, number, count, dioConfig);
            step.Repeat = new Repeat(settings, stored.repeat_enabled != 0 ? stored.repeat_step_times : 0);

            // The default "Step N" text is not kept, so the step shows its own number again.
            string description = Encoding.Default.GetString(stored.step_info).Trim('\0');
            if (description != $"Step {number}")
            {
                step.Description = description;
            }
            return step;
        }

        /// <summary>
        /// A level condition takes the unit it measures and the mode's ranges; an external input
        /// is a command or the enabled DIO input pins; a timeout is read as seconds.
        /// </summary>
        private static ICondition BuildCondition(ITEM_CONDITION condition, IManualSetupMode mode, DIOConfig dioConfig, GenericInstrument settings)
        {
            switch (condition.cond_item_type)
            {
                case COND_ITEM_TYPE.COND_ITEM_TYPE_COND_LEVEL_MEAS:
                    ITEM_COND_LEVEL_MEAS level = condition.item_cond_level_meas;
                    IUnits units = level.item_cond_level_meas_unit switch
                    {
                        ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_AMPS => new Amp(),
                        ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_WATTS => new Watt(),
                        ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_OHMS => new Ohm(),
                        _ => new Volt(),
                    };
                    double level1 = ModeFileLoader.GetLevelNoMultiplier(units.Type, level.item_cond_first_lvl_meas);
                    double level2 = ModeFileLoader.GetLevelNoMultiplier(units.Type, level.item_cond_second_lvl_meas);
                    switch (level.item_cond_level_meas_dir)
                    {
                        case ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_LESS_EQ:
                            return new ConditionLevelLtEq(level1, mode.VoltageRange, mode.CurrentRange, units, settings);
                        case ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_EQ_MORE:
                            return new ConditionLevelGtEq(level1, mode.VoltageRange, mode.CurrentRange, units, settings);
                        case ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_RANGE:
                            return new ConditionLevelInclusiveRange(level1, level2, mode.VoltageRange, mode.CurrentRange, units, settings);
                        case ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_EXCLUSIVE_RANGE:
                            return new ConditionLevelExclusiveRange(level1, level2, mode.VoltageRange, mode.CurrentRange, units, settings);
                    }
                    break;
                case COND_ITEM_TYPE.COND_ITEM_TYPE_COND_EXTERNAL_INPUT:
                    if (condition.item_cond_external_input.item_cond_external_input_type == ITEM_COND_EXTERNAL_INPUT_TYPE.ITEM_COND_EXTERNAL_INPUT_DIO)
                    {
                        ConditionExternalInputDIO dio = new ConditionExternalInputDIO(dioConfig);
                        SetEnabledPins(dio.Pins, condition.item_cond_external_input.item_cond_external_input_pin_enb, dioConfig.Action);
                        return dio;
                    }
                    return new ConditionExternalInputCmd();
                case COND_ITEM_TYPE.COND_ITEM_TYPE_COND_TIMEOUT:
                    return new ConditionTimeout(condition.item_cond_timeout.item_cond_timeout_val * GetTimeUnit(condition.item_cond_timeout.item_cond_timeout_unit).Multiplier, settings);
            }
            return new ConditionNone();
        }

        /// <summary>
        /// A jump to the next step is stored without a number, so it becomes a jump to number + 1.
        /// </summary>
        private static IAction BuildAction(ITEM_CONDITIONAL_ACTION action, int number, int count, DIOConfig dioConfig)
        {
            switch (action.item_conditional_action_type)
            {
                case ITEM_CONDITIONAL_ACTION_TYPE.CONDITIONAL_ACTION_STOP:
                    return new ActionStop();
                case ITEM_CONDITIONAL_ACTION_TYPE.CONDITIONAL_ACTION_STEP:
                    int target = action.item_conditional_action_step_type == ITEM_CONDITIONAL_ACTION_STEP_TYPE.ITEM_CONDITIONAL_ACTION_STEP_NEXT ? number + 1 : action.step_no;
                    return new ActionJumpToStep(target, count);
                case ITEM_CONDITIONAL_ACTION_TYPE.CONDITIONAL_ACTION_DIO_OUTPUT:
                    ActionDIO dio = new ActionDIO(dioConfig);
                    SetPinLevels(dio.Pins, action.dio_output_cond_action_mask);
                    return dio;
            }
            return new ActionNone();
        }

        /// <summary>
        /// Input pins whose flag is set wait for the active level of the DIO configuration (low
        /// when active low, else high), the others are ignored; flags are pin 2 first.
        /// </summary>
        private static void SetEnabledPins(IEnumerable<Pin> pins, bool[] enabled, DIO_ACTION action)
        {
            PinState active = action == DIO_ACTION.DIO_ACTIVE_LOW ? PinState.Low : PinState.High;
            foreach (Pin pin in pins)
            {
                pin.State = enabled[pin.Number - SMUConstants.FIRST_DIO_PIN_NUMBER] ? active : PinState.Ignore;
            }
        }

        /// <summary>
        /// Output pins take the stored low, high or ignore level, pin 2 first.
        /// </summary>
        private static void SetPinLevels(IEnumerable<Pin> pins, DIO_OUTPUT_SEQ[] levels)
        {
            foreach (Pin pin in pins)
            {
                pin.State = levels[pin.Number - SMUConstants.FIRST_DIO_PIN_NUMBER] switch
                {
                    DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_LOW => PinState.Low,
                    DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_HIGH => PinState.High,
                    _ => PinState.Ignore,
                };
            }
        }

        private static TimeUnit GetTimeUnit(MEAS_DELAY_UNITS unit)
        {
            switch (unit)
            {
                case MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_ms:
                    return new MilliSecond();
                case MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_us:
                    return new MicroSecond();
                default:
                    return new Second();
            }
        }

        /// <summary>
        /// Shown for a sequence version this program cannot read, as ModeFileLoader does for
        /// setups.
        /// </summary>
        private static void ShowVersionError(byte version)
        {
            SMUFileLoadErrorViewModel mfe = new SMUFileLoadErrorViewModel(string.Format("This file is not compatible with this version of {0}\r\nSequence File Version: {1}\r\nPlease install the latest version, available from the website.", SMUConstants.PROGRAM_NAME, version), "Error Loading File");
            mfe.OnCloseRequest = (sender) =>
            {
                sender.Close();
            };
            mfe.Show(MainWindowViewModel.Instance.Dialogs);
        }
    }
}
