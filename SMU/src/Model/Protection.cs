using System;
using System.ComponentModel;
using Instrument;

namespace SMU.Model
{
    /// <summary>
    /// The three output protections of a mode: over-current (OCP), over-voltage (OVP) and
    /// over-power (OPP). Each starts enabled at the instrument's maximum level.
    /// </summary>
    public class Protection : ModelBase
    {
        private OverCurrentProtection ocp;
        private OverVoltageProtection ovp;
        private OverPowerProtection opp;

        public Protection(GenericInstrument settings)
        {
            // All values are stored as entered so that an out-of-range entry stays visible to
            // validation instead of being dropped.
            ocp = new OverCurrentProtection(settings, true);
            ocp.SetCurrent(settings.Limits.OCPMax);
            ovp = new OverVoltageProtection(settings, true);
            ovp.SetVoltage(settings.Limits.OVPMax);
            opp = new OverPowerProtection(settings, true);
            opp.SetPower(settings.Limits.OPPMax);
            ocp.PropertyChanged += OCP_PropertyChanged;
            ovp.PropertyChanged += OVP_PropertyChanged;
            opp.PropertyChanged += OPP_PropertyChanged;
            HasChanged = false;
        }

        #region Cascade Code

        private void OCP_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Child_PropertyChanged(e.PropertyName, nameof(OCPValue));
        }

        private void OVP_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Child_PropertyChanged(e.PropertyName, nameof(OVPValue));
        }

        private void OPP_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Child_PropertyChanged(e.PropertyName, nameof(OPPValue));
        }

        /// <summary>
        /// A child's Value is passed on under this object's name for it, for example OCP's Value
        /// as OCPValue. Validation requests are passed on only outside initialisation.
        /// </summary>
        private void Child_PropertyChanged(string propertyName, string valueName)
        {
            switch (propertyName)
            {
                case "Value":
                    RaisePropertyChanged(valueName);
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    break;
            }
        }

        #endregion

        public OverCurrentProtection OCP
        {
            get { return ocp; }
        }

        public OverVoltageProtection OVP
        {
            get { return ovp; }
        }

        public OverPowerProtection OPP
        {
            get { return opp; }
        }

        /// <summary>
        /// The OCP entry text, for example "500mA" or "Disabled". A bad entry throws from the OCP
        /// setter.
        /// </summary>
        public string OCPValue
        {
            get { return OCP.Value; }
            set { OCP.Value = value; }
        }

        public string OVPValue
        {
            get { return OVP.Value; }
            set { OVP.Value = value; }
        }

        public string OPPValue
        {
            get { return OPP.Value; }
            set { OPP.Value = value; }
        }

        /// <summary>
        /// The protections have no level of their own; each child has its own limits.
        /// </summary>
        public override double Min => 0;

        public override double Max => 0;

        public string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            string text = OCP.SetInstrument(settings) + OVP.SetInstrument(settings) + OPP.SetInstrument(settings);
            EndInit();
            return text;
        }

        public void ResetHasChanged()
        {
            HasChanged = false;
            OCP.HasChanged = false;
            OVP.HasChanged = false;
            OPP.HasChanged = false;
        }

        public override bool Changed()
        {
            return HasChanged || New || OCP.Changed() || OVP.Changed() || OPP.Changed();
        }

        /// <summary>
        /// True when all three protection entries are valid.
        /// </summary>
        public override bool IsValidValue(object value)
        {
            return OCP.IsValidValue(OCP.Value) && OVP.IsValidValue(OVP.Value) && OPP.IsValidValue(OPP.Value);
        }
    }
}
