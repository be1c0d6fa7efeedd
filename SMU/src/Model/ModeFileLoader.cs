/*
 * Turns a saved instrument setup image into an editable channel-mode object. Raw bytes can first
 * be checked against a trailing XOR checksum, then a version-specific layout is parsed into a
 * SETUP_FILE_LIST. The saved channel mode picks one of nine builders, and each one creates the
 * mode model for the given instrument and fills it through shared Build helpers. Those helpers map
 * stored codes and levels to range, shape, timing, math, sorting, protection and DIO objects.
 * LoadFile resolves a named list from a supplied collection and wraps the model in its view model,
 * while LoadSetup takes an already parsed structure and returns the bare model. The helpers keep
 * no state of their own, so the mode object being filled is the only shared state, and its ranges
 * and measurement types must be set before the shape, math and sorting that take them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Instrument;
using SMU.Model.Sequence;
using SMU.ViewModel;

namespace SMU.Model
{
    /// <summary>
    /// Has no fields and only static members; apart from the error dialog, which goes through the
    /// main window's dialog host, each member works on its arguments and on the objects it creates.
    /// </summary>
    public class ModeFileLoader
    {
        /// <summary>
        /// Convenience overload. The caller's packing value is replaced by 1 before forwarding, and
        /// an empty list collection is passed, so a setup that names a list still ends up with no
        /// list values.
        /// </summary>
        public static ManualSetupModeViewModel LoadFile(byte[] data, bool checkChecksum, int packing, GenericInstrument settings, bool sequence)
        {
            packing = 1;
            // Empty collection: the name lookup in the main overload finds nothing, and listValues
            // stays empty.
            List<Sequence.LIST> lists = new List<Sequence.LIST>();
            return LoadFile(data, lists, checkChecksum, packing, settings, sequence);
        }

        /// <summary>
        /// Returns null when no file name was read (the structure is left unfilled after a checksum
        /// mismatch) or when the stored mode matches none of the nine handled cases. Otherwise it
        /// returns the view model for that mode. lists is only searched here and is not modified.
        /// </summary>
        public static ManualSetupModeViewModel LoadFile(byte[] data, List<Sequence.LIST> lists, bool checkChecksum, int packing, GenericInstrument settings, bool sequence)
        {
            // Load into structure
            SETUP_FILE_LIST setup = LoadBinaryIntoStructure(data, checkChecksum, packing);

            // Stops the load with null when the parsed structure has no file name, so nothing
            // below has to deal with an unfilled structure.
            if (setup.file_name == null)
                return null;

            // Stays empty unless a list named in the setup is found in lists. The empty list is
            // still passed on to the builders, and from there to the list shape.
            List<double> listValues = new List<double>();

            // list_name is a fixed-size field padded with NUL characters, so it is trimmed before
            // the emptiness test and before comparing. A field that holds only NULs means no list
            // is referenced, and the search is skipped.
            if (setup.saved_config.list_name.Trim('\0') != "")
            {
                foreach (Sequence.LIST list in lists)
                {
                    // Exact, case-sensitive match against the trimmed name. The break below means
                    // the first matching list wins, so later lists with the same name are ignored.
                    if (list.name == setup.saved_config.list_name.Trim('\0'))
                    {
                        // Copies element by element into a new double array, converting each
                        // stored value to double, and then turns it into a List<double> for the
                        // shape builders.
                        double[] values = new double[list.values.Length];
                        for (int i = 0; i < list.values.Length; i++)
                        {
                            values[i] = list.values[i];
                        }

                        listValues = values.ToList();
                        // Stops at the first match; the remaining lists are not examined.
                        break;
                    }
                }
            }

            int version = setup.version;

            // file_name holds raw bytes. They are decoded with the platform default encoding, and
            // NULs are trimmed from both ends. For example, the 12 bytes of "PSU_TEST.STP"
            // followed by three NULs decode to "PSU_TEST.STP".
            var filename = System.Text.Encoding.Default.GetString(setup.file_name).Trim('\0');
            // Upper-casing first makes the suffix test case-insensitive, so ".stp" and ".Stp" are
            // removed as well. "PSU_TEST.STP" becomes "PSU_TEST", which ends up as the mode's
            // Description.
            if (filename.ToUpperInvariant().EndsWith(".STP"))
                filename = filename.Substring(0, filename.Length - ".STP".Length);

            // Enum.ToObject accepts any number, including values with no CHNL_MODE member. Such
            // values match no case and fall through to the null return below, without throwing.
            switch ((CHNL_MODE)Enum.ToObject(typeof(CHNL_MODE), setup.saved_config.mode))
            {
                case CHNL_MODE.CHNL_MODE_SV: 
                    // The source, load and resistance modes take the list values, the list name
                    // and the sequence flag because they build a source shape. The name passed
                    // here is the untrimmed list_name field, NUL padding included. The measure
                    // voltage and measure current cases take none of these three.
                    return LoadSourceVoltageViewModel(setup.saved_config, listValues, filename, version, setup.saved_config.list_name, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_SC: 
                    return LoadSourceCurrentViewModel(setup.saved_config, listValues, filename, version, setup.saved_config.list_name, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_LC: 
                    return LoadLoadCurrentViewModel(setup.saved_config, listValues, filename, version, setup.saved_config.list_name, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_LR: 
                    return LoadLoadResistanceViewModel(setup.saved_config, listValues, filename, version, setup.saved_config.list_name, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_LP: 
                    return LoadLoadPowerViewModel(setup.saved_config, listValues, filename, version, setup.saved_config.list_name, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_MV: 
                    // Measure voltage and measure current build no source shape, so no list
                    // values, list name or sequence flag are passed.
                    return LoadMeasureVoltageViewModel(setup.saved_config, filename, version, settings, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_MC: 
                    return LoadMeasureCurrentViewModel(setup.saved_config, filename, version, settings, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_MR: 
                    return LoadMeasureResistanceViewModel(setup.saved_config, listValues, filename, version, setup.saved_config.list_name, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_MHR: 
                    return LoadMeasureHighResistanceViewModel(setup.saved_config, listValues, filename, version, setup.saved_config.list_name, settings, sequence, setup.dio_general_config);
            }

            return null;
        }

        /// <summary>
        /// Same mode dispatch as LoadFile, but the caller supplies the parsed structure, the list
        /// values and the list name, and the bare model is returned without a view model. No
        /// checksum check, no list lookup and no null file_name test happen here, so
        /// setup.file_name must not be null or GetString throws.
        /// </summary>
        public static IManualSetupMode LoadSetup(SETUP_FILE_LIST setup, List<double> listValues, string listName, GenericInstrument settings, bool sequence)
        {
            int version = setup.version;

            // Same decoding and case-insensitive .STP removal as in LoadFile, so both entry points
            // produce the same Description.
            var filename = System.Text.Encoding.Default.GetString(setup.file_name).Trim('\0');
            if (filename.ToUpperInvariant().EndsWith(".STP"))
                filename = filename.Substring(0, filename.Length - ".STP".Length);

            // Unhandled mode codes fall through to the null return, as in LoadFile.
            switch ((CHNL_MODE)Enum.ToObject(typeof(CHNL_MODE), setup.saved_config.mode))
            {
                case CHNL_MODE.CHNL_MODE_SV:
                    return LoadSourceVoltage(setup.saved_config, listValues, filename, version, listName, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_SC:
                    return LoadSourceCurrent(setup.saved_config, listValues, filename, version, listName, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_LC:
                    return LoadLoadCurrent(setup.saved_config, listValues, filename, version, listName, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_LR:
                    return LoadLoadResistance(setup.saved_config, listValues, filename, version, listName, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_LP:
                    return LoadLoadPower(setup.saved_config, listValues, filename, version, listName, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_MV:
                    return LoadMeasureVoltage(setup.saved_config, filename, version, settings, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_MC:
                    return LoadMeasureCurrent(setup.saved_config, filename, version, settings, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_MR:
                    return LoadMeasureResistance(setup.saved_config, listValues, filename, version, listName, settings, sequence, setup.dio_general_config);
                case CHNL_MODE.CHNL_MODE_MHR:
                    return LoadMeasureHighResistance(setup.saved_config, listValues, filename, version, listName, settings, sequence, setup.dio_general_config);
            }

            return null;
        }

        /// <summary>
        /// Each of these view-model helpers only builds the model with the matching Load method and
        /// wraps it. All field mapping lives in those Load methods, so changes to the file layout
        /// belong there.
        /// </summary>
        private static SourceVoltageViewModel LoadSourceVoltageViewModel(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {            
            return new SourceVoltageViewModel(LoadSourceVoltage(saved_config, listValues, filename, version, listName, settings, sequence, dio_general_config));
        }

        private static SourceCurrentViewModel LoadSourceCurrentViewModel(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            return new SourceCurrentViewModel(LoadSourceCurrent(saved_config, listValues, filename, version, listName, settings, sequence, dio_general_config));
        }

        private static LoadCurrentViewModel LoadLoadCurrentViewModel(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            return new LoadCurrentViewModel(LoadLoadCurrent(saved_config, listValues, filename, version, listName, settings, sequence, dio_general_config));
        }

        private static LoadResistanceViewModel LoadLoadResistanceViewModel(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            return new LoadResistanceViewModel(LoadLoadResistance(saved_config, listValues, filename, version, listName, settings, sequence, dio_general_config));
        }

        private static LoadPowerViewModel LoadLoadPowerViewModel(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            return new LoadPowerViewModel(LoadLoadPower(saved_config, listValues, filename, version, listName, settings, sequence, dio_general_config));
        }

        private static MeasureVoltageViewModel LoadMeasureVoltageViewModel(SAVED_CONFIG saved_config, string filename, int version, GenericInstrument settings, DIO_GENERAL_CONFIG dio_general_config)
        {
            return new MeasureVoltageViewModel(LoadMeasureVoltage(saved_config, filename, version, settings, dio_general_config));
        }

        private static MeasureCurrentViewModel LoadMeasureCurrentViewModel(SAVED_CONFIG saved_config, string filename, int version, GenericInstrument settings, DIO_GENERAL_CONFIG dio_general_config)
        {
            return new MeasureCurrentViewModel(LoadMeasureCurrent(saved_config, filename, version, settings, dio_general_config));
        }

        private static MeasureResistanceViewModel LoadMeasureResistanceViewModel(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            return new MeasureResistanceViewModel(LoadMeasureResistance(saved_config, listValues, filename, version, listName, settings, sequence, dio_general_config));
        }

        private static MeasureHighResistanceViewModel LoadMeasureHighResistanceViewModel(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            return new MeasureHighResistanceViewModel(LoadMeasureHighResistance(saved_config, listValues, filename, version, listName, settings, sequence, dio_general_config));
        }

        /// <summary>
        /// Builds a voltage-sourcing setup. Shape levels are scaled as Voltage, and the Limit is
        /// the current ceiling max_Isrce, shown in amps. The order matters: the ranges are assigned
        /// before BuildShape, BuildMath and BuildSorting, which all take them, and the measurement
        /// types are assigned before Math and Sorting, which read them.
        /// </summary>
        private static SourceVoltage LoadSourceVoltage(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            IMultiplier saved_setup_multiplier = new MultiplierNone();
            MeasurementType measType = MeasurementType.Voltage;
            // The mode object is created for the given instrument. Its AllowedShapes, Mode,
            // AllowNegative, AllowZero, LimitPowerLimit, Delay, Limit and SlewRate members are
            // read or written below.
            SourceVoltage manualSetup = new SourceVoltage(settings);
            // Every builder starts with the DIO pins. Files older than VERSION_7 reach this point
            // with the default DIO block.
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            // The terminal code maps to a wiring object, and unknown codes give two-wire.
            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            // The auto minimum ranges are always filled from auto_idx through the manual index
            // tables, whether or not the range itself is set to auto.
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            // CurrentRange is auto or fixed depending on the special code, and an auto range is
            // tied to this mode's Mode value.
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            // Picks one instance from the mode's AllowedShapes and fills it. It returns null if
            // the stored shape code is unknown, in which case the SetPowerLimit call below throws
            // NullReferenceException.
            manualSetup.Shape = BuildShape(manualSetup.AllowedShapes, saved_config.config, measType, manualSetup.CurrentRange, manualSetup.VoltageRange, listValues, listName, manualSetup.Mode, manualSetup.AllowNegative, manualSetup.AllowZero, manualSetup.LimitPowerLimit, settings, sequence);
            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            // Both the selection byte and the off state itself are passed, because an open off
            // state overrides the measurement selection.
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            // Only the Value string of the Delay built from the file is copied into the Delay
            // object the mode already owns, so that object keeps its identity.
            manualSetup.Delay.Value = BuildDelay(saved_config.config.meas_delay, settings).Value;
            // Unknown measurement codes become Voltage; see GetMeasurementType.
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.SecondaryMeasurement = GetMeasurementType(saved_config.config.secondary_measurement);
            // The decoded file name without .STP becomes the setup's Description.
            manualSetup.Description = filename;
            // True only when the stored capacitive-load code is CLOAD_ON.
            manualSetup.HighReactance = BuildHighReactance(saved_config.config.limits.cload);
            // Scales max_Isrce to amps and appends "A". For example, if the unit code maps to
            // Milli and Milli.Value is 0.001, a stored 500 gives "0.5A". The number is formatted
            // with the current culture.
            manualSetup.Limit.Value = GetLevelNoMultiplier(MeasurementType.Current, saved_config.config.limits.max_Isrce) + "A";
            // Runs after Limit has been loaded. BuildShape above read LimitPowerLimit before Limit
            // was set, so the selected shape is given the current value again here.
            manualSetup.Shape.SetPowerLimit(manualSetup.LimitPowerLimit);
            // Uses PrimaryMeasurement, which must already be assigned, to choose which ref_val
            // entry the math reads.
            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.MeasurementControl = BuildMeasurementControl(saved_config.config.measurement_control);
            // OCP, OVP and OPP come from the same limits block used for Limit and HighReactance.
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            // Writes straight into the SlewRate object the mode already owns rather than replacing
            // it. The unit scaling uses the slew-rate unit, not measType.
            UpdateSlewRate(measType, manualSetup.SlewRate, saved_config.config.limits.max_slew_rate);
            // Sorting takes both measurement types and both ranges, so it must come after all of
            // them. The tolerance bands are taken from the file without unit scaling.
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.SecondaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup; 
        }

        /// <summary>
        /// Mirrors LoadSourceVoltage, except that shape levels are scaled as Current and the Limit
        /// is the voltage max_Vpos, shown in volts.
        /// </summary>
        private static SourceCurrent LoadSourceCurrent(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            IMultiplier saved_setup_multiplier = new MultiplierNone();
            MeasurementType measType = MeasurementType.Current;
            SourceCurrent manualSetup = new SourceCurrent(settings);
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            manualSetup.Shape = BuildShape(manualSetup.AllowedShapes, saved_config.config, measType, manualSetup.CurrentRange, manualSetup.VoltageRange, listValues, listName, manualSetup.Mode, manualSetup.AllowNegative, manualSetup.AllowZero, manualSetup.LimitPowerLimit, settings, sequence);
            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            manualSetup.Delay.Value = BuildDelay(saved_config.config.meas_delay, settings).Value;
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.SecondaryMeasurement = GetMeasurementType(saved_config.config.secondary_measurement);
            manualSetup.Description = filename;
            manualSetup.HighReactance = BuildHighReactance(saved_config.config.limits.cload);
            // The voltage limit comes from max_Vpos and uses the Voltage unit table, which has no
            // nano entry.
            manualSetup.Limit.Value = GetLevelNoMultiplier(MeasurementType.Voltage, saved_config.config.limits.max_Vpos) + "V";
            // Same re-application of LimitPowerLimit after Limit is set as in the voltage source.
            manualSetup.Shape.SetPowerLimit(manualSetup.LimitPowerLimit);
            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.MeasurementControl = BuildMeasurementControl(saved_config.config.measurement_control);
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            UpdateSlewRate(measType, manualSetup.SlewRate, saved_config.config.limits.max_slew_rate);
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.SecondaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup;
        }

        /// <summary>
        /// Load current mode. Shape levels are scaled as Current. Instead of a Limit it loads
        /// VDropout from Vdropout in volts, and SetPowerLimit is not called on the shape.
        /// </summary>
        private static LoadCurrent LoadLoadCurrent(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            IMultiplier saved_setup_multiplier = new MultiplierNone();
            MeasurementType measType = MeasurementType.Current;
            LoadCurrent manualSetup = new LoadCurrent(settings);
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            manualSetup.Shape = BuildShape(manualSetup.AllowedShapes, saved_config.config, measType, manualSetup.CurrentRange, manualSetup.VoltageRange, listValues, listName, manualSetup.Mode, manualSetup.AllowNegative, manualSetup.AllowZero, manualSetup.LimitPowerLimit, settings, sequence);
            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            manualSetup.Delay.Value = BuildDelay(saved_config.config.meas_delay, settings).Value;
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.SecondaryMeasurement = GetMeasurementType(saved_config.config.secondary_measurement);
            manualSetup.Description = filename;
            manualSetup.HighReactance = BuildHighReactance(saved_config.config.limits.cload);
            // The dropout voltage is scaled with the Voltage unit table, and "V" is appended to
            // the culture-formatted number.
            manualSetup.VDropout.Value = GetLevelNoMultiplier(MeasurementType.Voltage, saved_config.config.limits.Vdropout) + "V";
            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.MeasurementControl = BuildMeasurementControl(saved_config.config.measurement_control);
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            UpdateSlewRate(measType, manualSetup.SlewRate, saved_config.config.limits.max_slew_rate);
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.SecondaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup;
        }

        /// <summary>
        /// Load resistance mode. Shape levels are scaled as Resistance, so GetMultiplier's
        /// resistance table applies, where any unlisted unit code means Mega. It loads both
        /// VDropout and a current Limit.
        /// </summary>
        private static LoadResistance LoadLoadResistance(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            IMultiplier saved_setup_multiplier = new MultiplierNone();
            MeasurementType measType = MeasurementType.Resistance;
            LoadResistance manualSetup = new LoadResistance(settings);
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            manualSetup.Shape = BuildShape(manualSetup.AllowedShapes, saved_config.config, measType, manualSetup.CurrentRange, manualSetup.VoltageRange, listValues, listName, manualSetup.Mode, manualSetup.AllowNegative, manualSetup.AllowZero, manualSetup.LimitPowerLimit, settings, sequence);
            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            manualSetup.Delay.Value = BuildDelay(saved_config.config.meas_delay, settings).Value;
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.SecondaryMeasurement = GetMeasurementType(saved_config.config.secondary_measurement);
            manualSetup.Description = filename;
            manualSetup.HighReactance = BuildHighReactance(saved_config.config.limits.cload);
            manualSetup.VDropout.Value = GetLevelNoMultiplier(MeasurementType.Voltage, saved_config.config.limits.Vdropout) + "V";
            // The current limit is written first and replaced by "Disabled" only when
            // disable_Alimit is exactly 1. Any other value, 2 included, leaves the numeric limit
            // in place.
            manualSetup.Limit.Value = GetLevelNoMultiplier(MeasurementType.Current, saved_config.config.limits.Alimit) + "A";
            if (saved_config.config.limits.disable_Alimit == 1)
                manualSetup.Limit.Value = "Disabled";

            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.MeasurementControl = BuildMeasurementControl(saved_config.config.measurement_control);
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            UpdateSlewRate(measType, manualSetup.SlewRate, saved_config.config.limits.max_slew_rate);
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.SecondaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup;
        }

        /// <summary>
        /// Same as load resistance, with shape levels scaled as Power instead of Resistance, so the
        /// unit codes map to Milli, Micro, Nano or no multiplier.
        /// </summary>
        private static LoadPower LoadLoadPower(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            IMultiplier saved_setup_multiplier = new MultiplierNone();
            MeasurementType measType = MeasurementType.Power;
            LoadPower manualSetup = new LoadPower(settings);
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            manualSetup.Shape = BuildShape(manualSetup.AllowedShapes, saved_config.config, measType, manualSetup.CurrentRange, manualSetup.VoltageRange, listValues, listName, manualSetup.Mode, manualSetup.AllowNegative, manualSetup.AllowZero, manualSetup.LimitPowerLimit, settings, sequence);
            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            manualSetup.Delay.Value = BuildDelay(saved_config.config.meas_delay, settings).Value;
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.SecondaryMeasurement = GetMeasurementType(saved_config.config.secondary_measurement);
            manualSetup.Description = filename;
            manualSetup.HighReactance = BuildHighReactance(saved_config.config.limits.cload);
            manualSetup.VDropout.Value = GetLevelNoMultiplier(MeasurementType.Voltage, saved_config.config.limits.Vdropout) + "V";
            // Same rule as in load resistance: "Disabled" replaces the numeric current limit only
            // when disable_Alimit is exactly 1.
            manualSetup.Limit.Value = GetLevelNoMultiplier(MeasurementType.Current, saved_config.config.limits.Alimit) + "A";
            if (saved_config.config.limits.disable_Alimit == 1)
                manualSetup.Limit.Value = "Disabled";
            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.MeasurementControl = BuildMeasurementControl(saved_config.config.measurement_control);
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            UpdateSlewRate(measType, manualSetup.SlewRate, saved_config.config.limits.max_slew_rate);
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.SecondaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup;
        }

        /// <summary>
        /// Measure-only mode. No source shape, delay, Limit, high reactance, measurement control or
        /// slew rate is loaded. Timing and count come straight from meas_period and action_count
        /// instead of through BuildShape.
        /// </summary>
        private static MeasureVoltage LoadMeasureVoltage(SAVED_CONFIG saved_config, string filename, int version, GenericInstrument settings, DIO_GENERAL_CONFIG dio_general_config)
        {
            MeasureVoltage manualSetup = new MeasureVoltage(settings);
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            // The timing label passed is "Measurement Timing", the same one BuildShape uses for
            // the single-period shapes.
            manualSetup.Measure.Value = BuildMeasurePeriod(saved_config.config.meas_period, settings, "Measurement Timing").Value;
            // InfiniteAllowed comes from the mode's own MeasCount, so whether "Infinite" is
            // restored depends on this mode and not on any sequence flag.
            manualSetup.MeasCount.Value = BuildMeasurementCount(saved_config.config.action_count, manualSetup.MeasCount.InfiniteAllowed).Value;
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.Description = filename;
            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            // The primary type is passed as both primary and secondary, since this mode never sets
            // SecondaryMeasurement.
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.PrimaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup;
        }

        /// <summary>
        /// Identical in steps and order to LoadMeasureVoltage; only the model type created differs.
        /// </summary>
        private static MeasureCurrent LoadMeasureCurrent(SAVED_CONFIG saved_config, string filename, int version, GenericInstrument settings, DIO_GENERAL_CONFIG dio_general_config)
        {
            MeasureCurrent manualSetup = new MeasureCurrent(settings);
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            manualSetup.Measure.Value = BuildMeasurePeriod(saved_config.config.meas_period, settings, "Measurement Timing").Value;
            manualSetup.MeasCount.Value = BuildMeasurementCount(saved_config.config.action_count, manualSetup.MeasCount.InfiniteAllowed).Value;
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.Description = filename;
            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.PrimaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup;
        }

        /// <summary>
        /// Resistance measurement with a sourced stimulus. Shape levels are scaled as Current, and
        /// the Limit is the voltage max_Vpos in volts, followed by the same SetPowerLimit step as
        /// the source modes.
        /// </summary>
        private static MeasureResistance LoadMeasureResistance(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            IMultiplier saved_setup_multiplier = new MultiplierNone();
            MeasurementType measType = MeasurementType.Current;
            MeasureResistance manualSetup = new MeasureResistance(settings);
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            manualSetup.Shape = BuildShape(manualSetup.AllowedShapes, saved_config.config, measType, manualSetup.CurrentRange, manualSetup.VoltageRange, listValues, listName, manualSetup.Mode, manualSetup.AllowNegative, manualSetup.AllowZero, manualSetup.LimitPowerLimit, settings, sequence);
            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            manualSetup.Delay.Value = BuildDelay(saved_config.config.meas_delay, settings).Value;
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.SecondaryMeasurement = GetMeasurementType(saved_config.config.secondary_measurement);
            manualSetup.Description = filename;
            manualSetup.HighReactance = BuildHighReactance(saved_config.config.limits.cload);
            manualSetup.Limit.Value = GetLevelNoMultiplier(MeasurementType.Voltage, saved_config.config.limits.max_Vpos) + "V";
            manualSetup.Shape.SetPowerLimit(manualSetup.LimitPowerLimit);

            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.MeasurementControl = BuildMeasurementControl(saved_config.config.measurement_control);
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            UpdateSlewRate(measType, manualSetup.SlewRate, saved_config.config.limits.max_slew_rate);
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.SecondaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup;
        }

        /// <summary>
        /// High-resistance measurement. Shape levels are scaled as Voltage, and the Limit is the
        /// current max_Isrce in amps, followed by the same SetPowerLimit step as the source modes.
        /// </summary>
        private static MeasureHighResistance LoadMeasureHighResistance(SAVED_CONFIG saved_config, List<double> listValues, string filename, int version, string listName, GenericInstrument settings, bool sequence, DIO_GENERAL_CONFIG dio_general_config)
        {
            IMultiplier saved_setup_multiplier = new MultiplierNone();
            MeasurementType measType = MeasurementType.Voltage;
            MeasureHighResistance manualSetup = new MeasureHighResistance(settings);
            manualSetup.DIOConfig = BuildDIOConfig(dio_general_config);

            manualSetup.Terminals = BuildTerminals(saved_config.config.terminals);
            manualSetup.AutoMinCurrentRange = BuildManualCurrentRange(saved_config.config.curr_range.auto_idx);
            manualSetup.CurrentRange = BuildCurrentRange(saved_config.config.curr_range, manualSetup.Mode);
            manualSetup.AutoMinVoltageRange = BuildManualVoltageRange(saved_config.config.volt_range.auto_idx);
            manualSetup.VoltageRange = BuildVoltageRange(saved_config.config.volt_range, settings);

            manualSetup.Shape = BuildShape(manualSetup.AllowedShapes, saved_config.config, measType, manualSetup.CurrentRange, manualSetup.VoltageRange, listValues, listName, manualSetup.Mode, manualSetup.AllowNegative, manualSetup.AllowZero, manualSetup.LimitPowerLimit, settings, sequence);
            manualSetup.OffState = BuildOffState(saved_config.config.off_state);
            manualSetup.OffStateMeas = BuildOffStateMeas(saved_config.config.off_state_meas_sel, saved_config.config.off_state);
            manualSetup.Delay.Value = BuildDelay(saved_config.config.meas_delay, settings).Value;
            manualSetup.PrimaryMeasurement = GetMeasurementType(saved_config.config.primary_measurement);
            manualSetup.SecondaryMeasurement = GetMeasurementType(saved_config.config.secondary_measurement);
            manualSetup.Description = filename;
            manualSetup.HighReactance = BuildHighReactance(saved_config.config.limits.cload);
            manualSetup.Limit.Value = GetLevelNoMultiplier(MeasurementType.Current, saved_config.config.limits.max_Isrce) + "A";
            manualSetup.Shape.SetPowerLimit(manualSetup.LimitPowerLimit);

            manualSetup.Math = BuildMath(manualSetup.PrimaryMeasurement, saved_config.config.math, settings, manualSetup.Mode, manualSetup.CurrentRange, manualSetup.VoltageRange);
            manualSetup.MeasurementControl = BuildMeasurementControl(saved_config.config.measurement_control);
            manualSetup.Protection = BuildProtection(saved_config.config.limits, settings);
            UpdateSlewRate(measType, manualSetup.SlewRate, saved_config.config.limits.max_slew_rate);
            manualSetup.Sorting = BuildSorting(manualSetup.PrimaryMeasurement, manualSetup.SecondaryMeasurement, manualSetup.CurrentRange, manualSetup.VoltageRange, saved_config.config.sorting, manualSetup.Mode, settings);
            return manualSetup;
        }

        /// <summary>
        /// Optionally validates the trailing checksum, then parses from a stream over the same
        /// bytes with the given packing. The last four bytes hold the checksum, least significant
        /// byte first, and the XOR covers every byte before them.
        /// </summary>
        public static SETUP_FILE_LIST LoadBinaryIntoStructure(byte[] data, bool checkChecksum, int packing)
        {
            // When checkChecksum is false, the trailer is not examined and parsing starts at once.
            if (checkChecksum)
            {
                // An XOR of bytes stays within 0..255, so only a stored checksum whose upper three
                // bytes are zero can match. For example, the payload 01 02 04 gives 07, which
                // matches the trailer 07 00 00 00.
                int running_checksum = 0;
                for (int i = 0; i < data.Length - 4; i++)
                {
                    running_checksum = running_checksum ^ data[i];
                }
                
                // data must hold at least four bytes here. Otherwise checksum_index is negative
                // and reading data[checksum_index] throws IndexOutOfRangeException.
                int checksum_index = data.Length - 4;
                // Builds the trailer value least significant byte first: 07 00 00 00 gives 7, and
                // 00 01 00 00 gives 256.
                int checksum = (int)((data[checksum_index + 3] << 3 * 8) | (data[checksum_index + 2] << 2 * 8) | (data[checksum_index + 1] << 8) | data[checksum_index]);
                if (running_checksum != checksum)
                {
                    // A mismatch returns an unfilled structure instead of throwing, and LoadFile
                    // turns that into a null result.
                    return new SETUP_FILE_LIST();
                }
            }

            MemoryStream ms = new MemoryStream(data);

            for (int i = 0; i < data.Length; i++)
            {
                ms.WriteByte(data[i]);
            }
            // Rewinds so the reader's first byte is the version byte.
            ms.Position = 0;
            // packing goes to BinaryReaderExtended, which the version-specific readers consume.
            // checkChecksum has no further effect from here on.
            return LoadBinaryIntoStructure(new BinaryReaderExtended(ms, packing));
        }

        /// <summary>
        /// Reads one setup record from the reader's current position: a version byte, then the
        /// layout for that version. It starts from the default SV setup, so fields a version does
        /// not carry keep their default values. For an unknown version an error dialog is shown
        /// unless ignoreError is true, and the partly defaulted structure is returned either way.
        /// </summary>
        public static SETUP_FILE_LIST LoadBinaryIntoStructure(BinaryReaderExtended binReader, bool ignoreError = false)
        {
            // setup config

            SETUP_FILE_LIST temp_config = ModeFileBuilder.GetDefaultSetup(CHNL_MODE.CHNL_MODE_SV);
            // Every recognised version replaces this value; it stays as this empty structure only
            // when the version is not recognised.
            temp_config.dio_general_config = new DIO_GENERAL_CONFIG();

            // The version is always the first byte. Everything after it is read in exactly the
            // order of the matching case, so reordering the reads shifts every later field.
            temp_config.version = binReader.ReadByte();

            switch (temp_config.version)
            {
                // This layout has no model byte: 15 name bytes, 4 padding bytes, the saved config,
                // three status bytes and a 4-byte checksum.
                case ModeFileBuilder.SETUP_FILE_VERSION_3:
                    temp_config.file_name = binReader.ReadBytes(15);
                    temp_config.pad_1 = binReader.ReadBytes(4); //ALIGN(4);
                    temp_config.saved_config = LoadBinaryV3.LoadSavedConfig(binReader);
                    // This layout stores no DIO block, so the default DIO configuration from
                    // ModeFileBuilder is used.
                    temp_config.dio_general_config = ModeFileBuilder.GetDefaultDIO_GENERAL_CONFIG();
                    // The three status bytes come after the config block in every layout and are
                    // stored as read.
                    temp_config.setup_location = binReader.ReadByte();
                    temp_config.corrupted = binReader.ReadByte();
                    temp_config.stored = binReader.ReadByte();
                    temp_config.checksum = (int)binReader.ReadInt32();
                    break;
                // VERSION_4 and VERSION_5 share one layout and the V4 saved-config reader; they
                // differ from VERSION_3 only in which reader parses the saved config.
                case ModeFileBuilder.SETUP_FILE_VERSION_4:
                case ModeFileBuilder.SETUP_FILE_VERSION_5:
                    temp_config.file_name = binReader.ReadBytes(15);
                    temp_config.pad_1 = binReader.ReadBytes(4); //ALIGN(4);
                    temp_config.saved_config = LoadBinaryV4.LoadSavedConfig(binReader);
                    temp_config.dio_general_config = ModeFileBuilder.GetDefaultDIO_GENERAL_CONFIG();
                    temp_config.setup_location = binReader.ReadByte();
                    temp_config.corrupted = binReader.ReadByte();
                    temp_config.stored = binReader.ReadByte();
                    temp_config.checksum = (int)binReader.ReadInt32();
                    break;
                case ModeFileBuilder.SETUP_FILE_VERSION_6:
                    // From VERSION_6 on, a compatible-model byte comes before the file name, so
                    // every later offset moves by one byte compared with the older layouts.
                    temp_config.compatible_model = ByteToModel(binReader.ReadByte());
                    temp_config.file_name = binReader.ReadBytes(15);
                    temp_config.pad_1 = binReader.ReadBytes(4); //ALIGN(4);
                    // VERSION_6 has its own saved-config reader, but still no DIO block, so the
                    // defaults are used below.
                    temp_config.saved_config = LoadBinaryV6.LoadSavedConfig(binReader);
                    temp_config.dio_general_config = ModeFileBuilder.GetDefaultDIO_GENERAL_CONFIG();
                    temp_config.setup_location = binReader.ReadByte();
                    temp_config.corrupted = binReader.ReadByte();
                    temp_config.stored = binReader.ReadByte();
                    temp_config.checksum = (int)binReader.ReadInt32();
                    break;
                case ModeFileBuilder.SETUP_FILE_VERSION_7:
                    temp_config.compatible_model = ByteToModel(binReader.ReadByte());
                    temp_config.file_name = binReader.ReadBytes(15);
                    temp_config.pad_1 = binReader.ReadBytes(4); //ALIGN(4);
                    temp_config.saved_config = LoadBinaryV7.LoadSavedConfig(binReader);
                    // Only VERSION_7 carries a DIO block. It is read after the saved config and
                    // before the status bytes, and later loaders turn it into pins through
                    // BuildDIOConfig.
                    temp_config.dio_general_config = LoadBinaryV7.LoadDioConfig(binReader);
                    temp_config.setup_location = binReader.ReadByte();
                    temp_config.corrupted = binReader.ReadByte();
                    temp_config.stored = binReader.ReadByte();
                    temp_config.checksum = (int)binReader.ReadInt32();
                    break;
                default:
                    // True only when ignoreError is false, so callers passing true get the
                    // structure back without a dialog.
                    if (!ignoreError == true)
                    {
                        // The message shows the unknown version number read from the first byte.
                        SMUFileLoadErrorViewModel mfe = new SMUFileLoadErrorViewModel(string.Format("This file is not compatible with this version of {0}\r\nSetup File Version: {1}\r\nPlease install the latest version, available from the website.", "Test Bridge SMU", temp_config.version), "Error Loading File");
                        // The close handler only closes the dialog sender.
                        mfe.OnCloseRequest = (sender) =>
                        {
                            sender.Close();
                        };
                        // The dialog is shown through the main window's dialog host, so this path
                        // needs MainWindowViewModel.Instance to exist.
                        mfe.Show(SMU.ViewModel.MainWindowViewModel.Instance.Dialogs);
                    }
                    // Returns the GetDefaultSetup values with only version (and the empty DIO
                    // block) taken from this load; nothing past the version byte has been read.
                    return temp_config;
            }

            return temp_config;
        }

        /// <summary>
        /// TERMINALS_2w_G gives two-wire with guard, and TERMINALS_4w gives four-wire. Every other
        /// code, known or not, gives TwoWire.
        /// </summary>
        private static ITerminals BuildTerminals(byte terminals)
        {
            CHNL_TERMINALS modeTerminals = (CHNL_TERMINALS)Enum.ToObject(typeof(CHNL_TERMINALS), terminals);

            switch (modeTerminals)
            {
                case CHNL_TERMINALS.TERMINALS_2w_G:
                    return new TwoWireGuard();
                case CHNL_TERMINALS.TERMINALS_4w:
                    return new FourWire();
            }
            return new TwoWire();
        }

        /// <summary>
        /// Builds pins from the first five dio_pin_config entries, so the array must hold at least
        /// five or the indexing throws. Pin i gets number i + 2 (pins 2 to 6) and index i (0 to 4),
        /// state Ignore, and both trailing flags false.
        /// </summary>
        internal static DIOConfig BuildDIOConfig(DIO_GENERAL_CONFIG dio)
        {
            DIOConfig dioConfig = new DIOConfig();
            dioConfig.Pins = new List<Pin>();
            for (int i = 0; i < 5; i++)
            {
                PinStatus status;
                // Any direction other than disabled or input, unknown codes included, is treated
                // as output.
                switch (dio.dio_pin_config[i].dio_direction)
                {
                    case DIO_DIRECTION.DIO_DISABLED:
                        status = PinStatus.Disable;
                        break;
                    case DIO_DIRECTION.DIO_INPUT:
                        status = PinStatus.Input;
                        break;
                    default:
                        status = PinStatus.Output;
                        break;
                }
                // For example, i = 0 creates pin number 2 at index 0, and i = 4 creates pin number
                // 6 at index 4.
                Pin pin = new Pin(i + 2, status, PinState.Ignore, i, false, false);
                dioConfig.Pins.Add(pin);
            }
            // Called only after all five pins exist, so the allowed set is computed over the
            // complete list.
            dioConfig.UpdateAllowedPins();
            // The stored action value is copied unchanged.
            dioConfig.Action = dio.dio_action;
            return dioConfig;
        }

        /// <summary>
        /// Enum.ToObject does not validate, so a byte with no MODEL_FLAG member comes back as that
        /// number cast to the enum.
        /// </summary>
        public static MODEL_FLAG ByteToModel(byte b)
        {
            return (MODEL_FLAG)Enum.ToObject(typeof(MODEL_FLAG), b);
        }

        /// <summary>
        /// Builds a count from the stored value cast to int. "Infinite" replaces the number only
        /// when allowInfinite is true and the special code is COUNT_SPECIAL_INFINITE. With
        /// allowInfinite false, an infinite entry keeps its stored number, for example "5".
        /// </summary>
        private static MeasurementCount BuildMeasurementCount(COUNT action_count, bool allowInfinite)
        {
            // The second constructor argument is fixed at 100000 for every count built here.
            MeasurementCount ret = new MeasurementCount(allowInfinite, 100000);
            // The cast to int drops any fractional part before the value is turned into text.
            ret.Value = ((int)action_count.value).ToString();
            if (allowInfinite == true && (COUNT_SPECIAL)Enum.ToObject(typeof(COUNT_SPECIAL), action_count.special) == COUNT_SPECIAL.COUNT_SPECIAL_INFINITE)
                ret.Value = "Infinite";
            return ret;
        }

        /// <summary>
        /// Selects the stored source shape from AllowedShapes by exact runtime type and writes the
        /// file's timing, count, trigger and level values into that instance's existing fields,
        /// then returns it. Every allowed shape, selected or not, receives the ranges and the
        /// instrument. Returns null when the shape code is unknown or no instance of the needed
        /// type is in AllowedShapes.
        /// </summary>
        private static ISourceShape BuildShape(
            List<ISourceShape> AllowedShapes,
            MODE_CONFIG config,
            MeasurementType measType,
            CurrentRange currentRange,
            VoltageRange voltageRange,
            List<double> listValues,
            string listName,
            CHNL_MODE modeType,
            bool allowNegative,
            bool allowZero,
            string powerLimit,
            GenericInstrument settings,
            bool sequence)
        {
            // Unknown shape codes match no case in the switch below, so retShape stays null.
            SOURCE_SHAPE source_shape = (SOURCE_SHAPE)Enum.ToObject(typeof(SOURCE_SHAPE), config.source_shape);
            // Both levels are scaled up front for every shape; level 1 is read only by the pulsed
            // shape.
            double tmpLevel0 = GetLevelNoMultiplier(measType, config.level[0]);
            double tmpLevel1 = GetLevelNoMultiplier(measType, config.level[1]);
            IMultiplier multiplier = new MultiplierNone();
            // The shape count, measurement period, measurement count and trigger are also built
            // before the switch, even for shapes that use none of them.
            NumberCount shapeCount = BuildCount(config.num_shapes, settings);
            MeasurePeriod measurePeriod = BuildMeasurePeriod(config.meas_period, settings, "Measurement Timing");
            // In a sequence, with sequence true, "Infinite" is not restored, so the count keeps
            // its stored number.
            MeasurementCount measurementCount = BuildMeasurementCount(config.action_count, !sequence);
            // Unknown trigger codes give TriggerDisabled.
            ITrigger trigger = BuildTrigger(config.trigger_measurement_mode);
            ISourceShape retShape = null;
            switch (source_shape)
            {
                case SOURCE_SHAPE.SHAPE_STEADY:
                    foreach (ISourceShape shape in AllowedShapes)
                    {
                        // GetType equality matches only the exact class, so a subclass of
                        // SteadySourceShape would not be selected.
                        if (shape.GetType() == typeof(SteadySourceShape))
                        {
                            retShape = shape;
                            SteadySourceShape sShape = (SteadySourceShape)shape;
                            sShape.MeasCount.Value = measurementCount.Value;
                            sShape.Timing.Value = measurePeriod.Value;
                            // Levels are stored as text: the number followed by the shape's unit
                            // name, formatted with the current culture. For example, 1.5 with a
                            // UnitName of "V" gives "1.5V".
                            sShape.Level.Value = tmpLevel0 + sShape.Level.UnitName;
                        }
                        // Applied to every shape in AllowedShapes, not only the selected one; the
                        // true argument is the same for all of them.
                        shape.SetCurrentRange(currentRange, true);
                        shape.SetVoltageRange(voltageRange, true);
                        shape.SetInstrument(settings);
                    }
                    break;
                case SOURCE_SHAPE.SHAPE_PULSED:
                    // Pulsed shapes use two separate period fields, one for each level, instead of
                    // meas_period.
                    MeasurePeriod measurePeriod0 = BuildMeasurePeriod(config.pulse_first_lvl_period, settings, "1st Measurement Timing");
                    MeasurePeriod measurePeriod1 = BuildMeasurePeriod(config.pulse_second_lvl_period, settings, "2nd Measurement Timing");
                    foreach (ISourceShape shape in AllowedShapes)
                    {
                        if (shape.GetType() == typeof(PulseSourceShape))
                        {
                            retShape = shape;
                            PulseSourceShape pShape = (PulseSourceShape)shape;
                            pShape.MeasCount.Value = measurementCount.Value;
                            pShape.Timing1.Value = measurePeriod0.Value;
                            pShape.Timing2.Value = measurePeriod1.Value;
                            // Level1 comes from level[0] and Level2 from level[1], each with its
                            // own unit suffix.
                            pShape.Level1.Value = tmpLevel0 + pShape.Level1.UnitName;
                            pShape.Level2.Value = tmpLevel1 + pShape.Level2.UnitName;
                            pShape.Trigger = trigger;
                            // Takes the text of the count built by BuildCount, so "Infinite" is
                            // carried over as that string.
                            pShape.NumberOfShapes.Value = shapeCount.Value;
                        }
                        shape.SetCurrentRange(currentRange, true);
                        shape.SetVoltageRange(voltageRange, true);
                        shape.SetInstrument(settings);
                    }
                    break;
                case SOURCE_SHAPE.SHAPE_SWEEP:
                    // Builds a temporary sweep object that only carries the scaled start, end and
                    // point count. Its values are copied into the matching instance of
                    // AllowedSweepShapes below.
                    ISweepShape sweepShape = BuildSweepShape(measType, currentRange, voltageRange, config.lin_log_sweep, modeType, allowNegative, allowZero, powerLimit, settings);
                    foreach (ISourceShape shape in AllowedShapes)
                    {
                        if (shape.GetType() == typeof(SweepSourceShape))
                        {
                            retShape = shape;
                            SweepSourceShape sShape = (SweepSourceShape)shape;
                            sShape.MeasCount.Value = measurementCount.Value;
                            sShape.Timing.Value = measurePeriod.Value;
                            sShape.Trigger = trigger;
                            sShape.NumberOfShapes.Value = shapeCount.Value;
                            foreach (ISweepShape ss in sShape.AllowedSweepShapes)
                            {
                                // Selection needs both the instance type and the stored
                                // lin_log_sweep.shape to agree. If the stored code matches none of
                                // the four cases, sShape.Shape is left as it was, even though
                                // BuildSweepShape fell back to linear.
                                if (ss.GetType() == typeof(LinearSweepShape) && config.lin_log_sweep.shape == LIN_LOG.SINGLE_LIN_SWEEP)
                                {
                                    sShape.Shape = ss;
                                    LinearSweepShape lnss = (LinearSweepShape)ss;
                                    // Values move as text from the temporary sweep into the
                                    // selected one, so any formatting the temporary sweep applied
                                    // is kept.
                                    lnss.Start.Value = sweepShape.Start.Value;
                                    lnss.End.Value = sweepShape.End.Value;
                                    lnss.TotalPoints.Value = sweepShape.TotalPoints.Value;
                                }
                                else if (ss.GetType() == typeof(LogSweepShape) && config.lin_log_sweep.shape == LIN_LOG.SINGLE_LOG_SWEEP)
                                {
                                    sShape.Shape = ss;
                                    LogSweepShape lgss = (LogSweepShape)ss;
                                    lgss.Start.Value = sweepShape.Start.Value;
                                    lgss.End.Value = sweepShape.End.Value;
                                    lgss.TotalPoints.Value = sweepShape.TotalPoints.Value;
                                }
                                else if (ss.GetType() == typeof(DualLinearSweepShape) && config.lin_log_sweep.shape == LIN_LOG.DUAL_LIN_SWEEP)
                                {
                                    sShape.Shape = ss;
                                    DualLinearSweepShape lnss = (DualLinearSweepShape)ss;
                                    lnss.Start.Value = sweepShape.Start.Value;
                                    lnss.End.Value = sweepShape.End.Value;
                                    lnss.TotalPoints.Value = sweepShape.TotalPoints.Value;
                                }
                                else if (ss.GetType() == typeof(DualLogSweepShape) && config.lin_log_sweep.shape == LIN_LOG.DUAL_LOG_SWEEP)
                                {
                                    sShape.Shape = ss;
                                    DualLogSweepShape lgss = (DualLogSweepShape)ss;
                                    lgss.Start.Value = sweepShape.Start.Value;
                                    lgss.End.Value = sweepShape.End.Value;
                                    lgss.TotalPoints.Value = sweepShape.TotalPoints.Value;
                                }
                            }
                        }
                        shape.SetCurrentRange(currentRange, true);
                        shape.SetVoltageRange(voltageRange, true);
                        shape.SetInstrument(settings);
                    }
                    break;
                case SOURCE_SHAPE.SHAPE_LIST:
                    foreach (ISourceShape shape in AllowedShapes)
                    {
                        if (shape.GetType() == typeof(ListSourceShape))
                        {
                            retShape = shape;
                            ListSourceShape lShape = (ListSourceShape)shape;
                            lShape.MeasCount.Value = measurementCount.Value;
                            lShape.Timing.Value = measurePeriod.Value;
                            lShape.Trigger = trigger;
                            lShape.NumberOfShapes.Value = shapeCount.Value;
                            // listValues is empty when the named list was not found or when
                            // LoadFile's short overload was used. The true argument is passed on
                            // with the points.
                            lShape.LoadPoints(listValues, true);
                        }
                        shape.SetCurrentRange(currentRange, true);
                        shape.SetVoltageRange(voltageRange, true);
                        shape.SetInstrument(settings);
                    }
                    break;
                case SOURCE_SHAPE.SHAPE_PULSED_SWEEP:
                    // Reuses the sweepShape variable declared in the SHAPE_SWEEP case; it is
                    // assigned here before any use, which C# switch scoping allows.
                    sweepShape = BuildSweepShape(measType, currentRange, voltageRange, config.lin_log_pulsed_sweep, modeType, allowNegative, allowZero, powerLimit, settings);
                    // The steady level between pulses has its own level field, scaled with the
                    // same measType as the sweep.
                    double tmpSteadyLevel = GetLevelNoMultiplier(measType, config.lin_log_pulsed_sweep_steady_lvl);
                    MeasurePeriod measureSweepPeriod = BuildMeasurePeriod(config.pulsed_sweep_lvl_period, settings, "Sweep Measurement Timing");
                    MeasurePeriod measureSteadyPeriod = BuildMeasurePeriod(config.pulsed_sweep_steady_lvl_period, settings, "Steady Measurement Timing");
                    // The steady-measurement flag is true only when the stored byte is exactly 1.
                    bool receivSteadyMeasurement = config.pulsed_sweep_steady_lvl_receive_measurement == 1;
                    foreach (ISourceShape shape in AllowedShapes)
                    {
                        if (shape.GetType() == typeof(PulsedSweepSourceShape))
                        {
                            retShape = shape;
                            PulsedSweepSourceShape pShape = (PulsedSweepSourceShape)shape;
                            pShape.MeasCount.Value = measurementCount.Value;
                            pShape.SteadyTiming.Value = measureSteadyPeriod.Value;
                            pShape.SweepTiming.Value = measureSweepPeriod.Value;
                            // Same text form as the other levels: the number plus UnitName, for
                            // example "0V" for a steady level of zero.
                            pShape.SteadyLevel.Value = tmpSteadyLevel.ToString() + pShape.SteadyLevel.UnitName;
                            pShape.Trigger = trigger;
                            pShape.FilterSteadyMeasurements = receivSteadyMeasurement;
                            pShape.NumberOfShapes.Value = shapeCount.Value;
                            // Same four-way choice of sweep type as in SHAPE_SWEEP, driven by
                            // lin_log_pulsed_sweep.shape.
                            foreach (ISweepShape ss in pShape.AllowedSweepShapes)
                            {
                                if (ss.GetType() == typeof(LinearSweepShape) && config.lin_log_pulsed_sweep.shape == LIN_LOG.SINGLE_LIN_SWEEP)
                                {
                                    pShape.Shape = ss;
                                    LinearSweepShape lnss = (LinearSweepShape)ss;
                                    lnss.Start.Value = sweepShape.Start.Value;
                                    lnss.End.Value = sweepShape.End.Value;
                                    lnss.TotalPoints.Value = sweepShape.TotalPoints.Value;
                                }
                                else if (ss.GetType() == typeof(LogSweepShape) && config.lin_log_pulsed_sweep.shape == LIN_LOG.SINGLE_LOG_SWEEP)
                                {
                                    pShape.Shape = ss;
                                    LogSweepShape lgss = (LogSweepShape)ss;
                                    lgss.Start.Value = sweepShape.Start.Value;
                                    lgss.End.Value = sweepShape.End.Value;
                                    lgss.TotalPoints.Value = sweepShape.TotalPoints.Value;
                                }
                                else if (ss.GetType() == typeof(DualLinearSweepShape) && config.lin_log_pulsed_sweep.shape == LIN_LOG.DUAL_LIN_SWEEP)
                                {
                                    pShape.Shape = ss;
                                    DualLinearSweepShape lnss = (DualLinearSweepShape)ss;
                                    lnss.Start.Value = sweepShape.Start.Value;
                                    lnss.End.Value = sweepShape.End.Value;
                                    lnss.TotalPoints.Value = sweepShape.TotalPoints.Value;
                                }
                                else if (ss.GetType() == typeof(DualLogSweepShape) && config.lin_log_pulsed_sweep.shape == LIN_LOG.DUAL_LOG_SWEEP)
                                {
                                    pShape.Shape = ss;
                                    DualLogSweepShape lgss = (DualLogSweepShape)ss;
                                    lgss.Start.Value = sweepShape.Start.Value;
                                    lgss.End.Value = sweepShape.End.Value;
                                    lgss.TotalPoints.Value = sweepShape.TotalPoints.Value;
                                }
                            }
                        }
                        shape.SetCurrentRange(currentRange, true);
                        shape.SetVoltageRange(voltageRange, true);
                        shape.SetInstrument(settings);
                    }
                    break;
            }

            return retShape;
        }

        /// <summary>
        /// Maps a stored unit code to a scale factor, and the meaning of each LEVEL_UNIT member
        /// depends on measType. Current and Power map the codes to Milli, Micro or Nano. Voltage
        /// has no nano case, so that code gives no multiplier. Resistance moves the scale up: the
        /// code named mV gives Kilo, uV gives none, nA gives Milli, and anything else Mega.
        /// </summary>
        internal static IMultiplier GetMultiplier(MeasurementType measType, byte unit)
        {
            // Enum.ToObject accepts unnamed codes, and those reach the default branch of each
            // inner switch.
            LEVEL_UNIT levelUnit = (LEVEL_UNIT)Enum.ToObject(typeof(LEVEL_UNIT), unit);

            IMultiplier multiplier;
            switch (measType)
            {
                case MeasurementType.Current:
                    switch (levelUnit)
                    {
                        case LEVEL_UNIT.LEVEL_UNIT_mV:
                            multiplier = new Milli();
                            break;
                        case LEVEL_UNIT.LEVEL_UNIT_uV:
                            multiplier = new Micro();
                            break;
                        case LEVEL_UNIT.LEVEL_UNIT_nA:
                            multiplier = new Nano();
                            break;
                        default:
                            multiplier = new MultiplierNone();
                            break;
                    }
                    break;
                // For example, a resistance level of 4.7 with an unlisted unit code is multiplied
                // by Mega's Value, while the same number with the uV code stays 4.7.
                case MeasurementType.Resistance:
                    switch (levelUnit)
                    {
                        case LEVEL_UNIT.LEVEL_UNIT_mV:
                            multiplier = new Kilo();
                            break;
                        case LEVEL_UNIT.LEVEL_UNIT_uV:
                            multiplier = new MultiplierNone();
                            break;
                        case LEVEL_UNIT.LEVEL_UNIT_nA:
                            multiplier = new Milli();
                            break;
                        default:
                            multiplier = new Mega();
                            break;
                    }
                    break;
                case MeasurementType.Power:
                    switch (levelUnit)
                    {
                        case LEVEL_UNIT.LEVEL_UNIT_mV:
                            multiplier = new Milli();
                            break;
                        case LEVEL_UNIT.LEVEL_UNIT_uV:
                            multiplier = new Micro();
                            break;
                        case LEVEL_UNIT.LEVEL_UNIT_nA:
                            multiplier = new Nano();
                            break;
                        default:
                            multiplier = new MultiplierNone();
                            break;
                    }
                    break;
                // Voltage and any other type share this table; the nA code is not listed here, so
                // it falls to MultiplierNone.
                default:
                    switch (levelUnit)
                    {
                        case LEVEL_UNIT.LEVEL_UNIT_mV:
                            multiplier = new Milli();
                            break;
                        case LEVEL_UNIT.LEVEL_UNIT_uV:
                            multiplier = new Micro();
                            break;
                        default:
                            multiplier = new MultiplierNone();
                            break;
                    }
                    break;
            }

            return multiplier;
        }

        /// <summary>
        /// Slew-rate units are per unit of time, so UpdateSlewRate divides by this factor instead
        /// of multiplying. Unknown unit codes give MultiplierNone.
        /// </summary>
        private static IMultiplier GetSlewRateMultiplier(MeasurementType measType, MAX_SLEW_RATE_UNIT slew_rate_unit)
        {
            IMultiplier multiplier;
            switch (slew_rate_unit)
            {
                case MAX_SLEW_RATE_UNIT.MAX_SLEW_RATE_UNIT_ms:
                    multiplier = new Milli();
                    break;
                case MAX_SLEW_RATE_UNIT.MAX_SLEW_RATE_UNIT_us:
                    multiplier = new Micro();
                    break;
                default:
                    multiplier = new MultiplierNone();
                    break;
            }
            return multiplier;
        }

        /// <summary>
        /// Creates the NumberCount from the stored value cast to int. The special code
        /// SHAPE_SPECIAL_INFINITE overrides the number with "Infinite". Unlike
        /// BuildMeasurementCount, there is no flag that stops the infinite case.
        /// </summary>
        private static NumberCount BuildCount(NUM_SHAPES num_shapes, GenericInstrument settings)
        {
            NUM_SHAPES_SPECIAL num_shapes_special = (NUM_SHAPES_SPECIAL)Enum.ToObject(typeof(NUM_SHAPES_SPECIAL), num_shapes.special);
            NumberCount ret = new NumberCount(true, settings, (int)num_shapes.value, 0, false);
            if (num_shapes_special == NUM_SHAPES_SPECIAL.SHAPE_SPECIAL_INFINITE)
                ret.Value = "Infinite";
            return ret;
        }

        /// <summary>
        /// Scales start and end with measType and casts the point count to int, then builds the
        /// class for the stored sweep type. Unknown codes fall back to a single linear sweep. Only
        /// the linear types receive allowNegative and allowZero.
        /// </summary>
        private static ISweepShape BuildSweepShape(MeasurementType measType, CurrentRange currentRange, VoltageRange voltageRange, LIN_LOG_SWEEP sweep, CHNL_MODE modeType, bool allowNegative, bool allowZero, string powerLimit, GenericInstrument settings)
        {
            double tmpStart0 = GetLevelNoMultiplier(measType, sweep.start[0]);
            double tmpStart1 = GetLevelNoMultiplier(measType, sweep.start[1]);
            double tmpEnd0 = GetLevelNoMultiplier(measType, sweep.end[0]);
            double tmpEnd1 = GetLevelNoMultiplier(measType, sweep.end[1]);
            // The cast to int drops any fractional part of the stored point count.
            int totalSweepPoints = (int)sweep.points;
            IMultiplier multiplier = new MultiplierNone();
            LIN_LOG sweepShape = (LIN_LOG)Enum.ToObject(typeof(LIN_LOG), sweep.shape);
            ISweepShape shape;
            switch (sweepShape)
            {
                case LIN_LOG.SINGLE_LOG_SWEEP:
                    shape = new LogSweepShape(measType, multiplier, tmpStart0, tmpEnd0, totalSweepPoints, currentRange, voltageRange, modeType, powerLimit, settings);
                    break;
                case LIN_LOG.DUAL_LIN_SWEEP:
                    shape = new DualLinearSweepShape(measType, multiplier, tmpStart0, tmpEnd0, totalSweepPoints, currentRange, voltageRange, modeType, allowNegative, allowZero, powerLimit, settings);
                    break;
                case LIN_LOG.DUAL_LOG_SWEEP:
                    shape = new DualLogSweepShape(measType, multiplier, tmpStart0, tmpEnd0, totalSweepPoints, currentRange, voltageRange, modeType, powerLimit, settings);
                    break;
                case LIN_LOG.SINGLE_LIN_SWEEP:
                default:
                    shape = new LinearSweepShape(measType, multiplier, tmpStart0, tmpEnd0, totalSweepPoints, currentRange, voltageRange, modeType, allowNegative, allowZero, powerLimit, settings);
                    break;
            }

            return shape;
        }

        internal static double GetLevelNoMultiplier(MeasurementType measType, LEVEL level)
        {
            IMultiplier multiplier = GetMultiplier(measType, level.unit);
            // Rounds to six decimals before scaling, so a value like 0.1000000015 from a
            // single-precision field becomes 0.1 first. For example, for Current with a unit code
            // mapped to Milli and Milli.Value 0.001, a stored 250 gives 0.25.
            return Math.Round(level.value, 6) * multiplier.Value;
        }

        /// <summary>
        /// The auto special code gives CurrentRangeAuto bound to the channel mode. Otherwise idx
        /// picks a fixed range, and idx is ignored when the range is auto.
        /// </summary>
        private static CurrentRange BuildCurrentRange(RANGE range, CHNL_MODE mode)
        {
            RANGE_SPECIAL auto_range = (RANGE_SPECIAL)Enum.ToObject(typeof(RANGE_SPECIAL), range.special);

            if (auto_range == RANGE_SPECIAL.RANGE_AUTO)
                return new CurrentRangeAuto(mode);
            return BuildManualCurrentRange(range.idx);
        }

        /// <summary>
        /// Index 0 is the largest range, 3A, and indexes go down to 8 for 200nA. Any index above 8
        /// also gives 200nA. For example, idx 3 gives 20mA.
        /// </summary>
        private static CurrentRange BuildManualCurrentRange(byte index)
        {
            switch (index)
            {
                case 0:
                    return new CurrentRange3A();
                case 1:
                    return new CurrentRange1A();
                case 2:
                    return new CurrentRange200mA();
                case 3:
                    return new CurrentRange20mA();
                case 4:
                    return new CurrentRange2mA();
                case 5:
                    return new CurrentRange200µA();
                case 6:
                    return new CurrentRange20µA();
                case 7:
                    return new CurrentRange2µA();
                case 8:
                default:
                    return new CurrentRange200nA();
            }
        }

        /// <summary>
        /// The auto special code gives VoltageRangeAuto for the instrument; otherwise idx picks a
        /// fixed range.
        /// </summary>
        private static VoltageRange BuildVoltageRange(RANGE range, GenericInstrument settings)
        {
            RANGE_SPECIAL auto_range = (RANGE_SPECIAL)Enum.ToObject(typeof(RANGE_SPECIAL), range.special);

            if (auto_range == RANGE_SPECIAL.RANGE_AUTO)
                return new VoltageRangeAuto(settings);
            return BuildManualVoltageRange(range.idx);
        }

        /// <summary>
        /// Index 0 is 200V and index 4 is 20mV; any index above 4 also gives 20mV. For example, idx
        /// 2 gives 2V.
        /// </summary>
        private static VoltageRange BuildManualVoltageRange(byte index)
        {
            switch (index)
            {
                case 0:
                    return new VoltageRange200V();
                case 1:
                    return new VoltageRange20V();
                case 2:
                    return new VoltageRange2V();
                case 3:
                    return new VoltageRange200mV();
                case 4:
                default:
                    return new VoltageRange20mV();
            }
        }

        /// <summary>
        /// OFF_WEAK_0V maps to ZeroV100uAOffState. OFF_OPEN and unknown codes both fall through to
        /// OpenOffState.
        /// </summary>
        private static IOffState BuildOffState(byte offState)
        {
            OFF_STATE modeOffState = (OFF_STATE)Enum.ToObject(typeof(OFF_STATE), offState);
            switch (modeOffState)
            {
                case OFF_STATE.OFF_HiZ:
                    return new HiZOffState();
                case OFF_STATE.OFF_WEAK_0V:
                    return new ZeroV100uAOffState();
                case OFF_STATE.OFF_ZERO:
                    return new ZeroOffState();
            }

            return new OpenOffState();
        }

        private static IOffStateMeas BuildOffStateMeas(byte offStateMeas, byte offState)
        {
            // An open off state forces measurement off, whatever the stored selection says.
            if ((OFF_STATE)Enum.ToObject(typeof(OFF_STATE), offState) == OFF_STATE.OFF_OPEN)
                return new OffStateMeasOff();

            // Otherwise only OFF_MEAS_ON turns off-state measurement on, and every other code
            // turns it off.
            OFF_STATE_MEAS_SEL modeOffStateMeas = (OFF_STATE_MEAS_SEL)Enum.ToObject(typeof(OFF_STATE_MEAS_SEL), offStateMeas);
            switch (modeOffStateMeas)
            {
                case OFF_STATE_MEAS_SEL.OFF_MEAS_ON:
                    return new OffStateMeasOn();
            }
            return new OffStateMeasOff();
        }

        private static ITrigger BuildTrigger(byte trigger_measurement_mode)
        {
            TRIGGER_MEAS_MODE trigMode = (TRIGGER_MEAS_MODE)Enum.ToObject(typeof(TRIGGER_MEAS_MODE), trigger_measurement_mode);

            // Unknown trigger codes give TriggerDisabled, the same as the explicit disabled code.
            switch (trigMode)
            {
                case TRIGGER_MEAS_MODE.TRIGGER_MEAS_DISABLED:
                    return new TriggerDisabled();
                case TRIGGER_MEAS_MODE.TRIGGER_MEAS_PER_LEVEL:
                    return new TriggerLevel();
                case TRIGGER_MEAS_MODE.TRIGGER_MEAS_PER_SHAPE_REPEAT:
                    return new TriggerRepeatShape();
            }

            return new TriggerDisabled();
        }

        /// <summary>
        /// Rounds to four decimals, so 16.666666 becomes 16.6667. PLC uses the overload that takes
        /// true instead of a time unit. Unknown unit codes are read as seconds.
        /// </summary>
        private static MeasurePeriod BuildMeasurePeriod(MEAS_PERIOD period, GenericInstrument settings, string measureName)
        {
            MEAS_PERIOD_UNIT meas_period = (MEAS_PERIOD_UNIT)Enum.ToObject(typeof(MEAS_PERIOD_UNIT), period.unit);

            switch (meas_period)
            {
                case MEAS_PERIOD_UNIT.MEAS_PERIOD_UNIT_PLC:
                    return new MeasurePeriod(Math.Round(period.value, 4), true, settings, measureName);
                case MEAS_PERIOD_UNIT.MEAS_PERIOD_UNIT_ms:
                    return new MeasurePeriod(Math.Round(period.value, 4), new MilliSecond(), settings, measureName);
                case MEAS_PERIOD_UNIT.MEAS_PERIOD_UNIT_us:
                    return new MeasurePeriod(Math.Round(period.value, 4), new MicroSecond(), settings, measureName);
            }
            return new MeasurePeriod(Math.Round(period.value, 4), new Second(), settings, measureName);
        }

        /// <summary>
        /// Unknown unit codes mean seconds. The value is rounded to six decimals and kept even when
        /// the auto special code sets Auto.
        /// </summary>
        private static Delay BuildDelay(MEAS_DELAY value, GenericInstrument settings)
        {
            MEAS_DELAY_SPECIAL meas_delay_special = (MEAS_DELAY_SPECIAL)Enum.ToObject(typeof(MEAS_DELAY_SPECIAL), value.special);
            MEAS_DELAY_UNITS meas_delay_unit = (MEAS_DELAY_UNITS)Enum.ToObject(typeof(MEAS_DELAY_UNITS), value.unit);

            TimeUnit unit;
            switch (meas_delay_unit)
            {
                case MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_ms:
                    unit = new MilliSecond();
                    break;
                case MEAS_DELAY_UNITS.MEAS_DELAY_UNIT_us:
                    unit = new MicroSecond();
                    break;
                default:
                    unit = new Second();
                    break;
            }

            Delay ret = new Delay(Math.Round(value.value, 6), unit, settings, true, true, true);
            // Auto is set on top of the numeric delay; the number is not cleared.
            if (meas_delay_special == MEAS_DELAY_SPECIAL.MEAS_DELAY_SPECIAL_AUTO)
                ret.Auto = true;
            return ret;
        }

        /// <summary>
        /// Unknown codes give Voltage, just like the voltage code itself.
        /// </summary>
        private static MeasurementType GetMeasurementType(byte type)
        {
            PRIM_SEC_MEAS measType = (PRIM_SEC_MEAS)Enum.ToObject(typeof(PRIM_SEC_MEAS), type);

            switch (measType)
            {
                case PRIM_SEC_MEAS.PS_MEAS_CURR:
                    return MeasurementType.Current;
                case PRIM_SEC_MEAS.PS_MEAS_RESISTANCE:
                    return MeasurementType.Resistance;
                case PRIM_SEC_MEAS.PS_MEAS_POWER:
                    return MeasurementType.Power;
            }
            return MeasurementType.Voltage;
        }

        /// <summary>
        /// ref_val holds one reference value per measurement type, at index 0 for Voltage, 1 for
        /// Current, 2 for Power and 3 for Resistance, and the primary type picks the one used. For
        /// example, a Power primary with MATH_PCT_DEVIATION uses ref_val[2]. The mx+b choice
        /// ignores ref_val and uses its own m and b terms. Values are not unit-scaled.
        /// </summary>
        private static IMath BuildMath(MeasurementType measType, MATH math, GenericInstrument settings, CHNL_MODE mode, CurrentRange currentRange, VoltageRange voltageRange)
        {
            MATH_CHOICE math_choice = (MATH_CHOICE)Enum.ToObject(typeof(MATH_CHOICE), math.equation);
            int index;
            switch (measType)
            {
                case MeasurementType.Voltage:
                    index = 0;
                    break;
                case MeasurementType.Current:
                    index = 1;
                    break;
                case MeasurementType.Power:
                    index = 2;
                    break;
                case MeasurementType.Resistance:
                    index = 3;
                    break;
                default:
                    index = 0;
                    break;
            }

            // Unknown equation codes fall to MathNone, the same as MATH_NONE.
            switch (math_choice)
            {
                case MATH_CHOICE.MATH_DEVIATION:
                    return new MathDeviation(measType, new MultiplierNone(), Math.Round(math.ref_val[index], 6), settings, mode, currentRange, voltageRange);
                case MATH_CHOICE.MATH_PCT_DEVIATION:
                    return new MathPercentDeviation(measType, new MultiplierNone(), Math.Round(math.ref_val[index], 6), settings, mode, currentRange, voltageRange);
                case MATH_CHOICE.MATH_PCT_RATIO:
                    return new MathPercentRatio(measType, new MultiplierNone(), Math.Round(math.ref_val[index], 6), settings, mode, currentRange, voltageRange);
                case MATH_CHOICE.MATH_mx_b:
                    return new MathMXPlusB(measType, new MultiplierNone(), Math.Round(math.math_mxb_m_term, 6), Math.Round(math.math_mxb_b_term, 6), settings, mode, currentRange, voltageRange);
                case MATH_CHOICE.MATH_NONE:
                default:
                    return new MathNone(measType, settings);
            }
        }

        /// <summary>
        /// Only the continuous code gives MeasurementControlConstantLevel. The auto-off code and
        /// unknown codes give MeasurementControlOff.
        /// </summary>
        private static IMeasurementControl BuildMeasurementControl(byte measControl)
        {
            MEASUREMENT_CONTROL measControlChoice = (MEASUREMENT_CONTROL)Enum.ToObject(typeof(MEASUREMENT_CONTROL), measControl);
            switch (measControlChoice)
            {
                case MEASUREMENT_CONTROL.MEAS_CONTROL_CONTINUOUS:
                    return new MeasurementControlConstantLevel();
                case MEASUREMENT_CONTROL.MEAS_CONTROL_AUTO_OFF:
                default:
                    return new MeasurementControlOff();
            }
        }

        /// <summary>
        /// Each protection is written as a number with its unit, then replaced by "Disabled" when
        /// its disable byte is exactly 1. For example, ovp_level 12 with no multiplier and
        /// ovp_disable 0 gives "12V", while ovp_disable 1 gives "Disabled".
        /// </summary>
        private static Protection BuildProtection(LIMITS limits, GenericInstrument settings)
        {
            Protection prot = new Protection(settings);
            prot.OCP.Value = GetLevelNoMultiplier(MeasurementType.Current, limits.ocp_level) + "A";
            if (limits.ocp_disable == 1)
                prot.OCP.Value = "Disabled";

            prot.OVP.Value = GetLevelNoMultiplier(MeasurementType.Voltage, limits.ovp_level) + "V";
            if (limits.ovp_disable == 1)
                prot.OVP.Value = "Disabled";

            // Power levels use the Power unit table and the "W" suffix.
            prot.OPP.Value = GetLevelNoMultiplier(MeasurementType.Power, limits.opp_level) + "W";
            if (limits.opp_disable == 1)
                prot.OPP.Value = "Disabled";

            return prot;
        }

        /// <summary>
        /// The Max and Min special codes set text. Otherwise Rate is the rounded value divided by
        /// the unit factor. For example, 5 per millisecond with Milli.Value 0.001 gives 5 / 0.001 =
        /// 5000, a per-second figure.
        /// </summary>
        private static void UpdateSlewRate(MeasurementType measType, SlewRate slewRate, MAX_SLEW_RATE max_slew_rate)
        {
            switch (max_slew_rate.special)
            {
                case MAX_SLEW_RATE_SPECIAL.MAX_SLEW_RATE_SPECIAL_MAX:
                    slewRate.Value = "Max";
                    break;
                case MAX_SLEW_RATE_SPECIAL.MAX_SLEW_RATE_SPECIAL_MIN:
                    slewRate.Value = "Min";
                    break;
                default:
                    IMultiplier multiplier = GetSlewRateMultiplier(measType, max_slew_rate.unit);
                    // Dividing by the factor turns a per-ms or per-µs value into a per-second
                    // value; with MultiplierNone the value is used as stored.
                    slewRate.Rate = Math.Round(max_slew_rate.value, 6) / multiplier.Value;
                    break;
            }
        }

        /// <summary>
        /// Only the tolerance method is mapped. SORTING_NONE and unknown codes both give
        /// SortingNone. Band levels are rounded to six decimals and not passed through
        /// GetMultiplier, and each side is enabled only when its active byte is exactly 1.
        /// </summary>
        private static ISorting BuildSorting(MeasurementType measTypePrimary, MeasurementType measTypeSecondary, CurrentRange currentRange, VoltageRange voltageRange, SORTING_CONF sorting, CHNL_MODE mode, GenericInstrument settings)
        {
            SORTING_CHOICE sortChoice = (SORTING_CHOICE)Enum.ToObject(typeof(SORTING_CHOICE), sorting.method);
            switch (sortChoice)
            {
                case SORTING_CHOICE.SORTING_NONE:
                    return new SortingNone(measTypePrimary, measTypeSecondary);
                case SORTING_CHOICE.SORTING_TOLERANCE:
                    // The object initializer sets the band levels and flags right after
                    // construction, before the object is returned.
                    return new SortingTolerance(measTypePrimary, measTypeSecondary, currentRange, voltageRange, mode, settings)
                    {
                        PrimaryLowerLimitLevel = Math.Round(sorting.prim_meas_tolerance_bottom_band, 6),
                        PrimaryUpperLimitLevel = Math.Round(sorting.prim_meas_tolerance_upper_band, 6),
                        PrimaryEnabled = sorting.prim_meas_tolerance_active == 1,
                        SecondaryLowerLimitLevel = Math.Round(sorting.sec_meas_tolerance_bottom_band, 6),
                        SecondaryUpperLimitLevel = Math.Round(sorting.sec_meas_tolerance_upper_band, 6),
                        SecondaryEnabled = sorting.sec_meas_tolerance_active == 1
                    };
            }

            return new SortingNone(measTypePrimary, measTypeSecondary);
        }

        /// <summary>
        /// True only for CLOAD_ON; any other code, unknown ones included, gives false.
        /// </summary>
        private static bool BuildHighReactance(CLOAD cload)
        {
            if ((CLOAD_LIMITS)Enum.ToObject(typeof(CLOAD_LIMITS), cload.max_cload) == CLOAD_LIMITS.CLOAD_ON)
                return true;
            return false;
        }
    }

}
