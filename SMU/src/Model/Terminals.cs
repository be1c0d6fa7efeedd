/*
 * Three fixed terminal wiring choices, each with a display Name, which ToString returns, and an
 * Info text split into two lines by \r\n that says how the main and sense terminals are used.
 */
namespace SMU.Model
{
    public class TwoWire : ITerminals
    {
        public string Info => "MAIN terminals = Vsource & sense\r\nSENSE terminals = Not used";

        public string Name => "2 Wire";

        public override string ToString()
        {
            return Name;
        }

        public TwoWire()
        { }
    }

    public class TwoWireGuard : ITerminals
    {
        /// <summary>
        /// Here the SENSE HI terminal serves as the guard rather than sensing.
        /// </summary>
        public string Info => "MAIN terminals = Vsource & sense\r\nSENSE HI terminal = Guard";

        public string Name => "2W + Guard";

        public override string ToString()
        {
            return Name;
        }

        public TwoWireGuard()
        { }
    }

    public class FourWire : ITerminals
    {
        public string Info => "MAIN terminals = Vsource & Isense\r\nSENSE terminals = Vsense";

        public string Name => "4 Wire";

        public override string ToString()
        {
            return Name;
        }

        public FourWire()
        { }
    }
}
