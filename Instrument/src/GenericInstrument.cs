/*
 * Holds the description of one instrument: its identity, the command strings used to query it,
 * display units, two soft keys and two menu trees, status bit masks, a list of mode lookups and an
 * InstrumentLimits object. The constructor builds a disconnected placeholder, and every property
 * is a plain get/set over its field, so callers can overwrite any part after construction.
 * GetLookup maps a mode string to its LookUp entry. UnEscapeStrings walks SoftKeyOne, SoftKeyTwo,
 * Menu and Settings and XML-unescapes their text in place.
 */
using Utility;
using System;
using System.Collections.Generic;

namespace Instrument
{
    public class GenericInstrument
    {
        /// <summary>
        /// Builds the placeholder state that stands until an instrument is known: name "Not
        /// Connected", model Unknown, type None. Fields not assigned here keep their C# defaults.
        /// ModeQueryCommand, IdnKey, GetLSR, GetISR, GetITR and OpAllCommand start null,
        /// NumChannels starts at 0, and every CanGet flag except CanGetOP starts false.
        /// </summary>
        public GenericInstrument()
        {
            name = "Not Connected";
            model = InstrumentModel.Unknown;
            type = InstrumentType.None;

            // The value-query strings default to a single space rather than an empty string.
            getPrimaryValue = " ";
            getSecondaryValue = " ";

            primaryUnits = "Volts";
            secondaryUnits = "Amps";
          
            toggleChannelCommand = "";

            softKeyOne = new SoftKey();
            softKeyTwo = new SoftKey();
            subMenu = new List<SubMenu>();
            otherSettings = new List<SubMenu>();
            allowedSerialNum = "";

            canGetOP = true;

            // The four masks default to distinct single bits (CV 0x1, CC 0x2, OCP 0x4, OVP 0x8),
            // so they never overlap and each can be tested on its own with a bitwise AND; a value
            // of 0x6, for example, has both the CC and OCP bits set.
            ccMask = 0x2;
            cvMask = 0x1;
            ocpMask = 0x4;
            ovpMask = 0x8;

            // Both serial-number lengths start at -1, a value no string length can take.
            minSerialNumberLength = -1;
            serialNumberLength = -1;

            ModeLookup = new List<LookUp>();

            // Each instrument gets its own InstrumentLimits, holding that class's field defaults
            // until replaced.
            Limits = new InstrumentLimits();

        }

        public InstrumentLimits Limits { get; set; }


        /// <summary>
        /// GetLookup searches this list in order, so when two entries share a ModeReturned value
        /// the earlier one wins.
        /// </summary>
        public List<LookUp> ModeLookup { get; set; } 
        
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private InstrumentModel model;
        public InstrumentModel Model
        {
            get { return model; }
            set { model = value; }
        }
       

        private string modeQueryCommand;
        public string ModeQueryCommand
        {
            get { return modeQueryCommand; }
            set { modeQueryCommand = value; }
        }

        private string idnKey;
        public string IdnKey
        {
            get { return idnKey; }
            set { idnKey = value; }
        }

        private string allowedSerialNum;
        public string AllowedSerialNum
        {
            get { return allowedSerialNum; }
            set { allowedSerialNum = value; }
        }

        private int minSerialNumberLength;
        public int MinSerialNumberLength
        {
            get { return minSerialNumberLength; }
            set { minSerialNumberLength = value; }
        }

        private int serialNumberLength;
        public int SerialNumberLength
        {
            get { return serialNumberLength; }
            set { serialNumberLength = value; }
        }

        private InstrumentType type;
        public InstrumentType Type
        {
            get { return type; }
            set { type = value; }
        }

        private int numChannels;
        public int NumChannels
        {
            get { return numChannels; }
            set { numChannels = value; }
        }

        private bool sendChannel;
        public bool SendChannel
        {
            get { return sendChannel; }
            set { sendChannel = value; }
        }

        private string getPrimaryValue;
        public string GetPrimaryValue
        {
            get { return getPrimaryValue; }
            set { getPrimaryValue = value; }
        }

        private string getSecondaryValue;
        public string GetSecondaryValue
        {
            get { return getSecondaryValue; }
            set { getSecondaryValue = value; }
        }

