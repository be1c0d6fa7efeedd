/*
 * Slew rate entry kind: an explicit Value, or Min or Max.
 */
namespace SMU.Model
{
    public enum SlewRateValueType : int
    {
        Value = 0,
        Min,
        Max
    };
}
