/*
 * VoltageRange is the base for voltage ranges with a minimum and maximum magnitude in volts. From
 * these it derives a symmetric source limit and two compliance bands as Range objects, plus a
 * fixed info text. VoltageRangeAuto instead takes its bounds from instrument limits and reports a
 * minimum no lower than AutoMinLimit. The fixed subclasses follow the same pattern as the current
 * ranges; for example 2V spans 0.2 to 2.1.
 */
using System;

namespace SMU.Model
{
    public abstract class VoltageRange : ModelBase, IRange
    {

        private IUnits units;
        private double autoMinLimit;

        internal double min; internal double max;
        internal string name, info;

        /// <summary>
        /// min and max are scaled by multiplier.Value before they are stored, and AutoMinLimit
        /// starts at the scaled min.
        /// </summary>
        public VoltageRange(double min, double max, IMultiplier multiplier, string name)
        {
            this.min = min * multiplier.Value;
            this.max = max * multiplier.Value;

            AutoMinLimit = this.min;

            this.name = name;

            // Units must be set before info is built, because the three Range properties read it.
            this.Units = new Volt();
            // info is built once here, so later SetMin or SetMax calls leave it unchanged. For 2V
            // the source is -2.1 to 2.1 and compliance is -2.1 to -0.2 and 0.2 to 2.1.
            info = string.Format("Source {0} Compliance {1} and {2}", new object[]
            {
                SourceLimit,
                ComplianceLowerLimit,
                ComplianceUpperLimit
            });
        }

        public IUnits Units
        {
            get
            {
                return this.units;
            }
            private set
            {
                units = value;
                RaisePropertyChanged("Units");
            }
        }
        public double AutoMinLimit
        {
            get
            {
                return autoMinLimit;
            }
            set
            {
                autoMinLimit = value;
                RaisePropertyChanged("AutoMinLimit");
            }
        }

        public override double Min
        {
            get
            {
                return min;
            }
        }

        public override double Max
        {
            get
            {
                return max;
            }
        }

        public virtual bool Auto
        {
            get
            {
                return false;
            }
        }

        public string Name {
            get
            {
                return name;
            }
        }

        public string Info
        {
            get
            {
                return info;
            }
        }

        /// <summary>
        /// Each access builds a new Range from the current Min and Max, which a subclass may
        /// override, as VoltageRangeAuto does.
        /// </summary>
        public Range SourceLimit
        {
            get
            {
                return new Range(-Max, Max, Units);
            }
        }

        public Range ComplianceLowerLimit
        {
            get
            {
                return new Range(-Max, -Min, Units);
            }
        }

        public Range ComplianceUpperLimit
        {
            get
            {
                return new Range(Min, Max, Units);
            }
        }

        /// <summary>
        /// Only the field changes and no event is raised, so callers raise Min or Max themselves,
        /// as VoltageRangeAuto.SetInstrument does.
        /// </summary>
        internal void SetMin(double min)
        {
            this.min = min; 
        }

        internal void SetMax(double max)
        {
            this.max = max; 
        }

        public override string ToString()
        {
            return Info;
        }

        public double GetMax()
        {
            return SourceLimit.Max;
        }

        /// <summary>
        /// Returns the lower end of the source limit, which is -Max rather than Min.
        /// </summary>
        public double GetMin()
        {
            return SourceLimit.Min;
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

    public class VoltageRangeAuto : VoltageRange
    {
        /// <summary>
        /// The instrument's limits replace the base bounds of 0.002 to 210 at once. AutoMinLimit
        /// keeps the value the base constructor derived from 0.002, and info is replaced with "Auto
        /// Range".
        /// </summary>
        public VoltageRangeAuto(Instrument.GenericInstrument settings) : base(0.002, 210d, new MultiplierNone(), "Auto")
        {
            this.info = string.Format("{0} Range", Name);
            this.SetInstrument(settings);
        }

        /// <summary>
        /// Returns the larger of the stored min and AutoMinLimit; for example, a stored 0.001 with
        /// AutoMinLimit 0.002 gives 0.002.
        /// </summary>
        public override double Min
        {
            get
            {
                if(base.Min > AutoMinLimit)
                {
                    return base.Min;
                }
                else 
                {
                    return AutoMinLimit;
                }
            }
        }

        public override bool Auto
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the auto min and max from settings.Limits inside a BeginInit/EndInit pair. It
        /// raises Min and Max itself because SetMin and SetMax raise nothing, and always returns an
        /// empty string.
        /// </summary>
        public string SetInstrument(Instrument.GenericInstrument settings)
        {
            this.BeginInit();
            this.SetMin(settings.Limits.VoltageRangeAutoMin);
            this.SetMax(settings.Limits.VoltageRangeAutoMax);
            this.RaisePropertyChanged("Min");
            this.RaisePropertyChanged("Max", true, true, false);
            EndInit();
            return "";
        }
    }

    public class VoltageRange20mV : VoltageRange
    {
        public VoltageRange20mV() : base(2.0E-3, 21.0E-3, new MultiplierNone(), "20mV")
        {
        }
    }

    public class VoltageRange200mV : VoltageRange
    {
        public VoltageRange200mV() : base(20.0E-3, 210.0E-3, new MultiplierNone(), "200mV")
        {
        }
    }

    public class VoltageRange2V : VoltageRange
    {
        public VoltageRange2V() : base(0.2, 2.1, new MultiplierNone(), "2V")
        {
        }
    }

    public class VoltageRange20V : VoltageRange
    {
        public VoltageRange20V() : base(2, 21.0, new MultiplierNone(), "20V")
        {
        }
    }

    public class VoltageRange200V : VoltageRange
    {
        public VoltageRange200V() : base(20, 210.0, new MultiplierNone(), "200V")
        {
        }
    }
}
