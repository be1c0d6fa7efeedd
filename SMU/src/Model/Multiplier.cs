/*
 * Defines SI prefix multipliers from femto to peta, plus MultiplierNone for an unscaled value.
 * Each exposes a Name, a one-character Unit symbol (empty for none) and the factor Value. ToString
 * returns the symbol, so a prefix can be shown directly before a unit name. Callers scale a number
 * by multiplying it by Value, as CurrentRange does with its bounds.
 */
namespace SMU.Model {
    /// <summary>
    /// Identity factor 1.0 with empty name and symbol, used where no scaling is wanted, as in the
    /// Duplicate methods and the fixed current ranges.
    /// </summary>
    public class MultiplierNone : IMultiplier {
        public string Name {
            get {
                return "";
            }

        }
        public string Unit {
            get {
                return "";
            }
        }
        public double Value {
            get {
                return 1.0;
            }
        }
        public override string ToString() {
            return Unit;
        }
    }
    /// <summary>
    /// Example: 5 with Milli gives 5 * 0.001 = 0.005.
    /// </summary>
    public class Milli : IMultiplier {
        public string Name {
            get {
                return "Milli";
            }

        }
        public string Unit {
            get {
                return "m";
            }
        }
        public double Value {
            get {
                return 0.001;
            }
        }
        public override string ToString() {
            return Unit;
        }
    }
    /// <summary>
    /// The symbol is the non-ASCII character µ rather than the letter u.
    /// </summary>
    public class Micro : IMultiplier {
        public string Name {
            get {
                return "Micro";
            }

        }
        public string Unit {
            get {
                return "µ";
            }
        }
        public double Value {
            get {
                return 0.000001;
            }
        }
        public override string ToString() {
            return Unit;
        }
    }
    /// <summary>
    /// The small factors are written as decimal literals; the large ones further down use exponent
    /// form, such as 1e3.
    /// </summary>
    public class Nano : IMultiplier {
        public string Name {
            get {
                return "Nano";
            }

        }
        public string Unit {
            get {
                return "n";
            }
        }
        public double Value {
            get {
                return 0.000000001;
            }
        }

        public override string ToString() {
            return Unit;
        }
    }
    /// <summary>
    /// Example: 3 with Pico gives 3e-12.
    /// </summary>
    public class Pico : IMultiplier {
        public string Name {
            get {
                return "Pico";
            }

        }
        public string Unit {
            get {
                return "p";
            }
        }
        public double Value {
            get {
                return 0.000000000001;
            }
        }

        public override string ToString() {
            return Unit;
        }
    }
    /// <summary>
    /// 1e-15, the smallest factor here.
    /// </summary>
    public class Femto : IMultiplier {
        public string Name {
            get {
                return "Femto";
            }

        }
        public string Unit {
            get {
                return "f";
            }
        }
        public double Value {
            get {
                return 0.000000000000001;
            }
        }

        public override string ToString() {
            return Unit;
        }
    }
    /// <summary>
    /// Example: 2.2 with Kilo gives 2200.
    /// </summary>
    public class Kilo : IMultiplier {
        public string Name {
            get {
                return "Kilo";
            }

        }
        public string Unit {
            get {
                return "k";
            }
        }
        public double Value {
            get {
                return 1e3;
            }
        }
        public override string ToString() {
            return Unit;
        }

    }
    /// <summary>
    /// The symbol is upper-case M, distinct from Milli's lower-case m.
    /// </summary>
    public class Mega : IMultiplier {
        public string Name {
            get {
                return "Mega";
            }

        }
        public string Unit {
            get {
                return "M";
            }
        }
        public double Value {
            get {
                return 1e6;
            }
        }
        public override string ToString() {
            return Unit;
        }

    }
    /// <summary>
    /// Example: 1.5 with Giga gives 1.5e9.
    /// </summary>
    public class Giga : IMultiplier {
        public string Name {
            get {
                return "Giga";
            }

        }
        public string Unit {
            get {
                return "G";
            }
        }
        public double Value {
            get {
                return 1e9;
            }
        }
        public override string ToString() {
            return Unit;
        }
    }
    /// <summary>
    /// 1e12, the inverse of Pico's factor.
    /// </summary>
    public class Tera : IMultiplier {
        public string Name {
            get {
                return "Tera";
            }

        }
        public string Unit {
            get {
                return "T";
            }
        }
        public double Value {
            get {
                return 1e12;
            }
        }
        public override string ToString() {
            return Unit;
        }
    }
    /// <summary>
    /// The symbol is upper-case P; 1e15 is the largest factor here.
    /// </summary>
    public class Peta : IMultiplier {
        public string Name {
            get {
                return "Peta";
            }

        }
        public string Unit {
            get {
                return "P";
            }
        }
        public double Value {
            get {
                return 1e15;
            }
        }
        public override string ToString() {
            return Unit;
        }
    }

}
