using System;
using System.Collections.Generic;
using Instrument;

namespace SMU.Model.Data
{
    /// <summary>
    /// Interface for function definitions.
    /// </summary>
    public interface IFunction
    {
        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        double Evaluate(double point);

        /// <summary>
        /// Returns the operation for the parser to classify operations.
        /// </summary>
        static abstract Operator Operation
        {
            get;
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static abstract string HelpText
        {
            get;
        }
    }

    /// <summary>
    /// Ignores the point and always returns Math.PI.
    /// </summary>
    public class PI : IFunction
    {
        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.PI;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "PI = 3.14159...";
            }
        }

        public double Evaluate(double point)
        {
            return Math.PI;
        }
    }

    /// <summary>
    /// Function object for a value.
    /// </summary>
    public class Value : IFunction
    {
        private double d;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">Value the object should contain.</param>
        public Value(double value)
        {
            this.d = value;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.VALUE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Constant";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return this.d;
        }

        /// <summary>
        /// Negates the number.
        /// </summary>
        public void Negate()
        {
            // Changes this instance in place, so every expression sharing this Value sees the new
            // sign.
            this.d = -this.d;
        }
    }

    /// <summary>
    /// Function object for a point.
    /// Point() just returns the point number. Only valid in an equation.
    /// </summary>
    public class Point : IFunction
    {
        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.P;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "The current point number.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return point;
        }
    }

    /// <summary>
    /// Function object for 'per'.
    /// Per = END - START + 1.
    /// </summary>
    public class Per : IFunction
    {
        /// <summary>
        /// Point range is inclusive at both ends. For example, min 0 and max 999 give a period of
        /// 1000 points.
        /// </summary>
        private double maxPoint;
        private double minPoint;
        private double value;

        public Per(double minPoint, double maxPoint)
        {
            this.maxPoint = maxPoint;
            this.minPoint = minPoint;
            // The value is cached. Only SetMaxPoint and SetMinPoint keep it in step with the
            // bounds.
            this.value = maxPoint - minPoint + 1;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.PER;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "End - Start + 1";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return value;
        }

        /// <summary>
        /// Recalculates using the current minPoint, so the bounds can be updated in either order.
        /// </summary>
        public void SetMaxPoint(double maxPoint)
        {
            this.maxPoint = maxPoint;
            value = maxPoint - minPoint + 1;
        }

        public void SetMinPoint(double minPoint)
        {
            this.minPoint = minPoint;
            value = maxPoint - minPoint + 1;
        }
    }

    /// <summary>
    /// Function object for 'f'.
    /// F = 1 / Per.
    /// </summary>
    public class F : IFunction
    {
        /// <summary>
        /// Holds a reference to the Per rather than a copy, so later SetMaxPoint/SetMinPoint calls
        /// change F as well.
        /// </summary>
        private readonly Per per;

        public F(Per per)
        {
            this.per = per;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.F;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "1 / per";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // For example, Per = 1000 gives 0.001. A Per of 0 (max = min - 1) gives infinity, not
            // an exception.
            return 1 / per.Evaluate(point);
        }
    }

    /// <summary>
    /// Function object for 'const'.
    /// This function allows the user to specify constant into the arb file.
    /// </summary>
    public class Constant : IFunction
    {
        private readonly double constant;

        public Constant(double value)
        {
            constant = value;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.CONST;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Constant";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return constant;
        }
    }

    /// <summary>
    /// Function object for 'log10'.
    /// </summary>       
    public class Log : IFunction
    {
        private readonly IFunction f;

        public Log(IFunction function)
        {
            f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.LOG;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns log base 10 of n where n is a valid expression.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            double n = f.Evaluate(point);
            // Only negative input throws. Zero passes and Math.Log10 returns negative infinity.
            if (n < 0.0)
            {
                // logarithms can't deal with negative numbers but return a strange result.
                throw new Exception("Can't calculate log of negative number.");
            }
            return Math.Log10(n);
        }
    }

    /// <summary>
    /// Function object for 'ln'.
    /// </summary>       
    public class Ln : IFunction
    {
        private IFunction f;

        public Ln(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.LN;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns log base e of n where n is a valid expression.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            double n = f.Evaluate(point);
            // Zero is not rejected. Math.Log(0) returns negative infinity.
            if (n < 0.0)
            {
                // logarithms can't deal with negative numbers but return a strange result.
                throw new Exception("Can't calculate ln of negative number.");
            }
            return Math.Log(n);
        }
    }

    /// <summary>
    /// Function object for 'sin'.
    /// </summary>       
    public class Sin : IFunction
    {
        private IFunction f;

        public Sin(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.SINE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns the sine of n where n is in radians and is a valid expression.\r\n" +
                     "The returned value is in the range -1 to +1.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return Math.Sin(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'cos'.
    /// </summary>       
    public class Cos : IFunction
    {
        private IFunction f;

        public Cos(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.COS;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns the cosine of n where n is in radians and is a valid expression.\r\n" +
                    "The returned value is in the range -1 to +1.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return Math.Cos(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'asin'.
    /// </summary>       
    public class ASin : IFunction
    {
        private IFunction f;

        public ASin(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.ASINE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns the arcsine of n where n is a valid expression.\r\n" +
                    "The returned value is in the range -pi/2 to +pi/2.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // Input outside -1..1 returns NaN rather than throwing.
            return Math.Asin(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'acos'.
    /// </summary>       
    public class ACos : IFunction
    {
        private IFunction f;

        public ACos(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.ACOS;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns the arccosine of n where n is a valid expression.\r\n" +
                    "The returned value is in the range -pi/2 to +pi/2.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // Math.Acos returns a value in 0..pi, not the range stated in HelpText. Input outside
            // -1..1 gives NaN.
            return Math.Acos(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'exp'.
    /// </summary>       
    public class Exp : IFunction
    {
        private IFunction f;

        public Exp(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.EXP;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns e^n where n is a valid expression.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return Math.Exp(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'E'.
    /// </summary>       
    public class E : IFunction
    {
        public E()
        {
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.E;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Euler's number 2.71828...";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return Math.E;
        }
    }

    /// <summary>
    /// Function object for 'abs'.
    /// </summary>       
    public class Abs : IFunction
    {
        private IFunction f;

        public Abs(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.ABS;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns the absolute value of n where n is a valid expression.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return Math.Abs(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'sqrt'.
    /// </summary>       
    public class Sqrt : IFunction
    {
        private IFunction f;

        public Sqrt(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.SQRT;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns the square root of n where n is a valid positive expression.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // Negative input gives NaN and no exception.
            return Math.Sqrt(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'ceil'.
    /// </summary>       
    public class Ceiling : IFunction
    {
        private IFunction f;

        public Ceiling(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.CEIL;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns the nearest integer which is greater than or equal to n where n is a valid expression.\r\n" +
                    "E.g. 2.345 returns 3.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return Math.Ceiling(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'floor'.
    /// </summary>       
    public class Floor : IFunction
    {
        private IFunction f;

        public Floor(IFunction function)
        {
            this.f = function;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.FLOOR;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Returns the nearest integer which is less then or equal to n where n is a valid expression.\r\n" +
                    "E.g. 2.345 returns 2.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return Math.Floor(f.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for 'ecg'.
    /// More specifically ecg(PRint, PRseg, QRSdur, VAT, QTint, STseg, Pamp, Qamp, Ramp, Samp, Tamp, Uadd, cycl) 
    /// where 'PRint, PRseg, QRSdur, VAT, QTint, STseg, Pamp, Qamp, Ramp, Samp, Tamp, cycl' are 
    /// valid expressions or numbers.
    /// EG, ecg(10, 10, 10, 10, 10, 10, 100, 100, 100, 100, 13, 0, 1) would produce a cardiac wave in the 
    /// default arb units of +10% amplitude.
    /// </summary>
    public class Ecg : IFunction
    {
        /// <summary>
        /// The PR interval.
        /// This is the total length of p
        /// </summary>
        private IFunction Pr { get; set; }

        /// <summary>
        /// PR Segment Time
        /// This is a proportional delay between the end of P and the beginning of QRS
        /// </summary>
        private IFunction Prs { get; set; }

        /// <summary>
        /// QRS Wave Time
        /// This time span includes the descent from R to S and the U wave.
        /// </summary>
        private IFunction Qrsd { get; set; }

        /// <summary>
        /// Ventricular Activation Time
        /// This is the timespan from the beginning of initial depolarization to the peak excitation
        /// of the ventricles.
        /// </summary>
        private IFunction Vatt { get; set; }

        /// <summary>
        /// QT Interval
        /// </summary>
        private IFunction Qt { get; set; }

        /// <summary>
        /// ST Interval
        /// </summary>
        private IFunction St { get; set; }

        /// <summary>
        /// Initial wave amplitude
        /// </summary>
        private IFunction Pa { get; set; }

        /// <summary>
        /// Fall Amplitude
        /// This is the negative amplitude of the short "Q" wave
        /// </summary>
        private IFunction Qa { get; set; }

        /// <summary>
        /// Rise amplitude
        /// </summary>
        private IFunction Ra { get; set; }

        /// <summary>
        /// Recovery Amplitude
        /// This is the negative amplitude of the second "S" wave (absent in up ECG like these)
        /// </summary>
        private IFunction Sa { get; set; }

        /// <summary>
        /// T amplitude
        /// </summary>
        private IFunction Ta { get; set; }

        /// <summary>
        /// U wave
        /// Turns U wave off(0) or on(1)
        /// </summary>
        private IFunction Auw { get; set; }

        /// <summary>
        /// Cycles
        /// The total number of PQRST usually only 1 to 3 at most
        /// </summary>
        private IFunction Cycls { get; set; }

        /// <summary>
        /// The current period, referred to as PER in our application.
        /// </summary>
        private Per Per { get; set; }

        /// <summary>
        /// Constructs the ECG wave.
        /// </summary>
        /// <param name="pr"></param>
        /// <param name="prs"></param>
        /// <param name="qrsd"></param>
        /// <param name="vatt"></param>
        /// <param name="qt"></param>
        /// <param name="st"></param>
        /// <param name="pa"></param>
        /// <param name="qa"></param>
        /// <param name="ra"></param>
        /// <param name="sa"></param>
        /// <param name="ta"></param>
        /// <param name="auw"></param>
        /// <param name="cycls"></param>
        /// <param name="per"></param>
        public Ecg(IFunction pr, IFunction prs, IFunction qrsd, IFunction vatt, IFunction qt, IFunction st, IFunction pa, IFunction qa, IFunction ra, IFunction sa, IFunction ta, IFunction auw, IFunction cycls, Per per)
        {
            // PR interval 0->100
            Pr = pr;

            // PR segment 0->100
            Prs = prs;

            //QRS duration, should be between 60 (100bpm) and 100 (60bpm) ms normaly, here 0->100
            Qrsd = qrsd;

            // Ventrictal activation time 0->100
            Vatt = vatt;

            // QT interval 0->100
            Qt = qt;

            // ST interval 0->100
            St = st;

            // P wave amplitude 0->100
            Pa = pa;

            // Q wave amplitude 0->100
            Qa = qa;

            // R wave amplitude 0->100
            Ra = ra;

            // S wave amplitude 0->100
            Sa = sa;

            // T wave amplitude 0->100
            Ta = ta;

            // Add U wave 0->1
            Auw = auw;

            // Number of cycles to run
            Cycls = cycls;

            Per = per;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.ECG;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "ecg (PRint, PRseg, QRSdur, VAT, QTint, STseg, Pamp, Qamp, Ramp, Samp, Tamp, Uadd, cycl)\r\n" +
                    "The cardiac wave generator. Returns a number between -1 and +1 which is the relative amplitude value of the cardiac wave at the current point number.\r\n" +
                    "Where:\r\n" +
                    "PRint (PR interval) is the time from the beginning of the P wave to the beginning of the QRS complex.\r\n" +
                    "PRseg (PR segment) is the time from the end of the P wave to the beginning of the QRS complex.\r\n" +
                    "QRSdur (QRS duration) is the time from the beginning of the QRS complex to the end of the QRS complex.\r\n" +
                    "VAT (Ventricular Activation Time) is the time from the beginning of the QRS complex to the peak amplitude of the R wave.\r\n" +
                    "QTint (QT interval) is the time from the beginning of the QRS complex to the end of the T wave.\r\n" +
                    "STseg (ST segment) is the time from the end of the QRS complex to the beginning of the T wave.\r\n" +
                    "These values are all expressed as a percentage of the cardiac wave period. The values must be in the range 0 to 100 and may be numbers or valid expressions.\r\n" +
                    "Parameters:\r\n" +
                    "Pamp (P wave amplitude) is the maximum amplitude attained by the P wave.\r\n" +
                    "Qamp (Q wave amplitude) is the maximum amplitude attained by the Q wave.\r\n" +
                    "Ramp (R wave amplitude) is the maximum amplitude attained by the R wave.\r\n" +
                    "Samp (S wave amplitude) is the maximum amplitude attained by the S wave.\r\n" +
                    "Tamp (T wave amplitude) is the maximum amplitude attained by the T wave.\r\n" +
                    "These values are all expressed as a percentage of the cardiac wave amplitude. The values must be in the range 0 to 100 and may be numbers or valid expressions.\r\n" +
                    "The parameter Uadd determines whether U wave is included in the cardiac wave or not.\r\n" +
                    "If Uadd is 0, U wave is not added.\r\n" +
                    "If Uadd is 1, U wave is added.\r\n" +
                    "The last parameter, cycl, is the number of cycles of the cardiac wave to generate. The value must be a positive number or valid expression.\r\n" +
                    "To invert the cardiac waveform use a minus sign. e.g. -ecg(PRint,PRseg,QRSdur,VAT,QTint,STseg,Pamp,Qamp,Ramp,Samp,Tamp,Uadd,cycl).\r\n" +
                    "It is possible to use ecg(....) in an expression just like any other function.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // Every parameter is re-evaluated at each point, so any argument may itself vary with
            // the point.
            return (EcgCalc(point));
        }

        /// <summary>
        /// Variables guide:
        ///    PRint        : duration of P wave
        ///    PRseg        : PR segment time
        ///    QRSdur       : QRS wave time
        ///    VAT          : ventricular activation time
        ///    QTint        : QT interval
        ///    STseg        : ST interval
        ///    Pamp         : P wave amplitude
        ///    Qamp         : Q wave amplitude
        ///    Ramp         : R wave amplitude
        ///    Samp         : S wave amplitude
        ///    Tamp         : T wave amplitude
        ///    cycl         : number of total complete cycles
        ///    uadd         : turns U wave on or off 0 off 1 on
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private double EcgCalc(double point)
        {
            // Evaluate the function parameters
            double Pri = Pr.Evaluate(point);
            double Prs = this.Prs.Evaluate(point);
            double Qrsd = this.Qrsd.Evaluate(point);
            double Vatt = this.Vatt.Evaluate(point);
            double Qt = this.Qt.Evaluate(point);
            double St = this.St.Evaluate(point);
            double Pa = this.Pa.Evaluate(point);
            double Qa = this.Qa.Evaluate(point);
            double Ra = this.Ra.Evaluate(point);
            double Sa = this.Sa.Evaluate(point);
            double Ta = this.Ta.Evaluate(point);
            double Auw = this.Auw.Evaluate(point);
            double Cycl = this.Cycls.Evaluate(point);
            // All timing parameters are percentages of one cycle, and amplitudes are percentages
            // of full scale. The return value is divided by 100.
            double Per = this.Per.Evaluate(point);
            
            // The Current Data Point Sample
            double Point = point;

            // Check for cycles <= 0
            if (Cycl <= 0)
            {
                // Checked before H is computed, to avoid dividing by zero or producing a negative
                // cycle length.
                throw new Exception($"ECG Cycles <= 0, Cycles = {Cycl}");
            }

            // Scale using variables
            // PER (Period) 
            double H = Per / Cycl;

            // Phase
            // Stores the current phase of the graph position
            double Phase = 0;

            // Calculate our post-cycle point
            int pcPoint = (int)Point % (int)H;

            // Phase 1
            double phase = (100 - Pri - Qt) * H / 200 * 1;
            // Exact comparison: only a value of exactly 1 turns the U wave on.
            if (Auw == 1)
            {
                // With the U wave on, 10% of the cycle is taken from the leading baseline. This
                // leaves room for the two 5% segments added at the end.
                phase = (90 - Pri - Qt) * H / 200 * 1;
            }

            // Isoelectric segment at the start of each cycle
            if (pcPoint < Phase + phase)
            {
                return 0;
            }

            Phase += phase;
            // The P wave occupies Pri - Prs. Two thirds of that is the rising part and one third
            // the falling part.
            phase = (Pri - Prs) * H * 2 / 300;

            // P_di 
            if (pcPoint < Phase + phase)
            {
                // Over this segment the sine argument runs from 0 to pi/2, rising from 0 to
                // Pa/100.
                return Pa * Math.Sin(2 * Math.PI / (1 * phase) * ((pcPoint - Phase) * 0.25)) / 100;
            }

            // Phase 2
            Phase += phase;
            phase = (Pri - Prs) * H * 1 / 300;

            // P_u
            if (pcPoint < Phase + phase)
            {
                // The added quarter period starts the argument at pi/2 and ends at pi, so the wave
                // falls from Pa/100 back to 0.
                return Pa * Math.Sin(2 * Math.PI / (1 * phase) * ((pcPoint - Phase) * 0.25 + phase * 90 / 360)) / 100;
            }

            // Phase 3
            Phase += phase;
            // Baseline for the PR segment, which is Prs percent of the cycle.
            phase = (Prs) * H * 1 / 100;

            // PR segment
            if (pcPoint < Phase + phase)
            {
                return 0;
            }

            // Phase 4
            Phase += phase;
            phase = Vatt * H * 1 / 300;

            // Q wave
            if (pcPoint < Phase + phase)
            {
                // The argument runs from pi/2 to pi, so the value falls from 0 to -Qa/100.
                return (-Qa / 100) + Qa * Math.Sin(2 * Math.PI / (1 * phase) * ((pcPoint - Phase) * 0.25 + phase * 90 / 360)) / 100;
            }

            // Phase 5
            Phase += phase;
            // Phase 5 covers from the peak of the Q wave to the peak of the R wave
            phase = Vatt * H * 2 / 300;

            // R Wave Ascent
            if (pcPoint < Phase + phase)
            {
                // Straight line from -Qa/100 up to Ra/100 over two thirds of VAT.
                return (-Qa / 100) + (pcPoint - Phase) / phase * (Qa + Ra) / 100;
            }

            // Phase 6
            Phase += phase;
            phase = (Qrsd - Vatt) * H * 2 / 300;

            // R Wave Descent
            if (pcPoint < Phase + phase)
            {
                // Straight line from Ra/100 down to -Sa/100.
                return (Ra / 100) + (pcPoint - Phase) / phase * (-(Ra + Sa) / 100);
            }

            // Phase 7
            Phase += phase;
            phase = (Qrsd - Vatt) * H * 1 / 300;

            // S Wave
            if (pcPoint < Phase + phase)
            {
                // The argument runs from 0 to pi/2, so the value climbs from -Sa/100 back to 0.
                return (-Sa / 100) + Sa * Math.Sin(2 * Math.PI / (1 * phase) * ((pcPoint - Phase) * 0.25 + phase * 0 / 360)) / 100;
            }

            // Isoelectric segment
            Phase += phase;
            // Baseline for St percent of the cycle.
            phase = St * H / 100;

            // ST-Segment
            if (pcPoint < Phase + phase)
            {
                return 0;
            }

            // Phase 8
            Phase += phase;
            // The T wave occupies Qt - Qrsd - St, again split two thirds rising and one third
            // falling.
            phase = (Qt - Qrsd - St) * H * 2 / 300;

            // T wave ascending
            if (pcPoint < Phase + phase)
            {
                // The argument runs from 0 to pi/2, rising from 0 to Ta/100.
                return (Ta) * Math.Sin(2 * Math.PI / (1 * phase) * ((pcPoint - Phase) * 0.25)) / 100;
            }

            // Phase 9
            Phase += phase;
            phase = (Qt - Qrsd - St) * H * 1 / 300;

            // T wave sinusoid
            if (pcPoint < Phase + phase)
            {
                // The argument runs from pi/2 to pi, falling from Ta/100 back to 0.
                return (Ta) * Math.Sin(2 * Math.PI / (1 * phase) * ((pcPoint - Phase) * 0.25 + phase * 90 / 360)) / 100;
            }

            // Phase 10
            Phase += phase;

            if (Auw == 1)
            {
                // Phase 10, Isoelectric segment
                phase = (5) * H * 1 / 100;

                // ST-Segment
                if (pcPoint < Phase + phase)
                {
                    return 0;
                }

                // Phase 11
                Phase += phase;
                // The U wave lasts 5% of the cycle.
                phase = (5) * H * 1 / 100;

                // U wave
                if (pcPoint < Phase + phase)
                {
                    // The factor 0.5 makes a half sine from 0 to pi, a bump peaking at 5/100 that
                    // returns to 0.
                    return (5) * Math.Sin(2 * Math.PI / (1 * phase) * ((pcPoint - Phase) * 0.5)) / 100;
                }

                // Phase 12
                Phase += phase;
            }

            // Whatever remains of the cycle after the last segment is baseline.
            return 0;
        }
    }

    /// <summary>
    /// Function object for 'pulse'.
    /// </summary>
    public class Pulse : IFunction
    {
        /// <summary>
        /// The amount of time that the signal remains low before the rise time starts.
        /// </summary>
        private IFunction Delay { get; set; }

        /// <summary>
        /// The time taken to go from low to high.
        /// </summary>
        private IFunction Rise { get; set; }

        /// <summary>
        /// The amount of time that the signal remains high before the fall time starts.
        /// </summary>
        private IFunction High { get; set; }

        /// <summary>
        /// The time taken to go from high to low.
        /// </summary>
        private IFunction Fall { get; set; }

        /// <summary>
        /// The number of cycles of pulse to output.
        /// </summary>
        private IFunction Cycles { get; set; }

        /// <summary>
        /// The current period.
        /// </summary>
        private Per Per { get; set; }

        public Pulse(IFunction delay, IFunction rise, IFunction high, IFunction fall, IFunction cycles, Per per)
        {
            this.Delay = delay;
            this.Rise = rise;
            this.High = high;
            this.Fall = fall;
            this.Cycles = cycles;
            this.Per = per;
        
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.PULSE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "pulse (d,r,h,f,c)\r\n" +
                    "The pulse generator. Returns a number between -1 and +1 which is the relative amplitude value of the pulse at the current point number.\r\n" +
                    "Where d (delay) is the time that the low level (-1) is held before the rise time starts,\r\n" +
                    "r (rise time) is the time taken to go from the low level (-1) to the high level (+1),\r\n" +
                    "h (high time) is the time that the high level (+1) is held before the fall time starts and\r\n" +
                    "f (fall time) is the time taken to go from the high level (+1) to the low level (-1).\r\n" +
                    "These values are all expressed as a percentage of the pulse period.\r\n" +
                    "The values must be in the range 0 to 100 and may be numbers or valid expressions.\r\n" +
                    "The last parameter, c, is the number of cycles of the pulse to generate. The value must be a positive number or valid expression.\r\n" +
                    "This function will generate rectangular pulses with r and f set to zero or triangles and ramps with d and h set to zero.\r\n" +
                    "To invert the pulse waveform use a minus sign. e.g. -pulse(d,r,h,f,c). " +
                    "It is possible to use pulse(....) in an expression just like any other function. " +
                    "E.g. sin(omg*t*20)*(1+0.5*pulse(0,0,50,0,2))*amp/2 will produce square wave amplitude modulation.\r\n" +
                    "To produce pulses with a low level value of L and a high level value of H use the expression pulse(d,r,h,f,c)*(H-L)/2+(H+L)/2.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return PulseCalc(point);
        }

        /// <summary>
        /// Each parameter is a percentage of one cycle. Output runs from -1 (low) to +1 (high).
        /// </summary>
        private double PulseCalc(double point)
        {
            // calculate offset
            double delay = Delay.Evaluate(point);
            // calculate rise
            double rise = Rise.Evaluate(point);
            // calculate high
            double high = High.Evaluate(point);
            // calculate fall
            double fall = Fall.Evaluate(point);
            // calculate cycles
            double cycles = Cycles.Evaluate(point);
            // calculate period
            double period = Per.Evaluate(point);

            if (cycles <= 0)
            {
                // Rejected before the division, so the cycle length is never zero or negative.
                throw new Exception($"Pulse Cycles <= 0, Cycles = {cycles}");
            }
            // For example, period 1000 and cycles 2 give 500 points per pulse.
            double thisPeriod = period / cycles;
            double cycleNumber = 0;
            // Both values are truncated to int. A cycle shorter than one point makes the divisor 0
            // and throws DivideByZeroException.
            int thisPoint = (int)point % (int)thisPeriod;
            // For example, delay 10 with a 500-point cycle holds -1 for the first 50 points.
            double thisDelay = delay * thisPeriod / 100;
            if (thisPoint < cycleNumber + thisDelay)
                return -1;
            else
                cycleNumber += thisDelay;
            // A rise of 0 gives a zero-length segment that is skipped, producing a vertical edge.
            double thisRise = rise * thisPeriod / 100;
            if (thisPoint < cycleNumber + thisRise)
                return (thisPoint - cycleNumber) * 2 / (rise * thisPeriod / 100) - 1;
            else
                cycleNumber += thisRise;
            double thisHigh = high * thisPeriod / 100;
            if (thisPoint < cycleNumber + thisHigh)
            {
                return 1;
            }
            else
                cycleNumber += thisHigh;
            double thisFall = fall * thisPeriod / 100;
            if (thisPoint < cycleNumber + thisFall)
                return -((thisPoint - cycleNumber) * 2 / (fall * thisPeriod / 100) - 1);
            else
                return -1;
        }
    }

    /// <summary>
    /// Function object for 'voltage'.
    /// </summary>
    public class VoltageValue : IFunction
    {
        List<SMUDataPoint> dataPoints = new List<SMUDataPoint>();

        public VoltageValue(List<SMUDataPoint> dataPoints)
        {
            // Keeps the caller's list, not a copy, so points added to it later can be evaluated.
            this.dataPoints = dataPoints;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.VOLTAGE_VALUE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "The Voltage value in Volts for the current data point.";
            }
        }

        /// <summary>
        /// List of all data points. Helpful to have this in all values.
        /// </summary>
        public List<SMUDataPoint> DataPoints {
            get
            {
                return this.dataPoints;
            }
            set
            {
                this.dataPoints = value;
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // The point is truncated to an index. An index outside the list throws
            // ArgumentOutOfRangeException.
            if(!dataPoints[(int)point].VoltageV.HasValue)
            {
                // A missing measurement is read as 0, not skipped.
                return 0;
            }

            return dataPoints[(int)point].VoltageV.Value;
        }
    }

    /// <summary>
    /// Function object for 'current'.
    /// </summary>
    public class CurrentValue : IFunction
    {
        List<SMUDataPoint> dataPoints = new List<SMUDataPoint>();

        public CurrentValue(List<SMUDataPoint> dataPoints)
        {
            this.dataPoints = dataPoints;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.CURRENT_VALUE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "The current value in Amps for the current data point.";
            }
        }

        /// <summary>
        /// List of all data points. Helpful to have this in all values.
        /// </summary>
        public List<SMUDataPoint> DataPoints
        {
            get
            {
                return this.dataPoints;
            }
            set
            {
                this.dataPoints = value;
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // A missing current reading is read as 0. An out-of-range point throws.
            if (!dataPoints[(int)point].CurrentA.HasValue)
            {
                return 0;
            }

            return dataPoints[(int)point].CurrentA.Value;
        }

    }

    /// <summary>
    /// Function object for 'power'.
    /// </summary>
    public class PowerValue : IFunction
    {
        List<SMUDataPoint> dataPoints = new List<SMUDataPoint>();

        public PowerValue(List<SMUDataPoint> dataPoints)
        {
            this.dataPoints = dataPoints;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.POWER_VALUE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "The power value in Watts for the current data point.";
            }
        }

        /// <summary>
        /// List of all data points. Helpful to have this in all values.
        /// </summary>
        public List<SMUDataPoint> DataPoints
        {
            get
            {
                return this.dataPoints;
            }
            set
            {
                this.dataPoints = value;
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // A missing power reading is read as 0. An out-of-range point throws.
            if (!dataPoints[(int)point].PowerW.HasValue)
            {
                return 0;
            }

            return dataPoints[(int)point].PowerW.Value;
        }

    }

    /// <summary>
    /// Function object for 'resistance'.
    /// </summary>
    public class ResistanceValue : IFunction
    {
        List<SMUDataPoint> dataPoints = new List<SMUDataPoint>();

        public ResistanceValue(List<SMUDataPoint> dataPoints)
        {
            this.dataPoints = dataPoints;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.RESISTANCE_VALUE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "The resistance value in Ohms for the current data point.";
            }
        }

        /// <summary>
        /// List of all data points. Helpful to have this in all values.
        /// </summary>
        public List<SMUDataPoint> DataPoints
        {
            get
            {
                return this.dataPoints;
            }
            set
            {
                this.dataPoints = value;
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // A missing resistance reading is read as 0. An out-of-range point throws.
            if (!dataPoints[(int)point].ResistanceOhm.HasValue)
            {
                return 0;
            }

            return dataPoints[(int)point].ResistanceOhm.Value;
        }
    }

    /// <summary>
    /// Function object for 'elapsedTime'.
    /// </summary>
    public class ElapsedTimeValue : IFunction
    {
        List<SMUDataPoint> dataPoints = new List<SMUDataPoint>();

        public ElapsedTimeValue(List<SMUDataPoint> dataPoints)
        {
            this.dataPoints = dataPoints;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.ELAPSED_TIME_VALUE;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "The elapsed time value in seconds for the current data point.";
            }
        }

        /// <summary>
        /// List of all data points. Helpful to have this in all values.
        /// </summary>
        public List<SMUDataPoint> DataPoints
        {
            get
            {
                return this.dataPoints;
            }
            set
            {
                this.dataPoints = value;
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // There is no missing-value check here. ElapsedTimeS is read directly, and an
            // out-of-range point throws.
            return dataPoints[(int)point].ElapsedTimeS;
        }
    }

    public interface IOperator
    {
        double Evaluate(double point);

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static abstract Operator Operation
        {
            get;
        }

        /// <summary>
        /// Returns the operaion help text.
        /// </summary>
        static abstract string HelpText
        {
            get;
        }
    }

    /// <summary>
    /// Function object for '+'.
    /// </summary>
    public class Add : IOperator, IFunction
    {
        private readonly IFunction f1;
        private readonly IFunction f2;

        public Add(IFunction function1, IFunction function2)
        {
            f1 = function1;
            f2 = function2;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.ADD;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Addition";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // Both operands are evaluated at the same point. Nested expressions form a tree that
            // is evaluated recursively.
            return f1.Evaluate(point) + f2.Evaluate(point);
        }

    }

    /// <summary>
    /// Function object for '-' as sunbtraction or unary minus.
    /// </summary>
    public class Subtract : IOperator, IFunction
    {
        private readonly IFunction f1;
        private readonly IFunction f2;

        public Subtract(IFunction function1, IFunction function2)
        {
            f1 = function1;
            f2 = function2;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.SUB;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Subtraction, may also be used as unary minus.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // As a unary minus this relies on the caller supplying a zero-valued left operand.
            return f1.Evaluate(point) - f2.Evaluate(point);
        }
    }

    /// <summary>
    /// Function object for '*'.
    /// </summary>
    public class Multiply : IOperator, IFunction
    {
        private readonly IFunction f1;
        private readonly IFunction f2;

        public Multiply(IFunction function1, IFunction function2)
        {
            f1 = function1;
            f2 = function2;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.MULT;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Multiplication";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            return f1.Evaluate(point) * f2.Evaluate(point);
        }
    }

    /// <summary>
    /// Function object for '/'.
    /// </summary>
    public class Divide : IOperator, IFunction
    {
        private readonly IFunction f1;
        private readonly IFunction f2;

        public Divide(IFunction function1, IFunction function2)
        {
            f1 = function1;
            f2 = function2;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.DIV;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Division";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // The divisor is evaluated twice, so a random operand such as rnd can pass the zero
            // check and still differ in the division.
            if (f2.Evaluate(point) == 0)
                throw new Exception(Helpers.GetDescription(ParseError.DIVIDE_BY_ZERO));
            else
                return f1.Evaluate(point) / f2.Evaluate(point);
        }
    }

    /// <summary>
    /// Function object for '^'.
    /// </summary>
    public class Power : IOperator, IFunction
    {
        private readonly IFunction f1;
        private readonly IFunction f2;

        public Power(IFunction function1, IFunction function2)
        {
            f1 = function1;
            f2 = function2;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.POWER;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Power, e.g. sin(n)^2 will evaluate to the square of sin(n).";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // Math.Pow returns NaN for a negative base with a non-integer exponent, and does not
            // throw.
            return Math.Pow(f1.Evaluate(point), f2.Evaluate(point));
        }
    }

    /// <summary>
    /// Function object for '()'.
    /// </summary>
    public class Bracket : IOperator, IFunction
    {
        private readonly IFunction f1;

        public Bracket(IFunction function1)
        {
            f1 = function1;
        }

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.BRACKET;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Group parts of the expression. Eg, (1+2)/3.";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number to be evaluated.</param>
        /// <returns>The value at the point.</returns>
        public double Evaluate(double point)
        {
            // Evaluation passes straight through. The grouping only matters while the parser
            // builds the tree.
            return f1.Evaluate(point);
        }
    }
}
