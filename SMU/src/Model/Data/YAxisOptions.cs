/*
 * Y-axis quantity choices with display labels. None is 0, so the members from Voltage to
 * Expression run from 1 to 5.
 */
using Instrument;

namespace SMU.Model.Data
{
    #region YAxisOptions
    public enum YAxisOptions : int
    {
        [StringValue("None")]
        None = 0,
        [StringValue("Voltage (V)")]
        Voltage,
        [StringValue("Current (A)")]
        Current,
        [StringValue("Power (W)")]
        Power,
        [StringValue("Resistance (Ohms)")]
        Resistance,
        [StringValue("Expression")]
        Expression
    };
    #endregion
}
