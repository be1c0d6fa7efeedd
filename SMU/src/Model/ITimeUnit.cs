/*
 * Time unit contract: Unit text and a numeric Multiplier.
 */
namespace SMU.Model
{
    public interface ITimeUnit
    {
        string Unit { get; }
        double Multiplier { get; }
    }
}
