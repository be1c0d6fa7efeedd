/*
 * Checks that setup and sequence images, list files and packets come back through their loaders
 * unchanged. Setup images are built once at version 7, then cut back to older layouts by byte
 * offset and given a new checksum, so one structure tests how the loader reads each version and
 * what it fills in for fields that version lacks. A loader that refuses an image returns a
 * structure whose file_name is null, and the tests use that as the refusal signal. The list test
 * writes CSV files to a temporary directory and deletes it afterwards.
 */
using SMU.Model;
using SMU.Model.Sequence;
using Xunit;

namespace SMU.Tests
{
    /// <summary>
    /// Setup and sequence images, list files and packets. Turning the structures into modes and
    /// sequences builds mode models, which cannot run here (ManualSetupMode's Math setter names
    /// Application).
    /// </summary>
    public class FileFormatTests
    {
        /// <summary>
        /// Sets a value in each part that some older version drops: the model, a sorting UI level
        /// and the DIO block. The version test can then see each field vanish or survive.
        /// </summary>
        private static SETUP_FILE_LIST Setup()
        {
            SETUP_FILE_LIST s = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_LC);
            s.compatible_model = MODEL_FLAG.MODEL_SMU4001;
            s.file_name = System.Text.Encoding.ASCII.GetBytes("BIAS.STP");
            s.saved_config.config.level[0] = new LEVEL() { unit = 1, value = 2.5f };
            s.saved_config.config.sorting = new SORTING_CONF() { method = 1, prim_meas_tolerance_upper_band = 3.5f, prim_meas_tolerance_upper_ui = new LEVEL() { unit = 2, value = 7f } };
            s.saved_config.config.trigger_measurement_mode = 2;
            s.saved_config.list_name = "LIST0.CSV";
            s.dio_general_config.dio_pin_config[1].dio_direction = DIO_DIRECTION.DIO_INPUT;
            s.dio_general_config.dio_action = DIO_ACTION.DIO_ACTIVE_LOW;
            return s;
        }

        private static byte[] WithChecksum(List<byte> bytes)
        {
            // The XOR of bytes always fits in 0 to 255, so the four-byte trailer that follows
            // holds that value with three zero bytes, in the platform's byte order.
            int checksum = bytes.Aggregate(0, (x, b) => x ^ b);
            return bytes.Concat(BitConverter.GetBytes(checksum)).ToArray();
        }

        /// <summary>
        /// The version 7 image cut back to an older layout: v6 has no DIO block, v4 no model byte
        /// and no sorting UI levels, v3 a length prefix before the config and no off-state
        /// measurement byte.
        /// </summary>
        private static byte[] ToVersion(byte[] v7, byte version)
        {
            // Drops the old checksum trailer. All offsets below are v7 positions: cuts run from
            // the highest offset down, and the one-byte removal at index 1 comes last, so no
            // earlier cut shifts a later one.
            List<byte> b = v7.Take(v7.Length - 4).ToList();
            // Removes the six-byte DIO block. For example, a v6 image is 352 - 6 = 346 bytes, or
            // 350 with its new checksum.
            if (version < 7) b.RemoveRange(343, 6);
            if (version < 6)
            {
                b.RemoveRange(319, 10);
                b.RemoveRange(300, 10);
            }
            // For v3 the byte at 34 is removed before the insert at 21. The insert therefore
            // leaves that offset unmoved. The net length is 325 - 1 + 4 = 328 before the model
            // byte goes, 332 with the checksum.
            if (version == 3)
            {
                b.RemoveAt(34);
                b.InsertRange(21, BitConverter.GetBytes(292u));
            }
            // The model byte goes for every version below 6, so a v4 image is 346 - 20 - 1 + 4 =
            // 329 bytes.
            if (version < 6) b.RemoveAt(1);
            // The first byte holds the version number that the loader switches on.
            b[0] = version;
            return WithChecksum(b);
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(6)]
        [InlineData(7)]
        public void SetupOfEachVersionReadsIntoItsStructure(byte version)
        {
            byte[] v7 = ModeFileBuilder.BuildSetupArray(Setup());
            // 352 bytes of data plus the four-byte checksum trailer.
            Assert.Equal(356, v7.Length);

            SETUP_FILE_LIST read = ModeFileLoader.LoadBinaryIntoStructure(ToVersion(v7, version), true, 1);

            Assert.Equal(version, read.version);
            Assert.Equal("BIAS.STP", System.Text.Encoding.ASCII.GetString(read.file_name).Trim('\0'));
            Assert.Equal((byte)CHNL_MODE.CHNL_MODE_LC, read.saved_config.mode);
            Assert.Equal("LIST0.CSV", read.saved_config.list_name.Trim('\0'));
            Assert.Equal(2.5f, read.saved_config.config.level[0].value);
            Assert.Equal(1, read.saved_config.config.level[0].unit);
            Assert.Equal(2, read.saved_config.config.trigger_measurement_mode);
            Assert.Equal(3.5f, read.saved_config.config.sorting.prim_meas_tolerance_upper_band);
            // What a version does not store is left empty or at the default.
            Assert.Equal(version == 3 ? 0 : 1, read.saved_config.config.off_state_meas_sel);
            // A version without the sorting UI levels reads them as zero. A version without the
            // model byte falls back to MODEL_SMU4201, even though the image was built for
            // MODEL_SMU4001.
            Assert.Equal(version >= 6 ? 7f : 0f, read.saved_config.config.sorting.prim_meas_tolerance_upper_ui.value);
            Assert.Equal(version >= 6 ? MODEL_FLAG.MODEL_SMU4001 : MODEL_FLAG.MODEL_SMU4201, read.compatible_model);
            // Only version 7 carries the DIO block. Older images get the default pin direction and
            // active level.
            Assert.Equal(version == 7 ? DIO_DIRECTION.DIO_INPUT : DIO_DIRECTION.DIO_DISABLED, read.dio_general_config.dio_pin_config[1].dio_direction);
            Assert.Equal(version == 7 ? DIO_ACTION.DIO_ACTIVE_LOW : DIO_ACTION.DIO_ACTIVE_HIGH, read.dio_general_config.dio_action);
        }

