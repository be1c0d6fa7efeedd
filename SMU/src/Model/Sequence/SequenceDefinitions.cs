using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SMU.Model.Sequence
{
    /// <summary>
    /// Available sequence options
    /// </summary>
    public enum OPT_ITEM_SEQ_TYPE
    {
        /// <summary>
        /// Zero means no option is set for this slot, which is the default value of an unfilled
        /// array element.
        /// </summary>
        OPT_ITEM_SEQ_NONE = 0,

        /// <summary>
        /// The order from here to OPT_ITEM_SEQ_TOTAL_TYPES fixes the numeric codes stored per slot.
        /// Inserting or reordering members shifts every stored value.
        /// </summary>
        OPT_ITEM_SEQ_TRIGGER_CMD,       // wait cmd input trigger
        OPT_ITEM_SEQ_TRIGGER_DIO,       // wait for dio trigger
        OPT_ITEM_SEQ_DELAY,             // delay in seq
        OPT_ITEM_SEQ_DIO_OUTPUT,        // output dio

        /// <summary>
        /// Count sentinel for the real options, not a selectable option. It can serve as a loop
        /// bound or validity check.
        /// </summary>
        OPT_ITEM_SEQ_TOTAL_TYPES,
    }

    /// <summary>
    /// Available sequence file locations
    /// </summary>
    public enum SEQUENCE_FILE_LOCATION
    {
        SEQUENCE_FILE_SD = 0,           // sequence is on SD
        SEQUENCE_FILE_USB = 1,          // sequence is on USB

    }

    /// <summary>
    /// Sequence element -> storage in memory
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SEQUENCE_STEP
    {
        // option settings
        public OPT_ITEM_SEQ_TYPE[] item_opt_seq_type;                                   // csv = dev_rng_cycle_opt_seq[i] + mask

        /// <summary>
        /// One enable flag per DIO pin. It only has meaning when the matching slot type is
        /// OPT_ITEM_SEQ_TRIGGER_DIO.
        /// </summary>
        public bool[] item_opt_ext_trigger_DIO_enb;                                     // csv = (dev_rng_cycle_opt_ext_trigger_DIO_enb[i] - 1), only used if  item_opt_seq_type[i] = OPT_SEQ_TRIGGER_DIO
        public UInt32 item_delay_val;                                                   // csv = dev_rng_cycle_delay_seq[i], only used if item_opt_seq_type[i] = OPT_ITEM_SEQ_DELAY
        /// <summary>
        /// The delay value is read together with this unit. A value of 5 means different times
        /// depending on the unit.
        /// </summary>
        public MEAS_DELAY_UNITS item_delay_unit;                                        // csv = last 2 chars +1 of csv string, only used if item_opt_seq_type[i] = OPT_ITEM_SEQ_DELAY

        /// <summary>
        /// One entry per DIO pin. DIO_OUTPUT_SEQ_IGNORE leaves that pin unchanged when the output
        /// step runs.
        /// </summary>
        public DIO_OUTPUT_SEQ[] item_opt_dio_output_lvl_mask;                           // dio output status, only used if item_opt_seq_type[i] = OPT_ITEM_SEQ_DIO_OUTPUT

        // setup file name list
        public SETUP_FILE_LIST setup_file;

        // cycle condition
        public ITEM_CONDITION[] item_condition;

        /// <summary>
        /// Sequential layout with Pack = 1 fixes the field order. Reordering, adding or removing
        /// fields changes the packed layout of a step.
        /// </summary>
        public bool dio_initialised;

        // DO CYCLE config - step repeat
        public byte repeat_enabled;
        /// <summary>
        /// Only meaningful while repeat_enabled is nonzero. Being a byte, it holds 0 to 255.
        /// </summary>
        public byte repeat_step_times;

        // next step info
        public byte[] step_info;
        /// <summary>
        /// As a byte, this limits step numbers to 0 to 255. The same limit applies to
        /// ITEM_CONDITIONAL_ACTION.step_no.
        /// </summary>
        public byte next_step;
        public bool start_step;
    }

    /// <summary>
    /// Available Conditional Actions
    /// </summary>
    public enum ITEM_CONDITIONAL_ACTION_TYPE
    {
        /// <summary>
        /// The numeric values are stored per condition. New action types belong before
        /// TOTAL_CONDITIONAL_ACTION_ITEMS, which is a count rather than an action.
        /// </summary>
        CONDITIONAL_ACTION_NO_ACTION = 0,           //wait until condition is met. If timeout is enabled, the cycle will continue after timeout, otherwise the cycle will be stalled
        CONDITIONAL_ACTION_STOP,                    //Stop cycle
        CONDITIONAL_ACTION_STEP,                    //Move to another step. Step to move to is defined in item_conditional_action_step_type
        CONDITIONAL_ACTION_DIO_OUTPUT,              //Control DIO outputs. DIO output level is defined in dio_output_cond_action_mask

        /// <summary>
        /// Count sentinel only. It must stay last, and its value equals the number of real actions.
        /// </summary>
        TOTAL_CONDITIONAL_ACTION_ITEMS,
    }

    /// <summary>
    /// Available Condition Level Types
    /// </summary>
    public enum ITEM_COND_LEVEL_MEAS_DIR
    {
        /// <summary>
        /// The explicit values fix the stored codes. Only the two range directions also read
        /// item_cond_second_lvl_meas.
        /// </summary>
        ITEM_COND_LEVEL_MEAS_DIR_LESS_EQ = 0,                  //value <= level, level parameter takes value in variable item_cond_first_lvl_meas item_cond_first_lvl_meas.val
        ITEM_COND_LEVEL_MEAS_DIR_EQ_MORE = 1,					//value >= level, level parameter takes value in variable item_cond_first_lvl_meas item_cond_first_lvl_meas.val
        ITEM_COND_LEVEL_MEAS_DIR_RANGE = 2,					//value is within the range of level, -ve range levels parameter takes values item_cond_first_lvl_meas.val & item_cond_second_lvl_meas.val
        ITEM_COND_LEVEL_MEAS_DIR_EXCLUSIVE_RANGE = 3,    // value is outside of range lvl, -ve range levels parameter takes values item_cond_first_lvl_meas.val and item_cond_second_lvl_meas.val
        /// <summary>
        /// Count sentinel, not a selectable direction. It must stay equal to the number of
        /// directions above it.
        /// </summary>
        ITEM_COND_LEVEL_MEAS_DIR_NUM_DIRECCTIONS = 4,
    }

    /// <summary>
    /// Available Condition Level Unit Types
    /// </summary>
    public enum ITEM_COND_LEVEL_MEAS_UNIT
    {
        /// <summary>
        /// The unit decides how both condition levels are read. For example, a level of 2 means 2 V
        /// in volts and 2 A in amps.
        /// </summary>
        ITEM_COND_LEVEL_MEAS_VOLTS = 0,                        // Volts
        ITEM_COND_LEVEL_MEAS_AMPS = 1,                        // Amps
        ITEM_COND_LEVEL_MEAS_WATTS = 2,                        // Watts
        ITEM_COND_LEVEL_MEAS_OHMS = 3,                        //ohms
        /// <summary>
        /// Count sentinel for units, not a usable unit.
        /// </summary>
        ITEM_COND_LEVEL_MEAS_DIR_NUM_UNITS = 4,
    }

    /// <summary>
    /// Available Condition Triggers
    /// </summary>
    public enum ITEM_COND_EXTERNAL_INPUT_TYPE
    {
        /// <summary>
        /// With the CMD input, the pin enable array in ITEM_COND_EXTERNAL_INPUT is not what the
        /// condition waits on.
        /// </summary>
        ITEM_COND_EXTERNAL_INPUT_CMD = 0,										// command trigger
        ITEM_COND_EXTERNAL_INPUT_DIO = 1,										// DIO trigger
    }

    /// <summary>
    /// Available Conditional Action Step Types
    /// </summary>
    public enum ITEM_CONDITIONAL_ACTION_STEP_TYPE
    {
        /// <summary>
        /// The STEP_NUMBER type reads step_no, while STEP_NEXT ignores it.
        /// </summary>
        ITEM_CONDITIONAL_ACTION_STEP_NUMBER,        //move to item_conditional_action.step_no
        ITEM_CONDITIONAL_ACTION_STEP_NEXT,          //move to next step
        ITEM_CONDITIONAL_ACTION_STEP_TOTAL_TYPES
    };

    /// <summary>
    /// Level measurement condition
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ITEM_COND_LEVEL_MEAS
    {
        public ITEM_COND_LEVEL_MEAS_DIR item_cond_level_meas_dir;          // level direction
        public ITEM_COND_LEVEL_MEAS_UNIT item_cond_level_meas_unit;        // level unit
        public LEVEL item_cond_first_lvl_meas;                             // first level
        /// <summary>
        /// Only read for the RANGE and EXCLUSIVE_RANGE directions, where the two levels bound the
        /// window.
        /// </summary>
        public LEVEL item_cond_second_lvl_meas;                            // second level, only used for ranges
    }

    /// <summary>
    /// External input condition
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ITEM_COND_EXTERNAL_INPUT
    {
        public ITEM_COND_EXTERNAL_INPUT_TYPE item_cond_external_input_type;    // command or DIO input
        /// <summary>
        /// One flag per DIO input pin, used only when the input type is DIO.
        /// </summary>
        public bool[] item_cond_external_input_pin_enb;                        // enabled input pins
    }

    /// <summary>
    /// Timeout condition
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ITEM_COND_TIMEOUT
    {
        /// <summary>
        /// Read together with item_cond_timeout_unit. Per the NO_ACTION rule, without a timeout a
        /// stalled cycle never continues.
        /// </summary>
        public uint item_cond_timeout_val;                         // timeout value
        public MEAS_DELAY_UNITS item_cond_timeout_unit;            // timeout unit
    }

    /// <summary>
    /// Action when a condition is met
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ITEM_CONDITIONAL_ACTION
    {
        public ITEM_CONDITIONAL_ACTION_TYPE item_conditional_action_type;              // action type
        public ITEM_CONDITIONAL_ACTION_STEP_TYPE item_conditional_action_step_type;    // step to move to
        /// <summary>
        /// Only used when the action is CONDITIONAL_ACTION_STEP with the STEP_NUMBER step type.
        /// </summary>
        public byte step_no;                                                           // step number
        /// <summary>
        /// Only used when the action type is CONDITIONAL_ACTION_DIO_OUTPUT. The ignore value leaves
        /// that pin unchanged.
        /// </summary>
        public DIO_OUTPUT_SEQ[] dio_output_cond_action_mask;                           // dio output levels
    }

    /// <summary>
    /// Per condition -> one condition
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]

    public struct ITEM_CONDITION
    {
        // cycle condition
        public COND_ITEM_TYPE cond_item_type;

        // cycle condition info
        public ITEM_COND_LEVEL_MEAS item_cond_level_meas;            // level measurement
        /// <summary>
        /// Every condition carries all of these sub-structures, but cond_item_type decides which
        /// one is read.
        /// </summary>
        public ITEM_COND_EXTERNAL_INPUT item_cond_external_input; // command/trigger input trigger
        public ITEM_COND_TIMEOUT item_cond_timeout;// timeout condition. Applicable to all conditionas
        public ITEM_CONDITIONAL_ACTION item_conditional_action; //action when condition is met		

    }
    /// <summary>
    /// Available pin states to configure manually
    /// </summary>
    public enum PinStatus
    {
        /// <summary>
        /// The explicit values fix the stored codes, so do not renumber them.
        /// </summary>
        Disable = 0,
        Input = 1,
        Output = 2
    }

    /// <summary>
    ///  Available pin states when configured as inputs
    /// </summary>
    public enum PinState
    {
        /// <summary>
        /// Ignore (0) is the default value, so unset pins are ignored.
        /// </summary>
        Ignore = 0,
        Low = 1,
        High = 2,
        Enabled = 3
    }

    /// <summary>
    /// The values that can be written to or read from the trigger line as voltage levels.
    /// </summary>
    public enum DIO_LEVEL
    {
        /// <summary>
        /// These are raw line levels. The sequence enums DIO_OUTPUT_SEQ and PinState instead use 1
        /// for low and 2 for high, leaving 0 for ignore.
        /// </summary>
        DIO_LOW = 0,
        DIO_HIGH = 1,
    }

    /// <summary>
    /// The DIO output levels used in a sequence
    /// </summary>
    public enum DIO_OUTPUT_SEQ
    {
        /// <summary>
        /// Ignore is 0, so a newly allocated mask array changes no pins.
        /// </summary>
        DIO_OUTPUT_SEQ_IGNORE = 0,
        DIO_OUTPUT_SEQ_LOW = 1,
        DIO_OUTPUT_SEQ_HIGH = 2,
    }

    /// <summary>
    /// Structure to hold the pin configuration for the External I/O
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DIO_PIN_CONFIG
    {
        /// <summary>
        /// This struct holds a single field per pin, and the array position identifies the pin.
        /// </summary>
        public DIO_DIRECTION dio_direction;                        // dio direction
    }

    /// <summary>
    /// Structure holding the DIO config
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DIO_GENERAL_CONFIG
    {
        // pin structure
        public DIO_PIN_CONFIG[] dio_pin_config;                        // dio pin configuration
        /// <summary>
        /// A single action shared by all pins, not one per pin.
        /// </summary>
        public DIO_ACTION dio_action;                        // action on trigger type
    }

    /// <summary>
    /// Structure holding the state of stored sequences
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STORED_SEQ_LIST
    {
        /// <summary>
        /// Together with compatible_model and mode, this identifies which files can be loaded on
        /// which device.
        /// </summary>
        public byte version;
        public MODEL_FLAG compatible_model;
        public CHNL_MODE mode;
        public byte[] file_name;
        /// <summary>
        /// Padding that keeps the following fields at their fixed packed offsets. Removing it
        /// shifts every field after it.
        /// </summary>
        public Byte[] pad_1;
        /// <summary>
        /// The value follows SEQUENCE_FILE_LOCATION, where 0 is SD and 1 is USB. It is kept as a
        /// byte so the packed width stays at one byte.
        /// </summary>
        public byte sequence_file_location;                                 // USB or SD
        public SEQUENCE_STEP[] sequence_step;
        public DIO_GENERAL_CONFIG sequence_dio_config;                      // dio configuration
        // item file status
        public byte corrupted;                                              // 0 - ok not corrupted , 1 - corrupted file			
        /// <summary>
        /// 0 means the sequence is not stored in NVS, and 1 means it is stored.
        /// </summary>
        public byte stored;                                                 // 0 - not stored in NVS , 1 - stored
        public int checksum;
    }

}
