/*
 * Entry for current measurement in the easy setup. It gives a fixed name and info text and reports
 * 0 for both limits. It accepts any value and counts as changed when it is flagged changed or is
 * still new.
 */
namespace SMU.Model.EasySetup
{
    public class EasySetupAmmeter : ModelBase, IEasySetup
    {
        public EasySetupAmmeter()
        { }

        public override double Min
        {
            get
            {
                return 0;
            }
        }

        public override double Max
        {
            get
            {
                return 0;
            }
        }
        public string Info => "Current measurement through the input connectors.";
        public string Name => "Ammeter";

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