        private string primaryUnits;
        public string PrimaryUnits
        {
            get { return primaryUnits; }
            set { primaryUnits = value; }
        }

        private string secondaryUnits;
        public string SecondaryUnits
        {
            get { return secondaryUnits; }
            set { secondaryUnits = value; }
        }

        private string toggleChannelCommand;
        public string ToggleChannelCommand
        {
            get { return toggleChannelCommand; }
            set { toggleChannelCommand = value; }
        }

        private SoftKey softKeyOne;
        public SoftKey SoftKeyOne
        {
            get { return softKeyOne; }
            set { softKeyOne = value; }
        }

        private SoftKey softKeyTwo;
        public SoftKey SoftKeyTwo
        {
            get { return softKeyTwo; }
            set { softKeyTwo = value; }
        }

        private List<SubMenu> subMenu;
        public List<SubMenu> Menu
        {
            get { return subMenu; }
            set { subMenu = value; }
        }

        private List<SubMenu> otherSettings;
        public List<SubMenu> Settings
        {
            get { return otherSettings; }
            set { otherSettings = value; }
        }

        private bool canGetLSR;
        public bool CanGetLSR
        {
            get { return canGetLSR; }
            set { canGetLSR = value; }
        }

        private string getLSR;
        public string GetLSR
        {
            get { return getLSR; }
            set { getLSR = value; }
        }

        private bool canGetISR;
        public bool CanGetISR
        {
            get { return canGetISR; }
            set { canGetISR = value; }
        }

        private string getISR;
        public string GetISR
        {
            get { return getISR; }
            set { getISR = value; }
        }

        private bool canGetITR;
        public bool CanGetITR
        {
            get { return canGetITR; }
            set { canGetITR = value; }
        }

        private string getITR;
        public string GetITR
        {
            get { return getITR; }
            set { getITR = value; }
        }

        private bool canGetOP;
        public bool CanGetOP
        {
            get { return canGetOP; }
            set { canGetOP = value; }
        }

        private int ccMask;
        public int CCMask
        {
            get { return ccMask; }
            set { ccMask = value; }
        }

        private int cvMask;
        public int CVMask
        {
            get { return cvMask; }
            set { cvMask = value; }
        }

        private int ocpMask;
        public int OCPMask
        {
            get { return ocpMask; }
            set { ocpMask = value; }
        }

        private int ovpMask;
        public int OVPMask
        {
            get { return ovpMask; }
            set { ovpMask = value; }
        }

        private bool hasOpall;
        public bool HasOpall
        {
            get { return hasOpall; }
            set { hasOpall = value; }
        }

        private string opAllCommand;
        public string OpAllCommand
        {
            get { return opAllCommand; }
            set { opAllCommand = value; }
        }


        /// <summary>
        /// Equals, GetHashCode and ToString only defer to object. Equality is therefore by
        /// reference, and ToString returns the type name.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string? ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Linear search comparing each entry's ModeReturned with mode by exact, case-sensitive
        /// string equality. It returns the first match, or null when nothing matches or ModeLookup
        /// is empty.
        /// </summary>
        public LookUp? GetLookup(string mode)
        {
            foreach (LookUp lu in this.ModeLookup)
            {
                if (lu.ModeReturned == mode)
                {
                    return lu;
                }
            }

            return null;
        }

        /// <summary>
        /// Pushes XML unescaping through the whole tree: both soft keys first, then each Menu entry
        /// and each Settings entry, and each of those recurses into its own children. SoftKeyOne
        /// and SoftKeyTwo are dereferenced without a null check, so both must be set. Menu and
        /// Settings are skipped when null or empty.
        /// </summary>
        public void UnEscapeStrings()
        {
            this.SoftKeyOne.UnEscapeStrings();
            this.SoftKeyTwo.UnEscapeStrings();

            if (this.Menu != null && this.Menu.Count > 0) 
            {
                for (int i=0; i < Menu.Count; i++)
                {
                    Menu[i].UnEscapeStrings();
                }
            }

            if (this.Settings != null && this.Settings.Count > 0)
            {
                for (int i = 0; i < this.Settings.Count; i++)
                {
                    this.Settings[i].UnEscapeStrings();
                }
            }
        }
    }
}
