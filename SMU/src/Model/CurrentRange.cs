/*
 * Fixed current ranges. Each subclass passes the CurrentRange base a lower figure, an upper
 * figure, a MultiplierNone and a display name. The upper figure is 5% above nominal and the lower
 * is one tenth of nominal, so 20mA gives 2.0E-3 to 21.0E-3.
 */
using Instrument;

namespace SMU.Model
{
    public class CurrentRange20mA :CurrentRange
    {
        public CurrentRange20mA()
            : base(2.0E-3, 21.0E-3, new MultiplierNone(), "20mA")
        {
        }
    }

    public class CurrentRange200mA : CurrentRange
    {
        public CurrentRange200mA()
            : base(20.0E-3, 210.0E-3, new MultiplierNone(), "200mA")
        { }
    }

    public class CurrentRange1A : CurrentRange
    {
        public CurrentRange1A()
            : base(.1, 1.05, new MultiplierNone(), "1A")
        {

        }

    }

    public class CurrentRange3A : CurrentRange
    {
        public CurrentRange3A()
            : base(0.3, 3.15, new MultiplierNone(), "3A")
        {
        }
    }
}
