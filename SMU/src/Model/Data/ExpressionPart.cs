using System;

namespace SMU.Model.Data
{
    /// <summary>
    /// Holds a single expression part.
    /// </summary>
    public class ExpressionPart
    {
        private bool isOperator;
        private bool converted;
        private string part;
        private IFunction function;
        private Operator operatorType;
        private ExpressionType type;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="part">The digital or text part of the expression.</param>
        /// <param name="isOperator">True if part is an operator or part is an open or close bracket or minus or subtrate sign.</param>
        /// <param name="per">Function to calculate 'per'. Per = END - START + 1.</param>
        /// <param name="point">Function to calculate 'p'. P - Current point number.</param>
        /// <param name="f">Function to calculate 'f'. f = 1 / Per.</param>
        /// <param name="pi">Function to calculate 'pi'. pi = 3.14159</param>
        /// <param name="e">Function to calculate 'e'. Euler's number e = 2.71828.</param>
        public ExpressionPart(string part, bool isOperator, Per per, Point point, F f, PI pi, E e, Rand rand, VoltageValue voltageValue = null, CurrentValue currentValue = null, PowerValue powerValue = null, ResistanceValue resistanceValue = null, ElapsedTimeValue elapsedTimeValue = null, ExpressionType type = ExpressionType.Arb)
        {
            // Stored first because the keyword switch below depends on it: Arb and Graph accept
            // different names.
            this.type = type;
            this.Part = part;
            this.IsOperator = isOperator;
            this.function = null;
            this.Converted = false;
            this.OperatorType = Operator.NONE;

            // Only the first character decides the operator, so "+x" counts as ADD. An empty part
            // throws IndexOutOfRangeException here when isOperator is true.
            if (IsOperator)
            {
                switch (part[0])
                {
                    // A '.' flagged as an operator keeps Operator.NONE.
                    case '.':
                        break;
                    case '(':
                        this.OperatorType = Operator.OPENBRACKET;
                        break;
                    case ')':
                        this.OperatorType = Operator.CLOSEBRACKET;
                        break;
                    case '+':
                        this.OperatorType = Operator.ADD;
                        break;
                    case '-':
                        this.OperatorType = Operator.SUB;
                        break;
                    case '*':
                        this.OperatorType = Operator.MULT;
                        break;
                    case '/':
                        this.OperatorType = Operator.DIV;
                        break;
                    case '^':
                        this.OperatorType = Operator.POWER;
                        break;
                    case ',':
                        this.OperatorType = Operator.COMMA;
                        break;
                }
            }
            else
            {
                // Keyword lookup ignores case. A name that matches nothing is left unconverted,
                // with a null Function.
                switch (type)
                {
                    case ExpressionType.Arb:
                        switch (part.ToUpperInvariant())
                        {
                            case "PI":
                                SetFunction(pi, part);
                                break;
                            case "PER":
                                SetFunction(per, part);
                                break;
                            // In Arb expressions "T" is an alias for the point number. Graph
                            // expressions accept only "P".
                            case "P":
                            case "T":
                                SetFunction(point, part);
                                break;
                            case "E":
                                SetFunction(e, part);
                                break;
                            case "F":
                                SetFunction(f, part);
                                break;
                            case "RND":
                                SetFunction(rand, part);
                                break;
                        }
                        break;
                    // Graph expressions have no PER or F, and Arb expressions have no measured
                    // values. The same keyword therefore converts in one mode and not in the
                    // other.
                    case ExpressionType.Graph:
                        switch (part.ToUpperInvariant())
                        {
                            case "PI":
                                SetFunction(pi, part);
                                break;
                            case "P":
                                SetFunction(point, part);
                                break;
                            case "E":
                                SetFunction(e, part);
                                break;
                            case "RND":
                                SetFunction(rand, part);
                                break;
                            case "VOLTAGE":
                                // The measured-value arguments default to null. If the caller
                                // omits one, SetFunction still marks the part Converted, but with
                                // a null Function.
                                SetFunction(voltageValue, part);
                                break;
                            case "CURRENT":
                                SetFunction(currentValue, part);
                                break;
                            case "POWER":
                                SetFunction(powerValue, part);
                                break;
                            case "RESISTANCE":
                                SetFunction(resistanceValue, part);
                                break;
                            case "TIME":
                                SetFunction(elapsedTimeValue, part);
                                break;
                        }
                        break;
                }

                try
                {
                    // look for numbers
                    // if we have a letter in the part then its not a possible number
                    bool contaisAlpha = false;
                    // Any ASCII letter but the exponent's e rules out a number, so "1e3" is parsed
                    // as a constant and a name such as "voltage" is not.
                    foreach (char c in part)
                    {
                        contaisAlpha = contaisAlpha || (IsAlpha(c) && char.ToUpperInvariant(c) != 'E');
                        if (contaisAlpha)
                        {
                            break;
                        }
                    }
                    if (!contaisAlpha)
                    {
                        double d = Convert.ToDouble(part, System.Globalization.CultureInfo.InvariantCulture);
                        // constant value number
                        SetFunction(new Value(d), part);
                        Converted = true;
                    }
                }
                catch
                {
                    // A failed parse, such as "1.2.3", is swallowed. The part stays unconverted
                    // and the caller has to detect that through Converted.
                    ;
                }
            }
        }

        /// <summary>
        /// Represents a part of an expression you wish to evaluate.
        /// </summary>
        public string Part
        {
            get
            {
                return this.part;
            }
            set
            {
                this.part = value;
            }
        }

        /// <summary>
        /// True if the part is an operator. e.g. +, -, *, /, ( ).
        /// </summary>
        public bool IsOperator
        {
            get
            {
                return this.isOperator;
            }
            set
            {
                this.isOperator = value;
            }
        }

        /// <summary>
        /// True if part has been converted into a function.
        /// </summary>
        public bool Converted
        {
            get
             {
                return this.converted;
            }
            set
             {
                this.converted = value;
            }
        }

        /// <summary>
        /// Conversion for a expression part string into a real function.
        /// This is set when the SetFunction() function is called.
        /// </summary>
        public IFunction Function
        {
            get
            {
                return this.function;
            }
        }

        /// <summary>
        /// The binary operator type of this expression.
        /// Binary operators require 2 operands. e.g. +, -, *, /, ^.
        /// This is set if IsOperator is true.
        /// </summary>
        public Operator OperatorType
        {
            get
            {
                return this.operatorType;
            }
            set
            {
                this.operatorType = value;
            }
        }

        /// <summary>
        /// All the operators as string;
        /// </summary>
        public static char[] AllOperators
        {
            get
            {
                // A new array is built on every access, so callers cannot change the shared set.
                return "()+-*/^,".ToCharArray();
            }
        }

        /// <summary>
        /// Method to return a string representing this expression part and
        /// whether it has been converted to a function.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{Part},{Converted}";
        }

        /// <summary>
        /// Only ASCII letters count. Digits, '.', '_' and non-ASCII letters fall through to the
        /// number parse.
        /// </summary>
        private bool IsAlpha(char v)
        {
            string AlphaSet = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            return AlphaSet.Contains(v);
        }

        /// <summary>
        /// Sets the function for this part.
        /// </summary>
        /// <param name="function"></param>
        public void SetFunction(IFunction function, string part)
        {
            // Clears any operator classification, so a part turns into an operand no matter how it
            // was constructed.
            this.Part = part;
            this.function = function;
            this.IsOperator = false;
            this.Converted = true;
            this.OperatorType = Operator.NONE;
        }
    }
}
