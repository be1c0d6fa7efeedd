/*
 * Rate contract whose UnitPerTime returns a string for a given IMultiplier.
 */
namespace SMU.Model
{
    public interface IRate
    {
        string UnitPerTime(IMultiplier multiplier);
    }
}