        [Fact]
        public void BuiltSetupReadsBackToTheSameBytes()
        {
            byte[] bytes = ModeFileBuilder.BuildSetupArray(Setup());
            SETUP_FILE_LIST read = ModeFileLoader.LoadBinaryIntoStructure(bytes, true, 1);
            // Rebuilding the loaded structure must give identical bytes, so the loader neither
            // drops a field nor changes its value.
            Assert.Equal(bytes, ModeFileBuilder.BuildSetupArray(read));
            // The stored checksum covers every byte except the four-byte trailer itself.
            Assert.Equal(bytes.Take(352).Aggregate(0, (x, b) => x ^ b), read.checksum);
        }

        [Fact]
        public void WrongChecksumOrHeaderIsRefused()
        {
            byte[] setup = ModeFileBuilder.BuildSetupArray(Setup());
            // Flipping one bit in the body leaves the trailer stale, so the XOR no longer matches.
            setup[100] ^= 1;
            Assert.Null(ModeFileLoader.LoadBinaryIntoStructure(setup, true, 1).file_name);

            byte[] sequence = SequenceFileBuilder.BuildSequenceArray(SequenceWith(SequenceFileBuilder.GetEmptyStep()));
            byte[] badSum = (byte[])sequence.Clone();
            // Only the trailer is changed here, and the body stays valid.
            badSum[sequence.Length - 1] = 1;
            Assert.Null(SequenceFileLoader.LoadBinaryIntoStructure(badSum, true, 1).file_name);

            // A sequence image must say it holds a sequence.
            List<byte> notSequence = sequence.Take(sequence.Length - 4).ToList();
            // Byte 2 holds the mode. The image is given a fresh checksum, so the mode check is the
            // only thing that can refuse it.
            notSequence[2] = (byte)CHNL_MODE.CHNL_MODE_SV;
            Assert.Null(SequenceFileLoader.LoadBinaryIntoStructure(WithChecksum(notSequence), true, 1).file_name);
        }

        private static STORED_SEQ_LIST SequenceWith(SEQUENCE_STEP first)
        {
            // A sequence holds 25 step slots. All but the first stay empty, so the test can check
            // how unused slots read back.
            STORED_SEQ_LIST seq = new STORED_SEQ_LIST()
            {
                version = SMUConstants.SEQUENCE_FILE_VERSION,
                mode = CHNL_MODE.SEQUENCE,
                file_name = System.Text.Encoding.ASCII.GetBytes("SOAK.SEQ"),
                sequence_step = Enumerable.Range(0, 25).Select(i => SequenceFileBuilder.GetEmptyStep()).ToArray(),
                sequence_dio_config = ModeFileBuilder.GetDefaultDIO_GENERAL_CONFIG(),
            };
            seq.sequence_step[0] = first;
            // Sets a DIO pin away from its default so the sequence's own DIO block is shown to
            // round-trip.
            seq.sequence_dio_config.dio_pin_config[2].dio_direction = DIO_DIRECTION.DIO_OUTPUT;
            return seq;
        }

