/*
 * Models current ranges in amps. Each range has a minimum and a maximum magnitude, from which a
 * symmetric source limit and two compliance bands are derived. CurrentRange holds the shared
 * logic, and the fixed ranges only supply their bounds. CurrentRangeAuto covers 20nA to 3.15A,
 * caps its maximum at 1.05A in the SC and MR channel modes, and lets AutoMinLimit raise its
 * minimum.
 */
using System;

namespace SMU.Model {
    public class CurrentRangeAuto : CurrentRange {
        /// <summary>
        /// The base constructor builds info from these bounds, and this constructor then replaces
        /// it.
        /// </summary>
        public CurrentRangeAuto(CHNL_MODE mode) : base(20e-9, 3.15, new MultiplierNone(), "Auto") {
            this.info = $"{this.Name} Range";
            // In SC and MR modes the maximum drops to 1.05 after construction, and info is
            // rewritten to say so.
            if (mode == CHNL_MODE.CHNL_MODE_SC || mode == CHNL_MODE.CHNL_MODE_MR) {
                this.SetMax(1.05);
                this.info = $"{this.Name} Range (Auto limited to 1.05A)";
            }
        }

        public override double Min {
            get {
                // Returns the larger of the fixed minimum and AutoMinLimit: an AutoMinLimit of
                // 2e-6 gives 2e-6, while 1e-9 still gives 20e-9.
                if (base.Min > this.AutoMinLimit)
                    return base.Min;
                return this.AutoMinLimit;
            }
        }

        public override bool Auto {
            get => true;
        }
    }

    public abstract class CurrentRange : ModelBase, IRange {
        private IUnits units;
        private double min;
        private double max;
        private double autoMinLimit;

        internal string name;
        internal string info;


        public CurrentRange(double min, double max, IMultiplier multiplier, string name) {
            // Bounds are scaled once by the multiplier, and AutoMinLimit starts equal to the
            // scaled minimum.
            this.min = min * multiplier.Value;
            this.max = max * multiplier.Value;

            this.AutoMinLimit = this.min;

            this.name = name;

            this.Units = new Amp();
            this.name = name;
            // Built once at construction, so a later SetMax leaves this text unchanged.
            this.info = $"Source {this.SourceLimit} Compliance {this.ComplianceLowerLimit} and {this.ComplianceUpperLimit}";
        }

        public IUnits Units {
            get => this.units;
            private set {
                this.units = value;
                this.RaisePropertyChanged(nameof(Units), false);
            }
        }

        public double AutoMinLimit {
            get => this.autoMinLimit;
            set {
                this.autoMinLimit = value;
                this.RaisePropertyChanged(nameof(AutoMinLimit), false);
            }
        }

        public override double Min {
            get => this.min;
        }

        public override double Max {
            get => this.max;
        }

        public virtual bool Auto {
            get => false;
        }

        public string Name {
            get => this.name;
        }

        public string Info {
            get => this.info;
        }

        /// <summary>
        /// Example for the 2mA range (min 200e-6, max 2100e-6): source limit -2.1mA to 2.1mA, lower
        /// compliance -2.1mA to -0.2mA, upper compliance 0.2mA to 2.1mA; each getter builds a new
        /// Range.
        /// </summary>
        public Range SourceLimit {
            get {
                return new Range(-this.Max, this.Max, this.Units);
            }
        }

        public Range ComplianceLowerLimit {
            get {
                return new Range(-this.Max, -this.Min, this.Units);
            }
        }

        public Range ComplianceUpperLimit {
            get {
                return new Range(this.Min, this.Max, this.Units);
            }
        }

        public override string ToString() {
            return this.Info;
        }

        /// <summary>
        /// Changes only max; the info text keeps the value from construction.
        /// </summary>
        internal void SetMax(double value) {
            this.max = value;
        }

        /// <summary>
        /// Read back through SourceLimit, which is built from -Max and Max.
        /// </summary>
        public double GetMax() {
            return this.SourceLimit.Max;
        }

        public double GetMin() {
            return this.SourceLimit.Min;
        }

        public override bool Changed() {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value) {
            return true;
        }

    }

    /// <summary>
    /// Each fixed range runs from one tenth of its nominal value to 1.05 times it, for example 20nA
    /// to 210nA here.
    /// </summary>
    public class CurrentRange200nA : CurrentRange {
        public CurrentRange200nA() : base(20e-9, 210e-9, new MultiplierNone(), "200nA") {
        }
    }

    public class CurrentRange2µA : CurrentRange {
        public CurrentRange2µA() : base(200e-9, 2100e-9, new MultiplierNone(), "2µA") {
        }
    }

    public class CurrentRange20µA : CurrentRange {
        public CurrentRange20µA() : base(2e-6, 21e-6, new MultiplierNone(), "20µA") {
        }
    }

    public class CurrentRange200µA : CurrentRange {
        public CurrentRange200µA() : base(20e-6, 210e-6, new MultiplierNone(), "200µA") {
        }
    }

    public class CurrentRange2mA : CurrentRange {
        public CurrentRange2mA() : base(200e-6, 2100e-6, new MultiplierNone(), "2mA") {
        }
    }
}
