/*
 * Describes one saved setup entry: a version and compatible model, then a 12-byte file name and
 * three pad bytes. Next come the saved mode configuration with its mode byte and list name, DIO
 * settings, location and status bytes, and a checksum.
 */
using SMU.Model.Sequence;
using System;
using System.Runtime.InteropServices;

namespace SMU.Model
{
    public struct SAVED_CONFIG
    {
        public MODE_CONFIG config;
        public byte mode;
        public string list_name;
    }

    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SETUP_FILE_LIST
    {
        public byte version;
        public MODEL_FLAG compatible_model;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] file_name;
        /// <summary>
        /// With Pack 1, no padding is inserted between these fields, so pad_1 supplies three
        /// explicit bytes after file_name.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] pad_1;
        public SAVED_CONFIG saved_config;
        public DIO_GENERAL_CONFIG dio_general_config;
        public byte setup_location;
        public byte corrupted;
        public byte stored;
        public int checksum;
    }
}