        [Fact]
        public void SequenceStepReadsBackIntoSequenceStep()
        {
            SEQUENCE_STEP step = SequenceFileBuilder.GetEmptyStep();
            step.item_opt_seq_type[0] = OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_TRIGGER_DIO;
            step.item_opt_seq_type[1] = OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_DELAY;
            step.item_opt_ext_trigger_DIO_enb[1] = true;
            step.item_delay_val = 1500;
            step.item_delay_unit = MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_ms;
            step.item_opt_dio_output_lvl_mask[2] = DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_HIGH;
            // Embeds a whole setup in the step. The later check on action_count (100) shows that
            // the nested setup's default values survive too.
            step.setup_file = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_SC, true);
            step.item_condition[1].cond_item_type = COND_ITEM_TYPE.COND_ITEM_TYPE_COND_LEVEL_MEAS;
            step.item_condition[1].item_cond_level_meas = new ITEM_COND_LEVEL_MEAS()
            {
                item_cond_level_meas_dir = ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_RANGE,
                item_cond_level_meas_unit = ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_AMPS,
                item_cond_first_lvl_meas = new LEVEL() { unit = 1, value = 1.5f },
                item_cond_second_lvl_meas = new LEVEL() { unit = 2, value = -20f },
            };
            step.item_condition[1].item_conditional_action.item_conditional_action_type = ITEM_CONDITIONAL_ACTION_TYPE.CONDITIONAL_ACTION_STEP;
            step.item_condition[1].item_conditional_action.step_no = 2;
            step.item_condition[2].cond_item_type = COND_ITEM_TYPE.COND_ITEM_TYPE_COND_TIMEOUT;
            step.item_condition[2].item_cond_timeout = new ITEM_COND_TIMEOUT() { item_cond_timeout_val = 250, item_cond_timeout_unit = MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_us };
            step.item_condition[2].item_conditional_action.dio_output_cond_action_mask[4] = DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_LOW;
            step.repeat_enabled = 1;
            step.repeat_step_times = 3;
            System.Text.Encoding.ASCII.GetBytes("Warm up").CopyTo(step.step_info, 0);
            step.next_step = SMUConstants.END_STEP;
            step.start_step = true;

            byte[] bytes = SequenceFileBuilder.BuildSequenceArray(SequenceWith(step));
            STORED_SEQ_LIST read = SequenceFileLoader.LoadBinaryIntoStructure(bytes, true, 1);

