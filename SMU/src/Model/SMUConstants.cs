using System;

namespace SMU.Model
{
    /// <summary>
    /// Application-wide constants, and don't pertain to any single class
    /// </summary>
    public static class SMUConstants
    {
        #region Constants

        //Note: The following constants are also defined in network_cmds.h of firmware

        
        public const int MAX_CHANNELS = 1;                              //! SMU units have only 1 channel. But other units may have 2 channels
        /// <summary>
        /// This allows two instruments, while each one has at most MAX_CHANNELS channels.
        /// </summary>
        public const int MAX_INST = 2;

        public const int TIME_STEP = 500;                               //! Every 500ms, the ui updates
        public const string NOT_CONNECTED = "None";                     //! When no instrument is connected. Menu options to be listed instead.
        public const string PROGRAM_NAME = "Test Bridge SMU";           //! Name of the program
        /// <summary>
        /// The value is in milliseconds, so 15000 is 15 s.
        /// </summary>
        public const int LARGE_DATA_TIMEOUT = 15000;                    //! Arbitrary large number. Some mode change requests take very long. This timeout will put an upper limit to tolerable time required to change between steady states.
        public const int MAX_LIST_POINTS_LAN_CAN_TRANSMIT = 100000;     //! The maximum present amount of list data payload in a single ethernet frame.
        public const int LIST_NAME_LENGTH = 12;                         //! Each list is given a keyword
        public const int MAX_SEQUENCE_MODE_STEPS = 25;                  //! A sequence is limited to a maximum of 25 steps.
        /// <summary>
        /// END_STEP is one past MAX_SEQUENCE_MODE_STEPS (25 + 1). EMPTY_STEP and STEP_ERROR are
        /// sentinel markers and should be kept distinct from real step numbers 1 to 25.
        /// </summary>
        public const int END_STEP = 26;
        public const int EMPTY_STEP = 28;
        public const int STEP_ERROR = 255;

        public const int NUM_DIO_PINS = 5;                              //! Total number of digital pins
        public const int FIRST_DIO_PIN_NUMBER = 2;                      //! 1st pin starts from pin#2. (1st pin of DIO connector is ground)

        public const int NUMBER_OPTIONAL_ITEMS_PER_STEP = 3;            //! How many smu options are listed per step. (These options are further classified into "Constant Level", "Step Source", "List Step")
        public const int MAX_TOTAL_CONDITIONAL_ITEMS_PER_STEP = 3;

        public const int FILENAME_LENGTH = 15;                          //! Common value among setup and sequence files
        public const int PAD_1_LENGTH = 4;                              //! Some padding length
        public const int SETUP_FILE_VERSION = 7;                        //! Setup file-format version
        public const int CURR_SEQUENCE_ITERATION_NUMBER = 4;            //! How many loops in a sequence
        public const int SEQUENCE_FILE_VERSION = 11;                    //! Sequence file-format version
        public const int STEP_INFO_CHAR_SIZE = 26;                      //! How many characters to display for a step description in the combobox

        /// <summary>
        /// These duplicate MAX_SEQUENCE_MODE_STEPS, STEP_INFO_CHAR_SIZE and NUM_DIO_PINS, so keep
        /// each pair equal.
        /// </summary>
        public const int SequenceMaxSteps = 25;
        public const int SequenceMaxDescription = 26;
        public const int MaxDIOPins = 5;




        public const double OCPMax = 3.15;
        public const double OVPMax = 210.0;
        /// <summary>
        /// This equals OPPMax and LoadPowerLimit (26.25).
        /// </summary>
        public const double PowerLimit = 26.25; /* specifically for [source voltage] */
        public const double OPPMax = 26.25;

        public const double LoadCurrentLimit = 3.15;
        public const double LoadResistanceLimitMin = 0.1;
        /// <summary>
        /// The range in ohms is 0.1 to 250,000,000, which is 250 MΩ.
        /// </summary>
        public const double LoadResistanceLimitMax = 250000000.0;
        public const double LoadPowerLimit = 26.25; /* common power limit */

        public const int DataSetCountMax = 10;

        #endregion

        /// <summary>
        /// These are fixed absolute paths under ProgramData. They are settable static fields rather
        /// than constants.
        /// </summary>
        public static string DebugFile = @"C:\ProgramData\SydaNia\Test Bridge SMU\Logs\DebugLog.xml";
        public static string InstrumentTypes = @"C:\ProgramData\SydaNia\Test Bridge SMU\SydaNiaInstrumentControl.tbx";
        public static string TempFilesFile = @"C:\ProgramData\SydaNia\Test Bridge SMU\TempFiles.txt";

        private static bool? debug = null;

        /// <summary>
        /// The command line is read once, on first access, and then cached. The "/DEBUG" match
        /// ignores case. The array includes the executable path, which is harmless for this
        /// comparison.
        /// </summary>
        public static bool Debug
        {
            get
            {
                if (debug == null)
                {
                    debug = false;
                    string[] Param = Environment.GetCommandLineArgs();
                    if (Param.Length > 0)
                        foreach (string ParamEntry in Param)
                        {
                            if (ParamEntry.ToUpperInvariant() == "/DEBUG")
                            {
                                debug = true;
                            }
                        }
                }

                return debug.Value;
            }
        }
    }
}
