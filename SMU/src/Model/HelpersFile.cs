using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Instrument;
using SMU.Model.Sequence;
using SMU.ViewModel;

namespace SMU.Model
{
    /// <summary>
    /// Saving and loading setups (.stp) and sequences (.seq), in binary or as XML (.xml), with the
    /// lists they use as LIST&lt;n&gt;.CSV files in a folder beside them; and the values written
    /// to data files.
    /// </summary>
    public static partial class Helpers
    {
        /// <summary>
        /// Loads a setup or sequence file; .seq is a sequence, an .xml file is whichever structure
        /// it holds, anything else a setup. Null when the file is refused (checksum, header or
        /// version).
        /// </summary>
        public static IManualSetupViewModel LoadFile(string filename, GenericInstrument settings)
        {
            List<LIST> lists = ListGroup.ReadFromCSV(filename);
            string extension = Path.GetExtension(filename).ToUpperInvariant();
            bool sequence = extension == ".SEQ";
            byte[] data;
            if (extension == ".XML")
            {
                using (XmlReader reader = XmlReader.Create(filename))
                {
                    XmlSerializer sequenceSerializer = new XmlSerializer(typeof(STORED_SEQ_LIST));
                    sequence = sequenceSerializer.CanDeserialize(reader);
                    if (sequence)
                    {
                        data = SequenceFileBuilder.BuildSequenceArray((STORED_SEQ_LIST)sequenceSerializer.Deserialize(reader));
                    }
                    else
                    {
                        data = ModeFileBuilder.BuildSetupArray((SETUP_FILE_LIST)new XmlSerializer(typeof(SETUP_FILE_LIST)).Deserialize(reader));
                    }
                }
            }
            else
            {
                data = File.ReadAllBytes(filename);
            }

            if (sequence)
            {
                return SequenceFileLoader.LoadFile(data, lists, true, 1, settings);
            }
            return ModeFileLoader.LoadFile(data, lists, true, 1, settings, false);
        }

        /// <summary>
        /// Saves the mode or sequence as XML when the name ends in .xml, else as its binary image,
        /// and writes the lists it uses beside it.
        /// </summary>
        public static void SaveFile(IManualSetupViewModel mode, string filename)
        {
            bool sequence = mode.ModeInterface is Sequence.Sequence;
            ListGroup lists = new ListGroup(sequence);
            if (Path.GetExtension(filename).ToUpperInvariant() == ".XML")
            {
                if (sequence)
                {
                    FileControl.SaveDataXml(filename, SequenceFileBuilder.BuildSequence((Sequence.Sequence)mode.ModeInterface, ref lists));
                }
                else
                {
                    FileControl.SaveDataXml(filename, ModeFileBuilder.BuildSetup(mode.ModeInterface, ref lists));
                }
            }
            else
            {
                File.WriteAllBytes(filename, mode.GetBinary(ref lists, ref sequence));
            }
            lists.WriteToCSV(filename);
        }

        /// <summary>
        /// A setup image read from the instrument, in its view model; null when it cannot be read.
        /// </summary>
        public static IManualSetupViewModel LoadModeBinary(byte[] data, List<LIST> lists, int packing, GenericInstrument settings)
        {
            return ModeFileLoader.LoadFile(data, lists, false, packing, settings, false);
        }

        /// <summary>
        /// A sequence image read from the instrument, in its view model; null when it cannot be
        /// read.
        /// </summary>
        public static IManualSetupViewModel LoadSequenceBinary(byte[] data, List<LIST> lists, int packing, GenericInstrument settings)
        {
            return SequenceFileLoader.LoadFile(data, lists, false, packing, settings);
        }

        /// <summary>
        /// A value as written to a data file: with a comma separator in the invariant culture (the
        /// readers parse comma files that way), otherwise in the current culture.
        /// </summary>
        public static string FileString(double value, string separator)
        {
            return value.ToString(separator == "," ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The object as XML text, as XmlSerializer writes it.
        /// </summary>
        public static string SerializeObject(object data)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(data.GetType()).Serialize(writer, data);
                return writer.ToString();
            }
        }
    }
}