            SEQUENCE_STEP s = read.sequence_step[0];
            // The asserts show three optional-item slots and five external DIO trigger flags per
            // step. Slots left untouched read back as NONE and false.
            Assert.Equal(new[] { OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_TRIGGER_DIO, OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_DELAY, OPT_ITEM_SEQ_TYPE.OPT_ITEM_SEQ_NONE }, s.item_opt_seq_type);
            Assert.Equal(new[] { false, true, false, false, false }, s.item_opt_ext_trigger_DIO_enb);
            Assert.Equal(1500u, s.item_delay_val);
            Assert.Equal(MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_ms, s.item_delay_unit);
            Assert.Equal(DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_HIGH, s.item_opt_dio_output_lvl_mask[2]);
            Assert.Equal((byte)CHNL_MODE.CHNL_MODE_SC, s.setup_file.saved_config.mode);
            Assert.Equal(100u, s.setup_file.saved_config.config.action_count.value);
            Assert.Equal(COND_ITEM_TYPE.COND_ITEM_TYPE_NO_ITEM, s.item_condition[0].cond_item_type);
            ITEM_COND_LEVEL_MEAS level = s.item_condition[1].item_cond_level_meas;
            Assert.Equal(ITEM_COND_LEVEL_MEAS_DIR.ITEM_COND_LEVEL_MEAS_DIR_RANGE, level.item_cond_level_meas_dir);
            Assert.Equal(ITEM_COND_LEVEL_MEAS_UNIT.ITEM_COND_LEVEL_MEAS_AMPS, level.item_cond_level_meas_unit);
            Assert.Equal(-20f, level.item_cond_second_lvl_meas.value);
            Assert.Equal(2, level.item_cond_second_lvl_meas.unit);
            Assert.Equal(ITEM_CONDITIONAL_ACTION_TYPE.CONDITIONAL_ACTION_STEP, s.item_condition[1].item_conditional_action.item_conditional_action_type);
            Assert.Equal(2, s.item_condition[1].item_conditional_action.step_no);
            Assert.Equal(250u, s.item_condition[2].item_cond_timeout.item_cond_timeout_val);
            Assert.Equal(MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_us, s.item_condition[2].item_cond_timeout.item_cond_timeout_unit);
            Assert.Equal(DIO_OUTPUT_SEQ.DIO_OUTPUT_SEQ_LOW, s.item_condition[2].item_conditional_action.dio_output_cond_action_mask[4]);
            Assert.Equal(3, s.repeat_step_times);
            Assert.Equal("Warm up", System.Text.Encoding.ASCII.GetString(s.step_info).Trim('\0'));
            Assert.Equal(SMUConstants.END_STEP, s.next_step);
            Assert.True(s.start_step);
            // Unused slots follow, then the sequence's DIO configuration.
            Assert.Equal(SMUConstants.EMPTY_STEP, read.sequence_step[24].next_step);
            // The sequence DIO block is read after all 25 step slots, so a wrong step size would
            // break this check.
            Assert.Equal(DIO_DIRECTION.DIO_OUTPUT, read.sequence_dio_config.dio_pin_config[2].dio_direction);
            Assert.Equal("SOAK.SEQ", System.Text.Encoding.ASCII.GetString(read.file_name).Trim('\0'));
        }

        [Fact]
        public void ListsGoToCsvFilesAndPacketsAndComeBack()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                ListGroup lists = new ListGroup(true);
                // AddList names lists in order of first appearance.
                Assert.Equal("LIST1.CSV", lists.AddList(new float[] { 1.5f, -0.25f }));
                // Values identical to an existing list reuse its name instead of adding a third
                // list.
                Assert.Equal("LIST1.CSV", lists.AddList(new float[] { 1.5f, -0.25f }));
                Assert.Equal("LIST2.CSV", lists.AddList(new float[] { 3e-6f }));
                string seqFile = Path.Combine(dir, "RUN.seq");
                // The list files go into a folder named after the sequence file without its
                // extension ("RUN"), one CSV per list, as the path checked below shows.
                lists.WriteToCSV(seqFile);

                // Sorted by number so the asserts do not depend on the order in which the files
                // are read.
                List<LIST> read = ListGroup.ReadFromCSV(seqFile).OrderBy(l => l.number).ToList();
                Assert.Equal(new[] { 1, 2 }, read.Select(l => l.number));
                Assert.Equal(new[] { 1.5f, -0.25f }, read[0].values);
                Assert.Equal(3e-6f, read[1].values[0]);
                // The file on disk must match GetBytes byte for byte.
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "RUN", "LIST1.CSV")), lists.Items[0].GetBytes());
                // A setup with no list folder beside it yields an empty result rather than an
                // exception.
                Assert.Empty(ListGroup.ReadFromCSV(Path.Combine(dir, "NONE.stp")));

                PacketLoader.PACKET packet = new PacketLoader.PACKET() { version = 1, sequence = true, list_data = PacketBuilder.BuildListFile(lists) };
                packet.list_data_length_bytes = packet.list_data.Length;
                byte[] bytes = PacketBuilder.BuildPacketArray(packet);
                // The checked layout: the version byte, the sequence flag as 1, four zero bytes,
                // then at offset 6 the length of the list data.
                Assert.Equal(new byte[] { 1, 1, 0, 0, 0, 0 }, bytes.Take(6));
                Assert.Equal(packet.list_data.Length, BitConverter.ToInt32(bytes, 6));
                Assert.Equal(1, BitConverter.ToInt32(bytes, 10));
                // At offset 10 comes an int of 1, then at offset 14 the byte length of the first
                // list's file.
                Assert.Equal(lists.Items[0].GetBytes().Length, BitConverter.ToInt32(bytes, 14));
            }
            finally
            {
                // Deletes recursively because the write created a subfolder with files in it.
                Directory.Delete(dir, true);
            }
        }
    }
}
