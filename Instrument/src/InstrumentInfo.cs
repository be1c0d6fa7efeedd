/*
 * Defines the data model behind an instrument description: numeric bounds with defaults
 * (InstrumentLimits), front-panel command descriptors (SoftKey and the Example rows parsed from
 * its text), menu trees (SubMenu), the model, type and parameter-type enums, and the mode tables
 * (LookUp with its LevelLookup and MeasureLookup rows). Most members are plain get/set properties,
 * and XmlIgnore marks values that are derived or built rather than stored. Classes holding display
 * text rewrite it in place through Utility.StringHelpers.XmlUnEscape, and SubMenu recurses into
 * its children. LookUp finds its rows by prefix matching in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Instrument
{
    /// <summary>
    /// Holds the allowed range for each settable quantity. Every default lives in a field
    /// initialiser, so the empty constructor yields the values below, and a field without an
    /// initialiser, such as SequenceRepeatMin, starts at 0.
    /// </summary>
    public class InstrumentLimits
    {
        public InstrumentLimits()
        {

        }

        private int sequenceRepeatMin;
        public int SequenceRepeatMin
        {
            get { return sequenceRepeatMin; }
            set { sequenceRepeatMin = value; }
        }

        private int sequenceRepeatMax = 255;
        public int SequenceRepeatMax
        {
            get { return sequenceRepeatMax; }
            set { sequenceRepeatMax = value; }
        }


        /// <summary>
        /// Sequence condition timeouts default to the range 0.001 to 120.0.
        /// </summary>
        private double sequenceConditionTimeoutMin = 0.001;
        public double SequenceConditionTimeoutMin
        {
            get { return sequenceConditionTimeoutMin; }
            set { sequenceConditionTimeoutMin = value; }
        }

        private double sequenceConditionTimeoutMax = 120.0;
        public double SequenceConditionTimeoutMax
        {
            get { return sequenceConditionTimeoutMax; }
            set { sequenceConditionTimeoutMax = value; }
        }

        private double delayMin = 0.0001;
        public double DelayMin
        {
            get { return delayMin; }
            set { delayMin = value; }
        }

        private double delayMax = 5.0;
        public double DelayMax
        {
            get { return delayMax; }
            set { delayMax = value; }
        }

        private double sequenceDelayMin = 0.0001;
        public double SequenceDelayMin 
        { 
            get { return sequenceDelayMin; } 
            set { sequenceDelayMin = value; } 
        }

        private double sequenceDelayMax = 5.0;
        public double SequenceDelayMax 
        { 
            get { return sequenceDelayMax; } 
            set { sequenceDelayMax = value; } 
        }

        /// <summary>
        /// Step size and the math M value default to a symmetric range of plus or minus 999999.
        /// </summary>
        private double stepSizeMin = -999999;
        public double StepSizeMin
        {
            get { return stepSizeMin; }
            set { stepSizeMin = value; }
        }

        private double stepSizeMax = 999999;
        public double StepSizeMax
        {
            get { return stepSizeMax; }
            set { stepSizeMax = value; }
        }

        private double mathMinM = -999999;
        public double MathMinM
        {
            get { return mathMinM; }
            set { mathMinM = value; }
        }

        private double mathMaxM = 999999;
        public double MathMaxM
        {
            get { return mathMaxM; }
            set { mathMaxM = value; }
        }

        private int countMin = 1;
        public int CountMin
        {
            get { return countMin; }
            set { countMin = value; }
        }

        private int countMax = 100000;
        public int CountMax
        {
            get { return countMax; }
            set { countMax = value; }
        }

        private int bufferSize = 100000;
        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; }
        }

        private double measurePeriodMin = 0.0002;
        public double MeasurePeriodMin
        {
            get { return measurePeriodMin; }
            set { measurePeriodMin = value; }
        }

        private double measurePeriodMax = 20;
        public double MeasurePeriodMax
        {
            get { return measurePeriodMax; }
            set { measurePeriodMax = value; }
        }

        /// <summary>
        /// Measurement periods given in PLC have their own bounds, 0.01 to 1000.0, kept apart from
        /// MeasurePeriodMin and MeasurePeriodMax.
        /// </summary>
        private double measurePeriodPLCMin = 0.01;
        public double MeasurePeriodPLCMin
        {
            get { return measurePeriodPLCMin; }
            set { measurePeriodPLCMin = value; }
        }

        private double measurePeriodPLCMax = 1000.0;
        public double MeasurePeriodPLCMax
        {
            get { return measurePeriodPLCMax; }
            set { measurePeriodPLCMax = value; }
        }

        private double voltageRangeAutoMin = 0.002;
        public double VoltageRangeAutoMin
        {
            get { return voltageRangeAutoMin; }
            set { voltageRangeAutoMin = value; }
        }

        private double voltageRangeAutoMax = 210;
        public double VoltageRangeAutoMax
        {
            get { return voltageRangeAutoMax; }
            set { voltageRangeAutoMax = value; }
        }

        private double oCPMin = 0.00001;
        public double OCPMin
        {
            get { return oCPMin; }
            set { oCPMin = value; }
        }

        private double oCPMax = 3.15;
        public double OCPMax
        {
            get { return oCPMax; }
            set { oCPMax = value; }
        }
        
        private double oVPMin = 0.01;
        public double OVPMin
        {
            get { return oVPMin; }
            set { oVPMin = value; }
        }

        private double oVPMax = 210;
        public double OVPMax
        {
            get { return oVPMax; }
            set { oVPMax = value; }
        }

        private double oPPMin = 0.00001;
        public double OPPMin
        {
            get { return oPPMin; }
            set { oPPMin = value; }
        }

        /// <summary>
        /// PowerLimit is the only stored power bound. OPPMax and LoadPowerLimit both read it, so
        /// with the default of 26.25 each of them also returns 26.25, and changing PowerLimit moves
        /// both.
        /// </summary>
        private double powerLimit = 26.25;
        public double PowerLimit
        {
            get { return powerLimit; }
            set { powerLimit = value; }
        }

        /// <summary>
        /// Derived and read-only, so XmlIgnore keeps the XML serializer from treating it as data;
        /// its value comes back only through PowerLimit.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double OPPMax { get { return PowerLimit; } }

        private double loadCurrentLimit = 3.15;
        public double LoadCurrentLimit
        {
            get { return loadCurrentLimit; }
            set { loadCurrentLimit = value; }
        }

        private double loadResistanceLimitMin = 0.1;
        public double LoadResistanceLimitMin
        {
            get { return loadResistanceLimitMin; }
            set { loadResistanceLimitMin = value; }
        }

        private double loadResistanceLimitMax = 250.0E6;
        public double LoadResistanceLimitMax
        {
            get { return loadResistanceLimitMax; }
            set { loadResistanceLimitMax = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public double LoadPowerLimit { get { return PowerLimit; }  }

        /// <summary>
        /// Measured resistance bounds are symmetric about zero, from -10.5E9 to 10.5E9, so negative
        /// readings fall inside the default range.
        /// </summary>
        private double measuredResistanceLimitMin = -10.5E9;
        public double MeasuredResistanceLimitMin
        {
            get { return measuredResistanceLimitMin; }
            set { measuredResistanceLimitMin = value; }
        }

        private double measuredResistanceLimitMax = 10.5E9;
        public double MeasuredResistanceLimitMax
        {
            get { return measuredResistanceLimitMax; }
            set { measuredResistanceLimitMax = value; }
        }

        /// <summary>
        /// The range lists start empty rather than null, which lets Duplicate enumerate them unless
        /// a caller assigns null.
        /// </summary>
        private List<string> currentRanges = new List<string>();
        public List<string> CurrentRanges 
        { 
            get { return currentRanges; } 
            set { currentRanges = value; } 
        }

        private List<string> voltageRanges = new List<string>();
        public List<string> VoltageRanges 
        { 
            get { return voltageRanges; } 
            set { voltageRanges = value; } 
        }

        /// <summary>
        /// Each slew-rate pair defaults to 1E-5 for both min and max, so the default range for
        /// current, voltage and power is that single value.
        /// </summary>
        private double slewRateCurrentMinAmpPerMicroSeconds = 1E-5;
        public double SlewRateCurrentMinAmpPerMicroSeconds
        {
            get { return slewRateCurrentMinAmpPerMicroSeconds; }
            set { slewRateCurrentMinAmpPerMicroSeconds = value; }
        }

        private double slewRateCurrentMaxAmpPerMicroSeconds = 1E-5;
        public double SlewRateCurrentMaxAmpPerMicroSeconds
        {
            get { return slewRateCurrentMaxAmpPerMicroSeconds; }
            set { slewRateCurrentMaxAmpPerMicroSeconds = value; }
        }

        private double slewRateVoltageMinVoltPerMicroSeconds = 1E-5;
        public double SlewRateVoltageMinVoltPerMicroSeconds
        {
            get { return slewRateVoltageMinVoltPerMicroSeconds; }
            set { slewRateVoltageMinVoltPerMicroSeconds = value; }
        }

        private double slewRateVoltageMaxVoltPerMicroSeconds = 1E-5;
        public double SlewRateVoltageMaxVoltPerMicroSeconds
        {
            get { return slewRateVoltageMaxVoltPerMicroSeconds; }
            set { slewRateVoltageMaxVoltPerMicroSeconds = value; }
        }

        private double slewRatePowerMinWattPerMicroSeconds = 1E-5;
        public double SlewRatePowerMinWattPerMicroSeconds
        {
            get { return slewRatePowerMinWattPerMicroSeconds; }
            set { slewRatePowerMinWattPerMicroSeconds = value; }
        }

        private double slewRatePowerMaxWattPerMicroSeconds = 1E-5;
        public double SlewRatePowerMaxWattPerMicroSeconds
        {
            get { return slewRatePowerMaxWattPerMicroSeconds; }
            set { slewRatePowerMaxWattPerMicroSeconds = value; }
        }

        /// <summary>
        /// Copies every stored value into a new InstrumentLimits, one property at a time; OPPMax
        /// and LoadPowerLimit follow because PowerLimit is copied. The range lists are rebuilt as
        /// new lists holding the same strings, so adding or removing ranges on the copy leaves the
        /// original untouched. A property added to this class is copied only if a matching line is
        /// added here, and both range lists must be non-null.
        /// </summary>
        public InstrumentLimits Duplicate()
        {
            InstrumentLimits iln = new InstrumentLimits();

            iln.SequenceRepeatMin = this.SequenceRepeatMin;
            iln.SequenceRepeatMax = this.SequenceRepeatMax;
            iln.SequenceConditionTimeoutMin = this.SequenceConditionTimeoutMin;
            iln.SequenceConditionTimeoutMax = this.SequenceConditionTimeoutMax;
            iln.SequenceDelayMin = this.SequenceDelayMin;
            iln.SequenceDelayMax = this.SequenceDelayMax;
            iln.VoltageRangeAutoMin = this.VoltageRangeAutoMin;
            iln.VoltageRangeAutoMax = this.VoltageRangeAutoMax;
            iln.SlewRateCurrentMinAmpPerMicroSeconds = this.SlewRateCurrentMinAmpPerMicroSeconds;
            iln.SlewRateCurrentMaxAmpPerMicroSeconds = this.SlewRateCurrentMaxAmpPerMicroSeconds;
            iln.SlewRateVoltageMinVoltPerMicroSeconds = this.SlewRateVoltageMinVoltPerMicroSeconds;
            iln.SlewRateVoltageMaxVoltPerMicroSeconds = this.SlewRateVoltageMaxVoltPerMicroSeconds;
            iln.SlewRatePowerMinWattPerMicroSeconds = this.SlewRatePowerMinWattPerMicroSeconds;
            iln.SlewRatePowerMaxWattPerMicroSeconds = this.SlewRatePowerMaxWattPerMicroSeconds;
            iln.DelayMin = this.DelayMin;
            iln.DelayMax = this.DelayMax;
            iln.StepSizeMin = this.StepSizeMin;
            iln.StepSizeMax = this.StepSizeMax;
            iln.MathMinM = this.MathMinM;
            iln.MathMaxM = this.MathMaxM;
            iln.CountMin = this.CountMin;
            iln.CountMax = this.CountMax;
            iln.BufferSize = this.BufferSize;
            iln.MeasurePeriodMin = this.MeasurePeriodMin;
            iln.MeasurePeriodMax = this.MeasurePeriodMax;
            iln.MeasurePeriodPLCMin = this.MeasurePeriodPLCMin;
            iln.MeasurePeriodPLCMax = this.MeasurePeriodPLCMax;
            iln.OCPMin = this.OCPMin;
            iln.OCPMax = this.OCPMax;
            iln.OVPMin = this.OVPMin;
            iln.OVPMax = this.OVPMax;
            iln.OPPMin = this.OPPMin;
            iln.PowerLimit = this.PowerLimit;
            iln.LoadCurrentLimit = this.LoadCurrentLimit;
            iln.LoadResistanceLimitMin = this.LoadResistanceLimitMin;
            iln.LoadResistanceLimitMax = this.LoadResistanceLimitMax;
            iln.MeasuredResistanceLimitMin = this.MeasuredResistanceLimitMin;
            iln.MeasuredResistanceLimitMax = this.MeasuredResistanceLimitMax;
            iln.CurrentRanges = new List<string>();
            foreach (string s in this.CurrentRanges)
            {
                iln.CurrentRanges.Add(s);
            }
            iln.VoltageRanges = new List<string>();
            foreach (string s in this.VoltageRanges)
            {
                iln.VoltageRanges.Add(s);
            }

            return iln;
        }

    }

    /// <summary>
    /// Describes one front-panel action: a label, a command with its parameter, descriptive text,
    /// example rows, flags for how it is sent, and the option and unit lists a parameter may take.
    /// The constructor sets only Label to "-" and UnitsLabel to a space. The other strings and both
    /// lists stay null, and ExampleList stays null until Examples is first assigned.
    /// </summary>
    public class SoftKey : ISettingsItem
    {
        public SoftKey()
        {
            label = "-";
            unitsLabel = " ";
        }

        private string label;
        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        private string command;
        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        private string param;
        public string Param
        {
            get { return param; }
            set { param = value; }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Assigning Examples also parses it into ExampleList, replacing any earlier list; an empty
        /// string leaves an empty list.
        /// </summary>
        private string examples;
        public string Examples
        {
            get { return examples; }
            set
            {
                examples = value;
                exampleList = new List<Example>();
                if (examples != "")
                {
                    // The text is XML-unescaped first. The two-character sequences backslash-n and
                    // backslash-t then become a real newline and tab, and the result is split into
                    // one line per example. For instance, "A\tfirst\nB" written with literal
                    // backslashes gives two rows: Command A with Description first, and Command B
                    // with no Description. A trailing backslash-n produces a final row whose
                    // Command is empty.
                    string[] lines = Utility.StringHelpers.XmlUnEscape(value).Replace("\\n", "\n").Replace("\\t","\t").Split('\n');
                    for (int i=0; i < lines.Length; i++)
                    {
                        Example e = new Example();
                        if (lines[i].Contains('\t'))
                        {
                            // Only the first two tab-separated fields are used, so any text after
                            // a second tab is dropped. A line without a tab leaves Description
                            // null.
                            string[] el = lines[i].Split('\t');
                            e.Command = el[0];
                            e.Description = el[1];
                        }
                        else
                        {
                            e.Command = lines[i];
                        }
                        exampleList.Add(e); 
                    }
                }
            }
        }

        private List<Example> exampleList;
        /// <summary>
        /// This property has no setter and is skipped by XmlSerializer; the Examples setter builds
        /// it instead of it being stored.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Example> ExampleList
        {
            get { return exampleList; }
        }

        private bool sendChannel;
        public bool SendChannel
        {
            get { return sendChannel; }
            set { sendChannel = value; }
        }

        private bool query;
        public bool Query
        {
            get { return query; }
            set { query = value; }
        }

        private bool canExecute;
        public bool CanExecute
        {
            get { return canExecute; }
            set { canExecute = value; }
        }

        private bool queryMode;
        public bool QueryMode
        {
            get { return queryMode; }
            set { queryMode = value; }
        }

        /// <summary>
        /// The field is named set, which C# allows because set is only a contextual keyword; inside
        /// the setter below, set refers to this field.
        /// </summary>
        private bool set;
        public bool Set
        {
            get { return set; }
            set { set = value; }
        }

        /// <summary>
        /// Inside the setter, value is the implicit parameter, so this.value is needed to reach the
        /// field; the getter has no such parameter and returns the field.
        /// </summary>
        private double value;
        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }



        private int numParams;

        public int NumParams
        {
            get { return numParams; }
            set { numParams = value; }
        }

        private string unitsLabel;
        public string UnitsLabel
        {
            get { return unitsLabel; }
            set { unitsLabel = value; }
        }

        private List<string> options;
        public List<string> Options
        {
            get { return options; }
            set { options = value; }
        }


        private List<string> units;
        public List<string> Units
        {
            get { return units; }
            set { units = value; }
        }

        private SoftKeyParameterType parameterType;
        public SoftKeyParameterType ParameterType
        {
            get { return parameterType; }
            set { parameterType = value; }
        }

        /// <summary>
        /// Replaces each non-null text field, and each entry of Options and Units, with its
        /// XML-unescaped form in place. Examples is not touched here because its setter already
        /// unescapes the text when building ExampleList; the stored Examples string itself stays
        /// escaped.
        /// </summary>
        internal void UnEscapeStrings()
        {
            if (this.Label != null) { this.Label = Utility.StringHelpers.XmlUnEscape(this.Label); }
            if (this.Command != null) { this.Command = Utility.StringHelpers.XmlUnEscape(this.Command); }
            if (this.Description != null) { this.Description = Utility.StringHelpers.XmlUnEscape(this.Description); }
            if (this.Param != null) { this.Param = Utility.StringHelpers.XmlUnEscape(this.Param); }
            if (this.UnitsLabel != null) { this.UnitsLabel = Utility.StringHelpers.XmlUnEscape(this.UnitsLabel); }
            if (this.Options != null && this.Options.Count > 0)
            {
                for (int i=0; i < this.Options.Count; i++)
                {
                    this.Options[i] = Utility.StringHelpers.XmlUnEscape(this.Options[i]);
                }
            }
            if (this.Units != null && this.Units.Count > 0)
            {
                for (int i=0; i < this.Units.Count; i++)
                {
                    this.Units[i] = Utility.StringHelpers.XmlUnEscape(this.Units[i]);
                }
            }
        }
    }

    /// <summary>
    /// One row parsed from SoftKey.Examples; Description stays null when the source line has no
    /// tab.
    /// </summary>
    public class Example
    {
        public string Command { get; set; }

        public string Description { get; set; }

        internal void UnEscapeStrings()
        {
            if (this.Command != null) { this.Command = Utility.StringHelpers.XmlUnEscape(this.Command); }
            if (this.Description != null) { this.Description = Utility.StringHelpers.XmlUnEscape(this.Description); }
        }

    }


    /// <summary>
    /// A node in the menu tree, holding nested SubMenus and leaf SoftKeys that Children exposes
    /// together. The constructor starts both lists empty and sets Label to "-".
    /// </summary>
    public class SubMenu : ISettingsItem
    {
        public SubMenu()
        {
            label = "-";
            subMenu = new List<SubMenu>();
            otherSettings = new List<SoftKey>();
        }

        private string label;
        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        private List<SubMenu> subMenu;
        public List<SubMenu> Menu
        {
            get { return subMenu; }
            set { subMenu = value; }
        }

        private List<SoftKey> otherSettings;
        public List<SoftKey> OtherSettings
        {
            get { return otherSettings; }
            set { otherSettings = value; }
        }

        /// <summary>
        /// Concat is deferred, so Children reflects the lists as they stand when enumerated,
        /// yielding all submenus before all soft keys.
        /// </summary>
        public IEnumerable<ISettingsItem> Children { get { return subMenu.Concat<ISettingsItem>(otherSettings); } }

        /// <summary>
        /// Unescapes Label, then recurses depth-first into each nested SubMenu before the SoftKeys
        /// in OtherSettings.
        /// </summary>
        internal void UnEscapeStrings()
        {
            this.Label = Utility.StringHelpers.XmlUnEscape(this.Label);
            if (this.Menu != null && this.Menu.Count > 0)
            {
                for (int i=0; i < this.Menu.Count; i++)
                {
                    this.Menu[i].UnEscapeStrings();
                }
            }
            if (this.OtherSettings != null && this.OtherSettings.Count > 0)
            {
                for (int i = 0; i < this.OtherSettings.Count; i++)
                {
                    this.OtherSettings[i].UnEscapeStrings();
                }
            }
        }
    }

    /// <summary>
    /// Unknown is the first member, so it is the enum's default value of 0 and matches what
    /// GenericInstrument assigns in its constructor.
    /// </summary>
    public enum InstrumentModel
    {
        Unknown,
        SMU4001,
        SMU4201,
    }

    /// <summary>
    /// None is the default value of 0, the same value GenericInstrument assigns in its constructor.
    /// </summary>
    public enum InstrumentType
    {
        None,
        Simulation,  
        SMU,
        HCPS,
        HVPSMini,

    }

    /// <summary>
    /// None is the value a SoftKey's ParameterType holds until it is set.
    /// </summary>
    public enum SoftKeyParameterType
    {
        None,
        Number,
        String,
        List,

    }

    /// <summary>
    /// Describes one instrument mode, keyed by ModeReturned, which GenericInstrument.GetLookup
    /// matches exactly, together with its level and measurement tables. The constructor gives every
    /// string except ModeCmdHeader a non-null default, so only ModeCmdHeader starts null. HasOutput
    /// starts true, and HasLimit and HasSecondary start false.
    /// </summary>
    public class LookUp
    {
        public LookUp()
        {
            ModeReturned = "";
            Name = "";
            HasOutput = true;
            ModeCmd = "";
            LevelLookup = new List<LevelLookup>();
            MeasureLookup = new List<MeasureLookup>();
            LevelUnit = "";
            HasLimit = false;
            HasSecondary = false;
            LimitCmd = "";
            LimitUnit = "";
            SourceName = "Source";
            LimitName = "Limit";
        }

        public string ModeReturned { get; set; }

        public string Name { get; set; }

        public bool HasOutput { get; set; }

        public string ModeCmdHeader { get; set; }

        public string ModeCmd { get; set; }

        public List<LevelLookup> LevelLookup  { get; set; }

        public List<MeasureLookup> MeasureLookup { get; set; }

        public string LevelUnit { get; set; }

        public bool HasLimit { get; set; }

        public bool HasSecondary { get; set; }

        public string LimitCmd { get; set; }

        public string LimitUnit { get; set; }

        public string SourceName { get; set; }

        public string LimitName { get; set; }

        /// <summary>
        /// Returns the Unit of the first MeasureLookup whose Measure starts with measurement, so
        /// the argument may be a prefix of the stored name and list order decides between several
        /// matches. With rows CURR:DC then CURR:AC, GetUnit("CURR") returns the CURR:DC unit. When
        /// nothing matches, the result is an empty string, not null.
        /// </summary>
        public string GetUnit(string measurement)
        {
            foreach (MeasureLookup me in MeasureLookup)
            {
                // StartsWith(string) without a comparison argument uses the current culture's
                // rules, not ordinal comparison.
                if (me.Measure.StartsWith(measurement))
                {
                    return me.Unit;
                }
            }
            return "";
        }

        /// <summary>
        /// Performs the same prefix search over LevelLookup by Mode, returning the first matching
        /// row, or null when none matches.
        /// </summary>
        public LevelLookup? GetLevel(string levelMode)
        {
            foreach (LevelLookup level in LevelLookup)
            {
                if (level.Mode.StartsWith(levelMode))
                {
                    return level;
                }
            }
            return null;
        }



    }

    /// <summary>
    /// One level setting within a mode; GetLevel matches on Mode, and HasLevel, LevelCmd and
    /// Level2Cmd default to false and empty strings.
    /// </summary>
    public class LevelLookup
    {
        public LevelLookup()
        {
            Name = "";
            Mode = "";
            HasLevel = false;
            LevelCmd = "";
            Level2Cmd = "";
        }
        public string Name {  get; set; }

        public string Mode { get; set;  }

        public bool HasLevel { get; set; }

        public string LevelCmd { get; set; }
        public string Level2Cmd { get; set; }
    }

    /// <summary>
    /// One measurement row; GetUnit matches a prefix of Measure and returns Unit, and both start as
    /// empty strings.
    /// </summary>
    public class MeasureLookup
    {
        public MeasureLookup()
        {
            Measure = "";
            Unit = "";
        }

        public string Measure { get; set; }

        public string Unit { get; set; }
    }


}
