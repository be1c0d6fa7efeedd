/*
 * Multiplier contract with a Name, Unit text and a numeric Value.
 */
namespace SMU.Model
{
    public interface IMultiplier
    {
        string Name { get; }
        string Unit { get; }
        double Value { get; }
    }
}
