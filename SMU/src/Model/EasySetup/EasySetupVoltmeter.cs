/*
 * Voltmeter preset with no terminals or sources to configure: it only supplies a name, an info
 * text, zero bounds and change tracking, and it accepts any value.
 */
using Instrument;
using System.Xml.Serialization;

namespace SMU.Model.EasySetup
{
    public class EasySetupVoltmeter : ModelBase, IEasySetup
    {
        // CONSTRUCTORS

        public EasySetupVoltmeter()
        {

        }
        public override double Min => 0.0;

        public override double Max => 0.0;

        public string Info => "Voltage measurement through the input connectors.";

        public string Name => "Voltmeter";


        // PUBLIC METHODS
        public override bool Changed()
        {
            return HasChanged || New;
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }

    }
}
