using System;

namespace SMU.Model.Data
{
    /// <summary>
    /// Function object for 'rnd'.
    /// Rnd gives a new random number from 0 up to (not including) 1 on each evaluation.
    /// </summary>
    public class Rand : IFunction
    {
        private readonly Random random = new Random();

        /// <summary>
        /// Returns the operation for the parser.
        /// </summary>
        static public Operator Operation
        {
            get
            {
                return Operator.RANDOM;
            }
        }

        /// <summary>
        /// Returns the operation help text.
        /// </summary>
        static public string HelpText
        {
            get
            {
                return "Random number from 0 to 1";
            }
        }

        /// <summary>
        /// Evaluates the function at a point.
        /// </summary>
        /// <param name="point">The point number, which does not change the result.</param>
        /// <returns>A random value, 0 &lt;= value &lt; 1.</returns>
        public double Evaluate(double point)
        {
            return random.NextDouble();
        }
    }
}
