/*
 * Bit flags for comparer options; Default sets no flag.
 */
using System;

namespace Utility {
   [Flags]
   public enum NaturalComparerOptions {
      None = 0,
      RomanNumbers = 1 << 0,
      Default = None,
   }
}
