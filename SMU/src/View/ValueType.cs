using System;
using System.Runtime;


namespace SMU.View
{
    /// <summary>
    /// Selects how a value is parsed and checked. Rate differs from NumberWithUnits by also
    /// carrying a unit divider.
    /// </summary>
    enum ValueType
    {
        /// <summary>
        /// A time value e.g. hours, minutes etc.
        /// </summary>
        Time,
        /// <summary>
        /// A value with a user defined unit and units divider
        /// </summary>
        Rate,
        /// <summary>
        /// A numerical number
        /// </summary>
        Number,
        /// <summary>
        /// A value with a user defined unit
        /// </summary>
        NumberWithUnits,
    }
}
