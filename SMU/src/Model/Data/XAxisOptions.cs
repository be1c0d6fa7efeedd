/*
 * X-axis quantity choices with display labels, valued 0 to 6. Unlike YAxisOptions, there is no
 * None member, and the list starts at Absolute Time.
 */
namespace SMU.Model.Data
{
    #region XAxisOptions
    public enum XAxisOptions : int
    {
        [StringValue("Absolute Time")]
        AbsoluteTime = 0,
        [StringValue("Elapsed Time (s)")]
        ElapsedTime,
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
