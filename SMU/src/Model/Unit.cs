using Instrument;

namespace SMU.Model
{
    /// <summary>
    /// An abstraction of a electrical, or related units/quantity
    /// </summary>
    public abstract class Units : ModelBase, IUnits
    {
        public abstract string Name { get; }

        public abstract MeasurementType Type { get; }

        public abstract string Unit { get; }

        public Units()
        { }

        /// <summary>
        /// Units are labels only: Min and Max are 0 and every value passes validation.
        /// </summary>
        public override double Min => 0;

        public override double Max => 0;

        public override string ToString()
        {
            return Unit;
        }

        public override bool Changed()
        {
            return HasChanged || New;
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }
    }

    public class Volt : Units
    {
        public Volt()
        { }

        public override string Name => "Volt";

        public override MeasurementType Type => MeasurementType.Voltage;

        public override string Unit => "V";
    }

    public class Amp : Units
    {
        public Amp()
        { }

        public override string Name => "Amp";

        public override MeasurementType Type => MeasurementType.Current;

        public override string Unit => "A";
    }

    public class Watt : Units
    {
        public Watt()
        { }

        public override string Name => "Watt";

        public override MeasurementType Type => MeasurementType.Power;

        public override string Unit => "W";
    }

    public class Ohm : Units
    {
        public Ohm()
        { }

        public override string Name => "Ohm";

        public override MeasurementType Type => MeasurementType.Resistance;

        /// <summary>
        /// The label spells out "Ohm" rather than using a symbol.
        /// </summary>
        public override string Unit => "Ohm";
    }

    /// <summary>
    /// An abstraction of a rate, or related units/quantity in relation to time, assuming IMultipler for time is seconds
    /// </summary>
    public class VoltPerTime : Volt, IRate
    {
        public VoltPerTime() : base()
        { }

        public override string Name => "Voltage Rate";

        public override MeasurementType Type => MeasurementType.Voltage;

        public override string Unit => "V/s";

        /// <summary>
        /// The multiplier's string form is placed before "s". A multiplier that prints as "m" gives
        /// "V/ms".
        /// </summary>
        public string UnitPerTime(IMultiplier multiplier)
        {
            return string.Format("V/{0}s", multiplier);
        }
    }
    /// <summary>
    /// An abstraction of a rate, or related units/quantity in relation to time, assuming IMultipler for time is seconds
    /// </summary>
    public class AmpPerTime : Amp, IRate
    {
        public AmpPerTime() : base()
        { }

        public override string Name => "Current Rate";

        public override MeasurementType Type => MeasurementType.Current;

        public override string Unit => "A/s";

        public string UnitPerTime(IMultiplier multiplier)
        {
            return string.Format("A/{0}s", multiplier);
        }
    }
    /// <summary>
    /// An abstraction of a rate, or related units/quantity in relation to time, assuming IMultipler for time is seconds
    /// </summary>
    public class WattPerTime : Watt, IRate
    {
        public WattPerTime() : base()
        { }

        public override string Name => "Power Rate";

        /// <summary>
        /// Type reports Voltage here even though the unit is watts per second.
        /// </summary>
        public override MeasurementType Type => MeasurementType.Voltage;

        public override string Unit => "W/s";

        public string UnitPerTime(IMultiplier multiplier)
        {
            return string.Format("W/{0}s", multiplier);
        }
    }
}
